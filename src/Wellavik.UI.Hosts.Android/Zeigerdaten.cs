namespace Wellavik.UI.Hosts.Android;

/// <summary>
/// Die Daten eines Zeigers bei einer Berührung.
/// </summary>
internal readonly record struct Zeigerdaten(int Id, float X, float Y, int Werkzeug, float Druck);
