/*
 * Back goes to a bound text input; otherwise at most one visible window yields Hintergrund, and
 * more yield FrageSchliessen.
 */
namespace Wellavik.UI.Hosts.Android;

using Wellavik.UI.Eingabe;

internal static class AndroidZurueck
{
    public static Zurueckschritt Fenster(bool eingabeGebunden) =>
        eingabeGebunden ? Zurueckschritt.Eingabe : Zurueckschritt.Unbehandelt;

    public static Zurueckschritt Unbehandelt(int sichtbareFenster) =>
        sichtbareFenster <= 1 ? Zurueckschritt.Hintergrund : Zurueckschritt.FrageSchliessen;
}
