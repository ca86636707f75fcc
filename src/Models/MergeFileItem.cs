/*
 * Holds one file in the merge list with its duration, merge progress and start and end thumbnails,
 * raising PropertyChanged for each so a bound row refreshes. The duration and state setters also
 * announce the text and flag properties computed from them, and raise nothing when the value does
 * not really change.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace MpcHcVideoEditor.Models;

/// <summary>
/// A source file in merge (transition) mode. Notifies its own property changes — the merge
/// panel subscribes per row, so there is no shared-property storm across unrelated files.
/// </summary>
public sealed class MergeFileItem : INotifyPropertyChanged
{
    private double _durationSeconds;
    private MergeFileState _state;
    private ImageSource? _thumbnail;
    private ImageSource? _endThumbnail;

    public MergeFileItem(int index, string path)
    {
        Index    = index;
        FullPath = path;
        FileName = System.IO.Path.GetFileName(path);
    }

    public int    Index    { get; }
    public string FullPath { get; }
    public string FileName { get; }

    public double DurationSeconds
    {
        get => _durationSeconds;
        set
        {
            // Changes under half a millisecond are ignored, so going from 12.0 to 12.0003 raises
            // nothing.
            if (Math.Abs(_durationSeconds - value) < 0.0005) return;
            _durationSeconds = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(DurationDisplay));
        }
    }

    /// <summary>
    /// A zero or unset duration shows a dash instead of a time.
    /// </summary>
    public string DurationDisplay => _durationSeconds > 0
        ? Bookmark.FormatTime(_durationSeconds)
        : "–";

    public MergeFileState State
    {
        get => _state;
        set
        {
            // Each derived display and flag is raised too, since they read _state and have no
            // setters of their own.
            if (_state == value) return;
            _state = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(StateDisplay));
            OnPropertyChanged(nameof(IsMerged));
            OnPropertyChanged(nameof(IsCurrentStep));
        }
    }

    /// <summary>
    /// Any state besides Preparing and Merged reads as waiting.
    /// </summary>
    public string StateDisplay => _state switch
    {
        MergeFileState.Preparing => "preparing",
        MergeFileState.Merged    => "merged",
        _                        => "waiting",
    };

    public bool IsMerged      => _state == MergeFileState.Merged;
    public bool IsCurrentStep => _state == MergeFileState.Preparing;

    public ImageSource? Thumbnail
    {
        get => _thumbnail;
        // Unlike the duration and state setters, this raises even when the same image is assigned
        // again.
        set { _thumbnail = value; OnPropertyChanged(); }
    }

    public ImageSource? EndThumbnail
    {
        get => _endThumbnail;
        set { _endThumbnail = value; OnPropertyChanged(); }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
