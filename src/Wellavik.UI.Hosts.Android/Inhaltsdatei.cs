/*
 * Wraps a content: URI as a Datei whose streams come from the ContentResolver. A null stream
 * becomes an IOException that names the URI.
 */
using Wellavik.UI.Dienste;

namespace Wellavik.UI.Hosts.Android;

/// <summary>Eine Datei hinter einer <c>content:</c>-Adresse, gelesen und geschrieben über den ContentResolver.</summary>
internal sealed class Inhaltsdatei(global::Android.Content.ContentResolver aufloeser, global::Android.Net.Uri uri) : Datei
{
    /// <summary>
    /// Falls back to the whole URI when it has no last path segment.
    /// </summary>
    public override string Name => uri.LastPathSegment ?? uri.ToString();
    public override Stream OeffneLesen() => aufloeser.OpenInputStream(uri) ?? throw new IOException($"{uri} lässt sich nicht lesen.");
    public override Stream OeffneSchreiben() => aufloeser.OpenOutputStream(uri) ?? throw new IOException($"{uri} lässt sich nicht schreiben.");
    public override string ToString() => uri.ToString();
}
