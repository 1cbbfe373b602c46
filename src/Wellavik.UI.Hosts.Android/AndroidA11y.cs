/*
 * Mirrors numeric constants from Android's accessibility framework as plain ints, for code that
 * drives virtual views through accessibility node actions and events. Actions, event types and
 * content-change types are single-bit values that can be OR-ed into masks. Selection modes and
 * live-region values are small enumerations that are compared for equality.
 */
using Android.Views;
using Android.Views.Accessibility;

namespace Wellavik.UI.Hosts.Android;

/// <summary>Nummern aus Androids Barrierefreiheit für virtuelle Sichten: Aktionen von <see cref="AccessibilityNodeInfo"/>, Ereignis- und Änderungsarten, Auswahlarten und Live-Bereiche.</summary>
internal static class AndroidA11y
{
    /// <summary>Nummer der <see cref="Android.Views.View"/> selbst in <c>PerformAccessibilityAction</c>.</summary>
    public const int Ansicht = -1;

    /// <summary>
    /// int.MinValue differs from Ansicht (-1), so a missing number can never be mistaken for the
    /// view itself.
    /// </summary>
    public const int KeineKennung = int.MinValue;

    // AccessibilityNodeInfo.ACTION_*
    public const int Fokus = 0x1;
    public const int FokusWeg = 0x2;
    public const int Auswahl = 0x4;
    public const int AuswahlWeg = 0x8;
    public const int Klick = 0x10;
    /// <summary>
    /// Accessibility focus (0x40) is separate from input focus (0x1); a screen reader's cursor can
    /// move without changing the keyboard target.
    /// </summary>
    public const int BarriereFokus = 0x40;
    public const int BarriereFokusWeg = 0x80;
    public const int Vor = 0x1000;
    public const int Zurueck = 0x2000;
    public const int TextAuswahl = 0x20000;
    public const int Aufklappen = 0x40000;
    public const int Zuklappen = 0x80000;
    public const int TextSetzen = 0x200000;

    // AccessibilityEvent.TYPE_*
    public const int Geklickt = 0x1;
    public const int Gewaehlt = 0x4;
    public const int Fokussiert = 0x8;
    public const int TextGeaendert = 0x10;
    public const int Inhalt = 0x800;
    public const int Gerollt = 0x1000;
    public const int TextauswahlGeaendert = 0x2000;
    public const int FensterZustand = 0x20;
    public const int Ansage = 0x4000;
    public const int BarriereFokussiert = 0x8000;
    public const int BarriereFokusGeloescht = 0x10000;
    public const int HoverBetreten = 0x80;
    public const int HoverVerlassen = 0x100;

    // AccessibilityEvent.CONTENT_CHANGE_TYPE_*
    public const int AenderungTeilbaum = 0x1;
    /// <summary>
    /// The values are not listed in numeric order, which is harmless because each is a distinct bit
    /// and several can be combined in one change event.
    /// </summary>
    public const int AenderungBereichErschienen = 0x10;
    public const int AenderungText = 0x2;
    public const int AenderungBeschreibung = 0x4;
    public const int AenderungZustand = 0x40;

    // CollectionInfo.SELECTION_MODE_*
    public const int AuswahlKeine = 0;
    public const int AuswahlEinzeln = 1;
    public const int AuswahlMehrere = 2;

    // View.ACCESSIBILITY_LIVE_REGION_*
    public const int LiveAus = 0;
    public const int LiveHoeflich = 1;
    public const int LiveBestimmt = 2;
}
