using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Wellavik.UI.Controls;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;
using Wellavik.UI.Raster;
using Wellavik.UI.Threading;

namespace Wellavik.UI.Hosts.Android;

/// <summary>Der Host der Android-Plattform. In eine Aktivität gelegt.</summary>
public sealed class AndroidHost : IWellavikHost, IFensterHost, IHostLebenszyklus {
    /// <summary>
    /// The activity also serves as the host's Context (Kontext), and it receives the bar colouring
    /// and Finish/MoveTaskToBack calls.
    /// </summary>
    readonly WellavikActivity _activity;
    /// <summary>Der Rahmenrückruf bleibt als Objekt am Host: nur so hält der Host ihn am Leben.</summary>
    readonly Rahmenrueckruf _rahmen;
    Dispatcher? _dispatcher;
    /// <summary>
    /// Set only when Starte had to create the dispatcher itself. Beende disposes only this one,
    /// never a dispatcher the application brought along.
    /// </summary>
    Dispatcher? _eigener;
    Weckdienst? _weckdienst;
    SystemDarstellung _darstellung;
    nint _nativ;
    int _pixelB, _pixelH;
    readonly List<AndroidFenster> _stapel = new();
    readonly Fehlerfilter _fehlerfilter = new();

    /// <summary>Der Handler auf der Hauptschleife: über ihn laufen Weckrufe und Aufgaben.</summary>
    readonly global::Android.OS.Handler _handler = new(Looper.MainLooper!);

    // Diese Aufrufe werden immer wieder an denselben Handler gegeben, also entstehen sie einmal als feste Objekte.
    readonly Aufruf _weck, _wirf;
    /// <summary>
    /// _rahmenAngefordert keeps at most one Choreographer callback pending. _geomOk, _geomB and
    /// _geomH cache the last successful buffer geometry.
    /// </summary>
    bool _rahmenAngefordert, _geomOk, _fehlerGemeldet;
    int _geomB, _geomH;
    double _einzugDichte = 1;
    Pixelrand _sicherPx, _tastaturPx;
    /// <summary>Ob das Bild gerade verhüllt ist (Hintergrund laufend): dann wird nicht ins Leere gezeigt.</summary>
    bool _verborgen;

    internal WellavikActivity Activity => _activity;
    internal AndroidHost(WellavikActivity activity) {
        _activity = activity;
        // Lifecycle errors are routed through Merke, so they pass the same duplicate filter and
        // are rethrown on the UI thread.
        Lebenszyklus = new Lebenszyklus(Merke);
        _rahmen = new Rahmenrueckruf(this);
        _weck = new Aufruf(Arbeite);
        _wirf = new Aufruf(Ausnahmefalle.WirfAusstehende);
        Flaeche = new WellavikFlaeche(activity, this);
    }

    public WellavikFlaeche Flaeche { get; }
    public Lebenszyklus Lebenszyklus { get; }

    internal void MeldeSpeicher(Speicherdruck druck) {
        Lebenszyklus.MeldeSpeicher(druck);
        foreach (var fens in _stapel)
            fens.MeldeArt(FensterAenderungsArt.Speicherdruck);
    }

    /// <summary>Meldet allen Fenstern, ob die Oberfläche verborgen oder wieder sichtbar ist, jeden Wechsel nur einmal.</summary>
    void Sichtbarkeit(bool verborgen) {
        if (verborgen == _verborgen) return;
        _verborgen = verborgen;
        foreach (var fens in _stapel)
            fens.MeldeArt(verborgen ? FensterAenderungsArt.Verborgen : FensterAenderungsArt.Sichtbar);
    }

    public event Action<SystemDarstellung>? SystemDarstellungGeaendert;

    /// <summary>Schaltet die aktiven Barrieren aller Fenster still ab und lässt die Fläche sie vergessen.</summary>
    internal void MacheBarriereStill() {
        foreach (var fens in _stapel) if (fens.Barriere is { IstAktiv: true } b) b.Deaktiviere();
        Flaeche.BarriereVergessen();
    }

