// Steht für Android: die Java-Gegenstücke von Mono.Android.

namespace Java.Lang
{
    /// <summary>Die Wurzel der Java-Gegenstücke.</summary>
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
        /// <summary>
        /// A fixed 1 here, unlike Android's per-thread JNI environment pointer.
        /// </summary>
        public static nint Handle => 1;
    }
}
