using System.Collections.Concurrent;
using Wellavik.UI.Dienste;

namespace Wellavik.UI.Hosts.Android;

/// <summary>
/// Die Dateiauswahl über Androids Dokumentauswahl: die Absicht nach <see cref="AndroidDateiplan"/>, die Antwort über
/// <see cref="Nimm"/> aus <c>OnActivityResult</c>.
/// </summary>
internal sealed class AndroidDateiauswahl(WellavikActivity aktivitaet)
{
    /// <summary>Die offenen Anfragen je Weckmarke; statisch, weil die Antwort ohne die Auswahl zurückkommt.</summary>
    static readonly ConcurrentDictionary<int, Action<bool, global::Android.Content.Intent?>> Offen = new();

    public Task<IReadOnlyList<Datei>> OeffneAsync(DateiOeffnenOptionen optionen, CancellationToken abbruch) =>
        Frage<IReadOnlyList<Datei>>(AndroidDateiplan.Oeffnen(optionen), abbruch, [],
            (aufloeser, adressen) => [.. adressen.Select(a => new Inhaltsdatei(aufloeser, a))]);

    /// <summary>
    /// Only the first chosen address is used.
    /// </summary>
    public Task<Datei?> SpeichereAsync(DateiSpeichernOptionen optionen, CancellationToken abbruch) =>
        Frage<Datei?>(AndroidDateiplan.Speichern(optionen), abbruch, null, (aufloeser, adressen) => new Inhaltsdatei(aufloeser, adressen[0]));

    public Task<IReadOnlyList<Ordner>> WaehleOrdnerAsync(OrdnerOptionen optionen, CancellationToken abbruch) =>
        Frage<IReadOnlyList<Ordner>>(AndroidDateiplan.Ordner(optionen), abbruch, [],
            (_, adressen) => [.. adressen.Select(a => new Ordner(new Uri(a.ToString())))]);

    /// <summary>Startet die Auswahl nach dem Plan; abgebrochen oder ohne Wahl liefert sie <paramref name="leer"/>.</summary>
    Task<T> Frage<T>(AndroidDateiplan plan, CancellationToken abbruch, T leer,
        Func<global::Android.Content.ContentResolver, List<global::Android.Net.Uri>, T> ergebnis)
    {
        var absicht = new global::Android.Content.Intent(plan.Aktion);
        if (plan.Typ.Length > 0) absicht.SetType(plan.Typ);
        if (plan.MimeTypen.Count > 0) absicht.PutExtra(global::Android.Content.Intent.ExtraMimeTypes, plan.MimeTypen.ToArray());
        if (plan.Mehrfach) absicht.PutExtra(global::Android.Content.Intent.ExtraAllowMultiple, true);
        if (plan.Titel is not null) absicht.PutExtra(global::Android.Content.Intent.ExtraTitle, plan.Titel);
        if (plan.Oeffnenbar) absicht.AddCategory(global::Android.Content.Intent.CategoryOpenable);
        var aufloeser = aktivitaet.ContentResolver!;
        var fertig = new TaskCompletionSource<T>();
        // The entry is registered before the activity starts, so that the answer can find it.
        int code = AndroidDateiplan.NaechsterCode();
        Offen[code] = (gewaehlt, daten) =>
        {
            var adressen = Adressen(daten);
            fertig.TrySetResult(gewaehlt && adressen.Count > 0 ? ergebnis(aufloeser, adressen) : leer);
        };
        // The reply path and cancellation both remove the entry with TryRemove, so only one of
        // them completes the task. After cancellation a late answer finds nothing.
        var registrierung = abbruch.Register(() => { if (Offen.TryRemove(code, out _)) fertig.TrySetCanceled(abbruch); });
        // The registration is released however the task ends.
        fertig.Task.ContinueWith(_ => registrierung.Dispose(), TaskContinuationOptions.ExecuteSynchronously);
        aktivitaet.StartActivityForResult(absicht, code);
        return fertig.Task;
    }

    /// <summary>Die gewählten Adressen: bei Mehrfachwahl die Einträge des Clips, sonst die Daten der Antwort.</summary>
    static List<global::Android.Net.Uri> Adressen(global::Android.Content.Intent? daten)
    {
        var adressen = new List<global::Android.Net.Uri>();
        // Clip entries take precedence, and entries without an address are skipped. Data is used
        // only when the clip gives no address.
        for (var i = 0; daten?.ClipData is { } clip && i < clip.ItemCount; i++)
            if (clip.GetItemAt(i)?.Uri is { } adresse) adressen.Add(adresse);
        if (adressen.Count == 0 && daten?.Data is { } einzeln) adressen.Add(einzeln);
        return adressen;
    }

    /// <summary>Nimmt die Antwort auf eine eigene Anfrage an; fremde Weckmarken bleiben der Aktivität.</summary>
    public static bool Nimm(int code, global::Android.App.Result ergebnis, global::Android.Content.Intent? daten)
    {
        // Own codes count as handled even when their entry is gone, for example after
        // cancellation.
        if (!AndroidDateiplan.IstEigenerCode(code)) return false;
        if (Offen.TryRemove(code, out var antwort)) antwort(AndroidDateiplan.Gewaehlt((int)ergebnis), daten);
        return true;
    }
}
