/*
 * Translates the host's accessibility tree (BarriereKnoten inside a BarriereStand) and its events
 * into the values an Android accessibility layer consumes: widget class names, action bitmasks,
 * node snapshots, pixel rectangles and event tuples. Knoten is the central builder; it combines
 * Klasse, Aktionen, Tabellenbezug, KannFortschritt and Rollenbeschreibung into one AndroidKnoten.
 * Requests coming back from Android go through Aktion and Fortschritt, which return a
 * BarriereAktion with its arguments, or null when nothing applies. The event methods append (id,
 * event type, change type, text) tuples to a list the caller owns, and Kennung maps the root to
 * the host view id. Everything is static, and Hover is the only method that changes caller state,
 * through its ref parameter.
 */
using System;
using System.Collections.Generic;
using Wellavik.UI.Automation;
using Wellavik.UI.Controls;
using Wellavik.UI.Hosts.Barriere;
using Wellavik.UI.Media;

namespace Wellavik.UI.Hosts.Android
{
    /// <summary>
    /// Übersetzung von Barriere-Knoten und -Ereignissen in Android-Semantik (<c>AccessibilityNodeInfo</c>)
    /// — reine Abbildung, ohne Android-Gerüst prüfbar.
    /// </summary>
    internal static class AndroidBarriere
    {
        /// <summary>
        /// Property key for the roleDescription value that Rollenbeschreibung supplies.
        /// </summary>
        public const string RollenbeschreibungSchluessel = "AccessibilityNodeInfo.roleDescription";

        /// <summary>
        /// Android-Klasse zur Barriererolle.
        /// </summary>
        public static string Klasse(AutomationRolle rolle)
        {
            // Several roles share one Android class: Texteingabe, Zahlenfeld and Kennwortfeld all
            // become EditText, and both Bildlaufleiste and Regler become SeekBar.
            switch (rolle)
            {
                case AutomationRolle.Schaltflaeche: return "android.widget.Button";
                case AutomationRolle.UmschaltKnopf: return "android.widget.ToggleButton";
                case AutomationRolle.Kontrollkaestchen: return "android.widget.CheckBox";
                case AutomationRolle.Umschaltflaeche: return "android.widget.Switch";
                case AutomationRolle.Optionsknopf: return "android.widget.RadioButton";
                case AutomationRolle.Texteingabe: case AutomationRolle.Zahlenfeld: case AutomationRolle.Kennwortfeld: return "android.widget.EditText";
                case AutomationRolle.Textanzeige: case AutomationRolle.Beschriftung: return "android.widget.TextView";
                case AutomationRolle.Liste: case AutomationRolle.Baum: case AutomationRolle.Menue: return "android.widget.ListView";
                case AutomationRolle.Bildlaufleiste: case AutomationRolle.Regler: return "android.widget.SeekBar";
                case AutomationRolle.Fortschrittsleiste: return "android.widget.ProgressBar";
                case AutomationRolle.Bild: return "android.widget.ImageView";
                case AutomationRolle.Dropdownliste: return "android.widget.Spinner";
                case AutomationRolle.Registerkarte: return "android.widget.TabWidget";
                case AutomationRolle.Bildlaufbereich: return "android.widget.ScrollView";
                case AutomationRolle.Tabelle: return "android.widget.GridView";
                case AutomationRolle.Tabellenzelle: return "android.widget.TextView";
                case AutomationRolle.Spaltenkopf: return "android.widget.Button";
                case AutomationRolle.Verweis: return "android.widget.Button";
                case AutomationRolle.Bereichsregler: return "android.widget.SeekBar";
                case AutomationRolle.TerminKalender: return "android.widget.CalendarView";
                case AutomationRolle.TerminDropdownpfeil: return "android.widget.Spinner";
                case AutomationRolle.TerminSchaltflaeche: return "android.widget.Button";
                case AutomationRolle.ZahlenschieberFeld: return "android.widget.EditText";
                case AutomationRolle.Optionsgruppe: return "android.widget.RadioGroup";
                case AutomationRolle.Werkzeugleiste: return "android.widget.Toolbar";
                // Roles not listed here, such as Fenster or Tabellenzeile, fall back to a generic
                // ViewGroup.
                default: return "android.view.ViewGroup";
            }
        }

