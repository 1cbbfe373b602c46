using Wellavik.UI.Dienste;
using Wellavik.UI.Media;

namespace Wellavik.UI.Eingabe;

/// <summary>Gezogene oder abgelegte Daten je Format. Auch ein leerer Wert zeigt, dass das Format angeboten wird.</summary>
public sealed class DataObject
{
    string? _text;
    List<Uri>? _adressen;
    List<Datei>? _dateien;
    List<string>? _pfade;

    public void SetText(string text) => _text = text;
    public void SetAdressen(IEnumerable<Uri> adressen) => _adressen = [.. adressen];
    public void SetDateien(IEnumerable<Datei> dateien) => _dateien = [.. dateien];
    /// <summary>Pfade lokaler Dateien.</summary>
    public void SetFiles(IEnumerable<string> pfade) => _pfade = [.. pfade];

    public string? GetText() => _text;
    public IEnumerable<Uri> GetAdressen() => _adressen ?? [];
    /// <summary>Die Dateien; <see langword="null"/>, wenn das Format fehlt.</summary>
    public IReadOnlyList<Datei>? GetDateien() => _dateien;
    /// <summary>Die Pfade lokaler Dateien; <see langword="null"/>, wenn das Format fehlt.</summary>
    public IReadOnlyList<string>? GetFiles() => _pfade;
}

/// <summary>Ein vom Rahmenwerk begonnenes Ziehen.</summary>
public sealed record Ziehvorgang(uint ZeigerId);

/// <summary>Die Eingabeverwaltung eines Fensters: hier kommen Ziehen und Ablegen von außen an.</summary>
public sealed class EingabeVerwaltung
{
    /// <summary>Das laufende eigene Ziehen, falls eines läuft.</summary>
    public Ziehvorgang? Ziehvorgang { get; set; }

    /// <summary>Das Element unter der Lage entscheidet über Lage, Verlassen und Ablegen; es liefert, ob es annimmt.</summary>
    public Func<EingabeArt, Point, DataObject, bool>? Ablage { get; set; }

    /// <summary>Gibt ein Ziehereignis mit seinen Daten weiter; ohne Ablage wird nichts angenommen.</summary>
    public bool Ziehe(EingabeArt art, Point lage, DataObject daten) => Ablage?.Invoke(art, lage, daten) ?? false;
}
