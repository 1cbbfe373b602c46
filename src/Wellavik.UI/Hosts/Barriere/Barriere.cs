using Wellavik.UI.Automation;
using Wellavik.UI.Media;

namespace Wellavik.UI.Hosts.Barriere;

/// <summary>Ein neuer Stand des Baums mit seinen Änderungen.</summary>
public delegate void BarriereMeldung(BarriereStand stand, ReadOnlySpan<BarriereEreignis> ereignisse);

/// <summary>
/// Der Barrierebaum eines Fensters, von der Anwendung gespeist: sie erfasst den Stand, meldet Änderungen und führt Aktionen aus.
/// Erfasst wird erst, wenn ein Host ihn aktiviert.
/// </summary>
public sealed class Barrierebaum(Func<BarriereStand> erfasse, Func<int, BarriereAktion, double, double, string?, bool> fuehreAus)
{
    public event BarriereMeldung? Ereignisse;
    public BarriereStand? Stand { get; private set; }
    public bool IstAktiv => Stand is not null;

    public void Aktiviere() => Stand = erfasse();

    /// <summary>Hört still auf: keine Ereignisse mehr bis zur nächsten Aktivierung.</summary>
    public void Deaktiviere() => Stand = null;

    /// <summary>Die Anwendung meldet einen neuen Stand; nur ein aktiver Baum gibt ihn weiter.</summary>
    public void Melde(BarriereStand stand, ReadOnlySpan<BarriereEreignis> ereignisse)
    {
        if (!IstAktiv) return;
        Stand = stand;
        Ereignisse?.Invoke(stand, ereignisse);
    }

    /// <summary>Führt eine Aktion am Knoten aus; <see langword="true"/>, wenn sie ausgeführt wurde.</summary>
    public bool FuehreAus(int id, BarriereAktion aktion, double erster = 0, double zweiter = 0, string? text = null) =>
        fuehreAus(id, aktion, erster, zweiter, text);
}

/// <summary>Ein unveränderlicher Stand des Baums.</summary>
public sealed class BarriereStand
{
    readonly Dictionary<int, BarriereKnoten> _knoten;

    public BarriereStand(IEnumerable<BarriereKnoten> knoten, int wurzelId, int fokusId)
    {
        _knoten = knoten.ToDictionary(k => k.Id);
        Wurzel = _knoten[wurzelId];
        FokusId = fokusId;
    }

    public BarriereKnoten Wurzel { get; }
    /// <summary>Der Knoten mit dem Tastaturfokus; ohne Fokus keine Kennung eines Knotens.</summary>
    public int FokusId { get; }
    public BarriereKnoten? Knoten(int id) => _knoten.GetValueOrDefault(id);

    /// <summary>Der tiefste, oberste Knoten an der Lage; sonst die Wurzel.</summary>
    public BarriereKnoten KnotenBei(Point p)
    {
        var knoten = Wurzel;
        for (bool tiefer = true; tiefer;)
        {
            tiefer = false;
            for (int i = knoten.Kinder.Length - 1; i >= 0; i--)
                if (Knoten(knoten.Kinder[i]) is { } kind && kind.Rechteck.Contains(p)) { knoten = kind; tiefer = true; break; }
        }
        return knoten;
    }
}

/// <summary>Ein Knoten des Barrierebaums; das Rechteck in geräteunabhängigen Pixeln der Fläche.</summary>
public sealed record BarriereKnoten(int Id, int ElternId, AutomationRolle Rolle, string Name = "")
{
    public int[] Kinder { get; init; } = [];
    public Rect Rechteck { get; init; }
    public BarriereMuster Muster { get; init; }
    public BarriereZustand Zustand { get; init; } = BarriereZustand.Aktiviert;
    public string Hilfetext { get; init; } = "";
    public string? Wert { get; init; }
    public bool Kennwort { get; init; }
    public bool WertNurLesen { get; init; }
    public AutomationLiveSetting Live { get; init; }
    public ToggleState Umschaltzustand { get; init; }
    public ExpandCollapseState Klappzustand { get; init; }
    public int ZeilenAnzahl { get; init; }
    public int SpaltenAnzahl { get; init; }
    /// <summary>Die Zeile ab 0; negativ, wo der Knoten kein Rasterelement ist.</summary>
    public int Zeile { get; init; } = -1;
    public int Spalte { get; init; }
    /// <summary>Die Stellung im Satz ab 1.</summary>
    public int PositionImSatz { get; init; }
    public BarriereBereich Bereich { get; init; }
    /// <summary>Die Bildlaufstellung in Prozent.</summary>
    public BarriereBildlauf Bildlauf { get; init; }
    public BarriereTextauswahl Text { get; init; }
}

