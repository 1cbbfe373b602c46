/*
 * Each test here builds a Geraet, drives it the way Android would (touch, key, drag and IME calls,
 * Instrumentation lifecycle calls, configuration changes, activity results), and then checks two
 * sides. One side is what the framework window recorded in Aenderungen and Eingaben; the other is
 * what reached the Android classes: the surface buffer, the input method manager, print jobs and
 * accessibility events. Work that the host or the activity queues on the main looper only runs
 * when the test calls Leerlauf, so each test calls it before reading results that depend on such
 * work. Screen pixels are at density 2 throughout, so framework coordinates are the pixel values
 * halved.
 */
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Print;
using Android.Provider;
using Android.Views;
using Android.Views.Accessibility;
using Android.Views.InputMethods;
using Wellavik.UI.Automation;
using Wellavik.UI.Controls;
using Wellavik.UI.Dienste;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.Barriere;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;
using Wellavik.UI.Raster;
using Wellavik.UI.Threading;
using AUri = Android.Net.Uri;
using Werkzeug = Android.Views.MotionEventToolType;

namespace Wellavik.UI.Hosts.Android.Tests;

/// <summary>Jede Aufgabe des Hosts einmal, so gestartet, wie Android sie startet.</summary>
public class AufgabenTests
{
    /// <summary>
    /// Sends only a key-down event; the tests that need the matching key-up dispatch it separately.
    /// </summary>
    static void Druecke(Geraet g, int code, MetaKeyStates meta = 0, int wiederholung = 0) =>
        g.Flaeche.DispatchKeyEvent(new KeyEvent(0, 0, KeyEventActions.Down, (Keycode)code, wiederholung, meta));

    [Fact]
    public void Start_zeigt_das_erste_Fenster_in_geraeteunabhaengiger_Groesse()
    {
        using var g = new Geraet();
        // 360×640 is the 720×1280 pixel surface used below divided by the scale 2.0; the first
        // recorded change must be Aktiviert.
        Assert.Equal((new Size(360, 640), 2.0), (g.Fenster.Groesse, g.Fenster.Skalierung));
        Assert.Equal(FensterAenderungsArt.Aktiviert, g.Aktivitaet.Aenderungen[0]);
        Assert.Contains(FensterAenderungsArt.Fläche, g.Aktivitaet.Aenderungen);
    }

    [Fact]
    public void Ein_Bild_landet_im_Puffer_der_Oberflaeche_danach_nur_sein_geaenderter_Bereich()
    {
        using var g = new Geraet();
        var bild = new PixelFlaeche(720, 1280);
        PixelRechteck[] bereich = [];
        // Every requested frame shows the current bild with whatever bereich holds at that moment,
        // so each frame below can pass a different changed area.
        g.Fenster.BildTakt += _ => g.Fenster.ZeigeBereiche(bereich, bild);
        bild.Pixel.AsSpan().Fill(0xFF112233);
        // The first frame passes an empty area, and the whole surface is still expected to be
        // filled with it.
        g.Fenster.FordereBildAn();
        g.Leerlauf();
        bild.Pixel.AsSpan().Fill(0xFF445566);
        bereich = [new PixelRechteck(0, 0, 10, 10)];
        g.Fenster.FordereBildAn();
        g.Leerlauf();
        // The surface's buffer keeps the first frame's pixels except where the second frame's
        // 10×10 area was copied.
        var (breite, hoehe, pixel) = g.Flaeche.Holder!.Surface!.Bild!.Value;
        Assert.Equal((720, 1280), (breite, hoehe));
        // 9*720+9 is the bottom-right pixel of the 10×10 area and holds the second fill with red
        // and blue swapped. 0xFF445566 becomes 0xFF665544, matching Pixelkopie.Kopiere in its rgba
        // mode, which keeps alpha and green and exchanges the low and third bytes.
        Assert.Equal(0xFF665544u, pixel[9 * 720 + 9]);
        // 10*720+10 lies just outside the area and keeps the first fill 0xFF112233, swapped the
        // same way to 0xFF332211.
        Assert.Equal(0xFF332211u, pixel[10 * 720 + 10]);
    }

