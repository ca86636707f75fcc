/*
 * What FilenameRules works with beyond its own cleaning: the saved rules, the blacklist and how
 * their words are compared with a name's words. Precise compares ignoring case; Variant (and
 * Irregular, which has no forms list of its own) also folds accents and drops a plural ending, so
 * "Clips" finds "clip". With regex on, a word is a pattern the whole name word must match.
 */
using System.Text.RegularExpressions;

namespace MpcHcVideoEditor.Services;

public sealed class FilenameVocabulary
{
    /// <summary>No rules and no blacklist: names are only cleaned.</summary>
    public static FilenameVocabulary Empty { get; } = new();

    public IReadOnlyList<string> Words { get; init; } = [];

    public IReadOnlyList<RenameRule> Rules { get; init; } = [];

    public IReadOnlyList<string> Blacklist { get; init; } = [];

    public WordMatchMode MatchMode { get; init; }

    public bool UseRegex { get; init; }

    public WordMatchMode BlacklistMatchMode { get; init; }

    public bool BlacklistUseRegex { get; init; }

    /// <summary>How the rules' words are compared with a name's words.</summary>
    public IEqualityComparer<string> Match => new WordComparer(MatchMode, UseRegex);

    /// <summary>How the blacklist's words are compared with a name's words.</summary>
    public IEqualityComparer<string> BlacklistMatch => new WordComparer(BlacklistMatchMode, BlacklistUseRegex);

    private sealed class WordComparer(WordMatchMode mode, bool regex) : IEqualityComparer<string>
    {
        // Callers pass the list's word first or second, so a pattern is tried either way round.
        public bool Equals(string? x, string? y)
        {
            if (x is null || y is null) return x == y;
            if (regex) return Whole(x, y) || Whole(y, x);
            return mode == WordMatchMode.Precise
                ? string.Equals(x, y, StringComparison.OrdinalIgnoreCase)
                : Variant(Fold(x), Fold(y)) || Variant(Fold(y), Fold(x));
        }

        // Loose matches cannot share a hash, so every word lands in one bucket.
        public int GetHashCode(string obj) => 0;

        private static bool Whole(string word, string pattern)
        {
            try { return Regex.IsMatch(word, "^(?:" + pattern + ")$", RegexOptions.IgnoreCase); }
            catch (ArgumentException) { return false; }
        }

        private static string Fold(string word) => FilenameRules.Transliterate(word.Trim().ToLowerInvariant());

        // "clip" and "clips", "box" and "boxes", "copy" and "copies".
        private static bool Variant(string word, string other) =>
            word == other || word == other + "s" || word == other + "es"
            || (other.EndsWith('y') && word == other[..^1] + "ies");
    }
}
