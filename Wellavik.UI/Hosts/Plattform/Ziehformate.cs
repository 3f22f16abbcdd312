using System.Text;
using Wellavik.UI.Eingabe;

namespace Wellavik.UI.Hosts.Plattform;

/// <summary>Gezogene Daten zwischen MIME-Typen und <see cref="DataObject"/>.</summary>
public static class Ziehformate
{
    /// <summary>
    /// Die Daten aus den Bytes je MIME-Typ, alle UTF-8: <c>text/uri-list</c> (eine Adresse je Zeile,
    /// <c>#</c> beginnt einen Kommentar; Dateiadressen werden zu Pfaden, andere zu Adressen),
    /// <c>text/plain;charset=utf-8</c> und <c>text/html</c>.
    /// </summary>
    public static DataObject AusTypen(IReadOnlyDictionary<string, byte[]> typen)
    {
        ArgumentNullException.ThrowIfNull(typen);
        List<string> dateien = [];
        List<Uri> adressen = [];
        if (typen.TryGetValue("text/uri-list", out var liste))
            foreach (var zeile in Encoding.UTF8.GetString(liste).Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries))
            {
                if (zeile.StartsWith('#') || !Uri.TryCreate(zeile.Trim(), UriKind.Absolute, out var adresse)) continue;
                if (adresse.IsFile) dateien.Add(adresse.LocalPath);
                else adressen.Add(adresse);
            }
        string? Text(string typ) => typen.TryGetValue(typ, out var bytes) ? Encoding.UTF8.GetString(bytes) : null;
        return new DataObject(dateien, adressen, Text("text/plain;charset=utf-8"), Text("text/html"));
    }

    /// <summary>Die <c>file:</c>-Adresse eines Pfads; ein relativer Pfad gilt vom aktuellen Verzeichnis aus.</summary>
    public static Uri DateiAdresse(string pfad) => new(Path.GetFullPath(pfad));
}
