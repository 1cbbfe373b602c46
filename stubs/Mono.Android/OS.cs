// Stands in for Android: Android.OS — the main looper and its handler, bundles, binders, file descriptors.
using Android.Views;
using Java.Lang;

namespace Android.OS;

/// <summary>A key/value store.</summary>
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

/// <summary>The message queue of the main thread. Whoever drives the stand-in runs it with Instrumentation.WaitForIdleSync.</summary>
public sealed class Looper : Java.Lang.Object
{
    readonly Queue<IRunnable> _schlange = new();

    public static Looper? MainLooper { get; } = new();

    internal void Stelle(IRunnable r)
    {
        lock (_schlange) _schlange.Enqueue(r);
    }

    internal void Stelle(Action arbeit) => Stelle(new Lauf(arbeit));

    /// <summary>Runs the queue until it is empty, then one frame, then the queue again. A failure surfaces; the rest stays queued.</summary>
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
    /// <summary>Queues the runnable on the looper; from any thread.</summary>
    public bool Post(IRunnable r)
    {
        looper.Stelle(r);
        return true;
    }
}

public interface IBinder { }

public class Binder : Java.Lang.Object, IBinder { }

public sealed class CancellationSignal : Java.Lang.Object { }

/// <summary>An open file, handed out by the print spooler.</summary>
public sealed class ParcelFileDescriptor : Java.Lang.Object
{
    readonly FileStream _datei;

    internal ParcelFileDescriptor(FileStream datei) => _datei = datei;

    public int Fd => (int)_datei.SafeFileHandle.DangerousGetHandle();
    public void Close() => _datei.Dispose();
}
