/*
 * Hosts the Wellavik UI in an Android SurfaceView. It passes surface lifecycle callbacks, window
 * insets, drag events and accessibility calls to an AndroidHost, and turns touch, generic motion,
 * key and IME input into EingabeEreignis values or Markierung edits on the host's topmost window.
 * Almost every entry point catches exceptions and hands them to host.Merke instead of letting them
 * propagate. Soft keyboard visibility is decided by a Tastaturplan and carried out by Fuehre; a
 * pending hide is re-checked later through a posted runnable. The accessibility node provider and
 * its state listener are created lazily; the listener is removed on detach and re-added on attach.
 */
namespace Wellavik.UI.Hosts.Android;

public sealed class WellavikFlaeche : global::Android.Views.SurfaceView, global::Android.Views.ISurfaceHolderCallback
{
    private readonly AndroidHost host;
    /// <summary>
    /// Bound once in the constructor and reused as the sink for every motion event.
    /// </summary>
    private readonly System.Action<Wellavik.UI.Eingabe.EingabeEreignis> gibt;
    /// <summary>
    /// Runnable wrapping PruefeTastatur, created once and posted by SetzeTexteingabe whenever a
    /// keyboard check is scheduled.
    /// </summary>
    private readonly Java.Lang.IRunnable pruefeTastatur;
    private readonly System.Action nachBeruehrung;
    /// <summary>
    /// Last text input state set by SetzeTexteingabe; OnCheckIsTextEditor and
    /// OnCreateInputConnection read it.
    /// </summary>
    private Wellavik.UI.Eingabe.TexteingabeZustand texteingabe;
    /// <summary>
    /// True while a PruefeTastatur run is queued, so repeated SetzeTexteingabe calls post at most
    /// one check.
    /// </summary>
    private bool pruefungGeplant;
    /// <summary>
    /// Stays null until the framework first reads AccessibilityNodeProvider, so MeldeBarriere,
    /// FensterGewechselt and BarriereVergessen do nothing before then.
    /// </summary>
    private WellavikKnotenAnbieter anbieter;
    private Zustandshorcher horcher;
    private global::Android.Views.Accessibility.AccessibilityManager manager;
    private readonly AndroidEingabe eingabe = new();
    /// <summary>
    /// Reused pointer buffer; an event with more than MaxZeiger pointers has the extra ones
    /// dropped.
    /// </summary>
    private readonly Zeigerdaten[] zeiger = new Zeigerdaten[AndroidEingabe.MaxZeiger];
    private readonly Wellavik.UI.Hosts.Plattform.Tastaturplan plan = new();

    internal WellavikFlaeche(global::Android.Content.Context kontext, AndroidHost host) : base(kontext)
    {
        this.host = host;
        gibt = host.Gib;
        pruefeTastatur = host.Aufgabe(PruefeTastatur);
        nachBeruehrung = () => Fuehre(plan.NachBeruehrung());
        // Both focus flags are needed so key events reach this view and RequestFocus in Fuehre can
        // succeed in touch mode.
        Focusable = true;
        FocusableInTouchMode = true;
        // Registers this view for the SurfaceCreated, SurfaceChanged and SurfaceDestroyed
        // callbacks below.
        Holder?.AddCallback(this);
    }

    /// <summary>Die Fläche meldet die vom System belegten Ränder ohne sie zu zeichnen.
    /// Ab Android 30 kommen Systemleisten, Aussparung und Tastatur einzeln, vorher werden sie aus Fenster-, stabilen und Aussparungsrändern getrennt.</summary>
    public override global::Android.Views.WindowInsets OnApplyWindowInsets(global::Android.Views.WindowInsets einzuege)
    {
        try
        {
            if (einzuege is not null) MeldeEinzuege(einzuege);
        }
        catch (System.Exception ausnahme)
        {
            host.Merke(ausnahme);
        }
        // Returns the insets unchanged, so they are reported to the host but not consumed.
        return einzuege!;
    }

