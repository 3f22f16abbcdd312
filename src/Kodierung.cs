using System;

namespace Wellavik.UI.Hosts.MacOS;

/// <summary>Die Typkodierungen der Objective-C-Laufzeit.</summary>
internal static class Kodierung {
	/// <summary>Wie viele einzelne Typen die Kodierung nennt; -1, wenn sie nicht lesbar ist.</summary>
	public static int Typen(string kodierung)
	{
		// Example: "v24@0:8@16" gives 4 types, the offsets 24, 0, 8 and 16 being skipped; an empty
		// string gives 0.
		var anzahl = 0;
		var i = 0;
		while (i < kodierung.Length) {
			if (!Ueberspringe(kodierung, ref i)) {
				return -1;
			}

			// hinter einem Typ darf eine Versatzzahl stehen
			while (i < kodierung.Length && char.IsAsciiDigit(kodierung[i])) {
				i++;
			}

			anzahl++;
		}

		return anzahl;
	}

	/// <summary>Die Zahl der Argumente: die Typen ohne Rückgabe, Empfänger und Selektor.</summary>
	public static int Argumente(string kodierung) => Math.Max(Typen(kodierung) - 3, -1);

	/// <summary>Die Argumentstellen eines Selektors: je eine für jeden Doppelpunkt.</summary>
	public static int SelektorArgumente(string selektor)
	{
		var anzahl = 0;
		foreach (var zeichen in selektor) {
			if (zeichen == ':') {
				anzahl++;
			}
		}

		return anzahl;
	}

	/// <summary>Passen Selektor und Kodierung zusammen: nach der Rückgabe Empfänger und Selektor, dann je Doppelpunkt ein Argument.</summary>
	public static bool Passt(string selektor, string kodierung)
	{
		var i = 0;
		if (!Ueberspringe(kodierung, ref i)) {
			return false;
		}

		// The return type must be followed directly by "@:", so only encodings without offsets
		// pass: "v@:@" with "setX:" matches, "v24@0:8@16" fails here.
		if (i + 1 >= kodierung.Length || kodierung[i] != '@' || kodierung[i + 1] != ':') {
			return false;
		}

		// Argumente never goes below -1, so an unreadable encoding or one with fewer than three
		// types never equals a colon count.
		return Argumente(kodierung) == SelektorArgumente(selektor);
	}

	/// <summary>Überspringt einen Typ samt seiner Qualifizierer. Bei Erfolg steht <paramref name="i"/> hinter dem Typ.</summary>
	private static bool Ueberspringe(string k, ref int i)
	{
		// Qualifizierer wie const, in, out, bycopy, byref, oneway
		while (i < k.Length && k[i] is 'r' or 'n' or 'N' or 'o' or 'O' or 'R' or 'V') {
			i++;
		}

		if (i >= k.Length) {
			return false;
		}

		var typ = k[i++];
		switch (typ) {
			case '@':
				// "@" allein ist das Objekt, "@?" ein Block — beide einen Stellplatz
				if (i < k.Length && k[i] == '?') {
					i++;
				}

				return true;
			case '^':
				// A pointer and its pointee are one slot; a "^" at the end of the string is
				// unreadable.
				return Ueberspringe(k, ref i);
			case '{' or '(':
				// bis zur schließenden Klammer, innere einbegriffen: "{?=^f^?d}" ist eine Stelle
				var schliess = typ == '{' ? '}' : ')';
				var tiefe = 1;
				// Only an opening bracket of the same kind deepens; an unclosed bracket leaves
				// tiefe above 0 and fails.
				while (i < k.Length && tiefe > 0) {
					if (k[i] == typ) {
						tiefe++;
					} else if (k[i] == schliess) {
						tiefe--;
					}

					i++;
				}

				return tiefe == 0;
			case 'c' or 'i' or 's' or 'l' or 'q' or 'C' or 'I' or 'S' or 'L' or 'Q' or 'f' or 'd' or 'B' or 'v' or '*' or '#' or ':' or '?':
				return true;
			default:
				return false;
		}
	}
}
