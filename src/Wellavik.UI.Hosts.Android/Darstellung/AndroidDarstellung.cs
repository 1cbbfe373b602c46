/*
 * Converts Android display values: dark mode from UI mode bits, and packed ARGB into an opaque
 * colour.
 */
namespace Wellavik.UI.Hosts.Android;

using Wellavik.UI.Media;

internal static class AndroidDarstellung
{
    public const string Systemschrift = "Roboto";

    /// <summary>
    /// Only the two bits in 0x30 are compared, e.g. 0x21 -&gt; true and 0x11 -&gt; false.
    /// </summary>
    public static bool IstDunkel(int uiModus) => (uiModus & 0x30) == 0x20;

    public static Color Farbe(int argb) =>
        Color.FromRgb((byte)(argb >> 16 & 0xFF), (byte)(argb >> 8 & 0xFF), (byte)(argb & 0xFF));

    public static readonly Color Standardakzent = Color.FromRgb(0x67, 0x50, 0xA4);
}