        /// <summary>
        /// Refines the role-only mapping with the node's pattern and state flags, then defers to
        /// the role overload for every other case.
        /// </summary>
        public static string Klasse(BarriereKnoten k)
        {
            switch (k.Rolle)
            {
                // A number field without text editing is exposed as a NumberPicker instead of an
                // EditText.
                case AutomationRolle.Zahlenfeld when (k.Muster & BarriereMuster.Textbearbeitung) == 0:
                    return "android.widget.NumberPicker";
                // An editable dropdown is exposed as AutoCompleteTextView instead of Spinner.
                case AutomationRolle.Dropdownliste when (k.Zustand & BarriereZustand.Bearbeitbar) != 0:
                    return "android.widget.AutoCompleteTextView";
                // A date dropdown arrow that cannot expand is exposed as a plain ViewGroup instead
                // of a Spinner.
                case AutomationRolle.TerminDropdownpfeil when (k.Muster & BarriereMuster.Auszugsmuster) == 0:
                    return "android.view.ViewGroup";
                default:
                    return Klasse(k.Rolle);
            }
        }

        /// <summary>
        /// Der Fenstertitel — nur beim Fenster und nur dessen Name.
        /// </summary>
        public static string Fenstertitel(BarriereKnoten wurzel)
        {
            // Yields null for a null root, a root that is not a window, or an empty name, so
            // Fensterwechsel adds its title event only when a real title exists.
            return wurzel != null && wurzel.Rolle == AutomationRolle.Fenster
                && !string.IsNullOrEmpty(wurzel.Name)
                ? wurzel.Name
                : null;
        }

        /// <summary>
        /// Der Wert für <c>AccessibilityNodeInfo.roleDescription</c>; <c>null</c>, wo keiner gesetzt wird.
        /// </summary>
        public static string Rollenbeschreibung(AutomationRolle rolle)
        {
            // Verweis is the only role that gets a description, so every other node reports null.
            switch (rolle)
            {
                case AutomationRolle.Verweis: return "Link";
                default: return null;
            }
        }

        /// <summary>
        /// Die ausführbaren Android-Aktionen (<c>ACTION_*</c>-Werte) eines Knotens.
        /// </summary>
        public static int Aktionen(BarriereKnoten k, bool barriereFokus)
        {
            // Exactly one accessibility-focus action is always present: clearing it when the node
            // already holds accessibility focus, setting it otherwise.
            int aktionen = barriereFokus
                ? AndroidA11y.BarriereFokusWeg
                : AndroidA11y.BarriereFokus;
            // Masking both bits and comparing against Fokussierbar alone offers input focus only
            // to nodes that are focusable and not yet focused.
            if ((k.Zustand & (BarriereZustand.Fokussierbar | BarriereZustand.Fokussiert)) == BarriereZustand.Fokussierbar)
            {
                aktionen |= AndroidA11y.Fokus;
            }

            // Disabled nodes stop here and keep only the focus actions; every action below
            // requires Aktiviert.
            if ((k.Zustand & BarriereZustand.Aktiviert) == 0)
            {
                return aktionen;
            }

            // Both invoke and toggle nodes are clicked; Aktion later decides which of the two
            // runs.
            if ((k.Muster & (BarriereMuster.Aufruf | BarriereMuster.Umschalter)) != 0)
            {
                aktionen |= AndroidA11y.Klick;
            }

            if ((k.Muster & BarriereMuster.Auswahlelement) != 0)
            {
                // A selected item offers only deselection, while an unselected one offers select
                // plus click, and Aktion maps both of those to Auswaehlen.
                aktionen |= (k.Zustand & BarriereZustand.Ausgewaehlt) != 0
                    ? AndroidA11y.AuswahlWeg
                    : AndroidA11y.Auswahl | AndroidA11y.Klick;
            }

            // Leaf nodes get neither action; an expanded node offers collapse, and any other
            // state, including partial expansion, offers expand.
            if ((k.Muster & BarriereMuster.Auszugsmuster) != 0 && k.Klappzustand != ExpandCollapseState.LeafNode)
            {
                aktionen |= k.Klappzustand == ExpandCollapseState.Expanded
                    ? AndroidA11y.Zuklappen
                    : AndroidA11y.Aufklappen;
            }

            // A writable range offers forward and backward no matter where its value currently
            // sits.
            if ((k.Muster & BarriereMuster.Bereichsmuster) != 0 && !k.Bereich.NurLesen)
            {
                aktionen |= AndroidA11y.Vor | AndroidA11y.Zurueck;
            }

            if ((k.Muster & BarriereMuster.Bildlaufmuster) != 0)
            {
                // Scroll positions are compared against 0 and 100, and the vertical axis takes
                // precedence. Example: RolltSenkrecht with Senkrecht 100 gives vorneMoeglich false
                // and hintenMoeglich true, and the horizontal position is then ignored.
                bool vorneMoeglich = k.Bildlauf.RolltSenkrecht ? k.Bildlauf.Senkrecht < 100 : k.Bildlauf.RolltWaagrecht && k.Bildlauf.Waagrecht < 100;
                bool hintenMoeglich = k.Bildlauf.RolltSenkrecht ? k.Bildlauf.Senkrecht > 0 : k.Bildlauf.RolltWaagrecht && k.Bildlauf.Waagrecht > 0;
                if (vorneMoeglich) aktionen |= AndroidA11y.Vor;
                if (hintenMoeglich) aktionen |= AndroidA11y.Zurueck;
            }

            // Setting text requires a value pattern that is not read-only.
            if ((k.Muster & BarriereMuster.Wertdarstellung) != 0 && !k.WertNurLesen)
            {
                aktionen |= AndroidA11y.TextSetzen;
            }

            // Text selection is offered to every enabled text-editing node, whether or not it is
            // read-only.
            if ((k.Muster & BarriereMuster.Textbearbeitung) != 0)
            {
                aktionen |= AndroidA11y.TextAuswahl;
            }

            return aktionen;
        }

