using System.Numerics;

namespace Ixsarel.Core.Rendering;

/// <summary>
/// Manages multi-select state for 3D chart items.
///
/// <para>
/// Callers register selections via <see cref="Select"/>; the manager tracks the current
/// set and exposes a stable array for injection into <see cref="LightingParams.Highlights"/>.
/// </para>
///
/// <para>
/// The selection state is read by the 3D renderers each frame. The manager performs
/// no locking; writes and reads must not happen concurrently.
/// </para>
/// </summary>
public sealed class SelectionManager3D
{
    /// <summary>
    /// The key includes the triangle index, so a triangle hit and a scatter hit with the same
    /// series and data index are distinct selections.
    /// </summary>
    readonly HashSet<SelectionKey> _selected = new();

    /// <summary>Gold highlight colour applied to all selected items. Default: #FFD700.</summary>
    public Vector4 HighlightColor { get; set; } = DefaultHighlightColor;

    /// <summary>
    /// Scatter point scale multiplier applied to selected scatter points.
    /// Default 2.0 (2× point size).
    /// </summary>
    public float SelectedScatterScale { get; set; } = DefaultSelectedScatterScale;

    /// <summary>
    /// Outline half-width scale applied to selected mesh triangles.
    /// Default 2.0.
    /// </summary>
    public float OutlineWidth { get; set; } = DefaultOutlineWidth;

    /// <summary>Raised when the current selection set changes.</summary>
    public event EventHandler? SelectionChanged;

    /// <summary>Number of items currently selected.</summary>
    public int Count => _selected.Count;

    /// <summary>True when at least one item is selected.</summary>
    public bool HasSelection => _selected.Count > 0;

    // ── Selection mutations ───────────────────────────────────────────────────

    /// <summary>
    /// Processes a pick result — toggles selection on the picked item.
    /// </summary>
    /// <param name="pickResult">
    /// Result from <see cref="RayPicker3D.Pick"/>.
    /// If <see cref="PickResult3D.IsHit"/> is <b>false</b>, this is a no-op.
    /// </param>
    /// <param name="multiSelect">
    /// When <b>true</b> (Ctrl held), the item is toggled in/out of the current selection.
    /// When <b>false</b>, the current selection is cleared before selecting this item.
    /// </param>
    public void Select(PickResult3D pickResult, bool multiSelect = false)
    {
        // A miss leaves the current selection untouched rather than clearing it.
        if (!pickResult.IsHit) return;

        var key = new SelectionKey(pickResult.SeriesIndex, pickResult.DataIndex,
                                   pickResult.TriangleIndex);

        if (multiSelect)
        {
            // Toggle: remove if present, add if absent
            if (!_selected.Remove(key))
                _selected.Add(key);
        }
        else
        {
            // Replaces the whole set even when the same single item is picked again.
            _selected.Clear();
            _selected.Add(key);
        }

        // Raised on every hit, even when the set ends up unchanged.
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Clears all selections. No-op if the selection is already empty.</summary>
    public void ClearSelection()
    {
        if (_selected.Count == 0) return;
        _selected.Clear();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Returns true when the item at the given coordinates is currently selected.</summary>
    public bool IsSelected(int seriesIndex, int dataIndex, int triangleIndex = -1)
        => _selected.Contains(new SelectionKey(seriesIndex, dataIndex, triangleIndex));

    // ── Lighting integration ──────────────────────────────────────────────────

    /// <summary>
    /// Snapshot of current selections as an array, suitable for assigning to
    /// <see cref="LightingParams.Highlights"/>.
    ///
    /// <para>
    /// Returns an empty array (not null) when there are no selections.
    /// Callers may cache this snapshot and refresh only on <see cref="SelectionChanged"/>.
    /// </para>
    /// </summary>
    public SelectionKey[] GetSelections()
    {
        var arr = new SelectionKey[_selected.Count];
        // HashSet order is unspecified, so the array order may vary between calls.
        _selected.CopyTo(arr);
        return arr;
    }

    /// <summary>
    /// Converts the current selection set + highlight config into an array of
    /// <see cref="HighlightEntry"/> instances, one per selected item.
    ///
    /// <para>
    /// Each entry carries the configured colour, scatter scale, and outline width.
    /// </para>
    /// </summary>
    public HighlightEntry[] BuildHighlightEntries()
    {
        // Returns the shared empty array, which is never null.
        if (_selected.Count == 0) return Array.Empty<HighlightEntry>();

        var entries = new HighlightEntry[_selected.Count];
        int i = 0;
        foreach (var key in _selected)
        {
            entries[i++] = new HighlightEntry
            {
                SeriesIndex   = key.SeriesIndex,
                DataIndex     = key.DataIndex,
                TriangleIndex = key.TriangleIndex,
                HighlightColor = HighlightColor,
                ScatterScale  = key.TriangleIndex < 0 ? SelectedScatterScale : 1.0f,
                OutlineWidth  = key.TriangleIndex >= 0 ? OutlineWidth : 0f
            };
        }
        return entries;
    }

    // ── Constants ─────────────────────────────────────────────────────────────

    /// <summary>Gold highlight — visually distinct from any chart colour.</summary>
    public static readonly Vector4 DefaultHighlightColor = new(1.0f, 0.84f, 0.0f, 1.0f);

    /// <summary>Default scatter point scale when selected (2× base point size).</summary>
    public const float DefaultSelectedScatterScale = 2.0f;

    /// <summary>Default outline width for selected mesh triangles.</summary>
    public const float DefaultOutlineWidth = 2.0f;
}
