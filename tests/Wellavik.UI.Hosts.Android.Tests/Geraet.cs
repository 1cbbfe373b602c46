/*
 * Drives an Android activity by hand through Instrumentation so that host tests run against a real
 * activity. Geraet creates a Testaktivitaet, then calls create, start and resume in that order and
 * waits until the main thread is idle. Dispose destroys the activity unless that has already
 * happened. Testaktivitaet overrides Starte to open and show a window, and it records that
 * window's input events and change kinds in lists that tests read afterwards. Tests in this
 * assembly run one at a time.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Wellavik.UI.Hosts.Android.Tests;

/// <summary>Eine Anwendung des Tests: ihr Start zeigt ein Fenster, das festhält, was es bekommt.</summary>
sealed class Testaktivitaet : WellavikActivity
{
    public AndroidHost H => Host;
    /// <summary>
    /// Assigned only in Starte, so it is null until the lifecycle calls in the Geraet constructor
    /// have run.
    /// </summary>
    public AndroidFenster Fenster = null!;
    public readonly List<EingabeEreignis> Eingaben = [];
    public readonly List<FensterAenderungsArt> Aenderungen = [];

    protected override void Starte(AndroidHost host)
    {
        Fenster = Oeffne();
        Fenster.Zeige();
    }

    /// <summary>
    /// With hoert false the window still records change kinds but not input events.
    /// </summary>
    public AndroidFenster Oeffne(bool hoert = true)
    {
        // The cast throws if the host returns a window that is not an AndroidFenster.
        var f = (AndroidFenster)H.ErzeugeFenster(new FensterOptionen());
        if (hoert) f.Eingabe += Eingaben.Add;
        f.Geaendert += a => Aenderungen.Add(a.Art);
        return f;
    }
}

/// <summary>Spielt Android: startet eine Testaktivität bis zum ersten Bild und beendet sie wieder.</summary>
sealed class Geraet : IDisposable
{
    public readonly Instrumentation Android = new();
    public readonly Testaktivitaet Aktivitaet = new();

    public Geraet(Bundle? zustand = null)
    {
        // zustand lets a test pass in a saved bundle, which simulates recreating the activity.
        Android.CallActivityOnCreate(Aktivitaet, zustand);
        Android.CallActivityOnStart(Aktivitaet);
        Android.CallActivityOnResume(Aktivitaet);
        // Waiting for idle lets work posted during the lifecycle calls finish before the test
        // inspects anything.
        Leerlauf();
    }

    public AndroidFenster Fenster => Aktivitaet.Fenster;
    public WellavikFlaeche Flaeche => Aktivitaet.H.Flaeche;
    public void Leerlauf() => Android.WaitForIdleSync();

    /// <summary>Das Ergebnis einer Aufgabe, die schon fertig sein muss: ein Test wartet nie.</summary>
    public static T Ergebnis<T>(Task<T> aufgabe)
    {
        // Without this check, Result on an unfinished task would block, and the test would hang
        // instead of failing.
        Assert.True(aufgabe.IsCompleted, "Die Aufgabe ist nicht fertig.");
        return aufgabe.Result;
    }

    /// <summary>
    /// Builds one pointer entry per tuple. All entries share one tool type, pressure is fixed at
    /// 0.5, and the down and event times are zero.
    /// </summary>
    public static MotionEvent Zeiger(MotionEventActions aktion, MotionEventToolType werkzeug, MotionEventButtonState knoepfe,
        params (int Id, float X, float Y)[] zeiger) =>
        MotionEvent.Obtain(0, 0, aktion, zeiger.Length,
            [.. zeiger.Select(z => new MotionEvent.PointerProperties { Id = z.Id, ToolType = werkzeug })],
            [.. zeiger.Select(z => new MotionEvent.PointerCoords { X = z.X, Y = z.Y, Pressure = 0.5f })], 0, knoepfe, 1, 1, 0, 0, 0, 0);

    public void Dispose()
    {
        // The check lets Dispose run after a test that has already destroyed the activity.
        if (!Aktivitaet.IsDestroyed) Android.CallActivityOnDestroy(Aktivitaet);
        Leerlauf();
    }
}
