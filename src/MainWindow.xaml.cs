/*
 * Runs the application's main window: it builds a custom title bar, sizes itself for the monitor's
 * DPI, shows pages chosen from a navigation menu, and passes file, import, object and update
 * actions to the shared view model. On first load it finds the data file, asking the user if a
 * remembered file is missing. It then loads the data, selects the first menu entry and may check
 * for updates silently. Before navigation, saving or data changes, Abschliessen commits the
 * focused input field, and SeiteAktualisieren then lets the shown page redraw. Long work sets
 * vm.Beschaeftigt and disables navigation, and closing is held back until unsaved changes are
 * handled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.Windows.Storage.Pickers;
using Nebenkostenabrechnung.Ansichten;
using Nebenkostenabrechnung.Services;
using Velopack;
using Windows.Graphics;
using Windows.UI;
using RoutedEventArgs = Microsoft.UI.Xaml.RoutedEventArgs;

namespace Nebenkostenabrechnung;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Set in the constructor to the window created most recently, so other code can reach it
    /// statically; null until then.
    /// </summary>
    public static MainWindow? Aktuell { get; private set; }

    /// <summary>
    /// Shared view model instance, also used as the data context of the root element.
    /// </summary>
    private readonly MainViewModel vm = MainViewModel.Instanz;
    /// <summary>
    /// Page cache keyed by the navigation item's Tag, so each page is created once and keeps its
    /// state between visits.
    /// </summary>
    private readonly Dictionary<string, UserControl> _seiten = new();
    /// <summary>
    /// Holds the update found by the last completed check; null when that check found none.
    /// </summary>
    private UpdateInfo? _update;
    /// <summary>
    /// When true, Fenster_Closing lets a close go ahead instead of cancelling it; set only just
    /// before a deliberate Close or an update restart.
    /// </summary>
    private bool _schliessen;

    /// <summary>DPI des Bildschirms, auf dem das Fenster steht.</summary>
    [DllImport("user32.dll")]
    private static extern uint GetDpiForWindow(nint hwnd);

    public MainWindow()
    {
        InitializeComponent();
        Aktuell = this;
        Wurzel.DataContext = vm;
        Versionstext.Text = $"Teldetix {UpdateDienst.Programmversion}";

        // Eigene Fensterkopfzeile.
        ExtendsContentIntoTitleBar = true;
        // Titelleiste becomes the drag area, and because content extends into the title bar, the
        // caption button colours are set explicitly: white glyphs with semi-transparent white
        // backgrounds (alpha 0x33 on hover, 0x55 when pressed).
        SetTitleBar(Titelleiste);
        var titel = AppWindow.TitleBar;
        titel.PreferredHeightOption = TitleBarHeightOption.Standard;
        titel.ButtonForegroundColor = Colors.White;
        titel.ButtonHoverForegroundColor = Colors.White;
        titel.ButtonHoverBackgroundColor = Color.FromArgb(0x33, 0xFF, 0xFF, 0xFF);
        titel.ButtonPressedForegroundColor = Colors.White;
        titel.ButtonPressedBackgroundColor = Color.FromArgb(0x55, 0xFF, 0xFF, 0xFF);
        titel.ButtonInactiveForegroundColor = Color.FromArgb(0xFF, 0xA9, 0xB8, 0xC4);

        var ikon = Path.Combine(AppContext.BaseDirectory, "assets", "branding", "teldetix-icon.ico");
        // The icon is optional; without the file the default window icon stays.
        if (File.Exists(ikon))
        {
            AppWindow.SetIcon(ikon);
        }

        // Die Fenstergröße wird in virtuellen Einheiten angegeben. Auf Rechnern mit
        // Skalierung würden diese Zahlen aber unverändert als Pixel interpretiert und
        // ergäben ein viel zu kleines Fenster. Deshalb wird der auf den Bildschirm
        // angepasste Wert gesetzt.
        var dpiFaktor = GetDpiForWindow(WinRT.Interop.WindowNative.GetWindowHandle(this)) / 96.0;
        // Example: at 144 DPI the factor is 1.5, giving 2160 x 1350 pixels and a minimum of 1560 x
        // 990; at 96 DPI the sizes stay 1440 x 900 and 1040 x 660. The int casts drop fractional
        // pixels.
        AppWindow.Resize(new SizeInt32((int)(1440 * dpiFaktor), (int)(900 * dpiFaktor)));
        // Minimum sizes can only be set when the presenter is an overlapped window.
        if (AppWindow.Presenter is OverlappedPresenter fenster)
        {
            fenster.PreferredMinimumWidth = (int)(1040 * dpiFaktor);
            fenster.PreferredMinimumHeight = (int)(660 * dpiFaktor);
        }
        // Every close request goes through this handler, which can cancel it to ask about unsaved
        // changes.
        AppWindow.Closing += Fenster_Closing;

        // Each WertGeaendert event recomputes the view model's totals.
        Feldbindung.WertGeaendert += vm.SummenAktualisieren;

        // Loaded can fire more than once; the captured flag makes startup run only on the first
        // time.
        var gestartet = false;
        Wurzel.Loaded += async (_, _) =>
        {
            if (gestartet) return;
            gestartet = true;
            await Starten();
        };
    }

    private async Task Starten()
    {
        var pfad = Speicher.StandardPfad;

        // Ohne gemerkte Datei (erste Benutzung) wird direkt der Standardpfad geladen. Ist die
        // gemerkte Datei dagegen verschwunden, zum Beispiel weil ein Netzlaufwerk nicht erreichbar
        // ist, wird nachgefragt, wo sie liegt – statt mit einem leeren Datensatz zu starten
        // und beim naechsten Speichern unbemerkt an einem neuen Ort wieder anzulegen.
        var gemerkt = !string.IsNullOrWhiteSpace(Einstellungen.Aktuell.Datenpfad);
        // Repeats until the file exists or the user picks another file or starts fresh; it is
        // skipped when no path is remembered.
        while (gemerkt && !File.Exists(pfad))
        {
            var wahl = await Dialoge.Frage(
                "Datendatei nicht gefunden",
                $"Die zuletzt verwendete Datendatei ist nicht erreichbar:\n{pfad}\n\n" +
                "Liegt sie auf einem Netzlaufwerk, das gerade nicht verbunden ist?",
                "Erneut versuchen", "Andere Datei öffnen …", "Neu beginnen");
            // Retry checks the same path again, for example after a network drive has been
            // reconnected.
            if (wahl == ContentDialogResult.Primary)
            {
                continue;
            }
            if (wahl == ContentDialogResult.Secondary)
            {
                var gewaehlt = await DatendateiWaehlen();
                // Cancelling the picker shows the question again instead of starting without data.
                if (gewaehlt is null) continue;
                pfad = gewaehlt;
                break;
            }
            // Any other dialog result, including the third button, switches to Speicher.NeuerPfad.
            pfad = Speicher.NeuerPfad;
            break;
        }

        await DatenLaden(pfad);
        // Setting the selection raises Navigation_SelectionChanged, which creates and shows the
        // first page.
        Navigation.SelectedItem = Navigation.MenuItems[0];
        if (Einstellungen.Aktuell.UpdatesAutomatischPruefen && UpdateDienst.Konfiguriert)
        {
            // Not awaited, so startup finishes while the check runs; errors become result text
            // inside UpdateSuchen.
            UpdateSuchen(still: true);
        }
    }

    private async Task DatenLaden(string pfad)
    {
        try
        {
            vm.Laden(pfad);
        }
        catch (Exception e)
        {
            Protokoll.Fehler(e, $"Laden: {pfad}");
            // Nicht lesbare Datei: Anzeige mit leerem Datensatz, ohne die Datei
            // beim Speichern zu ueberschreiben.
            vm.LeerNachLesefehler(pfad);
            await Dialoge.Hinweis("Datendatei nicht lesbar",
                $"Die Datendatei konnte nicht gelesen werden:\n{pfad}\n\n{e.Message}\n\n" +
                "Die Datei bleibt unverändert und wird nicht überschrieben. Im Ordner " +
                "„Sicherungen“ daneben liegen ältere Stände, die sich über „Öffnen“ laden lassen.");
        }
        // Whether the file is new or unreadable, an empty data set gets one fresh object so the
        // pages have an object to work on.
        if (vm.Objekte.Count == 0)
        {
            vm.NeuesObjekt();
            vm.StandMerken();
        }
        SeiteAktualisieren();
    }

    private void Navigation_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
    {
        // Items without a string Tag are ignored.
        if (args.SelectedItemContainer?.Tag is not string schluessel)
        {
            return;
        }
        // Commits the focused field of the page being left while it is still in the visual tree.
        Abschliessen();

        if (!_seiten.TryGetValue(schluessel, out var seite))
        {
            // Unknown tags fall back to the settings page.
            _seiten[schluessel] = seite = schluessel switch
            {
                "objekt" => new ObjektSeite(),
                "mieter" => new MieterSeite(),
                "abrechnung" => new AbrechnungSeite(),
                "verwalter" => new VerwalterSeite(),
                _ => new EinstellungenSeite()
            };
        }
        // Inhalt holds exactly one page, which SeiteAktualisieren finds as its first child.
        Inhalt.Children.Clear();
        Inhalt.Children.Add(seite);
        SeiteAktualisieren();
    }

    /// <summary>Lässt die jeweils angezeigte Seite ihre Anzeige neu aufbauen.</summary>
    public void SeiteAktualisieren()
    {
        // View model data is brought up to date first so the page reads current values when it
        // rebuilds.
        vm.AbrechnungSynchronisieren();
        vm.MieterFiltern();
        vm.SummenAktualisieren();
        (Inhalt.Children.FirstOrDefault() as ISeite)?.Aktualisieren();
    }

    /// <summary>
    /// Übernimmt die Eingabe des gerade fokussierten Zahl- oder Datumsfelds in den Datensatz.
    /// </summary>
    public void Abschliessen()
    {
        // Before the content has a XamlRoot there is no focus to query.
        if (Content?.XamlRoot is null) return;
        // Only these two field types hold uncommitted input; any other focused element is left as
        // it is.
        switch (FocusManager.GetFocusedElement(Content.XamlRoot))
        {
            case ZahlFeld zahlfeld: zahlfeld.Uebernehmen(); break;
            case DatumText datum: datum.Uebernehmen(); break;
        }
    }

    /// <summary>
    /// Hält die Oberfläche während einer längeren Berechnung gesperrt und fängt Fehler ab.
    /// </summary>
    public async Task<bool> Arbeit(string status, Action aktion)
    {
        // The action runs on a thread-pool thread via Task.Run, so it must not touch UI elements;
        // results are passed back through captured variables. Returns true on success and false
        // after the error has been logged and shown, and the finally block always unlocks the
        // interface.
        vm.Beschaeftigt = true;
        vm.Status = status;
        Navigation.IsEnabled = false;
        try
        {
            await Task.Run(aktion);
            return true;
        }
        catch (Exception e)
        {
            Protokoll.Fehler(e, status);
            vm.Status = "Vorgang fehlgeschlagen.";
            await Dialoge.Fehler("Vorgang fehlgeschlagen", e);
            return false;
        }
        finally
        {
            vm.Beschaeftigt = false;
            Navigation.IsEnabled = true;
        }
    }

    private async Task<string?> DatendateiWaehlen()
    {
        // The picker is bound to this window; a cancelled pick yields null.
        var picker = new FileOpenPicker(AppWindow.Id)
        {
            CommitButtonText = "Öffnen",
            FileTypeFilter = { ".json" }
        };
        return (await picker.PickSingleFileAsync())?.Path;
    }

    private async Task<bool> SpeichernAsync()
    {
        Abschliessen();
        // While vm.SpeichernGesperrt is set, a plain save becomes Save As, so the current path is
        // not written.
        if (vm.SpeichernGesperrt)
        {
            return await SpeichernUnterAsync();
        }
        // Declining the warning returns false, which also stops an open, close or update waiting
        // in AenderungenSichern.
        if (vm.ExternGeaendert &&
            !await Dialoge.Bestaetigen("Datei wurde inzwischen geändert",
                "Die Datendatei wurde seit dem Öffnen von anderer Stelle gespeichert – zum Beispiel an einem zweiten Arbeitsplatz.\n\n" +
                "Wenn Sie jetzt speichern, gehen die dortigen Änderungen verloren. Der bisherige Stand bleibt im Ordner „Sicherungen“ erhalten.",
                "Trotzdem speichern"))
        {
            return false;
        }
        try
        {
            // Returns true only when writing succeeded; failures are logged, shown and reported as
            // false.
            vm.Speichern();
            return true;
        }
        catch (Exception e)
        {
            Protokoll.Fehler(e, "Speichern");
            await Dialoge.Fehler("Speichern fehlgeschlagen", e);
            return false;
        }
    }

    private async Task<bool> SpeichernUnterAsync()
    {
        Abschliessen();
        var picker = new FileSavePicker(AppWindow.Id)
        {
            SuggestedFileName = Path.GetFileNameWithoutExtension(vm.Pfad),
            DefaultFileExtension = ".json",
            FileTypeChoices = { { "Teldetix-Daten", new List<string> { ".json" } } }
        };
        var datei = await picker.PickSaveFileAsync();
        if (datei is null)
        {
            // A cancelled picker counts as not saved.
            return false;
        }
        try
        {
            vm.Speichern(datei.Path);
            return true;
        }
        catch (Exception e)
        {
            Protokoll.Fehler(e, "Speichern unter");
            await Dialoge.Fehler("Speichern fehlgeschlagen", e);
            return false;
        }
    }

    /// <summary>Fragt bei ungespeicherten Änderungen nach. False = der Vorgang soll abbrechen.</summary>
    private async Task<bool> AenderungenSichern()
    {
        Abschliessen();
        if (!vm.HatAenderungen)
        {
            return true;
        }
        var wahl = await Dialoge.Frage("Ungespeicherte Änderungen", "Es gibt ungespeicherte Änderungen. Jetzt speichern?",
            "Speichern", "Nicht speichern", "Abbrechen");
        // Saving continues only if the save succeeded, "Nicht speichern" discards, and any other
        // result aborts the caller.
        return wahl switch
        {
            ContentDialogResult.Primary => await SpeichernAsync(),
            ContentDialogResult.Secondary => true,
            _ => false
        };
    }

    // ---------------
    // Menüaktionen
    // ---------------

    private async void Speichern_Click(object sender, RoutedEventArgs e) => await SpeichernAsync();

    private async void Speichern_Tastatur(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        // Marked handled so the key combination is not processed further; ignored while work is
        // running.
        args.Handled = true;
        if (!vm.Beschaeftigt)
        {
            await SpeichernAsync();
        }
    }

    private async void SpeichernUnter_Click(object sender, RoutedEventArgs e) => await SpeichernUnterAsync();

    private async void Oeffnen_Click(object sender, RoutedEventArgs e)
    {
        // Unsaved changes must be settled first; cancelling the picker keeps the current data.
        if (!await AenderungenSichern())
        {
            return;
        }
        var pfad = await DatendateiWaehlen();
        if (pfad != null)
        {
            await DatenLaden(pfad);
        }
    }

    private async void Fenster_Closing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        if (_schliessen)
        {
            return;
        }
        // Cancel must be set before the first await, because the close is decided when the handler
        // returns. Later, Close raises Closing again, and with _schliessen set the early return
        // lets it through.
        args.Cancel = true;
        if (vm.Beschaeftigt || !await AenderungenSichern())
        {
            // Work is running or the user aborted, so the window stays open.
            return; // Abbruch
        }
        _schliessen = true;
        Close();
    }

    private async void ExcelImport_Click(object sender, RoutedEventArgs e)
    {
        Abschliessen();
        var picker = new FileOpenPicker(AppWindow.Id)
        {
            CommitButtonText = "Einlesen",
            FileTypeFilter = { ".xlsx", ".xls", ".xlsm" }
        };
        var gewaehlt = await picker.PickMultipleFilesAsync();
        // A cancelled picker gives an empty list.
        var dateien = gewaehlt.Select(d => d.Path).ToList();
        if (dateien.Count == 0)
        {
            return;
        }

        ImportDaten? daten = null;
        // daten is assigned on the worker thread and read only after the await.
        var lesen = await Arbeit("Excel-Dateien werden gelesen …", () => daten = ExcelImport.Lesen(dateien));
        if (!lesen || daten is null)
        {
            return; // Arbeit() meldet den Fehler selbst
        }

        // Clears the status text that Arbeit left behind.
        vm.Status = "";
        var dialog = new ImportDialog(vm, daten);
        var wahl = await Dialoge.Zeigen(dialog);
        if (wahl != ContentDialogResult.Primary)
        {
            return;
        }
        // Imports only after the dialog is confirmed, using the choice made in it, then shows the
        // second menu entry.
        vm.ImportAusfuehren(daten, dialog.SollGewaehlt);
        if (Navigation.SelectedItem == Navigation.MenuItems[1])
        {
            SeiteAktualisieren(); // Navigation loest sonst kein Neuanzeigen aus
        }
        else
        {
            Navigation.SelectedItem = Navigation.MenuItems[1];
        }
    }

    private void Objektwahl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignores an empty selection and reselection of the current object; pending input is
        // committed to the old object before switching.
        if (Objektwahl.SelectedItem is not Models.Objekt ausgewaehlt || ReferenceEquals(ausgewaehlt, vm.Objekt))
        {
            return;
        }
        Abschliessen();
        vm.Objekt = ausgewaehlt;
        SeiteAktualisieren();
    }

    private void NeuesObjekt_Click(object sender, RoutedEventArgs e)
    {
        Abschliessen();
        // The new object is shown on the first menu entry.
        vm.NeuesObjekt();
        if (Navigation.SelectedItem == Navigation.MenuItems[0])
        {
            // SelectionChanged feuert nicht bei gleicher Auswahl – deshalb direkt.
            SeiteAktualisieren();
        }
        else
        {
            Navigation.SelectedItem = Navigation.MenuItems[0];
        }
    }

    private async void ObjektLoeschen_Click(object sender, RoutedEventArgs e)
    {
        if (vm.Objekt is null)
        {
            return;
        }
        if (!await Dialoge.Bestaetigen("Objekt löschen",
                $"Objekt „{vm.Objekt.Name}“ mit allen Einheiten, Mietern und Abrechnungen löschen?", "Löschen"))
        {
            return;
        }
        vm.ObjektLoeschen();
        // After deleting the last object a fresh one is created, so there is always a current
        // object.
        if (vm.Objekte.Count == 0)
        {
            vm.NeuesObjekt();
        }
        SeiteAktualisieren();
    }

    // ---------------
    // Updates
    // ---------------

    /// <summary>Prüft auf Updates. <paramref name="still"/> = beim Start, ohne Statusmeldung.</summary>
    public async Task<string> UpdateSuchen(bool still)
    {
        string ergebnis;
        // Problems never throw: a missing source, a copy not set up by the installer or an
        // unreachable source each become the returned message text.
        if (!UpdateDienst.Konfiguriert)
        {
            ergebnis = "Es ist keine Update-Quelle hinterlegt.";
        }
        else if (!UpdateDienst.Installiert)
        {
            ergebnis = "Diese Kopie wurde nicht über das Setup installiert und kann sich nicht selbst aktualisieren. Bitte Teldetix-Setup ausführen.";
        }
        else
        {
            try
            {
                // An exception leaves the previously found update in place.
                _update = await UpdateDienst.Suchen();
                if (_update is null)
                {
                    ergebnis = $"Teldetix {UpdateDienst.Programmversion} ist aktuell.";
                }
                else
                {
                    ergebnis = $"Version {UpdateDienst.Version(_update)} steht bereit (installiert: {UpdateDienst.Programmversion}).";
                    UpdateLeiste.Message = ergebnis;
                    // The update bar opens even in silent mode; still only suppresses the status
                    // line.
                    UpdateLeiste.IsOpen = true;
                }
            }
            catch (Exception e)
            {
                Protokoll.Fehler(e, "Update suchen");
                ergebnis = $"Die Update-Quelle ist nicht erreichbar: {e.Message}";
            }
        }
        if (!still)
        {
            vm.Status = ergebnis;
        }
        return ergebnis;
    }

    private async void UpdateInstallieren_Click(object sender, RoutedEventArgs e)
    {
        // Does nothing when no update has been found.
        if (_update != null)
        {
            await UpdateEinspielen(_update);
        }
    }

    public async Task UpdateEinspielen(UpdateInfo update)
    {
        // Refused while other work is running or when the user aborts the unsaved-changes
        // question.
        if (vm.Beschaeftigt || !await AenderungenSichern())
        {
            return;
        }
        UpdateLeiste.IsOpen = false;
        vm.Beschaeftigt = true;
        Navigation.IsEnabled = false;
        try
        {
            // Progress may arrive off the UI thread, so each status text is queued to the
            // dispatcher.
            await UpdateDienst.Herunterladen(update, prozent => DispatcherQueue.TryEnqueue(() => vm.Status = $"Update wird heruntergeladen … {prozent} %"));
            vm.Status = "Update wird eingespielt, Teldetix startet neu …";
            // Set before installing so the restart's close request passes Fenster_Closing without
            // asking again.
            _schliessen = true;
            UpdateDienst.EinspielenUndNeuStarten(update);
        }
        catch (Exception e)
        {
            // Reset so that later close requests ask about unsaved changes again.
            _schliessen = false;
            Protokoll.Fehler(e, "Update installieren");
            vm.Status = "Update fehlgeschlagen.";
            await Dialoge.Fehler("Update fehlgeschlagen", e);
        }
        finally
        {
            vm.Beschaeftigt = false;
            Navigation.IsEnabled = true;
        }
    }
}
