/*
 * A contract for an identified, togglable series that appends its 3D commands for each render
 * pass.
 */
using Ixsarel.Core.Commands;
using Ixsarel.Core.Primitives;

namespace Ixsarel.Core.Series;

public interface I3DRenderableSeries
{
    string SeriesId { get; set; }
    bool IsVisible { get; set; }
    void OnDraw3D(RenderCommandList3D commands, Rendering.RenderPassData3D passData);
}
