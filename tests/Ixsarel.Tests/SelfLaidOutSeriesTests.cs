/*
 * Renders each self-laid-out series on its own 400×300 ChartSurface and checks both outputs. The
 * first output is the JSON command stream, cut down to the commands between the first PushClip and
 * its matching PopClip; the second is the decoded PNG. Cases maps a name to a factory that builds
 * fresh series data plus a colour the PNG must show. The main theory runs every entry, while the
 * other tests reuse single entries or build their own configs. Render is the shared entry point,
 * and Points, PixelsOf and the small JSON readers turn its result into coordinates and pixels that
 * the assertions compare against the plot rect taken from that clip.
 */
using System.Text.Json;
using Ixsarel.Core.Axes;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Series;
using Ixsarel.Python;
using SkiaSharp;

namespace Ixsarel.Tests;

/// <summary>
/// The series that lay themselves out in the plot rect (gauges, widgets, polar and instrument
/// displays), each drawn through ChartSurface to PNG and JSON.
/// </summary>
public class SelfLaidOutSeriesTests
{
    /// <summary>
    /// Wraps ChartColor.FromRgb so the case table stays short; every colour built through it is
    /// opaque.
    /// </summary>
    private static ChartColor C(byte r, byte g, byte b) => ChartColor.FromRgb(r, g, b);
    /// <summary>
    /// Samples f at the integers 0..n-1 passed as doubles, so Wave(3, i =&gt; 2 * i) yields [0, 2,
    /// 4]; the cases use it to build deterministic signal data.
    /// </summary>
    private static double[] Wave(int n, Func<double, double> f) => Enumerable.Range(0, n).Select(i => f(i)).ToArray();
    /// <summary>
    /// Shared by the polar line, the radar's first dataset colour and the spike annotation, so it
    /// is built once.
    /// </summary>
    private static readonly ChartColor Crimson = C(200, 30, 60);

    /// <summary>
    /// Returns a new donut on every call, so a test that changes its config cannot affect another
    /// test. The three values sum to 100, which is why CPU's share is expected to print as 50.0%.
    /// </summary>
    private static DonutSeries Donut() => new()
    {
        Config = new DonutConfig
        {
            Segments =
            [
                new DonutSegment { Label = "CPU", Value = 50, Fill = C(230, 80, 40) },
                new DonutSegment { Label = "IO", Value = 30, Fill = C(40, 120, 230) },
                new DonutSegment { Label = "Net", Value = 20, Fill = C(90, 200, 90) },
            ]
        }
    };

