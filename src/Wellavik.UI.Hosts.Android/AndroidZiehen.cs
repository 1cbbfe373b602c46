/*
 * Converts between Android drag-and-drop and clipboard data and the toolkit's DataObject. Art maps
 * a drag action number to an input kind. Vorschau builds a content-free object from MIME types
 * while a drag is in progress, and Daten builds the full object from clip entries once data is
 * available. Eintraege and MimeTypen go the other way, for data leaving the app. Every loop stops
 * after MaxEintraege items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Wellavik.UI.Dienste;
using Wellavik.UI.Eingabe;

namespace Wellavik.UI.Hosts.Android;

/// <summary>
/// One clip item: Adresse is a URI in string form, and either field may be null.
/// </summary>
internal readonly record struct Clipeintrag(string? Text, string? Adresse);

internal static class AndroidZiehen
{
    public const int AktionBegonnen = 0x1;
    public const int AktionLage = 0x2;
    public const int AktionAbgelegt = 0x3;
    public const int AktionBeendet = 0x4;
    public const int AktionBetreten = 0x5;
    public const int AktionVerlassen = 0x6;
    public const int FlagGlobal = 0x100;
    public const int FlagAdressenLesen = 0x1;
    public const string MimeText = "text/plain";
    public const string MimeAdresse = "text/uri-list";
    public const int MaxEintraege = 10000;

    /// <summary>
    /// Entering and moving both give ZiehenLage; for example 0x5 gives ZiehenLage and 0x4 gives
    /// null, so start and end produce no input kind.
    /// </summary>
    public static EingabeArt? Art(int aktion) => aktion switch
    {
        AktionLage or AktionBetreten => EingabeArt.ZiehenLage,
        AktionVerlassen => EingabeArt.ZiehenAus,
        AktionAbgelegt => EingabeArt.Ablegen,
        _ => null,
    };

    /// <summary>
    /// Only formats are known here, so empty placeholders mark which kinds are present.
    /// "text/uri-list" must match exactly, so "TEXT/URI-LIST" falls into the text branch, and any
    /// non-text type counts as files.
    /// </summary>
    public static DataObject Vorschau(IEnumerable<string> mimeTypen)
    {
        DataObject objekt = new();
        foreach (string mime in mimeTypen.Take(MaxEintraege))
        {
            if (string.IsNullOrEmpty(mime))
            {
                continue;
            }

            if (mime == MimeAdresse)
            {
                objekt.SetAdressen([]);
            }
            else if (mime.StartsWith("text/", StringComparison.OrdinalIgnoreCase))
            {
                objekt.SetText(string.Empty);
            }
            else
            {
                objekt.SetDateien([]);
            }
        }
        return objekt;
    }

    public static DataObject Daten(IReadOnlyList<Clipeintrag> eintraege, Func<Uri, Datei?> inhalt)
    {
        ArgumentNullException.ThrowIfNull(eintraege);
        ArgumentNullException.ThrowIfNull(inhalt);
        List<string> texte = [];
        List<Datei> dateien = [];
        List<string> pfade = [];
        List<Uri> adressen = [];
        foreach (Clipeintrag eintrag in eintraege.Take(MaxEintraege))
        {
            if (eintrag.Text is { Length: > 0 } text)
            {
                texte.Add(text);
            }
            if (eintrag.Adresse is { Length: > 0 } adresse && Uri.TryCreate(adresse, UriKind.Absolute, out Uri? uri))
            {
                switch (uri.Scheme)
                {
                    case "content":
                        // Content URIs are resolved through the caller's callback; a null result
                        // drops the entry.
                        if (inhalt(uri) is Datei datei)
                        {
                            dateien.Add(datei);
                        }
                        break;
                    case "file" when uri.IsFile:
                        pfade.Add(uri.LocalPath);
                        break;
                    default:
                        adressen.Add(uri);
                        break;
                }
            }
        }
        // Setters run only for non-empty lists, so the object only advertises formats that
        // actually have data.
        DataObject objekt = new();
        if (texte.Count > 0) objekt.SetText(string.Join("\n", texte));
        if (dateien.Count > 0) objekt.SetDateien(dateien);
        if (pfade.Count > 0) objekt.SetFiles(pfade);
        if (adressen.Count > 0) objekt.SetAdressen(adressen);
        return objekt;
    }

    /// <summary>
    /// All text becomes one entry and each address becomes its own entry; file data is not turned
    /// into entries.
    /// </summary>
    public static IReadOnlyList<Clipeintrag> Eintraege(DataObject daten)
    {
        ArgumentNullException.ThrowIfNull(daten);
        List<Clipeintrag> eintraege = [];
        if (daten.GetText() is { Length: > 0 } text) eintraege.Add(new Clipeintrag(text, null));
        foreach (Uri uri in daten.GetAdressen().Take(MaxEintraege))
        {
            eintraege.Add(new Clipeintrag(null, uri.AbsoluteUri));
        }
        return eintraege;
    }

    public static string[] MimeTypen(IReadOnlyList<Clipeintrag> eintraege)
    {
        // The check is for null rather than for length, so an empty text still adds "text/plain";
        // the result holds at most two types, with text first.
        string[] texte = eintraege.Any(e => e.Text != null) ? [MimeText] : [];
        string[] adressen = eintraege.Any(e => e.Adresse != null) ? [MimeAdresse] : [];
        return [.. texte, .. adressen];
    }
}
