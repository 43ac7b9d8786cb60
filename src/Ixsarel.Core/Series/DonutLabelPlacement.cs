namespace Ixsarel.Core.Series;

/// <summary>Where <see cref="DonutSeries"/> places its slice labels.</summary>
public enum DonutLabelPlacement { Inside, Outside }
