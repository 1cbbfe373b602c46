namespace Wellavik.UI;

/// <summary>Ein Rand in geräteunabhängigen Pixeln.</summary>
public readonly record struct Thickness(double Left, double Top, double Right, double Bottom);