    /// <summary>Each series with small plausible data, and a colour it must paint.</summary>
    private static readonly Dictionary<string, Func<(IRenderableSeries Series, ChartColor Colour)>> Cases = new()
    {
        ["PolarLine"] = () => (new PolarLineSeries
        {
            DataSeries = DataSeriesFactory.CreateXySeries([0, 60, 120, 180, 240, 300], [4, 2, 4, 2, 4, 2]),
            Stroke = Crimson, StrokeThickness = 3
        }, Crimson),
        ["RadarChart"] = () =>
        {
            // Five category labels go with the five values added on the next line.
            var radar = new RadarChartSeries { CategoryLabels = ["Speed", "Range", "Cost", "Safety", "Comfort"] };
            radar.AddDataset([3, 4, 2, 5, 4], Crimson, C(40, 160, 90));
            // The colour checked in the PNG is the second colour handed to AddDataset, not
            // Crimson.
            return (radar, C(40, 160, 90));
        },
        ["Donut"] = () => (Donut(), C(230, 80, 40)),
        ["AnnotationOverlay"] = () => (new AnnotationOverlay
        {
            Config = new AnnotationOverlayConfig
            {
                Annotations =
                [
                    new ChartAnnotation { X = 60, Y = 50, Shape = AnnotationShape.Rectangle, Size = 20, Color = Crimson, Text = "Spike" },
                    new ChartAnnotation { X = 220, Y = 140, IsEventMarker = true, Text = "Restart" },
                ]
            }
        }, C(255, 100, 50)),
        ["ComparisonOverlay"] = () => (new ComparisonOverlay
        {
            Config = new ComparisonOverlayConfig
            {
                LiveValues = [10, 14, 13, 18, 17, 21], RecordedValues = [10, 12, 14, 16, 18, 20], ShowDelta = true
            }
        }, C(0, 200, 120)),
        ["BatteryIndicator"] = () => (new BatteryIndicatorWidget { Config = new BatteryIndicatorConfig { Percentage = 80 } }, C(0, 200, 0)),
        ["BeatVisualizer"] = () => (new BeatVisualizerSeries
        {
            Config = new BeatVisualizerConfig
            {
                Bpm = 128, BeatConfidence = 0.8, CurrentBeatPhase = 0.6,
                Waveform = Wave(64, i => 0.8 * Math.Sin(i * 0.7) * Math.Exp(-(i % 16) / 8.0)),
                BeatPositions = [0.25, 0.5, 0.75]
            }
        }, C(255, 80, 80)),
        ["BidirectionalControl"] = () => (new BidirectionalControlWidget
        {
            Config = new BidirectionalControlConfig
            {
                Channels =
                [
                    new ControlChannel { ChannelName = "gain", Label = "Gain", InputType = ControlInputType.Slider, CurrentValue = 40, Unit = "dB" },
                    new ControlChannel { ChannelName = "mute", Label = "Mute", InputType = ControlInputType.Toggle, MaxValue = 1, CurrentValue = 1 },
                    new ControlChannel { ChannelName = "pan", Label = "Pan", InputType = ControlInputType.Dial, MinValue = -50, MaxValue = 50, CurrentValue = 10 },
                ]
            }
        }, C(0, 200, 100)),
        ["BodePlot"] = () => (new BodePlotSeries
        {
            Config = new BodePlotConfig
            {
                Points = Enumerable.Range(0, 7).Select(i => new BodePoint
                {
                    FrequencyHz = Math.Pow(10, 1 + i * 0.5), MagnitudeDb = 20 - 8 * i, PhaseDeg = -20 - 20 * i
                }).ToArray(),
                MagnitudeColor = C(0, 200, 255)
            }
        }, C(0, 200, 255)),
        ["Compass"] = () => (new CompassSeries { Config = new CompassConfig { Heading = 30, TargetBearing = 120 } }, C(0, 180, 255)),
        ["ConstellationDiagram"] = () => (new ConstellationDiagramSeries
        {
            Config = new ConstellationDiagramConfig
            {
                Symbols = [new() { I = 0.72, Q = 0.69 }, new() { I = -0.70, Q = 0.73 }, new() { I = -0.69, Q = -0.71 }, new() { I = 0.71, Q = -0.70 }],
                IdealPositions = [new() { I = 0.707, Q = 0.707 }, new() { I = -0.707, Q = 0.707 }, new() { I = -0.707, Q = -0.707 }, new() { I = 0.707, Q = -0.707 }],
                SymbolSize = 6
            }
        }, C(0, 200, 255)),
        ["CorrelationMeter"] = () => (new CorrelationMeterSeries
        {
            Config = new CorrelationMeterConfig
            {
                LeftSamples = Wave(32, i => Math.Sin(i * 0.4)), RightSamples = Wave(32, i => 0.8 * Math.Sin(i * 0.4 + 0.3)), DotSize = 4
            }
        }, C(0, 255, 128)),
        ["DataTable"] = () =>
        {
            // The 50..100 threshold covers only the 55.3 row, so that zone's background colour is
            // the one the PNG must show.
            var table = new DataTableWidget
            {
                Config = new DataTableWidgetConfig { RowThresholds = [new ThresholdZone { Min = 50, Max = 100, BackgroundColor = C(120, 40, 40) }] }
            };
            // A fixed start time keeps the rows, and with them the rendered output, identical on
            // every run.
            var t0 = new DateTime(2024, 5, 1, 12, 0, 0);
            table.AddRow(t0, 42.1, 0, 0);
            table.AddRow(t0.AddSeconds(1), 55.3, 13.2, 13.2);
            table.AddRow(t0.AddSeconds(2), 48.7, -6.6, -6.6);
            return (table, C(120, 40, 40));
        },
        ["DigitalSignal"] = () => (new DigitalSignalSeries
        {
            Config = new DigitalSignalConfig
            {
                Lanes =
                [
                    new DigitalLane { Label = "CLK", Samples = Enumerable.Range(0, 16).Select(i => i % 2 == 1).ToArray() },
                    new DigitalLane { Label = "DATA", Samples = [false, true, true, false, true, false, false, true, true, true, false, true, false, false, true, false], Color = C(255, 200, 0) },
                ],
                Annotations = [new ProtocolAnnotation { Text = "0xA5", StartSample = 2, EndSample = 10, Lane = 1 }]
            }
        }, C(100, 180, 255)),
        ["EyeDiagram"] = () => (new EyeDiagramSeries
        {
            Config = new EyeDiagramConfig
            {
                SamplesPerSymbol = 20,
                Samples = Wave(120, i => (i / 20 % 2 == 0 ? 1 : -1) * Math.Tanh((i % 20 - 10) / 3.0) * (i / 40 % 2 == 0 ? 1 : -1)),
                MaskPoints = [new EyeMaskPoint { NormalizedTime = 0.5, Upper = 0.4, Lower = -0.4 }],
                MaskColor = C(220, 40, 40), TraceColor = C(0, 200, 255)
            }
        }, C(220, 40, 40)),
        ["GForceDiagram"] = () => (new GForceDiagramSeries
        {
            Config = new GForceDiagramConfig
            {
                Current = new GForcePoint { LateralG = 0.4, LongitudinalG = -0.8 },
                Trail = Enumerable.Range(0, 10).Select(i => new GForcePoint { LateralG = 0.04 * i, LongitudinalG = -0.08 * i }).ToArray()
            }
        }, C(255, 50, 50)),
        ["GpsTrack"] = () => (new GpsTrackSeries
        {
            Config = new GpsTrackConfig
            {
                Track =
                [
                    new GpsPoint { Latitude = 47.60, Longitude = -122.33, SpeedKnots = 4, AltitudeM = 10, HeadingDeg = 45 },
                    new GpsPoint { Latitude = 47.61, Longitude = -122.32, SpeedKnots = 12, AltitudeM = 50, HeadingDeg = 60 },
                    new GpsPoint { Latitude = 47.62, Longitude = -122.30, SpeedKnots = 20, AltitudeM = 120, HeadingDeg = 20 },
                    new GpsPoint { Latitude = 47.63, Longitude = -122.29, SpeedKnots = 8, AltitudeM = 80, HeadingDeg = 200 },
                ]
            }
        }, C(255, 255, 0)),
        ["Heatmap"] = () => (new HeatmapSeries
        {
            Config = new HeatmapConfig
            {
                Data = [[0.1, 0.4, 0.7, 1.0], [0.2, 0.5, 0.8, 0.9], [0.0, 0.3, 0.6, 1.0]], Palette = HeatmapPalette.Viridis
            }
        }, HeatmapSeries.PaletteColor(HeatmapPalette.Viridis, 1.0)),
        ["LinearGauge"] = () => (new LinearGaugeSeries
        {
            Config = new LinearGaugeConfig
            {
                Value = 65, Orientation = LinearGaugeOrientation.Horizontal,
                Zones = [new LinearGaugeZone { StartValue = 80, EndValue = 100, Color = C(200, 40, 40) }],
                Markers = [new LinearGaugeMarker { Value = 90 }]
            }
        }, C(0, 180, 255)),
        ["Lissajous"] = () => (new LissajousSeries
        {
            Config = new LissajousConfig
            {
                XSignal = Wave(200, i => 0.8 * Math.Sin(3 * i * 2 * Math.PI / 199)), YSignal = Wave(200, i => 0.8 * Math.Sin(2 * i * 2 * Math.PI / 199))
            }
        }, C(0, 255, 128)),
        ["MiniMap"] = () => (new MiniMapWidget
        {
            Config = new MiniMapConfig
            {
                OverviewValues = Wave(50, i => Math.Sin(i * 0.3) + i * 0.05), ViewportStart = 20, ViewportEnd = 45, OverviewThickness = 2
            }
        }, C(60, 100, 160)),
        ["MultiPanelDashboard"] = () => (new MultiPanelDashboardSeries
        {
            Config = new MultiPanelDashboardConfig
            {
                Layout = new DashboardLayout
                {
                    Rows = 1, Columns = 2,
                    Panels =
                    [
                        new DashboardPanel { Title = "Temp", Series = new NumericReadoutWidget { Config = new NumericReadoutConfig { Value = 21.5, Units = "°C", FontSize = 24 } } },
                        new DashboardPanel { Title = "Battery", Column = 1, Series = new BatteryIndicatorWidget { Config = new BatteryIndicatorConfig { Percentage = 35 } } },
                    ]
                }
            }
        }, C(255, 200, 0)),
        ["NumericReadout"] = () => (new NumericReadoutWidget
        {
            Config = new NumericReadoutConfig
            {
                Value = 42.5, Units = "°C", RateOfChange = 1.25,
                ThresholdZones = [new ThresholdZone { Min = 40, Max = 60, BackgroundColor = C(0, 90, 60) }]
            }
        }, C(0, 90, 60)),
        ["NyquistPlot"] = () => (new NyquistPlotSeries
        {
            Config = new NyquistPlotConfig
            {
                Points = Enumerable.Range(0, 20).Select(i => new NyquistPoint
                {
                    Real = 0.3 + 1.2 * Math.Cos(i * Math.PI / 19), Imaginary = -1.2 * Math.Sin(i * Math.PI / 19), FrequencyHz = 10 * (i + 1)
                }).ToArray()
            }
        }, C(255, 0, 0)),
        ["OctaveBandAnalyzer"] = () => (new OctaveBandAnalyzerSeries
        {
            Config = new OctaveBandConfig { BandLevels = [-50, -40, -30, -25, -20, -30, -35, -45, -55, -60] }
        }, C(0, 180, 100)),
        ["Oscilloscope"] = () => (new OscilloscopeSeries
        {
            Config = new OscilloscopeConfig
            {
                Channels = [new OscilloscopeChannel { Label = "CH1", Samples = Wave(200, i => 2 * Math.Sin(i * 0.15)) }],
                Trigger = new OscilloscopeTrigger { Level = 0.5 },
                Measurements = [new ScopeMeasurement { Kind = MeasurementKind.Vpp }],
                Cursors = [new ScopeCursor { Position = 0.2 }, new ScopeCursor { Position = 0.6 }]
            }
        }, C(0, 255, 0)),
        ["PidController"] = () => (new PidControllerSeries
        {
            Config = new PidControllerConfig
            {
                Setpoint = Wave(20, i => i < 5 ? 40 : 70),
                ProcessVariable = Wave(20, i => i < 5 ? 40 : 70 - 30 * Math.Exp(-(i - 5) / 3.0)),
                ControlOutput = Wave(20, i => i < 5 ? 20 : 20 + 50 * Math.Exp(-(i - 5) / 4.0))
            }
        }, C(0, 180, 255)),
        ["PowerMeter"] = () => (new PowerMeterWidget
        {
            Config = new PowerMeterConfig { Watts = 650, Voltage = 230, Current = 2.8, TotalKwh = 12.3 }
        }, C(0, 180, 255)),
        ["RadarSweep"] = () => (new RadarSweepSeries
        {
            Config = new RadarSweepConfig
            {
                SweepAngleDeg = 60,
                Targets = [new RadarTarget { RangeNormalized = 0.6, BearingDeg = 45 }, new RadarTarget { RangeNormalized = 0.3, BearingDeg = 200, Intensity = 0.5 }],
                WarningSectors = [new WarningSector { StartBearingDeg = 90, EndBearingDeg = 135 }]
            }
        }, C(0, 255, 0)),
        ["RadialGauge"] = () => (new RadialGaugeSeries
        {
            Config = new RadialGaugeConfig
            {
                ColorZones =
                [
                    new GaugeColorZone { StartValue = 0, EndValue = 60, Color = C(40, 180, 80) },
                    new GaugeColorZone { StartValue = 60, EndValue = 85, Color = C(230, 180, 0) },
                    new GaugeColorZone { StartValue = 85, EndValue = 100, Color = C(210, 40, 40) },
                ],
                Needles = [new GaugeNeedle { Value = 72 }]
            }
        }, C(40, 180, 80)),
        ["SegmentedBar"] = () => (new SegmentedBarSeries
        {
            Config = new SegmentedBarConfig { Channels = [new SegmentedBarChannel { Value = 72, Label = "L" }, new SegmentedBarChannel { Value = 55, Label = "R" }] }
        }, C(0, 200, 0)),
        ["SkyView"] = () => (new SkyViewSeries
        {
            Config = new SkyViewConfig
            {
                Satellites =
                [
                    new SatelliteInfo { Prn = 5, Constellation = GnssConstellation.Gps, AzimuthDeg = 45, ElevationDeg = 60, SnrDb = 42 },
                    new SatelliteInfo { Prn = 12, Constellation = GnssConstellation.Galileo, AzimuthDeg = 200, ElevationDeg = 30, SnrDb = 35 },
                    new SatelliteInfo { Prn = 22, Constellation = GnssConstellation.Glonass, AzimuthDeg = 300, ElevationDeg = 15, SnrDb = 20 },
                ]
            }
        }, SkyViewConfig.ConstellationColor(GnssConstellation.Gps)),
        ["SpectrumAnalyzer"] = () =>
        {
            var spectrum = new SpectrumAnalyzerSeries { Config = new SpectrumAnalyzerConfig { Magnitudes = [-90, -60, -45, -30, -60, -75, -60, -100] } };
            // The expected colour is the midpoint between the configured bar and bar-top colours,
            // taken through the series' own LerpColor, so the check follows those config defaults.
            return (spectrum, SpectrumAnalyzerSeries.LerpColor(spectrum.Config.BarColor, spectrum.Config.BarTopColor, 0.5));
        },
        ["StatusLamp"] = () => (new StatusLampWidget
        {
            Config = new StatusLampConfig
            {
                Lamps = [new StatusLamp { Label = "Pump", IsOn = true }, new StatusLamp { Label = "Fan" }, new StatusLamp { Label = "Valve", IsOn = true }]
            }
        }, C(0, 220, 0)),
        ["Thermometer"] = () => (new ThermometerSeries
        {
            Config = new ThermometerConfig { Value = 72, Thresholds = [new ThermometerThreshold { Value = 60, Color = C(255, 140, 0) }] }
        }, C(255, 140, 0)),
        ["TrendIndicator"] = () => (new TrendIndicatorWidget
        {
            Config = new TrendIndicatorConfig { Direction = TrendDirection.Up, SparklineValues = [3, 4, 3.5, 5, 6] }
        }, C(0, 200, 100)),
        ["VuMeter"] = () => (new VuMeterSeries
        {
            Config = new VuMeterConfig { RmsLevel = -12, PeakLevel = -3, Orientation = LinearGaugeOrientation.Horizontal }
        }, C(0, 200, 0)),
        ["Waterfall"] = () =>
        {
            // MaxRows 20 leaves room for all eight frames pushed below.
            var waterfall = new WaterfallSeries { Config = new WaterfallConfig { MaxRows = 20 } };
            // Each frame has 32 bins at -60 and a single bin at -30 that moves right by one per
            // frame, from bin 10 to bin 17.
            for (int k = 0; k < 8; k++)
                waterfall.PushFrame(Wave(32, i => i == 10 + k ? -30 : -60));
            // The expected colour is the thermal palette sampled at its midpoint.
            return (waterfall, WaterfallSeries.PaletteColor(SpectrogramPalette.Thermal, 0.5));
        },
        ["XYZSurface"] = () => (new XYZSurfaceSeries
        {
            Config = new XYZSurfaceConfig
            {
                ZValues = Enumerable.Range(0, 5).Select(r => Wave(5, c => Math.Min(1, 0.2 + 0.25 * (r + c)))).ToArray(),
                RenderMode = SurfaceRenderMode.Solid
            }
        }, HeatmapSeries.PaletteColor(HeatmapPalette.Viridis, 1.0)),
    };

