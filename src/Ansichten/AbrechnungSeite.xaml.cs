/*
 * Drives the billing page: six tabs in a SelectorBar each show one content area, and the buttons
 * pass their changes to the shared MainViewModel.Instanz. When the tab changes, the page hides
 * every area except the selected one, calls Fenster.Abschliessen, then synchronises and re-sums
 * the view model. It recomputes the result only when the result tab is shown. The recompute keeps
 * the chosen tenant by Id, and the _intern flag stops the list from writing that selection back.
 * Exports first run Berechnen or Pruefen, then run inside Fenster.Arbeit, and report or open a
 * file only when that call returns true.
 */
namespace Nebenkostenabrechnung.Ansichten
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Automation;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Media;

    using Nebenkostenabrechnung.Models;
    using Nebenkostenabrechnung.Services;

    /// <summary>
    /// Die Seite einer Abrechnung: Zeitraum, Kosten, Zähler, Heizung, Vorauszahlungen und Ergebnis.
    /// </summary>
    public sealed partial class AbrechnungSeite : UserControl, ISeite
    {
        /// <summary>
        /// Position of the result tab; it must match BereichErgebnis's place in the area array in
        /// Bereiche_SelectionChanged and the sixth symbol in ReiterSymbole.
        /// </summary>
        private const int ErgebnisIndex = 5;

        /// <summary>
        /// Reads MainWindow.Aktuell again on each access instead of keeping a copy.
        /// </summary>
        private static MainWindow Fenster => MainWindow.Aktuell;
        private readonly MainViewModel vm = MainViewModel.Instanz;

        public AbrechnungSeite()
        {
            InitializeComponent();
            // The flyouts are filled once here, so entries added to vm.Titel or vm.Brennstoffe
            // later do not appear in them.
            Titelvorschlaege.Flyout = Auswahlmenue(vm.Titel, titel =>
            {
                // With no bill selected, the chosen title is discarded.
                if (vm.Abrechnung != null) vm.Abrechnung.Titel = titel;
            });
            Brennstoffliste.Flyout = Auswahlmenue(vm.Brennstoffe, name =>
            {
                if (vm.Abrechnung == null) return;
                // The fuel is written to the model before the view model is told about the choice.
                vm.Abrechnung.Heizung.Brennstoff = name;
                vm.BrennstoffGewaehlt(name);
            });
            // Runs after InitializeComponent because the tab items come from the markup.
            ReiterAufbauen();
        }

        /// <summary>Die Symbole der sechs Reiter – in derselben Reihenfolge wie im Markup.</summary>
        private static readonly string[] ReiterSymbole =
        [
            "\uE787", "\uE825", "\uE9D2", "\uE706", "\uE8C7", "\uE8A5"
        ];

        /// <summary>
        /// Die Reiter bestehen aus kleinen Symbolen mit Beschriftung in den aktuellen Farben.
        /// </summary>
        private void ReiterAufbauen()
        {
            // The index also reads ReiterSymbole, so more than six tab items would throw
            // IndexOutOfRangeException.
            for (int i = 0; i < Bereiche.Items.Count; i++)
            {
                SelectorBarItem eintrag = Bereiche.Items[i];
                string text = eintrag.Text;
                // The label moves into the automation name before Text is cleared, so assistive
                // tools still read it and the visible text comes only from the TextBlock below.
                AutomationProperties.SetName(eintrag, text);
                eintrag.Text = "";

                Border rahmen = new Border
                {
                    CornerRadius = new CornerRadius(6),
                    BorderThickness = new Thickness(1),
                    Padding = new Thickness(12, 6, 14, 6),
                };
                StackPanel stapel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
                stapel.Children.Add(new FontIcon { Glyph = ReiterSymbole[i], FontSize = 14 });
                stapel.Children.Add(new TextBlock { Text = text, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold });
                rahmen.Child = stapel;
                eintrag.Child = rahmen;
            }
            // Gives the tabs their first colours; later selection changes recolour them through
            // Bereiche_SelectionChanged.
            ReiterFaerben();
        }

        /// <summary>Der gewählte Reiter trägt das kräftige Band, die anderen den hellen Grund.</summary>
        private void ReiterFaerben()
        {
            foreach (SelectorBarItem eintrag in Bereiche.Items)
            {
                // Skips items that ReiterAufbauen has not rebuilt yet.
                if (eintrag.Child is not Border rahmen) continue;
                bool gewaehlt = eintrag == Bereiche.SelectedItem;
                rahmen.Background = Farben.Pinsel(gewaehlt ? "Akzent" : "AkzentHell");
                rahmen.BorderBrush = Farben.Pinsel(gewaehlt ? "Akzent" : "Rahmen");

                // Symbol und Beschriftung heben sich vom Grund ab
                Brush innen = Farben.Pinsel(gewaehlt ? "Flaeche" : "Akzent");
                // The cast assumes the Border still holds the StackPanel built in ReiterAufbauen.
                foreach (UIElement kind in ((StackPanel)rahmen.Child).Children)
                {
                    if (kind is FontIcon symbol) symbol.Foreground = innen;
                    else if (kind is TextBlock beschriftung) beschriftung.Foreground = innen;
                }
            }
        }

        /// <summary>Ein kleines Auswahlmenü mit den hinterlegten Vorschlägen.</summary>
        private static MenuFlyout Auswahlmenue(IEnumerable<string> eintraege, Action<string> gewaehlt)
        {
            MenuFlyout menue = new MenuFlyout();
            foreach (string eintrag in eintraege)
            {
                MenuFlyoutItem punkt = new MenuFlyoutItem { Text = eintrag };
                // A foreach loop variable is fresh on each pass, so each menu item passes its own
                // text.
                punkt.Click += (_, _) => gewaehlt(eintrag);
                menue.Items.Add(punkt);
            }
            return menue;
        }

        /// <summary>
        /// No selection counts as the first tab; an item missing from the list would give -1.
        /// </summary>
        private int Bereich => Bereiche.SelectedItem == null ? 0 : Bereiche.Items.IndexOf(Bereiche.SelectedItem);

        public void Aktualisieren()
        {
            // Only the Ergebnis tab is recomputed when the page is refreshed.
            if (Bereich == ErgebnisIndex) Berechnen();   // im Ergebnis neu berechnen
        }

        // -----------------------------------------------------------------
        #region Abrechnungen

        private void Abrechnungswahl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Abrechnungswahl.SelectedItem is not Abrechnung gewaehlt) return;
            // Choosing the bill that is already open does nothing.
            if (ReferenceEquals(gewaehlt, vm.Abrechnung)) return;

            // Abschliessen runs before the current bill is replaced.
            Fenster.Abschliessen();
            vm.Abrechnung = gewaehlt;
            Aktualisieren();
        }

        private void NeueAbrechnung_Click(object sender, RoutedEventArgs e)
        {
            Fenster.Abschliessen();
            vm.NeueAbrechnung();
            // Going back to the first tab runs Bereiche_SelectionChanged whenever the tab actually
            // changes.
            Bereiche.SelectedItem = Bereiche.Items[0];
        }

        private async void AbrechnungLoeschen_Click(object sender, RoutedEventArgs e)
        {
            if (vm.Abrechnung == null) return;
            // If the dialog is cancelled, nothing is deleted.
            if (!await Dialoge.Bestaetigen("Abrechnung löschen",
                    $"Abrechnung „{vm.Abrechnung}“ mit allen Kosten, Zählerständen und Vorauszahlungen löschen?", "Löschen"))
                return;
            vm.AbrechnungLoeschen();
            Aktualisieren();
        }

        #endregion

        // -----------------------------------------------------------------
        #region Bereiche

        private void Bereiche_SelectionChanged(SelectorBar sender, SelectorBarSelectionChangedEventArgs args)
        {
            ReiterFaerben();
            // Guards against the event arriving before the named content areas are assigned.
            if (BereichErgebnis == null) return;
            // The order must match the tab order, because index i is compared with the selected
            // tab index.
            FrameworkElement[] inhalt =
            [
                BereichZeitraum, BereichKosten, BereichZaehler, BereichHeizung, BereichVorauszahlungen, BereichErgebnis
            ];
            int wahl = Bereich;
            for (int i = 0; i < inhalt.Length; i++)
                inhalt[i].Visibility = i == wahl ? Visibility.Visible : Visibility.Collapsed;

            // Pending input is finished first, then the view model is synchronised and summed, and
            // only then is the result computed.
            Fenster.Abschliessen();
            vm.AbrechnungSynchronisieren();
            vm.SummenAktualisieren();
            if (wahl == ErgebnisIndex) Berechnen();
        }

        /// <summary>
        /// Row buttons get their row item from the DataContext; a sender of another kind or type
        /// yields null.
        /// </summary>
        private static T? Zeile<T>(object sender) where T : class
            => (sender as FrameworkElement)?.DataContext as T;

        #endregion

        // -----------------------------------------------------------------
        #region Kosten, Zähler

        private void KostenNeu_Click(object sender, RoutedEventArgs e)
        {
            if (vm.Abrechnung == null) return;
            Kostenposition kosten = new Kostenposition();
            vm.Abrechnung.Kosten.Add(kosten);
            // Scrolls so the newly added empty row is visible.
            Kosten.ScrollIntoView(kosten, null);
        }

        private void KostenLoeschen_Click(object sender, RoutedEventArgs e)
        {
            if (Zeile<Kostenposition>(sender) is { } k) vm.Abrechnung?.Kosten.Remove(k);
            // Sums are refreshed even when no row was found.
            vm.SummenAktualisieren();
        }

        private void ZaehlerNeu_Click(object sender, RoutedEventArgs e)
        {
            vm.Abrechnung?.Zaehlerarten.Add(new Zaehlerart { Name = "Neuer Zähler" });
            // Every change to Zaehlerarten here and in ZaehlerLoeschen_Click is followed by
            // AbrechnungSynchronisieren.
            vm.AbrechnungSynchronisieren();
        }

        private async void ZaehlerLoeschen_Click(object sender, RoutedEventArgs e)
        {
            if (vm.Abrechnung == null || Zeile<Zaehlerart>(sender) is not { } z) return;
            // The dialog appears only if a reading for this meter has a non-zero start, end or
            // correction; a meter whose readings are all zero is removed without asking.
            if (vm.Abrechnung.Zaehlerstaende.Any(s => s.ZaehlerId == z.Id
                    && (s.Anfang != 0 || s.Ende != 0 || s.Korrektur != 0)))
            {
                if (!await Dialoge.Bestaetigen("Zählerart löschen",
                        $"Für „{z.Name}“ sind bereits Zählerstände erfasst. Sie werden in dieser Abrechnung nicht mehr verwendet.\n\nZählerart trotzdem löschen?",
                        "Löschen"))
                    return;
            }
            vm.Abrechnung.Zaehlerarten.Remove(z);
            vm.AbrechnungSynchronisieren();
        }

        private void Synchronisieren_Click(object sender, RoutedEventArgs e)
        {
            Fenster.Abschliessen();
            vm.AbrechnungSynchronisieren();
        }

        #endregion

        // -----------------------------------------------------------------
        #region Heizung

        private void LieferungNeu_Click(object sender, RoutedEventArgs e)
            => vm.Abrechnung?.Heizung.Lieferungen.Add(new Lieferung());

        private void LieferungLoeschen_Click(object sender, RoutedEventArgs e)
        {
            if (Zeile<Lieferung>(sender) is { } l) vm.Abrechnung?.Heizung.Lieferungen.Remove(l);
        }

        private void HeiznebenNeu_Click(object sender, RoutedEventArgs e)
            => vm.Abrechnung?.Heizung.Nebenkosten.Add(new Heiznebenkosten());

        private void HeiznebenLoeschen_Click(object sender, RoutedEventArgs e)
        {
            if (Zeile<Heiznebenkosten>(sender) is { } n) vm.Abrechnung?.Heizung.Nebenkosten.Remove(n);
        }

        #endregion

        // -----------------------------------------------------------------
        #region Einzelkosten, Heizkosten

        private void EinzelkostenNeu_Click(object sender, RoutedEventArgs e)
            => vm.Abrechnung?.Einzelkosten.Add(new Einzelkosten());

        private void EinzelkostenLoeschen_Click(object sender, RoutedEventArgs e)
        {
            // Named e2 because e is already the event argument.
            if (Zeile<Einzelkosten>(sender) is { } e2) vm.Abrechnung?.Einzelkosten.Remove(e2);
        }

        private void HeizBerechnen_Click(object sender, RoutedEventArgs e)
        {
            // Both heating actions call Abschliessen before the view model acts.
            Fenster.Abschliessen();
            vm.HeizkostenBerechnen();
        }

        private void HeizUebernehmen_Click(object sender, RoutedEventArgs e)
        {
            Fenster.Abschliessen();
            vm.HeizkostenUebernehmen();
        }

        #endregion

        // -----------------------------------------------------------------
        #region Ergebnis

        private void Berechnen()
        {
            Fenster.Abschliessen();
            // The Id is saved first because vm.Berechnen produces a new result list; with no prior
            // selection it is null, matches no tenant, and the first tenant is chosen.
            Guid? auswahl = vm.ErgebnisAuswahl?.Mieter.Id;
            vm.Berechnen();
            // Example: tenant B was selected and still lives in the period, so B stays marked; if
            // B moved out, the first tenant is marked; if no tenants remain, the value is null.
            MieterErgebnis? zuMarkieren = vm.Ergebnis?.Mieter.FirstOrDefault(x => x.Mieter.Id == auswahl)
                                          ?? vm.Ergebnis?.Mieter.FirstOrDefault();
            // Markierung in der Tabelle setzen, ohne dass die Auswahl darüber zurückgeschrieben wird
            _intern = true;
            // finally clears the flag even if setting the selection throws.
            try { Ergebnisliste.SelectedItem = zuMarkieren; }
            finally { _intern = false; }
            // The view model's selection is set directly once the list has been updated quietly.
            vm.ErgebnisAuswahl = zuMarkieren;
        }

        /// <summary>
        /// True only while Berechnen sets the list selection itself.
        /// </summary>
        private bool _intern;

        private void Ergebnisliste_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only selections made by the user reach the view model.
            if (!_intern) vm.ErgebnisAuswahl = Ergebnisliste.SelectedItem as MieterErgebnis;
        }

        private void Berechnen_Click(object sender, RoutedEventArgs e) => Berechnen();

        /// <summary>
        /// Returns true only if at least one tenant exists and there are either no warnings or the
        /// user confirms the warning list; two warnings appear as two bullet lines above the
        /// question.
        /// </summary>
        private async Task<bool> Pruefen(string was)
        {
            Berechnen();
            if (vm.Ergebnis == null || vm.Ergebnis.Mieter.Count == 0)
            {
                await Dialoge.Hinweis(was, "Im Abrechnungszeitraum wohnt kein Mieter.");
                return false;
            }
            if (vm.Ergebnis.Warnungen.Count == 0) return true;
            return await Dialoge.Bestaetigen("Prüfliste",
                "Bitte vor dem Versand kontrollieren:\n\n• " + string.Join("\n• ", vm.Ergebnis.Warnungen)
                + $"\n\nTrotzdem {was} erstellen?", "Trotzdem erstellen");
        }

        private async void PdfEinzeln_Click(object sender, RoutedEventArgs e)
        {
            // A single PDF only recomputes and skips the warning check used by Pruefen.
            Berechnen();
            MieterErgebnis? m = vm.ErgebnisAuswahl;
            if (m == null)
            {
                await Dialoge.Hinweis("PDF", "Bitte zuerst einen Mieter in der Liste auswählen.");
                return;
            }
            string pfad = "";
            // pfad is filled inside the delegate run by Fenster.Arbeit and used only when that
            // call returns true.
            if (!await Fenster.Arbeit("PDF wird erstellt …", () => pfad = vm.PdfErzeugen(m))) return;
            vm.Status = "PDF erstellt: " + pfad;
            Dialoge.Oeffnen(pfad);
        }

        private async void PdfAlle_Click(object sender, RoutedEventArgs e)
        {
            if (!await Pruefen("PDFs")) return;
            // Pruefen returning true means Ergebnis is set; the list is copied so the background
            // work loops over a fixed snapshot.
            List<MieterErgebnis> alle = vm.Ergebnis!.Mieter.ToList();
            if (!await Fenster.Arbeit($"{alle.Count} PDFs werden erstellt …", () =>
            {
                foreach (MieterErgebnis m in alle) vm.PdfErzeugen(m);
            })) return;
            // The count comes from the snapshot, not from a fresh read of the result.
            vm.Status = $"{alle.Count} PDFs erstellt in {vm.PdfOrdner}";
            Dialoge.Oeffnen(vm.PdfOrdner);
        }

        private async void SammelPdf_Click(object sender, RoutedEventArgs e)
        {
            if (!await Pruefen("Sammel-PDF")) return;
            string pfad = "";
            // The same pattern as the single PDF: the path is set in the work delegate and opened
            // only on success.
            if (!await Fenster.Arbeit("Sammel-PDF wird erstellt …", () => pfad = vm.SammelPdfErzeugen())) return;
            vm.Status = "Sammel-PDF erstellt: " + pfad;
            Dialoge.Oeffnen(pfad);
        }

        private async void ExcelUebersicht_Click(object sender, RoutedEventArgs e)
        {
            // Needs at least one tenant, like Pruefen, but skips its warning check.
            Berechnen();
            if (vm.Ergebnis == null || vm.Ergebnis.Mieter.Count == 0)
            {
                await Dialoge.Hinweis("Excel-Übersicht", "Im Abrechnungszeitraum wohnt kein Mieter.");
                return;
            }
            string pfad = "";
            if (!await Fenster.Arbeit("Excel-Übersicht wird erstellt …", () => pfad = vm.ExcelUebersichtErzeugen())) return;
            vm.Status = "Excel-Übersicht erstellt: " + pfad;
            Dialoge.Oeffnen(pfad);
        }

        private void PdfOrdner_Click(object sender, RoutedEventArgs e)
        {
            // Creating the folder first lets it open even before any PDF exists; a failure is
            // logged and shown, and the folder is not opened.
            try { Directory.CreateDirectory(vm.PdfOrdner); }
            catch (Exception ex) { Protokoll.Fehler(ex, "Ordner anlegen"); Dialoge.Fehler("Ordner nicht erreichbar", ex); return; }
            Dialoge.Oeffnen(vm.PdfOrdner);
        }

        #endregion
    }
}