        /// <summary>
        /// Die Barriere-Aktion zu einer Android-Aktion; <c>null</c>, wo nichts ausgeführt wird.
        /// </summary>
        public static (BarriereAktion, double, double)? Aktion(BarriereKnoten k, int aktion)
        {
            // Case guards are checked in order, so a click on a node with both Aufruf and
            // Umschalter invokes it, and a click only selects when neither of those patterns is
            // present. On range nodes Vor and Zurueck become Erhoehen and Verringern; on all other
            // nodes they fall through to scrolling.
            switch (aktion)
            {
                case AndroidA11y.Klick when (k.Muster & BarriereMuster.Aufruf) != 0:
                    return (BarriereAktion.Aufrufen, 0, 0);
                case AndroidA11y.Klick when (k.Muster & BarriereMuster.Umschalter) != 0:
                    return (BarriereAktion.Umschalten, 0, 0);
                case AndroidA11y.Klick when (k.Muster & BarriereMuster.Auswahlelement) != 0:
                case AndroidA11y.Auswahl when (k.Muster & BarriereMuster.Auswahlelement) != 0:
                    return (BarriereAktion.Auswaehlen, 0, 0);
                case AndroidA11y.AuswahlWeg when (k.Muster & BarriereMuster.Auswahlelement) != 0:
                    return (BarriereAktion.AuswahlAufheben, 0, 0);
                // Expand, collapse and focus are returned without checking patterns or the
                // Aktiviert state.
                case AndroidA11y.Aufklappen:
                    return (BarriereAktion.Aufklappen, 0, 0);
                case AndroidA11y.Zuklappen:
                    return (BarriereAktion.Zuklappen, 0, 0);
                case AndroidA11y.Fokus:
                    return (BarriereAktion.Fokussieren, 0, 0);
                case AndroidA11y.Vor when (k.Muster & BarriereMuster.Bereichsmuster) != 0:
                    return (BarriereAktion.Erhoehen, 0, 0);
                case AndroidA11y.Zurueck when (k.Muster & BarriereMuster.Bereichsmuster) != 0:
                    return (BarriereAktion.Verringern, 0, 0);
                case AndroidA11y.Vor:
                    // For a vertically scrolling node the arguments are (2.0, 3.0), otherwise
                    // (3.0, 2.0); the scrolling axis gets the changed value and the other axis
                    // keeps 2.0.
                    return (BarriereAktion.Blaettern, k.Bildlauf.RolltSenkrecht ? 2.0 : 3.0, k.Bildlauf.RolltSenkrecht ? 3.0 : 2.0);
                case AndroidA11y.Zurueck:
                    // Backward scrolling mirrors the forward case: (2.0, 0.0) for vertical nodes,
                    // (0.0, 2.0) otherwise.
                    return (BarriereAktion.Blaettern, k.Bildlauf.RolltSenkrecht ? 2.0 : 0.0, k.Bildlauf.RolltSenkrecht ? 0.0 : 2.0);
                default:
                    // Unmapped codes such as TextSetzen, and guarded codes whose pattern is
                    // missing, yield null, so no action is performed.
                    return null;
            }
        }