    /// <summary>
    /// xUnit reads one case name per key here, so each entry added to Cases becomes another run of
    /// the main theory.
    /// </summary>
    public static TheoryData<string> SeriesNames => new(Cases.Keys);

    /// <summary>
    /// Png is the decoded image, Series holds the JSON commands between the plot's PushClip and its
    /// matching PopClip, and Plot is the rectangle that PushClip carries.
    /// </summary>
    private sealed record Rendered(SKBitmap Png, List<JsonElement> Series, Rect Plot);

    /// <summary>Renders through ChartSurface; Series holds the JSON commands inside the plot clip.</summary>
    private static Rendered Render(IRenderableSeries series)
    {
        // A fixed 400×300 surface gives every test the same plot rect; the using declaration
        // disposes it when Render returns.
        using var surface = new ChartSurface { Width = 400, Height = 300 };
        surface.AddSeries(series);
        var bytes = surface.RenderToBytes();
        // Clone detaches each element from the parsed JsonDocument, so the list stays readable
        // after Render returns.
        var all = JsonDocument.Parse(surface.ExportToJson()).RootElement.EnumerateArray().Select(e => e.Clone()).ToList();
        // The first PushClip is taken as the plot clip. If there is none, FindIndex gives -1 and
        // the indexer on the next line throws ArgumentOutOfRangeException.
        int start = all.FindIndex(c => Type(c) == "PushClip");
        var clip = all[start];
        // Plot is built from the clip's own x, y, width and height, so every later bound check
        // uses exactly the rect the surface clipped to.
        var plot = new Rect(clip.GetProperty("x").GetDouble(), clip.GetProperty("y").GetDouble(),
            clip.GetProperty("width").GetDouble(), clip.GetProperty("height").GetDouble());
        var inside = new List<JsonElement>();
        // The loop has no end condition. It stops only at the PopClip that closes the first
        // PushClip, and it runs past the end of the list and throws if that PopClip is missing.
        for (int i = start + 1, depth = 0; ; i++)
        {
            string t = Type(all[i]);
            if (t == "PushClip") depth++;
            else if (t == "PopClip" && depth-- == 0) break;
            inside.Add(all[i]);
        }
        return new Rendered(SKBitmap.Decode(bytes), inside, plot);
    }

