/*
 * Exercises core rules that need no activity: keyboard planning, inset clamping, pixel copying,
 * dispatcher wake-ups, composition events and deferred exceptions. Each test builds the object
 * under test directly and checks its answers step by step, so the order of calls within a test
 * matters.
 */
using Wellavik.UI;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;
using Wellavik.UI.Raster;
using Wellavik.UI.Threading;

namespace Wellavik.UI.Hosts.Android.Tests;

/// <summary>Die Regeln des Kerns, auf denen die Aufgaben des Hosts ruhen.</summary>
public class KernTests
{
    [Fact]
    public void Tastaturplan_haelt_die_Tastatur_beim_Feldwechsel_offen_und_schliesst_sie_danach()
    {
        var plan = new Tastaturplan();
        var feld = new TexteingabeZustand(true);
        var keins = default(TexteingabeZustand);
        // Reporting a field while nothing is shown yields Zeigen. Losing the field afterwards does
        // not hide at once; it only marks a hide as pending.
        Assert.Equal(Tastaturschritt.Zeigen, plan.Melde(ref feld));
        Assert.Equal(Tastaturschritt.OhneVeraenderung, plan.Melde(ref keins));
        Assert.True(plan.VerbergenAusstehend);
        var zahl = new TexteingabeZustand(true, Tastaturart.Zahl);
        // A different field arriving while a hide is pending restarts the keyboard instead of
        // showing it again. Pruefe then has nothing to do, because a field is active.
        Assert.Equal(Tastaturschritt.Neustart, plan.Melde(ref zahl));   // ein anderes Feld: offen lassen
        Assert.Equal(Tastaturschritt.OhneVeraenderung, plan.Pruefe());
        Assert.Equal(Tastaturschritt.OhneVeraenderung, plan.Melde(ref keins));
        // The pending hide is carried out only by Pruefe, after the field loss has been reported
        // with no new field.
        Assert.Equal(Tastaturschritt.Verbergen, plan.Pruefe());
        // Once the keyboard is hidden and no field is active, a touch changes nothing.
        Assert.Equal(Tastaturschritt.OhneVeraenderung, plan.NachBeruehrung());
    }

    [Fact]
    public void Fenstereinzuege_werden_auf_die_Flaeche_begrenzt()
    {
        // Trace: the NaN left inset and the -5 top inset become 0, the right inset 80 stays, and
        // the bottom inset 700 is cut to the height 500. The infinite keyboard bottom becomes 0.
        var e = Fenstereinzuege.Begrenzt(new Thickness(double.NaN, -5, 80, 700), new Thickness(0, 0, 0, double.PositiveInfinity), new Size(100, 500));
        Assert.Equal(new Thickness(0, 0, 80, 500), e.Sicher);
        Assert.Equal(new Thickness(0, 0, 0, 0), e.Tastatur);
        // An empty 0×0 area yields default for both insets.
        Assert.Equal(default, Fenstereinzuege.Begrenzt(new Thickness(1, 2, 3, 4), new Thickness(0, 0, 0, 9), new Size(0, 0)));
        // Left and right insets of 60 each exceed the width 100, so the right inset is reduced to
        // the remaining 40.
        Assert.Equal(new Thickness(60, 0, 40, 0), Fenstereinzuege.Begrenzt(new Thickness(60, 0, 60, 0), default, new Size(100, 10)).Sicher);
    }

    [Fact]
    public void Pixelkopie_beschneidet_tauscht_Rot_und_Blau_und_huellt_ohne_leere()
    {
        var quelle = new PixelFlaeche(3, 2);
        quelle.Pixel.AsSpan().Fill(0xFF112233);
        var ziel = new uint[4 * 3];
        // Only the part of the rectangle inside the 3×2 source, columns 1–2 and rows 0–1, lands in
        // the target at the same coordinates. The last argument true swaps red and blue, so
        // 0xFF112233 becomes 0xFF332211.
        Pixelkopie.Kopiere(quelle, new PixelRechteck(1, -1, 10, 10), ziel, 4, 3, true);
        Assert.Equal([0, 0xFF332211, 0xFF332211, 0, 0, 0xFF332211, 0xFF332211, 0, 0, 0, 0, 0], ziel);
        // With false the pixel is copied unchanged.
        Pixelkopie.Kopiere(quelle, new PixelRechteck(0, 0, 1, 1), ziel, 4, 3, false);
        Assert.Equal(0xFF112233, ziel[0]);
        var r = new PixelRechteck(2, 3, 4, 5);
        // A default rectangle is ignored by Huelle. Otherwise the hull spans both rectangles:
        // (2,3,4,5) with (0,0,1,1) gives width 6 and height 8 from the origin.
        Assert.Equal(r, Pixelkopie.Huelle(default, r));
        Assert.Equal(new PixelRechteck(0, 0, 6, 8), Pixelkopie.Huelle(r, new PixelRechteck(0, 0, 1, 1)));
    }

