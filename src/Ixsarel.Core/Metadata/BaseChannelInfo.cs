/*
 * Enumerations for a channel's stored value type and the role its values play in a dataset.
 */
namespace Ixsarel.Core.Metadata;

public enum ChannelDataType
{
    Float64,
    Float32,
    Float16,
    Int32,
    Int16,
    UInt8,
    Boolean,
    String,
}

public enum ChannelRole
{
    Value,
    XAxis,
    YAxis,
    ZAxis,
    Time,
    Classification,
    Intensity,
    Color,
    Latitude,
    Longitude,
    Status,
}
