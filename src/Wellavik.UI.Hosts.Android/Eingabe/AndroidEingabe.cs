/*
 * Translates Android motion and key data into toolkit input events. Bewegung splits the action
 * code into its low byte and pointer index, chooses which pointers to report and passes each one
 * to Melde. Melde derives the pressed and changed buttons, clamps pressure, converts the position
 * with Plattformmass and hands the event to the caller's delegate. For the mouse, Melde keeps the
 * last button set in _mausTasten, so one instance must see a device's events in order.
 */
namespace Wellavik.UI.Hosts.Android;

using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.Plattform;
using Wellavik.UI.Media;

internal sealed class AndroidEingabe
{
    public const int MaxZeiger = 16;

    public const int AktionAb = 0, AktionAuf = 1, AktionBewegt = 2, AktionAbbruch = 3,
        AktionZeigerAb = 5, AktionZeigerAuf = 6, AktionSchweben = 7, AktionRollen = 8,
        AktionSchwebenEin = 9, AktionSchwebenAus = 10, AktionTasteAb = 11, AktionTasteAuf = 12;
    public const int WerkzeugFinger = 1, WerkzeugStift = 2, WerkzeugMaus = 3, WerkzeugRadierer = 4;
    /// Dieselben Bitwerte wie MotionEvent.META_* und KeyEvent.META_*.
    public const int MetaUmschalt = 0x1, MetaAlt = 0x2, MetaStrg = 0x1000, MetaMeta = 0x10000;

    /// <summary>
    /// Mouse buttons held as of the last event; the new set is compared with it to find buttons
    /// that went down or up.
    /// </summary>
    private ZeigerTasten _mausTasten;

    /// <summary>
    /// The mouse always gets 1; other tools get their raw id clamped to 0–1000, plus 200 for stylus
    /// and eraser or 100 otherwise, e.g. finger 3 -&gt; 103 and stylus 3 -&gt; 203.
    /// </summary>
    public static uint ZeigerId(in Zeigerdaten z) => z.Werkzeug switch
    {
        WerkzeugMaus => 1,
        WerkzeugStift or WerkzeugRadierer => 200u + (uint)Math.Clamp(z.Id, 0, 1000),
        _ => 100u + (uint)Math.Clamp(z.Id, 0, 1000),
    };

    public static ZeigerArt Art(int werkzeug) => werkzeug switch
    {
        WerkzeugMaus => ZeigerArt.Maus,
        WerkzeugStift or WerkzeugRadierer => ZeigerArt.Stift,
        _ => ZeigerArt.Touch,
    };

    /// <summary>
    /// Only the five lowest bits are read, e.g. 0x3 -&gt; Primaer | Sekundaer.
    /// </summary>
    public static ZeigerTasten Knoepfe(int zustand)
    {
        ZeigerTasten b = 0;
        if ((zustand & 0x1) != 0) b |= ZeigerTasten.Primaer;
        if ((zustand & 0x2) != 0) b |= ZeigerTasten.Sekundaer;
        if ((zustand & 0x4) != 0) b |= ZeigerTasten.Mittlere;
        if ((zustand & 0x8) != 0) b |= ZeigerTasten.VordereSeite;
        if ((zustand & 0x10) != 0) b |= ZeigerTasten.HintereSeite;
        return b;
    }

    public static ModifierKeys Modifikatoren(int meta)
    {
        ModifierKeys r = 0;
        if ((meta & MetaUmschalt) != 0) r |= ModifierKeys.Shift;
        if ((meta & MetaStrg) != 0) r |= ModifierKeys.Control;
        if ((meta & MetaAlt) != 0) r |= ModifierKeys.Alt;
        if ((meta & MetaMeta) != 0) r |= ModifierKeys.Super;
        return r;
    }

