using System;
using System.Collections.Generic;

namespace Ixsarel.Core.Extensions.Features;

/// <summary>
/// Provides feature flag and capability gating for the extension system.
/// Features can be queried at runtime to determine which extensions
/// are available given the current license tier and environment.
/// </summary>
public interface IFeatureProvider : IIxsarelExtension, IDisposable
{
    /// <summary>Check whether a specific feature is available at the current tier.</summary>
    FeatureState GetFeatureState(string featureKey);

    /// <summary>Gets all features and their availability states.</summary>
    IReadOnlyList<FeatureDescriptor> GetAllFeatures();

    /// <summary>Gets features available at a given tier.</summary>
    IReadOnlyList<FeatureDescriptor> GetFeaturesByTier(ExtensionTier tier);

    /// <summary>Raised when feature availability changes.</summary>
    event Action<string, FeatureState>? FeatureStateChanged;
}

/// <summary>States a feature can be in.</summary>
public enum FeatureState
{
    /// <summary>Feature availability not yet determined.</summary>
    Unknown,
    /// <summary>Feature is available at the current tier.</summary>
    Available,
    /// <summary>Feature requires a license upgrade.</summary>
    RequiresUpgrade,
    /// <summary>Feature is known but disabled by configuration.</summary>
    Disabled,
    /// <summary>Feature is not installed.</summary>
    NotInstalled,
}
