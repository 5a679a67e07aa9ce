/*
 * Settings page that shows the program version, the update source, an automatic-check toggle, a
 * list of published versions to switch to, and buttons that open the data, backup and log folders.
 * Aktualisieren fills the controls each time the page is shown and starts loading the version list
 * only while no load has started or the last one failed. VersionenLaden keeps _versionen and the
 * combo box items in the same order, so Gewaehlt can map the selected index straight to an asset.
 * Switching is allowed only in an installed copy, needs a confirmation, and hands the chosen
 * update to the main window.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Nebenkostenabrechnung.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Velopack;

namespace Nebenkostenabrechnung.Ansichten;

public sealed partial class EinstellungenSeite : UserControl, ISeite
{
    MainViewModel vm = MainViewModel.Instanz;
    /// <summary>
    /// True while Aktualisieren writes the checkbox, so Automatisch_Geaendert does not save back
    /// the value it just read.
    /// </summary>
    bool _laedt;
    /// <summary>
    /// Set when a load starts and cleared when it fails, so the next Aktualisieren retries.
    /// </summary>
    bool _geladen;

    // Die vorhandenen Versionen, die neueste zuerst.
    readonly List<Velopack.VelopackAsset> _versionen = [];

    public EinstellungenSeite()
    {
        InitializeComponent();
        Versionszeile.Text = $"Version {UpdateDienst.Programmversion}";
    }

    public void Aktualisieren()
    {
        _laedt = true;
        Automatisch.IsChecked = Einstellungen.Aktuell.UpdatesAutomatischPruefen;
        _laedt = false;

        Adresse.Text = UpdateDienst.Konfiguriert
            ? UpdateDienst.Quelle
            : "Im Programm ist keine Update-Adresse hinterlegt.";
        // An empty status is filled with the default text; a result left by an earlier search
        // stays.
        if (Updatestatus.Text == "") Updatestatus.Text = Ausgangslage();
        // Not awaited, because VersionenLaden catches its own errors.
        if (!_geladen) _ = VersionenLaden();
    }

    static string Ausgangslage() => UpdateDienst.Konfiguriert
        ? UpdateDienst.Installiert
            ? $"Installiert ist Version {UpdateDienst.Programmversion}."
            : "Diese Kopie wurde nicht über das Setup installiert und kann sich nicht selbst aktualisieren."
        : "Es ist keine Update-Adresse hinterlegt. Updates müssen von Hand installiert werden.";

    /// Lädt die Versionsliste, auch in einer nicht installierten Kopie.
    async Task VersionenLaden()
    {
        // Set before the first await, so a second Aktualisieren during loading starts no second
        // load.
        _geladen = true;
        _versionen.Clear();
        Versionswahl.Items.Clear();
        Wechselknopf.IsEnabled = false;

        if (!UpdateDienst.Konfiguriert)
        {
            Versionswahl.IsEnabled = Neuladeknopf.IsEnabled = false;
            Versionswahl.PlaceholderText = "Keine Update-Adresse";
            return;
        }

        Neuladeknopf.IsEnabled = false;
        Versionswahl.PlaceholderText = "Versionen werden geladen …";
        Versionshinweis.Text = "";
        try
        {
            var geladen = await UpdateDienst.Versionen();
            // A load started meanwhile has filled the lists too: only this result stays.
            _versionen.Clear();
            Versionswahl.Items.Clear();
            _versionen.AddRange(geladen);

            for (int i = 0; i < _versionen.Count; i++)
            {
                var a = _versionen[i];
                // An installed version is marked installed even at index 0; otherwise only index 0
                // gets the newest mark.
                var zusatz = UpdateDienst.IstInstalliert(a) ? " (installiert)" : i == 0 ? " (neueste)" : "";
                Versionswahl.Items.Add($"Version {a.Version}{zusatz}");
            }

            Versionswahl.PlaceholderText = _versionen.Count == 0
                ? "Keine Versionen gefunden"
                : "Version auswählen";
            // Zunächst sollte die installierte Version angezeigt und nur nach Wahl
            // geändert werden.
            Versionswahl.SelectedIndex = _versionen.FindIndex(UpdateDienst.IstInstalliert);

            if (!UpdateDienst.Installiert)
                Versionshinweis.Text = "Wechseln ist nur in einer über das Setup installierten Kopie möglich.";
        }
        catch (Exception ex)
        {
            Protokoll.Fehler(ex, "Update: Versionen laden");
            Versionswahl.PlaceholderText = "Nicht erreichbar";
            Versionshinweis.Text = "Die Update-Adresse ist nicht erreichbar: " + ex.Message;
            _geladen = false;
        }
        finally
        {
            // The reload button comes back after both success and failure.
            Neuladeknopf.IsEnabled = true;
        }
    }

    /// <summary>
    /// Null for index -1 or any index beyond the list.
    /// </summary>
    VelopackAsset? Gewaehlt => Versionswahl.SelectedIndex >= 0 && Versionswahl.SelectedIndex < _versionen.Count
        ? _versionen[Versionswahl.SelectedIndex] : null;

    void Versionswahl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var a = Gewaehlt;
        // Enabled only for a selected version that is not already installed, and only in an
        // installed copy.
        Wechselknopf.IsEnabled = a != null && !UpdateDienst.IstInstalliert(a) && UpdateDienst.Installiert;
    }

    async void VersionenLaden_Click(object sender, RoutedEventArgs e) => await VersionenLaden();

    async void VersionInstallieren_Click(object sender, RoutedEventArgs e)
    {
        var a = Gewaehlt;
        if (a == null) return;

        Velopack.UpdateInfo info;
        // Building the update info can throw; the error is logged and shown, and nothing is
        // installed.
        try { info = UpdateDienst.Gezielt(a); }
        catch (Exception ex)
        {
            Protokoll.Fehler(ex, "Update: Version wählen");
            await Dialoge.Fehler("Version nicht wählbar", ex);
            return;
        }

        // A downgrade gets a warning that data saved by the newer version may not be fully
        // readable.
        var hinweis = info.IsDowngrade
            ? $"Teldetix wird von Version {UpdateDienst.Programmversion} auf die ältere Version {a.Version} zurückgesetzt und neu gestartet. " +
              "Daten, die mit der neueren Version gespeichert wurden, liest die ältere Version womöglich nicht vollständig."
            : $"Teldetix wird auf Version {a.Version} aktualisiert und neu gestartet.";

        if (!await Dialoge.Bestaetigen($"Version {a.Version} installieren?", hinweis, "Installieren")) return;

        Wechselknopf.IsEnabled = false;
        try { await MainWindow.Aktuell.UpdateEinspielen(info); }
        finally { Versionswahl_SelectionChanged(this, null!); }
    }

    void Automatisch_Geaendert(object sender, RoutedEventArgs e)
    {
        if (_laedt) return;
        Einstellungen.Aktuell.UpdatesAutomatischPruefen = Automatisch.IsChecked == true;
        Einstellungen.Aktuell.Speichern();
    }

    async void UpdateSuchen_Click(object sender, RoutedEventArgs e)
    {
        Suchknopf.IsEnabled = false;
        Updatestatus.Text = "Suche nach Updates …";
        // If the search throws, the button is still re-enabled, but the exception leaves the
        // method before the list reload.
        try { Updatestatus.Text = await MainWindow.Aktuell.UpdateSuchen(false); }
        finally { Suchknopf.IsEnabled = true; }
        await VersionenLaden();
    }

    void Datenordner_Click(object sender, RoutedEventArgs e) => OrdnerOeffnen(Path.GetDirectoryName(vm.Pfad)!);
    void Sicherungen_Click(object sender, RoutedEventArgs e) =>
        OrdnerOeffnen(Path.Combine(Path.GetDirectoryName(vm.Pfad)!, "Sicherungen"));
    void Protokoll_Click(object sender, RoutedEventArgs e) => OrdnerOeffnen(Path.GetDirectoryName(Protokoll.Datei)!);

    static void OrdnerOeffnen(string ordner)
    {
        // The folder is created first, so a missing folder can still be opened. If that fails, the
        // error is logged, the dialog is shown without waiting, and nothing is opened.
        try { Directory.CreateDirectory(ordner); }
        catch (Exception ex) { Protokoll.Fehler(ex, "Ordner anlegen"); _ = Dialoge.Fehler("Ordner nicht erreichbar", ex); return; }
        Dialoge.Oeffnen(ordner);
    }
}
