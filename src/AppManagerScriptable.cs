/*
 * A ScriptableObject that holds one public flag, downloadSkipped.
 */
using UnityEngine;

public class AppManagerScriptable : ScriptableObject
{
    public bool downloadSkipped;
}
