/*
 * Holds the results of a duplicate scan. DuplicateFile records the path, size and length of each
 * item. DuplicateGroup collects files of one DuplicateKind and derives a certainty from 1 to 100
 * and the space that could be reclaimed. DuplicateProgress turns a stage's done and total counts
 * into a percentage.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Enumeration;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using MpcHcVideoEditor.Models;

namespace MpcHcVideoEditor.Services;

public sealed class DuplicateFile
{
    public DuplicateFile(string path, long bytes, double seconds, bool isFolder = false)
    {
        Path = path;
        Bytes = bytes;
        Seconds = seconds;
        IsFolder = isFolder;
    }

    public bool IsFolder { get; }
    public string Path { get; }
    public string Name => System.IO.Path.GetFileName(Path);
    public string Folder => System.IO.Path.GetDirectoryName(Path) ?? "";
    public long Bytes { get; }
    public double Seconds { get; }
    /// <summary>
    /// Sizes under 1 GiB show in MB with one decimal, and larger ones in GB with two. For example,
    /// 1.5 GiB shows as "1.5 GB".
    /// </summary>
    public string SizeDisplay => Bytes < 1024L * 1024 * 1024
        ? $"{Bytes / 1048576.0:0.#} MB" : $"{Bytes / 1073741824.0:0.##} GB";
}

/// <summary>Certainty in a duplicate group: one number per kind.
/// Identical 100. Near-identical is scaled from the measured difference in size and length.
/// Same-name 10. Footage matches are scaled from their confidence above the floor.</summary>
public sealed class DuplicateGroup
{
    internal const int FootageFloor = 92;

    public DuplicateGroup(DuplicateKind kind, IReadOnlyList<DuplicateFile> files, int confidence)
    {
        Kind = kind;
        Files = files;
        Confidence = confidence;
    }

    public DuplicateKind Kind { get; }
    public IReadOnlyList<DuplicateFile> Files { get; }
    public int Confidence { get; }

    public int Certainty
    {
        get
        {
            // A group with fewer than two files is not a duplicate, so every kind scores 0.
            if (Files.Count < 2) return 0;
            switch (Kind)
            {
                case DuplicateKind.Identical:
                    return 100;
                case DuplicateKind.SameName:
                    return 10;
                case DuplicateKind.NearIdentical:
                {
                    // Size and length spread both lower the score.
                    long maxBytes = Files.Max(f => f.Bytes);
                    double sizeSpread = maxBytes <= 0 ? 0
                        : (double)(maxBytes - Files.Min(f => f.Bytes)) / maxBytes;
                    double maxSeconds = Files.Max(f => f.Seconds);
                    double lengthSpread = maxSeconds <= 0 ? 0
                        : (maxSeconds - Files.Min(f => f.Seconds)) / maxSeconds;
                    // For example, sizes of 1000 and 990 bytes (a 1% spread) with equal lengths
                    // give 97 - 4 = 93. A 10% size spread on its own gives 57.
                    return Pin(97 - (int)Math.Round(sizeSpread * 400 + lengthSpread * 300));
                }
                default:
                {
                    // Footage only: confidence above the floor is spread over a short scale.
                    double raw = (Confidence - FootageFloor) * 100.0 / 8;
                    return Pin(35 + (int)Math.Round(Math.Max(0, raw) * 0.55));
                }
            }
        }
    }

    // Keeps the number within 1-100.
    private static int Pin(int value) => Math.Clamp(value, 1, 100);

    /// <summary>Bytes that deleting all but a group's biggest member would give back.</summary>
    public long RecoverableBytes => Files.Count < 2 ? 0 : Files.Sum(f => f.Bytes) - Files.Max(f => f.Bytes);
}

public sealed record DuplicateProgress(string Stage, int Done, int Total)
{
    /// <summary>
    /// Capped at 100 if Done goes past Total, and 0 when Total is not positive.
    /// </summary>
    public double Percent => Total <= 0 ? 0 : Math.Min(100, Done * 100.0 / Total);
}
