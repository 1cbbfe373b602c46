/*
 * Declares NDK interop for drawing pixels straight into an Android Surface. The usual order is to
 * get a window from a Surface, set its geometry, lock it to fill NativerPuffer, unlock and post
 * the frame, and finally release the window.
 */
using System.Runtime.InteropServices;

namespace Wellavik.UI.Hosts.Android;

/// <summary>Der Pixelspeicher einer gesperrten Oberfläche (<c>ANativeWindow_Buffer</c>).</summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct NativerPuffer
{
    public int Breite;
    public int Hoehe;
    /// <summary>
    /// The stride is counted in pixels rather than bytes, so a row can be wider than Breite.
    /// </summary>
    public int Schritt;
    public int Format;
    public void* Bits;
    /// <summary>
    /// Reserved words pad the struct to the NDK layout so that lock can write the whole buffer.
    /// </summary>
    public fixed uint Reserviert[6];
}

/// <summary>Das Fenster der Oberfläche (NDK: <c>android/native_window.h</c>).</summary>
internal static partial class NativesFenster
{
    private const string Bibliothek = "android";

    /// <summary>Pixelformat RGBA8888 (<c>AHARDWAREBUFFER_FORMAT_R8G8B8A8_UNORM</c>).</summary>
    public const int Rgba8888 = 0x1;

    [LibraryImport(Bibliothek, EntryPoint = "ANativeWindow_fromSurface")]
    public static partial nint AusSurface(nint jniEnv, nint surface);

    [LibraryImport(Bibliothek, EntryPoint = "ANativeWindow_release")]
    public static partial void Freigeben(nint fenster);

    [LibraryImport(Bibliothek, EntryPoint = "ANativeWindow_setBuffersGeometry")]
    public static partial int SetzeGeometrie(nint fenster, int breite, int hoehe, int format);

    /// <summary>
    /// A null dirty rectangle locks the whole window.
    /// </summary>
    [LibraryImport(Bibliothek, EntryPoint = "ANativeWindow_lock")]
    public static unsafe partial int Sperre(nint fenster, NativerPuffer* puffer, NativesRechteck* schmutz);

    [LibraryImport(Bibliothek, EntryPoint = "ANativeWindow_unlockAndPost")]
    public static partial int EntsperreUndZeige(nint fenster);
}