    private static string Type(JsonElement c) => c.GetProperty("type").GetString()!;
    private static double Num(JsonElement c, string name) => c.GetProperty(name).GetDouble();
    /// <summary>
    /// Returns null when the command has no such property, so optional fields such as text can be
    /// compared without throwing.
    /// </summary>
    private static string? Str(JsonElement c, string name) => c.TryGetProperty(name, out var v) ? v.GetString() : null;

    /// <summary>
    /// Maps a command to the points it reaches. A line gives both ends, text its anchor, a
    /// rectangle two opposite corners, and an ellipse its bounding-box corners; any other type
    /// gives the x, y pairs of its "points" array.
    /// </summary>
    private static IEnumerable<(double X, double Y)> Points(JsonElement c)
    {
        switch (Type(c))
        {
            case "DrawLine":
                return [(Num(c, "x1"), Num(c, "y1")), (Num(c, "x2"), Num(c, "y2"))];
            case "DrawText":
                return [(Num(c, "x1"), Num(c, "y1"))];
            case "DrawRect" or "FillRect":
                return [(Num(c, "x"), Num(c, "y")), (Num(c, "x") + Num(c, "width"), Num(c, "y") + Num(c, "height"))];
            case "DrawEllipse" or "FillEllipse":
                return [(Num(c, "cx") - Num(c, "rx"), Num(c, "cy") - Num(c, "ry")), (Num(c, "cx") + Num(c, "rx"), Num(c, "cy") + Num(c, "ry"))];
            default:
                // Any command type not listed above must carry a "points" array, or GetProperty
                // throws KeyNotFoundException and the test fails.
                var p = c.GetProperty("points").EnumerateArray().Select(e => e.GetDouble()).ToArray();
                // The array is read as [x0, y0, x1, y1, …]; an odd trailing value is dropped by
                // the integer division.
                return Enumerable.Range(0, p.Length / 2).Select(i => (p[2 * i], p[2 * i + 1]));
        }
    }

