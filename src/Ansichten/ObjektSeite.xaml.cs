/*
 * A WinUI control whose click handlers add, split and remove units (Einheit) of the object
 * currently held by the shared MainViewModel singleton. Each handler exits early when no object is
 * loaded. Splitting asks for a part count in a dialog and passes the rounded count to the object's
 * EinheitTeilen method. Deleting asks for confirmation only when tenancies still point at the
 * unit. After adding or splitting, the list scrolls to the newest unit.
 */
using CommunityToolkit.WinUI.UI.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Nebenkostenabrechnung.Models;
using Windows.Foundation;

namespace Nebenkostenabrechnung.Ansichten
{
    public sealed partial class ObjektSeite : UserControl
    {
        /// <summary>
        /// Taken once from the singleton, but handlers read vm.Objekt at click time, so they act on
        /// whichever object is current then.
        /// </summary>
        private readonly MainViewModel vm = MainViewModel.Instanz;

        public ObjektSeite()
        {
            InitializeComponent();
        }

        private void EinheitNeu_Click(object sender, RoutedEventArgs e)
        {
            if (vm.Objekt == null) return;
            var neu = new Einheit();
            vm.Objekt.Einheiten.Add(neu);
            // The new unit is appended at the end, so this scrolls it into view.
            Einheiten.ScrollIntoView(neu, null);
        }

        private async void EinheitTeilen_Click(object sender, RoutedEventArgs e)
        {
            // The unit comes from the clicked element's DataContext, i.e. the row's item; a sender
            // without an Einheit there is ignored.
            if (vm.Objekt == null || (sender as FrameworkElement)?.DataContext is not Einheit einheit) return;
            var anzahl = new NumberBox
            {
                Header = "Anzahl Zimmer bzw. Teile",
                Value = 2,
                Minimum = 2,
                Maximum = 26,
                SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact,
                Width = 220,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            var dlg = new ContentDialog { Title = $"Einheit „{einheit.Anzeige}“ teilen" };
            var stapel = new StackPanel { Spacing = 14 };
            stapel.Children.Add(new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Text = "Für eine WG mit Einzelverträgen: Jedes Mietverhältnis braucht eine eigene Einheit, sonst wird die Fläche mehrfach abgerechnet.\n\n" +
                       $"Fläche ({einheit.Flaeche:0.##} m²) und Umlageeinheiten werden gleichmäßig verteilt – danach je Zimmer anpassen " +
                       "(Zimmer plus Anteil an Küche, Bad, Flur). Die bisherigen Mieter bleiben bei Teil „a“.\n\n" +
                       "Achtung: Wird eine ältere Abrechnung dieses Objekts neu erstellt, rechnet sie mit der geteilten Fläche."
            });
            stapel.Children.Add(anzahl);
            dlg.Content = stapel;
            dlg.PrimaryButtonText = "Teilen";
            dlg.CloseButtonText = "Abbrechen";
            dlg.DefaultButton = ContentDialogButton.Primary;
            Dialoge.Gestalten(dlg);
            // A cancelled dialog or a cleared field, which leaves Value as NaN, ends here without
            // splitting.
            if (await Dialoge.Zeigen(dlg) != ContentDialogResult.Primary || double.IsNaN(anzahl.Value)) return;
            // Rounds a fractional entry before the cast, e.g. 3.6 becomes 4 rather than being
            // truncated to 3.
            var teile = vm.Objekt.EinheitTeilen(einheit, (int)Math.Round(anzahl.Value));
            // teile[^1] is the last returned part; an empty result skips the scroll.
            if (teile.Count > 0) Einheiten.ScrollIntoView(teile[^1], null);
        }

        private async void EinheitLoeschen_Click(object sender, RoutedEventArgs e)
        {
            if (vm.Objekt == null || (sender as FrameworkElement)?.DataContext is not Einheit einheit) return;
            // Counts tenancies whose EinheitId matches this unit's Id.
            int belegt = vm.Objekt.Mieter.Count(m => m.EinheitId == einheit.Id);
            // A unit with no tenancies is removed without asking.
            if (belegt > 0 && !await Dialoge.Bestaetigen("Einheit löschen",
                $"Der Einheit „{einheit.Anzeige}“ sind {belegt} Mietverhältnisse zugeordnet. Sie bleiben erhalten, haben dann aber keine Einheit mehr.\n\nEinheit trotzdem löschen?",
                "Löschen")) return;
            // The tenancies' EinheitId values are not changed here.
            vm.Objekt.Einheiten.Remove(einheit);
        }
    }
}