        /// <summary>
        /// Die Knotenabbildung, mit dem Tabellenbezug aus dem Barrierestand, wo einer übergeben ist.
        /// </summary>
        public static AndroidKnoten Knoten(
            BarriereKnoten k,
            bool fokussiert,
            bool barriereFokus,
            BarriereStand stand = null)
        {
            // Table data is computed first; for non-table roles all of its parts are null, which
            // lets the radio-group and grid fallbacks below apply.
            var tabelle = Tabellenbezug(k, stand);
            bool texteingabe = (k.Muster & BarriereMuster.Textbearbeitung) != 0;
            bool umschaltbar = (k.Muster & BarriereMuster.Umschalter) != 0;
            bool dropdownEingabe = (k.Zustand & BarriereZustand.Bearbeitbar) != 0 && (k.Muster & BarriereMuster.Wertdarstellung) != 0;
            bool optionsgruppe = k.Rolle == AutomationRolle.Optionsgruppe;
            // A value is exposed as text only for text editing, where password fields get null,
            // and for a dropdown that has a value pattern.
            string wert = texteingabe ? (k.Kennwort ? null : k.Wert)
                : (k.Muster & BarriereMuster.Wertdarstellung) != 0 && k.Rolle == AutomationRolle.Dropdownliste ? k.Wert
                : null;
            string klasse = Klasse(k);
            // Textanzeige and Tabellenzelle show their name as text when no value exists, and the
            // next statement nulls their name so the same string is not reported twice.
            string text = wert ?? ((k.Rolle == AutomationRolle.Textanzeige || k.Rolle == AutomationRolle.Tabellenzelle) ? k.Name : null);
            string name = (k.Rolle == AutomationRolle.Textanzeige || k.Rolle == AutomationRolle.Tabellenzelle)
                ? null : (k.Name.Length > 0 ? k.Name : null);
            // ZahlenschieberFeld falls back to a standard hint only when its own help text is
            // empty.
            string hinweis = k.Hilfetext.Length > 0 ? k.Hilfetext
                : k.Rolle == AutomationRolle.ZahlenschieberFeld ? Standardtexte.Text(Standardtext.Zahlenschieber)
                : null;
            // The scroll pattern alone is not enough; at least one axis must actually scroll.
            bool scrollbar = (k.Muster & BarriereMuster.Bildlaufmuster) != 0
                && (k.Bildlauf.RolltSenkrecht || k.Bildlauf.RolltWaagrecht);
            // Off, and any value other than Polite or Assertive, maps to LiveAus.
            int live = k.Live switch
            {
                AutomationLiveSetting.Polite => AndroidA11y.LiveHoeflich,
                AutomationLiveSetting.Assertive => AndroidA11y.LiveBestimmt,
                _ => AndroidA11y.LiveAus
            };

            (int, int, bool)? sammlung = tabelle.Sammlung;
            // Collection info takes table data first, then radio groups, then grid patterns.
            // Example: a radio group with 3 children yields (3, 1, false).
            if (sammlung == null && optionsgruppe)
            {
                sammlung = (k.Kinder.Length, 1, false);
            }

            if (sammlung == null && (k.Muster & BarriereMuster.Rastermuster) != 0)
            {
                // The column count is raised to at least 1, and the third value is true only for
                // the Baum role.
                sammlung = (k.ZeilenAnzahl, Math.Max(1, k.SpaltenAnzahl), k.Rolle == AutomationRolle.Baum);
            }

            (int, int)? element = tabelle.Zelle;
            // The grid-item fallback applies only when the row is known (0 or more); a negative
            // column is clamped to 0.
            if (element == null && (k.Muster & BarriereMuster.Rasterelement) != 0 && k.Zeile >= 0)
            {
                element = (k.Zeile, Math.Max(0, k.Spalte));
            }

            (double, double, double)? bereich = (k.Muster & BarriereMuster.Bereichsmuster) != 0
                ? (k.Bereich.Minimum, k.Bereich.Maximum, k.Bereich.Wert)
                : null;
            (int, int)? auswahl = texteingabe && !k.Kennwort
                ? (k.Text.AuswahlAnfang, k.Text.AuswahlAnfang + k.Text.AuswahlLaenge)
                : null;

            // Arguments are positional and must follow the AndroidKnoten constructor order. A node
            // counts as checked only when it toggles and is On, and as editable only for text or
            // dropdown input that is not read-only. The selection end is start plus length, so
            // start 2 with length 3 gives (2, 5). Only radio groups get single-selection mode.
            return new AndroidKnoten(
                klasse,
                text,
                name,
                hinweis,
                umschaltbar,
                umschaltbar && k.Umschaltzustand == ToggleState.On,
                (k.Zustand & BarriereZustand.Aktiviert) != 0,
                (k.Zustand & BarriereZustand.Fokussierbar) != 0,
                fokussiert,
                (k.Zustand & BarriereZustand.Ausgewaehlt) != 0,
                (texteingabe || dropdownEingabe) && !k.WertNurLesen,
                k.Kennwort,
                scrollbar,
                Aktionen(k, barriereFokus),
                live,
                sammlung,
                element,
                bereich,
                auswahl,
                KannFortschritt(k),
                tabelle.Kopf,
                tabelle.SpaltenSpanne,
                Rollenbeschreibung(k.Rolle),
                optionsgruppe ? AndroidA11y.AuswahlEinzeln : AndroidA11y.AuswahlKeine);
        }