    /// <summary>
    /// Each RGB channel may differ by up to tol, inclusive. Alpha is not compared, so anti-aliased
    /// and blended pixels can still match.
    /// </summary>
    private static bool Near(SKColor p, ChartColor c, int tol = 24)
        => Math.Abs(p.Red - c.R) <= tol && Math.Abs(p.Green - c.G) <= tol && Math.Abs(p.Blue - c.B) <= tol;

    /// <summary>
    /// Collects only pixels inside the plot, so anything painted outside it cannot satisfy a colour
    /// check.
    /// </summary>
    private static List<(int X, int Y)> PixelsOf(Rendered r, ChartColor c)
    {
        var found = new List<(int, int)>();
        var px = r.Png.Pixels;
        // Ceiling on the start and truncation on the end keep only whole rows and columns inside
        // the plot. With Plot.Y = 10.4 and Bottom = 290.7, rows 11 through 289 are scanned.
        for (int y = (int)Math.Ceiling(r.Plot.Y); y < (int)r.Plot.Bottom; y++)
            for (int x = (int)Math.Ceiling(r.Plot.X); x < (int)r.Plot.Right; x++)
                if (Near(px[y * r.Png.Width + x], c)) found.Add((x, y));
        return found;
    }

    /// <summary>
    /// Runs once per Cases key. The series must emit commands inside the plot clip, every point of
    /// those commands must lie within the plot widened by one pixel on each side, and the PNG must
    /// show the case's colour there.
    /// </summary>
    [Theory]
    [MemberData(nameof(SeriesNames))]
    public void Series_RendersThroughChartSurface_InsideThePlot_InItsColour(string name)
    {
        var (series, colour) = Cases[name]();
        var r = Render(series);

        // An empty command list would pass the bound loop vacuously, so at least one command is
        // required first.
        Assert.NotEmpty(r.Series);
        foreach (var c in r.Series)
            foreach (var (x, y) in Points(c))
                Assert.True(x >= r.Plot.X - 1 && x <= r.Plot.Right + 1 && y >= r.Plot.Y - 1 && y <= r.Plot.Bottom + 1,
                    $"{name}: {c} reaches ({x:F1}, {y:F1}) outside the plot {r.Plot.X:F1},{r.Plot.Y:F1} {r.Plot.Width:F1}x{r.Plot.Height:F1}");
        // Requiring four pixels rather than one keeps a single stray anti-aliased pixel from
        // passing the colour check.
        Assert.True(PixelsOf(r, colour).Count >= 4, $"{name}: too few pixels of {colour.R},{colour.G},{colour.B}");
    }