    [Fact]
    public void Beruehrung_Rad_und_Schweben_kommen_in_geraeteunabhaengigen_Pixeln_mit_Zeigerkennung_an()
    {
        using var g = new Geraet();
        g.Flaeche.DispatchTouchEvent(Geraet.Zeiger(MotionEventActions.Down, Werkzeug.Finger, 0, (0, 100, 200)));
        // 5 with index 1 in bits 8 and up is Android's pointer-down for the second pointer, id 7;
        // the later 6 | 1 << 8 is its pointer-up.
        g.Flaeche.DispatchTouchEvent(Geraet.Zeiger((MotionEventActions)(5 | 1 << 8), Werkzeug.Finger, 0, (0, 100, 200), (7, 300, 400)));
        g.Flaeche.DispatchTouchEvent(Geraet.Zeiger(MotionEventActions.Move, Werkzeug.Finger, 0, (0, 110, 200), (7, 300, 410)));
        g.Flaeche.DispatchTouchEvent(Geraet.Zeiger((MotionEventActions)(6 | 1 << 8), Werkzeug.Finger, 0, (0, 110, 200), (7, 300, 410)));
        var lage = new MotionEvent.PointerCoords { X = 40, Y = 60 };
        lage.SetAxisValue(Axis.Vscroll, -1);
        // A mouse scroll at pixel 40,60 with vertical axis -1, sent through the generic motion
        // path rather than the touch path.
        g.Flaeche.DispatchGenericMotionEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Scroll, 1,
            [new() { ToolType = Werkzeug.Mouse }], [lage], 0, 0, 1, 1, 0, 0, 0, 0));
        g.Flaeche.DispatchGenericMotionEvent(Geraet.Zeiger(MotionEventActions.HoverEnter, Werkzeug.Mouse, 0, (0, 40, 60)));
        // Touch pointer ids 0 and 7 are expected as 100 and 107, and the mouse as 1. Every pixel
        // position is halved: 300,410 becomes 150,205. The pointer-up yields ZeigerAuf only for id
        // 7.
        Assert.Equal([(EingabeArt.ZeigerAb, 100u, new Point(50, 100)), (EingabeArt.ZeigerAb, 107u, new Point(150, 200)),
            (EingabeArt.ZeigerBewegt, 100u, new Point(55, 100)), (EingabeArt.ZeigerBewegt, 107u, new Point(150, 205)),
            (EingabeArt.ZeigerAuf, 107u, new Point(150, 205)), (EingabeArt.Rad, 1u, new Point(20, 30)), (EingabeArt.ZeigerEin, 1u, new Point(20, 30))],
            g.Aktivitaet.Eingaben.Select(e => (e.Art, e.ZeigerId, e.Lage)));
        // The first event's pressure is expected as 0.5, and the pointer-up must report the
        // primary button as changed.
        Assert.Equal((0.5f, ZeigerTasten.Primaer), (g.Aktivitaet.Eingaben[0].Druck, g.Aktivitaet.Eingaben[4].Gewechselt));
        // The scroll axis value -1 arrives unchanged as the wheel's Y component.
        Assert.Equal(new Point(0, -1), g.Aktivitaet.Eingaben[5].Rad);
    }

    [Fact]
    public void Tasten_melden_sich_und_tippen_Text_ausser_mit_Strg()
    {
        using var g = new Geraet();
        // Shift+A produces both a key-down and a text event "A"; the text event carries Key.None.
        Druecke(g, 29, MetaKeyStates.ShiftOn);
        // With Ctrl held, the repeated key-down is marked as a repeat and produces no text event.
        Druecke(g, 29, MetaKeyStates.CtrlOn, 1);
        g.Flaeche.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, (Keycode)29));
        // The key-up was built without meta state, so it reports no modifiers.
        Assert.Equal([(EingabeArt.TasteAb, Key.A, ModifierKeys.Shift, false, null), (EingabeArt.Texteingabe, Key.None, ModifierKeys.Shift, false, "A"),
            (EingabeArt.TasteAb, Key.A, ModifierKeys.Control, true, null), (EingabeArt.TasteAuf, Key.A, ModifierKeys.None, false, (string?)null)],
            g.Aktivitaet.Eingaben.Select(e => (e.Art, e.Tastencode, e.Modifikatoren, e.Wiederholung, e.Text)));
    }

    [Fact]
    public void Bildschirmtastatur_erscheint_mit_ihrer_Art_nimmt_Text_und_geht_wieder()
    {
        using var g = new Geraet();
        var imm = (InputMethodManager)g.Aktivitaet.GetSystemService(Context.InputMethodService)!;
        // Asking for an e-mail text entry must open the soft keyboard and set its input type only
        // after the looper has run.
        g.Fenster.SetzeTexteingabe(new TexteingabeZustand(true, Tastaturart.EMail));
        g.Leerlauf();
        Assert.True(imm.Sichtbar);
        Assert.Equal(AndroidTastatur.KlasseText | AndroidTastatur.TextEMail, (int)imm.Editor!.InputType);
        // With the keyboard shown, the window's keyboard inset reports 260 at the bottom; once it
        // is hidden, the inset goes back to 0.
        Assert.Equal(260, g.Fenster.Einzuege.Tastatur.Bottom);
        var v = imm.Verbindung!;
        // The connection comes from the view through RestartInput, so these calls reach the host
        // exactly as IME calls would.
        v.SetComposingText(new Java.Lang.String("ha"), 1);
        v.CommitText(new Java.Lang.String("hallo"), 1);
        v.CommitText(new Java.Lang.String("\n"), 1);
        v.DeleteSurroundingText(1, 0);
        // Composing "ha" first opens a composition with empty text. Committing "hallo" ends it
        // with that text. A committed newline becomes an Enter press and release. Deleting one
        // character before the cursor becomes a Backspace press and release.
        Assert.Equal([(EingabeArt.KompositionBeginn, Key.None, ""), (EingabeArt.KompositionAenderung, Key.None, "ha"),
            (EingabeArt.KompositionEnde, Key.None, "hallo"), (EingabeArt.TasteAb, Key.Enter, null), (EingabeArt.TasteAuf, Key.Enter, null),
            (EingabeArt.TasteAb, Key.Backspace, null), (EingabeArt.TasteAuf, Key.Backspace, (string?)null)],
            g.Aktivitaet.Eingaben.Select(e => (e.Art, e.Tastencode, e.Text)));
        // Changing to a password entry restarts input, so Editor is a new EditorInfo carrying the
        // password class.
        g.Fenster.SetzeTexteingabe(new TexteingabeZustand(true, Kennwort: true));
        g.Leerlauf();
        Assert.Equal(AndroidTastatur.KlasseText | AndroidTastatur.TextKennwort, (int)imm.Editor!.InputType);
        // The default state asks for no text entry, which must hide the keyboard.
        g.Fenster.SetzeTexteingabe(default);
        g.Leerlauf();
        Assert.False(imm.Sichtbar);
        Assert.Equal(0, g.Fenster.Einzuege.Tastatur.Bottom);
    }

    [Fact]
    public void Zurueck_fragt_ein_zweites_Fenster_zu_schliessen_und_schickt_das_letzte_in_den_Hintergrund()
    {
        using var g = new Geraet();
        // A second window on the same activity that does not take input itself; Back should be
        // offered to it before anything else.
        var dialog = g.Aktivitaet.Oeffne(hoert: false);
        int gefragt = 0;
        // Only the first close request is cancelled, so the first Back keeps the dialog open and
        // the second closes it.
        dialog.SchliessenAngefragt += a => a.Cancel = ++gefragt == 1;
        dialog.Zeige();
        // Three Back presses: the first is refused by the dialog, the second closes it, and the
        // third finds a single window and goes to the framework as input.
        for (int i = 0; i < 3; i++)
        {
            Druecke(g, 4);
            g.Flaeche.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Back));
        }
        Assert.Equal(2, gefragt);
        // The last two recorded changes must be Aktiviert and then Geschlossen, in that order.
        Assert.Equal([FensterAenderungsArt.Aktiviert, FensterAenderungsArt.Geschlossen], g.Aktivitaet.Aenderungen[^2..]);
        // Only the third press reaches the framework, as exactly one Zurueck input.
        Assert.Equal(EingabeArt.Zurueck, Assert.Single(g.Aktivitaet.Eingaben).Art);
        // Telling the host that Back went unused makes it hide the app; IsFinishing staying false
        // shows the activity is not finished.
        g.Fenster.ZurueckUnbehandelt();
        g.Leerlauf();
        Assert.Equal(Lebensphase.Versteckt, g.Aktivitaet.H.Lebenszyklus.Phase);
        Assert.False(g.Aktivitaet.IsFinishing);
    }

    [Fact]
    public void Lebenszyklus_Verbergen_Speicherdruck_und_ein_gesicherter_Stand_ueber_die_Neuerzeugung()
    {
        var phasen = new List<Lebensphase>();
        var druck = new List<Speicherdruck>();
        var gesichert = new Bundle();
        // g is not in a using block, because the test disposes it midway and then checks the
        // phases and changes that disposal produced.
        var g = new Geraet();
        var a = g.Aktivitaet;
        var zyklus = a.H.Lebenszyklus;
        zyklus.Sichern = () => [1, 2, 3];
        zyklus.PhaseGeaendert += phasen.Add;
        zyklus.Speicher += druck.Add;
        // Clears the changes from start-up so that only those caused by the calls below are
        // checked.
        a.Aenderungen.Clear();
        g.Android.CallActivityOnPause(a);
        g.Android.CallActivityOnStop(a);
        g.Android.CallActivityOnSaveInstanceState(a, gesichert);
        a.OnTrimMemory(TrimMemory.UiHidden);
        a.OnTrimMemory(TrimMemory.Moderate);
        a.OnLowMemory();
        g.Android.CallActivityOnStart(a);
        g.Android.CallActivityOnResume(a);
        g.Leerlauf();
        g.Dispose();
        // Lebenszyklus.Melde ignores a repeated phase, so each entry is a real change: pause,
        // stop, start, resume, and finally Dispose, which reports Beendet.
        Assert.Equal([Lebensphase.Im_Hintergrund, Lebensphase.Versteckt, Lebensphase.Im_Hintergrund, Lebensphase.Aktiv, Lebensphase.Beendet], phasen);
        // Two memory reports are expected, from Moderate and from OnLowMemory; UiHidden adds no
        // entry to druck.
        Assert.Equal([Speicherdruck.Maessig, Speicherdruck.Knapp], druck);
        // Filtering to these three kinds leaves exactly one Verborgen, two Speicherdruck and one
        // Sichtbar, in that order.
        Assert.Equal([FensterAenderungsArt.Verborgen, FensterAenderungsArt.Speicherdruck, FensterAenderungsArt.Speicherdruck, FensterAenderungsArt.Sichtbar],
            a.Aenderungen.Where(x => x is FensterAenderungsArt.Verborgen or FensterAenderungsArt.Speicherdruck or FensterAenderungsArt.Sichtbar));
        Assert.Equal(FensterAenderungsArt.Geschlossen, a.Aenderungen[^1]);
        // The bundle that received the saved state starts a fresh device, whose Lebenszyklus must
        // return the bytes supplied by Sichern.
        using var neu = new Geraet(gesichert);
        Assert.Equal([1, 2, 3], neu.Aktivitaet.H.Lebenszyklus.Wiederhergestellt);
    }

    [Fact]
    public void Arbeit_laeuft_in_der_Hauptschleife_Fehler_schlagen_dort_einmal_auf()
    {
        using var g = new Geraet();
        int lauf = 0;
        var dispatcher = Dispatcher.Aktuell!;
        // Posting from a pool thread must not run the work there; lauf changes only once Leerlauf
        // runs the dispatcher on this thread.
        Task.Run(() => dispatcher.Poste(() => lauf++)).Wait();
        g.Leerlauf();
        Assert.Equal(1, lauf);
        // A failing work item makes its exception come out of Leerlauf itself.
        dispatcher.Poste(() => throw new InvalidOperationException("kaputt"));
        Assert.Equal("kaputt", Assert.Throws<InvalidOperationException>(g.Leerlauf).Message);
        dispatcher.Poste(() => throw new InvalidOperationException("kaputt"));
        // Posting the same failure again is absorbed by that filtering, so Leerlauf does not throw
        // this time.
        g.Leerlauf();   // dieselbe Meldung noch einmal wird gefiltert
        var gemeldet = new List<Exception>();
        // Errors raised during ZeigeBereiche are reported to Anwendung.Ausnahme and not thrown;
        // two identical calls must yield exactly one report.
        new Anwendung().Ausnahme += gemeldet.Add;
        g.Fenster.ZeigeBereiche([], new PixelFlaeche(0, 0));
        g.Fenster.ZeigeBereiche([], new PixelFlaeche(0, 0));
        Assert.Single(gemeldet);
    }

    [Fact]
    public void Die_Systemdarstellung_folgt_dem_Nachtmodus_samt_Leisten()
    {
        using var g = new Geraet();
        var a = g.Aktivitaet;
        var neu = new List<SystemDarstellung>();
        a.H.SystemDarstellungGeaendert += neu.Add;
        Assert.Equal(0x2710, (int)a.Window!.DecorView.SystemUiFlags);
        // An animation scale of 0 must make the next system appearance report animations off. The
        // finally block sets it back to 1 even if the configuration change throws.
        Settings.Global.PutFloat(a.ContentResolver, "animator_duration_scale", 0f);
        try
        {
            // Switching the configuration to night mode must raise exactly one appearance change.
            a.Resources!.Configuration!.UiMode = UiMode.TypeNormal | UiMode.NightYes;
            a.OnConfigurationChanged(a.Resources.Configuration);
        }
        finally { Settings.Global.PutFloat(a.ContentResolver, "animator_duration_scale", 1f); }
        var d = Assert.Single(neu);
        // The appearance must be dark, with animations off and the accent color given here.
        Assert.Equal((true, true, Color.FromRgb(0x67, 0x50, 0xA4)), (d.Dunkel, d.AnimationenAus, d.Akzent));
        Assert.Equal(0x700, (int)a.Window.DecorView.SystemUiFlags);
    }

    [Fact]
    public void Die_Systemleisten_werden_zu_sicheren_Einzuegen()
    {
        using var g = new Geraet();
        // The system bars must already be reported as safe insets at start-up, top 24 and bottom
        // 48.
        Assert.Equal(new Thickness(0, 24, 0, 48), g.Fenster.Einzuege.Sicher);
        Assert.Contains(FensterAenderungsArt.Einzüge, g.Aktivitaet.Aenderungen);
    }

    [Fact]
    public void Vollbild_wechselt_nur_echt_und_bleibt_unter_API_30_aus()
    {
        using var g = new Geraet();
        // Wechsel returns the target state only when it differs from the current state, and null
        // when nothing would change.
        Assert.Equal(WindowState.Bildschirmfuellend, MobilZustand.Wechsel(WindowState.Normal, WindowState.Bildschirmfuellend));
        Assert.Null(MobilZustand.Wechsel(WindowState.Normal, WindowState.Normal));
        // The device runs below API 30, so asking for full screen leaves the state Normal and
        // records no Vollbild change.
        g.Fenster.SetzeZustand(WindowState.Bildschirmfuellend);
        Assert.Equal(WindowState.Normal, g.Fenster.Zustand);
        Assert.DoesNotContain(FensterAenderungsArt.Vollbild, g.Aktivitaet.Aenderungen);
    }

    [Fact]
    public void Text_geht_durch_die_Zwischenablage_und_wird_ohne_Paartrennung_gekuerzt()
    {
        using var g = new Geraet();
        IZwischenablage ablage = g.Fenster;
        Assert.True(ablage.SchreibeText("Grüße 👋"));
        Assert.Equal("Grüße 👋", ablage.LeseText());
        // The input is 1,048,575 'x' characters plus an emoji made of two UTF-16 units, 1,048,577
        // units in all.
        ablage.SchreibeText(new string('x', 1048575) + "👋");
        // Only the x's come back. The emoji's two units are dropped together instead of one unit
        // of the pair being kept.
        Assert.Equal(1048575, ablage.LeseText()!.Length);
    }

    [Fact]
    public void Dateiauswahl_oeffnet_speichert_und_waehlt_Ordner_ueber_Inhaltsadressen()
    {
        using var g = new Geraet();
        ContentResolver.Ordner = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(ContentResolver.Ordner, "dokumente"));
        File.WriteAllText(Path.Combine(ContentResolver.Ordner, "dokumente", "brief.txt"), "Hallo");
        IDateiauswahl auswahl = g.Fenster;
        var offen = auswahl.OeffneAsync(new DateiOeffnenOptionen([new Dateityp("Text", ["*.txt"], ["text/plain"])]), default);
        // Opening a file starts exactly one activity, which waits until Beantworte answers it.
        var absicht = Assert.Single(g.Aktivitaet.Gestartet).Absicht;
        Assert.Equal((Intent.ActionOpenDocument, "text/plain"), (absicht.Action, absicht.Type));
        Assert.Contains(Intent.CategoryOpenable, absicht.Categories);
        // Answering removes the oldest started activity; its URI becomes the single picked file,
        // and that file can be read back.
        g.Android.Beantworte(g.Aktivitaet, Result.Ok, new Intent().SetData(AUri.Parse("content://dokumente/brief.txt")));
        using (var leser = new StreamReader(Assert.Single(Geraet.Ergebnis(offen)).OeffneLesen())) Assert.Equal("Hallo", leser.ReadToEnd());

        var speichern = auswahl.SpeichereAsync(new DateiSpeichernOptionen("notiz", "txt", []), default);
        // The open request has been answered, so the save request is now the only entry; its title
        // joins the name and the extension.
        Assert.Equal("notiz.txt", g.Aktivitaet.Gestartet[0].Absicht.GetStringExtra(Intent.ExtraTitle));
        g.Android.Beantworte(g.Aktivitaet, Result.Ok, new Intent().SetData(AUri.Parse("content://dokumente/notiz.txt")));
        // Writing through the returned file must land in the mapped file on disk.
        using (var schreiber = new StreamWriter(Geraet.Ergebnis(speichern)!.OeffneSchreiben())) schreiber.Write("neu");
        Assert.Equal("neu", File.ReadAllText(Path.Combine(ContentResolver.Ordner, "dokumente", "notiz.txt")));

        // Choosing a folder returns the tree URI unchanged as the address.
        var ordner = auswahl.WaehleOrdnerAsync(new OrdnerOptionen(), default);
        g.Android.Beantworte(g.Aktivitaet, Result.Ok, new Intent().SetData(AUri.Parse("content://dokumente/tree/ablage")));
        Assert.Equal("content://dokumente/tree/ablage", Assert.Single(Geraet.Ergebnis(ordner)).Adresse.ToString());
    }

    [Fact]
    public void Ein_Druckauftrag_traegt_Titel_Blatt_und_Lage_und_schreibt_seine_Seiten()
    {
        using var g = new Geraet();
        IDruckdienst druck = g.Fenster;
        Assert.True(druck.KannDrucken);
        var seite = new PixelFlaeche(2, 2);
        seite.Pixel[0] = 0x80800000;   // halb durchsichtiges Rot, vormultipliziert; die übrigen durchsichtig
        // Two identical pages of 2×2 pixels on landscape A4; only the top-left pixel is not
        // transparent.
        var fertig = druck.DruckeAsync(new Druckauftrag("Bericht", new Seiteneinrichtung(new Papierformat("A4", 210, 297), Quer: true), [seite, seite]), default);
        g.Leerlauf();
        Assert.True(Geraet.Ergebnis(fertig));
        var auftrag = ((PrintManager)g.Aktivitaet.GetSystemService(Context.PrintService)!).PrintJobs[^1];
        var blatt = auftrag.Info.Attributes!.GetMediaSize()!;
        // Landscape swaps the sides. 297 mm is 11,693 mils wide and 210 mm is 8,268 mils high,
        // rounded from mm / 25.4 × 1000.
        Assert.Equal(("Bericht", "ISO_A4", 11693, 8268), (auftrag.Info.Label, blatt.Id, blatt.WidthMils, blatt.HeightMils));
        var pdf = File.ReadAllBytes(auftrag.Datei);
        // Latin1 maps each byte to one char, so match positions in text are also byte offsets into
        // pdf.
        var text = Encoding.Latin1.GetString(pdf);
        // The space after Page stops "/Type /Pages" from being counted, so 2 means one page object
        // per page.
        Assert.Equal(2, Regex.Count(text, "/Type /Page "));
        // Auf weißem Papier: das halbe Rot hell, das Durchsichtige weiß.
        var bild = Regex.Match(text, @"/Subtype /Image .*?/Length (\d+) >>\nstream\n");
        // The stream data starts right after the matched header and is as long as its /Length, and
        // it is decompressed with zlib.
        using var z = new ZLibStream(new MemoryStream(pdf, bild.Index + bild.Length, int.Parse(bild.Groups[1].Value)), CompressionMode.Decompress);
        var rgb = new byte[6];
        z.ReadExactly(rgb);
        // Premultiplied 0x80,0x80,0,0 over white gives red 0x80 + 0xFF×(1 − 0x80/0xFF) = 0xFF and
        // green and blue 0xFF×0x7F/0xFF = 0x7F. The transparent second pixel stays white.
        Assert.Equal([0xFF, 0x7F, 0x7F, 0xFF, 0xFF, 0xFF], rgb);
    }

    [Fact]
    public void Barrierebaum_wird_zu_virtuellen_Knoten_Aktionen_und_Ereignissen_und_schweigt_abgeschaltet()
    {
        using var g = new Geraet();
        var manager = (AccessibilityManager)g.Aktivitaet.GetSystemService(Context.AccessibilityService)!;
        var aufgerufen = new List<(int, BarriereAktion)>();
        var stand = new BarriereStand([new BarriereKnoten(0, 0, AutomationRolle.Fenster, "Start") { Kinder = [1, 2, 4] },
            new BarriereKnoten(1, 0, AutomationRolle.Schaltflaeche, "OK") { Muster = BarriereMuster.Aufruf, Rechteck = new Rect(10, 10, 100, 40) },
            new BarriereKnoten(2, 0, AutomationRolle.Liste, "Werte") { Muster = BarriereMuster.Rastermuster, ZeilenAnzahl = 3, Kinder = [3] },
            new BarriereKnoten(3, 2, AutomationRolle.Regler, "Lautstärke") { Muster = BarriereMuster.Bereichsmuster | BarriereMuster.Rasterelement, Zeile = 1,
                Bereich = new BarriereBereich(0, 10, 4, false), Rechteck = new Rect(10, 60, 200, 20) },
            new BarriereKnoten(4, 0, AutomationRolle.Texteingabe, "Name") { Muster = BarriereMuster.Textbearbeitung, Wert = "Hallo", Text = new BarriereTextauswahl(1, 3) }], 0, -5);
        // The tree reads the current stand and records every action it is asked to perform,
        // reporting success.
        var baum = new Barrierebaum(() => stand, (id, aktion, _, _, _) => { aufgerufen.Add((id, aktion)); return true; });
        g.Fenster.SetzeBarriere(baum);
        var anbieter = g.Flaeche.AccessibilityNodeProvider!;
        var gesendet = ((ViewRootImpl)g.Flaeche.Parent!).Gesendet;
        // Turning accessibility on with touch exploration; the finally block turns it off again
        // even if an assertion fails.
        manager.Schalte(true, erkunden: true);
        try
        {
            // View.NoId asks for the root node, whose children are nodes 1, 2 and 4.
            Assert.Equal(3, anbieter.CreateAccessibilityNodeInfo(View.NoId)!.ChildCount);
            var knopf = anbieter.CreateAccessibilityNodeInfo(1)!;
            Assert.Equal(("android.widget.Button", "OK"), (knopf.ClassName, knopf.ContentDescriptionFormatted?.ToString()));
            // Der Regler in Bildpunkten bei Dichte 2, in seiner Liste, mit Bereich und Zeile; das Textfeld mit seiner Auswahl.
            var regler = anbieter.CreateAccessibilityNodeInfo(3)!;
            var grenzen = new global::Android.Graphics.Rect();
            regler.GetBoundsInScreen(grenzen);
            // Rect 10,60,200,20 at density 2 gives left 20, top 120, right (10+200)×2 = 420 and
            // bottom (60+20)×2 = 160.
            Assert.Equal((20, 120, 420, 160), (grenzen.Left, grenzen.Top, grenzen.Right, grenzen.Bottom));
            Assert.Equal((3, 2, 0f, 10f, 4f, 1), (regler.Quelle, regler.Eltern, regler.GetRangeInfo()!.Min, regler.GetRangeInfo()!.Max, regler.GetRangeInfo()!.Current, regler.GetCollectionItemInfo()!.RowIndex));
            var liste = anbieter.CreateAccessibilityNodeInfo(2)!.GetCollectionInfo()!;
            Assert.Equal((3, 1), (liste.RowCount, liste.ColumnCount));
            var feld = anbieter.CreateAccessibilityNodeInfo(4)!;
            // The assertion expects selection start 1 and end 4 from BarriereTextauswahl(1, 3).
            Assert.Equal((1, 4), (feld.TextSelectionStart, feld.TextSelectionEnd));
            Assert.True(anbieter.PerformAction(1, global::Android.Views.Accessibility.Action.Click, null));
            // Hovering at pixel 40,40 is 20,20 in framework units, inside the OK button's rect
            // 10,10,100,40, so the hover event names node 1.
            g.Flaeche.DispatchGenericMotionEvent(Geraet.Zeiger(MotionEventActions.HoverMove, Werkzeug.Finger, 0, (0, 40, 40)));
            baum.Melde(stand, [new BarriereEreignis(BarriereEreignisArt.Ankuendigung, 0, 0, "Gespeichert")]);
            Assert.Equal([(1, BarriereAktion.Aufrufen)], aufgerufen);
            // The click must produce both the Aufrufen call and a ViewClicked event. The
            // announcement has no source node.
            Assert.Equal([(EventTypes.ViewClicked, 1), (EventTypes.ViewHoverEnter, 1), (EventTypes.Announcement, View.NoId)],
                gesendet.Select(e => (e.EventType, e.Quelle)));
            // Once accessibility is off, the tree is inactive and further reports send nothing, so
            // three events remain.
            manager.Schalte(false);
            Assert.False(baum.IstAktiv);
            baum.Melde(stand, [new BarriereEreignis(BarriereEreignisArt.Ankuendigung, 0)]);
            Assert.Equal(3, gesendet.Count);
        }
        finally { manager.Schalte(false); }
    }

    [Fact]
    public void Gezogenes_kommt_als_Vorschau_und_abgelegt_mit_Text_Dateien_und_Adressen_an()
    {
        using var g = new Geraet();
        var ziel = new EingabeVerwaltung();
        var angekommen = new List<(EingabeArt Art, Point Lage, DataObject Daten)>();
        ziel.Ablage = (art, lage, daten) => { angekommen.Add((art, lage, daten)); return true; };
        ((IHostAblage)g.Fenster).SetzeAblageziel(ziel);
        var beschreibung = new ClipDescription("x", ["text/plain", "text/uri-list"]);
        var clip = new ClipData(beschreibung, new ClipData.Item("hallo"));
        clip.AddItem(new ClipData.Item(AUri.Parse("content://dokumente/bild.png")));
        clip.AddItem(new ClipData.Item(AUri.Parse("https://wellavik.example/")));
        // Betreten und Verlassen tragen wie auf Android die Lage 0, 0.
        Assert.True(g.Flaeche.DispatchDragEvent(DragEvent.Obtain(DragAction.Started, 410, 620, null, beschreibung, null, false)));
        // Entered and Exited carry 0,0, and that position must never reach the framework; Exited
        // reports the last known position instead.
        foreach (var (aktion, x, y) in new[] { (DragAction.Entered, 0, 0), (DragAction.Location, 600, 200), (DragAction.Exited, 0, 0) })
            g.Flaeche.DispatchDragEvent(DragEvent.Obtain(aktion, x, y, null, beschreibung, null, false));
        Assert.True(g.Flaeche.DispatchDragEvent(DragEvent.Obtain(DragAction.Drop, 202, 104, null, beschreibung, clip, false)));
        // Started at 410,620 gives 205,310 and Location 600,200 gives 300,100. Exited repeats
        // 300,100, and the drop at 202,104 gives 101,52.
        Assert.Equal([(EingabeArt.ZiehenLage, new Point(205, 310)), (EingabeArt.ZiehenLage, new Point(300, 100)), (EingabeArt.ZiehenAus, new Point(300, 100)), (EingabeArt.Ablegen, new Point(101, 52))], angekommen.Select(a => (a.Art, a.Lage)));
        // During the drag only the description exists, so the preview's data has empty text.
        Assert.Equal("", angekommen[0].Daten.GetText());
        // The dropped clip splits by item: plain text, a content URI as a file named after its
        // last segment, and an https URI as an address.
        var daten = angekommen[3].Daten;
        Assert.Equal("hallo", daten.GetText());
        Assert.Equal("bild.png", Assert.Single(daten.GetDateien()!).Name);
        Assert.Equal("https://wellavik.example/", Assert.Single(daten.GetAdressen()).ToString());
    }

    [Fact]
    public void Hinausziehen_ist_unter_API_24_aus_und_endet_sofort()
    {
        using var g = new Geraet();
        var daten = new DataObject();
        daten.SetText("hallo");
        Assert.False(g.Fenster.KannZiehenHinaus);
        // The task is expected to be complete already with no effect, without any looper pumping.
        Assert.Equal(DragDropEffects.None, Geraet.Ergebnis(g.Fenster.ZieheHinausAsync(daten, DragDropEffects.Copy)));
    }

    [Fact]
    public void Nur_das_oberste_Fenster_zeichnet_und_hoert_das_letzte_beendet_die_Aktivitaet()
    {
        using var g = new Geraet();
        var unten = g.Fenster;
        var untenArten = new List<FensterAenderungsArt>();
        unten.Geaendert += a => untenArten.Add(a.Art);
        var obenEingaben = new List<EingabeEreignis>();
        // Opening a second window is expected to deactivate the first; disposing it later
        // reactivates the first.
        var oben = g.Aktivitaet.Oeffne(hoert: false);
        oben.Eingabe += obenEingaben.Add;
        oben.Zeige();
        var tippen = Geraet.Zeiger(MotionEventActions.Down, Werkzeug.Finger, 0, (0, 10, 10));
        g.Flaeche.DispatchTouchEvent(tippen);
        // A locked top window gets no input, and the touch is not passed to the window below
        // either.
        oben.Sperre(true);
        g.Flaeche.DispatchTouchEvent(tippen);
        var surface = g.Flaeche.Holder!.Surface!;
        int gezeigt = surface.Gezeigt;
        // Frames from a window that is not on top must not reach the surface, so its show count
        // stays the same.
        unten.ZeigeBereiche([], new PixelFlaeche(720, 1280));
        Assert.Equal(gezeigt, surface.Gezeigt);
        Assert.Single(obenEingaben);
        // Eingaben records the first window's input, so it stays empty while the other window is
        // on top.
        Assert.Empty(g.Aktivitaet.Eingaben);
        oben.Dispose();
        Assert.Equal([FensterAenderungsArt.Deaktiviert, FensterAenderungsArt.Aktiviert], untenArten);
        unten.Dispose();
        // Disposing the last window finishes the activity; finishing runs on the main looper, so
        // IsDestroyed is true only after Leerlauf.
        g.Leerlauf();
        Assert.True(g.Aktivitaet.IsDestroyed);
    }
}
