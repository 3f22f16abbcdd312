using System;
using System.Runtime.Versioning;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Baut Objective-C-Klassen zur Laufzeit aus einer Oberklasse, ihren Methoden und Protokollen.
/// </summary>
[SupportedOSPlatform("macos")]
internal static class ObjCKlasse
{
    /// <summary>
    /// Sucht die verlangte Klasse, und baut sie sonst aus der genannten Oberklasse, mit den angegebenen Methoden und
    /// Protokollen.
    /// </summary>
    public static nint Baue(string name, string oberklasse, ReadOnlySpan<ObjCMethode> methoden, params ReadOnlySpan<string> protokolle)
    {
        // Eine bereits registrierte Klasse wird wiederverwendet.
        nint vorhanden = ObjC.Klasse(name);
        // An already registered class is returned unchanged, so methods and protocols passed on a
        // later call with the same name are never added to it.
        if (vorhanden != 0)
        {
            return vorhanden;
        }

        // Zero extra bytes are reserved per instance.
        nint klasse = ObjC.ErzeugeKlasse(ObjC.Klasse(oberklasse), name, 0);
        if (klasse == 0)
        {
            throw new InvalidOperationException("objc_allocateClassPair(" + name + ") ist gescheitert.");
        }

        // Every method is checked and added before registration, and any failure throws, so a
        // half-built class is never registered.
        foreach (ObjCMethode m in methoden)
        {
            // Die Kodierung muss zum Selektor passen, ehe die Methode aufgenommen wird.
            if (!Kodierung.Passt(m.Selektor, m.Typen))
            {
                throw new InvalidOperationException($"Kodierung „{m.Typen}“ passt nicht zu {m.Selektor}.");
            }

            if (ObjC.FuegeMethodeHinzu(klasse, ObjC.Sel(m.Selektor), m.Umsetzung, m.Typen) == 0)
            {
                throw new InvalidOperationException($"class_addMethod({name} {m.Selektor}) ist gescheitert.");
            }
        }

        foreach (string p in protokolle)
        {
            nint protokoll = ObjC.Protokoll(p);
            // Unknown protocol names are skipped without error.
            if (protokoll != 0)
            {
                ObjC.FuegeProtokollHinzu(klasse, protokoll);
            }
        }

        ObjC.RegistriereKlasse(klasse);
        return klasse;
    }
}
