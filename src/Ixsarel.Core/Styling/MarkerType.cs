/*
 * Enumeration of marker shapes; Circle is 0, so it is the default.
 */
namespace Ixsarel.Core.Styling;

public enum MarkerType
{
    Circle,
    Square,
    Triangle,
    Cross,
    Diamond,
    Plus,
    Star,
}
