/*
 * Integer edge insets in pixels; Groesser merges two side by side, and InEinheiten divides each
 * side by the density after Plattformmass.Begrenze.
 */
namespace Wellavik.UI.Hosts.Android;

internal readonly record struct Pixelrand(int Links, int Oben, int Rechts, int Unten)
{
    /// Die Seiten nehmen den jeweils größeren Wert, nie die Summe.
    public static Pixelrand Groesser(Pixelrand a, Pixelrand b) => new(
        Math.Max(a.Links, b.Links), Math.Max(a.Oben, b.Oben),
        Math.Max(a.Rechts, b.Rechts), Math.Max(a.Unten, b.Unten));

    public Thickness InEinheiten(double dichte)
    {
        double m = Plattform.Plattformmass.Begrenze(dichte);
        return new Thickness(Links / m, Oben / m, Rechts / m, Unten / m);
    }
}
