/*
 * Describes one undo/redo list row: Display is its caption, Offset the signed count of changes a
 * click moves, and Command, set at creation, runs it.
 */
using System.Windows.Input;

namespace MpcHcVideoEditor.Models
{
    /// <summary>
    /// One row in the undo / redo step list popup. Immutable; bound directly to a WPF item.
    /// </summary>
    public sealed record HistoryEntry(string Display, int Offset)
    {
        /// <summary>
        /// Click target for this row.
        /// </summary>
        public ICommand Command { get; init; } = null!;

        /// <summary>
        /// Describes how many changes a click on this row steps over, and in which direction.
        /// </summary>
        public string Hint => Offset >= 0
            ? "Step forward " + Changes(Offset) + ", to after this one"
            : "Step back " + Changes(-Offset) + ", to before this one";

        /// <summary>
        /// Offset 0 counts as forward; Offset -3 gives "Step back 3 changes, to before this one".
        /// </summary>
        private static string Changes(int n) => n == 1 ? "1 change" : $"{n} changes";
    }
}
