using Wellavik.UI.Controls;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Media;

namespace Wellavik.UI.Hosts.Plattform;

/// <summary>Maße der Plattform.</summary>
public static class Plattformmass
{
    /// <summary>Eine als Teiler taugliche Dichte, zwischen 0,25 und 16; ungültig wird 1. Zweimal begrenzt ist einmal begrenzt.</summary>
    public static double Begrenze(double dichte) => double.IsFinite(dichte) && dichte > 0 ? Math.Clamp(dichte, 0.25, 16) : 1;

    /// <summary>Bildpunkte in geräteunabhängige Pixel.</summary>
    public static Point InEinheiten(float x, float y, double skalierung)
    {
        double m = Begrenze(skalierung);
        return new(Endlich(x / m), Endlich(y / m));
    }

    static double Endlich(double x) => double.IsFinite(x) ? x : 0;
}

/// <summary>Was an der Bildschirmtastatur zu tun ist.</summary>
public enum Tastaturschritt { OhneVeraenderung, Zeigen, Neustart, Verbergen }

/// <summary>Wann die Bildschirmtastatur erscheint, neu startet oder geht. Ein Wechsel zwischen zwei Feldern schließt sie nicht.</summary>
public sealed class Tastaturplan
{
    TexteingabeZustand _gewollt;
    bool _offen;

    public bool VerbergenAusstehend { get; private set; }

    public static bool WillTastatur(ref TexteingabeZustand z) => z.Aktiv;

    public Tastaturschritt Melde(ref TexteingabeZustand z)
    {
        var alt = _gewollt;
        _gewollt = z;
        if (z.Aktiv && !alt.Aktiv)
        {
            VerbergenAusstehend = false;
            if (_offen) return Tastaturschritt.Neustart;
            _offen = true;
            return Tastaturschritt.Zeigen;
        }
        if (z.Aktiv) return z == alt ? Tastaturschritt.OhneVeraenderung : Tastaturschritt.Neustart;
        if (alt.Aktiv) VerbergenAusstehend = _offen;
        return Tastaturschritt.OhneVeraenderung;
    }

    /// <summary>Nach dem Posten: ist die Eingabe noch immer weg, geht die Tastatur.</summary>
    public Tastaturschritt Pruefe()
    {
        if (!VerbergenAusstehend) return Tastaturschritt.OhneVeraenderung;
        VerbergenAusstehend = false;
        if (_gewollt.Aktiv) return Tastaturschritt.OhneVeraenderung;
        _offen = false;
        return Tastaturschritt.Verbergen;
    }

    /// <summary>Nach einer Berührung, oder wenn die Tastatur von selbst erschien.</summary>
    public Tastaturschritt NachBeruehrung()
    {
        if (!_gewollt.Aktiv || _offen) return Tastaturschritt.OhneVeraenderung;
        _offen = true;
        return Tastaturschritt.Zeigen;
    }

    public void VomSystemGeschlossen() => _offen = VerbergenAusstehend = false;

    /// <summary>Die Aktivität hielt an; der gewollte Stand bleibt, damit eine Berührung die Tastatur wieder öffnet.</summary>
    public void Zuruecksetzen() => _offen = VerbergenAusstehend = false;
}

/// <summary>Was ein Telefon aus einem Fensterzustand macht.</summary>
public static class MobilZustand
{
    /// <summary>Der neue Zustand, oder <see langword="null"/>, wenn sich nichts ändert.</summary>
    public static WindowState? Wechsel(WindowState aktuell, WindowState gewuenscht)
    {
        var ziel = gewuenscht == WindowState.Bildschirmfuellend ? gewuenscht : WindowState.Normal;
        return ziel == aktuell ? null : ziel;
    }
}

/// <summary>Die Komposition einer Eingabemethode: markierter Text, der noch nicht eingegeben ist.</summary>
public sealed class MarkierterText(Kompositionsfolge folge)
{
    string? _markiert;

    public bool HatMarkierung => _markiert is not null;

    /// <summary>Setzt den markierten Text; ein leerer beendet die Komposition, ohne einzugeben.</summary>
    public void Markiere(string text, int cursor, long zeit)
    {
        if (text.Length == 0)
        {
            if (_markiert is null) return;
            _markiert = null;
            folge.Abbruch(zeit);
            return;
        }
        if (_markiert is null) folge.Beginn(zeit);
        _markiert = text;
        folge.Aenderung(text, Math.Clamp(cursor, 0, text.Length), zeit);
    }

    /// <summary>Gibt Text ein; eine laufende Komposition wird durch ihn ersetzt.</summary>
    public void Fuege(string? text, long zeit, ModifierKeys mod)
    {
        text ??= "";
        if (_markiert is not null) { _markiert = null; folge.Ende(text, zeit); }
        else if (text.Length > 0) folge.Text(text, mod, zeit);
    }

    /// <summary>Gibt die Komposition ein, wie sie steht.</summary>
    public void Entmarkiere(long zeit)
    {
        if (_markiert is not { } text) return;
        _markiert = null;
        folge.Ende(text, zeit);
    }
}

/// <summary>Macht aus den Schritten der Komposition Eingabeereignisse in ihrer Reihenfolge.</summary>
public sealed class Kompositionsfolge(Action<EingabeEreignis> ziel)
{
    internal void Beginn(long zeit) => Gib(EingabeArt.KompositionBeginn, "", 0, 0, zeit);
    internal void Aenderung(string text, int cursor, long zeit) => Gib(EingabeArt.KompositionAenderung, text, cursor, 0, zeit);
    internal void Ende(string text, long zeit) => Gib(EingabeArt.KompositionEnde, text, text.Length, 0, zeit);
    internal void Abbruch(long zeit) => Gib(EingabeArt.KompositionAbbruch, "", 0, 0, zeit);
    internal void Text(string text, ModifierKeys mod, long zeit) => Gib(EingabeArt.Texteingabe, text, text.Length, mod, zeit);

    void Gib(EingabeArt art, string text, int cursor, ModifierKeys mod, long zeit) =>
        ziel(EingabeEreignis.Eingabetext(art, text, cursor, mod, zeit));
}
