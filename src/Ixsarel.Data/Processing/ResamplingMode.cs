namespace Ixsarel.Data.Processing;

/// <summary>
/// Holds the same names and values as the enum in Ixsarel.Data.Resampling; DataResampler takes that
/// enum, not this one.
/// </summary>
public enum ResamplingMode
{
    /// <summary>No resampling — plot all data points as-is.</summary>
    None = 0,
    
    /// <summary>
    /// MinMax resampling. Preserves the visual shape of high-frequency data bursts by keeping 
    /// both the minimum and maximum value per bucket.
    /// </summary>
    MinMax = 1,
    
    /// <summary>
    /// Largest-Triangle-Three-Buckets (LTTB) downsampling. Produces visually accurate 
    /// downsampling by selecting points that form the largest triangles with adjacent buckets.
    /// </summary>
    LargestTriangleThreeBuckets = 2,
    
    /// <summary>
    /// Averaging. Groups points into buckets and calculates their average X and Y coordinates.
    /// </summary>
    Average = 3,
}