    [Fact]
    public void Dispatcher_weckt_einmal_je_Abarbeiten_und_nach_dem_Abmelden_nie()
    {
        // Erzeuge makes the dispatcher current for this thread, and Dispose clears it, as the
        // final assertion checks.
        var d = Dispatcher.Erzeuge();
        try
        {
            Assert.Same(d, Dispatcher.Aktuell);
            int wecker = 0, lauf = 0;
            d.Poste(() => lauf++);
            // Registering the wake service while work is already queued calls the wake callback
            // immediately.
            var dienst = new Weckdienst(d, () => wecker++);
            Assert.Equal(1, wecker);   // schon Anstehendes weckt sofort
            // A post from another thread while a wake-up is still outstanding does not wake again,
            // so there is one wake per processing round.
            Task.Run(() => d.Poste(() => lauf++)).Wait();
            Assert.Equal(1, wecker);
            d.Poste(() => throw new InvalidOperationException("x"));
            d.Poste(() => lauf++);
            // Abarbeiten rethrows the failing item's exception. The item queued after it stays
            // pending and triggers a new wake, so wecker reaches 2 while lauf counts only the
            // first two posts.
            Assert.Throws<InvalidOperationException>(() => d.Abarbeiten(DispatcherPrioritaet.Normal));
            Assert.Equal((2, 2), (lauf, wecker));   // der Rest bleibt und weckt erneut
            d.Abarbeiten(DispatcherPrioritaet.Normal);
            Assert.Equal(3, lauf);
            dienst.Dispose();
            // After the service is disposed, posting no longer wakes.
            d.Poste(() => lauf++);
            Assert.Equal(2, wecker);
        }
        finally { d.Dispose(); }
        Assert.Null(Dispatcher.Aktuell);
    }

    [Fact]
    public void MarkierterText_meldet_die_Komposition_in_ihrer_Reihenfolge()
    {
        var arten = new List<(EingabeArt, string?)>();
        var text = new MarkierterText(new Kompositionsfolge(e => arten.Add((e.Art, e.Text))));
        text.Markiere("ha", 2, 0);
        text.Markiere("hal", 3, 0);
        text.Fuege("hallo", 0, ModifierKeys.None);
        // A null insert outside a composition produces no event.
        text.Fuege(null, 0, ModifierKeys.None);
        text.Markiere("x", 1, 0);
        // Entmarkiere ends the composition, with the marked text "x" as its final text.
        text.Entmarkiere(0);
        text.Markiere("y", 1, 0);
        // Marking an empty string cancels the composition instead of ending it.
        text.Markiere("", 0, 0);
        // Inserting with no marking active is reported as plain text input.
        text.Fuege("z", 0, ModifierKeys.None);
        Assert.Equal([(EingabeArt.KompositionBeginn, ""), (EingabeArt.KompositionAenderung, "ha"), (EingabeArt.KompositionAenderung, "hal"),
            (EingabeArt.KompositionEnde, "hallo"), (EingabeArt.KompositionBeginn, ""), (EingabeArt.KompositionAenderung, "x"),
            (EingabeArt.KompositionEnde, "x"), (EingabeArt.KompositionBeginn, ""), (EingabeArt.KompositionAenderung, "y"),
            (EingabeArt.KompositionAbbruch, ""), (EingabeArt.Texteingabe, "z")], arten);
        Assert.False(text.HatMarkierung);
    }

    [Fact]
    public void Ausnahmefalle_ruft_alle_Empfaenger_und_wirft_Gemerktes_einmal()
    {
        int gerufen = 0;
        Action<int> ereignis = _ => throw new FormatException();
        ereignis += w => gerufen += w;
        // Rufe calls every handler even after one of them throws, then rethrows; the second
        // handler still adds 5.
        Assert.Throws<FormatException>(() => Ausnahmefalle.Rufe(ereignis, 5));
        Assert.Equal(5, gerufen);
        Ausnahmefalle.Merke(new FormatException());
        Ausnahmefalle.Merke(new TimeoutException());
        // Two remembered exceptions are thrown together as one AggregateException.
        Assert.Equal(2, Assert.Throws<AggregateException>(Ausnahmefalle.WirfAusstehende).InnerExceptions.Count);
        // The store was emptied by the previous call, so this call must not throw.
        Ausnahmefalle.WirfAusstehende();
    }
}