    /// <summary>
    /// Each row gives the unpadded ranges the data should need: polar 0..360 by 0..8, radar 0..4 by
    /// 0..9, donut 0..3 by 0..100.
    /// </summary>
    [Theory]
    [InlineData("polar", 360, 8)]
    [InlineData("radar", 4, 9)]
    [InlineData("donut", 3, 100)]
    public void ChartSurface_RangesForPolarRadarDonut(string kind, double xMax, double yMax)
    {
        IRenderableSeries series;
        if (kind == "polar")
            // The radius is the largest |y|: -8..5 gives 0..8; the angle axis is always 0..360.
            series = new PolarLineSeries { DataSeries = DataSeriesFactory.CreateXySeries([0, 90, 180, 270], [-8, 2, 5, 3]) };
        else if (kind == "radar")
        {
            // |values| of every dataset over MaxValue 3 give 0..9; the first dataset's 4 spokes give 0..4.
            var radar = new RadarChartSeries { MaxValue = 3 };
            radar.AddDataset([1, -7, 2, 4]);
            radar.AddDataset([9, 1, 1, 1, 1]);
            series = radar;
        }
        else
            series = Donut(); // 3 segments summing to 100
        // Matching ids tie the series to the two axes registered below, whose ranges the
        // assertions read.
        series.XAxisId = "x";
        series.YAxisId = "y";
        var xAxis = new NumericAxis { Id = "x", Alignment = AxisAlignment.Bottom };
        var yAxis = new NumericAxis { Id = "y", Alignment = AxisAlignment.Left };
        using var surface = new ChartSurface { Width = 400, Height = 300 };
        surface.AddAxis(xAxis);
        surface.AddAxis(yAxis);
        surface.AddSeries(series);
        // The export is called only so the surface lays the chart out and sets the axis ranges;
        // the JSON itself is discarded.
        surface.ExportToJson();

        // Registered axes grow by their own GrowByFraction, 5 %.
        Assert.Equal(-0.05 * xMax, xAxis.VisibleRange.Min, 9);
        // With xMax = 360 the visible range must be -18..378; the precision argument 9 compares to
        // nine decimal places.
        Assert.Equal(1.05 * xMax, xAxis.VisibleRange.Max, 9);
        Assert.Equal(-0.05 * yMax, yAxis.VisibleRange.Min, 9);
        Assert.Equal(1.05 * yMax, yAxis.VisibleRange.Max, 9);
    }

