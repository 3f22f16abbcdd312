namespace Wellavik.UI.Hosts.MacOS;

/// <summary>
/// Ein rechteckiger Bereich auf einer <c>CGContext</c>.
/// </summary>
internal record struct CGRect(CGPoint Ursprung, CGSize Groesse);
