// Steht für Android: Android.Graphics — Farben, Rechtecke, Einzüge, Bitmaps, eine Leinwand, die Bitmaps festhält,
// und ein PdfDocument, das sie in eine PDF-Datei schreibt.
using System.Globalization;
using System.IO.Compression;
using System.Text;

namespace Android.Graphics
{
    public readonly record struct Color(int ToArgb)
    {
        public static Color Transparent => new(0);
    }

    public class Rect(int left, int top, int right, int bottom) : Java.Lang.Object
    {
        public Rect() : this(0, 0, 0, 0) { }
        public int Left { get; set; } = left;
        public int Top { get; set; } = top;
        public int Right { get; set; } = right;
        public int Bottom { get; set; } = bottom;
    }

    public sealed class Insets(int left, int top, int right, int bottom) : Java.Lang.Object
    {
        public int Left => left;
        public int Top => top;
        public int Right => right;
        public int Bottom => bottom;
    }

    public enum Format { Rgba8888 = 1 }

    /// <summary>Bildpunkte als ARGB, nicht vormultipliziert.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        Bitmap(int[] farben, int breite, int hoehe) => (Pixel, Width, Height) = (farben, breite, hoehe);

        internal int[] Pixel { get; }
        public int Width { get; }
        public int Height { get; }

        public static Bitmap CreateBitmap(int[] colors, int width, int height, Config? config)
        {
            if (colors.Length < width * height) throw new ArgumentException("Too few colours.", nameof(colors));
            return new((int[])colors.Clone(), width, height);
        }

        public sealed class Config : Java.Lang.Object
        {
            public static Config Argb8888 { get; } = new();
        }
    }

    public class Paint : Java.Lang.Object { }

    /// <summary>Hält die auf sie gezeichneten Bitmaps fest, in Seitenkoordinaten.</summary>
    public class Canvas : Java.Lang.Object
    {
        internal List<(Bitmap Bild, Rect Ziel)> Bilder { get; } = [];

        /// <summary>
        /// Source rectangle and paint are ignored and nothing is drawn: the bitmap and target are
        /// only recorded for WriteTo, whereas Android scales the source part of the bitmap into the
        /// target with the paint.
        /// </summary>
        public void DrawBitmap(Bitmap bitmap, Rect? src, Rect dst, Paint? paint) => Bilder.Add((bitmap, dst));
    }
}

namespace Android.Graphics.Pdf
{
    public class PdfDocument : Java.Lang.Object
    {
        readonly List<Page> _seiten = [];

        /// <summary>
        /// Several pages may be open at once here; Android throws IllegalStateException if a page
        /// is started before the current one is finished.
        /// </summary>
        public Page StartPage(PageInfo pageInfo) => new(pageInfo);
        public void FinishPage(Page page) => _seiten.Add(page);
        /// <summary>
        /// Only empties the page list, so a later WriteTo writes a document without pages; Android
        /// throws IllegalStateException once the document is closed.
        /// </summary>
        public void Close() => _seiten.Clear();

        /// <summary>Schreibt die fertigen Seiten, jede Bitmap als Bild.</summary>
        public void WriteTo(Stream output)
        {
            List<byte[]> objekte = [[], []];   // 1 Katalog, 2 Seitenbaum
            var kinder = new StringBuilder();
            foreach (var seite in _seiten)
            {
                var inhalt = new StringBuilder();
                var bilder = new StringBuilder();
                foreach (var (bild, ziel) in seite.Canvas.Bilder)
                {
                    objekte.Add(Bild(bild));
                    int n = objekte.Count;
                    bilder.Append($"/Im{n} {n} 0 R ");
                    inhalt.Append(CultureInfo.InvariantCulture, $"q {ziel.Right - ziel.Left} 0 0 {ziel.Bottom - ziel.Top} {ziel.Left} {seite.Info.PageHeight - ziel.Bottom} cm /Im{n} Do Q\n");
                }
                objekte.Add(Strom("", Encoding.ASCII.GetBytes(inhalt.ToString())));
                int strom = objekte.Count;
                objekte.Add(Encoding.ASCII.GetBytes($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {seite.Info.PageWidth} {seite.Info.PageHeight}] /Resources << /XObject << {bilder}>> >> /Contents {strom} 0 R >>"));
                kinder.Append($"{objekte.Count} 0 R ");
            }
            objekte[0] = "<< /Type /Catalog /Pages 2 0 R >>"u8.ToArray();
            objekte[1] = Encoding.ASCII.GetBytes($"<< /Type /Pages /Kids [{kinder}] /Count {_seiten.Count} >>");

            var pdf = new MemoryStream();
            void Schreibe(string s) => pdf.Write(Encoding.ASCII.GetBytes(s));
            Schreibe("%PDF-1.4\n");
            var lagen = new List<long>();
            for (int i = 0; i < objekte.Count; i++)
            {
                lagen.Add(pdf.Position);
                Schreibe($"{i + 1} 0 obj\n");
                pdf.Write(objekte[i]);
                Schreibe("\nendobj\n");
            }
            long xref = pdf.Position;
            Schreibe($"xref\n0 {objekte.Count + 1}\n0000000000 65535 f \n");
            foreach (var lage in lagen) Schreibe($"{lage:D10} 00000 n \n");
            Schreibe($"trailer\n<< /Size {objekte.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            pdf.Position = 0;
            pdf.CopyTo(output);
        }

        /// <summary>Die Bitmap als RGB-Bild, mit ihrem Alpha über die weiße Seite gezeichnet.</summary>
        static byte[] Bild(Bitmap b)
        {
            var rgb = new byte[b.Width * b.Height * 3];
            for (int i = 0; i < b.Width * b.Height; i++)
            {
                int p = b.Pixel[i], a = p >>> 24;
                byte Weiss(int kanal) => (byte)(((p >> kanal & 0xFF) * a + 255 * (255 - a) + 127) / 255);
                (rgb[3 * i], rgb[3 * i + 1], rgb[3 * i + 2]) = (Weiss(16), Weiss(8), Weiss(0));
            }
            var gepackt = new MemoryStream();
            using (var z = new ZLibStream(gepackt, CompressionLevel.Fastest, true)) z.Write(rgb);
            return Strom($"/Type /XObject /Subtype /Image /Width {b.Width} /Height {b.Height} /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /FlateDecode ", gepackt.ToArray());
        }

        static byte[] Strom(string eintraege, byte[] daten) =>
            [.. Encoding.ASCII.GetBytes($"<< {eintraege}/Length {daten.Length} >>\nstream\n"), .. daten, .. "\nendstream"u8];

        public class Page : Java.Lang.Object
        {
            internal Page(PageInfo info) => Info = info;
            public PageInfo Info { get; }
            public Canvas Canvas { get; } = new();
        }

        /// <summary>Die Größe einer Seite in PostScript-Punkten.</summary>
        public class PageInfo : Java.Lang.Object
        {
            PageInfo(int breite, int hoehe) => (PageWidth, PageHeight) = (breite, hoehe);

            public int PageWidth { get; }
            public int PageHeight { get; }

            public class Builder : Java.Lang.Object
            {
                readonly PageInfo _seite;
                /// <summary>
                /// The page number is discarded; Android keeps it in the page info.
                /// </summary>
                public Builder(int pageWidth, int pageHeight, int pageNumber) => _seite = new(pageWidth, pageHeight);
                public PageInfo Create() => _seite;
            }
        }
    }
}
