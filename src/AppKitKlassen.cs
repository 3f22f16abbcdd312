/*
 * Caches Objective-C class handles for the AppKit and Foundation classes the host messages, so
 * callers send to a field instead of looking a class up by name on every call.
 */
using System.Runtime.Versioning;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>Klassen von AppKit und Foundation.</summary>
[SupportedOSPlatform("macos")]
internal static class AppKitKlassen {
	/// <summary>
	/// The fields are static readonly initializers, so all of these lookups run together, once,
	/// before the first field is read.
	/// </summary>
	public static readonly nint NSApplication = ObjC.Klasse("NSApplication");
	public static readonly nint NSEvent = ObjC.Klasse("NSEvent");
	public static readonly nint NSArray = ObjC.Klasse("NSArray");
	public static readonly nint NSRunLoop = ObjC.Klasse("NSRunLoop");
	public static readonly nint NSPasteboard = ObjC.Klasse("NSPasteboard");

	public static readonly nint NSDate = ObjC.Klasse("NSDate");

	public static readonly nint NSString = ObjC.Klasse("NSString");

	public static readonly nint NSView = ObjC.Klasse("NSView");
}