    [Fact]
    public void RadialGauge_ColourZonesCoverTheirOwnValues()
    {
        var green = C(40, 180, 80);
        // MajorTickCount 0 leaves no tick marks on the dial, so the sampled pixels see only the
        // zone's arc.
        var cfg = new RadialGaugeConfig { ColorZones = [new GaugeColorZone { StartValue = 0, EndValue = 60, Color = green }], MajorTickCount = 0 };
        var r = Render(new RadialGaugeSeries { Config = cfg });
        double cx = r.Plot.X + r.Plot.Width / 2, cy = r.Plot.Y + r.Plot.Height / 2;
        // The sample ring sits at 85 % of half the smaller plot side, and the test relies on the
        // zone arc covering that radius.
        double radius = Math.Min(r.Plot.Width, r.Plot.Height) / 2 * 0.85;
        bool GreenAt(double angleDeg)
        {
            double a = angleDeg * Math.PI / 180;
            // Screen y grows downward, so subtracting the sine makes angles run counter-clockwise
            // from the right: 90 points straight up and 270 straight down.
            return Near(r.Png.GetPixel((int)(cx + radius * Math.Cos(a)), (int)(cy - radius * Math.Sin(a))), green);
        }

        // 3, 30 and 57 sit near both ends and at the middle of the 0..60 zone, and 63 and 90 lie
        // beyond it; each value is turned into a dial angle by the series' own ValueToAngle.
        foreach (double v in new[] { 3, 30, 57 })
            Assert.True(GreenAt(RadialGaugeSeries.ValueToAngle(v, cfg)), $"value {v} is not under the 0-60 zone");
        foreach (double v in new[] { 63, 90 })
            Assert.False(GreenAt(RadialGaugeSeries.ValueToAngle(v, cfg)), $"value {v} is under the 0-60 zone");
        Assert.False(GreenAt(270), "the zone runs through the gap below the dial");
    }

    /// <summary>
    /// texts lists a widget's labels separated by '|'. Each must be drawn exactly once and
    /// centre-aligned, and the first one's anchor must sit at firstXFraction of the plot width; for
    /// example, StatusLamp's Pump label must be anchored at Plot.X + Plot.Width / 8.
    /// </summary>
    [Theory]
    [InlineData("NumericReadout", 0.5, "42.50 °C|+1.25/s")]
    [InlineData("BatteryIndicator", 0.5, "80%")]
    [InlineData("StatusLamp", 0.125, "Pump|Fan|Valve")]
    [InlineData("PowerMeter", 0.5, "650 W|230.0V|2.80A|12.30 kWh")]
    [InlineData("Compass", 0.5, "30°|N|NE|E|S|W")]
    [InlineData("VuMeter", 0.075, "-60|-36|0")]
    [InlineData("RadialGauge", 0.5, "72.0|0|100")]
    [InlineData("RadarChart", 0.5, "Speed|Range|Comfort")]
    [InlineData("LinearGauge", 0.5, "65.0")]
    public void WidgetLabels_AnchoredAtACentre_AreCentredOnIt(string name, double firstXFraction, string texts)
    {
        var r = Render(Cases[name]().Series);
        var drawn = r.Series.Where(c => Type(c) == "DrawText").ToList();
        // Single throws if a label is missing or drawn twice, so duplicates also fail the test.
        var labels = texts.Split('|').Select(t => drawn.Single(c => Str(c, "text") == t)).ToList();

        Assert.All(labels, c => Assert.Equal("center", Str(c, "textAlign")));
        // Only x is checked, and only for the first label, to six decimal places.
        Assert.Equal(r.Plot.X + r.Plot.Width * firstXFraction, Num(labels[0], "x1"), 6);
    }

    [Fact]
    public void Dial_AtHalfRange_PointsStraightUp()
    {
        // Only the type and value are set; the test expects exactly one rim ellipse and one
        // pointer line from this single channel.
        var dial = new ControlChannel { InputType = ControlInputType.Dial, CurrentValue = 50 };
        var r = Render(new BidirectionalControlWidget { Config = new BidirectionalControlConfig { Channels = [dial] } });
        var rim = r.Series.Single(c => Type(c) == "DrawEllipse");
        var pointer = r.Series.Single(c => Type(c) == "DrawLine");

        Assert.Equal(Num(rim, "cx"), Num(pointer, "x2"), 6);
        // The pointer end must share the rim centre's x and lie 16 × 0.8 = 12.8 units above its
        // centre, so the pointer is exactly vertical.
        Assert.Equal(Num(rim, "cy") - 16 * 0.8, Num(pointer, "y2"), 6);
    }

    /// <summary>
    /// With LiveIndex 1 the trail runs only from the first fix to the second, so exactly one trail
    /// segment is expected, and it must end at the centre of the single filled dot.
    /// </summary>
    [Fact]
    public void GpsTrack_Trail_EndsAtTheLiveDot()
    {
        var series = (GpsTrackSeries)Cases["GpsTrack"]().Series;
        series.Config.LiveIndex = 1;
        var r = Render(series);
        var dot = r.Series.Single(c => Type(c) == "FillEllipse");
        // The counts 6 and 1 tie this test to the number of grid lines drawn before the trail and
        // to the heading line being drawn last.
        var trail = r.Series.Where(c => Type(c) == "DrawLine").Skip(6).SkipLast(1).ToList(); // after the grid, before the heading

        var last = Assert.Single(trail);
        Assert.Equal(Num(dot, "cx"), Num(last, "x2"), 6);
        Assert.Equal(Num(dot, "cy"), Num(last, "y2"), 6);
    }