    /// <summary>Das jüngste sichtbare Fenster: zu dem gehen Eingabe, Tastatur und Zurück.</summary>
    internal AndroidFenster? Oberstes {
        get {
            for (int i = _stapel.Count - 1; i >= 0; i--) if (_stapel[i].Sichtbar) return _stapel[i];
            return null;
        }
    }

    internal double Dichte => Flaeche.Dichte;

    /// <summary>Die Flächengröße in geräteunabhängigen Pixeln: die Grundlage der Anordnung.</summary>
    internal Size FlaechenGroesse => _pixelB <= 0 ? new Size(1, 1) : new Size(_pixelB / Dichte, _pixelH / Dichte);

    /// <summary>Die geltenden Einzüge in geräteunabhängigen Pixeln (0, solange das System nichts gemeldet hat).</summary>
    internal Fenstereinzuege Einzuege { get; private set; }

    internal void EinzuegeVomSystem(Pixelrand sicher, Pixelrand tastatur, double dichte) {
        (_sicherPx, _tastaturPx, _einzugDichte) = (sicher, tastatur, dichte);
        BegrenzeEinzuege();
    }

    /// <summary>
    /// Die eine Stelle, an der System und Begrenzung zu den geltenden Einzügen zusammenlaufen: das System meldet den
    /// Geräterand und die Tastatur, die Flächengröße kommt mit der Oberfläche, die Begrenzung bildet beides ab.
    /// </summary>
    void BegrenzeEinzuege() {
        var einzuege = AndroidEinzuege.Begrenze(_sicherPx, _tastaturPx, _pixelB, _pixelH, _einzugDichte);
        // Equal insets end here, so windows are not notified again for a report that changed
        // nothing.
        if (einzuege == Einzuege) return;
        // The edge is computed from the old value, so this must run before Einzuege is
        // overwritten.
        var flanke = AndroidEinzuege.Flanke(Einzuege, einzuege);
        Einzuege = einzuege;
        Flaeche.TastaturFlanke(flanke);
        foreach (var fens in _stapel) fens.MeldeEinzuege();
    }

    public IHostWindow ErzeugeFenster(FensterOptionen optionen) {
        ArgumentNullException.ThrowIfNull(optionen);
        // The limit counts every window on the stack, hidden ones included.
        if (_stapel.Count >= 64)
            throw new InvalidOperationException("Mehr als 64 Fenster auf einer Fläche.");
        var fenster = new AndroidFenster(this);
        _stapel.Add(fenster);
        return fenster;
    }

    public SystemDarstellung LeseSystemDarstellung() {
        var nacht = (int)(_activity.Resources?.Configuration?.UiMode ?? 0);
        // Der Systemakzent kam erst mit Android 12; davor greift der Standardakzent.
        var akzent = AndroidDarstellung.Standardakzent;
        if (OperatingSystem.IsAndroidVersionAtLeast(31))
            akzent = AndroidDarstellung.Farbe(_activity.GetColor(17170494));
        var resolver = _activity.ContentResolver;
        bool animationenAus = resolver is not null && global::Android.Provider.Settings.Global.GetFloat(resolver, "animator_duration_scale", 1f) == 0f;
        // Stored so that PruefeSystemDarstellung has the last reading to compare against.
        return _darstellung = new SystemDarstellung(
            akzent,
            AndroidDarstellung.IstDunkel(nacht),
            false,
            AndroidDarstellung.Systemschrift,
            null,
            animationenAus);
    }

    internal void PruefeSystemDarstellung() {
        // Captured first, because LeseSystemDarstellung overwrites _darstellung.
        var vorher = _darstellung;
        var neu = LeseSystemDarstellung();
        _activity.SetzeLeisten(neu.Dunkel);
        if (neu != vorher) Ausnahmefalle.Rufe(SystemDarstellungGeaendert, neu);
        // Windows are only told to re-layout once the surface has a real pixel size.
        if (_pixelB > 0) foreach (var fens in _stapel) fens.FlaecheGeaendert();
    }

