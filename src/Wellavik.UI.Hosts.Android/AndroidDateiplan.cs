using Wellavik.UI.Dienste;

using Android.Content;

namespace Wellavik.UI.Hosts.Android;

/// <summary>
/// Der Wunsch „Datei holen / speichern / Ordner“ als rein darstellbare Auskunft,
/// und damit ohne ein laufendes System geprüft.
/// </summary>
internal sealed record AndroidDateiplan(
    string Aktion, string Typ, IReadOnlyList<string> MimeTypen,
    bool Mehrfach, string? Titel, bool Oeffnenbar)
{
    /// <summary>Die Absicht „eine Datei holen“.</summary>
    public const string AktionOeffnen = Intent.ActionOpenDocument;

    /// <summary>Die Absicht „eine Datei anlegen“.</summary>
    public const string AktionAnlegen = Intent.ActionCreateDocument;

    /// <summary>Die Absicht „einen Ordner holen“.</summary>
    public const string AktionBaum = Intent.ActionOpenDocumentTree;

    /// <summary>
    /// Die erste der eigenen Weckmarken; reihum werden 256 von ihr an vergeben.
    /// </summary>
    public const int ErsterCode = 0x4B00;

    /// <summary>
    /// Only ever advanced by Interlocked.Increment in NaechsterCode.
    /// </summary>
    static int _naechster;

    public static AndroidDateiplan Oeffnen(DateiOeffnenOptionen o)
    {
        var typen = Mime(o.Dateitypen);
        return new(AktionOeffnen, typen.Count == 1 ? typen[0] : "*/*",
            typen.Count > 1 ? typen : [], o.Mehrfach, null, true);
    }

    public static AndroidDateiplan Speichern(DateiSpeichernOptionen o)
    {
        // Der Nutzer sieht den Vorschlag vor sich; ohne Ergänzung verschwände die Sorte beim Anlegen.
        var vorschlag = o.Vorschlag;
        if (vorschlag.Length > 0 && o.Standardendung.Length > 0 && !Path.HasExtension(vorschlag))
            vorschlag += "." + o.Standardendung;

        var typen = Mime(o.Dateitypen);
        // Lower-cased to match the lower-case keys of the ordinal table, so "Bild.PNG" finds
        // image/png. Unknown endings give application/octet-stream.
        var endung = Path.GetExtension(vorschlag).TrimStart('.').ToLowerInvariant();
        // Im Angebot steht die beste Sorte voran; ohne sie entscheidet die Endung.
        var typ = typen.Count > 0 ? typen[0]
            : Endungen.GetValueOrDefault(endung, "application/octet-stream");
        return new(AktionAnlegen, typ, [], false, vorschlag.Length > 0 ? vorschlag : null, true);
    }

    /// <summary>
    /// No type and no openable category are set for folders.
    /// </summary>
    public static AndroidDateiplan Ordner(OrdnerOptionen o) => new(AktionBaum, "", [], false, null, false);

    static readonly Dictionary<string, string> Endungen = new(StringComparer.Ordinal)
    {
        ["txt"] = "text/plain", ["csv"] = "text/csv", ["md"] = "text/markdown",
        ["pdf"] = "application/pdf",
        ["png"] = "image/png", ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg",
        ["gif"] = "image/gif", ["webp"] = "image/webp", ["svg"] = "image/svg+xml",
        ["json"] = "application/json", ["xml"] = "application/xml", ["zip"] = "application/zip",
        ["html"] = "text/html",
    };

    /// <summary>
    /// Die MIME-Typen dieser Sorten, geordnet, je <b>einmal</b>.
    /// </summary>
    static List<string> Mime(IReadOnlyList<Dateityp> typen)
    {
        // Insertion order is kept and duplicates are dropped. An empty result means any document
        // is allowed.
        var mime = new List<string>();
        foreach (var t in typen)
        {
            // Ein Eintrag ohne eigenen Typ oder mit *.* läßt jedes Dokument zu.
            if (t.Muster.Contains("*.*") || t.MimeTypen is not { Count: > 0 } ms) return [];
            foreach (var m in ms)
                if (!mime.Contains(m)) mime.Add(m);
        }
        return mime;
    }

    /// <summary>
    /// Die nächste eigene Weckmarke, reihum aus dem Bereich ab <see cref="ErsterCode"/>.
    /// </summary>
    public static int NaechsterCode() => ErsterCode + (Interlocked.Increment(ref _naechster) & 0xFF);

    /// <summary>
    /// Matches NaechsterCode: 0x4B00 up to 0x4BFF, 256 codes. The first code handed out is 0x4B01,
    /// since the counter is incremented before use. The mask keeps the result in range even after
    /// the int counter wraps to negative. After 256 requests the codes repeat.
    /// </summary>
    public static bool IstEigenerCode(int code) => code >= ErsterCode && code < ErsterCode + 0x100;

    /// <summary>Gewählt ist, wenn das Ergebnis unter Android <c>Result.Ok</c> (<b>−1</b>) ist.</summary>
    public static bool Gewaehlt(int ergebnis) => ergebnis == (int)global::Android.App.Result.Ok;
}
