/*
 * Round-trips cut lists through the three text formats of CutListFormats: CSV, YouTube chapter
 * lines, and an EDL with frame timecodes. It also checks Detect, Read and each format's reader on
 * hand-written input holding headers, bad rows and unusual separators. Bookmarks go in, and Entry
 * records of start, end and label come out; Read also takes a frame rate and a total duration.
 */
using MpcHcVideoEditor.Models;
using MpcHcVideoEditor.Services;
using Xunit;
using Entry = MpcHcVideoEditor.Services.CutListFormats.Entry;

namespace MpcHcVideoEditor.Tests;

public class CutListFormatsTests
{
    // Out of order, with an open mark (no end yet) that no format writes.
    private static readonly Bookmark[] Cuts =
    [
        new(1, 80, 125.5, "Outro, \"the end\""),
        new(2, 0, 30, "Intro"),
        new(3, 200, 200),
        new(4, 30, 80),
    ];

    [Fact]
    public void CsvReadsBackTheSameCutsInOrder()
    {
        // The CSV comes back sorted by start without the zero-length mark 3, and the label's comma
        // and quotes survive the quoting. The unlabelled cut reads back with a null label.
        string text = CutListFormats.WriteCsv(Cuts);
        Assert.Equal(CutListFormats.Kind.Csv, CutListFormats.Detect(text));
        Assert.Equal(
            [new Entry(0, 30, "Intro"), new Entry(30, 80, null), new Entry(80, 125.5, "Outro, \"the end\"")],
            CutListFormats.Read(text, 25, 600));
    }

    [Fact]
    public void YouTubeChaptersReadBackToTheSameTimes()
    {
        string text = CutListFormats.WriteYouTube(Cuts);
        // The unlabelled cut is named after its position ("Chapter 2"), times are written as m:ss,
        // and the open mark is left out.
        Assert.Equal("0:00 Intro\n0:30 Chapter 2\n1:20 Outro, \"the end\"\n", text.ReplaceLineEndings("\n"));
        Assert.Empty(CutListFormats.YouTubeProblems(Cuts));
        // YouTube lines hold only starts, so each end is the next start, and the last chapter ends
        // at the total passed in, 125.5.
        Assert.Equal(
            [new Entry(0, 30, "Intro"), new Entry(30, 80, "Chapter 2"), new Entry(80, 125.5, "Outro, \"the end\"")],
            CutListFormats.Read(text, 25, 125.5));
    }

    [Theory]
    [InlineData(25, 4005.52)]
    [InlineData(30, 65.5)]
    [InlineData(29.97, 3000.3)]
    [InlineData(23.976, 3599.5)]
    [InlineData(0, 65.52)]
    public void EdlReadsBackTheSameCutsAtTheFrameRate(double fps, double late)
    {
        // The late times sit at awkward frame boundaries for each rate, including the
        // drop-frame-like 29.97 and 23.976. A rate of 0 is also tried, which the test measures as
        // 25 frames per second.
        var cuts = new Bookmark[] { new(1, 10, 20, "First"), new(2, late, late + 5) };
        string text = CutListFormats.WriteEdl(cuts, fps, "My\ncut");
        // The newline in the title becomes a space, since an EDL title must stay on one line.
        Assert.StartsWith("TITLE: My cut", text);
        Assert.Equal(CutListFormats.Kind.Edl, CutListFormats.Detect(text));
        // The total passed is 0 because EDL events carry their own ends.
        var read = CutListFormats.Read(text, fps, 0);
        double frame = 1 / (fps > 0 ? fps : 25);
        Assert.Equal(2, read.Count);
        Assert.Equal("First", read[0].Label);
        Assert.Null(read[1].Label);
        // A tolerance of half a frame requires each time to round to its nearest frame and come
        // back there.
        Assert.Equal(10, read[0].Start, frame / 2);
        Assert.Equal(20, read[0].End, frame / 2);
        Assert.Equal(late, read[1].Start, frame / 2);
        Assert.Equal(late + 5, read[1].End, frame / 2);
    }

    [Fact]
    public void EdlRecordTimesPlayTheKeepsBackToBack()
    {
        // Source times are sorted, while record times run back to back from zero: the 10 s keep
        // fills record 0–10 and the 5 s keep fills 10–15.
        string text = CutListFormats.WriteEdl([new(1, 50, 55), new(2, 10, 20)], 25, "t");
        Assert.Contains("001  AX       V     C        00:00:10:00 00:00:20:00 00:00:00:00 00:00:10:00", text);
        Assert.Contains("002  AX       V     C        00:00:50:00 00:00:55:00 00:00:10:00 00:00:15:00", text);
        // At 25 fps, 65.5 s is 1 min 5 s plus 12.5 frames, and the half frame rounds up to 13.
        Assert.Equal("00:01:05:13", CutListFormats.Timecode(65.5, 25));
    }

