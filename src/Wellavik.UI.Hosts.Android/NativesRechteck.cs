using System.Runtime.InteropServices;

namespace Wellavik.UI.Hosts.Android;

/// <summary>Der schmutzige Bereich der Aktualisierung (NDK <c>ARect</c>).</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct NativesRechteck
{
    /// <summary>
    /// Edge coordinates, not a size; width is Rechts minus Links.
    /// </summary>
    public int Links;
    public int Oben;
    public int Rechts;
    public int Unten;
}