    private void MeldeEinzuege(global::Android.Views.WindowInsets e)
    {
        // From API 30 the typed inset API gives system bars, cutout and IME separately, and
        // AndroidEinzuege.Trenne splits them into safe and keyboard edges.
        if (System.OperatingSystem.IsAndroidVersionAtLeast(30))
        {
            var (sicher, tastatur) = AndroidEinzuege.Trenne(
                Rand(e.GetInsets(global::Android.Views.WindowInsets.Type.SystemBars())),
                Rand(e.GetInsets(global::Android.Views.WindowInsets.Type.DisplayCutout())),
                Rand(e.GetInsets(global::Android.Views.WindowInsets.Type.Ime())));
            host.EinzuegeVomSystem(sicher, tastatur, Dichte);
            return;
        }
        // Below API 28 the cutout margin stays an empty Pixelrand.
        var kerbe = new Pixelrand();
        if (System.OperatingSystem.IsAndroidVersionAtLeast(28))
            using (var ausschnitt = e.DisplayCutout)
                if (ausschnitt is not null) kerbe = new(ausschnitt.SafeInsetLeft, ausschnitt.SafeInsetTop,
                    ausschnitt.SafeInsetRight, ausschnitt.SafeInsetBottom);
        var fenster = new Pixelrand(e.SystemWindowInsetLeft, e.SystemWindowInsetTop,
            e.SystemWindowInsetRight, e.SystemWindowInsetBottom);
        var stabil = new Pixelrand(e.StableInsetLeft, e.StableInsetTop, e.StableInsetRight, e.StableInsetBottom);
        // Older releases merge the keyboard into the system window insets, so the window, stable
        // and cutout edges are handed to TrenneAlt to separate them.
        var (sicherAlt, tastaturAlt) = AndroidEinzuege.TrenneAlt(fenster, stabil, kerbe);
        host.EinzuegeVomSystem(sicherAlt, tastaturAlt, Dichte);
    }

    [System.Runtime.Versioning.SupportedOSPlatform("android29.0")]
    private static Pixelrand Rand(global::Android.Graphics.Insets? r)
    {
        // A missing Insets object yields an empty margin; otherwise the Java object is disposed
        // once its four values are read.
        if (r is null) return new Pixelrand();
        using (r) return new Pixelrand(r.Left, r.Top, r.Right, r.Bottom);
    }

    /// <summary>
    /// Display density, defaulting to 1 when resources or metrics are unavailable, then passed
    /// through Plattformmass.Begrenze.
    /// </summary>
    internal double Dichte => Wellavik.UI.Hosts.Plattform.Plattformmass.Begrenze(Resources?.DisplayMetrics?.Density ?? 1f);

    public void SurfaceCreated(global::Android.Views.ISurfaceHolder holder) => Sicher(() => host.SurfaceDa(holder));

    public void SurfaceChanged(global::Android.Views.ISurfaceHolder holder, global::Android.Graphics.Format format, int breite, int hoehe) =>
        Sicher(() => host.SurfaceGeaendert(holder, breite, hoehe));

    public void SurfaceDestroyed(global::Android.Views.ISurfaceHolder holder) => Sicher(host.SurfaceWeg);

    public override bool OnTouchEvent(global::Android.Views.MotionEvent e)
    {
        if (e is null) return false;
        bool behandelt = Bewegung(e, 0, 0);
        // The modulo keeps the low byte of the action, which removes the pointer index bits; a
        // pointer-up for index 1 (0x0106) gives 6. When the result equals AktionAuf, the plan's
        // after-touch keyboard step runs once the event has been forwarded.
        if ((int)e.Action % 256 == AndroidEingabe.AktionAuf) Sicher(nachBeruehrung);
        return behandelt;
    }

    public override global::Android.Views.Accessibility.AccessibilityNodeProvider? AccessibilityNodeProvider
    {
        // The first read builds the provider; if that throws, the framework gets null and the
        // exception is logged.
        get { try { return Anbieter; } catch (System.Exception ausnahme) { host.Merke(ausnahme); return null; } }
    }

    private WellavikKnotenAnbieter Anbieter => anbieter ??= ErzeugeAnbieter();

    internal global::Android.Views.Accessibility.AccessibilityManager? Manager =>
        manager ??= base.Context?.GetSystemService(global::Android.Content.Context.AccessibilityService) as global::Android.Views.Accessibility.AccessibilityManager;

    /// <summary>
    /// The state listener is created and registered only here, on first provider creation; attach
    /// and detach later re-add and remove that same listener.
    /// </summary>
    private WellavikKnotenAnbieter ErzeugeAnbieter()
    {
        var neu = new WellavikKnotenAnbieter(this, host);
        horcher = new(host);
        Manager?.AddAccessibilityStateChangeListener(horcher);
        return neu;
    }

    protected override void OnDetachedFromWindow()
    {
        try
        {
            if (horcher is { } beobachter)
                Manager?.RemoveAccessibilityStateChangeListener(beobachter);
        }
        catch (System.Exception ausnahme)
        {
            host.Merke(ausnahme);
        }
        // The listener is removed before the base detach runs.
        base.OnDetachedFromWindow();
    }

