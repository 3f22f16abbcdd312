/*
 * Declares the native entry points of the Objective-C runtime, CoreGraphics and libSystem, and
 * wraps them in helpers for the host. objc_msgSend has many overloads, one for each argument and
 * return shape, because every call site needs a fixed native signature. Selectors for common
 * messages are registered once in static fields and reused by the helpers. The helpers create and
 * read NSString values, release or autorelease objects, call superclass implementations, and pick
 * objc_msgSend_stret on x64 for rectangle returns. They also read exported framework constants and
 * load AppKit and QuartzCore once through an atomic flag.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using Wellavik.UI.Hosts.Plattform;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>Die aufgerufenen Funktionen der Objective-C-Laufzeit und von CoreGraphics.</summary>
[SupportedOSPlatform("macos")]
internal static partial class ObjC {
	private const string Objc = "/usr/lib/libobjc.A.dylib";
	private const string Cg = "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics";
	/// <summary>
	/// Inside this class the name System means this constant, so code here that wants the System
	/// namespace must qualify it with global::.
	/// </summary>
	private const string System = "/usr/lib/libSystem.B.dylib";
	public const string Foundation = "/System/Library/Frameworks/Foundation.framework/Foundation";
	public const string AppKit = "/System/Library/Frameworks/AppKit.framework/AppKit";

	/// <summary>
	/// Each selector is registered by name during type initialization and then reused by Text,
	/// LiesText, Frei and Spaeter.
	/// </summary>
	private static readonly nint SelAlloc = Sel("alloc");
	private static readonly nint SelInitBytes = Sel("initWithBytes:length:encoding:");
	private static readonly nint SelUtf8 = Sel("UTF8String");
	private static readonly nint SelRelease = Sel("release");
	private static readonly nint SelAutorelease = Sel("autorelease");
	private static readonly nint SelString = Sel("string");
	private static readonly nint SelRespondsTo = Sel("respondsToSelector:");

	/// <summary>
	/// Starts at 0 and becomes 1 on the first LadeAppKit call; Interlocked.Exchange lets exactly
	/// one caller see the old 0.
	/// </summary>
	private static int _geladen;

	/// <summary>32 Bit BGRA mit vormultipliziertem Alpha.</summary>
	public const uint BgraVormultipliziert = 8194;

	/// <summary>
	/// Completes a class made by ObjcAllocateClassPair so the runtime can create instances of it.
	/// </summary>
	[DllImport(Objc, EntryPoint = "objc_registerClassPair", ExactSpelling = true)]
	public static extern void RegistriereKlasse(nint klasse);

	[DllImport(Objc, EntryPoint = "class_addProtocol", ExactSpelling = true)]
	public static extern byte FuegeProtokollHinzu(nint klasse, nint protokoll);

	/// <summary>
	/// The token returned here must be handed back to PoolZu, which releases every object
	/// autoreleased since the push, including strings from Text.
	/// </summary>
	[DllImport(Objc, EntryPoint = "objc_autoreleasePoolPush", ExactSpelling = true)]
	public static extern nint PoolAuf();

	[DllImport(Objc, EntryPoint = "objc_autoreleasePoolPop", ExactSpelling = true)]
	public static extern void PoolZu(nint pool);

	/// <summary>
	/// All Id, SendVoid and Send overloads share the objc_msgSend entry, and the declared parameter
	/// and return types decide how the native call passes them. The overload used must therefore
	/// match the target method's real types, or arguments and results are read from the wrong
	/// registers.
	/// </summary>
	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern nint Id(nint obj, nint sel);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern nint Id(nint obj, nint sel, nint a);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern nint Id(nint obj, nint sel, nint a, nint b);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern nint Id(nint obj, nint sel, nint a, nint b, nint c);

	/// <summary>
	/// Used by Text: a pointer to UTF-8 bytes, their byte count and the string encoding for
	/// initWithBytes:length:encoding:.
	/// </summary>
	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static unsafe extern nint IdBytes(nint obj, nint sel, byte* bytes, nuint laenge, nuint kodierung);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern nint IdFenster(nint obj, nint sel, CGRect rahmen, nuint stil, nuint puffer, byte verzoegert);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern nint IdEreignis(nint obj, nint sel, nuint maske, nint datum, nint modus, byte entnehmen);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern nint IdAnwendungsEreignis(nint obj, nint sel, nuint typ, CGPoint lage, nuint flags, double zeit, nint fenster, nint kontext, short untertyp, nint daten1, nint daten2);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern void SendVoid(nint obj, nint sel);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern void SendVoid(nint obj, nint sel, nint a);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern void SendVoid(nint obj, nint sel, nint a, nint b);

	/// <summary>
	/// Objective-C BOOL is passed as one byte: 0 for false, nonzero for true.
	/// </summary>
	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern void VBool(nint obj, nint sel, byte wert);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern void VIdBool(nint obj, nint sel, nint a, byte wert);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern void VDouble(nint obj, nint sel, double wert);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern void VGroesse(nint obj, nint sel, CGSize groesse);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern byte SendBool(nint obj, nint sel);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern byte SendBool(nint obj, nint sel, nint a);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern double SendDouble(nint obj, nint sel);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern nuint SendUnsigned(nint obj, nint sel);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern nint SendIntPtr(nint obj, nint sel);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern ushort KurzU(nint obj, nint sel);

	/// <summary>
	/// A CGPoint return goes through plain objc_msgSend on every architecture; only the rectangle
	/// returns need the separate stret path.
	/// </summary>
	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern CGPoint Punkt(nint obj, nint sel);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern void VPunkt(nint obj, nint sel, CGPoint punkt);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern CGPoint Punkt(nint obj, nint sel, CGPoint punkt, nint ansicht);

	/// <summary>
	/// Private, because callers must go through Rechteck, which picks between this and the stret
	/// variant.
	/// </summary>
	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	private static extern CGRect RechteckArm(nint obj, nint sel);

	/// <summary>
	/// With objc_msgSend_stret the callee writes the struct to the pointer passed first, ahead of
	/// receiver and selector.
	/// </summary>
	[DllImport(Objc, EntryPoint = "objc_msgSend_stret", ExactSpelling = true)]
	private static extern unsafe void RechteckX64(CGRect* ergebnis, nint obj, nint sel);

	/// <summary>
	/// The color spaces, contexts and images created here belong to the caller, who gives them back
	/// through FarbraumFrei, KontextFrei and BildFrei.
	/// </summary>
	[DllImport(Cg, EntryPoint = "CGColorSpaceCreateDeviceRGB", ExactSpelling = true)]
	public static extern nint FarbraumGeraet();

	[DllImport(Cg, EntryPoint = "CGColorSpaceCreateWithName", ExactSpelling = true)]
	public static extern nint FarbraumMitName(nint name);

	[DllImport(Cg, EntryPoint = "CGColorSpaceRelease", ExactSpelling = true)]
	public static extern void FarbraumFrei(nint raum);

	/// <summary>
	/// If daten is null, CoreGraphics allocates the pixel memory itself, and BitmapDaten returns
	/// where it lives.
	/// </summary>
	[DllImport(Cg, EntryPoint = "CGBitmapContextCreate", ExactSpelling = true)]
	public static unsafe extern nint BitmapKontext(void* daten, nuint breite, nuint hoehe, nuint bitsJeKomponente, nuint zeilenBytes, nint farbraum, uint info);

	[DllImport(Cg, EntryPoint = "CGBitmapContextGetData", ExactSpelling = true)]
	public static unsafe extern void* BitmapDaten(nint kontext);

	[DllImport(Cg, EntryPoint = "CGBitmapContextCreateImage", ExactSpelling = true)]
	public static extern nint BildAusKontext(nint kontext);

	[DllImport(Cg, EntryPoint = "CGContextRelease", ExactSpelling = true)]
	public static extern void KontextFrei(nint kontext);

	[DllImport(Cg, EntryPoint = "CGImageRelease", ExactSpelling = true)]
	public static extern void BildFrei(nint bild);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	private static extern CGRect RechteckMitRechteckArm(nint obj, nint sel, CGRect rahmen);

	[DllImport(Objc, EntryPoint = "objc_msgSend_stret", ExactSpelling = true)]
	private static extern unsafe void RechteckMitRechteckX64(CGRect* ergebnis, nint obj, nint sel, CGRect rahmen);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern nint IdRechteck(nint obj, nint sel, CGRect rahmen);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern nint IdRechteckId(nint obj, nint sel, CGRect rahmen, nint a);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern nint IdVerfolgung(nint obj, nint sel, CGRect rahmen, nuint optionen, nint besitzer, nint daten);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern nint IdZeitgeber(nint klasse, nint sel, double abstand, nint ziel, nint selektor, nint daten, byte wiederholen);

	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern byte SendBool(nint obj, nint sel, nint a, nint b);

	/// <summary>
	/// Takes a pointer to the receiver and superclass pair rather than the receiver itself; Super
	/// builds that pair.
	/// </summary>
	[DllImport(Objc, EntryPoint = "objc_msgSendSuper", ExactSpelling = true)]
	public static extern unsafe void VSuper(ObjCSuper* oberklasse, nint sel);

	/// <summary>
	/// Returns nonzero only when called on the process's main thread.
	/// </summary>
	[DllImport(System, EntryPoint = "pthread_main_np", ExactSpelling = true)]
	public static extern int HauptThread();

	/// <summary>
	/// These runtime lookups read a NUL-terminated C string, so callers must pass bytes that end in
	/// a zero byte.
	/// </summary>
	[DllImport(Objc, EntryPoint = "objc_getClass", ExactSpelling = true)]
	internal static extern unsafe nint ObjcGetClass(byte* name);

	[DllImport(Objc, EntryPoint = "sel_registerName", ExactSpelling = true)]
	internal static extern unsafe nint SelRegisterName(byte* name);

	[DllImport(Objc, EntryPoint = "objc_getProtocol", ExactSpelling = true)]
	internal static extern unsafe nint ObjcGetProtocol(byte* name);

	[DllImport(Objc, EntryPoint = "objc_allocateClassPair", ExactSpelling = true)]
	internal static extern unsafe nint ObjcAllocateClassPair(nint oberklasse, byte* name, nuint zusatz);

	/// <summary>
	/// Returns nonzero if the method was added. The type string should meet the checks in
	/// Kodierung.Passt: return type first, then object and selector, then one argument for each
	/// colon.
	/// </summary>
	[DllImport(Objc, EntryPoint = "class_addMethod", ExactSpelling = true)]
	internal static extern unsafe byte ClassAddMethod(nint klasse, nint selektor, nint umsetzung, byte* typen);

	/// <summary>AppKit und QuartzCore laden, einmal.</summary>
	public static void LadeAppKit()
	{
		// Only the caller that swaps 0 for 1 loads the libraries; every later call returns at
		// once.
		if (Interlocked.Exchange(ref _geladen, 1) == 0) {
			NativeLibrary.Load(AppKit);
			NativeLibrary.Load("/System/Library/Frameworks/QuartzCore.framework/QuartzCore");
		}
	}

	/// <summary>Ein Rechteck als Rückgabe: auf x64 über objc_msgSend_stret, sonst über objc_msgSend.</summary>
	public static unsafe CGRect Rechteck(nint obj, nint sel)
	{
		// On arm64, struct returns come back through plain objc_msgSend, and objc_msgSend_stret is
		// used only on x64.
		if (RuntimeInformation.ProcessArchitecture != Architecture.X64) {
			return RechteckArm(obj, sel);
		}

		// Left unassigned here because the callee fills it through the pointer.
		CGRect ergebnis;
		RechteckX64(&ergebnis, obj, sel);
		return ergebnis;

	}

	/// <summary>Der sRGB-Farbraum, sonst der RGB-Farbraum des Geräts.</summary>
	public static unsafe nint Srgb()
	{
		nint adresse;
		// The export is a variable that holds the name string, so its address is dereferenced to
		// get that string. A missing export, a zero value or a failed creation each fall through
		// to the device RGB space.
		if (NativeLibrary.TryGetExport(NativeLibrary.Load(Cg), "kCGColorSpaceSRGB", out adresse)
			&& *(nint*)adresse is var name && name != 0) {
			// Either returned color space is owned by the caller and is released with
			// FarbraumFrei.
			var raum = FarbraumMitName(name);
			if (raum != 0) {
				return raum;
			}
		}

		return FarbraumGeraet();
	}

	/// <summary>Die Hauptschlange von libdispatch.</summary>
	public static nint Hauptschlange()
	{
		// die Adresse des Exports ist die Schlange selbst
		return NativeLibrary.GetExport(NativeLibrary.Load(System), "_dispatch_main_q");
	}

	/// <summary>Einen NSString aus Text, UTF-8-kodiert und autoreleased.</summary>
	public static unsafe nint Text(string text)
	{
		// The byte count passed on comes from this array and not from the string's length, so "é"
		// counts as 2 bytes, not 1.
		byte[] utf8 = Encoding.UTF8.GetBytes(text);
		fixed (byte* bytes = utf8) {
			// alloc and init are sent as separate messages, and the object init returns is the one
			// kept.
			var alloc = Id(AppKitKlassen.NSString, SelAlloc);
			var s = IdBytes(alloc, SelInitBytes, bytes, (nuint)utf8.Length, 4);
			// Autoreleasing means the caller must not release the result. The string stays valid
			// only until the enclosing autorelease pool is popped, so a pool from PoolAuf has to
			// be open.
			return Id(s, SelAutorelease);
		}
	}

	/// <summary>Den Text eines NSString lesen, oder eines Objekts, das ihn über <c>string</c> liefert.</summary>
	public static unsafe string LiesText(nint obj, int maxBytes = 1 << 16)
	{
		// A zero handle gives the empty string without sending any message.
		if (obj == 0) {
			return "";
		}

		// An object without UTF8String that does answer string is swapped for the result of
		// string; anything else gets UTF8String sent directly.
		if (SendBool(obj, SelRespondsTo, SelUtf8) == 0 && SendBool(obj, SelRespondsTo, SelString) != 0) {
			obj = Id(obj, SelString);
		}

		// The character pointer belongs to the string object, so it is converted at once, with at
		// most maxBytes bytes read; the default 1 << 16 is 65536.
		var kette = (byte*)Id(obj, SelUtf8);
		return Textumwandlung.AusUtf8Zeiger(kette, maxBytes);
	}

	/// <summary>
	/// Sends release to a nonzero handle, balancing an alloc or copy the caller owns. Results of
	/// Text are already autoreleased and must not be passed here.
	/// </summary>
	public static void Frei(nint obj)
	{
		if (obj != 0) {
			SendVoid(obj, SelRelease);
		}
	}

	/// <summary>Ein Rechteck als Argument und als Rückgabe: auf x64 über objc_msgSend_stret, sonst über objc_msgSend.</summary>
	public static unsafe CGRect Rechteck(nint obj, nint sel, CGRect rahmen)
	{
		// Same choice as the other Rechteck overload: the rectangle argument follows the receiver
		// and selector on both paths.
		if (RuntimeInformation.ProcessArchitecture != Architecture.X64) {
			return RechteckMitRechteckArm(obj, sel, rahmen);
		}

		CGRect ergebnis;
		RechteckMitRechteckX64(&ergebnis, obj, sel, rahmen);
		return ergebnis;

	}

	/// <summary>Die Methode der Oberklasse über objc_msgSendSuper aufrufen.</summary>
	public static unsafe void Super(nint empfaenger, nint oberklasse, nint sel)
	{
		// Klasse is where the method lookup starts, so it must be the superclass of the
		// implementing class. The struct lives on the stack and is valid only for this call.
		var super = new ObjCSuper { Empfaenger = empfaenger, Klasse = oberklasse };
		VSuper(&super, sel);
	}

	/// <summary>Dem Objekt autorelease senden.</summary>
	public static void Spaeter(nint obj)
	{
		// Zero handles are skipped; otherwise the object is released when the current autorelease
		// pool pops.
		if (obj != 0) {
			Id(obj, SelAutorelease);
		}
	}

	/// <summary>Den Wert einer exportierten Konstante eines Frameworks lesen, sonst 0.</summary>
	[SupportedOSPlatform("macos")]
	public static unsafe nint Konstante(string framework, string name)
	{
		nint adresse;
		// The export's address is dereferenced to read the constant's value, and 0 is returned
		// when the framework does not export that name. NativeLibrary.Load returns the existing
		// handle for a framework already loaded and throws if the path cannot be loaded.
		return NativeLibrary.TryGetExport(NativeLibrary.Load(framework), name, out adresse) ? *(nint*)adresse : 0;
	}
}
