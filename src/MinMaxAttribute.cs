/*
 * Property attribute holding a float range, set from integer constructor arguments, plus two
 * display flags.
 */
using UnityEngine;

public class MinMaxAttribute : PropertyAttribute
{
    #region Variables

    public float MinLimit = 0;
    public float MaxLimit = 1;

    public bool ShowEditRange;
    public bool ShowDebugValues;

    #endregion

    public MinMaxAttribute(int min, int max)
    {
        this.MinLimit = min;
        this.MaxLimit = max;
    }
}
