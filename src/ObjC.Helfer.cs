using System.Runtime.InteropServices;
using System.Text;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>Kurze Namen für die Nachrichten und die Hilfen der Laufzeit, die Namen als Text nehmen.</summary>
internal static partial class ObjC {
	// Forwarders only: the same native signatures as the Send* imports. No fields here, because
	// ObjC's own static fields call Sel while the type initialises.
	public static void V(nint obj, nint sel) => SendVoid(obj, sel);
	public static void V(nint obj, nint sel, nint a) => SendVoid(obj, sel, a);
	public static void V(nint obj, nint sel, nint a, nint b) => SendVoid(obj, sel, a, b);
	public static byte B(nint obj, nint sel) => SendBool(obj, sel);
	public static byte B(nint obj, nint sel, nint a) => SendBool(obj, sel, a);
	public static byte B(nint obj, nint sel, nint a, nint b) => SendBool(obj, sel, a, b);
	public static nuint U(nint obj, nint sel) => SendUnsigned(obj, sel);
	public static nint L(nint obj, nint sel) => SendIntPtr(obj, sel);
	public static double D(nint obj, nint sel) => SendDouble(obj, sel);

	/// <summary><c>statusItemWithLength:</c>.</summary>
	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern nint Id(nint obj, nint sel, double a);

	/// <summary><c>initWithCGImage:size:</c>.</summary>
	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern nint Id(nint obj, nint sel, nint a, CGSize groesse);

	/// <summary><c>initWithImage:hotSpot:</c>.</summary>
	[DllImport(Objc, EntryPoint = "objc_msgSend", ExactSpelling = true)]
	public static extern nint Id(nint obj, nint sel, nint a, CGPoint punkt);

	/// <summary>The queue comes first here, the work function last.</summary>
	[DllImport(System, EntryPoint = "dispatch_async_f", ExactSpelling = true)]
	private static extern unsafe void DispatchAsync(nint schlange, nint kontext, delegate* unmanaged<nint, void> arbeit);

	/// <summary>Die Arbeit mit ihrem Kontext in die Schlange stellen; sie läuft dort später.</summary>
	public static unsafe void WeckeAuf(delegate* unmanaged<nint, void> arbeit, nint kontext, nint schlange)
		=> DispatchAsync(schlange, kontext, arbeit);

	/// <summary>Der Selektor zu einem Namen.</summary>
	public static unsafe nint Sel(string name)
	{
		fixed (byte* z = Kette(name)) {
			return SelRegisterName(z);
		}
	}

	/// <summary>Die Klasse zu einem Namen, sonst 0.</summary>
	public static unsafe nint Klasse(string name)
	{
		fixed (byte* z = Kette(name)) {
			return ObjcGetClass(z);
		}
	}

	/// <summary>Das Protokoll zu einem Namen, sonst 0.</summary>
	public static unsafe nint Protokoll(string name)
	{
		fixed (byte* z = Kette(name)) {
			return ObjcGetProtocol(z);
		}
	}

	/// <summary>Ein neues Klassenpaar; 0, wenn es den Namen schon gibt.</summary>
	public static unsafe nint ErzeugeKlasse(nint oberklasse, string name, nuint zusatz)
	{
		fixed (byte* z = Kette(name)) {
			return ObjcAllocateClassPair(oberklasse, z, zusatz);
		}
	}

	/// <summary>Eine Methode hinzufügen; 0, wenn die Klasse den Selektor schon selbst hat.</summary>
	public static unsafe byte FuegeMethodeHinzu(nint klasse, nint sel, nint umsetzung, string typen)
	{
		// The runtime copies the type string, so the temporary buffer may go afterwards.
		fixed (byte* z = Kette(typen)) {
			return ClassAddMethod(klasse, sel, umsetzung, z);
		}
	}

	/// <summary>UTF-8 mit abschließender Null, wie die Laufzeit Namen liest.</summary>
	private static byte[] Kette(string text) => Encoding.UTF8.GetBytes(text + "\0");
}
