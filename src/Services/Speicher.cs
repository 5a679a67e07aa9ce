using System.Text.Json;
using Nebenkostenabrechnung.Models;

namespace Nebenkostenabrechnung.Services;

/// <summary>
/// Liest und schreibt die Datendatei (JSON). Vor jedem Überschreiben wird der bisherige Stand
/// in den Ordner „Sicherungen“ neben der Datei kopiert.
/// </summary>
public static class Speicher
{
    private const string Dateiname = "Teldetix-Daten";

    /// <summary>Der Ordner „Teldetix“ in den Dokumenten des Benutzers.</summary>
    private static string Dokumente => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Teldetix");

    /// <summary>Die zuletzt benutzte Datei, sonst die Datendatei in den Dokumenten.</summary>
    public static string StandardPfad => string.IsNullOrWhiteSpace(Einstellungen.Aktuell.Datenpfad)
        ? Path.Combine(Dokumente, Dateiname + ".json")
        : Einstellungen.Aktuell.Datenpfad;

    /// <summary>Eine Datei in den Dokumenten, die es noch nicht gibt – für „Neu beginnen“.</summary>
    public static string NeuerPfad
    {
        get
        {
            // Example: with "Teldetix-Daten.json" present, the next is "Teldetix-Daten 2.json".
            var pfad = Path.Combine(Dokumente, Dateiname + ".json");
            for (var i = 2; File.Exists(pfad); i++) pfad = Path.Combine(Dokumente, $"{Dateiname} {i}.json");
            return pfad;
        }
    }

    /// <summary>
    /// A missing file gives an empty data set. A file that cannot be read or parsed throws, so the
    /// caller can lock it against being overwritten.
    /// </summary>
    public static Datenbestand Laden(string pfad)
    {
        if (!File.Exists(pfad)) return new Datenbestand();
        return JsonSerializer.Deserialize<Datenbestand>(File.ReadAllText(pfad))
               ?? throw new InvalidDataException("Die Datei enthält keinen Datenbestand.");
    }

    public static void Speichern(Datenbestand daten, string pfad)
    {
        var ordner = Path.GetDirectoryName(Path.GetFullPath(pfad))!;
        Directory.CreateDirectory(ordner);
        if (File.Exists(pfad))
        {
            // The previous state is kept under a time-stamped name, for example
            // "Sicherungen/Teldetix-Daten 2025-03-01 142530.json".
            var sicherungen = Path.Combine(ordner, "Sicherungen");
            Directory.CreateDirectory(sicherungen);
            File.Copy(pfad, Path.Combine(sicherungen,
                $"{Path.GetFileNameWithoutExtension(pfad)} {DateTime.Now:yyyy-MM-dd HHmmss}{Path.GetExtension(pfad)}"), overwrite: true);
        }
        File.WriteAllText(pfad, JsonSerializer.Serialize(daten));
    }

    /// <summary>Zeitpunkt und Größe der Datei; null, wenn es sie nicht gibt.</summary>
    public static (DateTime, long)? Stand(string pfad)
    {
        var info = new FileInfo(pfad);
        return info.Exists ? (info.LastWriteTimeUtc, info.Length) : null;
    }
}
