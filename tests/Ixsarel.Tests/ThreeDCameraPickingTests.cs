/*
 * Exercises the 3D camera stack end to end: perspective and orthographic projection and
 * unprojection, an orbit controller with presets, an animated reset and inertia, a DPI-aware
 * viewport, a ray picker over triangle meshes and scatter spheres, and a selection manager whose
 * keys feed lighting highlights. Most tests start from the camera that Cam builds, with its eye 5
 * units up +Z looking at the origin. They size the camera with Update or
 * ViewportManager3D.ApplyToCamera before they project or pick. Vector results are checked with a
 * distance tolerance rather than exact equality.
 */
using System.Numerics;
using Ixsarel.Core.Rendering;

namespace Ixsarel.Tests;

public class ThreeDCameraPickingTests
{
    /// <summary>
    /// The eye at (0, 0, 5) and the target at the origin give the controller its starting radius of
    /// 5, azimuth 0 and elevation 0, which the orbit, pan and preset tests below depend on.
    /// </summary>
    static Camera3D Cam(float fov = 45f) =>
        new() { Position = new(0, 0, 5), Target = Vector3.Zero, FieldOfViewDegrees = fov };

    /// <summary>
    /// Two vectors count as equal when their Euclidean distance is below tol, so float error in the
    /// matrix math does not fail the test.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float tol = 1e-3f) =>
        Assert.True(Vector3.Distance(expected, actual) < tol, $"expected {expected}, got {actual}");

    [Fact]
    public void Job1_CameraProjectsAndUnprojectsAsACallerOrbitsAndResets()
    {
        var cam = Cam(90f);
        var viewport = new ViewportManager3D();
        // A square size gives aspect 1 whatever the DPI scale, because ApplyToCamera passes the
        // physical width over the physical height.
        viewport.OnSizeChanged(400, 400);
        viewport.ApplyToCamera(cam);
        // 90° FOV at distance 5: x = 5 lands on the right edge.
        Assert.Equal(1f, cam.Project(new Vector3(5, 0, 0)).X, 4);
        var ctl = new Camera3DController(cam);
        // At azimuth 90° the sphere formula r·(cos e·sin a, sin e, cos e·cos a) puts the eye at
        // (5, 0, 0).
        ctl.Orbit(360, 0); // 90° at 0.25°/px
        cam.Update(400, 400);
        Near(new Vector3(5, 0, 0), cam.Position);
        // After the orbit the target still projects to the screen centre, x = 0.
        Assert.Equal(0f, cam.Project(Vector3.Zero).X, 4);
        // A 1 s step is longer than the reset duration, about 0.3 s as the animation test shows,
        // so the eye lands on the default position.
        ctl.ResetView();
        ctl.UpdateAnimation(1f);
        Near(new Vector3(0, 0, 5), cam.Position);
    }

    [Fact]
    public void Job2_PickSelectsTheTriangleUnderTheCursorAndFeedsHighlights()
    {
        var cam = Cam();
        cam.Update(400, 400);
        var picker = new RayPicker3D();
        // Triangle 0 is (0, 1, 2), the half of the unit quad below the diagonal from (-1, -1) to
        // (1, 1); triangle 1 is the half above it.
        picker.SetMesh([new(-1, -1, 0), new(1, -1, 0), new(1, 1, 0), new(-1, 1, 0)], [0, 1, 2, 0, 2, 3]);
        // Pixel 260 of 400 is ndc x = 0.3, so the ray meets z = 0 at x = 0.3·tan(22.5°)·5 ≈ 0.62,
        // y = 0, which lies in triangle 0 because y < x.
        var hit = picker.Pick(cam, 260, 200, 400, 400, seriesIndex: 2); // right of centre: below the diagonal
        var sel = new SelectionManager3D();
        sel.Select(hit);
        var lighting = new LightingParams { Highlights = sel.GetSelections() };
        // The key is (series 2, data index 0, triangle 0); the data index is the first vertex
        // index of the hit triangle.
        Assert.Equal(new SelectionKey(2, 0, 0), Assert.Single(lighting.Highlights));
        Assert.Equal(0f, hit.HitPosition.Z, 4);
    }

