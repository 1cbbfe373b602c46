/*
 * Tests the Android-specific translations of the host: pointer and key events, keyboard input
 * types, insets, lifecycle mapping, accessibility nodes and events, file pickers, printing, drag
 * and drop, and an error filter. Most tests feed raw Android constants into static mapping
 * functions and compare the results. Dateiauswahl_abgebrochen_liefert_nichts uses Geraet to run an
 * activity and answer its picker request.
 */
using Android.App;
using Android.Content;
using Wellavik.UI.Automation;
using Wellavik.UI.Controls;
using Wellavik.UI.Dienste;
using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.Barriere;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;

namespace Wellavik.UI.Hosts.Android.Tests;

/// <summary>Die Regeln, auf denen die Aufgaben ruhen, je Teil des Hosts.</summary>
public class RegelnTests
{
    [Fact]
    public void AndroidEingabe_meldet_Maustasten_nur_bei_Wechsel_und_Druck_nur_mit_gehaltener_Taste()
    {
        var eingabe = new AndroidEingabe();
        var ereignisse = new List<EingabeEreignis>();
        // Sends a single mouse pointer with Android id 0 at pixel (20,40). The trailing argument 2
        // halves that position to (10,20), as the last assertion of this test shows.
        void Maus(int aktion, int knoepfe, float druck = 3f) =>
            eingabe.Bewegung(aktion, [new Zeigerdaten(0, 20, 40, AndroidEingabe.WerkzeugMaus, druck)], knoepfe, 0, 0, 0, 2, 0, ereignisse.Add);
        Maus(AndroidEingabe.AktionAb, 1);
        // A repeated button-down with an unchanged button state reports nothing.
        Maus(AndroidEingabe.AktionTasteAb, 1);   // dieselbe Taste noch einmal: nichts
        // Button state 3 adds the secondary button, reported as a press with only Sekundaer
        // changed. While a button is held, the pressure 3 comes out as 1.
        Maus(AndroidEingabe.AktionTasteAb, 3);
        // Dropping back to state 1 reports a release with Sekundaer changed.
        Maus(AndroidEingabe.AktionTasteAuf, 1);
        // The final up has no held button, so the pressure is reported as 0.
        Maus(AndroidEingabe.AktionAuf, 0);
        // Hovering with no button is reported as a move.
        Maus(AndroidEingabe.AktionSchweben, 0);
        var p = ZeigerTasten.Primaer;
        Assert.Equal([(EingabeArt.ZeigerAb, p, p, 1f), (EingabeArt.ZeigerAb, p | ZeigerTasten.Sekundaer, ZeigerTasten.Sekundaer, 1f),
            (EingabeArt.ZeigerAuf, p, ZeigerTasten.Sekundaer, 1f), (EingabeArt.ZeigerAuf, 0, p, 0f), (EingabeArt.ZeigerBewegt, ZeigerTasten.Keine, ZeigerTasten.Keine, 0f)],
            ereignisse.Select(e => (e.Art, e.Tasten, e.Gewechselt, e.Druck)));
        // The mouse pointer id 0 becomes 1, and the pixel position is halved.
        Assert.Equal((1u, ZeigerArt.Maus, new Point(10, 20)), (ereignisse[0].ZeigerId, ereignisse[0].ZeigerArt, ereignisse[0].Lage));
    }

