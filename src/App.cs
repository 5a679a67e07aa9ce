/*
 * Catches every unhandled exception, logs it and keeps the app running, then reports it once. If
 * no window has a XAML root yet, a native message box is shown and the process exits with code 1;
 * otherwise the error goes to a non-blocking dialog. _meldet blocks further reports while one is
 * open and is cleared when that dialog ends, so later errors are only logged meanwhile.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Nebenkostenabrechnung.Services;

namespace Nebenkostenabrechnung;

public partial class App : Application
{
    private Window? _fenster;
    private bool _meldet;

    public App()
    {
        InitializeComponent();
        UnhandledException += (_, e) =>
        {
            e.Handled = true;
            Protokoll.Fehler(e.Exception, "Unbehandelter Fehler");
            if (_meldet) return;

            _meldet = true;
            if (MainWindow.Aktuell?.Content?.XamlRoot is null)
            {
                MessageBoxW(IntPtr.Zero,
                    "Teldetix konnte nicht gestartet werden.\n\n" + e.Exception.Message +
                    "\n\nEinzelheiten: " + Protokoll.Datei, "Teldetix", 0x10);
                Environment.Exit(1);
            }
            _ = Melden(e.Exception);
        };
    }

    // Fenster sind schon offen — kein blockierendes Modal, sonst kann keine
    // zweite Meldung entstehen und kein Fenster mehr geschlossen werden.
    private async Task Melden(Exception ex)
    {
        // A failure while showing the report is only logged, and finally clears the flag either
        // way.
        try { await Dialoge.Fehler("Unerwarteter Fehler", ex); }
        catch (Exception weiter) { Protokoll.Fehler(weiter, "Fehlermeldung anzeigen"); }
        finally { _meldet = false; }
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int MessageBoxW(IntPtr hwnd, string text, string titel, uint art);

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        _fenster = new MainWindow();
        _fenster.Activate();
    }
}
