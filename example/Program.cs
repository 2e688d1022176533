/*
 * Runs the app without a window: it registers build actions for a "Loading" and a "Home" scene,
 * loads Loading, steps frames until Home is active, and then prints how Home's graphics and
 * cloud-reco augmentations ended up. BuildLoading puts the downloader and the JSON reader on one
 * object, and Field pairs each Home graphic with a CustomizeField. One CustomizeScriptable is
 * handed to the reader and to every field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Does the engine's part: builds the loading and home scenes, sets their inspector values and runs
// the frames. Usage: Example CONFIG_URL [PERSISTENT_DATA_FOLDER]
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("Usage: Example CONFIG_URL [PERSISTENT_DATA_FOLDER]");
            return 2;
        }
        // The optional second argument replaces the folder that Application.persistentDataPath
        // reports.
        if (args.Length > 1)
            Engine.PersistentDataPath = args[1];
        // The style is not a GameObject, so the scene switch, which destroys only GameObjects,
        // leaves it alive into Home.
        CustomizeScriptable style = ScriptableObject.CreateInstance<CustomizeScriptable>();
        bool failed = false;
        // The one URL serves as both the deploy and the debug link, and the error listener sets
        // failed, which ends the first wait early.
        Engine.AddScene("Loading", () => BuildLoading(args[0], args[0], style, () =>
        {
            failed = true;
            Console.WriteLine("Connection error: check the config server.");
        }));

        // These are filled only when Home is built during a frame, so they are read only after the
        // wait reports Home.
        List<Graphic> shown = new List<Graphic>();
        CloudRecoContentManager cloudReco = null;
        Engine.AddScene("Home", () =>
        {
            shown.Add(Field<Text>(style, CustomizeField.PropertySelector.COLOR, "TextColor"));
            shown.Add(Field<Image>(style, CustomizeField.PropertySelector.COLOR, "ButtonColor"));
            shown.Add(Field<Image>(style, CustomizeField.PropertySelector.IMAGE, "BkgSprite"));
            shown.Add(Field<Image>(style, CustomizeField.PropertySelector.IMAGE, "Logo"));
            cloudReco = new GameObject("CloudReco").AddComponent<CloudRecoContentManager>();
            List<MarkerTypeObjects> objects = new List<MarkerTypeObjects>();
            foreach (MarkerType type in Enum.GetValues<MarkerType>())
                objects.Add(new MarkerTypeObjects { markerType = type, obj = new GameObject(type + " content") });
            // Set throws unless the field is public or [SerializeField], and it returns the
            // component so the style can be assigned in the same chain.
            new GameObject("Markers").AddComponent<CustomizeMarker>().Set("m_markerTypeObjects", objects).CustomizeScriptable = style;
        });

        SceneManager.LoadScene("Loading");
        bool home = Engine.RunUntil(() => failed || SceneManager.GetActiveScene().name == "Home");
        // A connection error is only reported: a cached config can still bring up the home screen.
        if (failed)
            home = Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Home", 100);
        if (!home)
        {
            Console.WriteLine("The home screen was not reached.");
            return 1;
        }
        Console.WriteLine("Home screen:");
        foreach (Graphic graphic in shown)
        {
            // A Text, or an Image without a sprite, prints its colour instead, e.g. RGBA(1.000,
            // 1.000, 1.000, 1.000) for white.
            Sprite sprite = (graphic as Image)?.sprite;
            Console.WriteLine("  " + graphic.name + ": " + (sprite == null ? graphic.color.ToString() : sprite.name + " " + sprite.rect.width + "x" + sprite.rect.height));
        }
        foreach (CloudRecoContentManager.AugmentationObject augmentation in cloudReco.AugmentationObjects)
            Console.WriteLine("  Marker " + augmentation.targetName + " -> " + augmentation.augmentation.name);
        return 0;
    }

    /// <summary>The loading scene: fetches the config, applies it to style, then loads "Home".</summary>
    public static ConfigDownloader BuildLoading(string deployUrl, string debugUrl, CustomizeScriptable style, UnityAction onConnectionError)
    {
        GameObject loading = new GameObject("Loading");
        ConfigDownloader downloader = loading.AddComponent<ConfigDownloader>();
        downloader.CustomizeLinks.Set("m_DeployUrl", deployUrl).Set("m_DebugUrl", debugUrl);
        downloader.DestinationPath = "config";
        downloader.FileName = "config.json";
        // The event is new, so onConnectionError is its only listener.
        downloader.OnConnectionError = new UnityEvent();
        downloader.OnConnectionError.AddListener(onConnectionError);
        // Both components are added while the scene is built, so they get Awake only after the
        // build ends.
        ConfigJSONReader reader = loading.AddComponent<ConfigJSONReader>();
        reader.StartingScene = "Home";
        reader.CustomizeScriptable = style;
        return downloader;
    }
    /// <summary>A UI element styled by a CustomizeField that searches the given colour or sprite name.</summary>
    public static T Field<T>(CustomizeScriptable style, CustomizeField.PropertySelector selector, string search) where T : Graphic, new()
    {
        // The object is named after the search string, and that is the name Main prints for it.
        GameObject go = new GameObject(search);
        T graphic = go.AddComponent<T>();
        CustomizeField field = go.AddComponent<CustomizeField>();
        field.CustomizeScriptable = style;
        field.m_propertySelector = selector;
        // A Text gets the TEXT type and any other Graphic gets IMAGE, and at most one of m_text
        // and m_image is set below.
        field.m_propertyType = graphic is Text ? CustomizeField.PropertyType.TEXT : CustomizeField.PropertyType.IMAGE;
        field.m_text = graphic as Text;
        field.m_image = graphic as Image;
        field.m_stringToSearch = search;
        return graphic;
    }
}