        /// <summary>
        /// Returns collection info, cell position, header flag and column span for the four table
        /// roles. Without a stand no table is found, haupt is 0 and the column count comes from the
        /// node itself.
        /// </summary>
        private static ((int, int, bool)? Sammlung, (int, int)? Zelle, bool Kopf, int SpaltenSpanne) Tabellenbezug(
            BarriereKnoten k,
            BarriereStand stand)
        {
            // Every other role gets the neutral result: no collection, no cell, no header and a
            // span of 1.
            if (k.Rolle is not (AutomationRolle.Tabelle or AutomationRolle.Tabellenzeile
                or AutomationRolle.Tabellenzelle or AutomationRolle.Spaltenkopf))
            {
                return (null, null, false, 1);
            }

            BarriereKnoten tabelle = stand != null ? BarriereTabelle.TabelleVon(stand, k) : null;
            // haupt is 1 when the owning table has headers. This reserves the first row for the
            // header, so data rows and the row count are combined with it through Addiere.
            int haupt = stand != null && tabelle != null && BarriereTabelle.HatKoepfe(stand, tabelle) ? 1 : 0;
            // The column count comes from the table when one is found, otherwise from the node,
            // and is at least 1.
            int spalten = Math.Max(1, tabelle?.SpaltenAnzahl ?? k.SpaltenAnzahl);
            switch (k.Rolle)
            {
                // Negative row counts are clamped to 0 before the header row is added.
                case AutomationRolle.Tabelle:
                    return (
                        (BarriereTabelle.Addiere(Math.Max(0, k.ZeilenAnzahl), haupt), spalten, false),
                        null,
                        false,
                        1);
                // Headers sit in row 0, and their column is the 1-based PositionImSatz minus one,
                // clamped to 0. Example: PositionImSatz 3 gives column 2.
                case AutomationRolle.Spaltenkopf:
                    return (
                        null,
                        (0, Math.Max(0, k.PositionImSatz - 1)),
                        true,
                        1);
                // A row reports column 0 and spans all columns when its table was found, otherwise
                // only 1.
                case AutomationRolle.Tabellenzeile:
                    return (
                        null,
                        (BarriereTabelle.Addiere(Math.Max(0, k.PositionImSatz - 1), haupt), 0),
                        false,
                        tabelle == null ? 1 : spalten);
                // Tabellenzelle is the remaining role; it uses its own Zeile and Spalte and
                // reports no cell when Zeile is negative.
                default:
                    (int, int)? zelle = k.Zeile >= 0 ? (BarriereTabelle.Addiere(k.Zeile, haupt), Math.Max(0, k.Spalte)) : null;
                    return (
                        null,
                        zelle,
                        false,
                        1);
            }
        }

