/*
 * Builds small scenes in code through Host.Load and checks four scene scripts by sending them
 * messages, stepping frames and toggling enabled. Components get their private field values by
 * name through Set, inside the build callback, so the values are present before the scripts wake.
 * Butterflies are timed frame by frame. Child switching is checked with ids and without.
 * DownloadResult is loaded once with downloadSkipped false and once with it true. ExploreGate's
 * events are recorded into a list in firing order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ScreenScriptTests
{
    [Fact]
    public void ButterfliesFlyAppearOneByOneAndHideWhenDisabled()
    {
        GameObject root = null;
        List<GameObject> butterflies = new List<GameObject>();
        Host.Load("Butterflies", () =>
        {
            root = new GameObject("Butterflies");
            // The root's Animator carries the "Fly" flag the behaviour sets and clears.
            root.AddComponent<Animator>();
            // The last two have no animator.
            for (int i = 0; i < 6; i++)
            {
                GameObject butterfly = new GameObject("Butterfly" + i);
                butterfly.transform.SetParent(root.transform);
                // Only the first four get an Animator, so the behaviour must cope with the two
                // that have none.
                if (i < 4)
                    butterfly.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "Flap" };
                // All start hidden; the behaviour is what shows them.
                butterfly.SetActive(false);
                butterflies.Add(butterfly);
            }
            root.AddComponent<ButterflyBehaviour>().Set("m_butterflies", butterflies);
        });

        double start = Engine.Time;
        root.SendMessage("EndJumpingAnimation");
        Assert.True(root.GetComponent<Animator>().GetBool("Fly"));
        List<double> shownAt = new List<double>();
        for (int frame = 0; frame < 120; frame++)
        {
            // The while loop gives each butterfly that turned active since the last check its own
            // entry. Two appearing in one frame get the same time.
            while (shownAt.Count < butterflies.Count(b => b.activeSelf))
                shownAt.Add(Engine.Time - start);
            Engine.Frame();
        }
        // Butterflies appear in pairs half a unit apart, with three units between pairs: 0 and
        // 0.5, 3 and 3.5, 6 and 6.5.
        Assert.Equal(new[] { 0, 0.5, 3, 3.5, 6, 6.5 }, shownAt);
        // Only the four with an Animator are checked; each speed must lie in [0.5, 1].
        Assert.All(butterflies.Take(4), b => Assert.InRange(b.GetComponent<Animator>().speed, 0.5f, 1f));

        root.GetComponent<ButterflyBehaviour>().enabled = false;
        Assert.False(root.GetComponent<Animator>().GetBool("Fly"));
        Assert.DoesNotContain(butterflies, b => b.activeSelf);
    }

    private static string[] ChildrenSwitchedOff(bool byIds)
    {
        List<GameObject> children = new List<GameObject>();
        DetachChildStatus status = null;
        // Console output is captured to catch an exception written during load. It is restored
        // before asserting, so a failing assert cannot leave Console redirected.
        StringWriter log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        Host.Load("Detach", () =>
        {
            GameObject root = new GameObject("Root");
            for (int i = 0; i < 4; i++)
            {
                children.Add(new GameObject("Child" + i));
                children[i].transform.SetParent(root.transform);
            }
            // Without ids the array stays null, as in the inspector's default state.
            status = root.AddComponent<DetachChildStatus>().Set("m_disableIDs", byIds).Set("m_disableChildID", byIds ? new[] { 0, 2 } : null);
        });
        Console.SetOut(console);
        Assert.DoesNotContain("Exception", log.ToString());
        // Disabling switches children off; re-enabling must bring every one back on.
        status.enabled = false;
        string[] switchedOff = children.Where(c => !c.activeSelf).Select(c => c.name).ToArray();
        status.enabled = true;
        Assert.All(children, c => Assert.True(c.activeSelf));
        return switchedOff;
    }

    [Fact]
    public void DetachChildStatusSwitchesTheListedChildrenOrAll()
    {
        Assert.Equal(new[] { "Child0", "Child2" }, ChildrenSwitchedOff(true));
        // Without ids, all four children go off.
        Assert.Equal(4, ChildrenSwitchedOff(false).Length);
    }

    [Fact]
    public void DownloadResultRaisesOneEventAndGoesToDownload()
    {
        DownloadResult result = null;
        // Two passes, not skipped then skipped. The result from the last pass is kept for
        // GoToDownload.
        foreach (bool skipped in new[] { false, true })
        {
            List<string> fired = new List<string>();
            AppManagerScriptable appManager = ScriptableObject.CreateInstance<AppManagerScriptable>();
            appManager.downloadSkipped = skipped;
            Host.Load("Result", () =>
            {
                result = new GameObject("Result").AddComponent<DownloadResult>().Set("m_appManager", appManager).Set("m_downloadingScene", "Download");
                result.OnDownloadCompleted = Host.Listen(fired, "completed");
                result.OnDownloadSkipped = Host.Listen(fired, "skipped");
            });
            // Each load raises exactly one of the two events, never both.
            Assert.Equal(new[] { skipped ? "skipped" : "completed" }, fired);
        }
        // The target scene must exist before GoToDownload. The extra Frame lets the scene change
        // take effect.
        Engine.AddScene("Download", () => { });
        result.GoToDownload();
        Engine.Frame();
        Assert.Equal("Download", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ExploreGateRaisesGrantedOrNotFound()
    {
        List<string> fired = new List<string>();
        ExploreGate gate = null;
        Host.Load("Gate", () =>
        {
            gate = new GameObject("Gate").AddComponent<ExploreGate>();
            gate.OnPermissionGranted = Host.Listen(fired, "granted");
            gate.OnPermissionNotFound = Host.Listen(fired, "not found");
        });
        gate.CheckCameraPermission();
        gate.gameObject.SendMessage("Validate", "true");
        gate.gameObject.SendMessage("Validate", "false");
        // CheckCameraPermission fires "granted" first. Validate with "true" fires "granted" and
        // with "false" fires "not found".
        Assert.Equal(new[] { "granted", "granted", "not found" }, fired);
    }
}
