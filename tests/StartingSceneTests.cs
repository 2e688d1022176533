/*
 * Checks two startup scripts in a code-built Home scene. CustomizeField paints graphics from a
 * CustomizeScriptable and places sprites from the ConfigImageHolder singleton. CustomizeMarker
 * hands marker objects to CloudRecoContentManager. The singleton is process-wide, so the sprites
 * are set here before loading rather than left from earlier tests.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartingSceneTests
{
    [Fact]
    public void CustomizeFieldPaintsConfiguredColoursAndPutsSprites()
    {
        CustomizeScriptable style = ScriptableObject.CreateInstance<CustomizeScriptable>();
        style.TextColor = new Color(1, 0, 0);
        style.ButtonColor = new Color(0, 0, 1, 0.5f);
        ConfigImageHolder.getInstance().bkgSprite = Sprite.Create(new Texture2D(8, 6), new Rect(0, 0, 8, 6), new Vector2(0.5f, 0.5f));
        ConfigImageHolder.getInstance().logo = Sprite.Create(new Texture2D(4, 2), new Rect(0, 0, 4, 2), new Vector2(0.5f, 0.5f));
        Graphic[] graphics = null;
        // Field<T> builds a graphic bound to a named style property. "NoSuchColor" matches
        // nothing, so its Image keeps the default white.
        Host.Load("Home", () => graphics = new Graphic[]
        {
            Program.Field<Text>(style, CustomizeField.PropertySelector.COLOR, "TextColor"),
            Program.Field<Image>(style, CustomizeField.PropertySelector.COLOR, "ButtonColor"),
            Program.Field<Image>(style, CustomizeField.PropertySelector.COLOR, "NoSuchColor"),
        });
        // ButtonColor's 0.5 alpha must be copied along with the hue.
        Assert.Equal(new[] { style.TextColor, style.ButtonColor, Color.white }, graphics.Select(g => g.color));

        Image background = null, logo = null;
        Host.Load("Home", () =>
        {
            background = Program.Field<Image>(style, CustomizeField.PropertySelector.IMAGE, "BkgSprite");
            logo = Program.Field<Image>(style, CustomizeField.PropertySelector.IMAGE, "Logo");
        });
        // Same checks identity: the Image holds the singleton's sprite, not a copy.
        Assert.Same(ConfigImageHolder.getInstance().bkgSprite, background.sprite);
        Assert.Same(ConfigImageHolder.getInstance().logo, logo.sprite);
    }

    [Fact]
    public void CustomizeMarkerAddsAnAugmentationForEachMarkerWithAnObject()
    {
        CustomizeScriptable style = ScriptableObject.CreateInstance<CustomizeScriptable>();
        style.Markers.Add(new MarkerInfo { MarkerName = "Poster", MarkerType = MarkerType.GALLERY });
        // Box is VIDEO, which has no object, so it must get no augmentation.
        style.Markers.Add(new MarkerInfo { MarkerName = "Box", MarkerType = MarkerType.VIDEO });
        style.Markers.Add(new MarkerInfo { MarkerName = "Shelf", MarkerType = MarkerType.SHOP });
        CloudRecoContentManager manager = null;
        GameObject gallery = null, shop = null;
        CustomizeMarker withoutStyle = null;
        Host.Load("Home", () =>
        {
            gallery = new GameObject("Gallery");
            shop = new GameObject("Shop");
            List<MarkerTypeObjects> objects = new List<MarkerTypeObjects>
            {
                new MarkerTypeObjects { markerType = MarkerType.GALLERY, obj = gallery },
                new MarkerTypeObjects { markerType = MarkerType.SHOP, obj = shop },
                new MarkerTypeObjects { markerType = MarkerType.GALLERY, obj = new GameObject("Second gallery") },
            };
            // The style is assigned inside the build callback, which runs before wake and start.
            new GameObject("Markers").AddComponent<CustomizeMarker>().Set("m_markerTypeObjects", objects).CustomizeScriptable = style;
            // With no style set, the component must disable itself.
            withoutStyle = new GameObject("Unstyled").AddComponent<CustomizeMarker>();
            manager = new GameObject("Cloud").AddComponent<CloudRecoContentManager>();
        });
        // Results follow marker order: Poster and Shelf, with Box skipped.
        Assert.Equal(new[] { ("Poster", gallery), ("Shelf", shop) }, manager.AugmentationObjects.Select(a => (a.targetName, a.augmentation)));
        Assert.False(withoutStyle.enabled);
    }
}