public readonly record struct BarriereBereich(double Minimum, double Maximum, double Wert, bool NurLesen);
public readonly record struct BarriereBildlauf(bool RolltSenkrecht, bool RolltWaagrecht, double Senkrecht, double Waagrecht);
public readonly record struct BarriereTextauswahl(int AuswahlAnfang, int AuswahlLaenge);

/// <summary>Eine Änderung am Baum.</summary>
public readonly record struct BarriereEreignis(BarriereEreignisArt Art, int Id, BarriereEigenschaft Eigenschaften = 0, string? Text = null);

public enum BarriereEreignisArt { Neuaufbau, Erschienen, StrukturGeaendert, FokusGeaendert, EigenschaftGeaendert, TextGeaendert, Ankuendigung, InBaumEntfernt }

/// <summary>Welche Eigenschaften sich geändert haben.</summary>
[Flags]
public enum BarriereEigenschaft
{
    Rechteck = 0x1, Name = 0x2, Zustand = 0x4, Auswahl = 0x8, Wert = 0x10, Umschaltzustand = 0x20, Klappzustand = 0x40,
    Bereich = 0x80, Bildlauf = 0x100, Textauswahl = 0x200,
}

/// <summary>Die Aktionen; Blättern nimmt Schrittcodes (0 großer, 1 kleiner Schritt zurück, 2 keiner, 3 großer, 4 kleiner Schritt vor).</summary>
public enum BarriereAktion
{
    Aufrufen, Umschalten, Auswaehlen, AuswahlAufheben, Aufklappen, Zuklappen, Fokussieren, Erhoehen, Verringern,
    Blaettern, BereichSetzen, Markierung, Textersetzung,
}

[Flags]
public enum BarriereMuster
{
    Textbearbeitung = 0x1, Auszugsmuster = 0x2, Aufruf = 0x4, Umschalter = 0x8, Auswahlelement = 0x10,
    Bereichsmuster = 0x20, Bildlaufmuster = 0x40, Wertdarstellung = 0x80, Rastermuster = 0x100, Rasterelement = 0x200,
}

[Flags]
public enum BarriereZustand { Aktiviert = 0x1, Fokussierbar = 0x2, Fokussiert = 0x4, Ausgewaehlt = 0x8, Bearbeitbar = 0x10 }

/// <summary>Tabellenbezüge im Baum.</summary>
public static class BarriereTabelle
{
    /// <summary>Die Tabelle selbst oder ihr nächster Vorfahr mit dieser Rolle.</summary>
    public static BarriereKnoten? TabelleVon(BarriereStand stand, BarriereKnoten knoten)
    {
        for (BarriereKnoten? k = knoten; k is not null; k = k.Id == stand.Wurzel.Id ? null : stand.Knoten(k.ElternId))
            if (k.Rolle == AutomationRolle.Tabelle) return k;
        return null;
    }

    /// <summary>Ob unter der Tabelle ein Spaltenkopf steht.</summary>
    public static bool HatKoepfe(BarriereStand stand, BarriereKnoten tabelle) =>
        tabelle.Kinder.Any(id => stand.Knoten(id) is { } k && (k.Rolle == AutomationRolle.Spaltenkopf || HatKoepfe(stand, k)));

    /// <summary>Die Summe, bei <see cref="int.MaxValue"/> gesättigt.</summary>
    public static int Addiere(int a, int b) => (int)Math.Clamp((long)a + b, int.MinValue, int.MaxValue);
}
