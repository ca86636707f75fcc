/*
 * Builds a plain-text diagnostics report and shows it in the read-only Report box, rebuilding it
 * when the window loads and on each Refresh. BuildAsync appends sections in a fixed order to one
 * StringBuilder through its local Line and Section helpers: the player's position, the loaded
 * file, the helper tools, then the swallowed failures recorded so far. The player and file
 * sections each catch their own exceptions and write the message as a line, so a failing probe
 * does not stop the rest of the report.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;

using MpcHcVideoEditor.Helpers;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs
{
    public partial class DiagnosticsDialog : Window
    {
        private readonly MpcHcService _mpc;
        private readonly FFmpegService _ffmpeg;
        private readonly string _videoPath;

        public DiagnosticsDialog(MpcHcService mpc, FFmpegService ffmpeg, string videoPath)
        {
            InitializeComponent();
            _mpc = mpc;
            _ffmpeg = ffmpeg;
            _videoPath = videoPath;

            // The report is built only once the window has loaded, so both the placeholder and the
            // result land in an existing Report box; Refresh runs the same FillAsync path.
            Loaded += async (_, _) => await FillAsync();
        }

        private async Task FillAsync()
        {
            // The placeholder stays visible while the probes below are awaited, and the finished
            // text then replaces it in one assignment.
            Report.Text = "Gathering…";
            Report.Text = await BuildAsync();
        }

        private async Task<string> BuildAsync()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"MPC-HC Video Editor {Version()}   {DateTime.Now:yyyy-MM-dd HH:mm}");

            // --- The player -----------------------------------------------

            Section("Player");

            try
            {
                var (position, duration, precise) = await _mpc.GetFreshPositionAsync();
                Line("position", $"{position:0.000}s");
                Line("duration", $"{duration:0.000}s");

                // The whole diagnosis in one line. If this says "window text",
                // frame-accurate work is being done at whole-second precision.
                Line("source", precise ? "Web Interface (milliseconds)"
                                       : "window text (whole seconds — the frame can be a second out)");
                Line("port", _mpc.WebInterfacePort);
            }
            catch (Exception error)
            {
                // A failure here still lets the file, tools and failures sections below be
                // written.
                Line("could not be read", error.Message);
            }

            // --- The file itself ------------------------------------------

            Section("Loaded video");

            // A blank path or a file that no longer exists reports "none loaded" and skips all
            // probing.
            if (string.IsNullOrWhiteSpace(_videoPath) || !File.Exists(_videoPath))
            {
                Line("file", "none loaded");
            }
            else
            {
                Line("file", Path.GetFileName(_videoPath));
                // Integer division truncates to whole megabytes: 1,572,864,000 bytes gives 1500
                // MB, and any file under 1 MB shows 0 MB.
                Line("size", $"{new FileInfo(_videoPath).Length / 1024 / 1024} MB");

                try
                {
                    double asWritten = await _ffmpeg.GetDurationAsync(_videoPath);

                    Line("duration (app)", $"{asWritten:0.000}s");

                    var (rational, rate) = await _ffmpeg.GetFrameRateRationalAsync(_videoPath);
                    Line("frame rate", $"{rational} ({rate:0.###})");

                    // DescribeEditListAsync reads the service's duration a second time and
                    // compares it with a direct ffprobe run.
                    Line("edit list", await DescribeEditListAsync());
                }
                catch (Exception error)
                {
                    Line("could not be probed", error.Message);
                }
            }

            // --- Tools ----------------------------------------------------

            Section("Tools");
            Line("ffmpeg", Found("ffmpeg.exe"));
            Line("ffprobe", Found("ffprobe.exe"));

            // --- Failures that were swallowed -----------------------------
            //
            // This is what makes the next breakage findable. It cures nothing;
            // it stops the cause being invisible.

            Section("Swallowed failures");
            if (!Diagnostics.HasEntries)
            {
                sb.AppendLine("  none this session");
            }
            else
            {
                // Indent puts each recorded failure line two spaces in, to match the other
                // sections.
                sb.Append(Indent(Diagnostics.Report()));
            }

            return sb.ToString();

            // The label is left-aligned in a 22-character column so the values line up; a longer
            // label pushes its value right rather than being cut.
            void Line(string label, object value)
            {
                sb.AppendLine($"  {label,-22} {value}");
            }

            void Section(string name)
            {
                // Writes a blank line, the name, then a dash rule exactly as long as the name, so
                // "Tools" gets five dashes.
                sb.AppendLine().AppendLine(name).AppendLine(new string('-', name.Length));
            }
        }

        private async Task<string> DescribeEditListAsync()
        {
            double asWritten = await _ffmpeg.GetDurationAsync(_videoPath);
            double honoured = await ProbeDurationHonouringEditListAsync();

            // The probe returns 0 when it fails, so no comparison is attempted then.
            if (honoured <= 0) return "could not be determined";

            double shift = Math.Abs(asWritten - honoured);

            // Within 0.05 s counts as agreement: 120.00 against 119.96 differs by 0.04 and reports
            // none, while 120.00 against 119.50 reports a 0.50s shift.
            return shift < 0.05
                ? "none — the file and the player agree"
                : $"YES — the player sees {asWritten:0.00}s, the container claims {honoured:0.00}s " +
                  $"(a {shift:0.00}s shift, handled)";
        }

        /// <summary>
        /// The duration as ffprobe reports it. Returns 0 if ffprobe cannot be
        /// consulted; never throws, since the dialog should still render.
        /// </summary>
        private async Task<double> ProbeDurationHonouringEditListAsync()
        {
            try
            {
                // FindTool returns null when ffprobe is in none of its folders; the fallback below
                // then starts a bare "ffprobe.exe" with no folder.
                string? folder = Path.GetDirectoryName(FindTool("ffprobe.exe"));

                var psi = new ProcessStartInfo(Path.Combine(folder ?? "", "ffprobe.exe"))
                {
                    ArgumentList =
                    {
                        "-v", "error",
                        "-show_entries", "format=duration",
                        "-of", "csv=p=0",
                        _videoPath
                    },
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using var process = Process.Start(psi);
                if (process == null) return 0;

                // All output is read before waiting for exit, so a full output pipe cannot hold
                // the process open.
                string output = await process.StandardOutput.ReadToEndAsync();
                await process.WaitForExitAsync();

                // The duration is parsed with the invariant culture, so a dot is always read as
                // the decimal separator; empty or non-numeric output yields 0.
                return double.TryParse(output.Trim(),
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out var seconds)
                    ? seconds : 0;
            }
            catch
            {
                return 0;
            }
        }

        private static string Version()
        {
            // Three components, major.minor.build; a missing version reads "unknown".
            return Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "unknown";
        }

        private string Found(string tool)
        {
            return FindTool(tool) is { } found ? found : "NOT FOUND";
        }

        // Where the app really runs the tool from: the FFmpegFolder setting, or else the search
        // FFmpegService's bare name gets.
        private string? FindTool(string tool) => _ffmpeg.Locate(tool);

        private static string Indent(string text)
        {
            // Splitting on '\n' and trimming each line's end also removes any '\r', so both
            // line-ending styles come out as clean, two-space-indented lines joined by the
            // platform newline.
            return string.Join(Environment.NewLine,
                text.Split('\n', StringSplitOptions.RemoveEmptyEntries)
                    .Select(l => "  " + l.TrimEnd()));
        }

        private async void Refresh_Click(object sender, RoutedEventArgs e)
        {
            await FillAsync();
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A clipboard failure is recorded instead of shown, so it appears under Swallowed
                // failures on the next Refresh.
                Clipboard.SetText(Report.Text);
            }
            catch (Exception error)
            {
                Diagnostics.Swallowed("DiagnosticsDialog.Copy", error);
            }
        }
    }
}
