/*
 * Tests the extension registry and its licence gate, the feature gate, the Community replay policy
 * and its sessions, and the Community render profile, driving each through public calls and
 * asserting the states, counts and events that result. Two private licence providers differ only
 * in IsActive, which lets the paid-tier theory reach both refusal messages. A counting extension
 * records how often the registry calls its lifecycle methods, so tests can tell whether
 * registration or shutdown reached it. Each test builds its own registry, policy or profile, so no
 * state is shared between tests.
 */
using Ixsarel.Core.Extensions;
using Ixsarel.Core.Extensions.Features;
using Ixsarel.Core.Extensions.Rendering;
using Ixsarel.Core.Extensions.Replay;

namespace Ixsarel.Tests;

/// <summary>Extensions and licence gate, features, replay and render optimisation (Core, issue 8).</summary>
public class CoreServicesTests
{
    /// <summary>A caller's own extension that counts its lifecycle calls.</summary>
    private sealed class CountingExtension(string id, ExtensionTier tier = ExtensionTier.Community, bool failInit = false)
        : IIxsarelExtension
    {
        /// <summary>
        /// Created once per instance; Id and Name both take the constructor's id, and Tier defaults
        /// to Community, which the registry lets through without any licence.
        /// </summary>
        public ExtensionDescriptor Descriptor { get; } = new() { Id = id, Name = id, Tier = tier };
        /// <summary>
        /// Public counters the tests read to prove whether, and how many times, the registry called
        /// InitializeAsync and ShutdownAsync.
        /// </summary>
        public int Inits, Shutdowns;
        public Task InitializeAsync(CancellationToken ct = default)
        {
            Inits++;
            // With failInit set, the method returns a faulted task instead of throwing, so the
            // IOException only surfaces when the registry awaits initialisation.
            return failInit ? Task.FromException(new IOException("init failed")) : Task.CompletedTask;
        }
        public Task ShutdownAsync(CancellationToken ct = default) { Shutdowns++; return Task.CompletedTask; }
        public void Dispose() { }
    }

    /// <summary>A licence provider with no active licence.</summary>
    private sealed class InactiveLicense : ILicenseProvider
    {
        /// <summary>
        /// Every check answers false, IsActive included, so any paid tier is refused with the "no
        /// valid license" reason.
        /// </summary>
        public bool IsActive => false;
        public bool IsExtensionLicensed(ExtensionDescriptor descriptor) => false;
        public bool IsFeatureEnabled(string featureKey) => false;
        public bool IsVerticalPackEnabled(string packId) => false;
    }

    /// <summary>An active licence that includes no extension, feature or pack.</summary>
    private sealed class LicensesNothing : ILicenseProvider
    {
        /// <summary>
        /// Active, but it licenses nothing; this is the only provider that produces the "does not
        /// include" refusal in the tier theory.
        /// </summary>
        public bool IsActive => true;
        public bool IsExtensionLicensed(ExtensionDescriptor descriptor) => false;
        public bool IsFeatureEnabled(string featureKey) => false;
        public bool IsVerticalPackEnabled(string packId) => false;
    }

    // ── 1. Extensions ───────────────────────────────────────────────────

    [Fact]
    public async Task Registry_RegistersLooksUpUnregistersAndShutsDown_CommunityWithoutLicence()
    {
        using var registry = new ExtensionRegistry();
        var registered = new List<string>();
        var unregistered = new List<string>();
        // The handlers record ids in the order the events fire, so the assertions below can check
        // both order and count.
        registry.Registered += e => registered.Add(e.Descriptor.Id);
        registry.Unregistered += e => unregistered.Add(e.Descriptor.Id);

        var replay = new CommunityReplayPolicy();
        var render = new CommunityRenderOptimizationProfile();
        var own = new CountingExtension("test.own");
        await registry.RegisterAsync(replay);
        await registry.RegisterAsync(render);
        await registry.RegisterAsync(own);

        // Registered fires once per successful call, in registration order; the first two ids come
        // from the built-in Community descriptors.
        Assert.Equal(["com.lanrinia.ixsarel.community.replay", "com.lanrinia.ixsarel.community.rendering", "test.own"], registered);
        Assert.Equal(1, own.Inits);
        Assert.Equal(3, registry.Extensions.Count);
        Assert.Same(own, registry.Get("test.own"));
        // Lookup by id is case-sensitive: a differently cased id finds nothing.
        Assert.Null(registry.Get("TEST.OWN")); // ordinal ids
        // Get<T> matches by interface; with no IFeatureProvider registered it returns null rather
        // than throwing.
        Assert.Same(replay, registry.Get<IReplayPolicy>());
        Assert.Same(render, registry.Get<IRenderOptimizationProfile>());
        Assert.Null(registry.Get<IFeatureProvider>());
        Assert.Equal(3, registry.GetAll<IIxsarelExtension>().Count);
        Assert.Single(registry.GetAll<IReplayPolicy>());
        Assert.True(registry.IsRegistered("test.own"));

        // A second unregister of the same id returns false and does not call ShutdownAsync again,
        // so Shutdowns stays at 1.
        Assert.True(await registry.UnregisterAsync("test.own"));
        Assert.False(await registry.UnregisterAsync("test.own"));
        Assert.Equal(1, own.Shutdowns);
        Assert.Equal(["test.own"], unregistered);
        Assert.False(registry.IsRegistered("test.own"));

        var late = new CountingExtension("test.late");
        await registry.RegisterAsync(late);
        // ShutdownAllAsync shuts down and removes every remaining extension, yet the Unregistered
        // list still holds only the one earlier id.
        await registry.ShutdownAllAsync();
        Assert.Equal(1, late.Shutdowns);
        Assert.Empty(registry.Extensions);
        Assert.Equal(["test.own"], unregistered); // ShutdownAll raises no Unregistered
    }