    [Fact]
    public void AndroidEingabe_uebergeht_fremde_Zeigerindizes_und_Tastenwechsel_von_Fingern()
    {
        var eingabe = new AndroidEingabe();
        var ereignisse = new List<EingabeEreignis>();
        Zeigerdaten[] zwei = [new(0, 0, 0, AndroidEingabe.WerkzeugFinger, float.NaN), new(3, 0, 0, AndroidEingabe.WerkzeugStift, 0.5f)];
        // The pointer index is taken from the bits above 8. Index 5 does not exist in this
        // two-element array, so the event is skipped.
        eingabe.Bewegung(AndroidEingabe.AktionZeigerAb | 5 << 8, zwei, 0, 0, 0, 0, 1, 0, ereignisse.Add);
        // A button change on finger and stylus pointers produces no event.
        eingabe.Bewegung(AndroidEingabe.AktionTasteAb, zwei, 1, 0, 0, 0, 1, 0, ereignisse.Add);
        // Index 1 is the stylus with Android id 3, reported as id 203 with its pressure 0.5.
        eingabe.Bewegung(AndroidEingabe.AktionZeigerAb | 1 << 8, zwei, 0, 0, 0, 0, 1, 0, ereignisse.Add);
        // A cancel reports every pointer with pressure 0 and carries the meta state, here as Alt.
        // The finger with Android id 0 becomes id 100, so its NaN pressure never appears.
        eingabe.Bewegung(AndroidEingabe.AktionAbbruch, zwei, 0, AndroidEingabe.MetaAlt, 0, 0, 1, 0, ereignisse.Add);
        Assert.Equal([(EingabeArt.ZeigerAb, 203u, ZeigerArt.Stift, 0.5f), (EingabeArt.ZeigerAbbruch, 100u, ZeigerArt.Touch, 0f),
            (EingabeArt.ZeigerAbbruch, 203u, ZeigerArt.Stift, 0f)], ereignisse.Select(e => (e.Art, e.ZeigerId, e.ZeigerArt, e.Druck)));
        Assert.Equal(ModifierKeys.Alt, ereignisse[1].Modifikatoren);
    }

    [Fact]
    public void AndroidEingabe_bildet_Tastencodes_Modifikatoren_und_Zeichen_ab()
    {
        // These cases fix the mapping: codes 7–16 give digits, 29–54 give letters, 131–142 give
        // F1–F12 and 144–153 give the numpad. Codes 160 and 67 give Enter and Back, and code 999
        // gives Key.Unbekannt.
        Assert.Equal([Key.D0, Key.D9, Key.A, Key.Z, Key.F1, Key.F12, Key.NumPad0, Key.NumPad9, Key.Enter, Key.Back, Key.Unbekannt],
            new[] { 7, 16, 29, 54, 131, 142, 144, 153, 160, 67, 999 }.Select(AndroidEingabe.Taste));
        // For an unknown key, Behandelt returns its second argument.
        Assert.False(AndroidEingabe.Behandelt(Key.Unbekannt, false));
        Assert.True(AndroidEingabe.Behandelt(Key.Unbekannt, true));
        Assert.Equal(ModifierKeys.Shift | ModifierKeys.Control | ModifierKeys.Meta, AndroidEingabe.Modifikatoren(0x11001));
        // Code point 10 is rejected, while 0x1F600, outside the 16-bit range, is accepted and
        // returned unchanged.
        Assert.False(AndroidEingabe.Zeichen(10, out _));
        Assert.True(AndroidEingabe.Zeichen(0x1F600, out var zeichen) && zeichen.Value == 0x1F600);
        // Cutting to 3 UTF-16 units would split the surrogate pair, so only "ab" remains.
        Assert.Equal("ab", AndroidEingabe.Kuerze("ab\uD83D\uDE00", 3));
    }

    [Fact]
    public void AndroidTastatur_waehlt_Eingabetyp_und_Optionen_nach_dem_Feld()
    {
        int Typ(TexteingabeZustand z) => AndroidTastatur.Eingabetyp(in z);
        int Optionen(TexteingabeZustand z) => AndroidTastatur.Optionen(in z);
        const int immer = AndroidTastatur.OhneVollbild | AndroidTastatur.OhneExtraktion;
        // A field that accepts input gets the text class. A field created with false gets 0,
        // whatever its kind.
        Assert.Equal(AndroidTastatur.KlasseText, Typ(new(true)));
        Assert.Equal(0, Typ(new(false, Tastaturart.EMail)));
        Assert.Equal(0x12, Typ(new(true, Tastaturart.Zahl, Kennwort: true)));
        Assert.Equal(0x3002, Typ(new(true, Tastaturart.Dezimal)));
        Assert.Equal(0x3, Typ(new(true, Tastaturart.Telefon)));
        Assert.Equal(0x1 | 0x10 | 0x20000 | 0x80000, Typ(new(true, Tastaturart.Url, Mehrzeilig: true, ImeErlaubt: false)));
        // A password field drops the bits that the URL case shows for multi-line and for a
        // disallowed IME.
        Assert.Equal(0x81, Typ(new(true, Tastaturart.EMail, Kennwort: true, Mehrzeilig: true, ImeErlaubt: false)));
        // Every options value carries OhneVollbild and OhneExtraktion; Suche selects the search
        // action.
        Assert.Equal(AndroidTastatur.AktionSuchen | immer, Optionen(new(true, Tastaturart.Suche)));
        // A multi-line password field adds OhneEingabeaktion and OhneLernen to the Fertig action.
        Assert.Equal(AndroidTastatur.AktionFertig | immer | AndroidTastatur.OhneEingabeaktion | AndroidTastatur.OhneLernen,
            Optionen(new(true, Mehrzeilig: true, Kennwort: true, Aktion: Eingabeaktion.Fertig)));
        // With false as the second argument, "\r\n" becomes an Enter key step. With true, a
        // newline is committed as text.
        Assert.Equal(Commitschritt.Eingabetaste, AndroidTastatur.Commit("\r\n", false));
        Assert.Equal(Commitschritt.Text, AndroidTastatur.Commit("\n", true));
    }

