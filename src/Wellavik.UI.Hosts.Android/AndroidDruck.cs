using Microsoft.Win32.SafeHandles;
using Android.OS;
using Android.Print;
using Wellavik.UI.Dienste;
using Wellavik.UI.Raster;

namespace Wellavik.UI.Hosts.Android;

/// <summary>Der Druck über Androids Druckdienst: Blatt und Name nach <see cref="AndroidDruckplan"/>, die Seiten als PDF.</summary>
internal sealed class AndroidDruck(WellavikActivity aktivitaet)
{
    /// <summary>
    /// Null where no print service is available, which also makes KannDrucken false.
    /// </summary>
    PrintManager? Manager => aktivitaet.GetSystemService(global::Android.Content.Context.PrintService) as PrintManager;

    public bool KannDrucken => Manager is not null;

    /// <summary>Übergibt den Auftrag dem Druckdienst; <see langword="true"/>, sobald seine Seiten geschrieben sind.</summary>
    public Task<bool> DruckeAsync(Druckauftrag auftrag, CancellationToken abbruch)
    {
        ArgumentNullException.ThrowIfNull(auftrag);
        // Without a print service nothing is started and the result is false.
        if (Manager is not { } manager) return Task.FromResult(false);
        var plan = AndroidDruckplan.Plane(auftrag.Einrichtung, auftrag.Titel);
        // Die Maße tragen die Lage schon: ein Querformat noch einmal zu drehen, stellte es wieder hochkant.
        var attribute = new PrintAttributes.Builder()
            .SetMediaSize(new PrintAttributes.MediaSize(plan.Medium, auftrag.Einrichtung.Format.Name, plan.BreiteMils, plan.HoeheMils)).Build();
        var fertig = new TaskCompletionSource<bool>();
        // Cancellation completes the task as cancelled; the registration is released on any
        // outcome.
        var registrierung = abbruch.Register(() => fertig.TrySetCanceled(abbruch));
        fertig.Task.ContinueWith(_ => registrierung.Dispose(), TaskContinuationOptions.ExecuteSynchronously);
        manager.Print(plan.Name, new Dokument(auftrag.Seiten, plan, fertig, abbruch), attribute);
        return fertig.Task;
    }

    /// <summary>Schreibt jede Seite des Auftrags als Bild über ihr ganzes Blatt in das PDF des Druckdienstes.</summary>
    sealed class Dokument(IReadOnlyList<PixelFlaeche> seiten, AndroidDruckplan plan, TaskCompletionSource<bool> fertig, CancellationToken abbruch)
        : PrintDocumentAdapter
    {
        public override void OnLayout(PrintAttributes? alt, PrintAttributes? neu, CancellationSignal? signal, LayoutResultCallback? rueckruf, Bundle? extras)
        {
            // The page count is reported as changed on every layout.
            if (abbruch.IsCancellationRequested) rueckruf?.OnLayoutCancelled();
            else rueckruf?.OnLayoutFinished(new PrintDocumentInfo.Builder(plan.Name).SetPageCount(seiten.Count).Build(), true);
        }

        public override void OnWrite(PageRange[]? bereiche, ParcelFileDescriptor? ziel, CancellationSignal? signal, WriteResultCallback? rueckruf)
        {
            var pdf = new global::Android.Graphics.Pdf.PdfDocument();
            try
            {
                // Mils are thousandths of an inch, and a point is 1/72 inch. An 8268-mil width
                // gives 8268 × 72 / 1000 = 595 points after integer division.
                int breite = plan.BreiteMils * 72 / 1000, hoehe = plan.HoeheMils * 72 / 1000;   // Punkte
                for (int i = 0; i < seiten.Count; i++)
                {
                    var flaeche = seiten[i];
                    var seite = pdf.StartPage(new global::Android.Graphics.Pdf.PdfDocument.PageInfo.Builder(breite, hoehe, i + 1).Create());
                    // Each page bitmap is stretched over the whole sheet, whatever its aspect
                    // ratio.
                    var bild = global::Android.Graphics.Bitmap.CreateBitmap(Array.ConvertAll(flaeche.Pixel, Gerade),
                        flaeche.Breite, flaeche.Hoehe, global::Android.Graphics.Bitmap.Config.Argb8888);
                    seite.Canvas.DrawBitmap(bild, null, new global::Android.Graphics.Rect(0, 0, breite, hoehe), null);
                    pdf.FinishPage(seite);
                }
                // The handle is not owned, so disposing the stream leaves the descriptor to the
                // ParcelFileDescriptor.
                using (var aus = new FileStream(new SafeFileHandle(ziel!.Fd, false), FileAccess.Write)) pdf.WriteTo(aus);
                pdf.Close();
                // All pages are always reported as written, whatever ranges were requested.
                rueckruf?.OnWriteFinished([PageRange.AllPages]);
                // The first outcome wins, so a later OnFinish with false leaves true standing.
                fertig.TrySetResult(true);
            }
            catch (Exception e)
            {
                pdf.Close();
                rueckruf?.OnWriteFailed(e.Message);
                fertig.TrySetException(e);
            }
        }

        /// <summary>Ohne geschriebene Seiten, etwa wenn der Nutzer den Druckdialog verlässt, endet der Auftrag mit <see langword="false"/>.</summary>
        public override void OnFinish() => fertig.TrySetResult(false);

        /// <summary>Ein vormultiplizierter Bildpunkt als gerade ARGB-Farbe, wie Android sie für ein Bitmap nimmt.</summary>
        static int Gerade(uint p)
        {
            uint a = p >> 24;
            // Undoes the premultiplication: channel × 255 / alpha. Alpha 128 with a channel of 64
            // gives 127. Fully transparent pixels become 0.
            uint Kanal(int schiebe) => a == 0 ? 0 : (p >> schiebe & 0xFF) * 255 / a << schiebe;
            return (int)(a << 24 | Kanal(16) | Kanal(8) | Kanal(0));
        }
    }
}