    /// <summary>
    /// Nine cases cross each paid tier with provider 0 (none set), 1 (inactive) and 2 (active but
    /// licensing nothing).
    /// </summary>
    [Theory]
    [InlineData(ExtensionTier.Pro, 0)]
    [InlineData(ExtensionTier.Pro, 1)]
    [InlineData(ExtensionTier.Pro, 2)]
    [InlineData(ExtensionTier.Enterprise, 0)]
    [InlineData(ExtensionTier.Enterprise, 1)]
    [InlineData(ExtensionTier.Enterprise, 2)]
    [InlineData(ExtensionTier.Vertical, 0)]
    [InlineData(ExtensionTier.Vertical, 1)]
    [InlineData(ExtensionTier.Vertical, 2)]
    public async Task Registry_RefusesPaidTier_WithoutProvider_InactiveProvider_OrUnlicensedDescriptor(ExtensionTier tier, int provider)
    {
        using var registry = new ExtensionRegistry();
        if (provider == 1) registry.SetLicenseProvider(new InactiveLicense());
        if (provider == 2) registry.SetLicenseProvider(new LicensesNothing());
        int raised = 0;
        registry.Registered += _ => raised++;
        var ext = new CountingExtension("paid.ext", tier);

        // The refusal comes before InitializeAsync, so Inits stays 0 and Registered never fires.
        var ex = await Assert.ThrowsAsync<LicenseRequiredException>(() => registry.RegisterAsync(ext));

        Assert.Equal(tier, ex.RequiredTier);
        Assert.Equal("paid.ext", ex.FeatureId);
        // Providers 0 and 1 both give "no valid license"; only an active provider that declines
        // the descriptor gives "does not include".
        Assert.Contains(provider == 2 ? "does not include" : "no valid license", ex.Message);
        Assert.False(registry.IsRegistered("paid.ext"));
        Assert.Equal((0, 0), (ext.Inits, raised));
    }

    [Fact]
    public async Task Registry_DuplicateIdKeepsFirst_FailedInitRollsBack_CommunityIgnoresProvider()
    {
        using var registry = new ExtensionRegistry();
        // A set provider, even an inactive one, does not gate Community extensions.
        registry.SetLicenseProvider(new InactiveLicense());
        var first = new CountingExtension("dup");
        await registry.RegisterAsync(first);

        var second = new CountingExtension("dup");
        // A duplicate id throws InvalidOperationException before the second instance is
        // initialised, and the first registration stays in place.
        await Assert.ThrowsAsync<InvalidOperationException>(() => registry.RegisterAsync(second));
        Assert.Same(first, registry.Get("dup"));
        Assert.Equal(0, second.Inits);

        int raised = 0;
        // The handler is attached after the first registration so that raised counts only the
        // failing registration below.
        registry.Registered += _ => raised++;
        var failing = new CountingExtension("fails", failInit: true);
        // The IOException from the faulted init propagates out of RegisterAsync; the extension is
        // then not registered and Registered is not raised.
        await Assert.ThrowsAsync<IOException>(() => registry.RegisterAsync(failing));
        Assert.False(registry.IsRegistered("fails"));
        Assert.Equal(0, raised);

        // Disposed explicitly here; the using declaration disposes again at scope end, which must
        // not throw for the test to pass.
        registry.Dispose();
        await Assert.ThrowsAsync<ObjectDisposedException>(() => registry.RegisterAsync(new CountingExtension("x")));
    }

    // ── 2. Features ─────────────────────────────────────────────────────