    sealed record Quelle(bool Sichtbar, TexteingabeZustand Texteingabe) : ITexteingabeQuelle;

    [Fact]
    public void AndroidTastatur_folgt_dem_obersten_sichtbaren_Fenster_und_den_Kanten_der_Tastatur()
    {
        var feld = new TexteingabeZustand(true, Tastaturart.Zahl);
        // Later sources count as higher. An invisible topmost source is skipped, but a visible
        // topmost source without a field wins over a field beneath it.
        Assert.Equal(feld, AndroidTastatur.ZustandDesObersten([new Quelle(true, feld), new Quelle(false, new(true))]));
        Assert.Equal(default, AndroidTastatur.ZustandDesObersten([new Quelle(true, feld), new Quelle(true, default)]));
        var plan = new Tastaturplan();
        plan.Melde(ref feld);
        // A Zu edge while a field is shown tells the plan that the user closed the keyboard, so
        // the next touch asks to show it again.
        AndroidTastatur.Gleiche(plan, Tastaturflanke.Zu);
        AndroidTastatur.Gleiche(plan, Tastaturflanke.Keine);
        Assert.Equal(Tastaturschritt.Zeigen, plan.NachBeruehrung());
        AndroidTastatur.Gleiche(plan, Tastaturflanke.Zu);
        // An Erschienen edge after the Zu leaves the plan treating the keyboard as open, so a
        // touch changes nothing.
        AndroidTastatur.Gleiche(plan, Tastaturflanke.Erschienen);
        Assert.Equal(Tastaturschritt.OhneVeraenderung, plan.NachBeruehrung());
    }

    [Fact]
    public void AndroidEinzuege_trennt_Rand_und_Tastatur_und_meldet_nur_echte_Kanten()
    {
        // The safe inset takes the per-side maximum of the first two insets, giving (30,80,0,90).
        // The third inset becomes the keyboard inset.
        var (sicher, tastatur) = AndroidEinzuege.Trenne(new(0, 50, 0, 90), new(30, 80, 0, 0), new(0, 0, 0, 700));
        Assert.Equal((new Pixelrand(30, 80, 0, 90), new Pixelrand(0, 0, 0, 700)), (sicher, tastatur));
        // When the first bottom (600) exceeds the second (96), the second becomes the safe inset
        // and the full first bottom becomes the keyboard.
        Assert.Equal((new Pixelrand(0, 50, 0, 96), new Pixelrand(0, 0, 0, 600)), AndroidEinzuege.TrenneAlt(new(0, 50, 0, 600), new(0, 50, 0, 96), new()));
        // Equal insets leave no keyboard inset.
        Assert.Equal(new Pixelrand(), AndroidEinzuege.TrenneAlt(new(0, 50, 0, 96), new(0, 50, 0, 96), new()).Tastatur);
        // With factor 2 on 300×1000 pixels, the safe inset (0,50,0,90) becomes (0,25,0,45). The
        // keyboard bottom 3000 is cut to 1000 and then halved to 500.
        var e = AndroidEinzuege.Begrenze(new(0, 50, 0, 90), new(0, 0, 0, 3000), 300, 1000, 2);
        Assert.Equal((new Thickness(0, 25, 0, 45), new Thickness(0, 0, 0, 500)), (e.Sicher, e.Tastatur));
        var offen = new Fenstereinzuege(default, new(0, 0, 0, 1));
        // Flanke compares the keyboard insets only: zero to nonzero gives Erschienen, the reverse
        // gives Zu, and no change gives Keine.
        Assert.Equal([Tastaturflanke.Erschienen, Tastaturflanke.Zu, Tastaturflanke.Keine],
            [AndroidEinzuege.Flanke(default, offen), AndroidEinzuege.Flanke(offen, default), AndroidEinzuege.Flanke(offen, offen)]);
    }

