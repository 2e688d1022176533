/// <summary>
/// Four kinds of marker, and Program makes one content object for each.
/// </summary>
public enum MarkerType
{
    AUGMENTATION,
    GALLERY,
    VIDEO,
    SHOP
}