    [Fact]
    public void Camera_PerspectiveRoundTrip_UnprojectPointsAtTheProjectedWorldPoint()
    {
        var cam = Cam();
        // An off-axis eye and an 800 × 600 size make sure the round trip holds for a non-square
        // aspect and an oblique view.
        cam.Position = new Vector3(1, 2, 6);
        cam.Update(800, 600);
        Assert.Equal(800f / 600f, cam.AspectRatio, 5);
        foreach (var p in new Vector3[] { new(0.5f, -0.3f, 1), new(-1, 1, -2), Vector3.Zero })
        {
            var ndc = cam.Project(p);
            Assert.InRange(ndc.Z, 0f, 1f); // depth maps to 0..1 between the clip planes
            // Unproject returns a unit direction from the eye, so it must equal the normalized
            // vector from the eye to each projected point.
            Near(Vector3.Normalize(p - cam.Position), cam.Unproject(ndc.X, ndc.Y));
        }
    }

    [Fact]
    public void Camera_Orthographic_SizeIsFullVisibleHeightAndRaysAreParallel()
    {
        var cam = Cam();
        cam.IsOrthographic = true;
        cam.OrthographicSize = 4;
        // OrthographicSize 4 is the full height, y from -2 to 2; aspect 2 then spans x from -4 to
        // 4, so both edge points project to ndc 1.
        cam.Update(800, 400); // aspect 2: visible 8 × 4
        Assert.Equal(1f, cam.Project(new Vector3(0, 2, 0)).Y, 4);
        Assert.Equal(1f, cam.Project(new Vector3(4, 0, 0)).X, 4);
        // Depth changes nothing on screen in an orthographic view.
        Assert.Equal(cam.Project(new Vector3(1, 1, -3)).X, cam.Project(new Vector3(1, 1, 2)).X, 4);
        // In orthographic mode every unprojected ray is the view direction -Z, whatever the ndc
        // position.
        Near(-Vector3.UnitZ, cam.Unproject(0.7f, -0.4f));
        Near(-Vector3.UnitZ, cam.Unproject(-0.9f, 0.9f));
    }

    [Fact]
    public void Controller_OrbitClampsElevation_PanMovesTargetAndEye_ScrollZoomsAndClamps()
    {
        var cam = Cam();
        var ctl = new Camera3DController(cam);
        Assert.Equal((5f, 0f, 0f), (ctl.Radius, ctl.AzimuthDeg, ctl.ElevationDeg));

        ctl.Orbit(0, 1000); // dragging down lowers elevation, clamped at -89
        Assert.Equal(-89f, ctl.ElevationDeg, 3);
        // Orbiting changes only the angles, so the eye stays at radius 5 from the target even at
        // the clamped elevation.
        Assert.Equal(5f, Vector3.Distance(cam.Position, cam.Target), 3);
        // Returning to azimuth 0 and elevation 0 makes the pan's right vector exactly +X.
        ctl.SnapToPreset(CameraPresetView.Front);

        // For 10 px the step is 10 × 5 × 0.005 = 0.25, and both the target and the eye move by
        // -0.25 along X, so the radius is unchanged.
        ctl.Pan(10, 0); // right vector is +X; step = radius × 0.005 per pixel
        Near(new Vector3(-0.25f, 0, 0), cam.Target);
        Near(new Vector3(-0.25f, 0, 5), cam.Position);
        Assert.Equal(5f, ctl.Radius, 3);

        // A scroll of 10 brings the radius from 5 to 4; a scroll of 1000 would overshoot, so it
        // stops at DefaultMinZoom.
        ctl.OnScroll(10);
        Assert.Equal(4f, ctl.Radius, 3);
        ctl.OnScroll(1000);
        Assert.Equal(Camera3DController.DefaultMinZoom, ctl.Radius, 4);

        cam.IsOrthographic = true;
        var before = cam.Position;
        // In orthographic mode the scroll changes OrthographicSize and leaves the eye where it
        // was.
        ctl.OnScroll(10);
        Assert.Equal(4f, cam.OrthographicSize, 4);
        Assert.Equal(before, cam.Position);
    }