    [Fact]
    public void AndroidLeben_bildet_Rueckrufe_Speicherstufen_Buendelgroesse_und_Leisten_ab()
    {
        // The callbacks, in enum declaration order, map to these phases; only the last two reset
        // the keyboard.
        Assert.Equal([Lebensphase.Im_Hintergrund, Lebensphase.Aktiv, Lebensphase.Im_Hintergrund, Lebensphase.Versteckt, Lebensphase.Beendet],
            Enum.GetValues<Aktivitaetsrueckruf>().Select(r => AndroidLeben.Schritt(r).Phase));
        Assert.Equal([false, false, false, true, true], Enum.GetValues<Aktivitaetsrueckruf>().Select(r => AndroidLeben.Schritt(r).TastaturZuruecksetzen));
        // Levels 5 and 10 give Maessig, 15 gives Kritisch, and 20 gives no pressure. Levels 40 and
        // 60 give Maessig again, and 80 and 100 give Kritisch.
        Assert.Equal([Speicherdruck.Maessig, Speicherdruck.Maessig, Speicherdruck.Kritisch, null, Speicherdruck.Maessig, Speicherdruck.Maessig, Speicherdruck.Kritisch, Speicherdruck.Kritisch],
            new[] { 5, 10, 15, 20, 40, 60, 80, 100 }.Select(AndroidLeben.Druck));
        // The limit includes 65536 bytes; one byte more is refused.
        Assert.True(AndroidLeben.BundleTauglich(new byte[65536]));
        Assert.False(AndroidLeben.BundleTauglich(new byte[65537]));
        Assert.Equal((0x18, 0, 0x2710, 0x700), (AndroidLeben.Leistenaussehen(false), AndroidLeben.Leistenaussehen(true),
            AndroidLeben.AlteSichtbarkeit(false), AndroidLeben.AlteSichtbarkeit(true)));
    }

    /// <summary>
    /// Node id 1 under parent 0, named "X", enabled by default.
    /// </summary>
    static BarriereKnoten Knoten(AutomationRolle rolle, BarriereMuster muster, BarriereZustand zustand = BarriereZustand.Aktiviert) =>
        new(1, 0, rolle, "X") { Muster = muster, Zustand = zustand };

