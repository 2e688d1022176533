/*
 * Keeps the colours as name/colour pairs in ColorInfo, beside the sprite and marker lists. Each
 * colour property passes its own name through CallerMemberName to GetColor or SetColor, so
 * renaming a property changes its key and strands entries stored or searched under the old name.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
[System.Serializable]
public class NamedColor
{
    public string name;
    public Color color;
}
/// <summary>
/// The downloaded look. Each colour property is stored in ColorInfo under its own name, so
/// CustomizeField finds e.g. TextColor under "TextColor".
/// </summary>
public class CustomizeScriptable : ScriptableObject
{
    public List<NamedColor> ColorInfo = new List<NamedColor>();
    public List<Sprite> SpriteInfo = new List<Sprite>();
    public List<MarkerInfo> Markers = new List<MarkerInfo>();

    public Color TextColor { get { return GetColor(); } set { SetColor(value); } }
    public Color TextColorAlt { get { return GetColor(); } set { SetColor(value); } }
    public Color ButtonColor { get { return GetColor(); } set { SetColor(value); } }
    public Color ButtonColorAlt { get { return GetColor(); } set { SetColor(value); } }
    public Color Background { get { return GetColor(); } set { SetColor(value); } }

    private Color GetColor([CallerMemberName] string colorName = null)
    {
        NamedColor entry = ColorInfo.Find(x => x.name == colorName);
        // A name with no entry reads as default(Color), with all four channels zero.
        return entry == null ? default(Color) : entry.color;
    }
    private void SetColor(Color color, [CallerMemberName] string colorName = null)
    {
        // Find takes the first match, so when names are duplicated the later entries are never
        // read or written.
        NamedColor entry = ColorInfo.Find(x => x.name == colorName);
        if (entry == null)
        {
            entry = new NamedColor { name = colorName };
            ColorInfo.Add(entry);
        }
        entry.color = color;
    }
}
