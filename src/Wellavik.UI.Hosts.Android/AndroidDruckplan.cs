using System.Globalization;

using Wellavik.UI.Dienste;
using Wellavik.UI.Media;

namespace Wellavik.UI.Hosts.Android;

/// <summary>
/// Die Bitte an den Drucker über Blatt und Hochformat, als rein darstellbare Auskunft,
/// und damit ohne ein laufendes System geprüft.
/// </summary>
internal sealed record AndroidDruckplan(string Medium, int BreiteMils, int HoeheMils, bool Quer, string Name)
{
    /// <summary>
    /// Die größte Länge des Auftragsnamens; ein längerer Titel wird gekürzt.
    /// </summary>
    public const int MaxName = 128;

    /// <summary>
    /// Blatt und Hochformat als der Medientyp, der unter Android verlangt wird,
    /// mit Breite und Höhe in Tausendstel Zoll, im Querformat vertauscht.
    /// </summary>
    public static AndroidDruckplan Plane(Seiteneinrichtung e, string titel)
    {
        var b = e.Seite;
        // Halves round away from zero, so 2.5 becomes 3, not 2.
        static int Mils(double tausendstel) => (int)Math.Round(tausendstel, MidpointRounding.AwayFromZero);
        // The millimetre values only feed the custom medium name. Invariant formatting keeps the
        // separator a dot in every locale, and "0.##" drops trailing zeros, so 210 by 297 gives
        // wellavik_210x297.
        var breiteMm = e.Format.BreiteMm;
        var hoeheMm = e.Format.HoeheMm;

        // Bekannte Blätter unter ihrem Android-Namen, alle übrigen unter eigenem Namen.
        var medium = e.Format.Name switch
        {
            "A3" => "ISO_A3", "A4" => "ISO_A4", "A5" => "ISO_A5",
            "Letter" => "NA_LETTER", "Legal" => "NA_LEGAL",
            _ => string.Create(CultureInfo.InvariantCulture, $"wellavik_{breiteMm:0.##}x{hoeheMm:0.##}"),
        };

        // The page is measured at 96 units per inch. A width of 816 gives 816 / 96 = 8.5 inches,
        // which is 8500 mils. In landscape, width and height swap.
        var breiteMils = (e.Quer ? b.Height : b.Width) / 96.0 * 1000;
        var hoeheMils = (e.Quer ? b.Width : b.Height) / 96.0 * 1000;

        // Ohne Titel der Name des Programms, sonst auf MaxName gekürzt.
        var name = string.IsNullOrWhiteSpace(titel) ? "Wellavik.UI"
                 : titel.Length <= MaxName ? titel : titel[..MaxName];

        return new(medium, Mils(breiteMils), Mils(hoeheMils), e.Quer, name);
    }
}
