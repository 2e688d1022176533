using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is one process-wide engine, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Host
{
    /// <summary>Loads a scene the way the engine does: built, then awoken, then started on its first frame.</summary>
    public static void Load(string scene, Action build)
    {
        Engine.AddScene(scene, build);
        SceneManager.LoadScene(scene);
        Engine.Frame();
    }
    public static UnityEvent Listen(List<string> fired, string name)
    {
        UnityEvent unityEvent = new UnityEvent();
        unityEvent.AddListener(() => fired.Add(name));
        return unityEvent;
    }
}