    private void Melde(EingabeArt art, in Zeigerdaten z, bool kontakt, int knopfZustand,
        ModifierKeys mod, double skalierung, long zeit, Action<EingabeEreignis> ziel)
    {
        ZeigerTasten knoepfe, gewechselt;
        if (z.Werkzeug == WerkzeugMaus)
        {
            knoepfe = Knoepfe(knopfZustand);
            // A mouse down without any button bits counts as a primary press.
            if (art == EingabeArt.ZeigerAb && knoepfe == 0) knoepfe = ZeigerTasten.Primaer;
            // Changed buttons are the difference to the held set: new ones on down, released ones
            // on up. E.g. with Primaer held, a down with Primaer | Sekundaer -> Sekundaer.
            gewechselt = art switch
            {
                EingabeArt.ZeigerAb => knoepfe & ~_mausTasten,
                EingabeArt.ZeigerAuf => _mausTasten & ~knoepfe,
                _ => 0,
            };
            _mausTasten = knoepfe;
            // The held set is already updated, but a down or up that changes no button, such as a
            // repeated primary down, is not reported.
            if (gewechselt == 0 && art is EingabeArt.ZeigerAb or EingabeArt.ZeigerAuf) return;
        }
        else
        {
            // Other tools have no button bits: contact means Primaer, and each down or up reports
            // Primaer as changed.
            knoepfe = kontakt ? ZeigerTasten.Primaer : 0;
            gewechselt = art is EingabeArt.ZeigerAb or EingabeArt.ZeigerAuf ? ZeigerTasten.Primaer : 0;
        }
        // NaN or infinite pressure becomes 0, and an event with no pressed button always carries
        // pressure 0.
        float druck = float.IsFinite(z.Druck) ? Math.Clamp(z.Druck, 0f, 1f) : 0f;
        ziel(EingabeEreignis.Zeiger(art, ZeigerId(z), Art(z.Werkzeug), Lage(z, skalierung), knoepfe, gewechselt, mod, zeit, knoepfe == 0 ? 0f : druck));
    }

    /// <summary>
    /// Meldet ein MotionEvent: Ab und Auf für den Zeiger seiner Aktion (Index in den Bits 8–15), Bewegung und Abbruch
    /// für alle, Schweben und Rad für den ersten, Tastenwechsel nur für die Maus.
    /// </summary>
    public void Bewegung(int aktion, ReadOnlySpan<Zeigerdaten> zeiger, int knopfZustand, int meta,
        float vertikal, float horizontal, double skalierung, long zeit, Action<EingabeEreignis> ziel)
    {
        // E.g. 0x0105 -> action 5 (AktionZeigerAb) for pointer index 1.
        int maskiert = aktion & 0xFF, index = (aktion >> 8) & 0xFF;
        if (zeiger.IsEmpty) return;
        var mod = Modifikatoren(meta);
        var erster = zeiger[0];
        switch (maskiert)
        {
            // If the index lies outside the span, no case matches and nothing is reported.
            case AktionAb or AktionZeigerAb when index < zeiger.Length:
                Melde(EingabeArt.ZeigerAb, zeiger[index], true, knopfZustand, mod, skalierung, zeit, ziel);
                break;
            case AktionAuf or AktionZeigerAuf when index < zeiger.Length:
                Melde(EingabeArt.ZeigerAuf, zeiger[index], false, knopfZustand, mod, skalierung, zeit, ziel);
                break;
            case AktionBewegt or AktionAbbruch:
                var art = maskiert == AktionBewegt ? EingabeArt.ZeigerBewegt : EingabeArt.ZeigerAbbruch;
                // Cancel passes contact false, so touch and stylus pointers report no buttons and
                // pressure 0.
                foreach (var z in zeiger) Melde(art, z, art == EingabeArt.ZeigerBewegt, knopfZustand, mod, skalierung, zeit, ziel);
                break;
            case AktionSchweben or AktionSchwebenEin or AktionSchwebenAus:
                Melde(maskiert switch { AktionSchwebenEin => EingabeArt.ZeigerEin, AktionSchwebenAus => EingabeArt.ZeigerAus, _ => EingabeArt.ZeigerBewegt },
                    erster, false, knopfZustand, mod, skalierung, zeit, ziel);
                break;
            case AktionRollen:
                // Melde builds the event without wheel data, so the delegate is wrapped to add it,
                // with horizontal as X and vertical as Y.
                Melde(EingabeArt.Rad, erster, false, knopfZustand, mod, skalierung, zeit, e => ziel(e with { Rad = new Point(horizontal, vertikal) }));
                break;
            case AktionTasteAb or AktionTasteAuf when erster.Werkzeug == WerkzeugMaus:
                // Because Melde diffs against _mausTasten, a button already reported by a down
                // event is not reported again.
                Melde(maskiert == AktionTasteAb ? EingabeArt.ZeigerAb : EingabeArt.ZeigerAuf, erster, true, knopfZustand, mod, skalierung, zeit, ziel);
                break;
        }
    }