        /// <summary>
        /// Die Rechteckabbildung: Barriereeinheiten × Bildpunkte je Einheit, gerundet, endlich begrenzt.
        /// </summary>
        public static (int Links, int Oben, int Rechts, int Unten) Pixel(Rect einheiten, double dichte)
        {
            // An empty rectangle, or a density that is zero, negative, NaN (which fails the > 0
            // test) or infinite, gives the zero rectangle.
            if (einheiten.IsEmpty || !(dichte > 0)
                || double.IsInfinity(dichte))
            {
                return (0, 0, 0, 0);
            }

            // The edges are scaled, not the size. Example: X 10, Width 20 at density 2.5 gives
            // Links 25 and Rechts 75.
            return (
                Runde(einheiten.X * dichte),
                Runde(einheiten.Y * dichte),
                Runde(einheiten.Right * dichte),
                Runde(einheiten.Bottom * dichte));
        }

        private static int Runde(double wert)
        {
            // Clamping to ±1,000,000,000 keeps the int cast within range, and NaN or infinite
            // products become 0. Math.Round rounds halves to even by default, so 2.5 becomes 2.
            return double.IsFinite(wert)
                ? (int)Math.Round(Math.Clamp(wert, -1000000000.0, 1000000000.0))
                : 0;
        }

        /// <summary>
        /// Die Android-Kennung einer Barriere-ID; die Wurzel bekommt <c>-1</c> (die Host-Ansicht).
        /// </summary>
        public static int Kennung(BarriereStand stand, int id)
        {
            // Every other id passes through unchanged, and stand and its Wurzel are dereferenced,
            // so neither may be null.
            return id != stand.Wurzel.Id ? id : AndroidA11y.Ansicht;
        }

        /// <summary>
        /// Ob der Knoten einen einstellbaren Bereichswert hat.
        /// </summary>
        public static bool KannFortschritt(BarriereKnoten k)
        {
            // Knoten uses this same gate for its progress flag, and Fortschritt uses it to reject
            // requests.
            return (k.Muster & BarriereMuster.Bereichsmuster) != 0
                && !k.Bereich.NurLesen
                && (k.Zustand & BarriereZustand.Aktiviert) != 0;
        }

        /// <summary>
        /// Die Wertvorgabe zu <c>setProgress</c>, in den Bereich geklammert; <c>null</c> bei NaN oder
        /// fehlendem Bereichswert.
        /// </summary>
        public static (BarriereAktion, double)? Fortschritt(BarriereKnoten k, double wert)
        {
            // NaN is rejected here, while infinities pass through and are clamped to the bounds
            // below.
            if (!KannFortschritt(k) || double.IsNaN(wert))
            {
                return null;
            }

            double klein = k.Bereich.Minimum;
            double groß = k.Bereich.Maximum;
            // Swapping inverted bounds keeps the clamp valid. Example: Minimum 10 and Maximum 0
            // with a request of 15 gives 10.
            if (klein > groß)
            {
                (groß, klein) = (klein, groß);
            }

            return (BarriereAktion.BereichSetzen, Math.Min(Math.Max(wert, klein), groß));
        }

        /// <summary>
        /// Klasse und — außer bei Kennwörtern — Name des Knotens.
        /// </summary>
        public static (string, string) Quelle(BarriereKnoten k)
        {
            // Password fields and empty names both yield a null name, while the class is always
            // returned.
            string name = !k.Kennwort && k.Name.Length > 0 ? k.Name : null;
            return (Klasse(k), name);
        }