    /// <summary>
    /// With MinDb above MaxDb the dB range is inverted, yet the test still expects one bar per band
    /// with each height within 0..plot height.
    /// </summary>
    [Fact]
    public void OctaveBand_WithMinDbAboveMaxDb_StillDrawsEveryBar()
    {
        var r = Render(new OctaveBandAnalyzerSeries { Config = new OctaveBandConfig { MinDb = 10, BandLevels = [-20, 5, 20] } });
        // The first FillRect is skipped, and the remaining ones are taken as the three bars.
        var heights = r.Series.Where(c => Type(c) == "FillRect").Skip(1).Select(c => Num(c, "height")).ToList();

        Assert.Equal(3, heights.Count);
        Assert.All(heights, h => Assert.InRange(h, 0, r.Plot.Height));
    }

    [Fact]
    public void Oscilloscope_CursorReadouts_AreInVoltsAndSeconds()
    {
        // Two horizontal cursors at 0.25 and 0.75 give the voltage readout and two vertical ones
        // at 0.2 and 0.6 give the time readout; the readouts are matched as exact strings with
        // three decimals.
        var r = Render(new OscilloscopeSeries
        {
            Config = new OscilloscopeConfig
            {
                Channels = [new OscilloscopeChannel { Label = "CH1", VoltsPerDiv = 0.5, Samples = [0, 1] }],
                Cursors =
                [
                    new ScopeCursor { Position = 0.25, IsHorizontal = true }, new ScopeCursor { Position = 0.75, IsHorizontal = true },
                    new ScopeCursor { Position = 0.2 }, new ScopeCursor { Position = 0.6 },
                ]
            }
        });
        var texts = r.Series.Where(c => Type(c) == "DrawText").Select(c => Str(c, "text")).ToList();

        Assert.Contains("ΔV: 2.000", texts); // half the screen: 4 of 8 divisions at 0.5 V/div
        Assert.Contains("Δt: 0.004", texts); // 0.4 of 10 divisions at 1 ms/div
    }

    [Fact]
    public void RadarSweep_WarningSector_ShadesItsBearingSpan()
    {
        var r = Render(Cases["RadarSweep"]().Series); // sector 90..135, translucent red
        // Both sample points are projected with the series' own PolarToScreen at 0.8 of a radius
        // equal to half the smaller plot side minus 10, around the plot centre.
        double radius = Math.Min(r.Plot.Width, r.Plot.Height) / 2 - 10;
        SKColor At(double bearing)
        {
            var (x, y) = RadarSweepSeries.PolarToScreen(bearing, 0.8, r.Plot.X + r.Plot.Width / 2, r.Plot.Y + r.Plot.Height / 2, radius);
            return r.Png.GetPixel((int)x, (int)y);
        }

        // 112.5 is the middle of the 90..135 sector and 292.5 is the bearing opposite it; the
        // shaded side must carry at least 21 more red.
        Assert.True(At(112.5).Red > At(292.5).Red + 20, $"{At(112.5)} inside the sector, {At(292.5)} opposite it");
    }

    [Fact]
    public void NumericReadout_ValueText_IsCentredInThePng()
    {
        var r = Render(Cases["NumericReadout"]().Series);
        // Every white pixel in the plot counts, not only the value's digits.
        var white = PixelsOf(r, C(255, 255, 255));

        Assert.NotEmpty(white);
        double mid = (white.Min(p => p.X) + white.Max(p => p.X)) / 2.0;
        // The midpoint between the leftmost and rightmost white pixels must fall within 3 pixels
        // of the plot's horizontal centre.
        Assert.InRange(mid, r.Plot.X + r.Plot.Width / 2 - 3, r.Plot.X + r.Plot.Width / 2 + 3);
    }

    [Theory]
    [InlineData(DonutLabelPlacement.Inside)]
    [InlineData(DonutLabelPlacement.Outside)]
    public void Donut_LabelAndPercentage_AreTwoStackedTextCommands(DonutLabelPlacement placement)
    {
        var donut = Donut();
        // LabelPlacement is typed as an int, so the enum is cast.
        donut.Config.LabelPlacement = (int)placement;
        var r = Render(donut);
        var texts = r.Series.Where(c => Type(c) == "DrawText").ToList();

        // Label and percentage must be separate commands rather than one text with a line break.
        Assert.DoesNotContain(texts, c => Str(c, "text")!.Contains('\n'));
        var name = texts.Single(c => Str(c, "text") == "CPU");
        var pct = texts.Single(c => Str(c, "text") == "50.0%");
        Assert.Equal(Num(name, "x1"), Num(pct, "x1"), 6);
        // The percentage must share the label's x and sit 12 × 1.25 = 15 units below it.
        Assert.Equal(Num(name, "y1") + 12 * 1.25, Num(pct, "y1"), 6);
        // Six texts means exactly one label and one percentage for each of the three segments,
        // with nothing else.
        Assert.Equal(6, texts.Count);
    }
}
