/*
 * New geometry is needed on any size change; copying needs successful geometry and one of the two
 * RGBA formats.
 */
namespace Wellavik.UI.Hosts.Android;

using Wellavik.UI.Hosts;

internal static class AndroidPuffer
{
    public const int FormatRgba8888 = 1;
    public const int FormatRgbx8888 = 2;

    public static bool GeometrieNoetig(int letzteBreite, int letzteHoehe, int breite, int hoehe) =>
        breite != letzteBreite || hoehe != letzteHoehe;

    public static bool KannKopieren(bool geometrieErfolgreich, int format) =>
        geometrieErfolgreich && format is FormatRgba8888 or FormatRgbx8888;
}
