// Steht für Android: Android.OS — der Hauptlooper und sein Handler, Bundles, Binder, Dateideskriptoren.
using Android.Views;
using Java.Lang;

namespace Android.OS;

/// <summary>Ein Speicher von Schlüsseln und Werten.</summary>
public sealed class Bundle : Java.Lang.Object
{
    readonly Dictionary<string, object?> _werte = [];

    T? Lies<T>(string? key) => key is not null && _werte.GetValueOrDefault(key) is T wert ? wert : default;

    public byte[]? GetByteArray(string? key) => Lies<byte[]>(key);
    public void PutByteArray(string? key, byte[]? value) => _werte[key ?? ""] = value;
    public string? GetCharSequence(string? key) => Lies<string>(key);
    public void PutCharSequence(string? key, string? value) => _werte[key ?? ""] = value;
    public int GetInt(string? key) => Lies<int>(key);
    public float GetFloat(string? key, float defaultValue) => key is not null && _werte.GetValueOrDefault(key) is float f ? f : defaultValue;
}

/// <summary>Die Nachrichtenschlange des Hauptthreads. Wer den Stellvertreter treibt, lässt sie mit Instrumentation.WaitForIdleSync laufen.</summary>
public sealed class Looper : Java.Lang.Object
{
    readonly Queue<IRunnable> _schlange = new();

    public static Looper? MainLooper { get; } = new();

    internal void Stelle(IRunnable r)
    {
        lock (_schlange) _schlange.Enqueue(r);
    }

    internal void Stelle(Action arbeit) => Stelle(new Lauf(arbeit));

    /// <summary>Arbeitet die Schlange ab, bis sie leer ist, dann ein Bild, dann wieder die Schlange. Ein Fehler dringt durch; der Rest bleibt eingereiht.</summary>
    internal void Pumpe()
    {
        Leere();
        foreach (var rueckruf in Choreographer.Instance!.Faellige()) rueckruf.DoFrame(System.Diagnostics.Stopwatch.GetTimestamp() * (1_000_000_000 / System.Diagnostics.Stopwatch.Frequency));
        Leere();
    }

    void Leere()
    {
        for (int i = 0; i < 100_000; i++)
        {
            IRunnable? r;
            lock (_schlange) if (!_schlange.TryDequeue(out r)) return;
            r.Run();
        }
    }

    sealed class Lauf(Action arbeit) : Java.Lang.Object, IRunnable
    {
        public void Run() => arbeit();
    }
}

public class Handler(Looper looper) : Java.Lang.Object
{
    /// <summary>Reiht die Arbeit in den Looper ein; aus jedem Thread.</summary>
    public bool Post(IRunnable r)
    {
        looper.Stelle(r);
        return true;
    }
}

public interface IBinder { }

public class Binder : Java.Lang.Object, IBinder { }

public sealed class CancellationSignal : Java.Lang.Object { }

/// <summary>Eine offene Datei, vom Druckspooler ausgegeben.</summary>
public sealed class ParcelFileDescriptor : Java.Lang.Object
{
    readonly FileStream _datei;

    internal ParcelFileDescriptor(FileStream datei) => _datei = datei;

    public int Fd => (int)_datei.SafeFileHandle.DangerousGetHandle();
    public void Close() => _datei.Dispose();
}