    [Theory]
    [InlineData(CameraPresetView.Top, 0f, 89f)]
    [InlineData(CameraPresetView.Front, 0f, 0f)]
    [InlineData(CameraPresetView.Right, 90f, 0f)]
    [InlineData(CameraPresetView.Isometric, 45f, 30f)]
    public void Controller_PresetsPlaceTheEyeOnTheSphereAroundTheTarget(CameraPresetView preset, float az, float el)
    {
        var cam = Cam();
        var ctl = new Camera3DController(cam);
        // An arbitrary orbit first shows that a preset sets absolute angles instead of adding to
        // the current ones.
        ctl.Orbit(37, -12);
        ctl.SnapToPreset(preset);
        float a = az * MathF.PI / 180, e = el * MathF.PI / 180;
        Near(5 * new Vector3(MathF.Cos(e) * MathF.Sin(a), MathF.Sin(e), MathF.Cos(e) * MathF.Cos(a)), cam.Position);
    }

    [Fact]
    public void Controller_AnimatedResetEasesThenSnapsAndInertiaDecays()
    {
        var cam = Cam();
        // A decay of 0.5 halves the glide velocity on each UpdateAnimation after the drag ends.
        var ctl = new Camera3DController(cam) { InertiaDecay = 0.5f };
        ctl.SnapToPreset(CameraPresetView.Right);
        var start = cam.Position;
        ctl.ResetView();
        Assert.True(ctl.IsAnimating);
        Assert.Equal(start, cam.Position); // nothing moves until UpdateAnimation
        ctl.UpdateAnimation(0.15f); // half the duration; smoothstep(0.5) = 0.5
        Near(Vector3.Lerp(start, new Vector3(0, 0, 5), 0.5f), cam.Position);
        // A total of 0.35 s is past the duration, so the animation ends and the eye snaps exactly
        // to the default position.
        ctl.UpdateAnimation(0.2f);
        Assert.False(ctl.IsAnimating);
        Assert.Equal(new Vector3(0, 0, 5), cam.Position);
        Assert.Equal(0f, ctl.AzimuthDeg, 3);

        ctl.BeginOrbit();
        // At 0.25°/px, 4 px turn the azimuth by 1° and also set the inertia velocity to 1° per
        // frame.
        ctl.Orbit(4, 0); // 1° per frame of velocity
        ctl.UpdateAnimation(0.016f);
        Assert.Equal(1f, ctl.AzimuthDeg, 3); // no glide while dragging
        ctl.EndOrbit();
        // After EndOrbit the first frame glides 1° and the second glides 0.5° under the 0.5 decay.
        ctl.UpdateAnimation(0.016f);
        ctl.UpdateAnimation(0.016f);
        Assert.Equal(2.5f, ctl.AzimuthDeg, 3); // 1 + 1 + 0.5
    }

