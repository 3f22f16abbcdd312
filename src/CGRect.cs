using System.Runtime.CompilerServices;

namespace Wellavik.UI.Hosts.MacOS;


/// <summary>
/// Ein rechteckiger Bereich auf einer <see cref="CGContext"/>.
/// </summary>
#pragma warning disable CS9113 // Parameter is unread.
internal record struct CGRect(CGPoint Ursprung, CGSize Groesse);
