/*
 * One bookmark on the opened video: a cut range from StartSeconds to EndSeconds with an optional
 * label, and Index, its number in the list counted from 1. Immutable, so an undo step can keep the
 * very rows it replaced; a change is a new row made with `with`. A bookmark whose end is not after
 * its start is an open mark still waiting for its end, and IsValid keeps it out of every cut.
 * FormatTime is the clock text every list of times in the app shows.
 */
using System;

namespace MpcHcVideoEditor.Models;

/// <summary>A cut range on the opened video, numbered from 1 in its list.</summary>
public sealed record Bookmark(int Index, double StartSeconds, double EndSeconds, string? Label = null)
{
    /// <summary>True when the end is after the start, so the range can be cut.</summary>
    public bool IsValid => StartSeconds >= 0 && EndSeconds > StartSeconds;

    public bool HasLabel => !string.IsNullOrWhiteSpace(Label);

    /// <summary>
    /// m:ss under an hour and h:mm:ss from one hour up, with milliseconds only when there are
    /// some: 64 reads 1:04, 3725.5 reads 1:02:05.500. TimeInput reads the text back.
    /// </summary>
    public static string FormatTime(double seconds)
    {
        var span = TimeSpan.FromMilliseconds(Math.Round(Math.Max(0, seconds) * 1000));
        string text = span.TotalHours >= 1
            ? $"{(int)span.TotalHours}:{span.Minutes:D2}:{span.Seconds:D2}"
            : $"{span.Minutes}:{span.Seconds:D2}";
        return span.Milliseconds == 0 ? text : $"{text}.{span.Milliseconds:D3}";
    }

    /// <summary>The row the bookmark list shows: "#2  1:04 – 2:05  Intro", or "1:04 –" while open.</summary>
    public override string ToString() =>
        $"#{Index}  {FormatTime(StartSeconds)} – {(IsValid ? FormatTime(EndSeconds) : "")}{(HasLabel ? "  " + Label!.Trim() : "")}";
}
