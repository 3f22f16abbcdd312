namespace Wellavik.UI.Hosts.MacOS;

internal static partial class MacAdressen
{
  /// <summary>
  /// Die Methoden des Anwendungsdelegaten.
  /// </summary>
  private static unsafe ObjCMethode[] Methoden() =>
  [
    new("application:openURLs:", "v@:@@", (nint)(delegate* unmanaged<nint, nint, nint, nint, void>)&Geoeffnet),
  ];
}