    [Fact]
    public void Viewport_DpiScalesPhysicalSize_EventsOnlyOnPixelChange_AndCameraGetsPhysicalAspect()
    {
        var vp = new ViewportManager3D();
        int sizeEvents = 0, dpiEvents = 0;
        vp.SizeChanged += (_, _) => sizeEvents++;
        vp.DpiChanged += (_, _) => dpiEvents++;

        // OnDpiChanged returns true only when the scale changes; Dpi is 96 × 1.5 = 144.
        Assert.True(vp.OnDpiChanged(1.5f, 1.5f));
        Assert.False(vp.OnDpiChanged(1.5f, 1.5f));
        Assert.Equal(144f, vp.Dpi);
        // 333 × 1.5 = 499.5 becomes 499 physical pixels, so the fractional part is dropped; 200 ×
        // 1.5 = 300.
        Assert.True(vp.OnSizeChanged(333, 200));
        Assert.Equal((499, 300), (vp.PhysicalWidth, vp.PhysicalHeight));
        Assert.False(vp.OnSizeChanged(333.2, 200.1)); // same physical pixels
        Assert.Equal((1, 1), (sizeEvents, dpiEvents));
        // Physical 45 divided by the 1.5 scale gives logical 30.
        Assert.Equal(30f, vp.PhysicalToLogical(45f), 4);

        var cam = Cam();
        vp.ApplyToCamera(cam);
        Assert.Equal(499f / 300f, cam.AspectRatio, 5);

        // A zero or negative logical size clamps to a 1 × 1 physical viewport.
        vp.OnSizeChanged(0, -5);
        Assert.Equal((1, 1), (vp.PhysicalWidth, vp.PhysicalHeight));
        Assert.Throws<ArgumentOutOfRangeException>(() => vp.OnDpiChanged(0, 1));
    }

    /// <summary>
    /// Builds an (n + 1)² lattice spanning -half..half in x and y at height z, with 2n² triangles
    /// split (a, b, e) and (a, e, d) per cell in row-major order.
    /// </summary>
    static (Vector3[] V, int[] I) Grid(int n, float z, float half)
    {
        var v = new List<Vector3>();
        var idx = new List<int>();
        for (int r = 0; r <= n; r++)
            for (int c = 0; c <= n; c++)
                v.Add(new(-half + 2 * half * c / n, -half + 2 * half * r / n, z));
        for (int r = 0; r < n; r++)
            for (int c = 0; c < n; c++)
            {
                int a = r * (n + 1) + c, b = a + 1, d = a + n + 1, e = d + 1;
                idx.AddRange([a, b, e, a, e, d]);
            }
        return (v.ToArray(), idx.ToArray());
    }

    [Fact]
    public void Picker_MeshPickFindsNearestTriangleThroughTheBvh()
    {
        var cam = Cam();
        cam.Update(400, 400);
        // n = 6 gives 49 vertices and 6 × 6 × 2 = 72 triangles.
        var (v, i) = Grid(6, 0, 2); // 72 triangles at z = 0
        var (v2, i2) = Grid(1, 1, 0.3f); // small quad at z = 1, nearer the camera
        var picker = new RayPicker3D();
        // The quad's indices are offset by v.Length so they point at its own vertices, and its two
        // triangles take indices 72 and 73.
        picker.SetMesh([.. v, .. v2], [.. i, .. i2.Select(x => x + v.Length)]);

        var centre = picker.Pick(cam, 200, 200, 400, 400);
        // The quad at z = 1 is 4 from the eye at z = 5, nearer than the grid at 5, so the nearest
        // hit is one of the quad's triangles.
        Assert.Equal(4f, centre.Distance, 3);
        Assert.True(centre.TriangleIndex >= 72);

        // ndc x = 0.25 → world x = 0.25 · tan(22.5°) · 5 on the z = 0 grid.
        var side = picker.Pick(cam, 250, 200, 400, 400, seriesIndex: 3);
        float x = 0.25f * MathF.Tan(MathF.PI / 8) * 5;
        Near(new Vector3(x, 0, 0), side.HitPosition);
        Assert.Equal(3, side.SeriesIndex);
        // A mesh hit reports the first vertex index of its triangle as DataIndex.
        Assert.Equal(i[side.TriangleIndex * 3], side.DataIndex);

        // Pixel 395 is ndc 0.975, which meets z = 0 at x ≈ 0.975 × 0.414 × 5 ≈ 2.02, just past the
        // grid's half-width of 2.
        Assert.False(picker.Pick(cam, 395, 200, 400, 400).IsHit); // beyond the grid
        // An index count that is not a multiple of 3 is rejected.
        Assert.Throws<ArgumentException>(() => picker.SetMesh(v, [0, 1]));
    }