    [Fact]
    public void AndroidBarriere_bietet_je_Muster_und_Zustand_die_passenden_Aktionen()
    {
        var knopf = Knoten(AutomationRolle.Schaltflaeche, BarriereMuster.Aufruf, BarriereZustand.Aktiviert | BarriereZustand.Fokussierbar);
        // The second argument true replaces 64 with 128. Without Aktiviert, the 16 disappears
        // while the 1 for a focusable node stays.
        Assert.Equal(64 | 1 | 16, AndroidBarriere.Aktionen(knopf, false));
        Assert.Equal(128 | 1, AndroidBarriere.Aktionen(knopf with { Zustand = BarriereZustand.Fokussierbar }, true));
        // A selected list item offers 8; an unselected one offers 4 and 16.
        Assert.Equal(64 | 8, AndroidBarriere.Aktionen(Knoten(AutomationRolle.Liste, BarriereMuster.Auswahlelement, BarriereZustand.Aktiviert | BarriereZustand.Ausgewaehlt), false));
        Assert.Equal(64 | 4 | 16, AndroidBarriere.Aktionen(Knoten(AutomationRolle.Liste, BarriereMuster.Auswahlelement), false));
        var auszug = Knoten(AutomationRolle.Baum, BarriereMuster.Auszugsmuster);
        // Collapsed offers 262144, expanded offers 524288, and a leaf offers neither.
        Assert.Equal([64 | 262144, 64 | 524288, 64], new[] { ExpandCollapseState.Collapsed, ExpandCollapseState.Expanded, ExpandCollapseState.LeafNode }
            .Select(k => AndroidBarriere.Aktionen(auszug with { Klappzustand = k }, false)));
        var regler = Knoten(AutomationRolle.Regler, BarriereMuster.Bereichsmuster);
        // With this Bereich the step actions 4096 and 8192 are dropped; without a Bereich both are
        // offered.
        Assert.Equal(64, AndroidBarriere.Aktionen(regler with { Bereich = new(0, 10, 5, true) }, false));
        Assert.Equal(64 | 4096 | 8192, AndroidBarriere.Aktionen(regler, false));
        var bereich = Knoten(AutomationRolle.Bildlaufbereich, BarriereMuster.Bildlaufmuster);
        // The first Bildlauf flag yields only 4096. The second flag, with these values, yields
        // only 8192.
        Assert.Equal(64 | 4096, AndroidBarriere.Aktionen(bereich with { Bildlauf = new(true, false, 0, 0) }, false));
        Assert.Equal(64 | 8192, AndroidBarriere.Aktionen(bereich with { Bildlauf = new(false, true, 0, 100) }, false));
        // A text field with value and text-editing patterns gets 2097152 and 131072.
        Assert.Equal(64 | 2097152 | 131072, AndroidBarriere.Aktionen(Knoten(AutomationRolle.Texteingabe, BarriereMuster.Wertdarstellung | BarriereMuster.Textbearbeitung), false));
    }

    [Fact]
    public void AndroidBarriere_fuehrt_Android_Aktionen_als_Barriereaktionen_aus()
    {
        // Aktion maps an Android code back to a node action. The same 16 on a node without a
        // pattern gives null.
        Assert.Equal((BarriereAktion.Umschalten, 0.0, 0.0), AndroidBarriere.Aktion(Knoten(AutomationRolle.Kontrollkaestchen, BarriereMuster.Umschalter), 16));
        Assert.Null(AndroidBarriere.Aktion(Knoten(AutomationRolle.Textanzeige, 0), 16));
        Assert.Equal((BarriereAktion.Erhoehen, 0.0, 0.0), AndroidBarriere.Aktion(Knoten(AutomationRolle.Regler, BarriereMuster.Bereichsmuster), 4096));
        var bereich = Knoten(AutomationRolle.Bildlaufbereich, BarriereMuster.Bildlaufmuster);
        // Scrolling forward with the first flag set gives Blaettern with (2,3); scrolling backward
        // with the second flag gives (0,2).
        Assert.Equal((BarriereAktion.Blaettern, 2.0, 3.0), AndroidBarriere.Aktion(bereich with { Bildlauf = new(true, false, 0, 0) }, 4096));
        Assert.Equal((BarriereAktion.Blaettern, 0.0, 2.0), AndroidBarriere.Aktion(bereich with { Bildlauf = new(false, true, 0, 0) }, 8192));
        var regler = Knoten(AutomationRolle.Regler, BarriereMuster.Bereichsmuster) with { Bereich = new(10, 0, 5, false) };
        // For this Bereich the requested 15 comes back as 10, while NaN yields no action.
        Assert.Equal((BarriereAktion.BereichSetzen, 10.0), AndroidBarriere.Fortschritt(regler, 15));
        Assert.Null(AndroidBarriere.Fortschritt(regler, double.NaN));   // ein harmloser Fehler: kein Wert
    }

