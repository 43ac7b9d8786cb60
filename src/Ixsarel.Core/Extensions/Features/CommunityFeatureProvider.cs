/*
 * Serves a fixed catalog of 21 features, 14 at Pro tier and 7 at Enterprise, built once when the
 * class is first used. State queries look keys up in a case-insensitive map built from that
 * catalog: every recognized key reports RequiresUpgrade and every other non-empty key reports
 * Unknown, so no key is ever reported Available. Initialization, shutdown and the state-change
 * event do nothing, and Dispose only records a flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixsarel.Core.Extensions.Features;

/// <summary>
/// Community-edition feature provider. Reports the complete feature catalog
/// but marks all premium features as requiring an upgrade.
/// No license gating is applied -- this is a catalog provider only.
/// </summary>
public sealed class CommunityFeatureProvider : IFeatureProvider
{
    /// <summary>Extension descriptor identifying this community feature catalog.</summary>
    public ExtensionDescriptor Descriptor { get; } = new()
    {
        Id = "com.lanrinia.ixsarel.community.features",
        Name = "Community Feature Catalog",
        Description = "Reports premium feature availability and upgrade requirements.",
        Version = new Version(1, 0, 0),
        Tier = ExtensionTier.Community,
        Author = "Lanrinia",
        Tags = ["features", "community", "catalog"]
    };

    /// <summary>
    /// GetAllFeatures returns this array directly and GetFeaturesByTier filters it, so this order
    /// is the order callers see. Keys must differ even when case is ignored, because the map below
    /// is built from this array.
    /// </summary>
    private static readonly FeatureDescriptor[] AllFeatures =
    [
        Desc("replay.deterministic", "Deterministic Replay", "Replay", ExtensionTier.Pro),
        Desc("replay.attestation", "Replay Attestation", "Replay", ExtensionTier.Pro),
        Desc("replay.reverse", "Reverse Playback", "Replay", ExtensionTier.Pro),
        Desc("render.gpu-acceleration", "GPU Acceleration", "Rendering", ExtensionTier.Pro),
        Desc("render.draw-call-batching", "Draw-Call Batching", "Rendering", ExtensionTier.Pro),
        Desc("render.viewport-decimation", "Viewport Decimation", "Rendering", ExtensionTier.Pro),
        Desc("render.lod", "Level of Detail", "Rendering", ExtensionTier.Pro),
        Desc("render.frame-budget", "Frame Budget Management", "Rendering", ExtensionTier.Pro),
        Desc("render.geometry-cache", "Geometry Cache", "Rendering", ExtensionTier.Pro),
        Desc("render.profiler", "Render Profiler", "Rendering", ExtensionTier.Pro),
        Desc("tooling.group-composition", "Group Composition", "Tooling", ExtensionTier.Pro),
        Desc("tooling.spatial-hit-test", "Spatial Hit Testing", "Tooling", ExtensionTier.Pro),
        Desc("tooling.region-selection", "Region Selection", "Tooling", ExtensionTier.Pro),
        Desc("tooling.data-annotation", "Data Annotation", "Tooling", ExtensionTier.Pro),
        Desc("compliance.sec17a4", "SEC 17a-4 Export", "Compliance", ExtensionTier.Enterprise),
        Desc("compliance.audit-trail", "Tamper-Evident Audit", "Compliance", ExtensionTier.Enterprise),
        Desc("security.rbac", "Role-Based Access Control", "Security", ExtensionTier.Enterprise),
        Desc("identity.oidc", "OpenID Connect SSO", "Identity", ExtensionTier.Enterprise),
        Desc("identity.saml", "SAML SSO", "Identity", ExtensionTier.Enterprise),
        Desc("deployment.air-gapped", "Air-Gapped Deployment", "Deployment", ExtensionTier.Enterprise),
        Desc("deployment.offline-updates", "Offline Updates", "Deployment", ExtensionTier.Enterprise),
    ];

    /// <summary>
    /// This must stay declared after AllFeatures, because static initializers run in textual order
    /// and AllFeatures would otherwise still be null here. ToDictionary throws on a duplicate key,
    /// so two keys such as "render.lod" and "Render.LOD" would make the type fail to initialize.
    /// </summary>
    private static readonly Dictionary<string, FeatureDescriptor> FeatureMap = AllFeatures.ToDictionary(f => f.Key, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Description is not set here, so every catalog entry keeps the record's empty-string default.
    /// </summary>
    private static FeatureDescriptor Desc(string key, string displayName, string category, ExtensionTier tier) => new()
    {
        Key = key,
        DisplayName = displayName,
        Category = category,
        RequiredTier = tier
    };

    /// <summary>
    /// Holds 0 until Dispose sets it to 1 atomically; calling Dispose again leaves it at 1.
    /// </summary>
    private int _disposed;

    /// <summary>Never raised -- the community catalog has no state changes.</summary>
    public event Action<string, FeatureState>? FeatureStateChanged
    {
        // Handlers are discarded rather than stored, so subscribing keeps no reference to the
        // subscriber.
        add { }
        remove { }
    }

    /// <summary>
    /// Returns RequiresUpgrade for any recognized premium feature;
    /// Unknown for unrecognized keys.
    /// </summary>
    public FeatureState GetFeatureState(string featureKey)
    {
        // Null or empty keys throw instead of returning Unknown; a whitespace-only key passes this
        // check and yields Unknown.
        ArgumentException.ThrowIfNullOrEmpty(featureKey);

        // The lookup ignores case, so "Render.LOD" matches "render.lod" and returns
        // RequiresUpgrade.
        if (!FeatureMap.ContainsKey(featureKey))
            return FeatureState.Unknown;

        // Community edition: all features exist but are not enabled
        return FeatureState.RequiresUpgrade;
    }

    /// <inheritdoc />
    public IReadOnlyList<FeatureDescriptor> GetAllFeatures() => AllFeatures;

    /// <inheritdoc />
    public IReadOnlyList<FeatureDescriptor> GetFeaturesByTier(ExtensionTier tier) =>
        AllFeatures.Where(f => f.RequiredTier == tier).ToArray();

    /// <inheritdoc />
    public Task InitializeAsync(CancellationToken ct = default) => Task.CompletedTask;

    /// <inheritdoc />
    public Task ShutdownAsync(CancellationToken ct = default) => Task.CompletedTask;

    /// <inheritdoc />
    public void Dispose() => Interlocked.Exchange(ref _disposed, 1);
}
