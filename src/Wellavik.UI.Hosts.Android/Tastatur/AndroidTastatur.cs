/*
 * Builds Android soft-keyboard settings from the toolkit's text input state and interprets
 * committed text. Eingabetyp chooses an input class with variation and flag bits, and Optionen
 * chooses an IME action with flags. The state comes from the topmost visible window via
 * ZustandDesObersten. Commit decides whether committed text acts as the Enter key, and Gleiche
 * forwards keyboard open and close edges to the Tastaturplan.
 */
namespace Wellavik.UI.Hosts.Android;

using Wellavik.UI.Eingabe;
using Wellavik.UI.Hosts.Plattform;

internal static class AndroidTastatur
{
    // inputType und imeOptions sind Bitmasken.
    public const int KeinTyp = 0x0;
    /// InputType.TYPE_CLASS_TEXT
    public const int KlasseText = 0x1;
    /// InputType.TYPE_CLASS_NUMBER
    public const int KlasseZahl = 0x2;
    /// InputType.TYPE_CLASS_PHONE
    public const int KlasseTelefon = 0x3;
    /// InputType.TYPE_NUMBER_FLAG_SIGNED
    public const int ZahlVorzeichen = 0x1000;
    /// InputType.TYPE_NUMBER_FLAG_DECIMAL
    public const int ZahlDezimal = 0x2000;
    /// InputType.TYPE_NUMBER_VARIATION_PASSWORD
    public const int ZahlKennwort = 0x10;
    /// InputType.TYPE_TEXT_VARIATION_URI
    public const int TextUri = 0x10;
    /// InputType.TYPE_TEXT_VARIATION_EMAIL_ADDRESS
    public const int TextEMail = 0x20;
    /// InputType.TYPE_TEXT_VARIATION_PASSWORD
    public const int TextKennwort = 0x80;
    /// InputType.TYPE_TEXT_FLAG_MULTI_LINE
    public const int TextMehrzeilig = 0x20000;
    /// InputType.TYPE_TEXT_FLAG_NO_SUGGESTIONS
    public const int TextOhneVorschlaege = 0x80000;

    // IME_ACTION_*
    public const int AktionUnbestimmt = 0x0;
    public const int AktionKeine = 0x1;
    public const int AktionLos = 0x2;
    public const int AktionSuchen = 0x3;
    public const int AktionSenden = 0x4;
    public const int AktionWeiter = 0x5;
    public const int AktionFertig = 0x6;
    public const int OhneVollbild = unchecked((int)0x02000000);     // IME_FLAG_NO_FULLSCREEN
    public const int OhneExtraktion = unchecked((int)0x10000000);   // IME_FLAG_NO_EXTRACT_UI
    public const int OhneEingabeaktion = 0x40000000;                // IME_FLAG_NO_ENTER_ACTION
    public const int OhneLernen = 0x01000000;                       // IME_FLAG_NO_PERSONALIZED_LEARNING

    public static int Eingabetyp(in TexteingabeZustand z)
    {
        if (!z.Aktiv) return KeinTyp;
        // Numeric kinds ignore Mehrzeilig and ImeErlaubt; with Kennwort, each of them, Telefon
        // included, becomes a numeric password.
        switch (z.Tastatur)
        {
            case Tastaturart.Zahl:
                // Zahl gets no sign or decimal flag, Ganzzahl adds the sign flag, and Dezimal adds
                // both sign and decimal.
                return KlasseZahl | (z.Kennwort ? ZahlKennwort : 0);
            case Tastaturart.Ganzzahl:
                return z.Kennwort ? KlasseZahl | ZahlKennwort : KlasseZahl | ZahlVorzeichen;
            case Tastaturart.Dezimal:
                return z.Kennwort ? KlasseZahl | ZahlKennwort : KlasseZahl | ZahlVorzeichen | ZahlDezimal;
            case Tastaturart.Telefon:
                return z.Kennwort ? KlasseZahl | ZahlKennwort : KlasseTelefon;
        }
        // Kennwort outranks EMail and Url and also blocks the multiline and no-suggestion flags,
        // e.g. EMail, Mehrzeilig and no IME -> 0x1 | 0x20 | 0x20000 | 0x80000 = 0xA0021.
        int typ = KlasseText;
        if (z.Kennwort) typ |= TextKennwort;
        else if (z.Tastatur == Tastaturart.EMail) typ |= TextEMail;
        else if (z.Tastatur == Tastaturart.Url) typ |= TextUri;
        if (z.Mehrzeilig && !z.Kennwort) typ |= TextMehrzeilig;
        if (!z.ImeErlaubt && !z.Kennwort) typ |= TextOhneVorschlaege;
        return typ;
    }

    public static int Optionen(in TexteingabeZustand z)
    {
        // Explicit actions map one to one; otherwise a Suche keyboard gets the search action, and
        // everything else stays unspecified.
        int aktion = z.Aktion switch
        {
            Eingabeaktion.Fertig => AktionFertig,
            Eingabeaktion.Weiter => AktionWeiter,
            Eingabeaktion.Los => AktionLos,
            Eingabeaktion.Suchen => AktionSuchen,
            Eingabeaktion.Senden => AktionSenden,
            _ => z.Tastatur == Tastaturart.Suche ? AktionSuchen : AktionUnbestimmt,
        };
        // Fullscreen and extracted editing are disabled for every field.
        int optionen = aktion | OhneVollbild | OhneExtraktion;
        if (z.Mehrzeilig) optionen |= OhneEingabeaktion;
        if (z.Kennwort) optionen |= OhneLernen;
        return optionen;
    }

    public static bool IstZeilenumbruch(string text) =>
        text == "\n" || text == "\r" || text == "\r\n";

    /// <summary>
    /// A line break becomes an Enter key press only when no composition is active; during
    /// composition it is committed as text, as is any other string.
    /// </summary>
    public static Commitschritt Commit(string text, bool hatKomposition) =>
        !hatKomposition && IstZeilenumbruch(text)
            ? Commitschritt.Eingabetaste : Commitschritt.Text;

    /// Gilt für das oberste sichtbare Fenster; darunter Liegendes wird nie erfragt.
    public static TexteingabeZustand ZustandDesObersten<T>(IReadOnlyList<T> stapel) where T : class, ITexteingabeQuelle
    {
        // Walks from the end of the list, so the last entry counts as topmost; an empty list or
        // one without a visible window gives default.
        for (int i = stapel.Count - 1; i >= 0; i--)
            if (stapel[i].Sichtbar) return stapel[i].Texteingabe;
        return default;
    }

    public static void Gleiche(Tastaturplan plan, Tastaturflanke flanke)
    {
        // Keine leaves the plan untouched.
        if (flanke == Tastaturflanke.Zu) plan.VomSystemGeschlossen();
        else if (flanke == Tastaturflanke.Erschienen) plan.NachBeruehrung();
    }
}