    [Fact]
    public async Task FeatureGate_WithCommunityProvider_AnswersCatalogueAsProviderSays()
    {
        using var registry = new ExtensionRegistry();
        var provider = new CommunityFeatureProvider();
        await registry.RegisterAsync(provider);

        var all = FeatureGate.GetAllFeatures(registry);
        // 21 catalogue entries, matching the 14 Pro plus 7 Enterprise features counted below, with
        // none at Community tier.
        Assert.Equal(21, all.Count);
        foreach (var f in all)
        {
            // The Community provider reports every catalogue feature as RequiresUpgrade, so
            // IsAvailable is false for all of them.
            Assert.Equal(FeatureState.RequiresUpgrade, FeatureGate.GetState(registry, f.Key));
            Assert.False(FeatureGate.IsAvailable(registry, f.Key));
        }
        Assert.Equal(FeatureState.RequiresUpgrade, FeatureGate.GetState(registry, "Render.LOD"));
        // A key outside the catalogue gives Unknown, not RequiresUpgrade.
        Assert.Equal(FeatureState.Unknown, FeatureGate.GetState(registry, "no.such.feature"));

        Assert.Equal(14, provider.GetFeaturesByTier(ExtensionTier.Pro).Count);
        Assert.Equal(7, provider.GetFeaturesByTier(ExtensionTier.Enterprise).Count);
        Assert.Empty(provider.GetFeaturesByTier(ExtensionTier.Community));
        Assert.All(provider.GetFeaturesByTier(ExtensionTier.Enterprise), f => Assert.True(
            f.Category is "Compliance" or "Security" or "Identity" or "Deployment"));
        // An empty key throws ArgumentException instead of returning Unknown.
        Assert.Throws<ArgumentException>(() => FeatureGate.GetState(registry, ""));
    }

    [Fact]
    public void FeatureGate_WithNoProvider_IsUnknownAndEmpty()
    {
        using var registry = new ExtensionRegistry();
        // With no feature provider registered, every key is Unknown and the catalogue is empty.
        Assert.Equal(FeatureState.Unknown, FeatureGate.GetState(registry, "render.lod"));
        Assert.False(FeatureGate.IsAvailable(registry, "render.lod"));
        Assert.Empty(FeatureGate.GetAllFeatures(registry));
    }

    // ── 3. Replay ───────────────────────────────────────────────────────

    [Fact]
    public async Task Replay_CommunityPolicy_PlaysForwardAtSpeed_PausesAndCompletes()
    {
        var policy = new CommunityReplayPolicy();
        // The session starts with CursorSeconds 10 from the start offset and reports
        // DurationSeconds 30.
        var ctx = new ReplayContext { RecordingId = "rec", StartOffsetSeconds = 10, EndOffsetSeconds = 30 };
        Assert.True(policy.CanHandle(ctx));

        using var session = await policy.CreateSessionAsync(ctx);
        var events = new List<string>();
        session.StateChanged += s => events.Add(s.ToString());
        session.CursorMoved += c => events.Add(c.ToString(System.Globalization.CultureInfo.InvariantCulture));
        Assert.Equal((ReplaySessionState.Idle, 10.0, 30.0), (session.State, session.CursorSeconds, session.DurationSeconds));

        // Advancing while Idle moves nothing and raises no event.
        await session.AdvanceAsync(5); // idle: no move
        await session.PlayAsync();
        await session.AdvanceAsync(2);
        session.PlaybackSpeed = 2;
        // Trace: after Play, 2 seconds at speed 1 move the cursor from 10 to 12; then 0.5 seconds
        // at speed 2 move it to 13, each advance raising one CursorMoved.
        await session.AdvanceAsync(0.5);
        Assert.Equal(13, session.CursorSeconds, 9);

        await session.PauseAsync();
        // While Paused, an advance is ignored: the cursor stays at 13 and no event is raised.
        await session.AdvanceAsync(5);
        Assert.Equal((ReplaySessionState.Paused, 13.0), (session.State, session.CursorSeconds));

        await session.PlayAsync();
        // From 13, 100 seconds would pass the end, so the cursor stops at 30 and the state becomes
        // Completed.
        await session.AdvanceAsync(100);
        Assert.Equal((ReplaySessionState.Completed, 30.0), (session.State, session.CursorSeconds));
        // The event order shows Completed raised before the final cursor move to 30, and no events
        // for the idle or paused advances.
        Assert.Equal(["Playing", "12", "13", "Paused", "Playing", "Completed", "30"], events);
    }

