using System;

namespace Wellavik.UI.Hosts.Android;

/// <summary>Unterdrückt die Wiederholung derselben Fehlermeldung (gleicher Typ und Text) — sonst flutet eine Rückrufschleife das Systemprotokoll.</summary>
internal sealed class Fehlerfilter
{
    private string? _letzter;

    /// <summary>Liefert <see langword="true"/>, wenn die Meldung neu ist und gemeldet werden soll.</summary>
    public bool Neu(Exception e)
    {
        string schluessel = e.GetType().FullName + ":" + e.Message;
        // Only the immediately previous key is kept: A, B, A reports all three.
        if (schluessel == _letzter)
        {
            return false;
        }
        _letzter = schluessel;
        return true;
    }
}
