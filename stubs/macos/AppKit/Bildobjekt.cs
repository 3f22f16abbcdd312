// Stand-in for macOS: NSImage, an image from a CGImage at a size in points.
namespace MacErsatz;

/// <summary>Ein NSImage: es hält sein CGImage.</summary>
public sealed class Bildobjekt : Objekt
{
    public nint Cg;
    public Punkt Groesse;

    /// <summary>Die Größe für den Bildschirm, „BxH“.</summary>
    public string Mass => AppKit.Z(Groesse.X, Groesse.Y, 'x');
    public uint[] Pixel => Laufzeit.Von<Bild>(Cg).Pixel;

    protected internal override void Freigeben() => Laufzeit.Lass(Cg);

    internal static void Baue()
    {
        var k = Laufzeit.Klasse<Bildobjekt>("NSImage", "NSObject");
        k.Gib("initWithCGImage:size:", (s, a) =>
        {
            var b = Laufzeit.Von<Bildobjekt>(s);
            Laufzeit.Behalte(b.Cg = a.A);
            b.Groesse = a.Punkt;
            return s;
        });
    }
}
