using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.Versioning;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.Accessibility;
using Java.Lang;
using Wellavik.UI.Hosts.Barriere;
using Wellavik.UI.Media;
using Exception = System.Exception;

namespace Wellavik.UI.Hosts.Android;

/// <summary>
/// Bildet den Barrierebaum des Hosts auf die virtuellen Knoten eines
/// <see cref="AccessibilityNodeProvider"/> ab. Ein virtueller Knoten entspricht einem
/// Barrierebaum-Knoten; die Fläche selbst ist die Wurzel.
/// </summary>
/// <remarks>
/// Der Anbieter hält den Barrierebaum nicht, sondern fragt den <see cref="AndroidHost"/>-Host danach.
/// Änderungen am Baum werden ihm über <see cref="Melde"/> gemeldet.
/// </remarks>
internal sealed class WellavikKnotenAnbieter : AccessibilityNodeProvider
{
    private readonly WellavikFlaeche _flaeche;
    private readonly AndroidHost _host;
    /// <summary>
    /// Reused buffer for the surface's screen position.
    /// </summary>
    private readonly int[] _ort = new int[2];
    /// <summary>
    /// Shared event buffer. Each user clears it, fills it and sends it in one go.
    /// </summary>
    private readonly List<(int Id, int Typ, int Aenderung, string? Text)> _liste = [];

    /// <summary>
    /// Der barrierefrei fokussierte virtuelle Knoten. <see cref="AndroidA11y.KeineKennung"/>, solange keiner
    /// fokussiert ist.
    /// </summary>
    private int _barriereFokus = AndroidA11y.KeineKennung;

    /// <summary>Der zuletzt überfahrene Knoten zwecks der Hover-Ereignisse.</summary>
    private int _hoverZuletzt = AndroidA11y.KeineKennung;

    public WellavikKnotenAnbieter(WellavikFlaeche flaeche, AndroidHost host)
    {
        _flaeche = flaeche;
        _host = host;
    }

    private Barrierebaum? Baum => _host.Oberstes?.Barriere;

    /// <summary>
    /// Events are built only while the accessibility manager exists and is enabled.
    /// </summary>
    private bool Laeuft => _flaeche.Manager is { IsEnabled: true };

    /// <summary>
    /// Aktiviert den Baum bei Bedarf und liefert seinen Stand; <see langword="null"/>, solange kein
    /// Baum da oder er nicht aktiv ist.
    /// </summary>
    private BarriereStand? Stand()
    {
        Barrierebaum? baum = Baum;
        if (baum == null) return null;
        // Reading the state may activate the tree as a side effect.
        if (AndroidBarriere.Aktivieren(Laeuft, baum.IstAktiv)) baum.Aktiviere();
        return baum.IstAktiv ? baum.Stand : null;
    }

    private static AccessibilityNodeInfo.AccessibilityAction Aktion(int bit)
    {
        // bit must have exactly one bit set, and its position picks the cache slot, so 16 gives
        // index 4. Each action object is created once and then reused.
        int index = BitOperations.TrailingZeroCount(bit);
        return AktionsObjekte[index] ??= new AccessibilityNodeInfo.AccessibilityAction(bit, (string?)null);
    }

