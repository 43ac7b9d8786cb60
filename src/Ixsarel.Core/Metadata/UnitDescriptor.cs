namespace Ixsarel.Core.Metadata;

/// <summary>
/// Immutable unit descriptor for engineering data with SI-prefixed unit support.
/// Immutable value-like type representing a physical unit.
/// Supports both first-party (instrument drivers with known units) and
/// third-party (browser Web Serial with self-declared units) inputs.
/// </summary>
/// <remarks>
/// <see cref="ToSiFactor"/> converts a value expressed in this unit to SI base units:
/// <c>siValue = (value × ToSiFactor + ToSiOffset)</c>
/// Example: Celsius → SI: ToSiFactor=1.0, ToSiOffset=273.15 (so 0°C = 273.15K).
/// For affine conversions (temperature, pressure), both factor and offset are required.
/// </remarks>
public sealed record UnitDescriptor
{
    /// <summary>SI unit symbol (e.g., "s", "m", "V", "Pa", "°C", "K").</summary>
    required public string Symbol { get; init; }

    /// <summary>Full name of the unit (e.g., "seconds", "meters", "volts").</summary>
    required public string Name { get; init; }

    /// <summary>
    /// Physical quantity type (e.g., "Time", "Length", "Voltage", "Temperature").
    /// Use consistent naming for quantity-aware processing.
    /// </summary>
    public string QuantityType { get; init; } = string.Empty;

    /// <summary>
    /// Multiplicative factor to convert a value in this unit to SI base units.
    /// <c>siValue = value × ToSiFactor + ToSiOffset</c>.
    /// For dimensionless or identity units, set to 1.0.
    /// </summary>
    public double ToSiFactor { get; init; } = 1.0;

    /// <summary>
    /// Additive offset to convert a value in this unit to SI base units.
    /// Zero for multiplicative-only conversions (most units).
    /// Nonzero for affine conversions (Celsius → Kelvin, Fahrenheit → Kelvin).
    /// </summary>
    public double ToSiOffset { get; init; }

    /// <summary>Converts a value in this unit to SI base units.</summary>
    public double ConvertToSi(double value) => value * ToSiFactor + ToSiOffset;

    /// <summary>Converts an SI value back to this unit.</summary>
    public double ConvertFromSi(double siValue) => (siValue - ToSiOffset) / ToSiFactor;

    /// <summary>
    /// Returns a stable human-readable unit label: the name followed by the
    /// symbol in parentheses, or only the name when no symbol is set.
    /// </summary>
    public override string ToString()
    {
        // Checking for empty lets Dimensionless, whose symbol is "", render as plain
        // "dimensionless" without empty parentheses. Example: Celsius gives "degrees Celsius
        // (°C)". Because the label includes both name and symbol, two descriptors sharing a symbol
        // still produce distinct labels when their names differ.
        return string.IsNullOrEmpty(Symbol)
            ? Name
            : $"{Name} ({Symbol})";
    }

    /// <summary>
    /// Commonly used unit descriptors. These are shared singletons
    /// with fixed ToSiFactor/ToSiOffset.
    /// </summary>
    public static UnitDescriptor Dimensionless { get; } = new()
    {
        Symbol = "",
        Name = "dimensionless"
    };

    /// <summary>SI meters.</summary>
    public static UnitDescriptor Meters { get; } = new()
    {
        Symbol = "m",
        Name = "meters",
        QuantityType = "Length"
    };

    /// <summary>SI seconds.</summary>
    public static UnitDescriptor Seconds { get; } = new()
    {
        Symbol = "s",
        Name = "seconds",
        QuantityType = "Time"
    };

    /// <summary>Celsius-to-Kelvin conversion (affine: offset=273.15).</summary>
    public static UnitDescriptor Celsius { get; } = new()
    {
        Symbol = "°C",
        Name = "degrees Celsius",
        QuantityType = "Temperature",
        ToSiFactor = 1.0,
        ToSiOffset = 273.15
    };

    /// <summary>SI volts.</summary>
    public static UnitDescriptor Volts { get; } = new()
    {
        Symbol = "V",
        Name = "volts",
        QuantityType = "Voltage"
    };

    /// <summary>SI pascals.</summary>
    public static UnitDescriptor Pascals { get; } = new()
    {
        Symbol = "Pa",
        Name = "pascals",
        QuantityType = "Pressure"
    };
}
