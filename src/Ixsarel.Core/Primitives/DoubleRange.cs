namespace Ixsarel.Core.Primitives;

/// <summary>A closed range of data values.</summary>
public readonly struct DoubleRange
{
    public DoubleRange(double min, double max)
    {
        Min = min;
        Max = max;
    }

    public double Min { get; }
    public double Max { get; }
    public double Diff => Max - Min;

    /// <summary>
    /// Only a range with Max above Min is valid: the empty range, an inverted one and a single
    /// point are not.
    /// </summary>
    public bool IsValid => Max > Min;

    public static DoubleRange Empty => default;

    /// <summary>Pads each side by fraction times Diff.</summary>
    public DoubleRange GrowBy(double fraction)
    {
        double pad = Diff * fraction;
        return new DoubleRange(Min - pad, Max + pad);
    }
}
