using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;

namespace Wellavik.UI;

/// <summary>
/// Fehler, die nicht dort aufschlagen dürfen, wo sie entstehen (etwa in einem Rückruf der Plattform):
/// gemerkt, und im UI-Thread wieder geworfen.
/// </summary>
public static class Ausnahmefalle
{
    static readonly ConcurrentQueue<Exception> Offen = new();

    /// <summary>Merkt einen Fehler zum späteren Werfen; aus jedem Thread.</summary>
    public static void Merke(Exception e) => Offen.Enqueue(e);

    /// <summary>Wirft, was gemerkt ist: einen Fehler mit seinem Stapel, mehrere gesammelt; ohne Fehler nichts.</summary>
    public static void WirfAusstehende()
    {
        var fehler = new List<Exception>();
        while (Offen.TryDequeue(out var e)) fehler.Add(e);
        Wirf(fehler);
    }

    /// <summary>Ruft jeden Empfänger eines Ereignisses einzeln; die Fehler werden erst nach dem letzten geworfen.</summary>
    public static void Rufe<T>(Action<T>? ereignis, T wert)
    {
        if (ereignis is null) return;
        var fehler = new List<Exception>();
        foreach (var empfaenger in ereignis.GetInvocationList())
            try { ((Action<T>)empfaenger)(wert); } catch (Exception e) { fehler.Add(e); }
        Wirf(fehler);
    }

    static void Wirf(List<Exception> fehler)
    {
        if (fehler.Count == 1) ExceptionDispatchInfo.Throw(fehler[0]);
        if (fehler.Count > 1) throw new AggregateException(fehler);
    }
}
