/*
 * Registers one AugmentationObject with the CloudRecoContentManager for each marker in
 * CustomizeScriptable.Markers. Each entry pairs the marker's name with the GameObject configured
 * for its MarkerType in m_markerTypeObjects.
 */
using System.Collections.Generic;
using UnityEngine;
[System.Serializable]
public class MarkerTypeObjects
{
    public MarkerType markerType;
    public GameObject obj;
}
public class CustomizeMarker : MonoBehaviour
{
    public CustomizeScriptable CustomizeScriptable;
    [SerializeField]
    private CloudRecoContentManager m_cloudRecoContentManager;
    [SerializeField]
    private List<MarkerTypeObjects> m_markerTypeObjects;
    private void Awake()
    {
        // Without the asset there are no markers to read, so the component disables itself.
        if (this.CustomizeScriptable == null)
        {
            Debug.LogWarning("[CustomizeMarker] No CustomizeScriptable found!" );
            this.enabled = false;
            return;
        }
        if(m_cloudRecoContentManager == null)
        {
            m_cloudRecoContentManager = FindObjectOfType<CloudRecoContentManager>();
        }
        if(m_cloudRecoContentManager.AugmentationObjects == null)
        {
            m_cloudRecoContentManager.AugmentationObjects = new List<CloudRecoContentManager.AugmentationObject>();
        }
        if (m_markerTypeObjects == null || m_markerTypeObjects.Count == 0)
        {
            Debug.LogWarning("[CustomizeMarker] No Marker Object Definition");
            return;
        }

        // Entries are appended to the manager's list rather than replacing it. With a marker
        // ("poster", VIDEO) and a definition VIDEO → videoObj, one entry is added with targetName
        // "poster" and augmentation videoObj; a marker whose type has no definition is skipped.
        foreach (var item in this.CustomizeScriptable.Markers)
        {
            GameObject _obj = GetGameObjectFromType(item.MarkerType);
            if (_obj == null)
            {
                continue;
            }
            var _aug = new CloudRecoContentManager.AugmentationObject { targetName = item.MarkerName, augmentation = _obj };
            m_cloudRecoContentManager.AugmentationObjects.Add(_aug);
        }
    }
    /// <summary>
    /// Returns the object of the first definition with that type, or null when none matches.
    /// </summary>
    private GameObject GetGameObjectFromType(MarkerType markerType)
    {
        int _index = -1;
        _index = m_markerTypeObjects.FindIndex(x => x.markerType == markerType);
        return _index < 0 ? null : m_markerTypeObjects[_index].obj;
    }
}
