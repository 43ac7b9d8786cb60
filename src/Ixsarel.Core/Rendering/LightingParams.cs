namespace Ixsarel.Core.Rendering;

/// <summary>Scene lighting of one 3D frame.</summary>
public sealed class LightingParams
{
    /// <summary>The selected items to highlight, as <see cref="SelectionManager3D.GetSelections"/> gives them.</summary>
    public SelectionKey[] Highlights { get; init; } = [];
}
