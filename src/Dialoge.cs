using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Nebenkostenabrechnung.Services;

namespace Nebenkostenabrechnung;

public static class Dialoge
{
    // Es darf immer nur ein ContentDialog offen sein — weitere Dialoge warten
    // nacheinander.
    private static readonly SemaphoreSlim Sperre = new(1, 1);

    // Ein ContentDialog braucht die XamlRoot eines noch vorhandenen Fensters;
    // ohne Fenster wird nichts angezeigt.
    public static async Task<ContentDialogResult> Zeigen(ContentDialog dialog)
    {
        XamlRoot? wurzel = MainWindow.Aktuell?.Content?.XamlRoot;
        // With no window the call returns None without waiting, which callers handle like a
        // cancel.
        if (wurzel is null) return ContentDialogResult.None;

        // The root is read before waiting, so a dialog queued behind another keeps the root that
        // was current when it was requested.
        await Sperre.WaitAsync();
        try
        {
            dialog.XamlRoot = wurzel;
            // Die Programmoberfläche ist hell gehalten — ein dunkler
            // Dialog davor liest sich als fremde Anwendung.
            dialog.RequestedTheme = ElementTheme.Light;
            // The lock is released in finally even if ShowAsync throws; otherwise every later
            // dialog would wait forever.
            return await dialog.ShowAsync();
        }
        finally { Sperre.Release(); }
    }

    private static ContentDialog Bauen(string titel, string text)
    {
        var dialog = new ContentDialog { Title = titel };
        // Long text scrolls beyond 420 pixels and can be selected and copied.
        dialog.Content = new ScrollViewer
        {
            MaxHeight = 420,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true }
        };
        Gestalten(dialog);
        return dialog;
    }

    // Übernimmt den Dialogstil aus den Anwendungsressourcen, falls vorhanden.
    public static void Gestalten(ContentDialog dialog)
    {
        // A missing key or a value that is not a Style leaves the default style in place.
        if (Application.Current.Resources.TryGetValue("DefaultContentDialogStyle", out object? s) && s is Style stil)
            dialog.Style = stil;
    }

    public static Task Hinweis(string titel, string text)
    {
        var dialog = Bauen(titel, text);
        dialog.CloseButtonText = "OK";
        dialog.DefaultButton = ContentDialogButton.Close;
        return Zeigen(dialog);
    }

    // Gibt Primary, Secondary oder None zurück.
    public static Task<ContentDialogResult> Frage(string titel, string text, string ja, string? alternative = null, string abbrechen = "Abbrechen")
    {
        var frage = Bauen(titel, text);
        frage.PrimaryButtonText = ja;
        // Without an alternative there is no secondary button, so the result is only Primary or
        // None.
        if (alternative is not null) frage.SecondaryButtonText = alternative;
        frage.CloseButtonText = abbrechen;
        // Unter Windows der verbreitete Ablauf: die bejahende Antwort großgedruckt,
        // die vorsichtige daneben.
        frage.DefaultButton = ContentDialogButton.Primary;
        return Zeigen(frage);
    }

    public static async Task<bool> Bestaetigen(string titel, string text, string ja)
        => await Frage(titel, text, ja) == ContentDialogResult.Primary;

    public static Task Fehler(string titel, Exception ex)
    {
        // Eine gesperrte Datei ist der mit Abstand häufigste Grund für „Zugriff verweigert“.
        string meldung = ex is System.IO.IOException or UnauthorizedAccessException
            ? ex.Message + "\n\nIst die Datei noch in einem anderen Programm geöffnet, oder fehlt der Zugriff auf den Ordner?"
            : ex.Message;
        // The log file path is always appended so the user can find the details.
        return Hinweis(titel, meldung + "\n\nEinzelheiten stehen im Protokoll:\n" + Protokoll.Datei);
    }

    // Öffnet Datei oder Ordner mit dem zugeordneten Programm; ein Fehler wird
    // protokolliert und gemeldet statt weitergereicht.
    public static void Oeffnen(string pfad)
    {
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(pfad) { UseShellExecute = true })?.Dispose(); }
        catch (Exception ex)
        {
            Protokoll.Fehler(ex, "Öffnen: " + pfad);
            // Not awaited, so Oeffnen stays synchronous. The dialog queues behind any dialog
            // already open.
            _ = Fehler("Öffnen nicht möglich", ex);
        }
    }
}