    public void Starte(Action anwendungsStart) {
        ArgumentNullException.ThrowIfNull(anwendungsStart);
        // Hat die Anwendung den Dispatcher nicht schon vorher erzeugt, entsteht er hier.
        _eigener = Dispatcher.Aktuell is null ? Dispatcher.Erzeuge() : null;
        _dispatcher = Dispatcher.Aktuell;
        // The dispatcher's wake requests only post _weck to the main looper, and the work itself
        // runs later in Arbeite.
        _weckdienst = new Weckdienst(_dispatcher, () => _handler.Post(_weck));
        _darstellung = LeseSystemDarstellung();
        _activity.SetzeLeisten(_darstellung.Dunkel);
        anwendungsStart();
        // Errors remembered while the application was starting are thrown here, still inside
        // OnCreate.
        Ausnahmefalle.WirfAusstehende();
    }

    /// <summary>Weckruf des Dispatchers: im UI-Thread die fälligen Arbeiten abarbeiten, Fehler unter unserer Hand halten.</summary>
    void Arbeite() {
        try { _dispatcher?.Abarbeiten(DispatcherPrioritaet.Normal); } catch (Exception e) { Merke(e); }
    }

    /// <summary>Fängt einen Fehler, der nicht als Ausnahme aufschlagen darf: merken und im UI-Thread wieder werfen.</summary>
    internal void Merke(Exception e) {
        // A repeated error is neither stored again nor does it post another rethrow.
        if (!_fehlerfilter.Neu(e)) return;
        Ausnahmefalle.Merke(e);
        // The throw happens in a separate looper task, outside the callback that caught the error.
        _handler.Post(_wirf);
    }

    internal void Gib(Wellavik.UI.Eingabe.EingabeEreignis e) => Oberstes?.Gib(e);

    /// <summary>Eine Aufgabe für die gemeinsame Hauptschleife.</summary>
    internal Java.Lang.IRunnable Aufgabe(Action arbeit) => new Aufruf(arbeit);

    internal void Poste(Java.Lang.IRunnable arbeit) => _handler.Post(arbeit);

    // --- Surface/Puffer ---------------------------------------------------------------------

    internal void SurfaceDa(ISurfaceHolder halter) {
        // Any previous native window is released before a new one is taken, so a second surface
        // never leaves a reference behind.
        GibNativFrei();
        var surface = halter.Surface;
        if (surface is null) return;
        _nativ = NativesFenster.AusSurface(global::Android.Runtime.JNIEnv.Handle, surface.Handle);
        // The new native window has no geometry yet, so the cache is cleared and the next
        // SetzeGeometrie applies it again.
        _geomB = _geomH = 0;
        _geomOk = false;
    }

    internal void SurfaceGeaendert(ISurfaceHolder halter, int breite, int hoehe) {
        if (_nativ == 0) SurfaceDa(halter);   // robust: Geometrie vor native_window? dann hier nachholen
        // Sizes are clamped to at least 1, so a zero or negative report never reaches the density
        // division.
        _pixelB = Math.Max(1, breite);
        _pixelH = Math.Max(1, hoehe);
        if (_nativ != 0) SetzeGeometrie(_pixelB, _pixelH);
        // Die Leisten kann das System verändert haben (Drehung, Wiederaufwachen), und das System meldet sie vor
        // der neuen Größe: begrenzt wird also erst hier, wo die Puffer mit den Einzügen neu entstehen.
        BegrenzeEinzuege();
        Sichtbarkeit(false);   // eine frische Oberfläche ist sichtbar
        foreach (var fens in _stapel) fens.FlaecheGeaendert();
        Oberstes?.ZeichneNeu();
    }

    internal void SurfaceWeg() { GibNativFrei(); Sichtbarkeit(true); }

    void GibNativFrei() {
        if (_nativ != 0) NativesFenster.Freigeben(_nativ);
        _nativ = 0;
    }

    /// <summary>
    /// Returns true whenever a geometry call was attempted, which tells Zeige the buffers changed.
    /// On failure the cache is reset to 0x0 so the next frame retries.
    /// </summary>
    bool SetzeGeometrie(int breite, int hoehe) {
        if (!AndroidPuffer.GeometrieNoetig(_geomB, _geomH, breite, hoehe)) return false;
        _geomOk = NativesFenster.SetzeGeometrie(_nativ, breite, hoehe, NativesFenster.Rgba8888) == 0;
        if (_geomOk) (_geomB, _geomH) = (breite, hoehe); else (_geomB, _geomH) = (0, 0);
        return true;
    }

