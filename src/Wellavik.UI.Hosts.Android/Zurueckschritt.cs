namespace Wellavik.UI.Hosts.Android;

/// <summary>Was die Zurück-Taste zu tun hat.</summary>
internal enum Zurueckschritt : byte
{
    /// <summary>
    /// Eingabe is 0, so an unset value reads as Eingabe.
    /// </summary>
    Eingabe,

    Unbehandelt,

    FrageSchliessen,

    Hintergrund,
}
