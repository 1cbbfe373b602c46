using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Wellavik.UI.Controls;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.Barriere;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;
using Wellavik.UI.Raster;
using Wellavik.UI.Dienste;

namespace Wellavik.UI.Hosts.Android;

/// <summary>
/// Ein Fenster des Android-Hosts: zeigt gerenderte Pixelflächen, reicht Eingaben weiter und stellt Zwischenablage, Dateiauswahl, Druck,
/// Texteingabe, Barrierefreiheit sowie Ziehen und Ablegen bereit.
/// </summary>
public sealed class AndroidFenster
    : IHostWindow, IZwischenablage, IHostTexteingabe, IHostBarriere, IHostEinzuege, IHostZurueck, ITexteingabeQuelle, IDateiauswahl, IDruckdienst, IHostAblage, IHostZiehen
{
    private readonly AndroidHost _host;
    /// <summary>
    /// The field initializer runs in the constructor, capturing the creating thread that
    /// PruefeThread demands.
    /// </summary>
    private readonly int _thread = Environment.CurrentManagedThreadId;
    private bool _angefordert;
    private bool _geschlossen;
    private bool _gesperrt;
    private PixelFlaeche? _letzte;
    private WindowState _zustand;
    private AndroidDateiauswahl? _auswahl;
    private AndroidDruck? _druck;
    private EingabeVerwaltung? _ablageziel;
    private DataObject? _vorschau;
    private Point _ziehlage;
    private global::Android.Views.DragAndDropPermissions? _ablagerechte;
    /// <summary>
    /// Holds the one open outbound drag: its completion and the pointer that started it.
    /// </summary>
    private (TaskCompletionSource<DragDropEffects> Ende, uint Zeiger)? _hinaus;

    /// <summary>Bindet ein neues Fenster an den angezeigten Host.</summary>
    /// <param name="host">Der Host, in dem das Fenster zuhause ist.</param>
    internal AndroidFenster(AndroidHost host)
    {
        _host = host;
        Skalierung = host.Dichte;
        Groesse = host.FlaechenGroesse;
        // Composition input also goes through Gib, so locking and closing block it too.
        Markierung = new MarkierterText(new Kompositionsfolge(Gib));
    }

    /// <summary>Die Textmarkierung samt ihrer Kompositionsfolge.</summary>
    internal MarkierterText Markierung { get; }
    /// <summary>Der gesetzte Barrierebaum, falls vorhanden.</summary>
    internal Barrierebaum? Barriere { get; private set; }

    /// <summary>Baut jenen Barrierebaum ein, den Android aus dieser Ebene heraus lesen soll.</summary>
    /// <param name="baum">Der neue Baum oder <see langword="null"/>.</param>
    public void SetzeBarriere(Barrierebaum? baum)
    {
        var alt = Barriere;
        // The old tree is unsubscribed before the swap, so it stops reporting. Setting the same
        // tree again leaves exactly one handler.
        if (alt is not null) alt.Ereignisse -= MeldeBarriere;
        Barriere = baum;
        if (baum is not null) baum.Ereignisse += MeldeBarriere;
    }

    /// <summary>Reicht einen geänderten Barrierestand an Android weiter, solange das Fenster offen und zuoberst ist.</summary>
    /// <param name="stand">Der neue Stand.</param>
    /// <param name="ereignisse">Die Änderungen gegenüber dem bisherigen Stand.</param>
    private void MeldeBarriere(BarriereStand stand, ReadOnlySpan<BarriereEreignis> ereignisse)
    {
        // Only the topmost window reaches the host surface. Changes in other windows are dropped,
        // not queued.
        if (!_geschlossen && ReferenceEquals(this, _host.Oberstes)) _host.Flaeche.MeldeBarriere(stand, ereignisse);
    }

    /// <summary>Ob das Fenster gezeigt wurde.</summary>
    internal bool Sichtbar { get; private set; }

    /// <inheritdoc />
    public double Skalierung { get; private set; }

    /// <inheritdoc />
    public Size Groesse { get; private set; }

    /// <inheritdoc />
    public event Action<EingabeEreignis>? Eingabe;

    /// <inheritdoc />
    public event Action<FensterAenderung>? Geaendert;

    /// <inheritdoc />
    public event Action<long>? BildTakt;

    /// <inheritdoc />
    public event Action<CancelEventArgs>? SchliessenAngefragt;

    /// <inheritdoc />
    public void Zeige()
    {
        PruefeThread();
        if (_geschlossen || Sichtbar) return;
        Sichtbar = true;
        _host.Gezeigt(this);
    }

    /// <inheritdoc />
    public void FordereBildAn()
    {
        PruefeThread();
        if (_geschlossen) return;
        _angefordert = true;
        // While hidden the request stays flagged and is answered by the next Takt.
        if (Sichtbar) _host.FordereRahmen();
    }

    /// <inheritdoc />
    public WindowState Zustand => _zustand;

    /// <inheritdoc />
    public void SetzeZustand(WindowState zustand)
    {
        PruefeThread();
        if (_geschlossen || MobilZustand.Wechsel(_zustand, zustand) is not { } wechsel) return;
        // InsetsController needs API 30. On older versions the state stays as it was and nothing
        // is reported.
        if (!OperatingSystem.IsAndroidVersionAtLeast(30)) return;
        var steuerung = _host.Activity.Window?.InsetsController;
        if (steuerung is null) return;
        var systemleisten = global::Android.Views.WindowInsets.Type.SystemBars();
        if (wechsel == WindowState.Bildschirmfuellend) steuerung.Hide(systemleisten);
        else steuerung.Show(systemleisten);
        // The state is recorded only after the system bars were actually shown or hidden.
        _zustand = wechsel;
        Melde(wechsel == WindowState.Bildschirmfuellend ? FensterAenderungsArt.Vollbild : FensterAenderungsArt.VollbildEnde);
    }

    /// <summary>Liefert einen angeforderten Takt, sobald ein Rahmen aufgebaut und angezeigt wird.</summary>
    /// <param name="zeit">Eine innerhalb des Hosts wachsende Zeitmarke in Millisekunden.</param>
    internal void Takt(long zeit)
    {
        if (!_angefordert) return;
        // The flag is cleared before the event fires, so a handler that calls FordereBildAn inside
        // BildTakt asks for the next frame instead of having its request wiped.
        _angefordert = false;
        BildTakt?.Invoke(zeit);
    }

    /// <inheritdoc />
    public void ZeigeBereiche(ReadOnlySpan<PixelRechteck> geaendert, PixelFlaeche flaeche)
    {
        ArgumentNullException.ThrowIfNull(flaeche);
        PruefeThread();
        // The surface is kept even when closed so ZeichneNeu can repaint it later.
        _letzte = flaeche;
        if (!_geschlossen) _host.Zeige(this, geaendert, flaeche);
    }

    /// <summary>Zeichnet die letzte Pixelfläche erneut, etwa nachdem der Prozess aus dem Hintergrund zurückkehrt.</summary>
    internal void ZeichneNeu()
    {
        if (_letzte is { } flaeche) _host.Zeige(this, default, flaeche);
        // FordereBildAn checks the thread, so ZeichneNeu must run on the creating thread.
        FordereBildAn();
    }

    /// <summary>Meldet eine Änderung von Maßstab oder Fläche und fordert einen neuen Rahmen an.</summary>
    internal void FlaecheGeaendert()
    {
        var f = _host.FlaechenGroesse;
        var d = _host.Dichte;
        // Scale is reported before size, and each one only when it really changed.
        if (d != Skalierung) { Skalierung = d; Melde(FensterAenderungsArt.Maßstab); }
        if (f != Groesse) { Groesse = f; Melde(FensterAenderungsArt.Fläche); }
        FordereBildAn();
    }

    /// <summary>Meldet das Erhalten oder Verlieren des Eingabefokus.</summary>
    /// <param name="aktiv">Ob das Fenster gerade fokussiert ist.</param>
    internal void MeldeAktiv(bool aktiv) => Melde(aktiv ? FensterAenderungsArt.Aktiviert : FensterAenderungsArt.Deaktiviert);

    /// <inheritdoc />
    public Fenstereinzuege Einzuege => _host.Einzuege;
    /// <summary>Meldet geänderte Einzüge.</summary>
    internal void MeldeEinzuege() => Melde(FensterAenderungsArt.Einzüge);
    /// <summary>Meldet eine Änderung der gegebenen Art, solange das Fenster offen ist.</summary>
    internal void MeldeArt(FensterAenderungsArt art) { if (!_geschlossen) Melde(art); }

    /// <summary>Reicht ein Eingabeereignis weiter, solange das Fenster nicht gesperrt oder geschlossen ist.</summary>
    /// <param name="e">Das zu meldende Ereignis.</param>
    internal void Gib(EingabeEreignis e)
    {
        if (_gesperrt || _geschlossen) return;
        Eingabe?.Invoke(e);
    }

    /// <summary>Verteilt eine von Android gemeldete Zurück-Geste in diesem Fenster.</summary>
    internal void Zurueck()
    {
        if (_geschlossen) return;
        // Whether anyone listens to Eingabe decides if the gesture goes to the app or back to the
        // host.
        if (AndroidZurueck.Fenster(Eingabe is not null) == Zurueckschritt.Unbehandelt) ZurueckUnbehandelt();
        else Gib(EingabeEreignis.Zurueck(Environment.TickCount64));
    }

    /// <inheritdoc />
    public void ZurueckUnbehandelt()
    {
        if (!_geschlossen) _host.ZurueckUnbehandelt(this);
    }

    /// <summary>Fragt den Verbraucher, ob das Fenster geschlossen werden dürfe, und schließt es bei Zustimmung.</summary>
    /// <remarks>Ohne Zuhörer darf das Fenster immer schließen.</remarks>
    internal void FrageSchliessen()
    {
        var args = new CancelEventArgs();
        // Through finally the window still closes if a handler throws, unless Cancel was set
        // before the throw. The exception still propagates.
        try { SchliessenAngefragt?.Invoke(args); }
        finally { if (!args.Cancel) Dispose(); }
    }

    /// <summary>Meldet eine Änderung am Fenster.</summary>
    /// <param name="art">Was sich am Fenster geändert hat.</param>
    private void Melde(FensterAenderungsArt art) => Geaendert?.Invoke(new FensterAenderung(art, Groesse, Skalierung));

    /// <inheritdoc />
    public void Sperre(bool gesperrt)
    {
        PruefeThread();
        _gesperrt = gesperrt;
    }

    /// <summary>Der Android-Druckdienst; wird beim ersten Zugriff aufgebaut.</summary>
    private AndroidDruck Druck => _druck ??= new AndroidDruck(_host.Activity);
    /// <inheritdoc />
    bool IDruckdienst.KannDrucken => Druck.KannDrucken;

    /// <inheritdoc />
    Task<bool> IDruckdienst.DruckeAsync(Druckauftrag auftrag, CancellationToken abbruch)
        => Druck.DruckeAsync(auftrag, abbruch);

    /// <summary>Die Android-Dateiauswahl; wird beim ersten Zugriff aufgebaut.</summary>
    private AndroidDateiauswahl Auswahl => _auswahl ??= new AndroidDateiauswahl(_host.Activity);

    /// <inheritdoc />
    bool IDateiauswahl.KannOeffnen => true;
    /// <inheritdoc />
    bool IDateiauswahl.KannSpeichern => true;
    /// <inheritdoc />
    bool IDateiauswahl.KannOrdnerWaehlen => true;
    /// <inheritdoc />
    Task<IReadOnlyList<Datei>> IDateiauswahl.OeffneAsync(DateiOeffnenOptionen optionen, CancellationToken abbruch)
        => Auswahl.OeffneAsync(optionen, abbruch);
    /// <inheritdoc />
    Task<Datei?> IDateiauswahl.SpeichereAsync(DateiSpeichernOptionen optionen, CancellationToken abbruch)
        => Auswahl.SpeichereAsync(optionen, abbruch);
    /// <inheritdoc />
    Task<IReadOnlyList<Ordner>> IDateiauswahl.WaehleOrdnerAsync(OrdnerOptionen optionen, CancellationToken abbruch)
        => Auswahl.WaehleOrdnerAsync(optionen, abbruch);

    /// <inheritdoc />
    public string? LeseText()
    {
        var daten = ((global::Android.Content.ClipboardManager?)_host.Kontext.GetSystemService(global::Android.Content.Context.ClipboardService))?.PrimaryClip;
        if (daten is null || daten.ItemCount == 0) return null;
        var text = daten.GetItemAt(0)?.CoerceToText(_host.Kontext)?.ToString();
        // At most 1048576 (1024 × 1024) characters are passed on. Only the first clip item is
        // read, coerced to text.
        return text is null ? null : AndroidEingabe.Kuerze(text, 1048576);
    }

    /// <inheritdoc />
    public bool SchreibeText(ReadOnlySpan<char> text)
    {
        var ablage = (global::Android.Content.ClipboardManager?)_host.Kontext.GetSystemService(global::Android.Content.Context.ClipboardService);
        if (ablage is null) return false;
        // The span is copied into a string because the clip needs its own copy.
        ablage.PrimaryClip = global::Android.Content.ClipData.NewPlainText("Wellavik.UI", text.ToString());
        return true;
    }

    /// <summary>Der Zustand der am Fenster nachgefragten Texteingabe.</summary>
    internal TexteingabeZustand Texteingabe { get; private set; }
    /// <inheritdoc />
    bool ITexteingabeQuelle.Sichtbar => Sichtbar;
    /// <inheritdoc />
    TexteingabeZustand ITexteingabeQuelle.Texteingabe => Texteingabe;

    /// <inheritdoc />
    public void SetzeTexteingabe(TexteingabeZustand zustand)
    {
        if (_geschlossen) return;
        Texteingabe = zustand;
        // The state is always stored but forwarded only while this window is topmost.
        if (ReferenceEquals(this, _host.Oberstes)) _host.Flaeche.SetzeTexteingabe(zustand);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        PruefeThread();
        if (_geschlossen) return;
        // Closed is set first, so calls made during the steps below return early. The Geschlossen
        // change is reported last and goes through Melde, which ignores the flag.
        _geschlossen = true;
        SchliesseZiehen();
        // An open marking is ended before the host learns of the close.
        if (Markierung.HatMarkierung) Markierung.Markiere("", 0, Environment.TickCount64);
        _host.Geschlossen(this);
        Melde(FensterAenderungsArt.Geschlossen);
    }

    /// <summary>Wirft, sobald ein anderer als der erzeugende Thread zugreift.</summary>
    private void PruefeThread()
    {
        if (Environment.CurrentManagedThreadId != _thread) throw new InvalidOperationException("Ein Fenster gehört dem Thread, der es erzeugt hat.");
    }

    /// <summary>Legt fest, welche Eingabeverwaltung Ablagen in diesem Fenster empfängt.</summary>
    /// <param name="ziel">Die empfangende Eingabeverwaltung oder <see langword="null"/>.</param>
    void IHostAblage.SetzeAblageziel(EingabeVerwaltung? ziel)
    {
        PruefeThread();
        _ablageziel = ziel;
    }

    /// <inheritdoc />
    public bool KannZiehenHinaus => OperatingSystem.IsAndroidVersionAtLeast(24) && !_geschlossen;

    /// <inheritdoc />
    public Task<DragDropEffects> ZieheHinausAsync(DataObject daten, DragDropEffects erlaubt)
    {
        ArgumentNullException.ThrowIfNull(daten);
        PruefeThread();
        var eintraege = AndroidZiehen.Eintraege(daten);
        // Only copy is offered and only one outbound drag may run at a time. With no entries, no
        // copy permission or a drag still open, the result is None at once. The version is checked
        // again here even though KannZiehenHinaus covers it.
        if (!KannZiehenHinaus || !OperatingSystem.IsAndroidVersionAtLeast(24) || eintraege.Count == 0 || (erlaubt & DragDropEffects.Copy) == 0 || _hinaus is not null) return Task.FromResult(DragDropEffects.None);
        var clip = new global::Android.Content.ClipData("Wellavik.UI", AndroidZiehen.MimeTypen(eintraege), Eintrag(eintraege[0]));
        for (var i = 1; i < eintraege.Count; i++) clip.AddItem(Eintrag(eintraege[i]));
        var ende = new TaskCompletionSource<DragDropEffects>();
        // The pointer id is kept for the LoslassenEnde sent when the drag ends. It is 0 when the
        // drop target has no drag in progress.
        _hinaus = (ende, _ablageziel?.Ziehvorgang?.ZeigerId ?? 0);
        // Global and GlobalUriRead let other apps take the drop and read its URIs. The local state
        // carries the DataObject itself, so a drop back into this app uses it unchanged.
        if (!_host.Flaeche.StartDragAndDrop(clip, new global::Android.Views.View.DragShadowBuilder(), new EigeneZiehdaten(daten), global::Android.Views.DragFlags.Global | global::Android.Views.DragFlags.GlobalUriRead))
        {
            // On a failed start the slot is freed so the next drag is not refused.
            _hinaus = null;
            return Task.FromResult(DragDropEffects.None);
        }
        return ende.Task;
    }

    /// <summary>
    /// Ein Ziehereignis von Android: beim Beginn die Vorschau der angebotenen Formate, Lage und Verlassen mit ihr an das
    /// Ablageziel, beim Ablegen die vollen Daten; das Ende schließt ein eigenes Ziehen hinaus ab.
    /// </summary>
    /// <param name="e">Das Ereignis.</param>
    /// <param name="dichte">Bildpunkte je geräteunabhängigem Pixel.</param>
    /// <returns>Beim Beginn, ob das Fenster das Ziehen verfolgt; beim Ablegen, ob das Ziel annahm.</returns>
    internal bool Ziehereignis(global::Android.Views.DragEvent e, double dichte)
    {
        var aktion = (int)e.Action;
        // End is handled even after close, so a pending drag task always completes, and the
        // preview is dropped with it.
        if (aktion == AndroidZiehen.AktionBeendet)
        {
            EndeHinaus(e.Result);
            _vorschau = null;
            return true;
        }
        if (_geschlossen) return false;
        // Betreten und Verlassen tragen keine Lage: es gilt die zuletzt bekannte.
        if (aktion is AndroidZiehen.AktionBegonnen or AndroidZiehen.AktionLage or AndroidZiehen.AktionAbgelegt) _ziehlage = new Point(e.GetX() / dichte, e.GetY() / dichte);
        if (aktion == AndroidZiehen.AktionBegonnen)
        {
            _vorschau = AndroidZiehen.Vorschau(Typen(e.ClipDescription));
            // Returning true at the start is what keeps Android sending this view the later events
            // of the drag. It does so when there is a drop target or an own outbound drag to
            // finish.
            return _ablageziel is not null || _hinaus is not null;
        }
        if (_ablageziel is not { } ziel || AndroidZiehen.Art(aktion) is not { } art) return false;
        if (art != EingabeArt.Ablegen)
        {
            // Moves and leaves only see the preview of the offered formats, or an empty DataObject
            // if there is none. They always report true.
            ziel.Ziehe(art, _ziehlage, _vorschau ?? new DataObject());
            return true;
        }
        return ziel.Ziehe(art, _ziehlage, e.LocalState is EigeneZiehdaten eigene ? eigene.Daten : LiesAblage(e));
    }

    /// <summary>Baut aus einem eigenen Clipeintrag einen Android-Clipeintrag.</summary>
    /// <param name="e">Der eigene Inhalt des Clips-Eintrags.</param>
    /// <returns>Ein Eintrag mit Adresse wird zur URI, sonst zum Text.</returns>
    private static global::Android.Content.ClipData.Item Eintrag(Clipeintrag e)
    {
        var adresse = e.Adresse;
        // An entry without an address is taken to carry text; the null-forgiving operator does not
        // check this.
        return adresse is null ? new global::Android.Content.ClipData.Item(e.Text!) : new global::Android.Content.ClipData.Item(global::Android.Net.Uri.Parse(adresse));
    }

    /// <summary>Liest die MIME-Typen einer Android-Clip-Beschreibung, höchstens 10000.</summary>
    /// <param name="beschreibung">Die von Android gelieferte Beschreibung.</param>
    /// <returns>Die gelieferten MIME-Typen.</returns>
    private static IEnumerable<string> Typen(global::Android.Content.ClipDescription? beschreibung)
    {
        for (var i = 0; beschreibung is not null && i < beschreibung.MimeTypeCount && i < AndroidZiehen.MaxEintraege; i++)
        {
            yield return beschreibung.GetMimeType(i)!;
        }
    }

    /// <summary>Holt die Leserechte für ein Ablageereignis und liest dessen Daten.</summary>
    /// <param name="e">Das von Android gemeldete Ablageereignis.</param>
    private DataObject LiesAblage(global::Android.Views.DragEvent e)
    {
        if (OperatingSystem.IsAndroidVersionAtLeast(24))
        {
            // The rights of an earlier drop are released before new ones are requested, so at most
            // one set is held. It stays held after return, until the next drop or Dispose.
            _ablagerechte?.Release();
            _ablagerechte = _host.Activity.RequestDragAndDropPermissions(e);
        }
        var eintraege = new List<Clipeintrag>();
        var daten = e.ClipData;
        for (var i = 0; daten is not null && i < daten.ItemCount && i < AndroidZiehen.MaxEintraege; i++)
        {
            var eintrag = daten.GetItemAt(i);
            // Plain text is preferred and HTML text is the fallback. Entries without either keep
            // only their URI.
            if (eintrag is not null) eintraege.Add(new Clipeintrag(eintrag.Text ?? eintrag.HtmlText, eintrag.Uri?.ToString()));
        }
        var aufloeser = _host.Activity.ContentResolver!;
        return AndroidZiehen.Daten(eintraege, adresse =>
        {
            var uri = global::Android.Net.Uri.Parse(adresse.OriginalString);
            // An address that does not parse yields no file.
            return uri is null ? null : new Inhaltsdatei(aufloeser, uri);
        });
    }

    /// <summary>Meldet ein angenommenes oder ins Leere gelaufenes Ziehen nachträglich dem offenen Ende.</summary>
    /// <param name="angenommen">Ob das Ziel die Ablage angenommen hat.</param>
    private void EndeHinaus(bool angenommen)
    {
        if (_hinaus is not { } hinaus) return;
        // _hinaus is cleared before completing because TrySetResult may run continuations inline.
        // A continuation that starts a new drag must not find the old one still open.
        _hinaus = null;
        hinaus.Ende.TrySetResult(angenommen ? DragDropEffects.Copy : DragDropEffects.None);
        // The source gets a LoslassenEnde for the pointer recorded at start. It goes through Gib,
        // so it is dropped while the window is locked or closed.
        Gib(EingabeEreignis.Zeiger(EingabeArt.LoslassenEnde, hinaus.Zeiger, ZeigerArt.Maus, default, ZeigerTasten.Keine, ZeigerTasten.Keine, ModifierKeys.Keine, Environment.TickCount64, 0.5f));
    }

    /// <summary>Bricht ein offenes Ziehen ab und gibt die Ablagerechte frei.</summary>
    private void SchliesseZiehen()
    {
        // Closing ends an open outbound drag with None; no LoslassenEnde is sent.
        if (_hinaus is { } hinaus) hinaus.Ende.TrySetResult(DragDropEffects.None);
        _hinaus = null;
        _ablagerechte?.Release();
        _ablagerechte = null;
    }
    /// <summary>Bindet ein eigenes Ziehobjekt an den Ziehvorgang dieses Hosts.</summary>
    private sealed class EigeneZiehdaten : Java.Lang.Object
    {
        /// <summary>Bindet das im Ziehvorgang transportierte Datenobjekt.</summary>
        /// <param name="daten">Das transportierte Datenobjekt.</param>
        public EigeneZiehdaten(DataObject daten) { Daten = daten; }
        /// <summary>Das im Ziehvorgang transportierte Datenobjekt.</summary>
        public DataObject Daten { get; }
    }
}
