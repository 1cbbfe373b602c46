using Wellavik.UI.Media;

namespace Wellavik.UI.Eingabe;

/// <summary>Was für eine Eingabe.</summary>
public enum EingabeArt
{
    ZeigerAb, ZeigerAuf, ZeigerBewegt, ZeigerAbbruch, ZeigerEin, ZeigerAus, Rad,
    TasteAb, TasteAuf, Texteingabe, KompositionBeginn, KompositionAenderung, KompositionEnde, KompositionAbbruch,
    Zurueck, ZiehenLage, ZiehenAus, Ablegen, LoslassenEnde,
}

/// <summary>Eine Eingabe an ein Fenster. Zeiten in Millisekunden, Lagen in geräteunabhängigen Pixeln.</summary>
public sealed record EingabeEreignis(EingabeArt Art, long Zeit)
{
    public uint ZeigerId { get; init; }
    public ZeigerArt ZeigerArt { get; init; }
    public Point Lage { get; init; }
    /// <summary>Die gehaltenen Zeigertasten nach dem Ereignis.</summary>
    public ZeigerTasten Tasten { get; init; }
    /// <summary>Die durch das Ereignis gedrückten oder gelösten Zeigertasten.</summary>
    public ZeigerTasten Gewechselt { get; init; }
    public ModifierKeys Modifikatoren { get; init; }
    /// <summary>Der Druck von 0 bis 1; 0 ohne gehaltene Taste.</summary>
    public float Druck { get; init; }
    /// <summary>Das Rad: X waagrecht, Y senkrecht, in Rastungen wie von der Plattform (positiv: nach oben bzw. rechts).</summary>
    public Point Rad { get; init; }
    public Key Tastencode { get; init; }
    public bool Wiederholung { get; init; }
    /// <summary>Der eingegebene oder komponierte Text.</summary>
    public string? Text { get; init; }
    /// <summary>Die Schreibmarke in der Komposition.</summary>
    public int Cursor { get; init; }

    public static EingabeEreignis Zeiger(EingabeArt art, uint zeigerId, ZeigerArt zeigerArt, Point lage, ZeigerTasten tasten,
        ZeigerTasten gewechselt, ModifierKeys modifikatoren, long zeit, float druck) => new(art, zeit)
        {
            ZeigerId = zeigerId, ZeigerArt = zeigerArt, Lage = lage, Tasten = tasten, Gewechselt = gewechselt,
            Modifikatoren = modifikatoren, Druck = druck,
        };

    public static EingabeEreignis Taste(bool gedrueckt, Key taste, ModifierKeys modifikatoren, bool wiederholung, long zeit) =>
        new(gedrueckt ? EingabeArt.TasteAb : EingabeArt.TasteAuf, zeit) { Tastencode = taste, Modifikatoren = modifikatoren, Wiederholung = wiederholung };

    public static EingabeEreignis Zurueck(long zeit) => new(EingabeArt.Zurueck, zeit);

    /// <summary>Text oder ein Schritt der Komposition.</summary>
    public static EingabeEreignis Eingabetext(EingabeArt art, string text, int cursor, ModifierKeys modifikatoren, long zeit) =>
        new(art, zeit) { Text = text, Cursor = cursor, Modifikatoren = modifikatoren };
}

/// <summary>Die Tasten; Ziffern, Buchstaben, Ziffernblock und Funktionstasten liegen in festen Blöcken.</summary>
public enum Key
{
    Unbekannt = 0, None = Unbekannt,
    Backspace, Back = Backspace, Tab, Enter, Escape, Space, PageUp, PageDown, End, Home, Left, Up, Right, Down,
    Insert, Delete, PrintScreen, Pause, CapsLock, NumLock, ScrollLock, Menu,
    D0 = 22, D1, D2, D3, D4, D5, D6, D7, D8, D9,
    A = 32, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    NumPad0 = 58, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
    Multiply = 68, Add, Separator, Subtract, Decimal, Divide,
    F1 = 74, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    ShiftLeft = 86, ShiftRight, ControlLeft, ControlRight, AltLeft, AltRight, MetaLeft, MetaRight,
    Comma, Period, Grave, Minus, Equal, BracketLeft, BracketRight, Backslash, Semicolon, Apostrophe, Slash,
}

[Flags]
public enum ModifierKeys { Keine = 0, None = Keine, Shift = 1, Control = 2, Alt = 4, Super = 8, Meta = Super }

public enum ZeigerArt { Maus, Touch, Stift }

[Flags]
public enum ZeigerTasten { Keine = 0, Primaer = 1, Sekundaer = 2, Mittlere = 4, VordereSeite = 8, HintereSeite = 16 }

/// <summary>Die Texteingabe, die das fokussierte Element verlangt; <c>default</c> heißt keine.</summary>
public readonly record struct TexteingabeZustand(bool Aktiv, Tastaturart Tastatur = Tastaturart.Standard, bool Kennwort = false,
    bool Mehrzeilig = false, bool ImeErlaubt = true, Eingabeaktion Aktion = Eingabeaktion.Standard);

public enum Tastaturart { Standard, Zahl, Ganzzahl, Dezimal, Telefon, EMail, Url, Suche }

/// <summary>Was die Eingabetaste der Bildschirmtastatur tut.</summary>
public enum Eingabeaktion { Standard, Fertig, Weiter, Los, Suchen, Senden }

[Flags]
public enum DragDropEffects { None = 0, Copy = 1 }
