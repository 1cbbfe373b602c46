/*
 * Holds one immutable snapshot of a node's texts, state flags, counts and optional grid, cell,
 * range and selection data, compared by value.
 */
namespace Wellavik.UI.Hosts.Android;
/// <summary>
/// Each tuple group is null when absent; the trailing parameters may be omitted, and SpaltenSpanne
/// then defaults to 1, not 0.
/// </summary>
internal readonly record struct AndroidKnoten(
    string Klasse
  , string Text
  , string Beschreibung
  , string Hinweis
  , bool Ankreuzbar, bool Angekreuzt, bool Aktiv, bool Fokussierbar, bool Fokussiert, bool Gewaehlt, bool Bearbeitbar, bool Kennwort, bool Rollbar
  , int Aktionen
  , int Live
  , (int Zeilen, int Spalten, bool Hierarchisch)? Sammlung
  , (int Zeile, int Spalte)? Zelle
  , (double Minimum, double Maximum, double Wert)? Bereich
  , (int Start, int Ende)? Textauswahl
  , bool Fortschritt = default
  , bool Kopf = default
  , int SpaltenSpanne = 1
  , string? Rollenbeschreibung = default
  , int Auswahlart = 0 );
