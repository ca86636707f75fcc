/*
 * Tests FilenameRules on its own and with a vocabulary. Propose takes a batch of names and notes
 * clashes and names that clean down to nothing. Apply takes one name: it respells other scripts
 * and lookalike characters as plain letters and joins words with hyphens. With a vocabulary it
 * also runs rules and the blacklist under the chosen match mode. L and With build a vocabulary
 * holding one rule made of a condition line and change lines.
 */
using MpcHcVideoEditor.Services;
using Xunit;

namespace MpcHcVideoEditor.Tests;

public class FilenameRulesTests
{
    /// <summary>
    /// Builds a rule line with no joiners between its words; tests that need joiners build RuleLine
    /// directly.
    /// </summary>
    private static RuleLine L(string action, params string[] words) => new(action, words, null);

    private static FilenameVocabulary With(params RuleLine[] lines) =>
        new() { Rules = [new RenameRule { Name = "t", Lines = [.. lines] }] };

    [Fact]
    public void ProposesCleanNamesNotingClashesAndNamesThatEmptyOut()
    {
        // The first two names differ only in case, dots, spaces and hyphens, so they clean to the
        // same name and the second is noted as a clash. The third has no allowed character and is
        // left as it is.
        var proposals = FilenameRules.Propose(
            ["Big.Buck.Bunny.2008.1080p.WEB-DL.mkv", "big buck bunny 2008 1080p web dl.MKV", "★★★.mkv"]);

        Assert.Equal("big-buck-bunny-2008-1080p-web-dl.mkv", proposals[0].Proposed);
        Assert.Equal("", proposals[0].Note);
        Assert.Equal(proposals[0].Proposed, proposals[1].Proposed);
        Assert.Equal("Another file already takes this name", proposals[1].Note);
        Assert.False(proposals[2].Changes);
        Assert.Equal("No allowed characters left — not renamed", proposals[2].Note);
    }

    [Theory]
    [InlineData("Tom&Jerry.S01E02.MKV", "tom-and-jerry-s01e02.mkv")]
    [InlineData("Ёжик в тумане.avi", "yozhik-v-tumane.avi")]
    [InlineData("Καλημέρα.mkv", "kalimera.mkv")]
    [InlineData("ＭＯＶＩＥ².mp4", "movie2.mp4")]
    public void SpellsOtherScriptsAndLookalikesInPlainLetters(string name, string expected) =>
        Assert.Equal(expected, FilenameRules.Apply(name));

    [Theory]
    [InlineData("film.jpn.subs.mkv", "film.mkv")]
    [InlineData("film.eng.subs.mkv", "film.mkv")]
    [InlineData("film.jpn.mkv", "film-jpn.mkv")]   // read left to right: (jpn or eng) and subs
    [InlineData("film.fra.subs.mkv", "film-fra-subs.mkv")]
    public void AppliesARuleOnlyWhenItsJoinedWordsAreFound(string name, string expected)
    {
        var vocabulary = With(
            new RuleLine("if these are found", ["jpn", "eng", "subs"], ["or", "and"]),
            L("delete the found words"));
        Assert.Equal(expected, FilenameRules.Apply(name, vocabulary));
    }

    [Theory]
    [InlineData("cut.draft.mkv", "cut.mkv")]
    [InlineData("cut.draft.final.mkv", "cut-draft-final.mkv")]
    public void NotFoundConditionHoldsOnlyWithoutItsWord(string name, string expected) =>
        Assert.Equal(expected, FilenameRules.Apply(name,
            With(L("if these are NOT found", "final"), L("delete these", "draft"))));

    [Fact]
    public void KeepsTheCleanedNameWhenRulesOrBlacklistWouldEmptyIt()
    {
        // Deleting sample would leave no name, so the cleaned, lowercased name is kept; the
        // blacklist on the next line behaves the same.
        Assert.Equal("sample.mkv", FilenameRules.Apply("Sample.mkv", With(L("apply to all"), L("delete these", "sample"))));
        Assert.Equal("sample.mkv", FilenameRules.Apply("SAMPLE.mkv", new FilenameVocabulary { Blacklist = ["sample"] }));
    }

    [Theory]
    [InlineData("convert to lowercase", "english-movie-2020.mkv")]
    [InlineData("convert to uppercase", "ENGLISH-MOVIE-2020.mkv")]
    [InlineData("convert to acronym", "em2.mkv")]
    public void ChangesOrdersAndRecasesWords(string casing, string expected)
    {
        // Every name qualifies, eng becomes english, english is put first, then the casing line
        // applies; the acronym keeps each word's first character, so english movie 2020 gives em2.
        var vocabulary = With(L("apply to all"), L("change these", "eng"), L("change to", "english"),
            L("the order is", "english"), L(casing));
        Assert.Equal(expected, FilenameRules.Apply("Movie.ENG.2020.mkv", vocabulary));
    }

    [Theory]
    [InlineData(WordMatchMode.Precise, false, "clip", "my.clips.x264.mkv", "my-clips-x264.mkv")]
    [InlineData(WordMatchMode.Variant, false, "clip", "my.clips.x264.mkv", "my-x264.mkv")]
    [InlineData(WordMatchMode.Variant, false, "copy", "my.copies.mkv", "my.mkv")]
    [InlineData(WordMatchMode.Precise, true, @"x26[45]|s\d+e\d+", "my.S01E02.x264.mkv", "my.mkv")]
    [InlineData(WordMatchMode.Precise, true, "(", "my.x264.mkv", "my-x264.mkv")]
    public void MatchesWordsByTheChosenMode(WordMatchMode mode, bool regex, string word, string name, string expected)
    {
        // The same word is removed through a rule and through the blacklist, and both must give
        // the same name. Precise leaves clips alone, while Variant also takes clips and copies.
        // The regex catches S01E02 despite its capitals. The lone ( deletes nothing, so the name
        // is only cleaned.
        var rules = With(L("apply to all"), L("delete these", word));
        var vocabulary = new FilenameVocabulary { Rules = rules.Rules, MatchMode = mode, UseRegex = regex };
        Assert.Equal(expected, FilenameRules.Apply(name, vocabulary));
        var blacklist = new FilenameVocabulary { Blacklist = [word], BlacklistMatchMode = mode, BlacklistUseRegex = regex };
        Assert.Equal(expected, FilenameRules.Apply(name, blacklist));
    }

    [Theory]
    [InlineData("if these are found", "", false)]
    [InlineData("apply to all", "", true)]
    [InlineData("if these are found", "jpn", true)]
    public void ARuleIsUsableWithACompleteConditionAndChange(string condition, string word, bool usable)
    {
        // A rule needs a condition it can test, which means words for a found-condition or the
        // all-names condition, plus a change line. With no change line it is never usable.
        Assert.Equal(usable, new RenameRule { Lines = [L(condition, word), L("delete these", "x")] }.IsUsable);
        Assert.False(new RenameRule { Lines = [L(condition, word)] }.IsUsable);
    }
}
