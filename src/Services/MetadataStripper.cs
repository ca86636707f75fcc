/*
 * Removes metadata from image files by walking each format's container structure and copying every
 * kept block byte-for-byte into a new buffer, without decoding any pixels. StripImage reads the
 * whole file, picks a per-format stripper by lowercased extension, writes the result and returns
 * how many blocks were dropped. Each stripper checks the file signature, then advances a position
 * cursor over length-prefixed blocks and throws InvalidDataException when a length runs past the
 * data. The JPEG path reads the orientation with ReadExifOrientation before discarding EXIF, then
 * inserts the segment that OrientationApp1 builds.
 */
using System.IO;
using System.Text;

namespace MpcHcVideoEditor.Services;

/// <summary>
/// Removes camera, GPS and authoring metadata from JPEG, PNG and WebP images,
/// losslessly: the rest of the file is copied as-is, nothing is re-compressed.
///
/// JPEG keeps the orientation stored in EXIF, so a photo taken in portrait
/// still opens upright; everything else in the EXIF segment — GPS, maker notes,
/// camera settings, capture time — is dropped with it. The picture data is
/// never touched.
/// </summary>
public static class MetadataStripper
{
    /// <summary>
    /// Entries include the leading dot because Path.GetExtension returns it; keep this list in step
    /// with the switch in StripImage.
    /// </summary>
    public static readonly string[] ImageExtensions = [".jpg", ".jpeg", ".png", ".webp"];

    public static int StripImage(string inputPath, string outputPath)
    {
        // The whole input is read before anything is written, so outputPath may equal inputPath.
        var data = File.ReadAllBytes(inputPath);
        // An unsupported extension throws before any output is written.
        var (cleaned, removed) = Path.GetExtension(inputPath).ToLowerInvariant() switch
        {
            ".jpg" or ".jpeg" => StripJpeg(data),
            ".png" => StripPng(data),
            ".webp" => StripWebp(data),
            _ => throw new InvalidDataException("Only JPEG, PNG and WebP images can be cleaned."),
        };
        File.WriteAllBytes(outputPath, cleaned);
        return removed;
    }

