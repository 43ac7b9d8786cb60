using System.Numerics;

namespace Ixsarel.Core.Rendering
{
    /// <summary>
    /// Background gradient configuration for 3D environment.
    /// </summary>
    public sealed record BackgroundConfig3D
    {
        /// <summary>Gets the gradient direction and style.</summary>
        public BackgroundGradientStyle3D Style { get; init; } = BackgroundGradientStyle3D.TopToBottom;

        /// <summary>Gets the top color of the gradient.</summary>
        public Vector4 TopColor { get; init; } = new(0.15f, 0.15f, 0.22f, 1f);

        /// <summary>Gets the bottom color of the gradient.</summary>
        public Vector4 BottomColor { get; init; } = new(0.05f, 0.05f, 0.08f, 1f);

        /// <summary>Gets a preset dark mode gradient.</summary>
        public static BackgroundConfig3D DarkMode => new();

        /// <summary>Gets a preset light mode gradient.</summary>
        public static BackgroundConfig3D LightMode => new()
        {
            TopColor = new(0.95f, 0.95f, 0.97f, 1f),
            BottomColor = new(0.85f, 0.85f, 0.9f, 1f),
        };
    }
}
