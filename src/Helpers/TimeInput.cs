/*
 * Turns typed text into seconds from the start of a video, either as one point or as a start and
 * end pair, and turns seconds back into short labels. TryParse first tries the whole text as a
 * range word. Failing that, it splits the text at the first dash after its first character that
 * is not the hyphen of a spelled-out number, and hands each side to TryParseOne, and the end
 * side gets the start as its last mark. TryParseOne tries, in order, a keyword, a sum or
 * difference, a percentage, a refusal of range words, then clock style when a colon is present
 * and spoken units otherwise. The context-reading helpers
 * return false only when the text is not their form and true when it is, leaving error empty on
 * success and filled on failure, while TryParseClock and TryParseSpoken return false on any
 * failure. NumberWords.ToDigits rewrites spelled-out numbers before the spoken reading sees the
 * text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace MpcHcVideoEditor.Helpers;

/// <summary>
/// Reads a time out of plain language.
/// <para>
/// A time is one number plus a unit — hours, minutes or seconds, singular or plural, short or spelled
/// out — and more than one goes in a row: <c>1 hour 4 minutes 5 seconds</c>, <c>1h 4m 5s</c>,
/// <c>65 sec</c>, <c>2 minutes</c>. A gap between them, a comma or "and" is all the grammar wanted.
/// <list type="bullet">
/// <item>Colons read as a clock — 1:04 and 1:02:05.</item>
/// <item>A bare number alone means seconds.</item>
/// <item>A number without its unit among others — "1 hour 4" — is refused rather than guessed at.</item>
/// </list>
/// A range is two of those joined by a dash (<c>1:04 - 12:35</c>, <c>1m - 3m</c>), any kind of dash, and
/// <see cref="TryParse(string, out Parsed, out string)"/> reads the whole thing. One time on its own is
/// a point.
/// </para>
/// <para>
/// What else it accepts: a place with a span added or taken away — <c>last + 30s</c>,
/// <c>end minus 1m</c>; a share of the video — <c>25%</c>, <c>12.5%</c>; and a word
/// for where the playhead is or for a place in the video — <see cref="Keywords"/>, <c>half</c>,
/// <c>end</c>, <c>random</c>. The range keywords are <c>rest</c>, <c>all</c> and <c>random &lt;time&gt;</c>;
/// they belong where two times are asked for, and do not stand alone.
/// </para>
/// <para>
/// The context is what turns most of those words into numbers, so <see cref="TryParse(string, out Parsed, out string)"/>,
/// which reads with an empty <see cref="Context"/>, refuses them. Callers that can resolve a word pass the real one.
/// </para>
/// </summary>
public static class TimeInput
{
    /// <summary>A reading: a point, or a range when <see cref="End"/> is set.</summary>
    public readonly record struct Parsed(double Start, double? End)
    {
        /// <summary>True when the text named both ends — "1m - 3m".</summary>
        public bool IsRange => End is not null;
    }

    /// <summary>
    /// How long the video runs and where things are in it, for the words that are places rather than
    /// numbers. Duration in seconds; 0 when it is not known yet. After is the last mark, in seconds —
    /// where "last", "rest" and "random" read from. Now is the playhead; null when nothing is playing.
    /// </summary>
    public readonly record struct Context(double Duration = 0, double? After = null, double? Now = null);

    /// <remarks>
    /// "random" alone is a point somewhere after the last mark; "random &lt;length&gt;" in
    /// <see cref="RangeKeywords"/> is a whole range.
    /// </remarks>
    public static readonly string[] Keywords =
        ["start", "now", "here", "last",
         "quarter", "third", "half", "middle", "end",
         "random"];

    /// <summary>
    /// The words that only make sense where two times are asked for — a start AND an end. Kept apart from
    /// <see cref="Keywords"/> so a single-time box can refuse them by name rather than reading one of them
    /// as a point.
    /// </summary>
    public static readonly string[] RangeKeywords = ["rest", "all", "random <length>"];

    /// <summary>
    /// Hyphen, en dash and em dash all separate range ends in TryParse, and TryParseOne refuses a
    /// time that starts with any of them; the offset reading does not use them, so subtraction is
    /// written as " minus ".
    /// </summary>
    private static readonly char[] Dashes = ['-', '–', '—'];

    /// <summary>Every unit a time's parts can be in, each as the seconds it runs to and its one name.</summary>
    private static readonly Dictionary<string, (double Seconds, string Name)> Units = new(StringComparer.OrdinalIgnoreCase)
    {
        ["h"] = (3600, "hours"), ["hr"] = (3600, "hours"), ["hrs"] = (3600, "hours"), ["hour"] = (3600, "hours"), ["hours"] = (3600, "hours"),
        ["m"] = (60, "minutes"), ["min"] = (60, "minutes"), ["mins"] = (60, "minutes"), ["minute"] = (60, "minutes"), ["minutes"] = (60, "minutes"),
        ["s"] = (1, "seconds"), ["sec"] = (1, "seconds"), ["secs"] = (1, "seconds"), ["second"] = (1, "seconds"), ["seconds"] = (1, "seconds"),
    };

    /// <summary>One part of a time — a number and the unit it may carry.</summary>
    private static readonly Regex Term = new(@"(?<num>\d+(?:\.\d+)?)\s*(?<unit>[a-z]+)?", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Reads a single time or a range, with no context. Returns false with a reason in
    /// <paramref name="error"/> when the text cannot be read.
    /// </summary>
    public static bool TryParse(string input, out Parsed result, out string error)
        => TryParse(input, default, out result, out error);

    /// <summary>
    /// Reads a single time or a range, resolving words against <paramref name="context"/>.
    /// </summary>
    public static bool TryParse(string input, Context context, out Parsed result, out string error)
    {
        // Both outs are set before any return, so a false result leaves result as default with a
        // message in error.
        result = default;
        error = string.Empty;

        // A null input is read as empty, so it gets the same message as blank text instead of
        // throwing.
        string text = (input ?? string.Empty).Trim();
        if (text.Length == 0)
        {
            error = "Type a time, or two with a dash between them.";
            return false;
        }

        // "rest", "all" and "random <length>" are ranges in their own right, so they are checked first.
        if (TryParseRangeWord(text, context, out result, out error))
        {
            // TryParseRangeWord returns true whenever the text is one of its forms, even when
            // reading it fails, so success is judged by whether error was left empty, and a failed
            // range word never falls through to the dash split.
            return error.Length == 0;
        }

        // A dash only separates two ends once there is a time before it. At position 0 it is a sign, and
        // the single-time reading refuses it as negative.
        int dash = text.IndexOfAny(Dashes, 1);
        // A hyphen inside a spelled-out number, as in twenty-one, belongs to the number.
        while (dash > 0 && NumberWords.IsHyphenated(text, dash)) dash = text.IndexOfAny(Dashes, dash + 1);
        // With no dash the whole text is one point and End stays null, so IsRange is false.
        if (dash < 0)
        {
            if (!TryParseOne(text, context, out double single, out error))
            {
                return false;
            }
            result = new Parsed(single, null);
            return true;
        }

        // Only the first dash after position 0 splits: in 1:04 - 12:35 the dash sits at index 5,
        // giving 1:04 and 12:35, and any later dash is left inside the end text for TryParseOne to
        // judge.
        string first = text[..dash].Trim();
        string second = text[(dash + 1)..].Trim();
        // The start cannot be empty, because the dash search began at index 1 of trimmed text, so
        // only the end needs this check.
        if (second.Length == 0)
        {
            error = "The range has no end time. Try 1:04 - 12:35.";
            return false;
        }

        if (!TryParseOne(first, context, out double start, out error))
        {
            return false;
        }

        // The end reads with the start as its last mark, so "last" or "random" at the end run from it.
        if (!TryParseOne(second, context with { After = start }, out double end, out error))
        {
            return false;
        }

        result = new Parsed(start, end);
        return true;
    }

    /// <summary>
    /// One time, with no context, for a caller that is after a single time and should not have to take
    /// the struct apart.
    /// </summary>
    public static bool TryParseOne(string input, out double seconds, out string error)
        => TryParseOne(input, default, out seconds, out error);

    /// <summary>
    /// One time, resolving words, shares and sums against <paramref name="context"/>: where the last mark
    /// is, where the playhead is, and how long the video is.
    /// </summary>
    public static bool TryParseOne(string input, Context context, out double seconds, out string error)
    {
        // Seconds is left at 0 whenever this method returns false, since every helper fills it
        // only on success.
        seconds = 0;
        error = string.Empty;

        string text = (input ?? string.Empty).Trim();
        if (text.Length == 0)
        {
            error = "No time was entered.";
            return false;
        }

        // A leading sign is refused here with one clear message before any form is tried, because
        // TryParse only treats dashes after the first character as separators.
        if (text[0] is '-' or '–' or '—')
        {
            error = "A time cannot be negative.";
            return false;
        }

        // A word names a place — the start, the playhead, the last mark, a share of the video or a random
        // point after the last mark.
        if (TryParseWord(text, context, out seconds, out error))
        {
            // The word, offset and percent readers return true once the text is their form,
            // whether or not it resolves, so error decides the result, and a recognised word that
            // cannot be resolved, such as now with no playhead, stops here instead of falling
            // through.
            return error.Length == 0;
        }

        // "last + 30s", "end minus 1m" — a place with a span added or taken away.
        if (TryParseOffset(text, context, out seconds, out error))
        {
            // Trying the sum before the share lets 25% + 10s be read with 25% as its place, since
            // the place side goes back through this method.
            return error.Length == 0;
        }

        // "25%", "12.5%" — a share of the video rather than a time in it.
        if (TryParsePercent(text, context, out seconds, out error))
        {
            return error.Length == 0;
        }

        // The range words are whole ranges, read only by TryParse; as one time they are refused.
        string lowered = text.ToLowerInvariant();
        // Only the exact words rest and all, or random followed by a space, are refused; random
        // alone was already taken as a point by the keyword reading above.
        if (lowered == "rest" || lowered == "all" || lowered.StartsWith("random ", StringComparison.Ordinal))
        {
            error = $"\"{text}\" is a whole range on its own — it cannot be one end of another.";
            return false;
        }

        // A colon puts this firmly in clock-style territory, so whatever it parses as must come from there.
        if (text.Contains(':'))
        {
            // Any colon sends the text to the clock reading, so a mixed form such as 1:30 and 5s
            // is refused there rather than read as spoken units.
            return TryParseClock(text, out seconds, out error);
        }

        // Everything left, including a bare number like 90 and spelled-out numbers, goes to the
        // spoken reading.
        return TryParseSpoken(text, out seconds, out error);
    }

    /// <summary>
    /// A place as a share of the video — "25%", "100%": <paramref name="context"/>'s duration times the
    /// number, over a hundred. Needs the duration, so it refuses without one rather than guessing at a share
    /// of nothing.
    /// </summary>
    private static bool TryParsePercent(string text, Context context, out double seconds, out string error)
    {
        seconds = 0;
        error = string.Empty;

        // Without a trailing percent sign the text is not this form, and false lets TryParseOne
        // try the next one.
        if (!text.EndsWith('%'))
        {
            return false;
        }

        // The number before the sign is read with the invariant culture, so 12.5% works while
        // 12,5% is refused; spaces before the sign are trimmed.
        if (!double.TryParse(text[..^1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double percent))
        {
            error = $"\"{text}\" is not a number of per cent.";
            return true;
        }

        // Both ends are allowed, so 0% is the start and 100% is the whole duration.
        if (percent is < 0 or > 100)
        {
            error = "A share of the video runs from 0% to 100%.";
            return true;
        }

        if (context.Duration <= 0)
        {
            error = $"\"{text}\" needs the video's length, and that is not known yet.";
            return true;
        }

        // With a 600-second video, 25% gives 600 * 25 / 100 = 150 seconds; unlike the offset
        // result, it is not rounded.
        seconds = context.Duration * percent / 100;
        return true;
    }

    /// <summary>
    /// Something written as <c>&lt;place&gt; + &lt;span&gt;</c> or <c>&lt;place&gt; minus &lt;span&gt;</c>:
    /// "last + 30s", "end minus 1:30". The place is anything
    /// <see cref="TryParseOne(string, Context, out double, out string)"/> reads; the span is a clock or
    /// spoken length. Both sides must be there, and the result must land inside the video.
    /// </summary>
    private static bool TryParseOffset(string text, Context context, out double seconds, out string error)
    {
        seconds = 0;
        error = string.Empty;

        // Whichever of "+" and " minus " comes first is the sign.
        int plus = text.IndexOf('+');
        // Minus counts only as a separate word with a space on each side, matched in any case,
        // while a plus sign needs no spaces.
        int minusPhrase = text.IndexOf(" minus ", StringComparison.OrdinalIgnoreCase);
        int sign, signLength, direction;
        // When both appear, the earlier one wins: in end minus 1m + 5s the minus at index 3 comes
        // before the plus, so the span is 1m + 5s, which the span reading then refuses.
        if (plus >= 0 && (minusPhrase < 0 || plus < minusPhrase))
        {
            sign = plus;
            signLength = 1;
            direction = 1;
        }
        else if (minusPhrase >= 0)
        {
            sign = minusPhrase;
            signLength = " minus ".Length;
            direction = -1;
        }
        else
        {
            // Text with neither sign is not a sum, and false hands it on to the percent reading.
            return false;
        }

        string from = text[..sign].Trim();
        string by = text[(sign + signLength)..].Trim();
        // A blank side, as in + 30s or last +, gets this message rather than a parse error from
        // one side.
        if (from.Length == 0 || by.Length == 0)
        {
            error = $"\"{text}\" is missing one side of the sum.";
            return true;
        }

        // The place before the sign is any one time; the span after it is a length only, never a word.
        if (!TryParseOne(from, context, out double first, out error))
        {
            return true; // the inner call has already put its own words in `error`
        }

        // The span side skips the keyword and percent readings, so last + end is refused by the
        // spoken reading rather than added.
        if (!(by.Contains(':') ? TryParseClock(by, out double offset, out error) : TryParseSpoken(by, out offset, out error)))
        {
            return true;
        }

        // With After at 120, last + 30s gives 120 + 1 * 30 = 150; with a 600-second video, end
        // minus 1:30 gives 600 - 90 = 510.
        double result = first + direction * offset;

        if (result < 0)
        {
            error = "That lands before the start of the video.";
            return true;
        }

        // The upper bound is checked only when the duration is known; with a duration of 0, any
        // sum that is not negative passes.
        if (context.Duration > 0 && result > context.Duration)
        {
            error = $"That lands after the end of the video ({Format(context.Duration)}).";
            return true;
        }

        // Rounded to thousandths so a derived mark carries no float dust.
        seconds = Math.Round(result, 3);
        return true;
    }

    /// <summary>
    /// Compact clock text for messages: under an hour it is m:ss, so 754 seconds reads 12:34, and
    /// from 3600 up it is h:mm:ss; fractions of a second are not shown.
    /// </summary>
    private static string Format(double seconds)
    {
        TimeSpan span = TimeSpan.FromSeconds(seconds);
        return span.ToString(seconds >= 3600 ? @"h\:mm\:ss" : @"m\:ss");
    }

    /// <summary>
    /// A word that names a time rather than representing a duration: one of <see cref="Keywords"/>. "end"
    /// is always the end of the video; the last mark is spelled "last".
    /// </summary>
    private static bool TryParseWord(string text, Context context, out double seconds, out string error)
    {
        seconds = 0;
        error = string.Empty;
        // Lower-casing makes the match ignore case, but the whole trimmed text must be the word,
        // so end of video is not a keyword.
        string word = text.ToLowerInvariant();
        // Any other text returns false, so TryParseOne moves on to the sum reading.
        if (!Keywords.Contains(word))
        {
            return false;
        }

        switch (word)
        {
            case "start":
                seconds = 0;
                break;
            // now and here are the same word; both read the playhead and fail when Now is null.
            case "now" or "here":
                if (context.Now is { } now)
                {
                    seconds = now;
                }
                else
                {
                    error = $"\"{text}\" needs the playhead, and there is no video playing.";
                }
                break;
            // last reads After, which TryParse sets to the start when reading a range's end, so at
            // the end of a range last means that range's own start.
            case "last":
                if (context.After is { } last)
                {
                    seconds = last;
                }
                else
                {
                    error = "\"last\" needs a bookmark before it, and there is not one yet.";
                }
                break;
            default:
                // Every remaining keyword is a place measured against the duration, so all of them
                // fail the same way when it is 0 or less.
                if (context.Duration <= 0)
                {
                    error = $"\"{text}\" needs the video's length, and that is not known yet.";
                    break;
                }

                // randomFrom is only used by the random case; the fixed places ignore the last
                // mark.
                double randomFrom = 0;
                switch (word)
                {
                    // With a 600-second video, end gives 600, half and middle give 300, quarter
                    // gives 150 and third gives 200.
                    case "end":
                        seconds = context.Duration;
                        break;
                    case "half" or "middle":
                        seconds = context.Duration / 2;
                        break;
                    case "quarter":
                        seconds = context.Duration / 4;
                        break;
                    case "third":
                        seconds = context.Duration / 3;
                        break;
                    case "random":
                        // Anywhere from the last mark to the end of the video — nowhere before it.
                        randomFrom = Math.Max(0, context.After ?? 0);
                        // The 0.01 margin matches the clamp below: with a 600-second video and the
                        // last mark at 599.995, there is no hundredth of a second left to pick
                        // from.
                        if (randomFrom >= context.Duration - 0.01)
                        {
                            error = "There is no room left after the last mark for a random time.";
                            break;
                        }
                        break;
                }

                // The draw happens only after the room check passed, so a failed random leaves
                // seconds at 0.
                if (word == "random" && error.Length == 0)
                {
                    // With the last mark at 100 and a 600-second video, a draw of 0.5 gives 100 +
                    // 0.5 * 500 = 350; the clamp and rounding keep any result at most 599.99.
                    seconds = randomFrom + (Random.Shared.NextDouble() * (context.Duration - randomFrom));
                    // Two decimals, and never the duration itself.
                    seconds = Math.Round(Math.Min(seconds, context.Duration - 0.01), 2);
                }
                break;
        }
        // True is returned for every keyword, and error tells success from failure.
        return true;
    }

    /// <summary>
    /// A whole range written as one of <see cref="RangeKeywords"/> — "rest", from the last mark to the end,
    /// or "all", the whole video — or as <c>random &lt;time&gt;</c>, a clip of that length somewhere in
    /// what is left.
    /// </summary>
    /// <remarks>
    /// What is left starts at the last mark in the context, not at the start of the video.
    /// </remarks>
    private static bool TryParseRangeWord(string text, Context context, out Parsed result, out string error)
    {
        result = default;
        error = string.Empty;
        string word = text.ToLowerInvariant();
        // A missing or negative last mark counts as the start of the video, so with no marks rest
        // means the same as all.
        double from = Math.Max(0, context.After ?? 0);

        // Only the exact words match, so rest of it is not a range word and goes on to the dash
        // split and the single-time readings.
        if (word == "rest" || word == "all")
        {
            if (context.Duration <= 0)
            {
                error = $"\"{text}\" needs the video's length, and that is not known yet.";
                return true;
            }

            // With After at 200 and a 600-second video, rest is 200 to 600 and all is 0 to 600.
            double start = word == "all" ? 0 : from;
            // Only rest can fail this check, since all starts at 0 and the duration is already
            // known to be above 0.
            if (start >= context.Duration)
            {
                error = "There is nothing left after the last mark.";
                return true;
            }

            result = new Parsed(start, context.Duration);
            return true;
        }

        // random alone has no space after it, so it is not a range here, and TryParse goes on to
        // read it as a random point.
        if (!word.StartsWith("random ", StringComparison.Ordinal))
        {
            return false;
        }

        if (context.Duration <= 0)
        {
            error = $"\"{text}\" needs the video's length, and that is not known yet.";
            return true;
        }

        // Everything after "random" is the clip's length, and may itself be one of the span forms —
        // "random 1m30s" and "random 1:30" say the same.
        string span = text["random ".Length..].Trim();
        // The length may not be a keyword or a percentage; a colon picks the clock reading and
        // anything else the spoken one.
        if (span.Contains(':')
            ? !TryParseClock(span, out double length, out error)
            : !TryParseSpoken(span, out length, out error))
        {
            return true;
        }

        // A length of 0, as random 0s gives, is refused here, since the clock and spoken readings
        // both accept 0.
        if (length <= 0)
        {
            error = "A random clip needs a length greater than nothing.";
            return true;
        }

        // latest is the last start that still fits the clip: with the last mark at 100, a
        // 600-second video and random 1m, starts run from 100 to 100 + 440 = 540.
        double latest = context.Duration - from - length;
        if (latest < 0)
        {
            error = $"There is not {Format(length)} left after the last mark.";
            return true;
        }

        // Two decimals, start and end alike.
        double clipStart = Math.Round(from + (Random.Shared.NextDouble() * latest), 2);
        // The end is taken from the already rounded start, so a draw landing on 312.347 gives
        // 312.35 to 372.35.
        result = new Parsed(clipStart, Math.Round(clipStart + length, 2));
        return true;
    }

    /// <summary>
    /// Digits with colons between — <c>1:30</c>, <c>1:02:05</c>. Fractions are accepted in any place.
    /// </summary>
    private static bool TryParseClock(string text, out double seconds, out string error)
    {
        seconds = 0;
        error = string.Empty;

        // Splitting on colons gives one to three places, read as minutes and seconds when there
        // are two, and as hours, minutes and seconds when there are three.
        string[] parts = text.Split(':');
        if (parts.Length > 3)
        {
            error = $"\"{text}\" has too many colons. The most a time needs is hours:minutes:seconds.";
            return false;
        }

        double total = 0;
        foreach (string part in parts)
        {
            string trimmed = part.Trim();
            // An empty place, as in 1::30 or :30, is refused rather than read as 0.
            if (trimmed.Length == 0)
            {
                error = $"\"{text}\" has an empty place between its colons.";
                return false;
            }

            // Fractions are allowed in every place, so 1.5:00 reads as 90 seconds.
            if (!double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                error = $"\"{trimmed}\" is not a number.";
                return false;
            }
            // The float style accepts a leading sign, so a negative place parses and is refused
            // here instead; this covers a minus after a colon, as in 1:-5.
            if (value < 0)
            {
                error = "A time cannot be negative.";
                return false;
            }

            // No place is capped at 59, so 1:75 reads as 60 + 75 = 135; 1:02:05 folds as 1, then
            // 62, then 62 * 60 + 5 = 3725.
            total = (total * 60) + value;
        }

        seconds = total;
        return true;
    }

    /// <summary>
    /// Numbers with units — <c>1 hour 4 minutes 5 seconds</c>, <c>65 sec</c>, <c>12.5</c>.
    /// <para>
    /// Spelled-out numbers are read first, so "one hour four minutes" and "a minute" come out as the digits
    /// they mean. "and" and commas are just space here — "1 hour and 4 minutes" is not two times, it is one.
    /// </para>
    /// </summary>
    private static bool TryParseSpoken(string text, out double seconds, out string error)
    {
        seconds = 0;
        error = string.Empty;

        // Spelled-out numbers become digits first, so one hour four minutes arrives here as 1 hour
        // 4 minutes.
        string spelled = NumberWords.ToDigits(text);
        // Commas turn into spaces, so 1 hour, 4 minutes needs no separate rule.
        spelled = Regex.Replace(spelled, @"[,]+", " ");
        // Word boundaries, not a substring replace, so "random" and "band" are untouched by it.
        spelled = Regex.Replace(spelled, @"\band\b", " ", RegexOptions.IgnoreCase);

        double total = 0;
        // seen holds unit names rather than the typed spellings, so 1h and 2 hours count as the
        // same unit.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        int bare = 0;
        int terms = 0;

        int index = 0;
        // Each match is one number with its optional letters; whatever lies before the first match
        // or between two matches must be blank.
        foreach (Match match in Term.Matches(spelled))
        {
            string skipped = spelled[index..match.Index].Trim();
            if (skipped.Length > 0)
            {
                error = $"\"{skipped}\" is not a time or a unit.";
                return false;
            }
            // index marks the end of the last match, so the gap before the next one and the text
            // after the final one can both be checked.
            index = match.Index + match.Length;

            // The invariant culture keeps the dot as the decimal point, matching the fraction the
            // regex allows.
            double value = double.Parse(match.Groups["num"].Value, CultureInfo.InvariantCulture);
            // The unit is every letter that follows the number, so 5hours and 5 hours both give
            // hours, while 5hx gives hx and is refused below.
            string unit = match.Groups["unit"].Value;
            terms++;

            if (unit.Length == 0)
            {
                // A bare number is a number of seconds, as "90" means on its own.
                bare++;
                total += value;
                continue;
            }

            // Unit lookup ignores case, so 5 Min reads like 5 min.
            if (!Units.TryGetValue(unit, out (double Seconds, string Name) found))
            {
                error = $"\"{unit}\" is not a unit of time. Use hours, minutes or seconds.";
                return false;
            }

            // "5h 2sec 3m" is one time, so it needs no order — but two counts of the same unit are not
            // one time bigger, they are a time and then a mistake.
            if (!seen.Add(found.Name))
            {
                error = $"{found.Name} were given twice.";
                return false;
            }

            // 1 hour 4 minutes 5 seconds adds 3600 + 240 + 5 = 3845.
            total += value * found.Seconds;
        }

        string trailing = spelled[index..].Trim();
        if (trailing.Length > 0)
        {
            error = $"\"{trailing}\" is not a time or a unit.";
            return false;
        }

        // Text left with only blanks after and and commas are removed has no matches and lands
        // here.
        if (terms == 0)
        {
            error = $"\"{text}\" has no number in it.";
            return false;
        }

        // A bare number is only allowed alone: a run of more than one number must name every part.
        if (bare > 0 && terms > 1)
        {
            error = "Every part needs its unit — 1 hour 4 minutes, not 1 hour 4.";
            return false;
        }

        // A lone bare number is taken as seconds: 90 gives 90 and 12.5 gives 12.5.
        seconds = total;
        return true;
    }

    /// <summary>
    /// A time written the way a label writes it — "1h 4m 5s". Hours and minutes
    /// appear only when there are some, so a plain 90-second time still reads as 1m 30s. A time under a
    /// second keeps its fraction rather than rounding to 0s.
    /// </summary>
    public static string Describe(double seconds)
    {
        // Rounded to the two decimals shown first, so 119.998 reads 2m rather than 1m 60s.
        seconds = Math.Round(seconds, 2);
        // Hours and minutes come from the whole seconds, and the remainder keeps the fraction:
        // 3725.25 gives 1 hour, 2 minutes and 5.25 left, written 1h 2m 5.25s.
        int wholeSeconds = (int)Math.Floor(seconds);
        int hours = wholeSeconds / 3600;
        int minutes = (wholeSeconds % 3600) / 60;
        double rest = seconds - (hours * 3600) - (minutes * 60);

        var parts = new List<string>();
        if (hours > 0)
        {
            parts.Add($"{hours}h");
        }
        if (minutes > 0)
        {
            parts.Add($"{minutes}m");
        }
        // The seconds part is skipped when it is 0 unless nothing else was written, so 120 reads
        // 2m and 0 reads 0s.
        if (rest > 0 || parts.Count == 0)
        {
            // Fractions show at most two decimals in the invariant culture, so 0.5 reads 0.5s.
            parts.Add(rest % 1 == 0 ? $"{(int)rest}s" : $"{rest.ToString("0.##", CultureInfo.InvariantCulture)}s");
        }

        return string.Join(" ", parts);
    }
}

/// <summary>
/// Turns small-number words into digits for <see cref="TimeInput"/> to read — "twenty one" as 21,
/// "a hundred" as 100. Only units, teens, tens and "hundred" are known.
/// </summary>
public static class NumberWords
{
    /// <summary>
    /// Units and teens each add their own value to the current run.
    /// </summary>
    private static readonly Dictionary<string, int> Small = new(StringComparer.OrdinalIgnoreCase)
    {
        ["zero"] = 0, ["one"] = 1, ["two"] = 2, ["three"] = 3, ["four"] = 4,
        ["five"] = 5, ["six"] = 6, ["seven"] = 7, ["eight"] = 8, ["nine"] = 9,
        ["ten"] = 10, ["eleven"] = 11, ["twelve"] = 12, ["thirteen"] = 13, ["fourteen"] = 14,
        ["fifteen"] = 15, ["sixteen"] = 16, ["seventeen"] = 17, ["eighteen"] = 18, ["nineteen"] = 19,
    };

    /// <summary>
    /// Tens add to the run too, and fourty is read the same as forty.
    /// </summary>
    private static readonly Dictionary<string, int> Tens = new(StringComparer.OrdinalIgnoreCase)
    {
        ["twenty"] = 20, ["thirty"] = 30, ["forty"] = 40, ["fourty"] = 40, ["fifty"] = 50,
        ["sixty"] = 60, ["seventy"] = 70, ["eighty"] = 80, ["ninety"] = 90,
    };

    /// <summary>
    /// True when the hyphen at <paramref name="dash"/> joins a tens word to a unit, as in twenty-one.
    /// </summary>
    public static bool IsHyphenated(string text, int dash)
    {
        string before = Regex.Match(text[..dash], @"[a-z]+$", RegexOptions.IgnoreCase).Value;
        string after = Regex.Match(text[(dash + 1)..], @"^[a-z]+", RegexOptions.IgnoreCase).Value;
        return text[dash] == '-' && Tens.ContainsKey(before) && Small.TryGetValue(after, out int unit) && unit is > 0 and < 10;
    }

    /// <summary>
    /// Rewrites any number that was spelled out as words as its digits, and leaves everything else alone,
    /// so "twenty one seconds" comes out "21 seconds" with the word "seconds" gone through untouched.
    /// </summary>
    public static string ToDigits(string text)
    {
        // Splitting with the delimiters kept in, so the words can be handed over unchanged afterwards
        // rather than the text being rebuilt from a joined word list.
        List<string> tokens = Regex.Split(text, @"(\s+|-)").Where(t => t.Length > 0).ToList();
        // Tokens alternate between words and kept delimiters, and the hyphen is its own delimiter,
        // so twenty-one splits into twenty, -, one.
        var output = new StringBuilder();

        // run is the number being built from consecutive number words, and inRun says whether one
        // is open; every number word adds to it, so twenty one gives 20 + 1 = 21.
        int run = 0;
        bool inRun = false;
        void FlushRun()
        {
            if (!inRun)
            {
                return;
            }
            // A run of number words ends here and goes out as one number, followed by a space.
            output.Append(run.ToString(CultureInfo.InvariantCulture)).Append(' ');
            run = 0;
            inRun = false;
        }

        foreach (string token in tokens)
        {
            string t = token.Trim();
            if (t.Length == 0 || t == "-")
            {
                // Whitespace and hyphens pass through outside a run and are dropped inside one, so
                // "twenty one" and "twenty-one" both count as 21.
                if (!inRun)
                {
                    output.Append(token);
                }
                continue;
            }

            if (Small.TryGetValue(t, out int value))
            {
                run += value;
                inRun = true;
                continue;
            }
            if (Tens.TryGetValue(t, out int tens))
            {
                run += tens;
                inRun = true;
                continue;
            }
            // hundred only counts inside a run; without one it is passed through as an ordinary
            // word.
            if (t.Equals("hundred", StringComparison.OrdinalIgnoreCase) && inRun)
            {
                // "hundred" multiplies the run: "a hundred" is 100, "two hundred" 200.
                run = Math.Max(run, 1) * 100;
                continue;
            }
            // a or an inside a run is not a number word, so it ends the run and passes through.
            if ((t.Equals("a", StringComparison.OrdinalIgnoreCase) || t.Equals("an", StringComparison.OrdinalIgnoreCase)) && !inRun)
            {
                // "a minute", "an hour" — "a" or "an" opens a number as 1, but only when no run is going.
                run = 1;
                inRun = true;
                continue;
            }

            // Any other word closes the open run first, so the number is written before the word
            // it belonged to: one hour gives 1 hour.
            FlushRun();
            output.Append(token);
        }

        // A run at the very end, as in a bare twenty, is flushed here and leaves a trailing space,
        // which the spoken reading trims away.
        FlushRun();
        return output.ToString();
    }
}
