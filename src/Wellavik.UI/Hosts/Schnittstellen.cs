using System.ComponentModel;
using Wellavik.UI.Controls;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.Barriere;
using Wellavik.UI.Media;
using Wellavik.UI.Raster;

namespace Wellavik.UI.Hosts;

/// <summary>Ein Fenster, wie ein Host es dem Rahmenwerk gibt. Nur aus dem erzeugenden Thread zu benutzen.</summary>
public interface IHostWindow : IDisposable
{
    double Skalierung { get; }
    Size Groesse { get; }
    event Action<EingabeEreignis>? Eingabe;
    event Action<FensterAenderung>? Geaendert;
    /// <summary>Ein angeforderter Takt, in Millisekunden.</summary>
    event Action<long>? BildTakt;
    event Action<CancelEventArgs>? SchliessenAngefragt;
    void Zeige();
    /// <summary>Bittet um einen <see cref="BildTakt"/> zum nächsten Bild.</summary>
    void FordereBildAn();
    WindowState Zustand { get; }
    void SetzeZustand(WindowState zustand);
    /// <summary>Zeigt ein gerendertes Bild; die geänderten Bereiche dürfen leer sein.</summary>
    void ZeigeBereiche(ReadOnlySpan<PixelRechteck> geaendert, PixelFlaeche flaeche);
    /// <summary>Ein gesperrtes Fenster bekommt keine Eingabe.</summary>
    void Sperre(bool gesperrt);
}

public interface IFensterHost
{
    IHostWindow ErzeugeFenster(FensterOptionen optionen);
}

public interface IWellavikHost
{
    void Starte(Action anwendungsStart);
    SystemDarstellung LeseSystemDarstellung();
    event Action<SystemDarstellung>? SystemDarstellungGeaendert;
}

public interface IHostLebenszyklus
{
    Lebenszyklus Lebenszyklus { get; }
}

public interface IHostTexteingabe
{
    void SetzeTexteingabe(TexteingabeZustand zustand);
}

public interface IHostBarriere
{
    void SetzeBarriere(Barrierebaum? baum);
}

public interface IHostEinzuege
{
    /// <summary>Die Einzüge; ihre Änderung meldet <see cref="FensterAenderungsArt.Einzüge"/>.</summary>
    Fenstereinzuege Einzuege { get; }
}

public interface IHostZurueck
{
    /// <summary>Das Rahmenwerk hat <see cref="EingabeArt.Zurueck"/> nicht verbraucht.</summary>
    void ZurueckUnbehandelt();
}

public interface IHostAblage
{
    void SetzeAblageziel(EingabeVerwaltung? ziel);
}

public interface IHostZiehen
{
    bool KannZiehenHinaus { get; }
    Task<DragDropEffects> ZieheHinausAsync(DataObject daten, DragDropEffects erlaubt);
}

public sealed record FensterOptionen;

public sealed record FensterAenderung(FensterAenderungsArt Art, Size Groesse, double Skalierung);

public enum FensterAenderungsArt
{
    Aktiviert, Deaktiviert, Maßstab, Fläche, Einzüge, Vollbild, VollbildEnde, Verborgen, Sichtbar, Speicherdruck, Geschlossen,
}

/// <summary>Die Einzüge eines Fensters: der sichere Bereich und die Tastatur.</summary>
public readonly record struct Fenstereinzuege(Thickness Sicher, Thickness Tastatur)
{
    /// <summary>Begrenzt beide Ränder auf die Fläche: endlich, nicht negativ, gegenüberliegende Seiten zusammen nie größer als sie.</summary>
    public static Fenstereinzuege Begrenzt(Thickness sicher, Thickness tastatur, Size flaeche) =>
        new(Begrenze(sicher, flaeche), Begrenze(tastatur, flaeche));

    static Thickness Begrenze(Thickness t, Size f)
    {
        double b = Endlich(f.Width), h = Endlich(f.Height);
        double links = Math.Min(Endlich(t.Left), b), oben = Math.Min(Endlich(t.Top), h);
        return new(links, oben, Math.Min(Endlich(t.Right), b - links), Math.Min(Endlich(t.Bottom), h - oben));
    }

    static double Endlich(double x) => double.IsFinite(x) && x > 0 ? x : 0;
}

/// <summary>Wie das System aussieht.</summary>
public sealed record SystemDarstellung(Color Akzent, bool Dunkel, bool HoherKontrast, string Schrift, double? Schriftskalierung, bool AnimationenAus);

public enum Lebensphase { Versteckt, Im_Hintergrund, Aktiv, Beendet }

public enum Speicherdruck { Maessig, Knapp, Kritisch }

/// <summary>Der Lebenszyklus der Anwendung: der Host meldet, die Anwendung hört zu. Fehler der Zuhörer gehen an den Host.</summary>
public sealed class Lebenszyklus(Action<Exception> fehler)
{
    public Lebensphase Phase { get; private set; }
    public event Action<Lebensphase>? PhaseGeaendert;
    public event Action<Speicherdruck>? Speicher;
    /// <summary>Liefert den zu sichernden Stand der Anwendung.</summary>
    public Func<byte[]?>? Sichern { get; set; }
    /// <summary>Der beim Start wiederhergestellte Stand.</summary>
    public byte[]? Wiederhergestellt { get; private set; }

    public void Melde(Lebensphase phase)
    {
        if (phase == Phase) return;
        Phase = phase;
        Rufe(PhaseGeaendert, phase);
    }

    public byte[]? Sichere()
    {
        try { return Sichern?.Invoke(); }
        catch (Exception e) { fehler(e); return null; }
    }

    public void StelleWiederHer(byte[] daten) => Wiederhergestellt = daten;

    public void MeldeSpeicher(Speicherdruck druck) => Rufe(Speicher, druck);

    void Rufe<T>(Action<T>? ereignis, T wert)
    {
        try { Ausnahmefalle.Rufe(ereignis, wert); } catch (Exception e) { fehler(e); }
    }
}
