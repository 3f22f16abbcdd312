namespace Wellavik.UI.Hosts.MacOS;

/// <summary>Eine Methode für eine Klasse: Selektor, Typkodierung, Umsetzung.</summary>
internal readonly record struct ObjCMethode(string Selektor, string Typen, nint Umsetzung);
