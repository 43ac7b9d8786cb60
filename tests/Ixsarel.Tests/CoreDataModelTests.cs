/*
 * Unit tests for the core data model, one section per area. The areas are dataset metadata and
 * units; large-data policies (backpressure, decimation, level of detail, memory budget);
 * annotation serialisation and measurements; and pooling and marker emission. Each test builds the
 * objects directly and checks results against hand-worked values. Nothing is rendered: marker
 * output is read back from the RenderCommandList the renderer fills.
 */
using Ixsarel.Core.Annotations;
using Ixsarel.Core.Commands;
using Ixsarel.Core.LargeData;
using Ixsarel.Core.Metadata;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Styling;

namespace Ixsarel.Tests;

/// <summary>Metadata, large data, annotation model, pools and markers (Core, issue 8).</summary>
public class CoreDataModelTests
{
    // ── 5. Metadata ─────────────────────────────────────────────────────

    [Fact]
    public void Metadata_FindsChannelsByNameAndRole_WithDisplayNameAndKnownRange()
    {
        var meta = new DatasetMetadata
        {
            Name = "Survey",
            Channels =
            [
                new ChannelDescriptor { Name = "time", Role = ChannelRole.Time, Unit = UnitDescriptor.Seconds },
                new ChannelDescriptor { Name = "elevation", DisplayName = "Elevation", Role = ChannelRole.Value, Unit = UnitDescriptor.Meters, MinValue = -5, MaxValue = 120 },
                new ChannelDescriptor { Name = "temp", Role = ChannelRole.Value, Unit = UnitDescriptor.Celsius, MinValue = 0 },
            ],
        };

        var elevation = meta.FindChannel("elevation")!;
        Assert.Equal("Elevation", elevation.EffectiveDisplayName);
        Assert.True(elevation.HasKnownRange);
        // ToString shows the display name with the unit symbol in brackets.
        Assert.Equal("Elevation (m)", elevation.ToString());
        Assert.Null(meta.FindChannel("Elevation")); // names are case-sensitive, DisplayName not searched
        var temp = meta.FindChannel("temp")!;
        Assert.Equal("temp", temp.EffectiveDisplayName);
        Assert.False(temp.HasKnownRange);   // MaxValue unknown
        // Channels with no time range, reference or provenance set fall back to shared singleton
        // instances, hence the Same checks.
        Assert.Same(meta.Channels[0], meta.FindChannelByRole(ChannelRole.Time));
        Assert.Same(elevation, meta.FindChannelByRole(ChannelRole.Value)); // first with the role
        Assert.Null(meta.FindChannelByRole(ChannelRole.Latitude));
        Assert.Same(TimeRangeInfo.Empty, meta.TimeRange);
        Assert.Same(CoordinateReferenceInfo.None, meta.CoordinateReference);
        Assert.Same(SourceProvenance.Unknown, meta.Provenance);
    }

    /// <summary>
    /// Rows are a value and its SI equivalent. Celsius 25 gives 25 + 273.15 = 298.15. WGS 84's
    /// degree unit turns 180 into π. The Fahrenheit unit's factor and offset give 212 as (212 − 32)
    /// × 5/9 + 273.15 = 373.15.
    /// </summary>
    public static TheoryData<UnitDescriptor, double, double> Units => new()
    {
        { UnitDescriptor.Celsius, 25, 298.15 },
        { UnitDescriptor.Meters, 12.5, 12.5 },
        { UnitDescriptor.Seconds, -3, -3 },
        { UnitDescriptor.Volts, 230, 230 },
        { UnitDescriptor.Pascals, 101325, 101325 },
        { UnitDescriptor.Dimensionless, 0.5, 0.5 },
        { CoordinateReferenceInfo.Wgs84.HorizontalUnit, 180, Math.PI },
        { new UnitDescriptor { Symbol = "°F", Name = "Fahrenheit", ToSiFactor = 5.0 / 9, ToSiOffset = 273.15 - 32 * 5.0 / 9 }, 212, 373.15 },
    };

    [Theory]
    [MemberData(nameof(Units))]
    public void Unit_ConvertsToSiAndBack(UnitDescriptor unit, double value, double si)
    {
        // Both directions are checked against the same pair to 9 decimal places, so the inverse
        // must undo the factor and the offset.
        Assert.Equal(si, unit.ConvertToSi(value), 9);
        Assert.Equal(value, unit.ConvertFromSi(si), 9);
    }

