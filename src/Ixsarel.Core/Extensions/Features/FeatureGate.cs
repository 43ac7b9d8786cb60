using System;
using System.Collections.Generic;

namespace Ixsarel.Core.Extensions.Features;

/// <summary>
/// Convenience utility for querying feature availability across all registered
/// feature providers in an IExtensionRegistry. Aggregates results from all
/// IFeatureProvider instances.
/// </summary>
public static class FeatureGate
{
    /// <summary>
    /// Checks whether a feature is available from any registered provider.
    /// Returns true only if at least one provider reports Available.
    /// </summary>
    public static bool IsAvailable(IExtensionRegistry registry, string featureKey)
    {
        ArgumentNullException.ThrowIfNull(registry);
        // Only null is rejected here; an empty key reaches the providers, and
        // CommunityFeatureProvider throws on it.
        ArgumentNullException.ThrowIfNull(featureKey);

        IReadOnlyList<IFeatureProvider> providers = registry.GetAll<IFeatureProvider>();
        for (int i = 0; i < providers.Count; i++)
        {
            // Stops at the first Available; later providers are not queried.
            if (providers[i].GetFeatureState(featureKey) == FeatureState.Available)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Gets the consensus state of a feature across all feature providers.
    /// Returns Available if any provider says so; otherwise the last non-Unknown state found.
    /// </summary>
    public static FeatureState GetState(IExtensionRegistry registry, string featureKey)
    {
        ArgumentNullException.ThrowIfNull(registry);
        ArgumentNullException.ThrowIfNull(featureKey);

        IReadOnlyList<IFeatureProvider> providers = registry.GetAll<IFeatureProvider>();
        // Stays Unknown when there are no providers or all report Unknown.
        FeatureState result = FeatureState.Unknown;
        for (int i = 0; i < providers.Count; i++)
        {
            FeatureState state = providers[i].GetFeatureState(featureKey);
            if (state == FeatureState.Available)
                return FeatureState.Available;
            // Later providers overwrite earlier non-Unknown answers, so with two differing
            // non-Available states the result depends on registry order.
            if (state != FeatureState.Unknown)
                result = state;
        }
        return result;
    }

    /// <summary>
    /// Gets all features from all providers, deduplicated by key.
    /// </summary>
    public static IReadOnlyList<FeatureDescriptor> GetAllFeatures(IExtensionRegistry registry)
    {
        ArgumentNullException.ThrowIfNull(registry);

        IReadOnlyList<IFeatureProvider> providers = registry.GetAll<IFeatureProvider>();
        // Ordinal comparison keeps keys that differ only in case as separate entries, while
        // CommunityFeatureProvider matches keys ignoring case.
        HashSet<string> seen = new(StringComparer.Ordinal);
        List<FeatureDescriptor> result = [];
        for (int i = 0; i < providers.Count; i++)
        {
            IReadOnlyList<FeatureDescriptor> features = providers[i].GetAllFeatures();
            for (int j = 0; j < features.Count; j++)
            {
                // When several providers offer a key, the first provider's descriptor is kept.
                if (seen.Add(features[j].Key))
                    result.Add(features[j]);
            }
        }
        return result;
    }
}
