// Steht für Android: Android.Content und seine Nachbarn — Kontexte, Intents, die Zwischenablage, ein Content-Resolver über
// Dateien in einem Ordner, Ressourcen, Einstellungen und URIs.
using Android.Content.Res;
using Android.Print;
using Android.Views.Accessibility;
using Android.Views.InputMethods;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ClipboardService = "clipboard";
        public const string AccessibilityService = "accessibility";
        public const string InputMethodService = "input_method";
        public const string PrintService = "print";

        /// <summary>Die Systemdienste, je einer für den ganzen Stellvertreter.</summary>
        static readonly Dictionary<string, Java.Lang.Object> Dienste = new()
        {
            [ClipboardService] = new ClipboardManager(),
            [AccessibilityService] = new AccessibilityManager(),
            [InputMethodService] = new InputMethodManager(),
            [PrintService] = new PrintManager(),
        };

        public Java.Lang.Object? GetSystemService(string name) => Dienste.GetValueOrDefault(name);
        /// <summary>
        /// Derived from the namespace of the runtime type, lowercased; Android returns the package
        /// name declared for the app.
        /// </summary>
        public string? PackageName => GetType().Namespace?.ToLowerInvariant();
        public Resources? Resources { get; } = new();
        public ContentResolver? ContentResolver { get; } = new();
        /// <summary>
        /// Throws for every id; Android returns the colour resource with that id.
        /// </summary>
        public int GetColor(int id) => throw new PlatformNotSupportedException("System colours need API 31.");
    }

    public class Intent(string? action) : Java.Lang.Object
    {
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionCreateDocument = "android.intent.action.CREATE_DOCUMENT";
        public const string ActionOpenDocumentTree = "android.intent.action.OPEN_DOCUMENT_TREE";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        readonly Dictionary<string, object> _extras = [];

        public Intent() : this(null) { }

        public string? Action => action;
        public string? Type { get; private set; }
        public ICollection<string> Categories { get; } = new List<string>();
        public Android.Net.Uri? Data { get; private set; }
        public ClipData? ClipData { get; set; }

        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent SetType(string? type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri? data) { Data = data; return this; }
        public Intent PutExtra(string name, string[]? value) { _extras[name] = value!; return this; }
        public Intent PutExtra(string name, bool value) { _extras[name] = value; return this; }
        public Intent PutExtra(string name, string? value) { _extras[name] = value!; return this; }
        public string? GetStringExtra(string name) => _extras.GetValueOrDefault(name) as string;
    }

    public enum TrimMemory { UiHidden = 20, Moderate = 60 }

    /// <summary>Liest und schreibt <c>content://authority/path</c> als die Datei <c>Ordner/authority/path</c>.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>Stellvertreter: der Ordner, der die Inhalte hält.</summary>
        public static string Ordner { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "wellavik-inhalte");

        /// <summary>Stellvertreter: die Datei hinter einer Content-URI.</summary>
        public static string Pfad(Android.Net.Uri uri)
        {
            var adresse = new System.Uri(uri.ToString());
            if (adresse.Scheme != "content") throw new FileNotFoundException("No content URI: " + uri);
            return System.IO.Path.Combine(Ordner, adresse.Authority, System.Uri.UnescapeDataString(adresse.AbsolutePath.TrimStart('/')));
        }

        public Stream? OpenInputStream(Android.Net.Uri uri) => File.OpenRead(Pfad(uri));

        public Stream? OpenOutputStream(Android.Net.Uri uri)
        {
            var pfad = Pfad(uri);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(pfad)!);
            return File.Create(pfad);
        }
    }

    public class ClipboardManager : Java.Lang.Object
    {
        public ClipData? PrimaryClip { get; set; }
    }

    public class ClipDescription : Java.Lang.Object
    {
        readonly string[] _typen;
        /// <summary>
        /// The label is discarded; Android keeps it and returns it from getLabel.
        /// </summary>
        public ClipDescription(string? label, string[] mimeTypes) => _typen = mimeTypes;
        public int MimeTypeCount => _typen.Length;
        public string? GetMimeType(int index) => _typen[index];
    }

    public class ClipData : Java.Lang.Object
    {
        readonly List<Item> _eintraege = [];

        public ClipData(string? label, string[] mimeTypes, Item item) : this(new ClipDescription(label, mimeTypes), item) { }

        /// <summary>
        /// The description is discarded once the item is stored; Android keeps it for
        /// getDescription.
        /// </summary>
        public ClipData(ClipDescription description, Item item) => _eintraege.Add(item);

        public static ClipData NewPlainText(string? label, string? text) => new(label, ["text/plain"], new Item(text));

        public int ItemCount => _eintraege.Count;
        public Item? GetItemAt(int index) => _eintraege[index];
        public void AddItem(Item item) => _eintraege.Add(item);

        public class Item : Java.Lang.Object
        {
            public Item(string? text) => Text = text;
            public Item(Android.Net.Uri? uri) => Uri = uri;

            public string? Text { get; }
            public string? HtmlText { get; init; }
            public Android.Net.Uri? Uri { get; }
            /// <summary>
            /// A URI comes back as its string; Android first tries to open it and read its content
            /// as text.
            /// </summary>
            public string? CoerceToText(Context? context) => Text ?? HtmlText ?? Uri?.ToString();
        }
    }
}

namespace Android.Content.Res
{
    [Flags]
    public enum UiMode { TypeNormal = 0x1, NightNo = 0x10, NightYes = 0x20 }

    public class Configuration : Java.Lang.Object
    {
        public UiMode UiMode { get; set; } = UiMode.TypeNormal | UiMode.NightNo;
    }

    /// <summary>Ein Telefonbildschirm von 720 × 1280 Bildpunkten bei Dichte 2, wenn nichts anderes gesetzt ist.</summary>
    public class Resources : Java.Lang.Object
    {
        public Configuration? Configuration { get; } = new();
        public Android.Util.DisplayMetrics? DisplayMetrics { get; } = new();
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2f;
        public int WidthPixels { get; set; } = 720;
        public int HeightPixels { get; set; } = 1280;
    }
}

namespace Android.Provider
{
    public class Settings : Java.Lang.Object
    {
        public class Global : Java.Lang.Object
        {
            static readonly Dictionary<string, float> Werte = [];

            public static float GetFloat(Android.Content.ContentResolver? cr, string? name, float def) =>
                name is not null && Werte.TryGetValue(name, out var wert) ? wert : def;

            /// <summary>
            /// Always stores the value and returns true, even for a null name; on Android only apps
            /// allowed to write secure settings may change global settings, others get a
            /// SecurityException.
            /// </summary>
            public static bool PutFloat(Android.Content.ContentResolver? cr, string? name, float value)
            {
                Werte[name ?? ""] = value;
                return true;
            }
        }
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string _text;
        Uri(string text) => _text = text;

        /// <summary>
        /// A null string gives null here; Android throws NullPointerException.
        /// </summary>
        public static Uri? Parse(string? uriString) => uriString is null ? null : new Uri(uriString);

        public string? Scheme => _text.IndexOf(':') is > 0 and var i ? _text[..i] : null;
        /// <summary>
        /// Only absolute URIs give a segment here; Android also parses relative ones, so a bare
        /// path such as a/b yields b.
        /// </summary>
        public string? LastPathSegment => System.Uri.TryCreate(_text, UriKind.Absolute, out var u)
            ? u.Segments.LastOrDefault()?.TrimEnd('/') is { Length: > 0 } s ? System.Uri.UnescapeDataString(s) : null : null;
        public override string ToString() => _text;
    }
}