    public override AccessibilityNodeInfo? CreateAccessibilityNodeInfo(int virtualViewId)
    {
        try
        {
            BarriereStand? stand = Stand();

            // View.NoId stands for the surface itself. Its children are the children of the tree
            // root.
            if (virtualViewId == View.NoId)
            {
                // Der umschlossene Knoten selbst (die Wurzel des Baums).
                AccessibilityNodeInfo wurzel = AccessibilityNodeInfo.Obtain(_flaeche);
                _flaeche.OnInitializeAccessibilityNodeInfo(wurzel);
                if (stand != null)
                {
                    foreach (int kind in stand.Wurzel.Kinder) wurzel.AddChild(_flaeche, kind);
                    if (OperatingSystem.IsAndroidVersionAtLeast(28))
                    {
                        string? titel = AndroidBarriere.Fenstertitel(stand.Wurzel);
                        if (titel != null) wurzel.PaneTitle = titel;
                    }
                }
                return wurzel;
            }

            BarriereKnoten? knoten = stand?.Knoten(virtualViewId);
            // The tree's own root is represented by View.NoId, never as a virtual node.
            if (knoten == null || knoten.Id == stand!.Wurzel.Id) return null;

            AccessibilityNodeInfo info = AccessibilityNodeInfo.Obtain(_flaeche, virtualViewId);
            AndroidKnoten a = AndroidBarriere.Knoten(knoten, stand!.FokusId == knoten.Id, _barriereFokus == knoten.Id, stand);
            double maszstab = _flaeche.Dichte;

            info.PackageName = _flaeche.Context?.PackageName;
            info.ClassName = a.Klasse;
            info.TextFormatted = a.Text is string text ? new Java.Lang.String(text) : null;
            info.ContentDescriptionFormatted = a.Beschreibung is string t ? new Java.Lang.String(t) : null;
            if (a.Hinweis != null) info.HintText = a.Hinweis;
            // Die Rollenbeschreibung trägt Android nicht als eigenständiges Feld, nur als Hilfsangabe.
            if (a.Rollenbeschreibung != null) info.Extras?.PutCharSequence(AndroidBarriere.RollenbeschreibungSchluessel, a.Rollenbeschreibung);
            info.Checkable = a.Ankreuzbar;
            info.Checked = a.Angekreuzt;
            info.Enabled = a.Aktiv;
            info.Focusable = a.Fokussierbar;
            info.Focused = a.Fokussiert;
            info.Selected = a.Gewaehlt;
            info.Editable = a.Bearbeitbar;
            info.Password = a.Kennwort;
            info.Scrollable = a.Rollbar;
            info.VisibleToUser = AndroidBarriere.Sichtbar(knoten.Rechteck, maszstab, _flaeche.Width, _flaeche.Height);
            info.AccessibilityFocused = _barriereFokus == knoten.Id;
            info.LiveRegion = (AccessibilityLiveRegion)a.Live;
            // Visits each single bit up to the highest one set. bit != 0 ends the loop once the
            // shift runs out of the int.
            for (int bit = 1; bit != 0 && bit <= a.Aktionen; bit <<= 1)
            {
                if ((a.Aktionen & bit) != 0) info.AddAction(Aktion(bit));
            }
            if (a.Fortschritt && AccessibilityNodeInfo.AccessibilityAction.ActionSetProgress is { } fortschritt) info.AddAction(fortschritt);
            if (a.Sammlung is (var zeilen, var spalten, var hierarchisch)) info.SetCollectionInfo(AccessibilityNodeInfo.CollectionInfo.Obtain(zeilen, spalten, hierarchisch, (SelectionMode)a.Auswahlart));
            if (a.Zelle is (var zeile, var spalte))
                info.SetCollectionItemInfo(AccessibilityNodeInfo.CollectionItemInfo.Obtain(zeile, 1, spalte, a.SpaltenSpanne, a.Kopf, a.Gewaehlt));
            if (a.Bereich is (var minimum, var maximum, var wert))
                info.SetRangeInfo(AccessibilityNodeInfo.RangeInfo.Obtain(RangeType.Float, (float)minimum, (float)maximum, (float)wert));
            if (a.Textauswahl is (var start, var ende)) info.SetTextSelection(start, ende);

            info.SetParent(_flaeche, AndroidBarriere.Kennung(stand, knoten.ElternId));
            foreach (int kind in knoten.Kinder) info.AddChild(_flaeche, kind);

            // Der Aufspann steht in Pixeln des Bildschirms und wird an die Fläche geschnitten.
            (int links, int oben, int rechts, int unten) = AndroidBarriere.PixelBeschnitten(knoten.Rechteck, maszstab, _flaeche.Width, _flaeche.Height);
            // The clipped bounds are relative to the surface, and adding its screen position makes
            // them absolute. For example, left 20 with the surface at x 100 gives 120.
            _flaeche.GetLocationOnScreen(_ort);
            info.SetBoundsInScreen(new global::Android.Graphics.Rect(links + _ort[0], oben + _ort[1], rechts + _ort[0], unten + _ort[1]));

            return info;
        }
        catch (Exception fehler)
        {
            _host.Merke(fehler);
            return null;
        }
    }

