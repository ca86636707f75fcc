/*
 * Holds the display state of one numbered sweep step: whether it is running, done or skipped, and
 * what its action button says. Each state setter raises PropertyChanged for its property even when
 * the value is unchanged. WasSkipped also raises Shown, because Shown builds its skipped note from
 * the same field.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MpcHcVideoEditor.Dialogs
{
    /// <summary>
    /// One step the two-tier sweep moves through. It stays in the list once
    /// it has run, ticked off, so the sweep reads as something underway and
    /// promised, rather than a spinner with nothing beneath it.
    /// </summary>
    public sealed class ScanStep : INotifyPropertyChanged
    {
        private bool _isDone;
        private bool _isRunning;
        private bool _wasSkipped;

        public ScanStep(int number, string text)
        {
            Number = number;
            Text = text;
        }

        public int Number { get; }
        public string Text { get; }

        /// <summary>
        /// Whether this is the last step of its run.
        /// </summary>
        public bool IsLast { get; set; }

        /// <summary>
        /// What the step's action says: "Stop" on a last step, "Skip" otherwise.
        /// </summary>
        public string ActionLabel => IsLast ? "Stop" : "Skip";

        /// <summary>
        /// A skipped step 3 with the text "Hashing" reads "3. Hashing  — skipped", with two spaces
        /// before the dash.
        /// </summary>
        public string Shown => $"{Number}. {Text}" + (_wasSkipped ? "  — skipped" : "");

        public bool IsDone
        {
            get => _isDone;
            // There is no equality check, so assigning the same value still notifies any bindings.
            set { _isDone = value; Changed(nameof(IsDone)); }
        }

        public bool IsRunning
        {
            get => _isRunning;
            set { _isRunning = value; Changed(nameof(IsRunning)); }
        }

        public bool WasSkipped
        {
            get => _wasSkipped;
            // Shown is notified here, as it is the only other property that reads _wasSkipped.
            set { _wasSkipped = value; Changed(nameof(WasSkipped)); Changed(nameof(Shown)); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void Changed(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