    [Fact]
    public async Task Replay_SeekClamps_StopRewindsToZero_PauseOnlyFromPlaying_DefaultDuration()
    {
        var policy = new CommunityReplayPolicy();
        // Without offsets, the cursor starts at 0 and the duration defaults to 60.
        using var session = await policy.CreateSessionAsync(new ReplayContext { RecordingId = "r" });
        var states = new List<ReplaySessionState>();
        session.StateChanged += states.Add;
        Assert.Equal((0.0, 60.0), (session.CursorSeconds, session.DurationSeconds));

        await session.PauseAsync(); // from Idle: nothing
        Assert.Equal(ReplaySessionState.Idle, session.State);

        // Seeking clamps to the range: 75 becomes 60 and -5 becomes 0, and neither seek raises
        // StateChanged.
        await session.SeekAsync(75);
        Assert.Equal(60, session.CursorSeconds);
        await session.SeekAsync(-5);
        Assert.Equal(0, session.CursorSeconds);
        await session.SeekAsync(42);
        await session.PlayAsync();
        // Play while already Playing raises no second StateChanged.
        await session.PlayAsync(); // repeated: no second event
        // Stop from cursor 42 puts the state at Stopped and the cursor back at 0.
        await session.StopAsync();
        Assert.Equal((ReplaySessionState.Stopped, 0.0), (session.State, session.CursorSeconds));

        session.Dispose();
        // A second Dispose does not throw; afterwards, PlayAsync throws ObjectDisposedException.
        session.Dispose();
        Assert.Equal([ReplaySessionState.Playing, ReplaySessionState.Stopped], states);
        await Assert.ThrowsAsync<ObjectDisposedException>(() => session.PlayAsync());
    }

    /// <summary>
    /// The cases show the setter keeps speed positive (-2 reads back as 2) and bounded between 0.1
    /// and 4 (0 reads 0.1, 10 reads 4).
    /// </summary>
    [Theory]
    [InlineData(1.5, 1.5)]
    [InlineData(-2, 2)]   // forward only
    [InlineData(0, 0.1)]
    [InlineData(10, 4)]
    public async Task Replay_PlaybackSpeed_IsForwardAndBounded(double set, double expected)
    {
        using var session = await new CommunityReplayPolicy().CreateSessionAsync(new ReplayContext { RecordingId = "r" });
        session.PlaybackSpeed = set;
        Assert.Equal(expected, session.PlaybackSpeed, 9);
    }

    /// <summary>
    /// The Community policy accepts a context only if it asks for neither determinism nor
    /// attestation; Capabilities stays BasicPlayback either way.
    /// </summary>
    [Theory]
    [InlineData(false, false, true)]
    [InlineData(true, false, false)]
    [InlineData(false, true, false)]
    public async Task Replay_CanHandle_RefusesDeterministicOrAttested_AndDisposedPolicyCreatesNone(bool deterministic, bool attest, bool expected)
    {
        var policy = new CommunityReplayPolicy();
        var ctx = new ReplayContext { RecordingId = "r", RequireDeterministic = deterministic, RequireAttestation = attest };
        Assert.Equal(expected, policy.CanHandle(ctx));
        Assert.Equal(ReplayCapability.BasicPlayback, policy.Capabilities);
        policy.Dispose();
        // After the policy is disposed, it refuses to create sessions.
        await Assert.ThrowsAsync<ObjectDisposedException>(() => policy.CreateSessionAsync(ctx));
    }

    // ── 4. Render optimisation ──────────────────────────────────────────

    [Fact]
    public async Task RenderProfile_Community_AppliesAsNoOpBaseline_UntilDisposed()
    {
        IRenderOptimizationProfile profile = new CommunityRenderOptimizationProfile();
        // A heavy context, with 10 million points and streaming, is still accepted: the Community
        // profile applies to anything and changes nothing.
        var ctx = new RenderOptimizationContext
        {
            RendererBackend = "CPU-Only", SeriesCount = 50, TotalDataPoints = 10_000_000,
            ViewportWidth = 1920, ViewportHeight = 1080, IsRealTimeStreaming = true
        };

        Assert.True(profile.CanApply(ctx));
        // It gives no hints, priority 0 and no capabilities, and Apply followed by Revert
        // completes without error.
        Assert.Empty(profile.GetOptimisationHints());
        Assert.Equal((0, RenderOptimizationCapability.None), (profile.Priority, profile.Capabilities));
        await profile.ApplyAsync(ctx);
        await profile.RevertAsync();

        profile.Dispose();
        // CanApply still answers true after disposal, while ApplyAsync and RevertAsync throw
        // ObjectDisposedException.
        Assert.True(profile.CanApply(ctx));
        await Assert.ThrowsAsync<ObjectDisposedException>(() => profile.ApplyAsync(ctx));
        await Assert.ThrowsAsync<ObjectDisposedException>(() => profile.RevertAsync());
        // A null context on the disposed profile throws ArgumentNullException, so the argument
        // check runs before the disposal check.
        await Assert.ThrowsAsync<ArgumentNullException>(() => profile.ApplyAsync(null!));
    }
}