        /// <summary>
        /// True only for the combination laeuft true and aktiv false; the other three combinations
        /// give false.
        /// </summary>
        public static bool Aktivieren(bool laeuft, bool aktiv)
        {
            return laeuft && !aktiv;
        }

        /// <summary>
        /// Der Fensterwechsel: Inhaltsänderung an der Wurzel, dazu der Fenstertitel, wo einer vorhanden ist.
        /// </summary>
        public static void Fensterwechsel(List<(int, int, int, string)> ziel, BarriereKnoten wurzel = null)
        {
            // The subtree change at the host view is always added first, and the window-state
            // event with the title is added only when one exists.
            ziel.Add((AndroidA11y.Ansicht, AndroidA11y.Inhalt, AndroidA11y.AenderungTeilbaum, null));
            // Fenstertitel accepts a null root, which covers the default argument.
            string titel = AndroidBarriere.Fenstertitel(wurzel);
            if (titel is not null)
            {
                ziel.Add((AndroidA11y.Ansicht, AndroidA11y.FensterZustand, AndroidA11y.AenderungBereichErschienen, titel));
            }
        }

        /// <summary>
        /// Der Hoverwechsel: das zuletzt berührte Element wird verlassen, das neue betreten.
        /// </summary>
        public static void Hover(ref int zuletzt, int id, bool verlassen, List<(int, int, int, string)> ziel)
        {
            // Leaving ignores id, emits an exit only if something was hovered, and always resets
            // the tracked id.
            if (verlassen)
            {
                if (zuletzt != AndroidA11y.KeineKennung) ziel.Add((zuletzt, AndroidA11y.HoverVerlassen, 0, null));
                zuletzt = AndroidA11y.KeineKennung;
                return;
            }

            // Staying on the same element emits nothing, so repeated moves do not re-enter it.
            if (id == zuletzt)
            {
                return;
            }

            // Exit comes before enter. Example: zuletzt 5 and id 7 add (5, exit) then (7, enter)
            // and set zuletzt to 7.
            if (zuletzt != AndroidA11y.KeineKennung) ziel.Add((zuletzt, AndroidA11y.HoverVerlassen, 0, null));
            ziel.Add((id, AndroidA11y.HoverBetreten, 0, null));
            zuletzt = id;
        }

        /// <summary>
        /// Der Fokuswechsel: gleiche Kennung macht nichts, sonst verliert die alte und erhält die neue den Fokus.
        /// </summary>
        public static bool Fokuswechsel(int alt, int neu, List<(int, int, int, string)> ziel)
        {
            // When the ids differ, at least one is a real id, so a true result always comes with
            // at least one event.
            if (alt == neu)
            {
                return false;
            }

            // The old node loses focus before the new one gains it, so the events keep that order
            // in the list.
            if (alt != AndroidA11y.KeineKennung) ziel.Add((alt, AndroidA11y.BarriereFokusGeloescht, 0, null));
            if (neu != AndroidA11y.KeineKennung) ziel.Add((neu, AndroidA11y.BarriereFokussiert, 0, null));
            return true;
        }

        /// <summary>
        /// Clips to a view of the given size; a non-positive width or height returns the unclipped
        /// pixels. Example: (-10, 5, 50, 40) in a 30 by 30 view gives (0, 5, 30, 30), and a
        /// rectangle fully outside the view gives the zero rectangle.
        /// </summary>
        public static (int Links, int Oben, int Rechts, int Unten) PixelBeschnitten(Rect einheiten, double dichte, int breite, int hoehe)
        {
            var pixel = Pixel(einheiten, dichte);
            if (breite <= 0 || hoehe <= 0)
            {
                return pixel;
            }

            int links = Math.Max(pixel.Links, 0);
            int oben = Math.Max(pixel.Oben, 0);
            int rechts = Math.Min(pixel.Rechts, breite);
            int unten = Math.Min(pixel.Unten, hoehe);
            return rechts <= links || unten <= oben ? (0, 0, 0, 0) : (links, oben, rechts, unten);
        }