    [Fact]
    public void CsvAndEdlKeepAProcessingOrderWhenAskedTo()
    {
        Bookmark[] order = [new(1, 50, 55), new(2, 10, 20)];
        // With keepOrder the rows follow the given order, and a cut with no label leaves an empty
        // third field.
        Assert.Equal("50,55,\n10,20,\n", CutListFormats.WriteCsv(order, keepOrder: true).ReplaceLineEndings("\n"));
        Assert.Contains("001  AX       V     C        00:00:50:00", CutListFormats.WriteEdl(order, 25, "t", keepOrder: true));
    }

    [Theory]
    [InlineData(new double[] { 0, 20, 20, 40 }, "at least three chapters")]
    [InlineData(new double[] { 0, 8, 8, 40, 40, 60 }, "Chapter 1 is shorter")]
    [InlineData(new double[] { 5, 30, 30, 45, 45, 50 }, "Chapter 3 is shorter")]
    public void YouTubeProblemsNameWhatThePlatformRefuses(double[] times, string problem)
    {
        // Each pair of times becomes one bookmark, so the first case makes two chapters and the
        // others make three.
        var cuts = Enumerable.Range(0, times.Length / 2).Select(i => new Bookmark(i + 1, times[2 * i], times[2 * i + 1]));
        Assert.Contains(problem, Assert.Single(CutListFormats.YouTubeProblems(cuts)));
        // A 5 s first chapter in a list of only two yields both problems, too few chapters and a
        // first chapter too short.
        Assert.Equal(2, CutListFormats.YouTubeProblems([new(1, 0, 5), new(2, 5, 30)]).Count);
    }

    [Fact]
    public void CsvSkipsHeadersBadTimesAndBackwardRows()
    {
        // Traced: the header and "x,10" fail to parse, and "20,10,back" runs backward, so all
        // three are skipped along with the blank line. "1:00, 1:30.5 ,  " gives 60 to 90.5 with a
        // blank label read as null. The doubled quotes unescape, the fourth field is ignored, and
        // "7" has too few fields.
        string text = "start,end,label\r\nx,10\r\n20,10,back\r\n\r\n1:00, 1:30.5 ,  \r\n5,6,\"a \"\"b\"\"\",extra\n7\n";
        Assert.Equal([new Entry(60, 90.5, null), new Entry(5, 6, "a \"b\"")], CutListFormats.ReadCsv(text));
    }

    [Fact]
    public void YouTubeSortsStartsAndDropsRepeatsAndEmptyEnds()
    {
        // "Chapters:" is skipped, and both the hyphen and the en dash before a label are stripped.
        // Of the two 1:05 lines the later label wins, and 1:02:05 equals the total of 3725, so its
        // empty chapter is dropped.
        string text = "Chapters:\n1:05 - Middle\n0:00 – Start\n1:05 Again\n1:02:05 Late\n";
        Assert.Equal(CutListFormats.Kind.YouTube, CutListFormats.Detect(text));
        Assert.Equal(
            [new Entry(0, 65, "Start"), new Entry(65, 3725, "Again")],
            CutListFormats.ReadYouTube(text, 3725));
    }

    [Fact]
    public void EdlSkipsAudioOtherTransitionsAndEarlyClipNames()
    {
        string text = string.Join("\n",
            "* FROM CLIP NAME: orphan",
            "001  AX  A   C    00:00:01:00 00:00:02:00 00:00:00:00 00:00:01:00",
            "002  AX  V   D 010 00:00:03:00 00:00:04:00 00:00:01:00 00:00:02:00",
            "003  AX  B   C    00:00:05:00 00:00:06:12 00:00:02:00 00:00:03:12",
            "*  from clip name:  Kept ",
            "004  AX  V2  C    00:00:09:00 00:00:08:00 00:00:03:12 00:00:04:12",
            "005  AX  V1  c    00;00;10;00 00;00;11;00 00:00:03:12 00:00:04:12");
        // At 24 fps: the audio-only A event and the D dissolve are skipped, while the B event runs
        // 5 s to 6 s plus 12 of 24 frames. The clip name before any event is dropped, and the next
        // one matches regardless of case and is trimmed. The V2 event ends before it starts, and
        // the lowercase "c" with semicolon separators still reads as 10 to 11.
        Assert.Equal([new Entry(5, 6.5, "Kept"), new Entry(10, 11, null)], CutListFormats.ReadEdl(text, 24));
    }
}
