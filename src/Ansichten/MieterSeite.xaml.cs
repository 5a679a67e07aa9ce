/*
 * Tenant list page that adds tenancies and scrolls the table to the new row, and deletes a tenancy
 * after a confirmation that suggests entering a move-out date instead.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Nebenkostenabrechnung.Models;

namespace Nebenkostenabrechnung.Ansichten;

public sealed partial class MieterSeite : UserControl
{
    MainViewModel vm = MainViewModel.Instanz;

    public MieterSeite() => InitializeComponent();

    void MieterNeu_Click(object sender, RoutedEventArgs e)
    {
        var neu = vm.MieterNeu();
        // MieterNeu can return null, and then the table is not scrolled.
        if (neu != null) Tabelle.ScrollIntoView(neu, null);
    }

    async void MieterLoeschen_Click(object sender, RoutedEventArgs e)
    {
        // The tenant comes from the clicked row's data context; any other sender is ignored.
        if ((sender as FrameworkElement)?.DataContext is not Mieter mieter) return;

        var name = mieter.Anzeige == "" ? "ohne Namen" : $"„{mieter.Anzeige}“";
        if (await Dialoge.Bestaetigen("Mietverhältnis löschen",
                $"Mietverhältnis {name} löschen?\n\n" +
                "Für bereits ausgezogene Mieter stattdessen das Auszugsdatum eintragen – " +
                "sonst fehlen sie in den Abrechnungen ihrer Mietzeit.",
                "Löschen"))
            vm.MieterLoeschen(mieter);
    }
}
