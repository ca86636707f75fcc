/*
 * Character rules for file names that do not depend on a vocabulary. NormalizeLookalikes turns
 * letters and digits drawn in another form — full-width, styled, circled, ligatures, superscripts
 * — into the plain ones they look like, by Unicode compatibility normalization.
 */
using System.Text;

namespace MpcHcVideoEditor.Helpers;

public static class FileNameRules
{
    /// <summary>"ＭＯＶＩＥ", "𝐦𝐨𝐯𝐢𝐞" and "ﬁlm²" become "MOVIE", "movie" and "film2".</summary>
    public static string NormalizeLookalikes(string text) => text.Normalize(NormalizationForm.FormKC);
}
