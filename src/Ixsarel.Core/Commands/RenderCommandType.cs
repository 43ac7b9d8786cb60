namespace Ixsarel.Core.Commands;

/// <summary>Enumerates every supported render command type.</summary>
public enum RenderCommandType
{
    /// <summary>Draw a straight line between two points.</summary>
    DrawLine,

    /// <summary>Draw a connected polyline through an array of points.</summary>
    DrawPolyline,

    /// <summary>Draw an unfilled rectangle.</summary>
    DrawRect,

    /// <summary>Fill a rectangle.</summary>
    FillRect,

    /// <summary>Draw an unfilled ellipse.</summary>
    DrawEllipse,

    /// <summary>Fill an ellipse.</summary>
    FillEllipse,

    /// <summary>Draw an unfilled polygon.</summary>
    DrawPolygon,

    /// <summary>Fill a polygon.</summary>
    FillPolygon,

    /// <summary>Draw a text string.</summary>
    DrawText,

    /// <summary>Measure the bounding box of a text string.</summary>
    MeasureText,

    /// <summary>Draw a bitmap texture, possibly scaled and translucent.</summary>
    DrawBitmap,

    /// <summary>Draw a sprite centered on a position.</summary>
    DrawSprite,

    /// <summary>Push a rectangular clipping region onto the stack.</summary>
    PushClip,

    /// <summary>Pop the most recently pushed clipping region.</summary>
    PopClip,

    /// <summary>Push an affine transformation matrix.</summary>
    PushTransform,

    /// <summary>Pop the most recently pushed transformation matrix.</summary>
    PopTransform,

    /// <summary>Change the compositing blend mode.</summary>
    SetBlendMode,

    /// <summary>Begin an isolated compositing layer.</summary>
    BeginLayer,

    /// <summary>End the current compositing layer.</summary>
    EndLayer,
}