    [Fact]
    public void TimeRange_CoordinateReference_AndProvenance_Describe()
    {
        var t0 = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
        var range = new TimeRangeInfo { StartUtc = t0, EndUtc = t0.AddSeconds(90), SampleRateHz = 100 };
        Assert.True(range.IsValid && range.IsRegularlySampled);
        Assert.Equal(TimeSpan.FromSeconds(90), range.Duration);
        // The with expression keeps the type and changes only these properties. With start after
        // end and a rate of 0, the range is invalid and irregular, and its duration is zero rather
        // than negative.
        var inverted = range with { StartUtc = t0.AddSeconds(90), EndUtc = t0, SampleRateHz = 0 };
        Assert.False(inverted.IsValid || inverted.IsRegularlySampled);
        Assert.Equal(TimeSpan.Zero, inverted.Duration);
        Assert.Equal("empty", TimeRangeInfo.Empty.ToString());

        Assert.Equal("EPSG:4326 (WGS 84)", CoordinateReferenceInfo.Wgs84.ToString());
        Assert.True(CoordinateReferenceInfo.Wgs84.IsGeographic);
        Assert.Equal("degrees", CoordinateReferenceInfo.Wgs84.HorizontalUnit.Name);
        Assert.False(CoordinateReferenceInfo.None.HasEpsgCode);
        Assert.Equal("None", CoordinateReferenceInfo.None.ToString());

        // ToString is the source id followed by its type in brackets.
        Assert.Equal("COM3 [UsbDeviceSerial]", new SourceProvenance { SourceId = "COM3", SourceType = "UsbDeviceSerial" }.ToString());
        Assert.Equal("[Unknown]", SourceProvenance.Unknown.ToString());
    }

    // ── 6. Large data ───────────────────────────────────────────────────

    [Theory]
    [InlineData(1000, 2000, 0, 100, BackpressureAction.Accept)]
    [InlineData(1000, 2000, 900, 99, BackpressureAction.Accept)]
    [InlineData(1000, 2000, 900, 100, BackpressureAction.Decimate)] // batch counts
    [InlineData(1000, 2000, 1900, 99, BackpressureAction.Decimate)]
    [InlineData(1000, 2000, 1900, 100, BackpressureAction.Drop)]
    [InlineData(0, 0, 0, 0, BackpressureAction.Accept)]             // thresholds clamp to 1 and 2
    [InlineData(0, 0, 0, 1, BackpressureAction.Decimate)]
    [InlineData(0, 0, 1, 1, BackpressureAction.Drop)]
    [InlineData(2000, 1000, 2000, 0, BackpressureAction.Decimate)]  // swapped: drop at 2001
    [InlineData(2000, 1000, 2000, 1, BackpressureAction.Drop)]
    public void Backpressure_Threshold_AcceptsDecimatesDrops(long decimateAt, long dropAt, long queued, int batch, BackpressureAction expected)
    {
        // Rows trace as queued + batch measured against the thresholds. 900 + 99 = 999 is under
        // 1000 and accepted; 900 + 100 reaches 1000 and decimates; 1900 + 100 reaches 2000 and
        // drops.
        IBackpressurePolicy policy = new ThresholdBackpressurePolicy(decimateAt, dropAt);
        Assert.Equal(expected, policy.Evaluate(queued, batch));
        // The no-op policy accepts even near-overflow queue and batch sizes.
        Assert.Equal(BackpressureAction.Accept, NoBackpressurePolicy.Instance.Evaluate(long.MaxValue / 2, int.MaxValue));
    }

    [Theory]
    [InlineData(10, 4, new[] { 0, 2, 4, 6, 8 })]
    [InlineData(10, 3, new[] { 0, 3, 6, 9 })]
    [InlineData(7, 2, new[] { 0, 3, 6 })]
    [InlineData(5, 5, new[] { 0, 1, 2, 3, 4 })] // already small: full copy
    [InlineData(5, 0, new[] { 0, 1, 2, 3, 4 })] // non-positive target: full copy
    public void Decimation_NthPoint_KeepsEveryStepthInOrder(int length, int target, int[] expected)
    {
        IDecimationStrategy<int> strategy = new NthPointDecimation<int>();
        // The rows fit a step of length / target rounded down. 10/4 gives a step of 2 and keeps 5
        // points; 7/2 gives 3 and keeps 0, 3, 6.
        var result = strategy.Decimate(Enumerable.Range(0, length).ToArray(), target);
        Assert.Equal(expected, result.Data);
        Assert.Equal(length, result.OriginalCount);
        // Ratio is the original count over the kept count: 10 / 5 = 2 in the first row.
        Assert.Equal((double)length / expected.Length, result.Ratio, 9);
    }

