using Wellavik.UI.Media;
using Wellavik.UI.Raster;

namespace Wellavik.UI.Dienste;

/// <summary>Text in der Zwischenablage des Systems.</summary>
public interface IZwischenablage
{
    string? LeseText();
    /// <summary>Legt Text ab; <see langword="false"/>, wenn es keine Zwischenablage gibt.</summary>
    bool SchreibeText(ReadOnlySpan<char> text);
}

public interface IDruckdienst
{
    bool KannDrucken { get; }
    /// <summary>Druckt den Auftrag; <see langword="true"/>, wenn seine Seiten geschrieben sind.</summary>
    Task<bool> DruckeAsync(Druckauftrag auftrag, CancellationToken abbruch);
}

/// <summary>Die Dateiauswahl des Systems. Abgebrochen liefert sie nichts.</summary>
public interface IDateiauswahl
{
    bool KannOeffnen { get; }
    bool KannSpeichern { get; }
    bool KannOrdnerWaehlen { get; }
    Task<IReadOnlyList<Datei>> OeffneAsync(DateiOeffnenOptionen optionen, CancellationToken abbruch);
    Task<Datei?> SpeichereAsync(DateiSpeichernOptionen optionen, CancellationToken abbruch);
    Task<IReadOnlyList<Ordner>> WaehleOrdnerAsync(OrdnerOptionen optionen, CancellationToken abbruch);
}

/// <summary>Eine Datei, wie die Plattform sie zugänglich macht.</summary>
public abstract class Datei
{
    public abstract string Name { get; }
    public abstract Stream OeffneLesen();
    public abstract Stream OeffneSchreiben();
}

/// <summary>Ein gewählter Ordner unter seiner Adresse.</summary>
public class Ordner(Uri adresse)
{
    public Uri Adresse { get; } = adresse;
}

/// <summary>Eine Dateisorte: Muster wie <c>*.txt</c> und ihre MIME-Typen.</summary>
public sealed record Dateityp(string Name, IReadOnlyList<string> Muster, IReadOnlyList<string>? MimeTypen = null);

public sealed record DateiOeffnenOptionen(IReadOnlyList<Dateityp> Dateitypen, bool Mehrfach = false);

/// <summary>Der vorgeschlagene Name und die Endung ohne Punkt.</summary>
public sealed record DateiSpeichernOptionen(string Vorschlag, string Standardendung, IReadOnlyList<Dateityp> Dateitypen);

public sealed record OrdnerOptionen;

/// <summary>Ein Blatt mit seinem Maß in Millimetern.</summary>
public sealed record Papierformat(string Name, double BreiteMm, double HoeheMm);

/// <summary>Blatt und Lage; die Seite hochkant in geräteunabhängigen Pixeln (1/96 Zoll).</summary>
public sealed record Seiteneinrichtung(Papierformat Format, bool Quer = false)
{
    public Size Seite => new(Format.BreiteMm / 25.4 * 96, Format.HoeheMm / 25.4 * 96);
}

/// <summary>Ein Druckauftrag: Titel, Blatt und die gerenderten Seiten.</summary>
public sealed record Druckauftrag(string Titel, Seiteneinrichtung Einrichtung, IReadOnlyList<PixelFlaeche> Seiten);
