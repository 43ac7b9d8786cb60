/*
 * Declares a 3D point source whose Read method takes a caller-supplied Vector3 span and returns an
 * int.
 */
using System;
using System.Numerics;

namespace Ixsarel.Core.Streaming
{
    public interface IDataSource3D
    {
        int Read(Span<Vector3> buffer);
    }
}