    void MeldeEinmal(string text) {
        if (_fehlerGemeldet) return;
        _fehlerGemeldet = true;
        try { Anwendung.MeldeAusnahme(new InvalidOperationException(text)); } catch { /* ohne Anwendung gibt es niemanden zu melden */ }
    }

    internal unsafe void Zeige(AndroidFenster fenster, ReadOnlySpan<PixelRechteck> geaendert, PixelFlaeche flaeche) {
        // Only the topmost visible window may draw; frames from covered windows are dropped.
        if (_nativ == 0 || !ReferenceEquals(fenster, Oberstes)) return;   // verdeckt oder weg: nichts zeigen
        bool geaendertePuffer = SetzeGeometrie(flaeche.Breite, flaeche.Hoehe);
        if (!_geomOk) { MeldeEinmal("ANativeWindow_setBuffersGeometry ist fehlgeschlagen: das Bild wird nicht gezeigt."); return; }
        var region = default(PixelRechteck);
        // The hull starts from an empty rectangle, so with no changed rectangles the region stays
        // empty and the whole image is drawn.
        foreach (var r in geaendert) region = Pixelkopie.Huelle(region, r);
        if (region.IstLeer || geaendertePuffer) region = flaeche.Gesamt;   // frischer/anderer Puffer: ganzes Bild
        var schmutz = new NativesRechteck { Links = region.X, Oben = region.Y, Rechts = region.Rechts, Unten = region.Unten };
        NativerPuffer puffer;
        // When the lock fails nothing is locked, so this return lies outside the try and no unlock
        // follows.
        if (NativesFenster.Sperre(_nativ, &puffer, &schmutz) != 0 || puffer.Bits == null)
            return;   // dieses Bild geht verloren, das nächste kommt frisch
        try {
            if (!AndroidPuffer.KannKopieren(_geomOk, puffer.Format)) {
                MeldeEinmal($"Pufferformat {puffer.Format} der Surface wird nicht unterstützt (erwartet RGBA_8888 oder RGBX_8888): das Bild wird nicht gezeigt.");
                return;
            }
            // The lock may widen the dirty rectangle, so the copied area is read back from schmutz
            // after locking, not from region.
            var sperre = new PixelRechteck(schmutz.Links, schmutz.Oben, schmutz.Rechts - schmutz.Links, schmutz.Unten - schmutz.Oben);
            // Negative values are clamped to 0 and give an empty target span.
            int pufferSchritt = Math.Max(puffer.Schritt, 0), pufferHoehe = Math.Max(puffer.Hoehe, 0);
            // The length is counted in 32-bit pixels. For example, stride 1088 and height 2400
            // give 2,611,200 pixels.
            var ziel = new Span<uint>((void*)puffer.Bits, pufferSchritt * pufferHoehe);
            Pixelkopie.Kopiere(flaeche, sperre, ziel, pufferSchritt, pufferHoehe, true);
        } finally {
            // Jede gelungene Sperre wird wieder entsperrt, auch beim Überspringen oben über `return`.
            NativesFenster.EntsperreUndZeige(_nativ);
        }
    }

    // --- Rahmen ----------------------------------------------------------------------------

    internal void FordereRahmen() {
        if (_rahmenAngefordert) return;
        _rahmenAngefordert = true;
        Choreographer.Instance?.PostFrameCallback(_rahmen);
    }

    void Rahmen(long nanos) {
        // The flag is cleared before Takt, so a Takt that requests the next frame gets a new
        // callback posted.
        _rahmenAngefordert = false;
        // Takt receives TickCount64 milliseconds rather than the Choreographer's nanoseconds.
        try { Oberstes?.Takt(Environment.TickCount64); } catch (Exception e) { Merke(e); }
    }

    // --- Stapel ----------------------------------------------------------------------------

