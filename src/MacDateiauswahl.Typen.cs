using System.Runtime.InteropServices;

namespace Wellavik.UI.Hosts.MacOS;

internal sealed partial class MacDateiauswahl
{
    /// <summary>
    /// Die erlaubten Typen als NSArray von UTType (ab macOS 11); unbekannte fallen weg. Nie 0: ein
    /// leeres Feld erlaubt jeden Typ.
    /// </summary>
    private static unsafe nint Typen(MacDateiplan plan)
    {
        if (_utType == 0)
        {
            NativeLibrary.TryLoad("/System/Library/Frameworks/UniformTypeIdentifiers.framework/UniformTypeIdentifiers", out _);
            _utType = ObjC.Klasse("UTType");
        }
        // Without UTType every message goes to nil and gives 0, so the array stays empty.
        var typen = new List<nint>();
        foreach (var kennung in plan.Typkennungen) typen.Add(ObjC.Id(_utType, SelKennung, ObjC.Text(kennung)));
        foreach (var endung in plan.Endungen) typen.Add(ObjC.Id(_utType, SelEndung, ObjC.Text(endung)));
        // arrayWithObjects:count: crashes on nil.
        typen.RemoveAll(t => t == 0);
        fixed (nint* zeiger = CollectionsMarshal.AsSpan(typen))
            return IdFeld(AppKitKlassen.NSArray, SelFeld, zeiger, (nuint)typen.Count);
    }
}
