// Steht für Android: Android.Print — ein Druckdienst, dessen Spooler einen Dokumentadapter über den Looper laufen und
// das Dokument in eine PDF-Datei schreiben lässt.
using Android.OS;

namespace Android.Print;

public class PrintManager : Java.Lang.Object
{
    /// <summary>Stellvertreter: der Ordner, in den der Spooler die Dokumente schreibt.</summary>
    public static string Ordner { get; set; } = Path.Combine(Path.GetTempPath(), "wellavik-druck");

    public IList<PrintJob> PrintJobs { get; } = new List<PrintJob>();

    /// <summary>Legt das Dokument an, schreibt alle seine Seiten und beendet es, über den Looper, wie es der Druckdialog täte.</summary>
    public PrintJob Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes? attributes)
    {
        var auftrag = new PrintJob(new PrintJobInfo(printJobName, attributes),
            Path.Combine(Ordner, $"{PrintJobs.Count + 1}-{string.Join("_", printJobName.Split(Path.GetInvalidFileNameChars()))}.pdf"));
        PrintJobs.Add(auftrag);
        // Unlike Android, no print dialog appears; the adapter runs at the next looper pass and
        // its output goes straight into the job's PDF file.
        Looper.MainLooper!.Stelle(() =>
        {
            var signal = new CancellationSignal();
            documentAdapter.OnStart();
            documentAdapter.OnLayout(null, attributes, signal, new PrintDocumentAdapter.LayoutResultCallback((info, _) =>
            {
                Directory.CreateDirectory(Ordner);
                var ziel = new ParcelFileDescriptor(File.Create(auftrag.Datei));
                documentAdapter.OnWrite([PageRange.AllPages], ziel, signal, new PrintDocumentAdapter.WriteResultCallback(() =>
                {
                    ziel.Close();
                    Looper.MainLooper!.Stelle(documentAdapter.OnFinish);   // wie auf Android, in einer späteren Nachricht
                }));
            }, documentAdapter.OnFinish), null);
        });
        return auftrag;
    }
}

public class PrintJob : Java.Lang.Object
{
    internal PrintJob(PrintJobInfo info, string datei) => (Info, Datei) = (info, datei);

    public PrintJobInfo Info { get; }
    /// <summary>Stellvertreter: die PDF-Datei des Auftrags.</summary>
    public string Datei { get; }
}

public class PrintJobInfo(string label, PrintAttributes? attributes) : Java.Lang.Object
{
    public string Label => label;
    public PrintAttributes? Attributes => attributes;
}

public class PrintAttributes : Java.Lang.Object
{
    MediaSize? _medium;

    public MediaSize? GetMediaSize() => _medium;

    public class Builder : Java.Lang.Object
    {
        readonly PrintAttributes _attribute = new();
        public Builder SetMediaSize(MediaSize mediaSize) { _attribute._medium = mediaSize; return this; }
        public PrintAttributes Build() => _attribute;
    }

    /// <summary>Ein Papierformat in Tausendstel Zoll.</summary>
    public class MediaSize(string id, string label, int widthMils, int heightMils) : Java.Lang.Object
    {
        public string Id => id;
        public string Label => label;
        public int WidthMils => widthMils;
        public int HeightMils => heightMils;
    }
}

public abstract class PrintDocumentAdapter : Java.Lang.Object
{
    public virtual void OnStart() { }
    public abstract void OnLayout(PrintAttributes? oldAttributes, PrintAttributes? newAttributes, CancellationSignal? cancellationSignal, LayoutResultCallback? callback, Bundle? extras);
    public abstract void OnWrite(PageRange[]? pages, ParcelFileDescriptor? destination, CancellationSignal? cancellationSignal, WriteResultCallback? callback);
    public virtual void OnFinish() { }

    public class LayoutResultCallback : Java.Lang.Object
    {
        readonly Action<PrintDocumentInfo?, bool> _fertig;
        readonly System.Action _fehler;

        internal LayoutResultCallback(Action<PrintDocumentInfo?, bool> fertig, System.Action fehler) => (_fertig, _fehler) = (fertig, fehler);

        public virtual void OnLayoutFinished(PrintDocumentInfo? info, bool changed) => _fertig(info, changed);
        public virtual void OnLayoutCancelled() => _fehler();
    }

    public class WriteResultCallback : Java.Lang.Object
    {
        readonly System.Action _fertig;

        internal WriteResultCallback(System.Action fertig) => _fertig = fertig;

        public virtual void OnWriteFinished(PageRange[]? pages) => _fertig();
        /// <summary>
        /// Handled exactly like success here, closing the file and posting OnFinish; on Android a
        /// failed write fails the print job.
        /// </summary>
        public virtual void OnWriteFailed(string? error) => _fertig();
    }
}

public class PrintDocumentInfo : Java.Lang.Object
{
    public class Builder : Java.Lang.Object
    {
        /// <summary>
        /// The name and page count are dropped here; Android's builder keeps both for the built
        /// PrintDocumentInfo.
        /// </summary>
        public Builder(string name) { }
        public Builder SetPageCount(int pageCount) => this;
        public PrintDocumentInfo Build() => new();
    }
}

public class PageRange : Java.Lang.Object
{
    /// <summary>
    /// Ignores start and end, which Android keeps as the bounds of the range.
    /// </summary>
    public PageRange(int start, int end) { }
    public static PageRange AllPages { get; } = new(0, int.MaxValue);
}
