/*
 * Immutable RGBA colour built from byte channels, with factories for RGB, ARGB and hex text;
 * ToString writes the same #AARRGGBB form that FromHex reads in its eight-digit case.
 */
namespace Ixsarel.Core.Primitives;

public readonly struct ChartColor
{
    public ChartColor(byte r, byte g, byte b, byte a = 255)
    {
        R = r;
        G = g;
        B = b;
        A = a;
    }

    public byte R { get; }
    public byte G { get; }
    public byte B { get; }
    public byte A { get; }

    public static ChartColor FromRgb(byte r, byte g, byte b) => new(r, g, b, 255);

    /// <summary>
    /// Takes alpha first, unlike the constructor, which takes it last.
    /// </summary>
    public static ChartColor FromArgb(byte a, byte r, byte g, byte b) => new(r, g, b, a);

    public static ChartColor FromHex(string hex)
    {
        var span = hex.AsSpan();
        if (span.Length > 0 && span[0] == '#')
        {
            span = span[1..];
        }

        // Six digits are read as RRGGBB with alpha 255, and eight as AARRGGBB, so "#80FF0000"
        // gives A=0x80, R=0xFF, G=0, B=0; other lengths throw ArgumentException, and non-hex
        // characters fail inside Convert.ToByte.
        return span.Length switch
        {
            6 => new ChartColor(
                Convert.ToByte(span[..2].ToString(), 16),
                Convert.ToByte(span[2..4].ToString(), 16),
                Convert.ToByte(span[4..6].ToString(), 16),
                255),
            8 => new ChartColor(
                Convert.ToByte(span[2..4].ToString(), 16),
                Convert.ToByte(span[4..6].ToString(), 16),
                Convert.ToByte(span[6..8].ToString(), 16),
                Convert.ToByte(span[..2].ToString(), 16)),
            _ => throw new ArgumentException($"Invalid hex color: {hex}", nameof(hex)),
        };
    }

    public static ChartColor Transparent => new(0, 0, 0, 0);
    public static ChartColor Black => new(0, 0, 0, 255);
    public static ChartColor White => new(255, 255, 255, 255);

    public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
}
