using UnityEngine;

/// <summary>
/// One paint of the bus: the colour of each painted part.
/// </summary>
[System.Serializable]
public class paintColors
{
    public Color mainColor;
    public Color secondaryColor;
    public Color windows;
    public Color doorLines;
    public Color sideLine;
    public Color busUnder;
}
