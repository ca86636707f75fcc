/*
 * Tests rotating, probing and metadata stripping on small pictures encoded with SkiaSharp. Picture
 * makes a bitmap with known pixels. Insert, JpegWithExif and WebpWithExifAndXmp splice the Exif
 * block and other metadata into the bytes where each format expects it. Each test therefore knows
 * which blocks a file holds, and it checks pixels, the grey grid, the capture date or the file
 * length.
 */
using System.Text;
using MpcHcVideoEditor.Services;
using SkiaSharp;
using Xunit;

namespace MpcHcVideoEditor.Tests;

public class ImageTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test writes into its own temporary
    /// folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("images").FullName;

    /// <summary>A width × height picture, blue with a red top-left pixel, or black left and white right.</summary>
    private static byte[] Picture(SKEncodedImageFormat format, int width = 4, int height = 2, bool halves = false)
    {
        using var bitmap = new SKBitmap(width, height);
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                bitmap.SetPixel(x, y, halves ? (x < width / 2 ? SKColors.Black : SKColors.White)
                                             : (x == 0 && y == 0 ? SKColors.Red : SKColors.Blue));
        using var data = bitmap.Encode(format, 100);
        return data.ToArray();
    }

    /// <summary>A big-endian TIFF block: orientation 6 and a DateTimeOriginal of 2024-05-06 07:08:09.</summary>
    private static byte[] Exif()
    {
        byte[] tiff =
        [
            0x4D, 0x4D, 0, 0x2A, 0, 0, 0, 8,
            0, 2, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, 6, 0, 0, 0x87, 0x69, 0, 4, 0, 0, 0, 1, 0, 0, 0, 38, 0, 0, 0, 0,
            0, 1, 0x90, 0x03, 0, 2, 0, 0, 0, 20, 0, 0, 0, 56, 0, 0, 0, 0,
            .. Encoding.ASCII.GetBytes("2024:05:06 07:08:09\0"),
        ];
        return tiff;
    }

    /// <summary>
    /// Returns a new array with block placed before byte offset at; data itself is left as it was.
    /// </summary>
    private static byte[] Insert(byte[] data, int at, byte[] block) => [.. data[..at], .. block, .. data[at..]];

    private static byte[] JpegWithExif(byte[] jpeg)
    {
        byte[] payload = [.. Encoding.ASCII.GetBytes("Exif\0\0"), .. Exif()];
        // Puts an APP1 segment right after the two-byte start-of-image marker; its big-endian
        // length counts the two length bytes as well as the payload, hence the + 2.
        return Insert(jpeg, 2, [0xFF, 0xE1, (byte)((payload.Length + 2) >> 8), (byte)(payload.Length + 2), .. payload]);
    }

    [Fact]
    public void RotatesTwoPicturesLeftAndOneHalfIntoAnotherFolder()
    {
        var a = Path.Combine(_folder, "a.png"); var b = Path.Combine(_folder, "b.png"); var c = Path.Combine(_folder, "c.png");
        foreach (var path in new[] { a, b, c }) File.WriteAllBytes(path, Picture(SKEncodedImageFormat.Png));
        var output = Directory.CreateDirectory(Path.Combine(_folder, "out")).FullName;

        Assert.Equal(2, ImageConversionService.Rotate([a, b], ImageConversionService.RotateBy.Left, output));
        Assert.Equal(1, ImageConversionService.Rotate([c], ImageConversionService.RotateBy.Half, output));

        foreach (var name in new[] { "a.png", "b.png" })
        {
            using var left = SKBitmap.Decode(Path.Combine(output, name));
            // Turning the 4×2 picture left gives 2×4 and carries the red corner from (0, 0) to (0,
            // 3). A half turn carries it to (3, 1).
            Assert.Equal((2, 4), (left.Width, left.Height));
            Assert.Equal(SKColors.Red, left.GetPixel(0, 3));
        }
        using var half = SKBitmap.Decode(Path.Combine(output, "c.png"));
        Assert.Equal((4, 2), (half.Width, half.Height));
        Assert.Equal(SKColors.Red, half.GetPixel(3, 1));
    }

    [Fact]
    public void RotationKeepsTheFormatAndWritesBesideTheOriginalWithoutAFolder()
    {
        var path = Path.Combine(_folder, "photo.jpg");
        File.WriteAllBytes(path, Picture(SKEncodedImageFormat.Jpeg));
        // An empty output folder puts the turned copy beside the source under a numbered name, and
        // photo.jpg itself stays 4×2.
        ImageConversionService.Rotate([path], ImageConversionService.RotateBy.Right, "");
        Assert.Equal(new SKSizeI(4, 2), SKCodec.Create(path).Info.Size);
        using var codec = SKCodec.Create(Path.Combine(_folder, "photo (2).jpg"));
        Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
        Assert.Equal(new SKSizeI(2, 4), codec.Info.Size);
    }

    [Fact]
    public void ProbeReadsTheGreyGridRowByRowAndTheExifDate()
    {
        var path = Path.Combine(_folder, "halves.jpg");
        File.WriteAllBytes(path, JpegWithExif(Picture(SKEncodedImageFormat.Jpeg, 64, 64, halves: true)));
        var (grey, takenAt) = ImageConversionService.Probe(path, 8);
        Assert.Equal(64, grey.Length);
        // An 8×8 grid gives 64 values row by row, so index 8 is the left end of the second row, in
        // the black half, and index 15 is its right end, in the white half. Bounds rather than
        // exact values allow for JPEG loss.
        Assert.True(grey[8] < 40 && grey[15] > 215, string.Join(",", grey));
        Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), takenAt);
    }

    [Theory]
    [InlineData(".jpg")]
    [InlineData(".png")]
    [InlineData(".webp")]
    public void StripsTheMetadataBlocksAndThePictureStillOpens(string extension)
    {
        byte[] file = extension switch
        {
            ".jpg" => Insert(JpegWithExif(Picture(SKEncodedImageFormat.Jpeg)), 2, [0xFF, 0xFE, 0, 6, .. "note"u8]),
            // Two text chunks after the 25-byte IHDR; their CRCs are never checked before they go.
            ".png" => Insert(Insert(Picture(SKEncodedImageFormat.Png), 33, [0, 0, 0, 9, .. "tEXtAuthor\0Me"u8, 0, 0, 0, 0]),
                             33, [0, 0, 0, 9, .. "tEXtTitle\0Sea"u8, 0, 0, 0, 0]),
            _ => WebpWithExifAndXmp(Picture(SKEncodedImageFormat.Webp)),
        };
        var input = Path.Combine(_folder, "in" + extension); var output = Path.Combine(_folder, "out" + extension);
        File.WriteAllBytes(input, file);

        // Each input holds exactly two removable blocks: APP1 and a comment segment in the JPEG,
        // two tEXt chunks in the PNG, and EXIF and XMP chunks in the WebP.
        Assert.Equal(2, MetadataStripper.StripImage(input, output));

        var cleaned = File.ReadAllBytes(output);
        // The file must shrink by the size of the removed blocks. For PNG each chunk is 4 length,
        // 4 type, 9 data and 4 CRC bytes, 21 in all, so two chunks make 42.
        Assert.Equal(file.Length - (extension == ".jpg" ? 86 + 8 - 36 : extension == ".png" ? 42 : 76 + 8 + 10), cleaned.Length);
        using var bitmap = SKBitmap.Decode(output);
        Assert.Equal((4, 2), (bitmap.Width, bitmap.Height));
        // No capture date can be read back, so the EXIF went with the other blocks.
        Assert.Null(ImageConversionService.Probe(output, 2).TakenAt);
    }

    private static byte[] WebpWithExifAndXmp(byte[] webp)
    {
        byte[] exif = Exif();
        // Appends RIFF chunks with little-endian sizes written as their low byte followed by
        // zeros, so each block must stay under 256 bytes; the next line rewrites the RIFF size at
        // offset 4 as the file length minus its 8-byte header.
        byte[] data = [.. webp, .. "EXIF"u8, (byte)exif.Length, 0, 0, 0, .. exif, .. "XMP "u8, 2, 0, 0, 0, (byte)'<', (byte)'x'];
        BitConverter.GetBytes(data.Length - 8).CopyTo(data, 4);
        return data;
    }

    [Fact]
    public void JpegKeepsItsOrientationWhenTheExifGoes()
    {
        var input = Path.Combine(_folder, "turned.jpg");
        File.WriteAllBytes(input, JpegWithExif(Picture(SKEncodedImageFormat.Jpeg)));
        // Strips in place, with output equal to input; the orientation the EXIF held must still
        // read as RightTop.
        MetadataStripper.StripImage(input, input);
        using var codec = SKCodec.Create(input);
        Assert.Equal(SKEncodedOrigin.RightTop, codec.EncodedOrigin);
    }
}