    [Theory]
    [InlineData(10_000_000, 8, 1000, 1000, 0, 1.0, 4)]   // ratio 10 -> ceil(log2 10)
    [InlineData(10_000_000, 3, 1000, 1000, 0, 1.0, 2)]   // clamped to highest level
    [InlineData(10_000_000, 8, 1000, 1000, 0, 4.0, 2)]   // zoom asks for detail: 2.5 -> 2
    [InlineData(10_000_000, 8, 1000, 1000, 5_000_000, 1.0, 1)] // MaxRenderedPoints wins
    [InlineData(1_000_000, 8, 1000, 1000, 0, 1.0, 0)]    // fits the viewport
    [InlineData(10_000_000, 1, 1000, 1000, 0, 1.0, 0)]   // one level only
    [InlineData(10_000_000, 8, 0, 1000, 0, 1.0, 0)]      // no target
    public void LevelOfDetail_Default_SelectsPowerOfTwoLevel(long total, int levels, double w, double h, long maxPoints, double zoom, int expected)
    {
        ILevelOfDetailPolicy policy = new DefaultLevelOfDetailPolicy();
        // Rows trace as total records over the point target, here a 1000 × 1000 viewport, or
        // 1,000,000. 10,000,000 gives ratio 10 and level ⌈log₂ 10⌉ = 4. A MaxRenderedPoints of
        // 5,000,000 gives ratio 2 and level 1.
        var request = new LevelOfDetailRequest
        {
            TotalRecordCount = total, AvailableLevels = levels, ViewportWidth = w, ViewportHeight = h,
            MaxRenderedPoints = maxPoints, ZoomLevel = zoom,
        };
        Assert.Equal(expected, policy.SelectLevel(request));
    }

    [Fact]
    public void MemoryBudget_AllocatesReleasesAndResets_WithinItsLimit()
    {
        var budget = new MemoryBudget(100);
        // With a 100-byte limit and 60 allocated, 40 remain and utilisation is 60/100 = 0.6; 41
        // would exceed the limit.
        Assert.True(budget.Allocate(60));
        Assert.True(budget.CanAllocate(40));
        Assert.False(budget.CanAllocate(41));
        Assert.Equal((40L, 0.6), (budget.RemainingBytes, budget.Utilization));

        Assert.False(budget.Allocate(50));   // over budget, yet counted
        Assert.Equal(110, budget.CurrentBytes);
        budget.Release(50);
        Assert.Equal(60, budget.CurrentBytes);
        budget.Release(1000);                // over-release floors at zero
        Assert.Equal(0, budget.CurrentBytes);
        budget.Allocate(30);
        budget.Reset();
        Assert.Equal(0, budget.CurrentBytes);

        // A negative limit acts as unlimited: remaining is reported as long.MaxValue and
        // utilisation as 0.
        var unlimited = new MemoryBudget(-1);
        Assert.True(unlimited.Allocate(long.MaxValue / 2));
        Assert.True(unlimited.CanAllocate(long.MaxValue / 4));
        Assert.Equal((long.MaxValue, 0.0), (unlimited.RemainingBytes, unlimited.Utilization));
    }

    // ── 7. Annotation model ─────────────────────────────────────────────

    [Fact]
    public void AnnotationSerializer_RoundTripsLineTextAndRegion()
    {
        var text = new TextAnnotation { Text = "peak", X = 1.5, Y = -2, FontSize = 14, IsVisible = false };
        var line = new LineAnnotation { Text = "trend", X1 = 0, Y1 = 1, X2 = 10, Y2 = 20, LineThickness = 3 };
        var region = new RegionAnnotation { X1 = 2, Y1 = 3, X2 = 4, Y2 = 5, StrokeThickness = 2.5 };

        string json = AnnotationSerializer.Serialize([text, line, region]);
        // Property names are camel-cased and the output is indented, with a space after each
        // colon.
        Assert.Contains("\"lineThickness\": 3", json);
        var back = AnnotationSerializer.Deserialize(json);

        Assert.Equal(3, back.Count);
        var t = Assert.IsType<TextAnnotation>(back[0]);
        Assert.Equal(("peak", 1.5, -2.0, 14.0, false), (t.Text, t.X, t.Y, t.FontSize, t.IsVisible));
        var l = Assert.IsType<LineAnnotation>(back[1]);
        Assert.Equal(("trend", 0.0, 1.0, 10.0, 20.0, 3.0, true), (l.Text, l.X1, l.Y1, l.X2, l.Y2, l.LineThickness, l.IsVisible));
        var r = Assert.IsType<RegionAnnotation>(back[2]);
        // A region given no text reads back as the empty string.
        Assert.Equal(("", 2.0, 3.0, 4.0, 5.0, 2.5), (r.Text, r.X1, r.Y1, r.X2, r.Y2, r.StrokeThickness));
        Assert.NotEqual(text.Id, t.Id); // loaded annotations get fresh ids
    }

