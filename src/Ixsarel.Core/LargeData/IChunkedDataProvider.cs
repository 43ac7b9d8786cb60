/*
 * A contract for disposable providers that initialize asynchronously and then load chunks by
 * index, optionally at another detail level, with cancellation support.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixsarel.Core.Metadata;

namespace Ixsarel.Core.LargeData;

public interface IChunkedDataProvider<T> : IDisposable
{
    DatasetMetadata Metadata { get; }
    long TotalRecordCount { get; }
    int ChunkSize { get; }
    int LevelOfDetailCount { get; }
    Task InitializeAsync(CancellationToken ct = default);
    Task<DataChunk<T>> LoadChunkAsync(long chunkIndex, int levelOfDetail = 0, CancellationToken ct = default);
    long GetChunkCount(int levelOfDetail = 0);
}