    [Fact]
    public void Picker_ScatterAndAllModesPickTheClosestItem()
    {
        var cam = Cam();
        cam.Update(400, 400);
        var picker = new RayPicker3D();
        Assert.False(picker.Pick(cam, 200, 200, 400, 400, pickMode: PickMode.Scatter).IsHit);
        picker.SetScatterPoints([new(0, 0, 0), new(0, 0, 1), new(2, 0, 0)], 0.1f);

        var s = picker.Pick(cam, 200, 200, 400, 400, pickMode: PickMode.Scatter);
        // The point at z = 1 is nearest the eye, so its index 1 wins; a TriangleIndex of -1 marks
        // a scatter hit.
        Assert.Equal((1, -1), (s.DataIndex, s.TriangleIndex));
        // The distance to the centre, 4, less the radius 0.1 gives 3.9.
        Assert.Equal(3.9f, s.Distance, 3); // sphere front surface

        // A mesh behind the point loses; one in front of it wins.
        picker.SetMesh([new(-1, -1, 0), new(1, -1, 0), new(0, 1, 0)], [0, 1, 2]);
        // The mesh at z = 0 lies 5 away, behind the sphere at 3.9, so All picks the point; Mesh
        // mode ignores points and returns triangle 0.
        Assert.Equal(-1, picker.Pick(cam, 200, 200, 400, 400, pickMode: PickMode.All).TriangleIndex);
        Assert.Equal(0, picker.Pick(cam, 200, 200, 400, 400, pickMode: PickMode.Mesh).TriangleIndex);
        picker.SetMesh([new(-1, -1, 2), new(1, -1, 2), new(0, 1, 2)], [0, 1, 2]);
        var all = picker.Pick(cam, 200, 200, 400, 400, pickMode: PickMode.All);
        // At z = 2 the mesh is 3 away, nearer than 3.9, so All picks the triangle.
        Assert.Equal((0, 3f), (all.TriangleIndex, MathF.Round(all.Distance, 3)));
    }

    [Fact]
    public void Selection_SingleReplaces_MultiToggles_MissIgnored_HighlightsByKind()
    {
        var sel = new SelectionManager3D();
        int events = 0;
        sel.SelectionChanged += (_, _) => events++;
        // A TriangleIndex of -1 marks this result as a scatter point rather than a mesh triangle.
        var scatter = new PickResult3D { SeriesIndex = 0, DataIndex = 4, TriangleIndex = -1 };
        var mesh = new PickResult3D { SeriesIndex = 1, DataIndex = 7, TriangleIndex = 2 };

        sel.Select(scatter);
        // Without multiSelect a new pick replaces the existing selection, so the count stays at 1.
        sel.Select(mesh);
        Assert.Equal(1, sel.Count);
        Assert.True(sel.IsSelected(1, 7, 2));
        sel.Select(scatter, multiSelect: true);
        Assert.Equal(2, sel.Count);
        // A miss changes nothing and raises no event, so the count stays at 3: replace, replace
        // and add.
        sel.Select(PickResult3D.None, multiSelect: true);
        Assert.Equal(3, events);

        var entries = sel.BuildHighlightEntries().OrderBy(e => e.SeriesIndex).ToArray();
        // Scatter entries are drawn at double size with no outline; mesh entries keep their size
        // and get an outline 2 wide.
        Assert.Equal((2f, 0f), (entries[0].ScatterScale, entries[0].OutlineWidth));
        Assert.Equal((1f, 2f), (entries[1].ScatterScale, entries[1].OutlineWidth));
        Assert.Equal(SelectionManager3D.DefaultHighlightColor, entries[1].HighlightColor);

        // A multiSelect pick of a key that is already selected removes it.
        sel.Select(mesh, multiSelect: true); // toggles off
        Assert.Equal([new SelectionKey(0, 4, -1)], sel.GetSelections());
        sel.ClearSelection();
        // Clearing an empty selection raises no event, so only the first clear counts toward 5.
        sel.ClearSelection();
        Assert.Equal(5, events);
        Assert.Empty(sel.GetSelections());
        Assert.Empty(sel.BuildHighlightEntries());
    }
}