    internal void Gezeigt(AndroidFenster f) {
        AndroidFenster? altesOberstes = null;
        // The previous topmost window is found before f moves, skipping f itself.
        for (int i = _stapel.Count - 1; i >= 0 && altesOberstes is null; i--)
            if (!ReferenceEquals(_stapel[i], f) && _stapel[i].Sichtbar) altesOberstes = _stapel[i];
        _stapel.Remove(f);
        // Moving f to the end of the list makes it the topmost window.
        _stapel.Add(f);
        foreach (var fens in _stapel) fens.MeldeAktiv(ReferenceEquals(fens, f));
        GleicheTexteingabeAn();
        f.FordereBildAn();
        if (!ReferenceEquals(altesOberstes, Oberstes)) Flaeche.FensterGewechselt();
    }

    /// <summary>
    /// Die Tastatur ist eine Eigenschaft der Fläche, kein Fenstermerkmal: das jüngste Texteingabefenster gewinnt,
    /// ohne eines fordert sie nichts an, und zugeklappt ist sie erst, wenn auch dieses geht.
    /// </summary>
    void GleicheTexteingabeAn() => Flaeche.SetzeTexteingabe(AndroidTastatur.ZustandDesObersten(_stapel));

    internal void Geschlossen(AndroidFenster f) {
        // This must be decided before removal, because Oberstes changes once f is gone.
        bool war = ReferenceEquals(f, Oberstes);
        _stapel.Remove(f);
        if (!war) return;
        // Das darunterliegende Fenster wird aktiv, zeichnet sich neu und übernimmt die Tastatur, wenn es sie braucht;
        // bleibt keines, endet die Aktivität.
        Flaeche.FensterGewechselt();
        GleicheTexteingabeAn();
        var neuesOberstes = Oberstes;
        if (neuesOberstes is not null) { neuesOberstes.MeldeAktiv(true); neuesOberstes.ZeichneNeu(); }
        else _activity.Finish();
    }

    /// <summary>Die Zurück-Taste/Geste: das oberste Fenster entscheidet, was übrig bleibt.</summary>
    internal void Zurueck() {
        if (Oberstes is { } oben) oben.Zurueck();
        else _activity.MoveTaskToBack(true);   // kein Fenster hört noch zu: die Anwendung geht in den Hintergrund
    }

    /// <summary>Eine Zurück-Geste, kein Fenster fängt sie auf: das Schließen erfragen, sonst in den Hintergrund.</summary>
    internal void ZurueckUnbehandelt(AndroidFenster f) {
        // Only visible windows are counted.
        int sichtbar = 0; foreach (var fens in _stapel) if (fens.Sichtbar) sichtbar++;
        if (AndroidZurueck.Unbehandelt(sichtbar) == Zurueckschritt.FrageSchliessen) f.FrageSchliessen();
        else _activity.MoveTaskToBack(true);
    }

    internal void Beende() {
        // Iterating over a copy lets disposing windows shrink the stack without breaking the loop.
        foreach (var fens in new List<AndroidFenster>(_stapel))
            try { fens.Dispose(); } catch (Exception e) { Merke(e); }
        // The wake service ends before the dispatcher, so nothing posts a wake to a disposed
        // dispatcher.
        try { _weckdienst?.Dispose(); } catch (Exception e) { Merke(e); }
        _weckdienst = null;   // der Dispatcher darf nicht mehr wecken
        GibNativFrei();
        try { _eigener?.Dispose(); } catch (Exception e) { Merke(e); }
        _eigener = null;
        _dispatcher = null;
    }

    internal global::Android.Content.Context Kontext => _activity;

    /// <summary>Eine Aufgabe für den Hauptfaden als Java-Objekt (Dispatcher-Weckruf, Fehler werfen, Aufgaben).</summary>
    sealed class Aufruf : Java.Lang.Object, Java.Lang.IRunnable {
        Action? _arbeit;
        public Aufruf(Action arbeit) => _arbeit = arbeit;
        public void Run() => _arbeit!();
    }

    /// <summary>Choreographer-Rückruf je Bild.</summary>
    sealed class Rahmenrueckruf : Java.Lang.Object, global::Android.Views.Choreographer.IFrameCallback {
        AndroidHost? _host;
        public Rahmenrueckruf(AndroidHost host) => _host = host;
        public void DoFrame(long nanos) => _host!.Rahmen(nanos);
    }
}
