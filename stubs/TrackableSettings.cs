// Stand-in for the AR SDK's sample TrackableSettings component: an empty MonoBehaviour.
using UnityEngine;

public class TrackableSettings : MonoBehaviour { }
