namespace Ixsarel.Core.Math;

/// <summary>Transforms a run of data values to pixels at once.</summary>
public static class SimdCoordinateTransform
{
    public static void TransformCoordinates(ReadOnlySpan<double> src, Span<double> dst, CoordinateCalculator calc)
    {
        for (int i = 0; i < src.Length; i++)
            dst[i] = calc.GetCoordinate(src[i]);
    }
}
