using System.Text.Json;

namespace Nebenkostenabrechnung.Services;

/// <summary>
/// Einstellungen dieses Arbeitsplatzes (einstellungen.json im Programmordner des Benutzers).
/// </summary>
public class Einstellungen
{
    /// <summary>Der Programmordner unter den Anwendungsdaten des Benutzers.</summary>
    public static string Ordner => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Teldetix");

    private static string Datei => Path.Combine(Ordner, "einstellungen.json");

    /// <summary>
    /// Read once on first use. A missing or unreadable file gives the defaults.
    /// </summary>
    public static Einstellungen Aktuell { get; } = Lesen();

    /// <summary>Die zuletzt benutzte Datendatei; "" bis zur ersten.</summary>
    public string Datenpfad { get; set; } = "";

    public bool UpdatesAutomatischPruefen { get; set; } = true;

    private static Einstellungen Lesen()
    {
        try
        {
            return JsonSerializer.Deserialize<Einstellungen>(File.ReadAllText(Datei)) ?? new Einstellungen();
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
        {
            return new Einstellungen();
        }
    }

    public void Speichern()
    {
        Directory.CreateDirectory(Ordner);
        File.WriteAllText(Datei, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
    }
}
