/// <summary>
/// A serializable pair of a marker's name and its MarkerType.
/// </summary>
[System.Serializable]
public class MarkerInfo
{
    public string MarkerName;
    public MarkerType MarkerType;
}
