using UnityEngine;

/// <summary>
/// Tools for handling color.
/// </summary>
public static class ColorTools
{
    /// <summary>
    /// Converts a Color32 to a hex string.
    /// </summary>
    /// <returns>The Color32 in #RRGGBBAA format</returns>
    /// <param name="color">The source Color32.</param>
    public static string Color32ToString(Color32 color)
    {
        // x2 pads each byte to two lowercase hex digits, so (255, 0, 16, 128) becomes #ff001080.
        return "#" +
        color.r.ToString("x2") +
        color.g.ToString("x2") +
        color.b.ToString("x2") +
        color.a.ToString("x2");
    }
}
