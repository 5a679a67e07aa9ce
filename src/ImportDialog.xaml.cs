/*
 * Shows an import preview before data is taken over, and provides brushes from the application
 * resources. The constructor fills the source list and warnings, then builds the preview. Each
 * change of the options rebuilds it through the view model, recounts new, supplemented and flagged
 * rows for the summary, and enables the import button only when there are rows. While loading,
 * rows are coloured by their action.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Nebenkostenabrechnung.Services;

namespace Nebenkostenabrechnung;

internal static class Farben
{
    public static Microsoft.UI.Xaml.Media.Brush Pinsel(string schluessel) => (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources[schluessel];
    public static readonly Microsoft.UI.Xaml.Media.Brush Durchsichtig = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
}

public sealed partial class ImportDialog : ContentDialog
{
    private readonly MainViewModel vm;
    private readonly ImportDaten daten;
    /// <summary>
    /// Stays false during InitializeComponent, so option events raised while the XAML loads do not
    /// build a preview before vm and daten are set.
    /// </summary>
    private bool _bereit;

    public ImportDialog(MainViewModel vm, ImportDaten daten)
    {
        InitializeComponent();
        Dialoge.Gestalten(this);
        this.vm = vm;
        this.daten = daten;

        Quellen.Text = daten.GeleseneTabellen.Count == 0
            ? "In den gewählten Dateien wurde keine Mieter- oder Wohnungsliste erkannt."
            : "Gelesen: " + string.Join("  ·  ", daten.GeleseneTabellen);

        Warnungen.ItemsSource = daten.Warnungen;
        WarnungenBereich.Visibility = daten.Warnungen.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        // Expanded only for one to three warnings; longer lists start collapsed.
        WarnungenBereich.IsExpanded = daten.Warnungen.Count is > 0 and <= 3;

        _bereit = true;
        Vorschau();
    }

    public bool SollGewaehlt => Soll.IsChecked == true;

    private void Option_Geaendert(object sender, RoutedEventArgs e)
    {
        if (_bereit) Vorschau();
    }

    private void Vorschau()
    {
        List<ImportZeile> zeilen = vm.ImportVorschau(daten, SollGewaehlt);
        Liste.ItemsSource = zeilen;

        // Areas are matched by prefix, so any area beginning with the given word counts.
        int Zaehlen(string bereich, string aktion) => zeilen.Count(z => z.Bereich.StartsWith(bereich) && z.Aktion == aktion);
        Zusammenfassung.Text =
            $"Neu: {Zaehlen("Objekt", "neu")} Objekte, {Zaehlen("Einheit", "neu")} Einheiten, {Zaehlen("Mieter", "neu")} Mieter · " +
            $"ergänzt: {zeilen.Count(z => z.Aktion == "ergänzt")} · Vorauszahlungen: {zeilen.Count(z => z.Bereich.StartsWith("Vorauszahlung"))} · " +
            $"Hinweise (⚠): {zeilen.Count(z => z.Details.Contains('⚠'))}";

        int ohnePersonen = zeilen.Count(z => z.Details.Contains("Personen unbekannt"));
        // The extra hint appears only when at least one row's details mention unknown persons.
        if (ohnePersonen > 0)
        {
            Zusammenfassung.Text +=
                $"\nBei {ohnePersonen} neuen Mietern steht keine Personenzahl in der Excel – es wird 1 angenommen. " +
                $"Vor einer Abrechnung nach Personen auf der Seite „Mieter“ korrigieren. Anrede ist ebenfalls leer.";
        }

        // With an empty preview the primary button is disabled, so nothing can be imported.
        IsPrimaryButtonEnabled = zeilen.Count > 0;
    }

    private void Liste_LoadingRow(object sender, CommunityToolkit.WinUI.UI.Controls.DataGridRowEventArgs e)
    {
        // Vorhandenes erscheint gedämpft, Hinweise auf der Warnfläche,
        // alles andere in der normalen Textfarbe.
        string? aktion = (e.Row.DataContext as ImportZeile)?.Aktion;
        e.Row.Foreground = Farben.Pinsel(aktion == "vorhanden" ? "TextGrau" : "Text");
        // Both colours are set on every call, so a row reused for another item keeps no colour
        // from before.
        e.Row.Background = aktion == "Hinweis" ? Farben.Pinsel("WarnFlaeche") : Farben.Durchsichtig;
    }
}
