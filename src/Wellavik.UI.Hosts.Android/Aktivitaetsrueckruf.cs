namespace Wellavik.UI.Hosts.Android;

/// <summary>Welcher Haltezyklus-Rückruf der Aktivität.</summary>
internal enum Aktivitaetsrueckruf : byte
{
    /// <summary>
    /// Values follow declaration order, so inserting a member shifts every later value.
    /// </summary>
    Start,
    Resume,
    Pause,
    Stop,
    Destroy,
}