    [Fact]
    public void AndroidBarriere_bildet_Knoten_ab_verbirgt_Kennwoerter_und_verschiebt_Tabellen_um_die_Kopfzeile()
    {
        var feld = Knoten(AutomationRolle.Texteingabe, BarriereMuster.Textbearbeitung) with { Wert = "abc", Text = new(1, 2) };
        // The editable field maps to EditText with its value. The pair (1,2) comes out as the
        // selection (1,3), the first value plus the second.
        var a = AndroidBarriere.Knoten(feld, true, false);
        Assert.Equal(("android.widget.EditText", "abc", (1, 3), true), (a.Klasse, a.Text, a.Textauswahl!.Value, a.Bearbeitbar));
        // For a password, the text and the selection are withheld and only the flag is set.
        var kennwort = AndroidBarriere.Knoten(feld with { Kennwort = true }, false, false);
        Assert.Equal(((string?)null, ((int, int)?)null, true), (kennwort.Text, kennwort.Textauswahl, kennwort.Kennwort));
        // The number spinner field gets the standard hint text.
        Assert.Equal(Standardtexte.Text(Standardtext.Zahlenschieber), AndroidBarriere.Knoten(Knoten(AutomationRolle.ZahlenschieberFeld, 0), false, false).Hinweis);
        var stand = new BarriereStand([new BarriereKnoten(0, 0, AutomationRolle.Fenster) { Kinder = [10] },
            new BarriereKnoten(10, 0, AutomationRolle.Tabelle) { Kinder = [11, 12], ZeilenAnzahl = 3, SpaltenAnzahl = 2 },
            new BarriereKnoten(11, 10, AutomationRolle.Spaltenkopf) { PositionImSatz = 2 },
            new BarriereKnoten(12, 10, AutomationRolle.Tabellenzelle) { Zeile = 0, Spalte = 1 }], 0, -1);
        // The table has 3 rows and a column header, so it is reported with 4 rows.
        Assert.Equal((4, 2, false), AndroidBarriere.Knoten(stand.Knoten(10)!, false, false, stand).Sammlung);
        var kopf = AndroidBarriere.Knoten(stand.Knoten(11)!, false, false, stand);
        // The header at position 2 becomes cell (0,1) and is marked as a header.
        Assert.Equal(((0, 1), true), (kopf.Zelle!.Value, kopf.Kopf));
        // The data cell at row 0 is shifted to row 1, below the header row.
        Assert.Equal((1, 1), AndroidBarriere.Knoten(stand.Knoten(12)!, false, false, stand).Zelle);
    }

    [Fact]
    public void AndroidBarriere_uebersetzt_Ereignisse_Fokus_Hover_und_Grenzen()
    {
        var stand = new BarriereStand([new BarriereKnoten(0, 0, AutomationRolle.Fenster) { Kinder = [1] },
            Knoten(AutomationRolle.Liste, BarriereMuster.Auswahlelement, BarriereZustand.Aktiviert | BarriereZustand.Ausgewaehlt)], 0, -1);
        var ziel = new List<(int, int, int, string)>();
        var alle = BarriereEigenschaft.Name | BarriereEigenschaft.Wert | BarriereEigenschaft.Auswahl | BarriereEigenschaft.Bildlauf | BarriereEigenschaft.Textauswahl;
        foreach (var e in new BarriereEreignis[] { new(BarriereEreignisArt.EigenschaftGeaendert, 1, alle), new(BarriereEreignisArt.EigenschaftGeaendert, 7, alle),
            new(BarriereEreignisArt.StrukturGeaendert, 1), new(BarriereEreignisArt.StrukturGeaendert, 0), new(BarriereEreignisArt.FokusGeaendert, 0),
            new(BarriereEreignisArt.Ankuendigung, 1, 0, "fertig") })
            AndroidBarriere.Ereignisse(stand, e, ziel);
        // Trace: the property change on node 1 yields 2048 with 4|2|64, then 8192, 4096 and 4.
        // Node 7 is not in the stand and yields nothing. The root node 0 is reported as -1, for
        // its structure change, its focus change and the announcement text.
        Assert.Equal([(1, 2048, 4 | 2 | 64, null), (1, 8192, 0, null), (1, 4096, 0, null), (1, 4, 0, null), (1, 2048, 1, null), (-1, 2048, 1, null),
            (-1, 8, 0, null), (-1, 16384, 0, "fertig")], ziel);
        ziel.Clear();
        int zuletzt = int.MinValue;
        // Entering node 3 emits 128, and repeating node 3 emits nothing. Moving to node 4 emits
        // 256 for 3, then 128 for 4. Ending with true emits 256 for the last node.
        AndroidBarriere.Hover(ref zuletzt, 3, false, ziel);
        AndroidBarriere.Hover(ref zuletzt, 3, false, ziel);
        AndroidBarriere.Hover(ref zuletzt, 4, false, ziel);
        AndroidBarriere.Hover(ref zuletzt, 0, true, ziel);
        // An unchanged focus returns false and emits nothing; a change emits 65536 for the new
        // node.
        Assert.False(AndroidBarriere.Fokuswechsel(5, 5, ziel));
        Assert.True(AndroidBarriere.Fokuswechsel(5, int.MinValue, ziel));
        Assert.Equal([(3, 128, 0, null), (3, 256, 0, null), (4, 128, 0, null), (4, 256, 0, null), (5, 65536, 0, (string?)null)], ziel);
        // Scaled by 2, the rectangle spans -20 to 180 across and 10 to 2010 down. Clamped to
        // 100×200, that gives (0,10,100,200).
        Assert.Equal((0, 10, 100, 200), AndroidBarriere.PixelBeschnitten(new Rect(-10, 5, 100, 1000), 2, 100, 200));
        // Position 60 scales to 120, beyond the width 100, so the node is not visible.
        Assert.False(AndroidBarriere.Sichtbar(new Rect(60, 0, 10, 10), 2, 100, 200));
    }

