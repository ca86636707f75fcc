/*
 * Holds the export formats, each pairing an extension and menu label with encoder arguments, and
 * turns a chosen format into a save-dialog filter and a finished argument string. Only the three
 * H.264 entries carry the codec and quality tokens, so for the others the substitution finds
 * nothing and their fixed arguments pass through unchanged.
 */
using MpcHcVideoEditor.Models;

namespace MpcHcVideoEditor.Services
{
    public static class VideoFormats
    {
        // The encode args reference a {quality} token the panel fills from the quality settings, and
        // {vcodec} so the output codec follows the Encoder settings.
        public const string QualityToken = "{quality}", VideoCodecToken = "{vcodec}";
        public sealed record Format(string Key, string Extension, string Display, string EncodeArgs, bool CanCopyH264);
        private const string H264 = "-c:v {vcodec} {quality} -pix_fmt yuv420p -c:a aac -b:a 192k -ar 48000 -ac 2";

        /// <summary>
        /// The first entry is the default, so moving it changes the fallback for every unknown key.
        /// </summary>
        public static readonly Format[] All =
        [
            new("mp4",  ".mp4",  "MP4  (H.264 / AAC — most compatible)", H264, true),
            new("mkv",  ".mkv",  "MKV  (Matroska, H.264 / AAC)", H264, true),
            new("mov",  ".mov",  "MOV  (QuickTime, H.264 / AAC)", H264, true),
            new("avi",  ".avi",  "AVI  (MPEG-4 / MP3 — legacy)",
                 "-c:v mpeg4 -vtag xvid -qscale:v 3 -c:a libmp3lame -q:a 2", false),
            new("wmv",  ".wmv",  "WMV  (Windows Media)",
                 "-c:v wmv2 -qscale:v 3 -c:a wmav2 -b:a 192k", false),
            new("mpg",  ".mpg",  "MPG  (MPEG-2 / MP2)",
                 "-c:v mpeg2video -qscale:v 4 -c:a mp2 -b:a 192k", false),
            new("mpeg", ".mpeg", "MPEG (MPEG-2 / MP2)",
                 "-c:v mpeg2video -qscale:v 4 -c:a mp2 -b:a 192k", false),
            new("webm", ".webm", "WEBM (VP9 / Opus — slow to encode)",
                 "-c:v libvpx-vp9 -crf 32 -b:v 0 -row-mt 1 -cpu-used 4 -c:a libopus -b:a 128k", false)
        ];
        public static Format Default => All[0];
        /// <summary>
        /// Case is ignored, so "MP4" finds the mp4 entry, while a null or unmatched key falls back
        /// to MP4.
        /// </summary>
        public static Format FromKey(string? key) => All.FirstOrDefault(f => string.Equals(f.Key, key, StringComparison.OrdinalIgnoreCase)) ?? Default;
        /// <summary>
        /// For the mkv entry this gives "MKV Video|*.mkv".
        /// </summary>
        public static string SaveFilter(Format format) => format.Key.ToUpperInvariant() + " Video|*" + format.Extension;
        public static string ApplyEncoder(Format format, string videoCodec, string qualityArgs)
            => format.EncodeArgs.Replace(VideoCodecToken, videoCodec).Replace(QualityToken, qualityArgs);
        /// The codec and quality only configure the H.264 formats; the rest use an explicit codec.
        public static bool UsesConfigurableEncoder(Format format) => format.EncodeArgs.Contains(VideoCodecToken, StringComparison.Ordinal);
    }
}
