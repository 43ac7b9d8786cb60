namespace Ixsarel.Core.Extensions;

/// <summary>
/// Licensing tier that gates access to Pro+ extensions.
/// </summary>
public enum ExtensionTier
{
    /// <summary>
    /// Implicit values run 0 to 3 in declared order, so reordering or inserting members changes
    /// them.
    /// </summary>
    Community,
    Pro,
    Enterprise,
    Vertical,    // Vertical feature pack
}
