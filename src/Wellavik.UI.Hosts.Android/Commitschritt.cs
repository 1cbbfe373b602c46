namespace Wellavik.UI.Hosts.Android;

/// <summary>Ein Commit-Schritt des Eingabeverbindungsspiegels.</summary>
internal enum Commitschritt : byte
{
    /// <summary>
    /// Text is 0, so an unset value reads as Text.
    /// </summary>
    Text,
    Eingabetaste,
}
