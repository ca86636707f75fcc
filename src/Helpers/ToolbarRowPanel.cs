/*
 * Lays children left to right in lines that wrap at the given width, with expander entries
 * stretching to fill what a line leaves over. The measure pass measures every child at unlimited
 * size and breaks lines on those natural widths, counting each expander as 8. The arrange pass
 * repeats the same break rule on the stored DesiredSize values. It then gives each line's
 * expanders equal shares of the width not used by the line's other entries.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MpcHcVideoEditor.Models;

namespace MpcHcVideoEditor.Helpers;

/// <summary>
/// A panel that lays its children out left to right and wraps onto a new line at the width it was
/// actually given, so nothing lies outside it.
///
/// <para>While deciding where lines break, each <b>Expander</b> entry counts only as a small minimum
/// width. When arranging, the width a line leaves over is split evenly among the expanders on that
/// line; a line without expanders simply leaves it empty.</para></summary>
public sealed class ToolbarRowPanel : Panel
{
    /// <summary>The width an expander takes at least.</summary>
    private const double ExpanderMinimum = 8;

    protected override Size MeasureOverride(Size available)
    {
        // rowWidth and rowHeight track the current line; width keeps the widest finished line and
        // height sums the heights of finished lines.
        double rowWidth = 0, rowHeight = 0, width = 0, height = 0;
        foreach (UIElement child in InternalChildren)
        {
            // Ask for the content's natural size so line breaks are decided on it.
            child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size desired = child.DesiredSize;
            double childWidth = IsExpander(child) ? ExpanderMinimum : desired.Width;

            // With an available width of 100 and children 60 and 50, the second would make 110, so
            // it starts line two. The rowWidth > 0 check puts a child wider than the whole width
            // on a line of its own instead of first emitting an empty line.
            if (rowWidth > 0 && rowWidth + childWidth > available.Width)
            {
                width = Math.Max(width, rowWidth);
                height += rowHeight;
                rowWidth = 0;
                rowHeight = 0;
            }
            rowWidth += childWidth;
            rowHeight = Math.Max(rowHeight, desired.Height);
        }
        // The last line never reaches the break branch, so it is folded in here.
        width = Math.Max(width, rowWidth);
        height += rowHeight;

        // With infinite width the widest line is reported. Otherwise the result is capped at the
        // given width, even when a single oversized child makes its line wider.
        return new Size(
            double.IsInfinity(available.Width) ? width : Math.Min(width, available.Width),
            height);
    }

    protected override Size ArrangeOverride(Size final)
    {
        // Split the children into lines using the same rule as the measure pass.
        var rows = new List<List<UIElement>>();
        var row = new List<UIElement>();
        double width = 0;
        foreach (UIElement child in InternalChildren)
        {
            double childWidth = IsExpander(child) ? ExpanderMinimum : child.DesiredSize.Width;
            // row.Count > 0 does the job that rowWidth > 0 does in measure, keeping an oversized
            // child alone on its line.
            if (row.Count > 0 && width + childWidth > final.Width)
            {
                rows.Add(row);
                row = new List<UIElement>();
                width = 0;
            }
            row.Add(child);
            width += childWidth;
        }
        if (row.Count > 0)
        {
            rows.Add(row);
        }

        double bottom = 0;
        foreach (List<UIElement> line in rows)
        {
            double fixedWidth = 0;
            double lineHeight = 0;
            // expanders counts this line's expanders, and fixedWidth sums only the non-expander
            // widths.
            int expanders = 0;
            foreach (UIElement child in line)
            {
                if (IsExpander(child))
                {
                    expanders++;
                }
                else
                {
                    fixedWidth += child.DesiredSize.Width;
                }
                lineHeight = Math.Max(lineHeight, child.DesiredSize.Height);
            }

            // For a width of 500, non-expander entries totaling 380 and two expanders, slack is
            // 120 and each expander gets 60. If the share falls below 8, expanders still take 8,
            // so the line can run past the width.
            double slack = Math.Max(0, final.Width - fixedWidth);
            double expanderWidth = expanders > 0 ? Math.Max(ExpanderMinimum, slack / expanders) : 0;

            double x = 0;
            foreach (UIElement child in line)
            {
                double childWidth = IsExpander(child) ? expanderWidth : child.DesiredSize.Width;
                // Every line is as tall as its tallest entry.
                child.Arrange(new Rect(x, bottom, childWidth, lineHeight));
                x += childWidth;
            }
            bottom += lineHeight;
        }
        // The reported height is the sum of the line heights, and the width is always the full
        // width given.
        return new Size(final.Width, bottom);
    }

    /// <summary>
    /// Only a FrameworkElement whose DataContext is a ToolbarItem of kind Expander counts; every
    /// other child keeps its desired width.
    /// </summary>
    private static bool IsExpander(UIElement child) =>
        (child as FrameworkElement)?.DataContext is ToolbarItem { Kind: ToolbarItemKind.Expander };
}
