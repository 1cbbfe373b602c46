namespace Wellavik.UI.Controls;

/// <summary>Die laufende Anwendung.</summary>
public class Anwendung
{
    public Anwendung() => Aktuell = this;

    /// <summary>Die zuletzt erzeugte Anwendung.</summary>
    public static Anwendung? Aktuell { get; private set; }

    /// <summary>Ein Fehler, der das Programm nicht beendet, aber gemeldet sein will.</summary>
    public event Action<Exception>? Ausnahme;

    /// <summary>Meldet der laufenden Anwendung einen Fehler; ohne Anwendung wirft es.</summary>
    public static void MeldeAusnahme(Exception e)
    {
        var anwendung = Aktuell ?? throw new InvalidOperationException("Es läuft keine Anwendung.");
        anwendung.Ausnahme?.Invoke(e);
    }
}

/// <summary>Wie ein Fenster steht.</summary>
public enum WindowState { Normal, Bildschirmfuellend }

/// <summary>Die Standardtexte der Oberfläche.</summary>
public enum Standardtext { Zahlenschieber }

/// <summary>Liefert die Standardtexte.</summary>
public static class Standardtexte
{
    public static string Text(Standardtext t) => t switch
    {
        Standardtext.Zahlenschieber => "Zum Ändern nach oben oder unten wischen",
        _ => "",
    };
}
