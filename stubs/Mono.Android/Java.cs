// Stands in for Android: the Java peers of Mono.Android.

namespace Java.Lang
{
    /// <summary>The root of the Java peers.</summary>
    public class Object : IDisposable
    {
        public nint Handle { get; protected set; }
        public virtual void Dispose() { }
    }

    public interface ICharSequence { }

    public sealed class String(string s) : Object, ICharSequence
    {
        public override string ToString() => s;
    }

    public interface IRunnable
    {
        void Run();
    }
}

namespace Android.Runtime
{
    public static class JNIEnv
    {
        public static nint Handle => 1;
    }
}
