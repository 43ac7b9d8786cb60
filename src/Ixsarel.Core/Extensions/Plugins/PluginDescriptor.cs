using System;
using System.Collections.Generic;
using System.Reflection;

namespace Ixsarel.Core.Extensions.Plugins;

/// <summary>
/// Metadata about a dynamically loaded plugin. Provides identification,
/// versioning, and tier-qualification information from the plugin assembly.
/// </summary>
public sealed record PluginDescriptor
{
    /// <summary>Plugin unique identifier (e.g. GUID or namespaced ID).</summary>
    public required string Id { get; init; }

    /// <summary>Human-readable plugin name.</summary>
    public required string Name { get; init; }

    /// <summary>Plugin description.</summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>Plugin version.</summary>
    public Version Version { get; init; } = new Version(1, 0, 0);

    /// <summary>Subscription tier required to use this plugin.</summary>
    public ExtensionTier Tier { get; init; }

    /// <summary>Plugin author.</summary>
    public string Author { get; init; } = string.Empty;

    /// <summary>Assembly name for the plugin binary.</summary>
    public AssemblyName? EntryAssembly { get; init; }

    /// <summary>File path of the plugin assembly.</summary>
    public string? AssemblyPath { get; init; }

    /// <summary>List of dependency plugin IDs that must be loaded first.</summary>
    public IReadOnlyList<string> Dependencies { get; init; } = [];

    /// <summary>Descriptive tags for the plugin.</summary>
    public IReadOnlyList<string> Tags { get; init; } = [];
}
