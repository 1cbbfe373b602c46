/*
 * Drives one activity through its whole life from a top-level script. The script creates, starts
 * and resumes the activity, sends a tap at (500, 300), a press of A and a press of Back into its
 * surface, saves the surface as a PNG, then pauses, stops and destroys it. The activity's Starte
 * opens one window, prints every input and window change, and keeps the last pointer-down
 * position. On each frame it fills the background according to system dark mode and paints a
 * square around that position.
 */
using Android.App;
using Android.Views;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts;
using Wellavik.UI.Hosts.Android;
using Wellavik.UI.Media;
using Wellavik.UI.Raster;

// Spielt Androids Teil auf dem Stellvertreter: die Aktivität starten, berühren, tippen, zurück, das Bild sichern, beenden.
var pfad = args.Length > 0 ? args[0] : "bildschirm.png";
var android = new Instrumentation();
var aktivitaet = new BeispielAktivitaet();
android.CallActivityOnCreate(aktivitaet, null);
android.CallActivityOnStart(aktivitaet);
android.CallActivityOnResume(aktivitaet);
// Lets the work queued during startup finish before any input is sent.
android.WaitForIdleSync();

var flaeche = aktivitaet.Flaeche;
// Down and Up at the same point form a tap, which becomes ZeigerAb and sets the mark.
flaeche.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 500, 300, 0));
flaeche.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 500, 300, 0));
flaeche.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.A));
flaeche.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.A));
flaeche.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Back));
flaeche.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Back));
// Waits for the redraw requested by the tap, so the saved image shows the mark.
android.WaitForIdleSync();

// Assumes the surface exists after resume; the image goes to the first argument or to
// bildschirm.png.
flaeche.Holder!.Surface!.SpeicherePng(pfad);
Console.WriteLine($"Bild: {Path.GetFullPath(pfad)}");
android.CallActivityOnPause(aktivitaet);
android.CallActivityOnStop(aktivitaet);
android.CallActivityOnDestroy(aktivitaet);
android.WaitForIdleSync();

/// <summary>
/// Eine kleine Anwendung: ein Fenster im hellen oder dunklen Hintergrund des Systems mit einer Marke, wo der letzte
/// Zeiger aufsetzte. Sie druckt jede Eingabe und Fensteränderung und verbraucht das Zurück selbst.
/// </summary>
sealed class BeispielAktivitaet : WellavikActivity
{
    public WellavikFlaeche Flaeche => Host.Flaeche;

    protected override void Starte(AndroidHost host)
    {
        var fenster = host.ErzeugeFenster(new FensterOptionen());
        // Shared by the input handler, which sets it, and the frame handler, which draws it.
        Point? marke = null;
        fenster.Geaendert += a => Console.WriteLine($"Änderung: {a.Art}, {a.Groesse.Width:0.#} × {a.Groesse.Height:0.#} bei {a.Skalierung}");
        fenster.Eingabe += e =>
        {
            Console.WriteLine($"Eingabe: {e.Art} {e.ZeigerArt} {e.ZeigerId} ({e.Lage.X:0.#}, {e.Lage.Y:0.#}) {e.Tastencode} {e.Text}");
            // Only a pointer-down moves the mark and asks for a new frame; other inputs are only
            // printed.
            if (e.Art != EingabeArt.ZeigerAb) return;
            marke = e.Lage;
            fenster.FordereBildAn();
        };
        fenster.BildTakt += _ =>
        {
            // Device pixels are the logical size times the scale, truncated, e.g. 360 × 640 at
            // scale 3 gives 1080 × 1920.
            int breite = (int)(fenster.Groesse.Width * fenster.Skalierung), hoehe = (int)(fenster.Groesse.Height * fenster.Skalierung);
            var bild = new PixelFlaeche(breite, hoehe);
            // The appearance is read on every frame, so a switch to dark mode shows on the next
            // frame.
            bild.Pixel.AsSpan().Fill(host.LeseSystemDarstellung().Dunkel ? 0xFF202124 : 0xFFF1F3F4);
            // Paints up to 40 × 40 pixels centred on the mark and clipped to the image, e.g. mark
            // Y 10 at scale 2 gives rows 0 to 39.
            if (marke is { } m)
                for (int y = Math.Max(0, (int)(m.Y * fenster.Skalierung) - 20); y < Math.Min(hoehe, (int)(m.Y * fenster.Skalierung) + 20); y++)
                    for (int x = Math.Max(0, (int)(m.X * fenster.Skalierung) - 20); x < Math.Min(breite, (int)(m.X * fenster.Skalierung) + 20); x++)
                        bild.Pixel[y * breite + x] = 0xFF6750A4;
            // An empty region list is allowed by the interface.
            fenster.ZeigeBereiche([], bild);
        };
        fenster.Zeige();
    }
}
