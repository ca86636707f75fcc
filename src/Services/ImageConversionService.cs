/*
 * Turns pictures by a quarter or half turn and reads the small grey grid and capture date that
 * the scene sorter compares pictures by. Decoding and encoding go through SkiaSharp; the date is
 * read from the EXIF block with MetadataExtractor. A turned picture is written in the format it was
 * read in, under its own file name into the chosen folder or, with no folder, beside itself under
 * a numbered name.
 */
using System.IO;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using SkiaSharp;

namespace MpcHcVideoEditor.Services;

public static class ImageConversionService
{
    public enum RotateBy { Left, Right, Half }

    /// <summary>Writes each picture turned by the given amount and returns how many were written.
    /// An empty output folder writes each picture beside itself under a numbered name.</summary>
    public static int Rotate(IEnumerable<string> paths, RotateBy by, string outputDirectory)
    {
        int written = 0;
        foreach (var path in paths)
        {
            SKEncodedImageFormat format;
            SKBitmap source;
            using (var codec = SKCodec.Create(path) ?? throw new InvalidDataException($"{Path.GetFileName(path)} could not be read."))
            {
                format = codec.EncodedFormat;
                source = SKBitmap.Decode(codec);
            }
            using (source)
            {
                bool quarter = by != RotateBy.Half;
                using var turned = new SKBitmap(quarter ? source.Height : source.Width, quarter ? source.Width : source.Height);
                using (var canvas = new SKCanvas(turned))
                {
                    canvas.Translate(turned.Width / 2f, turned.Height / 2f);
                    canvas.RotateDegrees(by == RotateBy.Left ? -90 : by == RotateBy.Right ? 90 : 180);
                    canvas.Translate(-source.Width / 2f, -source.Height / 2f);
                    using var image = SKImage.FromBitmap(source);
                    canvas.DrawImage(image, 0, 0, SKSamplingOptions.Default);
                }
                using var encoded = turned.Encode(format, 95)
                    ?? throw new InvalidDataException($"{Path.GetFileName(path)} cannot be written back as {format}.");
                var target = string.IsNullOrEmpty(outputDirectory)
                    ? FFmpegService.OutputPath(path, Dialogs.ConflictResult.Increment)!
                    : Path.Combine(outputDirectory, Path.GetFileName(path));
                File.WriteAllBytes(target, encoded.ToArray());
                written++;
            }
        }
        return written;
    }

    /// <summary>The picture shrunk to a size × size grid of grey levels, row by row, and the date
    /// it was taken when the EXIF block records one.</summary>
    public static (byte[] Grey, DateTime? TakenAt) Probe(string path, int size)
    {
        using var source = SKBitmap.Decode(path) ?? throw new InvalidDataException($"{Path.GetFileName(path)} could not be read.");
        using var small = source.Resize(new SKImageInfo(size, size), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
        var grey = new byte[size * size];
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                var c = small.GetPixel(x, y);
                grey[y * size + x] = (byte)Math.Round(0.299 * c.Red + 0.587 * c.Green + 0.114 * c.Blue);
            }

        DateTime? takenAt = null;
        var exif = ImageMetadataReader.ReadMetadata(path).OfType<ExifSubIfdDirectory>().FirstOrDefault();
        if (exif is not null && exif.TryGetDateTime(ExifDirectoryBase.TagDateTimeOriginal, out var taken)) takenAt = taken;
        return (grey, takenAt);
    }
}
