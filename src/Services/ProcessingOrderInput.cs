/*
 * Reads the processing order typed in ProcessingOrderDialog: clip numbers separated by commas or
 * spaces, each from 1 to the number of clips and each exactly once. Number n is the n-th of the
 * clips given. TryParse returns the clips in the typed order, or false with a message saying
 * what is wrong with the text.
 */
using System.Collections.Generic;
using System.Globalization;
using MpcHcVideoEditor.Models;

namespace MpcHcVideoEditor.Services;

/// <summary>The typed clip order, checked against the clips it orders.</summary>
public static class ProcessingOrderInput
{
    public static bool TryParse(string text, IReadOnlyList<Bookmark> cuts, out List<Bookmark> order, out string message)
    {
        order = new List<Bookmark>();
        message = string.Empty;
        var seen = new HashSet<int>();
        foreach (var part in text.Split([',', ' ', '\t', ';'], System.StringSplitOptions.RemoveEmptyEntries))
        {
            if (!int.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out int number))
            {
                message = $"\"{part}\" is not a clip number.";
                return false;
            }
            if (number < 1 || number > cuts.Count)
            {
                message = $"There is no clip {number}; the clips are 1 to {cuts.Count}.";
                return false;
            }
            if (!seen.Add(number))
            {
                message = $"Clip {number} is listed twice.";
                return false;
            }
            order.Add(cuts[number - 1]);
        }
        if (order.Count < cuts.Count)
        {
            int missing = 1;
            while (seen.Contains(missing)) missing++;
            message = $"Every clip must be listed; clip {missing} is not.";
            return false;
        }
        return true;
    }
}
