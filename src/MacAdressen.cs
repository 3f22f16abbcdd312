/*
 * Builds and installs an Objective-C application delegate whose callback turns a list of URLs into
 * text and forwards it to Anwendung.MeldeAdressen. Melde creates the delegate class once, caches
 * it in _klasse, and attaches a single instance to the application.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Adressaufruf der Anwendung.
/// </summary>
internal static partial class MacAdressen
{
  /// <summary>
  /// Native handles, where zero means not yet created.
  /// </summary>
  private static nint _klasse, _delegat;

  /// <summary>
  /// Meldet den Anwendungsdelegaten.
  /// </summary>
  /// <param name="anwendung">Die NSApplication.</param>
  [SupportedOSPlatform("macos")]
  public static void Melde(nint anwendung)
  {
    // Repeated calls keep the existing delegate.
    if (_delegat != 0) return;
    if (_klasse == 0) _klasse = ObjCKlasse.Baue("WellavikAnwendungsDelegat", "NSObject",
      Methoden(), "NSApplicationDelegate");
    _delegat = ObjC.Id(ObjC.Id(_klasse, ObjC.Sel("alloc")), ObjC.Sel("init"));
    ObjC.V(anwendung, ObjC.Sel("setDelegate:"), _delegat);
  }

  /// <summary>
  /// Liefert den Text einer Adresse.
  /// </summary>
  /// <param name="absolut">Absolut.</param>
  /// <param name="datei">Datei.</param>
  /// <param name="pfad">Der Pfad.</param>
  public static string? Text(string? absolut, bool datei, string? pfad)
  {
    // Non-file URLs yield the absolute string and file URLs the path, and empty text becomes null.
    if (!datei) return string.IsNullOrEmpty(absolut) ? null : absolut;
    return string.IsNullOrEmpty(pfad) ? null : pfad;
  }

  [UnmanagedCallersOnly]
  private static unsafe void Geoeffnet(nint selbst, nint cmd, nint anwendung, nint urls)
  {
    try
    {
      // Returns early on other platforms or for a null array.
      if (!OperatingSystem.IsMacOS() || urls == 0) return;
      // At most 64 URLs are read, and any beyond that are ignored.
      var anzahl = Math.Min(ObjC.U(urls, ObjC.Sel("count")), 64);
      var ergebnis = new List<string>();
      for (nuint i = 0; i < anzahl; i++)
      {
        var adresse = ObjC.Id(urls, ObjC.Sel("objectAtIndex:"), (nint)i);
        var datei = ObjC.B(adresse, ObjC.Sel("isFileURL")) != 0;
        ergebnis.Add(Text(ObjC.LiesText(ObjC.Id(adresse, ObjC.Sel("absoluteString")), 98304),
          datei, datei ? ObjC.LiesText(ObjC.Id(adresse, ObjC.Sel("path")), 98304) : null)!);
      }
      Anwendung.MeldeAdressen(ergebnis);
    }
    catch (Exception ausnahme) when (OperatingSystem.IsMacOS())
    {
      // Exceptions are handed on here so they do not escape an UnmanagedCallersOnly method into
      // native code.
      MacKlassen.Fange(ausnahme);
    }
  }
}
