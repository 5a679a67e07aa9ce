using System;
using System.IO;

namespace Nebenkostenabrechnung.Services;

/// <summary>
/// Einfaches, knappes Fehlerprotokoll. Wird bei einem gefangenen Fehler angehängt,
/// statt nur eine Meldung zu zeigen und es dann zu vergessen. So kann ein Fehler,
/// den man mit den eigenen Augen nicht findet, später nachvollzogen werden.
///
/// Die Datei liegt im Einstellungsordner (Protokoll\teldetix.log). Sie wird nicht
/// automatisch verschickt.
/// </summary>
public static class Protokoll
{
    /// <summary>Etwa ein Megabyte; danach beginnt das Protokoll an frischer Stelle.</summary>
    private const long MaxGroesse = 1_000_000;

    public static string Datei => Path.Combine(Einstellungen.Ordner, "Protokoll", "teldetix.log");

    public static void Fehler(Exception ex, string wobei = "")
        => Schreiben(("FEHLER " + wobei).TrimEnd() + Environment.NewLine + ex?.ToString());

    public static void Info(string text) => Schreiben("INFO " + text);

    private static readonly object Sperre = new();

    private static void Schreiben(string text)
    {
        // Logging must never throw into the caller, so any failure here is dropped.
        try
        {
            // The lock keeps rotation and append from interleaving between threads of this
            // process.
            lock (Sperre)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Datei)!);
                var fi = new FileInfo(Datei);
                // Past about 1 MB the log is renamed to teldetix.alt.log, replacing any earlier
                // one, so at most two log files exist.
                if (fi.Exists && fi.Length > MaxGroesse)
                    File.Move(Datei, Path.ChangeExtension(Datei, ".alt.log"), overwrite: true);
                File.AppendAllText(Datei,
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {text}{Environment.NewLine}");
            }
        }
        catch
        {
        }
    }
}
