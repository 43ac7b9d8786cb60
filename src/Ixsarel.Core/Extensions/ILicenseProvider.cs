namespace Ixsarel.Core.Extensions;

/// <summary>
/// Validates license entitlements for Pro+ extensions and vertical packs.
/// </summary>
public interface ILicenseProvider
{
    /// <summary>
    /// Returns true when the current license permits loading an extension
    /// with the given descriptor.
    /// </summary>
    bool IsExtensionLicensed(ExtensionDescriptor descriptor);

    /// <summary>
    /// Returns true when the current license entitles the specified feature.
    /// </summary>
    bool IsFeatureEnabled(string featureKey);

    /// <summary>
    /// Returns true when the vertical pack identified by packId is licensed.
    /// </summary>
    bool IsVerticalPackEnabled(string packId);

    /// <summary>True when a license is active.</summary>
    bool IsActive { get; }
}
