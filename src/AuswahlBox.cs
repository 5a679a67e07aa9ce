/*
 * A ComboBox that fills its items from a list on MainViewModel.Instanz, found by reflection under
 * the name in Liste, and writes the chosen entry's key into a bound field through Feldbindung.
 * Abgleichen is the one sync path: it runs when Feldbindung calls it back and whenever the
 * dropdown opens. It rebuilds the items only when entries or labels changed, then selects the
 * entry whose key equals the field's current value. With Zelle set, the template gets a tinted
 * border behind the dropdown arrow.
 */
namespace Nebenkostenabrechnung
{
    using System;
    using System.Linq;
    using System.Reflection;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Input;

    // Dropdown-/ComboBox-Steuerelement, gebunden an eine Liste aus dem MainViewModel.
    // Auswahl landet direkt im mit Feld="..." bezeichneten Record-Feld.
    public sealed class AuswahlBox : ComboBox
    {
        private readonly Feldbindung _b;
        /// <summary>
        /// True only while Abgleichen runs, so SelectionChanged ignores the selections Abgleichen
        /// makes itself instead of writing them back.
        /// </summary>
        private bool _intern;

        /// <summary>Name des bearbeiteten Felds (oder Unterpfad in einer Liste); "" = ohne Bindung.</summary>
        public string Feld { get => _b.Feld; set => _b.Feld = value; }
        /// <summary>Name des Felds, dessen Zahlenwert über Sichtbarkeit entscheidet; "" = keiner.</summary>
        public string SichtbarWenn { get => _b.SichtbarWenn; set => _b.SichtbarWenn = value; }
        private bool _zelle;
        public bool Zelle
        {
            get => _zelle;
            set { _zelle = value; if (value) Feldbindung.AlsZelle(this); }
        }

        // Letzter Inhalt (Werte und Beschriftungen) aus dem MVVM und was daraufhin in der Liste steht.
        private readonly System.Collections.Generic.List<object> _eintraege = new();
        private readonly System.Collections.Generic.List<string> _texte = new();

        // Name der Liste im ViewModel (Property <Liste> bzw. Methode mit object-Argument <Liste>(DataContext)).
        public string Liste { get; set; } = "";
        // Unterpfad im Listeneintrag für den geschriebenen Wert; "" = der Eintrag selber, z.B. "Code".
        public string Schluesselpfad { get; set; } = "";
        // Unterpfad im Listeneintrag für die Anzeige; "" = der Eintrag selber, z.B. "Anzeigename".
        public string Anzeigepfad { get; set; } = "";

        public AuswahlBox()
        {
            _b = new Feldbindung(this, Abgleichen);
            DropDownOpened += (_, _) => Abgleichen();
            // Marking taps handled keeps parent handlers that don't ask for handled events from
            // reacting to them.
            Tapped += (_, e) => e.Handled = true;
            SelectionChanged += (_, _) =>
            {
                // Indexes outside _eintraege, such as -1 when nothing is selected, write nothing.
                if (_intern || SelectedIndex < 0 || SelectedIndex >= _eintraege.Count) return;
                _b.Schreib(Wert(_eintraege[SelectedIndex], Schluesselpfad));
            };
        }

        /// <summary>
        /// An empty path or a null entry returns the entry itself; otherwise the named public
        /// property's value, or null if the type has no such property.
        /// </summary>
        private static object Wert(object eintrag, string pfad) =>
            pfad == "" || eintrag is null ? eintrag : eintrag.GetType().GetProperty(pfad)?.GetValue(eintrag);

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The check for a border tagged "Pfeilflaeche" keeps a repeated template application
            // from inserting a second border.
            if (!Zelle || GetTemplateChild("DropDownGlyph") is not FontIcon gl ||
                gl.Parent is not Grid grid || grid.Children.OfType<Border>().Any(b => b.Tag as string == "Pfeilflaeche")) return;
            gl.Foreground = Farben.Pinsel("Akzent");
            var flaeche = new Border
            {
                Tag = "Pfeilflaeche", Width = 26, Height = 24, Margin = new Thickness(0, 0, gl.Margin.Right - 7, 0),
                HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center,
                Background = Farben.Pinsel("AkzentHell"), BorderBrush = Farben.Pinsel("Rahmen"),
                BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(4), IsHitTestVisible = false
            };
            Grid.SetRow(flaeche, Grid.GetRow(gl));
            Grid.SetRowSpan(flaeche, Grid.GetRowSpan(gl));
            Grid.SetColumn(flaeche, Grid.GetColumn(gl));
            Grid.SetColumnSpan(flaeche, Grid.GetColumnSpan(gl));
            // Inserting at the glyph's index places the border before it, so it is drawn behind
            // the arrow; IsHitTestVisible false lets clicks reach the control.
            grid.Children.Insert(grid.Children.IndexOf(gl), flaeche);
        }

        private void Abgleichen()
        {
            var vm = MainViewModel.Instanz;
            // The property is tried first; only when it is missing or yields null is a method with
            // one object parameter called with DataContext. A missing or non-enumerable result
            // becomes an empty list.
            var liste = typeof(MainViewModel).GetProperty(Liste)?.GetValue(vm)
                ?? typeof(MainViewModel).GetMethod(Liste, new Type[] { typeof(object) })?.Invoke(vm, new object[] { DataContext });
            var eintraege = (liste as System.Collections.IEnumerable)?.Cast<object>().ToList() ?? new System.Collections.Generic.List<object>();
            // Null or empty labels show as "(keine)".
            var texte = eintraege.Select(x => Wert(x, Anzeigepfad)?.ToString() is { Length: > 0 } t ? t : "(keine)").ToList();
            _intern = true;
            try
            {
                if (!eintraege.SequenceEqual(_eintraege) || !texte.SequenceEqual(_texte))
                {
                    _eintraege.Clear(); _eintraege.AddRange(eintraege);
                    _texte.Clear(); _texte.AddRange(texte);
                    Items.Clear();
                    foreach (var t in texte) Items.Add(t);
                }
                var aktuell = _b.Lies();
                // Keys are compared with Equals, so boxed numbers match by value; no match gives
                // -1, which clears the selection.
                int neu = _eintraege.FindIndex(x => Equals(Wert(x, Schluesselpfad), aktuell));
                if (SelectedIndex != neu) SelectedIndex = neu;
            }
            finally { _intern = false; }
        }
    }
}
