namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Eine zweidimensionale Größe auf einer <c>CGContext</c>.
/// </summary>
internal record struct CGSize(double Breite, double Hoehe);
