namespace Wellavik.UI.Threading;

/// <summary>Die Dringlichkeit einer Arbeit.</summary>
public enum DispatcherPrioritaet { Normal }

/// <summary>Die Arbeitsschlange eines UI-Threads. Arbeit kommt aus jedem Thread, abgearbeitet wird im eigenen.</summary>
public sealed class Dispatcher : IDisposable
{
    /// <summary>
    /// Each thread sees only the dispatcher it created itself; calling Erzeuge again on the same
    /// thread replaces it.
    /// </summary>
    [ThreadStatic] static Dispatcher? _aktuell;
    readonly object _sperre = new();
    readonly List<Action> _schlange = [];
    Action? _wecker;
    bool _geweckt;

    Dispatcher() { }

    /// <summary>Der Dispatcher des aufrufenden Threads, falls einer erzeugt wurde.</summary>
    public static Dispatcher? Aktuell => _aktuell;

    /// <summary>Erzeugt den Dispatcher des aufrufenden Threads.</summary>
    public static Dispatcher Erzeuge() => _aktuell = new Dispatcher();

    /// <summary>Stellt eine Arbeit an; aus jedem Thread.</summary>
    public void Poste(Action arbeit)
    {
        ArgumentNullException.ThrowIfNull(arbeit);
        lock (_sperre) _schlange.Add(arbeit);
        Wecke();
    }

    /// <summary>Arbeitet ab, was bei Beginn anstand. Ein Fehler bricht ab, der Rest bleibt und weckt erneut.</summary>
    public void Abarbeiten(DispatcherPrioritaet mindestens)
    {
        Action[] jetzt;
        // Snapshot and clear under the lock, then run outside it, so work may post more work; that
        // lands in the next round, and clearing _geweckt lets such a post wake again.
        lock (_sperre) { jetzt = [.. _schlange]; _schlange.Clear(); _geweckt = false; }
        for (int i = 0; i < jetzt.Length; i++)
        {
            try { jetzt[i](); }
            catch
            {
                // The unrun rest goes back to the front, ahead of anything posted meanwhile, so
                // order holds.
                lock (_sperre) _schlange.InsertRange(0, jetzt[(i + 1)..]);
                Wecke();
                throw;
            }
        }
    }

    /// <summary>Der Weckruf der Plattform: einmal je Abarbeiten, nie mehr nach dem Abmelden.</summary>
    internal void SetzeWecker(Action? wecker)
    {
        lock (_sperre) { _wecker = wecker; _geweckt = false; }
        Wecke();
    }

    void Wecke()
    {
        lock (_sperre)
        {
            // At most one wake per round, and none without a waker or with an empty queue.
            if (_geweckt || _wecker is null || _schlange.Count == 0) return;
            _geweckt = true;
            _wecker();
        }
    }

    public void Dispose()
    {
        // The slot is per thread, so it is cleared only when disposed on its own thread.
        if (_aktuell == this) _aktuell = null;
        lock (_sperre) { _schlange.Clear(); _wecker = null; }
    }
}

/// <summary>Verbindet einen Dispatcher mit der Schleife der Plattform: liegt Arbeit an, wird geweckt.</summary>
public sealed class Weckdienst : IDisposable
{
    readonly Dispatcher _dispatcher;

    public Weckdienst(Dispatcher dispatcher, Action wecken)
    {
        ArgumentNullException.ThrowIfNull(wecken);
        _dispatcher = dispatcher;
        dispatcher.SetzeWecker(wecken);
    }

    public void Dispose() => _dispatcher.SetzeWecker(null);
}