        /// <summary>
        /// Visible means a positive clipped area; when the view size is not positive, the unclipped
        /// rectangle is tested instead.
        /// </summary>
        public static bool Sichtbar(Rect einheiten, double dichte, int breite, int hoehe)
        {
            var beschnitten = PixelBeschnitten(einheiten, dichte, breite, hoehe);
            return beschnitten.Rechts > beschnitten.Links && beschnitten.Unten > beschnitten.Oben;
        }

        /// <summary>
        /// Die Android-Ereignisse (Kennung, Ereignisart, Änderungsart, Text) zu einem Barriere-Ereignis.
        /// </summary>
        public static void Ereignisse(BarriereStand stand, BarriereEreignis e, List<(int, int, int, string)> ziel)
        {
            // Event kinds not listed here add nothing.
            switch (e.Art)
            {
                case BarriereEreignisArt.Neuaufbau:
                case BarriereEreignisArt.StrukturGeaendert:
                case BarriereEreignisArt.Erschienen:
                    // A structure change below the root targets that node; rebuilds, appearances
                    // and root structure changes target the host view.
                    int kennung = e.Art == BarriereEreignisArt.StrukturGeaendert && e.Id != stand.Wurzel.Id ? e.Id : AndroidA11y.Ansicht;
                    ziel.Add((kennung, AndroidA11y.Inhalt, AndroidA11y.AenderungTeilbaum, null));
                    return;
                case BarriereEreignisArt.FokusGeaendert:
                    ziel.Add((Kennung(stand, e.Id), AndroidA11y.Fokussiert, 0, null));
                    return;
                case BarriereEreignisArt.EigenschaftGeaendert:
                    // When the id is not found in the stand (null), no events are added.
                    BarriereKnoten knoten = stand.Knoten(e.Id);
                    if (knoten is not null)
                    {
                        int barrierekennung = Kennung(stand, e.Id);
                        BarriereEigenschaft eigenschaften = e.Eigenschaften;
                        // All content changes collapse into one event whose change bits are
                        // combined. Example: Name together with Wert yields a single event
                        // carrying both the description and text bits.
                        int inhalt = 0;
                        if ((eigenschaften & BarriereEigenschaft.Name) != 0) inhalt |= AndroidA11y.AenderungBeschreibung;
                        if ((eigenschaften & (BarriereEigenschaft.Wert | BarriereEigenschaft.Bereich)) != 0) inhalt |= AndroidA11y.AenderungText;
                        if ((eigenschaften & (BarriereEigenschaft.Zustand | BarriereEigenschaft.Auswahl | BarriereEigenschaft.Umschaltzustand | BarriereEigenschaft.Klappzustand)) != 0) inhalt |= AndroidA11y.AenderungZustand;
                        if (inhalt != 0) ziel.Add((barrierekennung, AndroidA11y.Inhalt, inhalt, null));
                        // Text selection and scrolling get their own events, independent of the
                        // content event.
                        if ((eigenschaften & BarriereEigenschaft.Textauswahl) != 0) ziel.Add((barrierekennung, AndroidA11y.TextauswahlGeaendert, 0, null));
                        if ((eigenschaften & BarriereEigenschaft.Bildlauf) != 0) ziel.Add((barrierekennung, AndroidA11y.Gerollt, 0, null));
                        // A selected event needs a selection change on a selection item that is
                        // now selected; a deselection only produces the state change above.
                        if ((eigenschaften & BarriereEigenschaft.Auswahl) != 0 && (knoten.Zustand & BarriereZustand.Ausgewaehlt) != 0 && (knoten.Muster & BarriereMuster.Auswahlelement) != 0)
                        {
                            ziel.Add((barrierekennung, AndroidA11y.Gewaehlt, 0, null));
                        }
                    }
                    return;
                case BarriereEreignisArt.TextGeaendert:
                    ziel.Add((Kennung(stand, e.Id), AndroidA11y.Inhalt, AndroidA11y.AenderungText, null));
                    return;
                case BarriereEreignisArt.Ankuendigung:
                    // Announcements always come from the host view and carry the event's text.
                    ziel.Add((AndroidA11y.Ansicht, AndroidA11y.Ansage, 0, e.Text));
                    return;
            }
        }
    }
}
