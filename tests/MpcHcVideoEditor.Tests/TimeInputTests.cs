using MpcHcVideoEditor.Helpers;
using Xunit;

namespace MpcHcVideoEditor.Tests;

public class TimeInputTests
{
    [Fact]
    public void ReadsARangeOfClockAndSpokenTimes()
    {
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
}
