/*
 * Maps Android activity callbacks, memory trim levels and the light or dark theme to host values
 * and system bar flags, and limits saved state to 64 KiB.
 */
namespace Wellavik.UI.Hosts.Android;

using Wellavik.UI.Hosts;
using Wellavik.UI.Media;

internal readonly record struct Phasenschritt(Lebensphase Phase, bool TastaturZuruecksetzen);

internal static class AndroidLeben
{
    public const int MaxBundleBytes = 64 * 1024;
    public const string ZustandSchluessel = "wellavik.zustand";

    // WindowInsetsController.APPEARANCE_LIGHT_STATUS_BARS und _NAVIGATION_BARS
    public const int HelleLeisten = 1 << 3 | 1 << 4;

    /// <summary>
    /// Null is rejected, while exactly 65536 bytes still passes.
    /// </summary>
    public static bool BundleTauglich(byte[]? daten) => daten is not null && daten.Length <= MaxBundleBytes;

    /// <summary>
    /// Only Stop and Destroy reset the keyboard; any callback besides Resume, Stop and Destroy maps
    /// to Im_Hintergrund.
    /// </summary>
    public static Phasenschritt Schritt(Aktivitaetsrueckruf ruf) => ruf switch
    {
        Aktivitaetsrueckruf.Resume => new Phasenschritt(Lebensphase.Aktiv, false),
        Aktivitaetsrueckruf.Stop => new Phasenschritt(Lebensphase.Versteckt, true),
        Aktivitaetsrueckruf.Destroy => new Phasenschritt(Lebensphase.Beendet, true),
        _ => new Phasenschritt(Lebensphase.Im_Hintergrund, false),
    };

    /// <summary>
    /// Unlisted levels, e.g. 20, give null.
    /// </summary>
    public static Speicherdruck? Druck(int stufe) => stufe switch
    {
        15 or >= 80 => Speicherdruck.Kritisch,      // TRIM_MEMORY_RUNNING_CRITICAL · COMPLETE
        60                                          // MODERATE
            or 40                                   // BACKGROUND
            or 10 or 5 => Speicherdruck.Maessig,    // RUNNING_LOW · RUNNING_MODERATE
        _ => null,
    };

    /// <summary>
    /// Dark gives 0; light sets both light-bar flags.
    /// </summary>
    public static int Leistenaussehen(bool dunkel) => dunkel ? 0 : HelleLeisten;

    // LAYOUT_STABLE | LAYOUT_HIDE_NAVIGATION | LAYOUT_FULLSCREEN,
    //    hell dazu LIGHT_STATUS_BAR | LIGHT_NAVIGATION_BAR
    public static int AlteSichtbarkeit(bool dunkel) => (dunkel ? 0 : 0x2010) | 0x700;
}
