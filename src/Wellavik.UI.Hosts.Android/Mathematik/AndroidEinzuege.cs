/*
 * Converts Android window insets into safe-area and keyboard margins in units. Trenne and
 * TrenneAlt merge bar or stable insets with the cutout, Begrenze scales them by density together
 * with the window size, and Flanke compares two results to detect the keyboard opening or closing.
 */
namespace Wellavik.UI.Hosts.Android;

using Wellavik.UI.Hosts;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;

internal static class AndroidEinzuege
{
    public static (Pixelrand Sicher, Pixelrand Tastatur) Trenne(
        Pixelrand leisten, Pixelrand ausschnitt, Pixelrand ime) =>
        (Pixelrand.Groesser(leisten, ausschnitt), ime);

    /// <summary>
    /// Keyboard height is the full system bottom inset when it exceeds the stable one: system 900
    /// and stable 120 -&gt; 900, equal values -&gt; 0.
    /// </summary>
    public static (Pixelrand Sicher, Pixelrand Tastatur) TrenneAlt(
        Pixelrand system, Pixelrand stabil, Pixelrand ausschnitt) =>
        (Pixelrand.Groesser(stabil, ausschnitt),
            new Pixelrand(0, 0, 0, system.Unten > stabil.Unten ? system.Unten : 0));

    public static Fenstereinzuege Begrenze(Pixelrand sicher, Pixelrand tastatur,
        int breitePx, int hoehePx, double dichte) =>
        Fenstereinzuege.Begrenzt(sicher.InEinheiten(dichte), tastatur.InEinheiten(dichte),
            Flaeche(breitePx, hoehePx, dichte));

    /// Nur echte Kanten melden.
    public static Tastaturflanke Flanke(in Fenstereinzuege alt, in Fenstereinzuege neu)
    {
        // Only changes between zero and a positive bottom count, so resizing an open keyboard
        // gives Keine.
        if (alt.Tastatur.Bottom > 0 && neu.Tastatur.Bottom <= 0) return Tastaturflanke.Zu;
        if (alt.Tastatur.Bottom <= 0 && neu.Tastatur.Bottom > 0) return Tastaturflanke.Erschienen;
        return Tastaturflanke.Keine;
    }

    private static Size Flaeche(int breitePx, int hoehePx, double dichte)
    {
        double m = Plattformmass.Begrenze(dichte);
        // Negative sizes count as 0.
        return new Size(Math.Max(breitePx, 0) / m, Math.Max(hoehePx, 0) / m);
    }
}
