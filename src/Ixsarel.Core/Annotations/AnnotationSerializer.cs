/*
 * Converts annotations to and from an indented camel-case JSON array through one flat
 * AnnotationEntry shape. Serialize maps each annotation through ToEntry, and Deserialize maps each
 * entry back through FromEntry, which picks the concrete class from the Type string. Only
 * identity, text, visibility, coordinates and the size or thickness fields are written, so colors,
 * Tag, ScreenOffset and padding come back at class defaults.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ixsarel.Core.Annotations;

/// <summary>
/// Serializes and deserializes annotations to/from JSON.
/// </summary>
public static class AnnotationSerializer
{
    /// <summary>
    /// Both directions share these options, so the camel-case names that are written are the names
    /// expected on read; a null Text is left out of the output.
    /// </summary>
    private static readonly JsonSerializerOptions s_options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Every annotation kind uses this one shape, and fields a kind does not use stay 0; for
    /// example, a Text entry has X2, Y2 and both thicknesses at 0.
    /// </summary>
    private sealed class AnnotationEntry
    {
        public string Id { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public string? Text { get; set; }
        public bool IsVisible { get; set; } = true;
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
        public double FontSize { get; set; }
        public double LineThickness { get; set; }
        public double StrokeThickness { get; set; }
    }

    /// <summary>Serializes a list of annotations to a JSON string.</summary>
    public static string Serialize(IReadOnlyList<IAnnotation> annotations)
    {
        ArgumentNullException.ThrowIfNull(annotations);
        var entries = new List<AnnotationEntry>(annotations.Count);
        foreach (var a in annotations)
            entries.Add(ToEntry(a));
        return JsonSerializer.Serialize(entries, s_options);
    }

    /// <summary>Deserializes a JSON string to a list of annotations.</summary>
    public static IReadOnlyList<IAnnotation> Deserialize(string json)
    {
        ArgumentNullException.ThrowIfNull(json);
        var entries = JsonSerializer.Deserialize<List<AnnotationEntry>>(json, s_options);
        // A JSON literal null deserializes to null here and gives an empty list rather than an
        // exception.
        if (entries is null) return [];

        var result = new List<IAnnotation>(entries.Count);
        foreach (var e in entries)
        {
            var ann = FromEntry(e);
            // Entries whose Type is not Text, Line or Region map to null and are dropped, so the
            // result can be shorter than the input array.
            if (ann is not null)
                result.Add(ann);
        }
        return result;
    }

    private static AnnotationEntry ToEntry(IAnnotation annotation)
    {
        // Id is written for every entry but FromEntry never reads it, so deserialized annotations
        // receive fresh Ids from AnnotationBase.
        var entry = new AnnotationEntry
        {
            Id = annotation.Id,
            Type = annotation.AnnotationType,
            Text = annotation.Text,
            IsVisible = annotation.IsVisible
        };

        // Annotations of any other type keep only the base fields; on read they are dropped unless
        // FromEntry knows their Type.
        switch (annotation)
        {
            case TextAnnotation t:
                entry.X1 = t.X; entry.Y1 = t.Y; entry.FontSize = t.FontSize;
                break;
            case LineAnnotation l:
                entry.X1 = l.X1; entry.Y1 = l.Y1; entry.X2 = l.X2; entry.Y2 = l.Y2;
                entry.LineThickness = l.LineThickness;
                break;
            case RegionAnnotation r:
                entry.X1 = r.X1; entry.Y1 = r.Y1; entry.X2 = r.X2; entry.Y2 = r.Y2;
                entry.StrokeThickness = r.StrokeThickness;
                break;
        }
        return entry;
    }

    /// <summary>
    /// Type matching is exact and case-sensitive. Sizes of zero or less fall back to defaults; for
    /// example, a Line entry with lineThickness 0 comes back with thickness 2.
    /// </summary>
    private static IAnnotation? FromEntry(AnnotationEntry entry) => entry.Type switch
    {
        "Text" => new TextAnnotation
        {
            Text = entry.Text ?? string.Empty,
            IsVisible = entry.IsVisible,
            X = entry.X1,
            Y = entry.Y1,
            FontSize = entry.FontSize > 0 ? entry.FontSize : 11,
        },
        "Line" => new LineAnnotation
        {
            Text = entry.Text ?? string.Empty,
            IsVisible = entry.IsVisible,
            X1 = entry.X1,
            Y1 = entry.Y1,
            X2 = entry.X2,
            Y2 = entry.Y2,
            LineThickness = entry.LineThickness > 0 ? entry.LineThickness : 2,
        },
        "Region" => new RegionAnnotation
        {
            Text = entry.Text ?? string.Empty,
            IsVisible = entry.IsVisible,
            X1 = entry.X1,
            Y1 = entry.Y1,
            X2 = entry.X2,
            Y2 = entry.Y2,
            StrokeThickness = entry.StrokeThickness > 0 ? entry.StrokeThickness : 1,
        },
        _ => null
    };
}