    public override bool PerformAction(int virtualViewId, global::Android.Views.Accessibility.Action action, Bundle? arguments)
    {
        try
        {
            if (virtualViewId == View.NoId)
            {
                // Die Wurzel nimmt die gewöhnlichen Handlungen der Fläche an.
                return _flaeche.PerformAccessibilityAction(action, arguments);
            }

            Barrierebaum? baum = Baum;
            if (baum == null) return false;
            // Stand() may activate the tree before the node is looked up.
            BarriereStand? stand = Stand();
            BarriereKnoten? knoten = stand?.Knoten(virtualViewId);
            if (knoten == null || knoten.Id == stand!.Wurzel.Id) return false;

            switch ((int)action)
            {
                case AndroidA11y.BarriereFokus: // ACTION_ACCESSIBILITY_FOCUS
                    return WechsleFokus(virtualViewId);

                case AndroidA11y.BarriereFokusWeg: // ACTION_CLEAR_ACCESSIBILITY_FOCUS
                    // Clearing succeeds only for the node that holds the focus.
                    return _barriereFokus == virtualViewId && WechsleFokus(AndroidA11y.KeineKennung);

                case AndroidA11y.TextSetzen: // ACTION_SET_TEXT
                    return baum.FuehreAus(virtualViewId, BarriereAktion.Textersetzung, 0, 0,
                        arguments?.GetCharSequence("ACTION_ARGUMENT_SET_TEXT_CHARSEQUENCE")?.ToString() ?? "");

                case AndroidA11y.TextAuswahl: // ACTION_SET_SELECTION, verlangt an=<Anfang>, bis=<Ende> (je Einheit)
                    int an = arguments?.GetInt("ACTION_ARGUMENT_SELECTION_START_INT") ?? 0;
                    // A missing end falls back to the start, giving an empty selection.
                    int bis = arguments?.GetInt("ACTION_ARGUMENT_SELECTION_END_INT") ?? an;
                    // Die Richtung der Markierung ist hier nicht ausdrückbar.
                    long laenge = global::System.Math.Abs((long)bis - an);
                    return baum.FuehreAus(virtualViewId, BarriereAktion.Markierung, global::System.Math.Min(an, bis), laenge);

                default:
                    if (AccessibilityNodeInfo.AccessibilityAction.ActionSetProgress is { } fortschritt && (int)action == fortschritt.Id)
                    {
                        // A missing value arrives as NaN. AndroidBarriere.Fortschritt decides
                        // whether it leads to an action.
                        float wert = arguments?.GetFloat("android.view.accessibility.action.ARGUMENT_PROGRESS_VALUE", float.NaN) ?? float.NaN;
                        return AndroidBarriere.Fortschritt(knoten, wert) is (var setzen, var geklammert) && baum.FuehreAus(virtualViewId, setzen, geklammert);
                    }
                    if (AndroidBarriere.Aktion(knoten, (int)action) is not (var barriereAktion, var erster, var zweiter)) return false;
                    bool erfolgt = baum.FuehreAus(virtualViewId, barriereAktion, erster, zweiter);
                    // The click event follows only a click that was carried out.
                    if (erfolgt && (int)action == AndroidA11y.Klick /* ACTION_CLICK */) Sende(virtualViewId, (int)EventTypes.ViewClicked, 0, null);
                    return erfolgt;
            }
        }
        catch (Exception fehler)
        {
            _host.Merke(fehler);
            return false;
        }
    }

    /// <summary>
    /// Bewegt den Barrierefokus und meldet den Wechsel. Lehnt die Umsetzung den Wechsel ab, bleibt der
    /// Fokus, wo er war.
    /// </summary>
    private bool WechsleFokus(int neu)
    {
        _liste.Clear();
        // The focus field changes only when the switch is accepted. Events are sent after the
        // field has changed.
        if (!AndroidBarriere.Fokuswechsel(_barriereFokus, neu, _liste)) return false;
        _barriereFokus = neu;
        SendeListe();
        return true;
    }

    public override AccessibilityNodeInfo? FindFocus(NodeFocus focus)
    {
        try
        {
            BarriereStand? stand = Stand();
            // Without a state, input focus falls back to id 0. The tree root or an unknown id
            // yields no node.
            int ziel = focus == NodeFocus.Accessibility ? _barriereFokus : stand?.FokusId ?? 0;
            if (stand?.Knoten(ziel) == null || ziel == stand.Wurzel.Id) return null;
            return CreateAccessibilityNodeInfo(ziel);
        }
        catch (Exception fehler)
        {
            _host.Merke(fehler);
            return null;
        }
    }

    #region Hover

    /// <summary>
    /// Die Hover-Bewegung über der Fläche, in Barrierefreiheitsereignisse übersetzt. Ist der Baum nicht
    /// aktiv, ist hier nichts zu melden.
    /// </summary>
    internal bool Hover(MotionEvent ereignis)
    {
        try
        {
            double maszstab = _flaeche.Dichte;
            // The density divides the coordinates below, so a non-positive value stops here.
            if (maszstab <= 0)
            {
                return false;
            }
            BarriereStand? stand = Stand();
            if (stand == null) return false;

            bool ende = ereignis.ActionMasked == MotionEventActions.HoverExit;
            if (!ende && ereignis.ActionMasked != MotionEventActions.HoverMove && ereignis.ActionMasked != MotionEventActions.HoverEnter)
            {
                // Other hover actions are consumed without events.
                return true;
            }
            // Pixel coordinates become tree units by dividing by the density, so x 300 at density
            // 2 gives 150. A hover exit targets no node.
            int neu = ende ? AndroidA11y.KeineKennung : AndroidBarriere.Kennung(stand, stand.KnotenBei(new Wellavik.UI.Media.Point(ereignis.GetX() / maszstab, ereignis.GetY() / maszstab)).Id);
            _liste.Clear();
            AndroidBarriere.Hover(ref _hoverZuletzt, neu, ende, _liste);
            SendeListe();
            return true;
        }
        catch (Exception fehler)
        {
            _host.Merke(fehler);
            return false;
        }
    }
    #endregion

