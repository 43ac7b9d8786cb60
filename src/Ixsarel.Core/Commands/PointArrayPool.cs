/*
 * Rents Vec2 and double arrays from the shared ArrayPool. These arrays may be longer than
 * requested and, since they are returned uncleared, may hold old values, so callers must track how
 * much they use. Returning null does nothing.
 */
using System.Buffers;
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Commands
{
    public static class PointArrayPool
    {
        public static Vec2[] RentPoints(int minimumLength)
            => ArrayPool<Vec2>.Shared.Rent(minimumLength);

        public static void ReturnPoints(Vec2[]? array)
        {
            if (array is not null)
                ArrayPool<Vec2>.Shared.Return(array, clearArray: false);
        }

        public static double[] RentDoubles(int minimumLength)
            => ArrayPool<double>.Shared.Rent(minimumLength);

        public static void ReturnDoubles(double[]? array)
        {
            if (array is not null)
                ArrayPool<double>.Shared.Return(array, clearArray: false);
        }
    }
}
