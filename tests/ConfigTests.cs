/*
 * Drives the loading scene against a local HTTP server and checks what it downloads, caches and
 * applies. Each test gets its own temporary storage folder and a server that holds config.json and
 * two images, all stamped an hour in the past. Run builds the loading scene and steps frames until
 * "Home" is active or the error callback has fired. Tests then read two counters: errors, from
 * that callback, and loads, from the static OnJsonLoadedEvent. They also check the parsed style
 * and the files saved under config and images-ui. Dispose unsubscribes and leaves the scene before
 * the server and folder are torn down.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ConfigTests : IDisposable
{
    private readonly TestServer m_server = new TestServer();
    private readonly CustomizeScriptable m_style = ScriptableObject.CreateInstance<CustomizeScriptable>();
    /// <summary>
    /// m_errors is raised by the callback handed to BuildLoading; m_loaded is raised once per
    /// OnJsonLoadedEvent.
    /// </summary>
    private int m_errors, m_loaded;

    public ConfigTests()
    {
        // A fresh folder per test keeps one test's cached files from making another test skip its
        // downloads.
        Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "config-tests-" + Guid.NewGuid());
        Engine.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // The event is static, so it must be unsubscribed in Dispose, or handlers from earlier
        // test instances would keep counting.
        ConfigDownloader.OnJsonLoadedEvent += CountLoaded;
        // Minus one hour dates Last-Modified in the past, so a later Serve with plus one hour
        // looks newer to the downloader.
        Serve("background.png", File.ReadAllBytes("background.png"), -1);
        Serve("logo.png", File.ReadAllBytes("logo.png"), -1);
        ServeConfig("logo.png", -1);
    }
    public void Dispose()
    {
        ConfigDownloader.OnJsonLoadedEvent -= CountLoaded;
        // Switches away from the scene the test left active before the server closes and the
        // folder is deleted under it.
        Host.Load("Empty", () => { });
        m_server.Dispose();
        Directory.Delete(Engine.PersistentDataPath, true);
    }
    private void CountLoaded(string data)
    {
        m_loaded++;
    }
    private void Serve(string path, byte[] body, int hoursFromNow)
    {
        // The server answers on another thread and reads Files under the same lock.
        lock (m_server.Files)
            m_server.Files[path] = (body, DateTime.UtcNow.AddHours(hoursFromNow));
    }
    private void ServeConfig(string logo, int hoursFromNow)
    {
        // In the $$ raw string, {{...}} interpolates and single braces stay literal JSON. The
        // colours are read as follows: '#FF0000' gives (1,0,0); '#00FF0080' gives green with alpha
        // 0x80 = 128/255; 'blue' gives (0,0,1); and the short '#fff' gives white.
        Serve("config.json", System.Text.Encoding.UTF8.GetBytes($$"""
            {'textColor':'#FF0000','textColorAlt':'#00FF0080','buttonColor':'blue','buttonColorAlt':'#fff',
             'backgroundColor':'black','backgroundURL':'{{m_server.Url}}background.png','logoURL':'{{m_server.Url}}{{logo}}',
             'markerInfo':[{'name':'Poster','type':'video'},{'name':'Box','type':'hologram'}]}
            """), hoursFromNow);
    }
    private string Saved(string folder)
    {
        return Path.Combine(Engine.PersistentDataPath, folder);
    }
    private string[] FilesIn(string folder)
    {
        return Directory.GetFiles(Saved(folder)).Select(Path.GetFileName).ToArray();
    }
    private DateTime[] WriteTimes()
    {
        // The paths are fixed, with the background under images-ui/00 and the logo under
        // images-ui/01. Equal write times across runs mean no file was rewritten.
        return new[] { "config/config.json", "images-ui/00/background.png", "images-ui/01/logo.png" }.Select(f => File.GetLastWriteTimeUtc(Saved(f))).ToArray();
    }
    /// <summary>Loads the loading scene and runs it until StartingScene is active or an error was reported.</summary>
    private ConfigDownloader Run(string deployPath = "config.json", bool debug = false)
    {
        // This is assigned inside the build callback, which runs only when Host.Load loads the
        // scene.
        ConfigDownloader downloader = null;
        // "Home" must exist as a scene, or the switch that ends Run could not happen.
        Engine.AddScene("Home", () => { });
        Host.Load("Loading", () =>
        {
            // The deploy URL comes first and config.json second. A debug run with a missing deploy
            // file still reaches Home.
            downloader = Program.BuildLoading(m_server.Url + deployPath, m_server.Url + "config.json", m_style, () => m_errors++);
            downloader.IsDebug = debug;
        });
        Engine.RunUntil(() => m_errors > 0 || SceneManager.GetActiveScene().name == "Home", 3000);
        // The predicate never holds, so the full count of extra frames always runs, letting work
        // queued after the stop condition finish.
        Engine.RunUntil(() => false, 20);
        return downloader;
    }

    [Fact]
    public void FirstRunDownloadsAndAppliesTheConfig()
    {
        Run();
        Assert.Equal("Home", SceneManager.GetActiveScene().name);
        Assert.Equal((0, 1), (m_errors, m_loaded));
        Assert.Equal(new Color(1, 0, 0), m_style.TextColor);
        Assert.Equal(new Color(0, 1, 0, 128 / 255f), m_style.TextColorAlt);
        Assert.Equal(new Color(0, 0, 1), m_style.ButtonColor);
        Assert.Equal(new Color(1, 1, 1), m_style.ButtonColorAlt);
        Assert.Equal(new Color(0, 0, 0), m_style.Background);
        // "video" maps to VIDEO and "hologram" to AUGMENTATION.
        Assert.Equal(new[] { ("Poster", MarkerType.VIDEO), ("Box", MarkerType.AUGMENTATION) }, m_style.Markers.Select(m => (m.MarkerName, m.MarkerType)));
        Assert.Equal(new[] { "config.json" }, FilesIn("config"));
        Assert.Equal(new[] { "background.png" }, FilesIn("images-ui/00"));
        Assert.Equal(new[] { "logo.png" }, FilesIn("images-ui/01"));
        // These sizes are those of the background.png (8×6) and logo.png (4×2) test images.
        Assert.Equal((8f, 6f), (ConfigImageHolder.getInstance().bkgSprite.rect.width, ConfigImageHolder.getInstance().bkgSprite.rect.height));
        Assert.Equal((4f, 2f), (ConfigImageHolder.getInstance().logo.rect.width, ConfigImageHolder.getInstance().logo.rect.height));
    }

    [Fact]
    public void CachedFilesAreReusedUntilTheServerHasNewerOnesAndDebugUsesTheDebugUrl()
    {
        // Deploy path "missing.json" gets a 404, yet debug mode reaches Home from config.json.
        Run("missing.json", true);
        Assert.Equal("Home", SceneManager.GetActiveScene().name);
        DateTime[] firstRun = WriteTimes();
        // The server dates are unchanged, so every cached file keeps its write time.
        Run();
        Assert.Equal(firstRun, WriteTimes());

        // The new config is dated an hour ahead and names logo-new.png. The background gets the
        // logo's bytes, also newer. logo-new.png is old but uncached, so it still downloads.
        ServeConfig("logo-new.png", 1);
        Serve("background.png", File.ReadAllBytes("logo.png"), 1);
        Serve("logo-new.png", File.ReadAllBytes("background.png"), -1);
        Run();
        Assert.Equal("Home", SceneManager.GetActiveScene().name);
        Assert.NotEqual(firstRun[0], File.GetLastWriteTimeUtc(Saved("config/config.json")));
        Assert.Equal(new[] { "background.png" }, FilesIn("images-ui/00"));
        // A width of 4 is logo.png's width, which proves the newer background replaced the cached
        // one.
        Assert.Equal(4f, ConfigImageHolder.getInstance().bkgSprite.rect.width);
        // The old logo.png no longer sits beside logo-new.png.
        Assert.Equal(new[] { "logo-new.png" }, FilesIn("images-ui/01"));
        // Three runs give one load each.
        Assert.Equal(3, m_loaded);
    }

    [Fact]
    public void AMissingImageReportsAnErrorInsteadOfStarting()
    {
        // The logo request now answers 404.
        m_server.Files.Remove("logo.png");
        Run();
        Assert.Equal(1, m_errors);
        Assert.Equal("Loading", SceneManager.GetActiveScene().name);
        // The background was saved before the logo failed, and the logo's folder was never
        // created.
        Assert.Equal(new[] { "background.png" }, FilesIn("images-ui/00"));
        Assert.False(Directory.Exists(Saved("images-ui/01")));
    }

    [Fact]
    public void AFailedConfigDownloadReportsAnErrorAndLoadsNothing()
    {
        // One successful answer is allowed, then 500s. The config folder exists but stays empty,
        // and nothing counts as loaded.
        m_server.Answers = 1;
        Run();
        Assert.Equal((1, 0), (m_errors, m_loaded));
        Assert.Empty(FilesIn("config"));
    }

    [Fact]
    public void AServerErrorIsReportedAndTheCachedFilesStartTheApp()
    {
        Run();
        // Every request now gets a 500. The error is counted, yet the first run's cache still
        // reaches Home and loads again.
        m_server.Answers = 0;
        Run();
        Assert.Equal("Home", SceneManager.GetActiveScene().name);
        Assert.Equal((1, 2), (m_errors, m_loaded));
    }

    [Fact]
    public void ReloadPageRunsTheCheckAgainWithANewDownloader()
    {
        m_server.Files.Remove("logo.png");
        ConfigDownloader first = Run();
        first.ReloadPage();
        // This waits for the reloaded check to fail on the missing logo too.
        Engine.RunUntil(() => m_errors == 2, 3000);
        Assert.Equal((2, 2), (m_errors, m_loaded));
        // Unity's overloaded == reports a destroyed object as null, so this shows the first
        // downloader was destroyed.
        Assert.True(first == null);
        Assert.NotNull(ConfigDownloader.instance);
    }
}
