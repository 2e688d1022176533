using UnityEngine;
/// <summary>
/// Bounds a Vector2 range field in the inspector: x is the minimum and y the maximum.
/// </summary>
public class MinMaxRangeAttribute : PropertyAttribute
{
    public float min;
    public float max;

    public MinMaxRangeAttribute(float min, float max)
    {
        this.min = min;
        this.max = max;
    }
}
