namespace Ixsarel.Core.Rendering;

/// <summary>
/// Ordered collection of post-process effects.
/// Effects execute in ascending Order value.
///
/// Register effects once at chart startup; toggle on/off at runtime.
/// Removing and re-adding effects is safe but not recommended
/// in the hot path.
/// </summary>
public sealed class PostProcessStack3D
{
    /// <summary>
    /// Kept unsorted between writes. EnsureSorted sorts it in place before any read that promises
    /// ascending Order.
    /// </summary>
    readonly List<IPostProcessEffect3D> _effects = new();
    bool _sorted;

    /// <summary>Whether the entire post-process stack is enabled.</summary>
    public bool Enabled { get; set; } = true;

    /// <summary>Total registered effects (enabled or not).</summary>
    public int EffectCount => _effects.Count;

    // ── Mutation ──────────────────────────────────────────────────────────────

    /// <summary>
    /// Adds an effect to the stack. The stack is re-sorted by Order before it is next read.
    /// Duplicate Name throws <see cref="InvalidOperationException"/>.
    /// </summary>
    public void AddEffect(IPostProcessEffect3D effect)
    {
        ArgumentNullException.ThrowIfNull(effect);
        // Names are compared with ordinal string equality, so two names that differ only in case
        // count as separate entries.
        if (_effects.Any(e => e.Name == effect.Name))
            throw new InvalidOperationException($"Effect '{effect.Name}' is already registered.");

        _effects.Add(effect);
        // Sorting is deferred, so a run of AddEffect calls costs only one sort at the next read.
        _sorted = false;
    }

    /// <summary>
    /// Removes a named effect. Returns true if found and removed.
    /// </summary>
    public bool RemoveEffect(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        var index = _effects.FindIndex(e => e.Name == name);
        if (index < 0) return false;
        // Removing an entry from a sorted list leaves the rest in order, so _sorted is left
        // unchanged.
        _effects.RemoveAt(index);
        return true;
    }

    /// <summary>
    /// Retrieves an effect by name, cast to the requested type.
    /// Returns null if not found.
    /// </summary>
    public T? GetEffect<T>(string name) where T : class, IPostProcessEffect3D
        => _effects.FirstOrDefault(e => e.Name == name) as T;

    // ── Execution ──────────────────────────────────────────────────────────────

    /// <summary>
    /// Returns all enabled effects in execution order (ascending Order).
    /// </summary>
    public IReadOnlyList<IPostProcessEffect3D> GetActiveEffects()
    {
        if (!Enabled) return Array.Empty<IPostProcessEffect3D>();
        EnsureSorted();
        // ToList takes a copy, so toggling Enabled afterwards does not change a list already
        // returned.
        return _effects.Where(e => e.Enabled).ToList();
    }

    /// <summary>Returns all registered effects (regardless of enabled state).</summary>
    public IReadOnlyList<IPostProcessEffect3D> GetAllEffects()
    {
        EnsureSorted();
        // The wrapper is a live view of the internal list. Later adds, removes and re-sorts show
        // through it.
        return _effects.AsReadOnly();
    }

    /// <summary>Removes all registered effects.</summary>
    public void Clear()
    {
        _effects.Clear();
        // An empty list is already sorted.
        _sorted = true;
    }

    // ── Default stack factory ─────────────────────────────────────────────────

    /// <summary>
    /// Creates the default Ixsarel 3D post-processing stack:
    /// Bloom → ToneMapping → FXAA.
    /// Chromatic aberration is registered but disabled by default.
    /// </summary>
    public static PostProcessStack3D CreateDefault()
    {
        var stack = new PostProcessStack3D();
        stack.AddEffect(new BloomEffect3D());
        stack.AddEffect(new ToneMappingEffect3D());
        stack.AddEffect(new FxaaEffect3D());
        // Orders 100, 200, 300 and 400 run bloom on HDR first, then tone mapping, then FXAA on
        // LDR, then chromatic aberration.
        stack.AddEffect(new ChromaticAberrationEffect3D());
        return stack;
    }

    // ── Private ───────────────────────────────────────────────────────────────

    void EnsureSorted()
    {
        if (_sorted) return;
        // List.Sort is not stable, so effects with equal Order may run in either relative order.
        _effects.Sort((a, b) => a.Order.CompareTo(b.Order));
        _sorted = true;
    }
}