    protected override void OnAttachedToWindow()
    {
        base.OnAttachedToWindow();
        try
        {
            if (horcher is { } beobachter)
                Manager?.AddAccessibilityStateChangeListener(beobachter);
        }
        catch (System.Exception ausnahme)
        {
            host.Merke(ausnahme);
        }
    }

    // Bei aktiver Touch-Erkundung geht das Schweben an den Knotenanbieter; sonst
    // bleibt das Ereignis bei der Fläche.
    protected override bool DispatchHoverEvent(global::Android.Views.MotionEvent e)
    {
        try
        {
            // Hover is routed to the provider only while touch exploration is on; a null event
            // goes to the base implementation.
            if (e is not null && Manager is { IsTouchExplorationEnabled: true })
                return Anbieter.Hover(e);
            return base.DispatchHoverEvent(e);
        }
        catch (System.Exception ausnahme)
        {
            host.Merke(ausnahme);
            return false;
        }
    }

    internal void MeldeBarriere(Wellavik.UI.Hosts.Barriere.BarriereStand stand,
        System.ReadOnlySpan<Wellavik.UI.Hosts.Barriere.BarriereEreignis> ereignisse)
    {
        try { anbieter?.Melde(stand, ereignisse); }
        catch (System.Exception ausnahme) { host.Merke(ausnahme); }
    }

    internal void FensterGewechselt()
    {
        try { anbieter?.Fensterwechsel(); }
        catch (System.Exception ausnahme) { host.Merke(ausnahme); }
    }

    /// <summary>
    /// Unlike its neighbours this call is not wrapped, so an exception from Vergiss reaches the
    /// caller.
    /// </summary>
    internal void BarriereVergessen() => anbieter?.Vergiss();

    public override bool OnDragEvent(global::Android.Views.DragEvent e)
    {
        if (e is null) return false;
        // Without a topmost window the drag is declined by returning false.
        try { return host.Oberstes?.Ziehereignis(e, Dichte) ?? false; }
        catch (System.Exception ausnahme) { host.Merke(ausnahme); return false; }
    }

    public override bool OnGenericMotionEvent(global::Android.Views.MotionEvent e)
    {
        if (e is null) return false;
        // Only scroll actions read the vertical and horizontal scroll axes; every other generic
        // motion passes zero deltas.
        bool rad = (int)e.Action % 256 == AndroidEingabe.AktionRollen;
        return Bewegung(e, rad ? e.GetAxisValue(global::Android.Views.Axis.Vscroll) : 0,
            rad ? e.GetAxisValue(global::Android.Views.Axis.Hscroll) : 0);
    }

    /// <summary>
    /// Copies each pointer's id, position, tool type and pressure into the buffer and forwards them
    /// with button state, meta state, scroll deltas, density and timestamp. It returns true even
    /// after an exception, so the view claims every motion event that reaches it.
    /// </summary>
    private bool Bewegung(global::Android.Views.MotionEvent e, float v, float h)
    {
        try
        {
            var anzahl = System.Math.Min(e.PointerCount, zeiger.Length);
            for (int j = 0; j < anzahl; j++)
                zeiger[j] = new Zeigerdaten(e.GetPointerId(j), e.GetX(j), e.GetY(j),
                    (int)e.GetToolType(j), e.GetPressure(j));
            eingabe.Bewegung((int)e.Action, zeiger.AsSpan(0, anzahl),
                (int)e.ButtonState, (int)e.MetaState, v, h, Dichte, Jetzt, gibt);
        }
        catch (System.Exception ausnahme)
        {
            host.Merke(ausnahme);
        }
        return true;
    }

    /// <summary>
    /// Keys that Taste does not claim fall back to the default View handling.
    /// </summary>
    public override bool OnKeyDown(global::Android.Views.Keycode code, global::Android.Views.KeyEvent? e) =>
        Taste(code, e, true) || base.OnKeyDown(code, e);

    public override bool OnKeyUp(global::Android.Views.Keycode code, global::Android.Views.KeyEvent? e) =>
        Taste(code, e, false) || base.OnKeyUp(code, e);