    private static Point Lage(in Zeigerdaten z, double skalierung) =>
        Plattformmass.InEinheiten(z.X, z.Y, skalierung);

    /// <summary>
    /// Digits, letters, F-keys and numpad keys are mapped by offset, e.g. 31 -&gt; Key.A + 2 and
    /// 133 -&gt; Key.F1 + 2. Codes 66 and 160 both give Enter, and unlisted codes give
    /// Key.Unbekannt.
    /// </summary>
    public static Key Taste(int code) => code switch
    {
        >= 7 and <= 16 => Key.D0 + (code - 7),
        >= 29 and <= 54 => Key.A + (code - 29),
        19 => Key.Up,
        20 => Key.Down,
        21 => Key.Left,
        22 => Key.Right,
        55 => Key.Comma,
        56 => Key.Period,
        57 => Key.AltLeft,
        58 => Key.AltRight,
        59 => Key.ShiftLeft,
        60 => Key.ShiftRight,
        61 => Key.Tab,
        62 => Key.Space,
        66 => Key.Enter,
        67 => Key.Backspace,
        68 => Key.Grave,
        69 => Key.Minus,
        70 => Key.Equal,
        71 => Key.BracketLeft,
        72 => Key.BracketRight,
        73 => Key.Backslash,
        74 => Key.Semicolon,
        75 => Key.Apostrophe,
        76 => Key.Slash,
        82 => Key.Menu,
        92 => Key.PageUp,
        93 => Key.PageDown,
        111 => Key.Escape,
        112 => Key.Delete,
        113 => Key.ControlLeft,
        114 => Key.ControlRight,
        115 => Key.CapsLock,
        116 => Key.ScrollLock,
        117 => Key.MetaLeft,
        118 => Key.MetaRight,
        120 => Key.PrintScreen,
        121 => Key.Pause,
        122 => Key.Home,
        123 => Key.End,
        124 => Key.Insert,
        >= 131 and <= 142 => Key.F1 + (code - 131),
        143 => Key.NumLock,
        >= 144 and <= 153 => Key.NumPad0 + (code - 144),
        154 => Key.Divide,
        155 => Key.Multiply,
        156 => Key.Subtract,
        157 => Key.Add,
        158 => Key.Decimal,
        159 => Key.Separator,
        160 => Key.Enter,
        _ => Key.Unbekannt,
    };

    public static bool Behandelt(Key taste, bool hatZeichen) =>
        taste != Key.Unbekannt || hatZeichen;

    /// Kürzt nie in die Mitte eines Zeichenpaars.
    public static string Kuerze(string text, int max)
    {
        // A max of 0 or less gives an empty string.
        if (max <= 0) return "";
        if (text.Length <= max) return text;
        // E.g. "ab" plus one surrogate pair with max 3: index 2 is a high surrogate, so only "ab"
        // is kept.
        return text[..(char.IsHighSurrogate(text[max - 1]) ? max - 1 : max)];
    }

    public static bool Zeichen(int unicode, out System.Text.Rune zeichen)
    {
        zeichen = default;
        // Rejects 0–31, 127 and negative values before Rune.TryCreate, which also rejects
        // surrogate code points and values above 0x10FFFF.
        if (unicode <= 31 || unicode == 127 || (unicode & int.MinValue) != 0) return false;
        return System.Text.Rune.TryCreate(unicode, out zeichen);
    }
}
