using System.Runtime.CompilerServices;

namespace Wellavik.UI.Hosts.MacOS;


/// <summary>
/// Eine zweidimensionale Größe auf einer <see cref="CGContext"/>.
/// </summary>
#pragma warning disable CS9113 // Parameter is unread.
internal record struct CGSize(double Breite, double Hoehe);
