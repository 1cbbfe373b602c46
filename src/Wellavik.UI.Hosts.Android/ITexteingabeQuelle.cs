using Wellavik.UI.Eingabe;

namespace Wellavik.UI.Hosts.Android;

/// <summary>
/// Was die Verbindung vom Fenster fragt: ob es Texteingabe will und welchen Stand es hat.
/// </summary>
internal interface ITexteingabeQuelle
{
    /// <summary>Ob das Fenster gezeigt wird — nur ein gezeigtes gibt seine Texteingabe.</summary>
    bool Sichtbar { get; }

    /// <summary>Der Stand, der dem Rahmenwerk gemeldet wird.</summary>
    TexteingabeZustand Texteingabe { get; }
}
