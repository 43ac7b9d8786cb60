using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

/// <summary>
/// A dedicated waterfall / spectrogram series that maintains a rolling history
/// of FFT frames and renders them as coloured rows (scrolls upward).
/// Entirely self-contained — no dependency on the base class.
/// </summary>
public sealed class WaterfallSeries : IRenderableSeries
{
    /// <summary>
    /// Holds at most MaxRows frames; once full, the oldest slot is overwritten in ring order.
    /// </summary>
    private readonly List<double[]> _rows = new();
    private int _head; // ring-buffer write pointer

    public IDataSeries? DataSeries { get; set; }
    public string       XAxisId    { get; set; } = "DefaultXAxis";
    public string       YAxisId    { get; set; } = "DefaultYAxis";
    public WaterfallConfig Config  { get; set; } = new();

    /// <summary>Push a new FFT frame into the rolling history.</summary>
    public void PushFrame(double[] magnitudes)
    {
        int maxRows = Config.MaxRows;
        if (_rows.Count < maxRows)
        {
            // Frames are cloned so a caller reusing its buffer does not change rows already
            // stored.
            _rows.Add((double[])magnitudes.Clone());
        }
        else
        {
            _rows[_head] = (double[])magnitudes.Clone();
        }

        // _head wraps at MaxRows, so it points at the oldest row once the buffer is full. MaxRows
        // must stay positive, or the modulo throws.
        _head = (_head + 1) % maxRows;
    }

    /// <summary>Number of rows currently stored.</summary>
    public int RowCount => System.Math.Min(_rows.Count, Config.MaxRows);

    public void OnDraw(RenderCommandList commands, RenderPassData passData)
    {
        var cfg    = Config;
        var bounds = passData.SeriesRect;

        // Draw background
        commands.Add(new RenderCommand
        {
            Type      = RenderCommandType.FillRect,
            Bounds    = bounds,
            FillColor = cfg.BackgroundColor,
        });

        int rows = RowCount;
        if (rows == 0)
        {
            return;
        }

        // Row height comes from MaxRows, not the stored count, so a partly filled history leaves
        // empty space at the bottom.
        double rowH    = bounds.Height / cfg.MaxRows;
        double range   = cfg.MaxDb - cfg.MinDb;

        // Draw rows from oldest (top) to newest (bottom)
        for (int row = 0; row < rows; row++)
        {
            // Oldest row first, newest last.
            // _head is the write pointer (points to the NEXT slot to write).
            // The newest committed row is at (_head - 1).
            // The oldest row is at (_head - rows) mod maxRows.
            int srcIdx = (_head - rows + row + cfg.MaxRows) % cfg.MaxRows;
            var frame  = _rows[srcIdx];

            // Frames may differ in length; each row divides the full width by its own bin count,
            // and empty frames leave their row blank.
            int bins = frame.Length;
            if (bins == 0)
            {
                continue;
            }

            double binW = bounds.Width / bins;
            double y    = bounds.Y + row * rowH;

            for (int bin = 0; bin < bins; bin++)
            {
                // Values outside MinDb..MaxDb are pinned before mapping, so out-of-range bins show
                // as the palette ends.
                double db = System.Math.Clamp(frame[bin], cfg.MinDb, cfg.MaxDb);
                double t  = range != 0 ? (db - cfg.MinDb) / range : 0.0;

                var color = PaletteColor(cfg.Palette, t);

                double x = bounds.X + bin * binW;

                commands.Add(new RenderCommand
                {
                    Type      = RenderCommandType.FillRect,
                    Bounds    = new Rect(x, y, binW, rowH),
                    FillColor = color,
                });
            }
        }
    }

    // ── Static colour helper ──────────────────────────────────────────────

    public static ChartColor PaletteColor(SpectrogramPalette palette, double t)
    {
        // Clamping here keeps every branch below inside 0..255 before the byte casts.
        t = System.Math.Clamp(t, 0.0, 1.0);

        return palette switch
        {
            SpectrogramPalette.Grayscale =>
                ChartColor.FromRgb(
                    (byte)(t * 255),
                    (byte)(t * 255),
                    (byte)(t * 255)),

            SpectrogramPalette.Thermal =>
                ThermalColor(t),

            SpectrogramPalette.BlueHot =>
                BlueHotColor(t),

            SpectrogramPalette.Rainbow =>
                RainbowColor(t),

            _ => ChartColor.FromRgb(0, 0, 0),
        };
    }

    private static ChartColor ThermalColor(double t)
    {
        // Black → blue → red → yellow → white
        byte r, g, b;

        if (t < 0.25)
        {
            // Each quarter of t rescales to s in 0..1; t 0.375 gives s 0.5, so r 127 and b 127.
            double s = t / 0.25;
            r = 0;
            g = 0;
            b = (byte)(s * 255);
        }
        else if (t < 0.50)
        {
            double s = (t - 0.25) / 0.25;
            r = (byte)(s * 255);
            g = 0;
            b = (byte)(255 * (1 - s));
        }
        else if (t < 0.75)
        {
            double s = (t - 0.50) / 0.25;
            r = 255;
            g = (byte)(s * 255);
            b = 0;
        }
        else
        {
            double s = (t - 0.75) / 0.25;
            r = 255;
            g = 255;
            b = (byte)(s * 255);
        }

        return ChartColor.FromRgb(r, g, b);
    }

    private static ChartColor BlueHotColor(double t)
    {
        // Black → deep blue → cyan → white
        byte r, g, b;

        if (t < 0.33)
        {
            double s = t / 0.33;
            r = 0;
            g = 0;
            b = (byte)(s * 255);
        }
        else if (t < 0.66)
        {
            double s = (t - 0.33) / 0.33;
            r = 0;
            g = (byte)(s * 255);
            b = 255;
        }
        else
        {
            // The last band is 0.34 wide so that t 1.0 reaches s 1.0 and pure white.
            double s = (t - 0.66) / 0.34;
            r = (byte)(s * 255);
            g = 255;
            b = 255;
        }

        return ChartColor.FromRgb(r, g, b);
    }

    private static ChartColor RainbowColor(double t)
    {
        // HSV hue sweep: t 0→1 mapped to hue 0→300 degrees (no wrap back to red)
        double hue = t * 300.0; // 0–300
        double s   = 1.0;
        double v   = 1.0;

        double c = v * s;
        double x = c * (1 - System.Math.Abs((hue / 60.0) % 2 - 1));
        double m = v - c;

        double r, g, b;

        if (hue < 60)      { r = c; g = x; b = 0; }
        else if (hue < 120){ r = x; g = c; b = 0; }
        else if (hue < 180){ r = 0; g = c; b = x; }
        else if (hue < 240){ r = 0; g = x; b = c; }
        else               { r = x; g = 0; b = c; }

        return ChartColor.FromRgb(
            (byte)((r + m) * 255),
            (byte)((g + m) * 255),
            (byte)((b + m) * 255));
    }
}

public sealed class WaterfallConfig
{
    public double MaxDb { get; init; }
    /// <summary>
    /// MaxDb has no initialiser and defaults to 0, giving a −120..0 dB scale.
    /// </summary>
    public double MinDb { get; init; } = -120.0;

    public SpectrogramPalette Palette { get; init; } = SpectrogramPalette.Thermal;

    /// <summary>Maximum number of rows to keep in the rolling history.</summary>
    public int MaxRows { get; init; } = 100;

    public ChartColor BackgroundColor { get; init; } = ChartColor.FromRgb(0, 0, 0);
}
