namespace Wellavik.UI.Hosts.Android;

/// <summary>Was die Sicht nach der Eingabemeldung zu tun hat, um den Schirm der Tastatur nachzuführen.</summary>
internal enum Tastaturflanke : byte
{
    /// <summary>Keine — es wird nichts geöffnet und nichts geschlossen.</summary>
    Keine,

    /// <summary>Die Texteingabe ist neu erschienen — die Tastatur muss aufgefaltet werden.</summary>
    Erschienen,

    /// <summary>Die Texteingabe ist weg — die Tastatur wird eingeklappt.</summary>
    Zu,
}
