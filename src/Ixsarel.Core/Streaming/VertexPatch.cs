namespace Ixsarel.Core.Streaming;

/// <summary>The new floats of one vertex, to be written at VertexIndex of the vertex buffer.</summary>
public readonly record struct VertexPatch(int VertexIndex, float[] Data);
