// Stand-in for macOS: CoreGraphics (colour space, bitmap context, image) and PNG output of an image.
using System.Buffers.Binary;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;

namespace MacErsatz;

/// <summary>CGContext eines Bitmaps mit eigenem Speicher: 32 Bit BGRA vormultipliziert (8194), Zeilen von oben.</summary>
public class Kontext : Objekt
{
    public int Breite, Hoehe;
    public nint Daten;

    protected internal override unsafe void Freigeben() => NativeMemory.Free((void*)Daten);
}

/// <summary>CGImage: Pixel 0xAARRGGBB vormultipliziert, Zeilen von oben.</summary>
public class Bild : Objekt
{
    public int Breite, Hoehe;
    public uint[] Pixel = [];

    /// <summary>Schreibt das Bild als PNG (RGBA, nicht vormultipliziert).</summary>
    public void SchreibePng(string pfad)
    {
        var roh = new MemoryStream();
        using (var z = new ZLibStream(roh, CompressionLevel.Optimal, true))
        {
            var zeile = new byte[1 + Breite * 4];
            for (int y = 0; y < Hoehe; y++)
            {
                for (int x = 0; x < Breite; x++)
                {
                    uint p = Pixel[y * Breite + x], a = p >> 24;
                    for (int i = 0; i < 3; i++)
                    {
                        zeile[1 + x * 4 + i] = (byte)(a == 0 ? 0 : Math.Min(255, ((p >> (16 - 8 * i)) & 255) * 255 / a));
                    }

                    zeile[4 + x * 4] = (byte)a;
                }

                z.Write(zeile);
            }
        }

        var kopf = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(kopf, Breite);
        BinaryPrimitives.WriteInt32BigEndian(kopf.AsSpan(4), Hoehe);
        kopf[8] = 8;
        kopf[9] = 6;
        using var f = File.Create(pfad);
        f.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        Stueck(f, "IHDR", kopf);
        Stueck(f, "IDAT", roh.ToArray());
        Stueck(f, "IEND", []);
    }

    static void Stueck(Stream f, string typ, byte[] daten)
    {
        var b = new byte[daten.Length + 12];
        BinaryPrimitives.WriteInt32BigEndian(b, daten.Length);
        Encoding.ASCII.GetBytes(typ, 0, 4, b, 4);
        daten.CopyTo(b, 8);
        uint crc = ~0u;
        for (int i = 4; i < b.Length - 4; i++)
        {
            crc ^= b[i];
            for (int k = 0; k < 8; k++)
            {
                crc = (crc >> 1) ^ (0xEDB88320 & (0 - (crc & 1)));
            }
        }

        BinaryPrimitives.WriteUInt32BigEndian(b.AsSpan(b.Length - 4), ~crc);
        f.Write(b);
    }
}

public static unsafe partial class Laufzeit
{
    static void BaueGrafik()
    {
        Klasse("CGColorSpace", "NSObject");
        Klasse<Kontext>("CGContext", "NSObject");
        Klasse<Bild>("CGImage", "NSObject");
    }

    [UnmanagedCallersOnly]
    static nint CGColorSpaceCreateDeviceRGB() => Neu("CGColorSpace");

    [UnmanagedCallersOnly]
    static nint CGColorSpaceCreateWithName(nint name) => Neu("CGColorSpace");

    [UnmanagedCallersOnly]
    static void CGColorSpaceRelease(nint raum) => Lass(raum);

    [UnmanagedCallersOnly]
    static void CGContextRelease(nint kontext) => Lass(kontext);

    [UnmanagedCallersOnly]
    static void CGImageRelease(nint bild) => Lass(bild);

    /// <summary>Das Projekt ruft es immer mit daten NULL und zeilenbytes = breite * 4.</summary>
    [UnmanagedCallersOnly]
    static nint CGBitmapContextCreate(nint daten, nuint breite, nuint hoehe, nuint bits, nuint zeilenbytes, nint raum, uint info)
    {
        var k = new Kontext { Breite = (int)breite, Hoehe = (int)hoehe, Daten = (nint)NativeMemory.AllocZeroed(zeilenbytes * hoehe) };
        return Neu("CGContext", k);
    }

    [UnmanagedCallersOnly]
    static nint CGBitmapContextGetData(nint kontext) => Von<Kontext>(kontext).Daten;

    /// <summary>Eine Kopie des jetzigen Inhalts; der Kontext kann danach weiter gemalt werden.</summary>
    [UnmanagedCallersOnly]
    static nint CGBitmapContextCreateImage(nint kontext)
    {
        var k = Von<Kontext>(kontext);
        var pixel = new ReadOnlySpan<uint>((void*)k.Daten, k.Breite * k.Hoehe).ToArray();
        return Neu("CGImage", new Bild { Breite = k.Breite, Hoehe = k.Hoehe, Pixel = pixel });
    }
}
