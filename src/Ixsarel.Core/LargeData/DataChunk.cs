namespace Ixsarel.Core.LargeData;

/// <summary>
/// Represents a single chunk of data within a streaming or chunked dataset.
/// </summary>
/// <typeparam name="T">Element type.</typeparam>
public sealed class DataChunk<T>
{
    /// <summary>
    /// Gets the chunk data as a read-only memory span.
    /// </summary>
    public required ReadOnlyMemory<T> Data { get; init; }

    /// <summary>
    /// Gets the chunk's zero-based index within the total dataset.
    /// </summary>
    public required long ChunkIndex { get; init; }

    /// <summary>
    /// Gets the total number of chunks in the dataset (if known).
    /// </summary>
    public long TotalChunkCount { get; init; }

    /// <summary>
    /// Gets the byte offset of this chunk within the source stream.
    /// </summary>
    public long SourceOffset { get; init; }

    /// <summary>
    /// Gets the level-of-detail level this chunk was decimated at (0 = full detail).
    /// </summary>
    public int LevelOfDetail { get; init; }

    /// <summary>
    /// Gets the number of data items before decimation (if known).
    /// </summary>
    public long SourceRecordCount { get; init; }

    /// <summary>
    /// Gets the number of elements in this chunk.
    /// </summary>
    public int Count => Data.Length;
}