    [Fact]
    public void AndroidDateiplan_fasst_Sorten_zusammen_ergaenzt_Endungen_und_vergibt_Weckmarken_reihum()
    {
        var text = new Dateityp("Text", ["*.txt"], ["text/plain"]);
        var bild = new Dateityp("Bild", ["*.png"], ["image/png", "text/plain"]);
        // A single type yields its own MIME type and no extra list.
        Assert.Equal(("text/plain", 0), (AndroidDateiplan.Oeffnen(new([text])).Typ, AndroidDateiplan.Oeffnen(new([text])).MimeTypen.Count));
        var zwei = AndroidDateiplan.Oeffnen(new([text, bild], Mehrfach: true));
        Assert.Equal(("*/*", true), (zwei.Typ, zwei.Mehrfach));
        Assert.Equal(["text/plain", "image/png"], zwei.MimeTypen);
        Assert.Equal("*/*", AndroidDateiplan.Oeffnen(new([text, new Dateityp("Alle", ["*.*"], ["x/y"])])).Typ);
        var bericht = AndroidDateiplan.Speichern(new("bericht", "pdf", []));
        // The extension is appended to the name, and the MIME type follows it, so pdf gives
        // application/pdf.
        Assert.Equal((AndroidDateiplan.AktionAnlegen, "bericht.pdf", "application/pdf"), (bericht.Aktion, bericht.Titel, bericht.Typ));
        // A name that already has an extension keeps it; its type comes from ".PNG" regardless of
        // case, overriding txt.
        Assert.Equal(("bild.PNG", "image/png"), (AndroidDateiplan.Speichern(new("bild.PNG", "txt", [])).Titel, AndroidDateiplan.Speichern(new("bild.PNG", "txt", [])).Typ));
        var leer = AndroidDateiplan.Speichern(new("", "txt", []));   // ein harmloser Fehler: kein Vorschlag
        Assert.Equal(((string?)null, "application/octet-stream"), (leer.Titel, leer.Typ));
        Assert.Equal((AndroidDateiplan.AktionBaum, false), (AndroidDateiplan.Ordner(new()).Aktion, AndroidDateiplan.Ordner(new()).Oeffnenbar));
        var codes = Enumerable.Range(0, 300).Select(_ => AndroidDateiplan.NaechsterCode()).ToList();
        Assert.All(codes, c => Assert.True(AndroidDateiplan.IstEigenerCode(c)));
        // Three hundred requests yield 256 distinct codes, so the codes repeat in a cycle.
        Assert.Equal(256, codes.Distinct().Count());
        // The values just below and just above the block are not recognised.
        Assert.False(AndroidDateiplan.IstEigenerCode(0x4AFF) || AndroidDateiplan.IstEigenerCode(0x4C00));
        // A result with a foreign code is not taken.
        Assert.False(AndroidDateiauswahl.Nimm(0x4C00, Result.Ok, null));
    }