    [Fact]
    public void AnnotationSerializer_DropsUnknownTypes_DefaultsMissingSizes_ReadsNullAsEmpty()
    {
        const string json = """
            [ { "type": "Arrow", "x1": 1 },
              { "type": "line", "x1": 1 },
              { "type": "Text", "x1": 4, "y1": 5 },
              { "type": "Line", "lineThickness": 0 },
              { "type": "Region", "strokeThickness": -1 } ]
            """;
        // "Arrow" is an unknown type and is dropped, and lower-case "line" is dropped too, so type
        // names must match case. A missing font size reads as 11, a zero line thickness as 2, a
        // negative stroke thickness as 1, and a JSON null as an empty list.
        var back = AnnotationSerializer.Deserialize(json);
        Assert.Equal(["Text", "Line", "Region"], back.Select(a => a.AnnotationType));
        var t = (TextAnnotation)back[0];
        Assert.Equal((4.0, 5.0, 11.0, "", true), (t.X, t.Y, t.FontSize, t.Text, t.IsVisible));
        Assert.Equal(2, ((LineAnnotation)back[1]).LineThickness);
        Assert.Equal(1, ((RegionAnnotation)back[2]).StrokeThickness);
        Assert.Empty(AnnotationSerializer.Deserialize("null"));
    }

    [Fact]
    public void Measurements_ComputeValueAndFormattedResult()
    {
        var distance = new DistanceMeasurement { X1 = 1, Y1 = 1, X2 = 4, Y2 = 5 };
        // A 3-by-4 offset gives distance 5, formatted with four decimals.
        Assert.Equal((5.0, "5.0000"), (distance.Value, distance.FormattedResult));
        distance.Unit = "m";
        Assert.Equal("5.0000 m", distance.FormattedResult);

        // The corners are reversed, yet width |0 − 2| = 2 and height |1 − 5| = 4 give area 8, and
        // the unit is shown squared.
        var area = new AreaMeasurement { X1 = 2, Y1 = 5, X2 = 0, Y2 = 1, Unit = "m" };
        Assert.Equal((8.0, 2.0, 4.0, "8.0000 m²"), (area.Value, area.Width, area.Height, area.FormattedResult));

        var point = new PointMeasurement { X = 1.5, Y = -2, Z = 9 };
        // Value is Y, and only X and Y are formatted; Z is left out.
        Assert.Equal((-2.0, "(1.5000, -2.0000)"), (point.Value, point.FormattedResult));

        IMeasurementTool profile = new ProfileMeasurement { StartX = 0, StartY = 0, EndX = 6, EndY = 8, Samples = [(0, 1), (3, 2), (6, 3)], Unit = "km" };
        // The straight-line length from (0, 0) to (6, 8) is 10, followed by the sample count.
        Assert.Equal((10.0, "Profile: 10.0000 km (3 samples)"), (profile.Value, profile.FormattedResult));
    }

    // ── 8. Pools and markers ────────────────────────────────────────────

    [Fact]
    public void Pools_RentAndReturn()
    {
        var list = RenderCommandPool.Rent();
        list.Add(new RenderCommand { Type = RenderCommandType.DrawLine });
        RenderCommandPool.Return(list);
        Assert.Equal(0, list.Count); // the next renter starts empty
        Assert.Equal(0, RenderCommandPool.Rent().Count);

        int made = 0;
        // The factor counts creations. With room for one pooled object, a is kept, b is discarded
        // on return, and the second rent after that must create a third object.
        var pool = new ObjectPool<object>(() => { made++; return new object(); }, maxPooled: 1);
        var a = pool.Rent();
        var b = pool.Rent();
        Assert.Equal(2, made);
        pool.Return(a);
        pool.Return(b); // pool full: dropped
        Assert.Same(a, pool.Rent());
        Assert.NotSame(b, pool.Rent());
        Assert.Equal(3, made);

        var points = PointArrayPool.RentPoints(5);
        Assert.True(points.Length >= 5);
        PointArrayPool.ReturnPoints(points);
        // The same array comes back on the next rent of the same size.
        Assert.Same(points, PointArrayPool.RentPoints(5));
        var doubles = PointArrayPool.RentDoubles(100);
        Assert.True(doubles.Length >= 100);
        PointArrayPool.ReturnDoubles(doubles);
        // Returning null is accepted without error.
        PointArrayPool.ReturnPoints(null);
    }

