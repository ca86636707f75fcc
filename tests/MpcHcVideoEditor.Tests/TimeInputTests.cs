/*
 * Checks TimeInput.TryParse on single times and ranges written as clock times, units, number words
 * and named points. Each is tried with and without a Context giving the video's length, the last
 * mark and the playhead. A failure returns a message and a default result. Random picks and
 * Describe, which writes seconds back as a label, come last.
 */
using MpcHcVideoEditor.Helpers;
using Xunit;

namespace MpcHcVideoEditor.Tests;

public class TimeInputTests
{
    [Fact]
    public void ReadsARangeOfClockAndSpokenTimes()
    {
        // 1:04 is 60 + 4 = 64 seconds and 2m 5s is 120 + 5 = 125.
        Assert.True(TimeInput.TryParse("1:04 - 2m 5s", out var parsed, out var error), error);
        Assert.Equal(64, parsed.Start);
        Assert.Equal(125, parsed.End);
    }

    [Theory]
    [InlineData("")]
    [InlineData("1:04 -")]
    [InlineData("1 hour 4")]
    public void RefusesEmptyOrMalformedTextWithAMessage(string text)
    {
        Assert.False(TimeInput.TryParse(text, out _, out var error));
        Assert.NotEmpty(error);
    }

    /// <summary>
    /// Clock parts may hold fractions or overflow: 1.5:00 is 90 and 1:75 is 60 + 75 = 135. Units
    /// may come in any order, so 5h 2sec 3m is 18000 + 2 + 180 = 18182. The comma and the word and
    /// in 1 hour, and 4 Minutes are passed over.
    /// </summary>
    [Theory]
    [InlineData("90", 90)]
    [InlineData("12.5", 12.5)]
    [InlineData("1:02:05", 3725)]
    [InlineData("1.5:00", 90)]
    [InlineData("1:75", 135)]
    [InlineData("5h 2sec 3m", 18182)]
    [InlineData("1 hour, and 4 Minutes", 3840)]
    [InlineData("one hour four minutes", 3840)]
    [InlineData("twenty one seconds", 21)]
    [InlineData("twenty-one seconds", 21)]
    [InlineData("a minute", 60)]
    [InlineData("two hundred", 200)]
    [InlineData("start", 0)]
    public void ReadsOnePointWithoutContext(string text, double seconds)
    {
        Assert.True(TimeInput.TryParse(text, out var parsed, out var error), error);
        Assert.False(parsed.IsRange);
        Assert.Equal(seconds, parsed.Start, 6);
    }

    /// <summary>
    /// With length 600, last mark 120 and playhead 42: last + 30s is 150, end minus 1:30 is 510,
    /// 25% + 10s is 160, and rest runs from 120 to 600. In 1m - last + 30s the expected end of 90
    /// is the start 60 plus 30, not 120 plus 30.
    /// </summary>
    [Theory]
    [InlineData("last + 30s", 150, null)]
    [InlineData("end minus 1:30", 510, null)]
    [InlineData("25% + 10s", 160, null)]
    [InlineData("12.5%", 75, null)]
    [InlineData("third", 200, null)]
    [InlineData("Middle", 300, null)]
    [InlineData("here", 42, null)]
    [InlineData("rest", 120, 600.0)]
    [InlineData("all", 0, 600.0)]
    [InlineData("1m - last + 30s", 60, 90.0)]
    public void ResolvesWordsSharesAndSumsAgainstTheContext(string text, double start, double? end)
    {
        var context = new TimeInput.Context(Duration: 600, After: 120, Now: 42);
        Assert.True(TimeInput.TryParse(text, context, out var parsed, out var error), error);
        Assert.Equal(start, parsed.Start, 6);
        Assert.Equal(end, parsed.End);
    }

    /// <summary>
    /// The context has no playhead, so now fails, and last fails where no mark is given. A length
    /// of 0 rules out shares and all. With 600 seconds and the last mark at 120, random 9m has only
    /// 8:00 left.
    /// </summary>
    [Theory]
    [InlineData("now", 600, 120.0, "playhead")]
    [InlineData("last", 600, null, "bookmark before it")]
    [InlineData("25%", 0, 120.0, "video's length")]
    [InlineData("half", 0, 120.0, "video's length")]
    [InlineData("150%", 600, 120.0, "0% to 100%")]
    [InlineData("abc%", 600, 120.0, "per cent")]
    [InlineData("last + 10m", 600, 120.0, "after the end")]
    [InlineData("start minus 5s", 600, 120.0, "before the start")]
    [InlineData("last +", 600, 120.0, "one side")]
    [InlineData("last + end", 600, 120.0, "not a time")]
    [InlineData("-5", 600, 120.0, "negative")]
    [InlineData("1::30", 600, 120.0, "empty place")]
    [InlineData("1:2:3:4", 600, 120.0, "too many colons")]
    [InlineData("1:x", 600, 120.0, "not a number")]
    [InlineData("5 parsecs", 600, 120.0, "not a unit")]
    [InlineData("1h 2 hours", 600, 120.0, "twice")]
    [InlineData("about 5s", 600, 120.0, "not a time or a unit")]
    [InlineData("5s later", 600, 120.0, "not a time or a unit")]
    [InlineData("and", 600, 120.0, "no number")]
    [InlineData("5 - rest", 600, 120.0, "whole range")]
    [InlineData("rest", 600, 600.0, "nothing left")]
    [InlineData("all", 0, null, "video's length")]
    [InlineData("random 0s", 600, 120.0, "greater than nothing")]
    [InlineData("random 9m", 600, 120.0, "not 9:00 left")]
    [InlineData("random", 600, 599.995, "no room left")]
    public void RefusesWhatTheContextCannotResolve(string text, double duration, double? after, string message)
    {
        var context = new TimeInput.Context(duration, after, null);
        Assert.False(TimeInput.TryParse(text, context, out var parsed, out var error));
        Assert.Contains(message, error);
        // A refused text leaves the result at its default.
        Assert.Equal(default, parsed);
    }

    [Fact]
    public void RandomPicksInsideWhatIsLeftAfterTheLastMark()
    {
        // With 100 of 600 seconds already marked, a one-minute random range starts between 100 and
        // 540 and ends exactly 60 later.
        var context = new TimeInput.Context(Duration: 600, After: 100);
        for (int i = 0; i < 50; i++)
        {
            Assert.True(TimeInput.TryParse("random 1:00", context, out var range, out _));
            Assert.InRange(range.Start, 100, 540);
            Assert.Equal(range.Start + 60, range.End!.Value, 6);
            Assert.True(TimeInput.TryParseOne("random", context, out var point, out _));
            Assert.InRange(point, 100, 599.99);
        }
    }

    [Theory]
    [InlineData(3725.25, "1h 2m 5.25s")]
    [InlineData(120, "2m")]
    [InlineData(0.5, "0.5s")]
    [InlineData(0, "0s")]
    public void DescribesSecondsAsALabelWould(double seconds, string text)
    {
        // Zero units are left out, so 120 gives 2m, but 0 itself still gives 0s.
        Assert.Equal(text, TimeInput.Describe(seconds));
    }
}
