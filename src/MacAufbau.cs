/*
 * Declares interop structs with sequential layout, small enums and a menu-source interface for the
 * macOS host; none of these declarations carries logic of its own.
 */
using System.Runtime.InteropServices;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Sequential layout maps fields by position, so reordering or retyping them changes the native
/// memory layout.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct CMTime
{
    public long Value;
    public int Timescale;
    public uint Flags;
    public long Epoch;
}

[StructLayout(LayoutKind.Sequential)]
internal struct ObjCSuper { public nint Empfaenger, Klasse; }

internal enum MacWertArt : byte { Keiner, Text, Zahl }

/// <summary>NSPaperOrientation von AppKit.</summary>
internal enum NSPrintOrientation { Portrait = 0, Landscape = 1 }

/// <summary>PDFPrintScalingMode von PDFKit.</summary>
internal enum PDFPrintScalingMode { None = 0 }

internal interface IMacMenuequelle
{
    void Waehle(int id);

    void Auffrischen(nint menue);

    void Klick();

    void Beende();
}