    /// <summary>Coordinates: Bounds x,y,w,h for ellipses/rects, P1,P2 per line, else polygon points.</summary>
    [Theory]
    [InlineData(MarkerType.Circle, "FillEllipse,DrawEllipse", new double[] { 95, 45, 10, 10 })]
    [InlineData(MarkerType.Square, "FillRect,DrawRect", new double[] { 95, 45, 10, 10 })]
    [InlineData(MarkerType.Triangle, "FillPolygon,DrawPolygon", new double[] { 100, 45, 95, 55, 105, 55 })]
    [InlineData(MarkerType.Diamond, "FillPolygon,DrawPolygon", new double[] { 100, 45, 105, 50, 100, 55, 95, 50 })]
    [InlineData(MarkerType.Cross, "DrawLine,DrawLine", new double[] { 95, 45, 105, 55, 95, 55, 105, 45 })]
    [InlineData(MarkerType.Plus, "DrawLine,DrawLine", new double[] { 100, 45, 100, 55, 95, 50, 105, 50 })]
    [InlineData(MarkerType.Star, "FillPolygon,DrawPolygon", new double[] {
        100, 45, 98.824429495415, 48.381966011250, 95.244717418524, 48.454915028125, 98.097886967410, 50.618033988750,
        97.061073738537, 54.045084971875, 100, 52, 102.938926261462, 54.045084971875, 101.902113032590, 50.618033988750,
        104.755282581476, 48.454915028125, 101.175570504585, 48.381966011250 })]
    public void MarkerRenderer_EmitsEachMarkerType(MarkerType type, string kinds, double[] coords)
    {
        var fill = ChartColor.FromRgb(10, 20, 30);
        var stroke = ChartColor.FromRgb(200, 0, 0);
        var commands = new RenderCommandList();
        // Size 10 about (100, 50) gives a half-size of 5. Circle and square bounds are (95, 45,
        // 10, 10); the triangle points up from (100, 45) to a base at y 55. The star alternates
        // outer radius 5 with inner radius 2, e.g. (100, 52) straight below the centre.
        MarkerRenderer.EmitMarker(commands, new Vec2(100, 50),
            new MarkerStyle { Type = type, Size = 10, Fill = fill, Stroke = stroke, StrokeThickness = 2 });

        var cmds = commands.Commands.ToArray();
        Assert.Equal(kinds, string.Join(",", cmds.Select(c => c.Type)));
        var got = new List<double>();
        // Only Draw commands carry the stroke; their coordinates are gathered in emission order
        // for the comparison.
        foreach (var c in cmds.Where(c => c.Type.ToString().StartsWith("Draw")))
        {
            Assert.Equal((stroke, 2.0), (c.StrokeColor, c.StrokeThickness));
            if (c.Type == RenderCommandType.DrawLine) got.AddRange([c.P1.X, c.P1.Y, c.P2.X, c.P2.Y]);
            else if (c.Points is { } p) got.AddRange(p.SelectMany(v => new[] { v.X, v.Y }));
            else got.AddRange([c.Bounds.X, c.Bounds.Y, c.Bounds.Width, c.Bounds.Height]);
        }
        Assert.Equal(coords.Length, got.Count);
        for (int i = 0; i < coords.Length; i++) Assert.Equal(coords[i], got[i], 6);
        Assert.All(cmds.Where(c => c.Type.ToString().StartsWith("Fill")), c => Assert.Equal(fill, c.FillColor));
    }

    [Fact]
    public void MarkerRenderer_LeavesOutTransparentParts_LinesFallBackToFill()
    {
        var commands = new RenderCommandList();
        var center = new Vec2(10, 10);
        // A default style emits only the fill, and the (6, 6, 8, 8) bounds about (10, 10) imply a
        // default size of 8.
        MarkerRenderer.EmitMarker(commands, center, new MarkerStyle { Type = MarkerType.Circle }); // default: fill only
        MarkerRenderer.EmitMarker(commands, center, new MarkerStyle { Type = MarkerType.Plus });
        // The star with a transparent fill emits no command at all.
        MarkerRenderer.EmitMarker(commands, center, new MarkerStyle { Type = MarkerType.Star, Fill = ChartColor.Transparent });

        var cmds = commands.Commands.ToArray();
        Assert.Equal([RenderCommandType.FillEllipse, RenderCommandType.DrawLine, RenderCommandType.DrawLine], cmds.Select(c => c.Type));
        Assert.Equal(new Rect(6, 6, 8, 8), cmds[0].Bounds);
        // Lines have nothing to fill, so they are stroked in the style's fill colour, here the
        // default one.
        Assert.Equal(ChartColor.FromRgb(79, 195, 247), cmds[1].StrokeColor);
    }
}
