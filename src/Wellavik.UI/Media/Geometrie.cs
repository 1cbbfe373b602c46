namespace Wellavik.UI.Media;

/// <summary>Ein Punkt in geräteunabhängigen Pixeln.</summary>
public readonly record struct Point(double X, double Y);

/// <summary>Eine Größe in geräteunabhängigen Pixeln.</summary>
public readonly record struct Size(double Width, double Height);

/// <summary>Ein Rechteck in geräteunabhängigen Pixeln.</summary>
public readonly record struct Rect(double X, double Y, double Width, double Height)
{
    public double Right => X + Width;
    public double Bottom => Y + Height;
    public bool IsEmpty => !(Width > 0 && Height > 0);
    public bool Contains(Point p) => !IsEmpty && p.X >= X && p.X < Right && p.Y >= Y && p.Y < Bottom;
}

/// <summary>Eine Farbe mit Deckkraft.</summary>
public readonly record struct Color(byte A, byte R, byte G, byte B)
{
    /// <summary>Eine deckende Farbe.</summary>
    public static Color FromRgb(byte r, byte g, byte b) => new(255, r, g, b);
}
