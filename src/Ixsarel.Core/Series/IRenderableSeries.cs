/*
 * Contract for a drawable series: it holds an optional IDataSeries and axis ids, and draws through
 * OnDraw.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Rendering;
using Ixsarel.Data.Series;

namespace Ixsarel.Core.Series;

public interface IRenderableSeries
{
    IDataSeries? DataSeries { get; set; }
    string? XAxisId { get; set; }
    string? YAxisId { get; set; }
    void OnDraw(RenderCommandList commands, RenderPassData passData);
}