    public static bool IsSupportedImage(string path) =>
        ImageExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);

    /// <summary>PNG keeps text — author, description, software — in tEXt, zTXt
    /// and iTXt chunks, an embedded Exif chunk, and a last-modified stamp. None
    /// of them says anything about the picture; the image chunks are copied
    /// untouched, so nothing is re-encoded.</summary>
    internal static (byte[] Cleaned, int Removed) StripPng(byte[] data)
    {
        ReadOnlySpan<byte> signature = [137, 80, 78, 71, 13, 10, 26, 10];
        if (data.Length < 8 || !data.AsSpan(0, 8).SequenceEqual(signature))
            throw new InvalidDataException("This is not a PNG file.");

        using var output = new MemoryStream(data.Length);
        output.Write(data, 0, 8);
        int removed = 0, position = 8;
        // Each chunk is 4 length bytes, 4 type bytes, the data and a 4-byte CRC, hence the 12; a
        // tEXt chunk of length 20 skips 32 bytes.
        while (position + 12 <= data.Length)
        {
            // The length is big-endian; a set top bit makes it negative and it is rejected below.
            int length = (data[position] << 24) | (data[position + 1] << 16) | (data[position + 2] << 8) | data[position + 3];
            if (length < 0 || position + 12 + length > data.Length)
                throw new InvalidDataException("The PNG's structure could not be read.");
            string type = Encoding.ASCII.GetString(data, position + 4, 4);
            if (PngMetadataChunks.Contains(type)) removed++;
            else output.Write(data, position, 12 + length);
            position += 12 + length;
            // Bytes after IEND, and any tail shorter than 12 bytes, are not copied.
            if (type == "IEND") break;
        }
        return (output.ToArray(), removed);
    }

    private static readonly HashSet<string> PngMetadataChunks = new(StringComparer.Ordinal)
        { "tEXt", "zTXt", "iTXt", "eXIf", "tIME" };

    /// <summary>WebP metadata travels in EXIF and XMP chunks. Both are dropped,
    /// the matching flags in the VP8X header are cleared and the RIFF size is
    /// rewritten; every other chunk is copied untouched.</summary>
    internal static (byte[] Cleaned, int Removed) StripWebp(byte[] data)
    {
        if (data.Length < 12
            || Encoding.ASCII.GetString(data, 0, 4) != "RIFF"
            || Encoding.ASCII.GetString(data, 8, 4) != "WEBP")
            throw new InvalidDataException("This is not a WebP file.");

        using var output = new MemoryStream(data.Length);
        output.Write(data, 0, 12);
        int removed = 0, position = 12;
        // Each chunk header is a 4-byte type followed by a little-endian 4-byte length.
        while (position + 8 <= data.Length)
        {
            string type = Encoding.ASCII.GetString(data, position, 4);
            int length = data[position + 4] | (data[position + 5] << 8) | (data[position + 6] << 16) | (data[position + 7] << 24);
            // A chunk of length 7 gets stride 8, so the cursor advances 16 bytes.
            int stride = length + (length & 1); // chunks are padded to even length
            if (length < 0 || position + 8 + stride > data.Length)
            {
                // A final chunk of odd length that ends exactly at the end of the file, with no
                // pad byte, is accepted unpadded.
                if (length >= 0 && position + 8 + length == data.Length) stride = length;
                else throw new InvalidDataException("The WebP's structure could not be read.");
            }
            bool drop = type == "EXIF" || type == "XMP ";
            if (drop) removed++;
            else
            {
                // This records where the chunk starts in the output, so at + 8 is the first
                // payload byte of the copied VP8X chunk; GetBuffer edits the stream's own bytes in
                // place.
                int at = (int)output.Position;
                output.Write(data, position, 8 + stride);
                if (type == "VP8X") output.GetBuffer()[at + 8] &= 0xF3; // drop the EXIF and XMP flag bits
            }
            position += 8 + stride;
        }

        var cleaned = output.ToArray();
        // The RIFF size excludes the 4-byte tag and the 4-byte size field itself, and is stored
        // little-endian at offset 4.
        var size = cleaned.Length - 8;
        cleaned[4] = (byte)size; cleaned[5] = (byte)(size >> 8); cleaned[6] = (byte)(size >> 16); cleaned[7] = (byte)(size >> 24);
        return (cleaned, removed);
    }

    /// <summary>Copies the file's segments one at a time. Comments and APPn
    /// segments are left out, except the APP0 JFIF header, APP2 colour
    /// profiles and the APP14 Adobe marker. The orientation is read out of the
    /// EXIF segment first and, unless it is the default, written back in a
    /// minimal EXIF segment ahead of the first segment that is not APPn. The
    /// entropy-coded picture data is copied exactly as it was.</summary>
    internal static (byte[] Cleaned, int Removed) StripJpeg(byte[] data)
    {
        if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
            throw new InvalidDataException("This is not a JPEG file.");

        using var output = new MemoryStream(data.Length);
        // This copies the start-of-image marker checked above.
        output.Write(data, 0, 2);
        int removed = 0;
        // This stays null until an EXIF segment yields a non-default orientation; later EXIF
        // segments are read only while it is still null.
        ushort? orientation = null;
        bool orientationWritten = false;

        int position = 2;
        while (position + 4 <= data.Length)
        {
            if (data[position] != 0xFF) throw new InvalidDataException("The JPEG's structure could not be read.");
            byte marker = data[position + 1];
            if (marker == 0xFF) { position++; continue; } // fill byte

            if (marker == 0xDA) // start of scan: the picture, to the end
            {
                // This covers files where the scan follows APPn segments directly, so the
                // orientation is written just before it.
                if (orientation is { } turned && !orientationWritten) output.Write(OrientationApp1(turned));
                // The scan and everything after it, including the end marker and any trailing
                // bytes, are copied verbatim.
                output.Write(data, position, data.Length - position);
                return (output.ToArray(), removed);
            }

            // The big-endian length counts its own two bytes but not the marker: with length 16,
            // the payload is 14 bytes at position + 4 and the next marker sits at position + 18.
            int segmentLength = (data[position + 2] << 8) | data[position + 3];
            if (segmentLength < 2 || position + 2 + segmentLength > data.Length)
                throw new InvalidDataException("The JPEG's structure could not be read.");

            int payload = position + 4, payloadLength = segmentLength - 2;
            // True means the segment is kept; for example DQT (0xDB) falls to the default and
            // stays, while APP1 is dropped.
            bool keep = marker switch
            {
                0xE0 => true,  // APP0: JFIF header
                0xE2 => StartsWith(data, payload, payloadLength, "ICC_PROFILE\0"), // APP2: only colour profiles stay
                0xEE => true,  // APP14: Adobe color-space flag only
                0xFE => false, // comment: never needed
                >= 0xE1 and <= 0xEF => false, // everything else
                _ => true, // pictures need it
            };

            if (!keep)
            {
                if (marker == 0xE1 && StartsWith(data, payload, payloadLength, "Exif\0\0")
                    && orientation is null)
                    orientation = ReadExifOrientation(data, payload + 6, payloadLength - 6);
                removed++;
            }
            else
            {
                // The orientation segment goes ahead of the first kept segment outside APP0–APP15,
                // so it follows kept APP0, APP2 and APP14 segments.
                if (marker is not (>= 0xE0 and <= 0xEF) && orientation is { } turned && !orientationWritten)
                {
                    output.Write(OrientationApp1(turned));
                    orientationWritten = true;
                }
                output.Write(data, position, 2 + segmentLength);
            }
            position += 2 + segmentLength;
        }
        // This is reached when the data runs out before a start-of-scan marker.
        throw new InvalidDataException("The JPEG ended before its picture began.");
    }

    /// <summary>Reads the Orientation tag (0x0112) from a little- or big-endian
    /// TIFF block. The default orientation, and anything this reader does not
    /// understand, comes back as null.</summary>
    private static ushort? ReadExifOrientation(byte[] data, int start, int length)
    {
        try
        {
            if (length < 8) return null;
            // The first two bytes give the byte order; anything other than 0x49 0x49 or 0x4D 0x4D
            // returns null.
            bool little = data[start] == 0x49 && data[start + 1] == 0x49;
            if (!little && !(data[start] == 0x4D && data[start + 1] == 0x4D)) return null;
            ushort U16(int at) => little ? (ushort)(data[at] | data[at + 1] << 8) : (ushort)(data[at] << 8 | data[at + 1]);
            uint U32(int at) => little ? data[at] | (uint)data[at + 1] << 8 | (uint)data[at + 2] << 16 | (uint)data[at + 3] << 24
                                       : (uint)data[at] << 24 | (uint)data[at + 1] << 16 | (uint)data[at + 2] << 8 | data[at + 3];

            // The directory offset at bytes 4–7 counts from the start of the TIFF block, not from
            // the JPEG.
            int directory = start + (int)U32(start + 4);
            if (directory + 2 > start + length) return null;
            int entries = U16(directory);
            for (int i = 0; i < entries; i++)
            {
                // Each directory entry is 12 bytes: tag, type, count, then a value field whose
                // first two bytes hold a SHORT.
                int entry = directory + 2 + i * 12;
                if (entry + 12 > start + length) return null;
                if (U16(entry) == 0x0112) // Orientation
                {
                    var value = U16(entry + 8);
                    // A value of 1, or one outside 2–8, returns null, so no orientation segment is
                    // written.
                    return value is >= 2 and <= 8 ? value : null;
                }
            }
        }
        catch (IndexOutOfRangeException) { /* truncated EXIF */ }
        return null;
    }

    /// <summary>A minimal EXIF block holding the orientation, with the
    /// segment's own length in its header.</summary>
    private static byte[] OrientationApp1(ushort orientation) =>
    [
        0xFF, 0xE1, 0x00, 0x22, 0x45, 0x78, 0x69, 0x66, 0, 0, 0x4D, 0x4D, 0, 0x2A, 0, 0, 0, 8, // "Exif", then big-endian TIFF header
        0, 1, 0x01, 0x12, // one entry: Orientation...
        0, 3, 0, 0, 0, 1, (byte)(orientation >> 8), (byte)orientation, 0, 0, 0, 0, 0, 0, // ...of type SHORT, count 1
    ];

    /// <summary>
    /// Compares bytes with character codes, so it only works for ASCII text such as the segment
    /// signatures used above.
    /// </summary>
    private static bool StartsWith(byte[] data, int start, int length, string text)
    {
        if (length < text.Length) return false;
        for (int i = 0; i < text.Length; i++)
            if (data[start + i] != text[i]) return false;
        return true;
    }
}
