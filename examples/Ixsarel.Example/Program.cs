using Ixsarel.Core.Axes;
using Ixsarel.Core.Primitives;
using Ixsarel.Core.Series;
using Ixsarel.Python;

// Draws a line chart to the PNG path given on the command line and writes its web commands
// beside it as JSON.
string path = args.Length > 0 ? args[0] : "chart.png";

double[] xs = Enumerable.Range(0, 50).Select(i => (double)i).ToArray();
double[] ys = xs.Select(x => 50 + 40 * Math.Sin(x / 8)).ToArray();

using var surface = new ChartSurface { Width = 800, Height = 600 };
surface.BackgroundColor = ChartColor.FromRgb(30, 30, 30);
surface.AddAxis(new NumericAxis { Id = "x", Alignment = AxisAlignment.Bottom });
surface.AddAxis(new NumericAxis { Id = "y", Alignment = AxisAlignment.Left });

var data = DataSeriesFactory.CreateXySeries(xs, ys);
var line = new FastLineRenderableSeries { DataSeries = data, XAxisId = "x", YAxisId = "y" };
surface.AddSeries(line);

surface.RenderToFile(path);
File.WriteAllText(Path.ChangeExtension(path, ".json"), surface.ExportToJson());
Console.WriteLine($"Wrote {Path.GetFullPath(path)}");
