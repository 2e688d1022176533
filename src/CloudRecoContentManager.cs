using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// The augmentation shown for each cloud-recognised target, by target name.
/// </summary>
public class CloudRecoContentManager : MonoBehaviour
{
    [System.Serializable]
    public class AugmentationObject
    {
        public string targetName;
        public GameObject augmentation;
    }

    public List<AugmentationObject> AugmentationObjects = new List<AugmentationObject>();
}