    private bool Taste(global::Android.Views.Keycode code, global::Android.Views.KeyEvent e, bool gedrueckt)
    {
        if (e is null) return false;
        try
        {
            // Back is consumed on both down and up, but host.Zurueck runs only on release.
            if (code == global::Android.Views.Keycode.Back)
            {
                if (!gedrueckt) host.Zurueck();
                return true;
            }
            var taste = AndroidEingabe.Taste((int)code);
            var modifier = AndroidEingabe.Modifikatoren((int)e.MetaState);
            System.Text.Rune zeichen = default;
            // Text is produced only when Control, Alt and Meta are all released; Ctrl+C yields the
            // key event but no character.
            bool text = (modifier & (Wellavik.UI.Eingabe.ModifierKeys.Control | Wellavik.UI.Eingabe.ModifierKeys.Alt | Wellavik.UI.Eingabe.ModifierKeys.Meta)) == 0
                && AndroidEingabe.Zeichen(e.GetUnicodeChar(e.MetaState), out zeichen);
            // Keys that AndroidEingabe.Behandelt rejects return false, so the default handling in
            // OnKeyDown or OnKeyUp gets them.
            if (!AndroidEingabe.Behandelt(taste, text)) return false;
            if (taste != Wellavik.UI.Eingabe.Key.None)
                host.Gib(Wellavik.UI.Eingabe.EingabeEreignis.Taste(gedrueckt, taste, modifier, gedrueckt && e.RepeatCount > 0, Jetzt));
            // Characters are inserted only on key down, into the topmost window's Markierung with
            // the current modifiers.
            if (gedrueckt && text)
                host.Oberstes?.Markierung.Fuege(zeichen.ToString(), Jetzt, modifier);
        }
        catch (System.Exception ausnahme)
        {
            host.Merke(ausnahme);
        }
        return true;
    }

    /// <summary>
    /// Tastaturplan.WillTastatur decides from the stored text input state, which it receives by
    /// reference.
    /// </summary>
    public override bool OnCheckIsTextEditor() => Wellavik.UI.Hosts.Plattform.Tastaturplan.WillTastatur(ref texteingabe);

    public override global::Android.Views.InputMethods.IInputConnection? OnCreateInputConnection(global::Android.Views.InputMethods.EditorInfo info)
    {
        if (info is not null)
        {
            // Input type and IME options come from the last state passed to SetzeTexteingabe; a
            // new Verbindung is returned on every call.
            info.InputType = (global::Android.Text.InputTypes)AndroidTastatur.Eingabetyp(in texteingabe);
            info.ImeOptions = (global::Android.Views.InputMethods.ImeFlags)AndroidTastatur.Optionen(in texteingabe);
        }
        return new Verbindung(this, host);
    }

    internal void SetzeTexteingabe(Wellavik.UI.Eingabe.TexteingabeZustand zustand)
    {
        texteingabe = zustand;
        // The plan is told about the new state first, and its resulting step runs immediately.
        Fuehre(plan.Melde(ref zustand));
        // A pending hide is not carried out here; it is re-checked in PruefeTastatur after the
        // posted runnable runs.
        if (plan.VerbergenAusstehend && !pruefungGeplant)
        {
            pruefungGeplant = true;
            host.Poste(pruefeTastatur);
        }
    }

    private void PruefeTastatur()
    {
        // The flag is cleared before Pruefe runs, so a SetzeTexteingabe call during the check can
        // schedule another one.
        pruefungGeplant = false;
        Sicher(() => Fuehre(plan.Pruefe()));
    }

    internal void TastaturFlanke(Tastaturflanke flanke) => AndroidTastatur.Gleiche(plan, flanke);

    internal void TastaturZuruecksetzen() => plan.Zuruecksetzen();

    private void Fuehre(Wellavik.UI.Hosts.Plattform.Tastaturschritt schritt)
    {
        // Nothing happens for OhneVeraenderung or when no InputMethodManager can be obtained.
        if (schritt == Wellavik.UI.Hosts.Plattform.Tastaturschritt.OhneVeraenderung ||
            base.Context?.GetSystemService(global::Android.Content.Context.InputMethodService) is not global::Android.Views.InputMethods.InputMethodManager eingabe) return;
        switch (schritt)
        {
            case Wellavik.UI.Hosts.Plattform.Tastaturschritt.Zeigen:
                // Showing takes focus first, then restarts input so a fresh connection with
                // current EditorInfo is created, and asks for the keyboard implicitly.
                RequestFocus();
                eingabe.RestartInput(this);
                eingabe.ShowSoftInput(this, global::Android.Views.InputMethods.ShowFlags.Implicit);
                break;
            case Wellavik.UI.Hosts.Plattform.Tastaturschritt.Neustart:
                eingabe.RestartInput(this);
                break;
            case Wellavik.UI.Hosts.Plattform.Tastaturschritt.Verbergen:
                // Hiding is addressed through this view's window token.
                eingabe.HideSoftInputFromWindow(WindowToken, global::Android.Views.InputMethods.HideSoftInputFlags.None);
                break;
        }
    }

