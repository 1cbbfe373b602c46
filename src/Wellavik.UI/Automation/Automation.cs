/*
 * Enums for the accessibility tree. They give each node its role and hold live-region levels and
 * the expand and toggle states of nodes.
 */
namespace Wellavik.UI.Automation;

public enum AutomationRolle
{
    Fenster, Schaltflaeche, UmschaltKnopf, Kontrollkaestchen, Umschaltflaeche, Optionsknopf, Texteingabe, Zahlenfeld,
    Kennwortfeld, Textanzeige, Beschriftung, Liste, Baum, Menue, Bildlaufleiste, Regler, Fortschrittsleiste, Bild,
    Dropdownliste, Registerkarte, Bildlaufbereich, Tabelle, Tabellenzeile, Tabellenzelle, Spaltenkopf, Verweis,
    Bereichsregler, TerminKalender, TerminDropdownpfeil, TerminSchaltflaeche, ZahlenschieberFeld, Optionsgruppe, Werkzeugleiste,
}

/// <summary>
/// Live-region levels: no announcement, announce when idle, announce at once.
/// </summary>
public enum AutomationLiveSetting { Off, Polite, Assertive }

public enum ExpandCollapseState { Collapsed, Expanded, LeafNode }

public enum ToggleState { Off, On }