    [Fact]
    public void Dateiauswahl_abgebrochen_liefert_nichts()
    {
        using var g = new Geraet();
        var offen = ((IDateiauswahl)g.Fenster).OeffneAsync(new([]), default);
        // A canceled result completes the pending picker task at once with an empty list.
        g.Android.Beantworte(g.Aktivitaet, Result.Canceled, null);
        Assert.Empty(Geraet.Ergebnis(offen));
    }

    [Fact]
    public void AndroidDruckplan_nennt_Blatt_Mass_und_Namen()
    {
        var brief = AndroidDruckplan.Plane(new Seiteneinrichtung(new Papierformat("Letter", 215.9, 279.4)), "Brief");
        // 215.9 × 279.4 mm divided by 25.4 gives 8.5 × 11, stored in thousandths as 8500 × 11000
        // under the known name NA_LETTER.
        Assert.Equal(new AndroidDruckplan("NA_LETTER", 8500, 11000, false, "Brief"), brief);
        // An unnamed size gets a generated medium built from its millimetre dimensions.
        Assert.Equal("wellavik_99.5x210", AndroidDruckplan.Plane(new Seiteneinrichtung(new Papierformat("Karte", 99.5, 210)), "x").Medium);
        var a5 = new Seiteneinrichtung(new Papierformat("A5", 148, 210));
        // A blank name falls back to "Wellavik.UI", and a 200-character name is cut to 128.
        Assert.Equal("Wellavik.UI", AndroidDruckplan.Plane(a5, "  ").Name);
        Assert.Equal(128, AndroidDruckplan.Plane(a5, new string('t', 200)).Name.Length);
    }

    [Fact]
    public void AndroidZiehen_ordnet_Aktionen_Vorschau_und_Ablage_nach_Formaten()
    {
        // Drag actions 1 to 6 map to these kinds; actions 1 and 4 produce none.
        Assert.Equal([null, EingabeArt.ZiehenLage, EingabeArt.Ablegen, null, EingabeArt.ZiehenLage, EingabeArt.ZiehenAus],
            Enumerable.Range(1, 6).Select(AndroidZiehen.Art));
        var adressen = AndroidZiehen.Vorschau(["text/uri-list"]);
        // The preview is built from MIME types alone: a URI list offers neither text nor files.
        Assert.Equal(((string?)null, (IReadOnlyList<Datei>?)null), (adressen.GetText(), adressen.GetDateien()));
        var gemischt = AndroidZiehen.Vorschau(["text/html", "image/png", ""]);
        // Mixed types announce empty text and an empty file list, without content.
        Assert.Equal("", gemischt.GetText());
        Assert.Empty(gemischt.GetDateien()!);
        var inhalte = new List<Uri>();
        // The item texts are joined by a newline. A file URI becomes a local path and a content
        // URI goes to the resolver, which yields nothing here. Mailto becomes an address, and
        // "kein uri" is dropped.
        var daten = AndroidZiehen.Daten([new("a", null), new("b", "file:///tmp/x.txt"), new(null, "content://d/y.png"), new(null, "mailto:x@y"), new(null, "kein uri")],
            u => { inhalte.Add(u); return null; });
        Assert.Equal(("a\nb", "content://d/y.png", "/tmp/x.txt", "mailto:x@y"),
            (daten.GetText(), Assert.Single(inhalte).ToString(), Assert.Single(daten.GetFiles()!), Assert.Single(daten.GetAdressen()).ToString()));
        var aus = new DataObject();
        aus.SetText("t");
        aus.SetAdressen([new Uri("https://a.example/"), new Uri("https://b.example/")]);
        // Text plus two addresses give three entries, and their MIME types collapse to two.
        Assert.Equal(3, AndroidZiehen.Eintraege(aus).Count);
        Assert.Equal(["text/plain", "text/uri-list"], AndroidZiehen.MimeTypen(AndroidZiehen.Eintraege(aus)));
    }

    [Fact]
    public void Fehlerfilter_laesst_nur_die_unmittelbare_Wiederholung_weg()
    {
        var filter = new Fehlerfilter();
        // Neu is false only when an exception repeats the immediately preceding one. "a" after "b"
        // is new again, and the same message with another type is new.
        Assert.Equal([true, false, true, true, true], new Exception[] { new IOException("a"), new IOException("a"), new IOException("b"),
            new IOException("a"), new TimeoutException("a") }.Select(filter.Neu));
    }
}
