using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.Marshalling;

namespace Wellavik.UI.Hosts.MacOS;

#pragma warning disable CS9113 // Parameter is unread.
internal record struct NSRange(nuint Anfang, nuint Laenge = 0)
{
    /// <summary>
    /// unchecked lets this compile; on 32-bit processes the value truncates to uint.MaxValue.
    /// </summary>
    public static readonly nuint NichtGefunden = unchecked((nuint)long.MaxValue);
  }
