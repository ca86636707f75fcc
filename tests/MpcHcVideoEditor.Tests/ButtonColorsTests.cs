/*
 * Checks ButtonColors.Resolve, which turns a saved colour choice for each button family, plus a
 * palette, into a fill, an ink and an edge. It also checks the contrast helpers and the test that
 * tells a hex colour from other words. Every case resolves against Graphite, so the expected theme
 * colours are that palette's values.
 */
using MpcHcVideoEditor.Services;
using Xunit;

namespace MpcHcVideoEditor.Tests;

public sealed class ButtonColorsTests
{
    private static readonly ThemePalette Theme = ThemePalette.Graphite;

    [Fact]
    public void EachFamilyTakesItsChoiceTheThemeOrTheNeutralColours()
    {
        // Choices are keyed by lowercase family name: a hex value is taken as the fill, "none"
        // gives the neutral control colours, and "purple" is not accepted as a colour.
        var chosen = new Dictionary<string, string> { ["video"] = "#101010", ["audio"] = "none", ["image"] = "purple" };

        Assert.Equal(new ButtonColors.Look("#101010", ButtonColors.LightInk, "#383838"), ButtonColors.Resolve(ButtonFamily.Video, chosen, Theme));
        Assert.Equal(new ButtonColors.Look(Theme.ControlBackground, Theme.TextPrimary, Theme.BorderBrush), ButtonColors.Resolve(ButtonFamily.Audio, chosen, Theme));
        // A word that is not a colour falls back to the theme's colour for the family.
        Assert.Equal(Theme.OperationImage, ButtonColors.Resolve(ButtonFamily.Image, chosen, Theme).Fill);
        // With no choice saved, a family follows the theme, and Other wears no colour.
        Assert.Equal(Theme.OperationVideo, ButtonColors.Resolve(ButtonFamily.Video, null, Theme).Fill);
        Assert.Equal(Theme.ControlBackground, ButtonColors.Resolve(ButtonFamily.Other, null, Theme).Fill);
    }

    [Fact]
    public void InkAndEdgeFollowTheFillsLightness()
    {
        // A white fill gets DarkInk and a black fill gets LightInk, and in each case the edge is a
        // shade off the fill toward the ink side.
        Assert.Equal((ButtonColors.DarkInk, "#D7D7D7"), Ink("#FFFFFF"));
        Assert.Equal((ButtonColors.LightInk, "#282828"), Ink("#000000"));
        // Black on white gives 21, the largest ratio in the WCAG formula, and 4.5 is that
        // standard's minimum for normal text.
        Assert.Equal(21, ButtonColors.Contrast("#000000", "#FFFFFF"), 3);
        Assert.True(ButtonColors.BestInkContrast("#2F6FB3") >= 4.5);

        static (string, string) Ink(string fill)
        {
            var look = ButtonColors.Resolve(ButtonFamily.Video, new Dictionary<string, string> { ["video"] = fill }, Theme);
            return (look.Ink, look.Edge);
        }
    }

    [Fact]
    public void OnlyHashColoursCount()
    {
        Assert.True(ButtonColors.IsColour("#A0B0C0"));
        // The eight-digit form with alpha passes too, while a value without the leading '#' or
        // with non-hex digits fails.
        Assert.True(ButtonColors.IsColour("#80A0B0C0"));
        foreach (var value in new[] { null, "", "  ", "theme", "none", "A0B0C0", "#GG0000" })
            Assert.False(ButtonColors.IsColour(value));
    }
}
