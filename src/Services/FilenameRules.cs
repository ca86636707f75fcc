/*
 * Turns release-style file names into lowercase, dash-joined names and proposes them for many
 * files at once. Apply first cleans the stem: it lowercases and folds it, then keeps only the
 * allowed characters. Restructure then splits the cleaned name into words and tests the
 * vocabulary's rules against words read from the uncleaned stem. It drops blacklisted words, moves
 * ordered words and the first underscore-joined pair forward, recases the result and puts bracket
 * tags back; the extension is cleaned on its own. Propose calls Apply for each file and keeps a
 * case-insensitive tally of proposed names, so it can mark later files that land on a name already
 * taken.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using MpcHcVideoEditor.Helpers;

namespace MpcHcVideoEditor.Services;

/// <summary>One file's rename: what it is called now and what it will be called.</summary>
public sealed record RenameProposal(string Original, string Proposed, string Note)
{
    /// <summary>True when this file would actually be renamed.</summary>
    public bool Changes => !string.Equals(Original, Proposed, StringComparison.Ordinal);
}

/// <summary>
/// Turns a release-style file name into a plain one:
/// <c>Show.S04E01.1080p.WEB-DL.x264-GROUP.mkv</c> → <c>show-s04e01-1080p-web-dl-x264-group.mkv</c>.
/// </summary>
public static class FilenameRules
{
    /// <summary>
    /// Clean keeps only these characters and folds, spells out or turns everything else into a
    /// separator; no upper case is listed because Clean lowercases first.
    /// </summary>
    private const string Allowed = "0123456789abcdefghijklmnopqrstuvwxyz()[]-";

    /// <remarks>
    /// Single characters Unicode decomposition cannot fold into ASCII.
    /// </remarks>
    private static readonly Dictionary<char, string> Spelled = new()
    {
        ['ø'] = "o", ['æ'] = "ae", ['œ'] = "oe", ['ß'] = "ss", ['đ'] = "d",
        ['ð'] = "d", ['þ'] = "th", ['ł'] = "l", ['ı'] = "i", ['ħ'] = "h",
        ['ŋ'] = "n", ['ŧ'] = "t", ['&'] = " and ", ['#'] = " number ", ['@'] = " at ",
    };

    /// <summary>
    /// Proposes names for several files at once, noting any two that would land
    /// on the same name.
    /// </summary>
    public static IReadOnlyList<RenameProposal> Propose(
        IEnumerable<string> fileNames, FilenameVocabulary? vocabulary = null)
    {
        var proposals = new List<RenameProposal>();
        // Names are compared ignoring case, so two proposals differing only in case count as one
        // target; the first file to take a name gets no clash note, only the files after it do.
        var taken = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var original in fileNames)
        {
            var proposed = Apply(original, vocabulary);
            var note = "";
            // In this case Apply has already returned the original name, so this branch only adds
            // the note.
            if (FilenameRules.EmptiesOut(original))
            {
                // Nothing usable is left of the name: keep it as it is.
                proposed = original;
                note     = "No allowed characters left — not renamed";
            }
            taken.TryGetValue(proposed, out var clashes);
            taken[proposed] = clashes + 1;
            // A proposal equal to its own original, ignoring case, is never flagged, even when the
            // tally shows a clash.
            if (clashes > 0 && !string.Equals(proposed, original, StringComparison.OrdinalIgnoreCase))
                note = "Another file already takes this name";
            proposals.Add(new RenameProposal(original, proposed, note));
        }
        return proposals;
    }

    /// <summary>The plain name for one file; the name as it is when nothing usable is left.</summary>
    public static string Apply(string fileName, FilenameVocabulary? vocabulary = null)
    {
        var extension = Path.GetExtension(fileName);
        // The stem goes through Translations.Apply before cleaning; Restructure also receives this
        // stem, not the cleaned text, for rule matching.
        var stem      = Translations.Apply(Path.GetFileNameWithoutExtension(fileName));
        var name      = Clean(stem);
        // When no allowed character survives, the whole name comes back untouched, extension
        // included.
        if (name.Length == 0) return fileName;

        name = Restructure(name, vocabulary ?? FilenameVocabulary.Empty, stem);
        // The extension never goes through Restructure; ".MKV" becomes "mkv", and an extension
        // with no allowed characters is dropped together with its dot.
        var cleanedExtension = Clean(extension.TrimStart('.'));
        return cleanedExtension.Length > 0 ? name + "." + cleanedExtension : name;
    }

    /// <summary>True when no allowed character survives in the file's name.</summary>
    internal static bool EmptiesOut(string fileName) =>
        Clean(Translations.Apply(Path.GetFileNameWithoutExtension(fileName))).Length == 0;

    /// <summary>
    /// Lower-cases and folds the text, keeps the allowed characters and turns every
    /// run of other characters between them into one dash — the first lone
    /// underscore stays an underscore.
    /// </summary>
    internal static string Clean(string text)
    {
        var folded  = Transliterate(text.ToLowerInvariant());
        var result  = new StringBuilder(folded.Length);
        // mayJoin turns false at the first run containing an underscore, so only the first lone
        // underscore between kept characters survives as '_'.
        var mayJoin = true;
        for (var i = 0; i < folded.Length; i++)
        {
            if (Allowed.Contains(folded[i]))
            {
                result.Append(folded[i]);
                continue;
            }

            var end = i;
            while (end < folded.Length && !Allowed.Contains(folded[end])) end++;

            // Runs at the very start or end produce no separator, because nothing is kept on one
            // side of them.
            var between    = result.Length > 0 && end < folded.Length;
            var underscore = folded.IndexOf('_', i, end - i) >= 0;
            if (between)
            {
                // For "big_buck_bunny" the first "_" is lone and kept, mayJoin turns false, and
                // the second becomes '-', giving "big_buck-bunny"; "a__b" gives "a-b".
                var lone = mayJoin && end - i == 1 && folded[i] == '_';
                result.Append(lone ? '_' : '-');
                mayJoin = mayJoin && !lone && !underscore;
            }
            else if (underscore)
            {
                // A leading run holding an underscore also uses up the one allowed underscore, so
                // "_a_b" cleans to "a-b".
                mayJoin = false;
            }
            // Jumps past the run; the loop's own increment then lands on the next allowed
            // character.
            i = end - 1;
        }
        // Squeeze removes doubles made when a kept '-' meets a new separator: "a - b" builds
        // "a---b" and ends as "a-b". The trim then drops separators left at either end.
        return Squeeze(result.ToString()).Trim('-', '_');
    }

    /// <summary>Collapses repeated punctuation; letters and digits are kept as they are.</summary>
    internal static string Squeeze(string text)
    {
        var result = new StringBuilder(text.Length);
        // Only a repeat of the same punctuation character is dropped, so "((x))" becomes "(x)"
        // while "-_-" stays because its neighbours differ.
        foreach (var ch in text)
            if (result.Length == 0 || result[^1] != ch || char.IsLetterOrDigit(ch))
                result.Append(ch);
        return result.ToString();
    }

    /// <summary>Spells out the characters in <see cref="Spelled"/> and strips accents.</summary>
    internal static string Transliterate(string text)
    {
        var spelled = new StringBuilder(text.Length);
        foreach (var ch in text)
        {
            // Keys are lowercase, which works because Clean lowercases first; '&', '#' and '@'
            // become spaced words whose spaces Clean turns into dashes, so "tom&jerry" becomes
            // "tom-and-jerry".
            if (Spelled.TryGetValue(ch, out var replacement)) spelled.Append(replacement);
            else spelled.Append(ch);
        }

        // FormD splits an accented letter into its base letter and combining marks, and the loop
        // below drops the marks, so "é" becomes "e".
        var decomposed = Helpers.FileNameRules.NormalizeLookalikes(spelled.ToString())
                                .Normalize(NormalizationForm.FormD);
        var stripped = new StringBuilder(decomposed.Length);
        foreach (var ch in decomposed)
            if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                stripped.Append(ch);
        return stripped.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>Rebuilds a cleaned name from its words, applying the vocabulary's rules.</summary>
    /// <remarks>
    /// Bracketed tags are taken out and put back at the end, so a word removal
    /// leaves no stray dashes behind.
    /// </remarks>
    internal static string Restructure(
        string cleaned, FilenameVocabulary vocabulary, string? original = null)
    {
        // Bracketed group first, so the words INSIDE it are read on their own.
        var tags = new List<string>();
        // Each bracket group is replaced by a dash so the words beside it split apart:
        // "show[eng]-s01" gives the words "show" and "s01" and the tag "eng", and an empty "[]" is
        // dropped entirely.
        var words = Regex.Replace(cleaned, @"\[([^\]]*)\]", m =>
        {
            if (m.Groups[1].Value.Length > 0) tags.Add(m.Groups[1].Value);
            return "-";
        }).Split('-', StringSplitOptions.RemoveEmptyEntries).ToList();

        // A name made only of dashes has nothing to rebuild.
        if (words.Count == 0 && tags.Count == 0) return cleaned;

        // Rules are matched against the words of the original name when the caller
        // supplies it; what is WRITTEN comes from the cleaned words.
        var matched = original is null ? new List<string>(words) : OriginalWords(original);

        // Every rule that holds edits both word lists; the first order and the
        // first casing found win.
        IReadOnlyList<string>? wanted = null;
        string? casing = null;
        var match = vocabulary.Match;
        foreach (var rule in vocabulary.Rules)
        {
            if (!rule.Holds(matched, match)) continue;
            // The same edit is applied to matched, so a later rule's Holds is tested against the
            // name as earlier rules left it.
            rule.Edit(words, match);
            rule.Edit(matched, match);
            wanted ??= rule.Order;
            casing ??= rule.Casing;
        }

        // The blacklist runs after the rules, touches only the written words and uses its own
        // comparer, not match.
        if (vocabulary.Blacklist.Count > 0)
            words.RemoveAll(w => vocabulary.Blacklist.Contains(w, vocabulary.BlacklistMatch));

        // A rule's order lists the words to put first.
        var front = new List<string>();
        if (wanted is not null)
            foreach (var word in wanted)
            {
                words.RemoveAll(w => match.Equals(w, word));
                // Each ordered word is pulled out of words wherever it sits and written once in
                // front, in the rule's order, even when the name never contained it.
                if (!front.Contains(word, match)) front.Add(word);
            }

        // With the words "a", "b", "c", "x_y", "d" and no ordered words, front takes "a" and "b",
        // so the result reads "a-b-x_y-c-d".
        var person = TakePerson(words, out var before, out var after);
        if (person is not null)
        {
            // With no ordered words, up to two words before the name go in front of it.
            if (front.Count == 0)
                while (front.Count < 2 && before.Count > 0)
                {
                    front.Add(before[0]);
                    before.RemoveAt(0);
                }
            words = [.. before, .. after];
        }

        var parts = new List<string>(front);
        if (person is not null) parts.Add(person);
        parts.AddRange(words);
        // Recasing happens before the tags are appended, so tag text keeps its cleaned form.
        var name = Recase(string.Join("-", parts).Trim('-'), casing);

        // Bracketed tags go back at the end.
        foreach (var tag in tags) name += $"[{tag}]";

        // If rules and blacklist removed every word and there are no tags, the cleaned name is
        // kept rather than an empty one.
        return name.Length == 0 ? cleaned : name;
    }

    /// <summary>The casing a rule asked for</summary>
    /// <remarks>
    /// Lower case, upper case or an acronym; unknown text leaves the name untouched.
    /// </remarks>
    private static string Recase(string name, string? casing)
    {
        if (name.Length == 0 || casing is null) return name;
        if (RuleActions.Is(casing, "convert to lowercase"))   return name.ToLowerInvariant();
        if (RuleActions.Is(casing, "convert to uppercase"))   return name.ToUpperInvariant();
        // One letter per word: "big-buck-bunny" → "bbb".
        if (!RuleActions.Is(casing, "convert to acronym")) return name;
        var initials = new StringBuilder();
        // Splitting on '_' as well means a joined pair gives two initials: "big_buck-bunny"
        // becomes "bbb".
        foreach (var word in name.Split(['-', '_'], StringSplitOptions.RemoveEmptyEntries))
            initials.Append(word[0]);
        return initials.Length > 0 ? initials.ToString() : name;
    }

    /// <summary>Lifts the first underscore-joined word out of the list</summary>
    /// <remarks>
    /// An underscore between two parts marks a name such as <c>big_buck</c>.
    /// </remarks>
    private static string? TakePerson(
        List<string> words, out List<string> before, out List<string> after)
    {
        before = [];
        after  = [];
        // Only the first qualifying word is lifted; any later pair stays among the after words as
        // an ordinary word.
        var index = words.FindIndex(IsPair);
        if (index < 0) return null;

        var person = words[index];
        before.AddRange(words.Take(index));
        after.AddRange(words.Skip(index + 1));
        words.RemoveAt(index);
        return person;
    }

    private static bool IsPair(string word)
    {
        // Ends must both be real parts — "a_" and "_b" are separators, not names.
        var mark = word.IndexOf('_');
        // Only the first underscore is examined: "big_buck" qualifies, while "_buck" and "big_" do
        // not.
        return mark > 0 && mark < word.Length - 1;
    }

    /// <summary>
    /// The words of the file name as the user wrote them, folded by
    /// <see cref="FilenameRules.Transliterate"/>.
    /// </summary>
    internal static List<string> OriginalWords(string stem)
    {
        var folded = FilenameRules.Transliterate(stem.ToLowerInvariant());
        var words  = new List<string>();
        string? partner = null;
        for (var i = 0; i < folded.Length; i++)
        {
            // Any character that is not a letter or digit separates words; unlike Clean, non-ASCII
            // letters left after folding stay in the words.
            if (!char.IsLetterOrDigit(folded[i])) continue;
            int start = i;
            while (i < folded.Length && char.IsLetterOrDigit(folded[i])) i++;
            // "Big_Buck Bunny" yields big, big_buck, buck, bunny: the joined form goes before the
            // second word, and only when exactly one underscore sits between two words.
            var word = folded[start..i];
            // Two words joined by a single underscore are also added as one joined word.
            if (partner is not null && folded[start - 1] == '_' && start >= 2
                && char.IsLetterOrDigit(folded[start - 2]))
                words.Add(partner + '_' + word);
            words.Add(word);
            // partner is always the previous word, so "a_b_c" adds both "a_b" and "b_c".
            partner = word;
        }
        return words;
    }
}
