namespace Wellavik.UI.Raster;

/// <summary>Ein Rechteck in Bildpunkten.</summary>
public readonly record struct PixelRechteck(int X, int Y, int Breite, int Hoehe)
{
    public int Rechts => X + Breite;
    public int Unten => Y + Hoehe;
    public bool IstLeer => Breite <= 0 || Hoehe <= 0;
}

/// <summary>Ein gerendertes Bild: Zeile für Zeile, je Bildpunkt <c>0xAARRGGBB</c> (vormultipliziert).</summary>
public sealed class PixelFlaeche
{
    public PixelFlaeche(int breite, int hoehe) => (Breite, Hoehe, Pixel) = (breite, hoehe, new uint[breite * hoehe]);

    public int Breite { get; }
    public int Hoehe { get; }
    /// <summary>Die Bildpunkte; der Schritt ist <see cref="Breite"/>.</summary>
    public uint[] Pixel { get; }
    public PixelRechteck Gesamt => new(0, 0, Breite, Hoehe);
}

/// <summary>Kopiert Bildbereiche in fremde Puffer.</summary>
public static class Pixelkopie
{
    /// <summary>Das kleinste Rechteck um beide; ein leeres zählt nicht.</summary>
    public static PixelRechteck Huelle(PixelRechteck a, PixelRechteck b)
    {
        if (a.IstLeer) return b;
        if (b.IstLeer) return a;
        int x = Math.Min(a.X, b.X), y = Math.Min(a.Y, b.Y);
        return new(x, y, Math.Max(a.Rechts, b.Rechts) - x, Math.Max(a.Unten, b.Unten) - y);
    }

    /// <summary>
    /// Kopiert <paramref name="bereich"/> der Quelle an dieselbe Stelle des Ziels, an Quelle und Ziel beschnitten.
    /// Der Zielschritt zählt Bildpunkte. Mit <paramref name="rgba"/> liegt im Ziel Rot im niedrigsten Byte.
    /// </summary>
    public static void Kopiere(PixelFlaeche quelle, PixelRechteck bereich, Span<uint> ziel, int zielSchritt, int zielHoehe, bool rgba)
    {
        int x0 = Math.Max(bereich.X, 0), y0 = Math.Max(bereich.Y, 0);
        int x1 = Math.Min(bereich.Rechts, Math.Min(quelle.Breite, zielSchritt));
        int y1 = Math.Min(bereich.Unten, Math.Min(quelle.Hoehe, Math.Min(zielHoehe, zielSchritt > 0 ? ziel.Length / zielSchritt : 0)));
        for (int y = y0; y < y1; y++)
        {
            var von = quelle.Pixel.AsSpan(y * quelle.Breite + x0, Math.Max(x1 - x0, 0));
            var nach = ziel.Slice(y * zielSchritt + x0, von.Length);
            if (!rgba) { von.CopyTo(nach); continue; }
            for (int i = 0; i < von.Length; i++)
            {
                uint p = von[i];
                nach[i] = (p & 0xFF00FF00) | (p >> 16 & 0xFF) | (p & 0xFF) << 16;
            }
        }
    }
}