    /// <summary>
    /// Milliseconds since system start; this is the timestamp on every event this class produces.
    /// </summary>
    internal static long Jetzt => System.Environment.TickCount64;

    private void Sicher(System.Action arbeit)
    {
        try { arbeit(); }
        catch (System.Exception ausnahme) { host.Merke(ausnahme); }
    }

    /// <summary>Schaltet sich die Zugriffshilfe ab, wird die Barrieremeldung still gelegt.</summary>
    private sealed class Zustandshorcher : Java.Lang.Object, global::Android.Views.Accessibility.AccessibilityManager.IAccessibilityStateChangeListener
    {
        private AndroidHost host;
        public Zustandshorcher(AndroidHost host) => this.host = host;

        /// <summary>
        /// Only a switch to disabled acts, by silencing accessibility reporting; re-enabling does
        /// nothing here.
        /// </summary>
        public void OnAccessibilityStateChanged(bool enabled)
        {
            try { if (!enabled) host.MacheBarriereStill(); }
            catch (System.Exception ausnahme) { host.Merke(ausnahme); }
        }
    }

    /// <summary>
    /// IME connection that edits the topmost window's Markierung or synthesizes key presses; the
    /// true argument tells BaseInputConnection this is a full editor.
    /// </summary>
    private sealed class Verbindung : global::Android.Views.InputMethods.BaseInputConnection
    {
        private AndroidHost host;
        public Verbindung(global::Android.Views.View ansicht, AndroidHost host) : base(ansicht, true) => this.host = host;

        public override bool SetComposingText(Java.Lang.ICharSequence? text, int neuerCursor)
        {
            try
            {
                // Null composing text becomes an empty string, which reaches Markiere as an empty
                // composition.
                var folge = text?.ToString() ?? "";
                // A positive cursor argument puts the cursor after the composed text, otherwise at
                // its start; "ab" with neuerCursor 1 gives position 2.
                host.Oberstes?.Markierung.Markiere(folge, neuerCursor > 0 ? folge.Length : 0, Jetzt);
            }
            catch (System.Exception ausnahme)
            {
                host.Merke(ausnahme);
            }
            return true;
        }

        public override bool CommitText(Java.Lang.ICharSequence? text, int neuerCursor)
        {
            try
            {
                var folge = text?.ToString();
                var fenster = host.Oberstes;
                if (fenster is not null)
                    if (AndroidTastatur.Commit(folge, fenster.Markierung.HatMarkierung) ==
                        Commitschritt.Eingabetaste)
                        Druecke(Wellavik.UI.Eingabe.Key.Enter);
                    else
                        fenster.Markierung.Fuege(folge, Jetzt, Wellavik.UI.Eingabe.ModifierKeys.None);
            }
            catch (System.Exception ausnahme)
            {
                host.Merke(ausnahme);
            }
            return true;
        }

        public override bool PerformEditorAction(global::Android.Views.InputMethods.ImeAction aktion)
        {
            // Every editor action, whatever its kind, is delivered as an Enter press.
            try { Druecke(Wellavik.UI.Eingabe.Key.Enter); }
            catch (System.Exception ausnahme) { host.Merke(ausnahme); }
            return true;
        }

        public override bool FinishComposingText()
        {
            try { host.Oberstes?.Markierung.Entmarkiere(Jetzt); }
            catch (System.Exception ausnahme) { host.Merke(ausnahme); }
            return true;
        }

        public override bool DeleteSurroundingText(int davor, int danach)
        {
            try
            {
                // Each deleted character becomes one Back (before) or Delete (after) press,
                // clamped to 0..64 per side; davor 100 gives 64 presses, a negative count none.
                for (int j = 0; j < System.Math.Clamp(davor, 0, 64); j++) Druecke(Wellavik.UI.Eingabe.Key.Back);
                for (int j = 0; j < System.Math.Clamp(danach, 0, 64); j++) Druecke(Wellavik.UI.Eingabe.Key.Delete);
            }
            catch (System.Exception ausnahme)
            {
                host.Merke(ausnahme);
            }
            return true;
        }

        /// <summary>
        /// Sends a press and release pair with no modifiers and no repeat flag, both with the
        /// current timestamp.
        /// </summary>
        private void Druecke(Wellavik.UI.Eingabe.Key taste)
        {
            host.Gib(Wellavik.UI.Eingabe.EingabeEreignis.Taste(true, taste, Wellavik.UI.Eingabe.ModifierKeys.None, false, Jetzt));
            host.Gib(Wellavik.UI.Eingabe.EingabeEreignis.Taste(false, taste, Wellavik.UI.Eingabe.ModifierKeys.None, false, Jetzt));
        }
    }
}
