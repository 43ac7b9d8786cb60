/*
 * Defines a chart theme made of colour, typography, spacing and stroke groups, and resolves named
 * tokens against it. ThemeEngine holds one active theme, which callers swap with ApplyTheme.
 * ResolveToken first checks a widget's override dictionary, then falls back to the matching
 * property of the active theme. ResolveColor and ResolveNumeric build on ResolveToken, turning the
 * text into a ChartColor or a double. Serialize and Deserialize carry a theme through camelCase
 * JSON, and the two presets build a fresh theme on each access.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ixsarel.Core.Primitives;

namespace Ixsarel.Theming;

/// <summary>
/// Core theme definition using JSON-serializable properties.
/// </summary>
public sealed class ThemeColors
{
    /// <summary>
    /// Colours are kept as hex strings and are not checked here; they only reach ChartColor.FromHex
    /// when resolved through ResolveColor.
    /// </summary>
    public string Background { get; init; } = "#0F1115";
    public string Foreground { get; init; } = "#E6E6E6";
    public string Accent { get; init; } = "#4FC3F7";
    public string Grid { get; init; } = "#2A2E36";
}

public sealed class ThemeTypography
{
    public string FontFamily { get; init; } = "Segoe UI";
    /// <summary>
    /// The token lookup returns numeric values as invariant-culture text, so they parse back the
    /// same way under any current culture.
    /// </summary>
    public double BaseSize { get; init; } = 12;
    public double Scale { get; init; } = 1.0;
}

public sealed class ThemeSpacing
{
    public double Padding { get; init; } = 8;
    public double Margin { get; init; } = 4;
    public double ItemGap { get; init; } = 4;
}

public sealed class ThemeStroke
{
    public double LineThickness { get; init; } = 1.0;
    public double Opacity { get; init; } = 1.0;
}

/// <summary>
/// Each group starts as a new default instance, so JSON that leaves out a group still yields that
/// group's defaults.
/// </summary>
public sealed class ChartTheme
{
    public string Name { get; init; } = "default";
    public ThemeColors Colors { get; init; } = new();
    public ThemeTypography Typography { get; init; } = new();
    public ThemeSpacing Spacing { get; init; } = new();
    public ThemeStroke Stroke { get; init; } = new();
}

/// <summary>
/// Manages runtime theme switching, serialization, and resolution of "Global" tokens.
/// Widget theme resolution order:
/// 1. Explicit widget overrides
/// 2. Theme defaults
/// </summary>
public sealed class ThemeEngine
{
    public ChartTheme ActiveTheme { get; private set; } = new();

    /// <summary>
    /// camelCase gives JSON keys such as "colors" and "lineThickness". Name matching is
    /// case-sensitive by default, so PascalCase keys in the input are ignored and those properties
    /// keep their defaults.
    /// </summary>
    private static readonly JsonSerializerOptions s_jsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    public void ApplyTheme(ChartTheme theme)
    {
        // Only the reference changes, and every later token lookup reads the new theme.
        ActiveTheme = theme;
    }

    public static string Serialize(ChartTheme theme) => JsonSerializer.Serialize(theme, s_jsonOptions);

    /// <summary>
    /// A JSON literal null yields a default theme instead of null.
    /// </summary>
    public static ChartTheme Deserialize(string json) => JsonSerializer.Deserialize<ChartTheme>(json, s_jsonOptions) ?? new ChartTheme();

    /// <summary>
    /// Resolves a token name (e.g. "colors.accent") against a widget's override dictionary.
    /// </summary>
    public string ResolveToken(string tokenKey, Dictionary<string, string>? widgetOverrides = null)
    {
        // An override wins even when it is empty or not valid for the token, because it is
        // returned unchecked.
        if (widgetOverrides != null && widgetOverrides.TryGetValue(tokenKey, out var overrideVal))
        {
            return overrideVal;
        }

        // Reached when there is no dictionary or it has no matching key.
        return GetGlobalToken(tokenKey);
    }

    public ChartColor ResolveColor(string tokenKey, Dictionary<string, string>? widgetOverrides = null)
    {
        var hex = ResolveToken(tokenKey, widgetOverrides);
        return ChartColor.FromHex(hex);
    }

    public double ResolveNumeric(string tokenKey, Dictionary<string, string>? widgetOverrides = null)
    {
        var val = ResolveToken(tokenKey, widgetOverrides);
        // Unknown keys resolve to an empty string and fall back to 0.0, as does text that will not
        // parse. For example, "12.5" gives 12.5, but "12,5" fails with no thousands flag and gives
        // 0.0.
        return double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) ? parsed : 0.0;
    }

    private string GetGlobalToken(string tokenKey)
    {
        // Keys must match exactly, with case. Any other key yields an empty string rather than
        // throwing.
        return tokenKey switch
        {
            "colors.background" => ActiveTheme.Colors.Background,
            "colors.foreground" => ActiveTheme.Colors.Foreground,
            "colors.accent" => ActiveTheme.Colors.Accent,
            "colors.grid" => ActiveTheme.Colors.Grid,
            "typography.fontFamily" => ActiveTheme.Typography.FontFamily,
            "typography.baseSize" => ActiveTheme.Typography.BaseSize.ToString(CultureInfo.InvariantCulture),
            "typography.scale" => ActiveTheme.Typography.Scale.ToString(CultureInfo.InvariantCulture),
            "spacing.padding" => ActiveTheme.Spacing.Padding.ToString(CultureInfo.InvariantCulture),
            "spacing.margin" => ActiveTheme.Spacing.Margin.ToString(CultureInfo.InvariantCulture),
            "spacing.itemGap" => ActiveTheme.Spacing.ItemGap.ToString(CultureInfo.InvariantCulture),
            "stroke.lineThickness" => ActiveTheme.Stroke.LineThickness.ToString(CultureInfo.InvariantCulture),
            "stroke.opacity" => ActiveTheme.Stroke.Opacity.ToString(CultureInfo.InvariantCulture),
            _ => ""
        };
    }

    /// <summary>
    /// Predefined light theme.
    /// </summary>
    public static ChartTheme LightTheme => new ChartTheme
    {
        Name = "light",
        Colors = new ThemeColors
        {
            Background = "#FFFFFF",
            Foreground = "#1A1A1A",
            Accent = "#0078D4",
            Grid = "#E0E0E0"
        },
        Typography = new ThemeTypography { FontFamily = "Segoe UI", BaseSize = 12, Scale = 1.0 },
        Spacing = new ThemeSpacing { Padding = 8, Margin = 4, ItemGap = 4 },
        Stroke = new ThemeStroke { LineThickness = 1.0, Opacity = 1.0 }
    };

    /// <summary>
    /// Predefined dark theme.
    /// </summary>
    public static ChartTheme DarkTheme => new ChartTheme
    {
        Name = "dark",
        Colors = new ThemeColors
        {
            Background = "#0F1115",
            Foreground = "#E6E6E6",
            Accent = "#4FC3F7",
            Grid = "#2A2E36"
        }
    };
}