    #region Ereignisse

    /// <summary>
    /// Der aktive Baum wurde gewechselt: Barrierefokus und Hover-Zustand werden vergessen und der
    /// Fensterwechsel gemeldet.
    /// </summary>
    internal void Fensterwechsel()
    {
        // Forgets even while accessibility is off, so stale ids never survive a window switch.
        Vergiss();
        if (!Laeuft)
        {
            return;
        }
        _liste.Clear();
        AndroidBarriere.Fensterwechsel(_liste, Stand()?.Wurzel);
        SendeListe();
    }

    /// <summary>
    /// Vergisst den Barrierefokus und den zuletzt überfahrenen Knoten.
    /// </summary>
    internal void Vergiss()
    {
        _barriereFokus = AndroidA11y.KeineKennung;
        _hoverZuletzt = AndroidA11y.KeineKennung;
    }

    /// <summary>
    /// Die Änderungsmeldung des Barrierebaums: Übersetzt die Ereignisse und hält den Anbieterfokus nach.
    /// </summary>
    internal void Melde(BarriereStand stand, ReadOnlySpan<BarriereEreignis> ereignisse)
    {
        if (!Laeuft) return;
        _liste.Clear();
        foreach (BarriereEreignis e in ereignisse)
        {
            // When the focused node is removed, the focus is dropped before the events are
            // translated.
            if (e.Art == BarriereEreignisArt.InBaumEntfernt && e.Id == _barriereFokus) _barriereFokus = AndroidA11y.KeineKennung;
            AndroidBarriere.Ereignisse(stand, e, _liste);
        }
        SendeListe();
    }
    #endregion

    #region Senden

    /// <summary>
    /// Liefert die Ereignisse der Liste aus.
    /// </summary>
    private void SendeListe()
    {
        for (int i = 0; i < _liste.Count; i++)
        {
            (int id, int typ, int aenderung, string? text) = _liste[i];
            Sende(id, typ, aenderung, text);
        }
    }

    /// <summary>
    /// Sendet ein Android-Barrierefreiheitsereignis an die Flächenquelle.
    /// </summary>
    /// <param name="id">
    /// Die Kennung; <see cref="View.NoId"/> ist die Wurzel selbst.
    /// </param>
    /// <param name="typ">
    /// Der Android-Ereignistyp als Zahl aus <see cref="EventTypes"/>.
    /// </param>
    /// <param name="aenderung">
    /// Die Bits der Inhaltsänderung aus <see cref="ContentChangeTypes"/>; 0 für keine.
    /// </param>
    /// <param name="text">
    /// Der abzusprechende Text; fehlt er, wird der Text des Knotens genommen.
    /// </param>
    private void Sende(int id, int typ, int aenderung, string? text)
    {
        // Without a parent there is nowhere to forward the event.
        if (!Laeuft || _flaeche.Parent is not { } eltern) return;
        // Events carrying AenderungBereichErschienen are dropped before Android 28.
        if ((aenderung & AndroidA11y.AenderungBereichErschienen) != 0 && !OperatingSystem.IsAndroidVersionAtLeast(28))
        {
            return;
        }
        AccessibilityEvent ereignis = AccessibilityEvent.Obtain((EventTypes)typ);
        ereignis.PackageName = _flaeche.Context?.PackageName;
        ereignis.SetSource(_flaeche, id);
        if (aenderung != 0) ereignis.ContentChangeTypes = (ContentChangeTypes)aenderung;
        // Reads the current state directly, without activating the tree.
        if (id != View.NoId && Baum?.Stand?.Knoten(id) is { } knoten)
        {
            (string klasse, string? quelltext) = AndroidBarriere.Quelle(knoten);
            ereignis.ClassName = klasse;
            // An explicit text takes precedence over the node's own.
            text ??= quelltext;
        }
        if (text != null) ereignis.Text?.Add(new Java.Lang.String(text));
        eltern.RequestSendAccessibilityEvent(_flaeche, ereignis);
    }
    #endregion

    /// <summary>
    /// One slot per bit of an int action mask.
    /// </summary>
    private static readonly AccessibilityNodeInfo.AccessibilityAction?[] AktionsObjekte = new AccessibilityNodeInfo.AccessibilityAction?[32];
}
