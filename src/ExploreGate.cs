/*
 * Exposes the camera-permission result as two events. CheckCameraPermission raises
 * OnPermissionGranted directly. Validate raises it only for the exact string "true" and raises
 * OnPermissionNotFound for anything else, including "True".
 */
using UnityEngine;
using UnityEngine.Events;
public class ExploreGate : MonoBehaviour
{
    public UnityEvent OnPermissionNotFound;
    public UnityEvent OnPermissionGranted;

    public void CheckCameraPermission()
    {
        if(OnPermissionGranted != null)
            OnPermissionGranted.Invoke();
    }
    private void Validate(string permissionGranted)
    {
        if(permissionGranted == "true")
        {
            if (OnPermissionGranted != null)
                OnPermissionGranted.Invoke();
        }
            else
            {
            if (OnPermissionNotFound != null)
                OnPermissionNotFound.Invoke();
        }
    }
}
