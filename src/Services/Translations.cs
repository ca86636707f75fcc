/*
 * Spells Cyrillic and Greek letters in Latin ones, so a title in those scripts keeps its words
 * when a file name is cleaned down to ASCII. A letter not in the table is looked up again without
 * its accent, so accented Greek letters are found too; the mark is kept for FilenameRules to strip.
 * Letters of other scripts are left as they are.
 */
using System.Text;

namespace MpcHcVideoEditor.Services;

public static class Translations
{
    private static readonly Dictionary<char, string> Latin = Build(
        "абвгдеёжзийклмнопрстуфхцчшщъыьэюяіїєґ",
        ["a", "b", "v", "g", "d", "e", "yo", "zh", "z", "i", "y", "k", "l", "m", "n", "o", "p", "r", "s", "t",
         "u", "f", "kh", "ts", "ch", "sh", "shch", "", "y", "", "e", "yu", "ya", "i", "yi", "ye", "g"],
        "αβγδεζηθικλμνξοπρσςτυφχψω",
        ["a", "v", "g", "d", "e", "z", "i", "th", "i", "k", "l", "m", "n", "x", "o", "p", "r", "s", "s", "t",
         "y", "f", "ch", "ps", "o"]);

    private static Dictionary<char, string> Build(string cyrillic, string[] cyrillicLatin, string greek, string[] greekLatin)
    {
        var map = new Dictionary<char, string>();
        for (var i = 0; i < cyrillic.Length; i++) map[cyrillic[i]] = cyrillicLatin[i];
        for (var i = 0; i < greek.Length; i++) map[greek[i]] = greekLatin[i];
        return map;
    }

    /// <summary>The text with every Cyrillic and Greek letter spelled in lowercase Latin.</summary>
    public static string Apply(string text)
    {
        var result = new StringBuilder(text.Length);
        foreach (var ch in text.Normalize(NormalizationForm.FormC))
        {
            var parts = ch.ToString().Normalize(NormalizationForm.FormD);
            if (Latin.TryGetValue(char.ToLowerInvariant(ch), out var latin)) result.Append(latin);
            else if (Latin.TryGetValue(char.ToLowerInvariant(parts[0]), out latin)) result.Append(latin).Append(parts[1..]);
            else result.Append(ch);
        }
        return result.ToString();
    }
}
