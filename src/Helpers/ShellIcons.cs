/*
 * The shell's small icon for a file or folder, asked for by type alone so the file is never opened.
 * Where the shell has none, a plain generic page icon stands in.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Helpers;

public static class ShellIcons
{
    /// <summary>The file-type icon for a path, or the generic icon when the shell gives none.</summary>
    public static ImageSource? For(string path, bool isFolder)
    {
        try
        {
            var info = new FileInfoData();
            uint flags = SmallIcon | UseFileAttributes | Icon;
            uint attributes = isFolder ? FolderAttribute : NormalAttribute;
            if (SHGetFileInfo(path, attributes, ref info, (uint)Marshal.SizeOf(info), flags) != IntPtr.Zero
                && info.Icon != IntPtr.Zero)
            {
                try
                {
                    var image = Imaging.CreateBitmapSourceFromHIcon(info.Icon, Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
                    image.Freeze();
                    return image;
                }
                finally { DestroyIcon(info.Icon); }
            }
        }
        catch (Exception ex) { Diagnostics.Swallowed("ShellIcons.For", ex); }
        return Generic;
    }

    /// <summary>A grey page outline, 16 by 16.</summary>
    private static readonly ImageSource Generic = MakeGeneric();

    private static ImageSource MakeGeneric()
    {
        var page = new GeometryDrawing(Brushes.WhiteSmoke, new Pen(Brushes.Gray, 1),
            Geometry.Parse("M 3,1 L 10,1 L 13,4 L 13,15 L 3,15 Z"));
        var image = new DrawingImage(page);
        image.Freeze();
        return image;
    }

    private const uint Icon = 0x100, SmallIcon = 0x1, UseFileAttributes = 0x10;
    private const uint FolderAttribute = 0x10, NormalAttribute = 0x80;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct FileInfoData
    {
        public IntPtr Icon;
        public int IconIndex;
        public uint Attributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string DisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string TypeName;
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr SHGetFileInfo(string path, uint attributes, ref FileInfoData info,
                                               uint size, uint flags);

    [DllImport("user32.dll")] private static extern bool DestroyIcon(IntPtr icon);
}
