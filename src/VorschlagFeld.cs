using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;
using System.Collections;
using System.Linq;

namespace Nebenkostenabrechnung;

/// <summary>
/// Texteingabe mit Vorschlagsknopf: Der Knopf bietet die Werte der unter <see cref="Liste"/>
/// genannten Eigenschaft des Hauptmodells als Liste an – Auswahl setzt den Text, freie Eingabe
/// bleibt möglich.
/// </summary>
public sealed class VorschlagFeld : Grid
{
    /// <summary>
    /// Bound to the same property as _text: _b writes menu choices, _text handles typing.
    /// </summary>
    private readonly Feldbindung _b;
    private readonly TextFeld _text = new();
    private readonly DropDownButton _knopf = new();
    private readonly MenuFlyout _menue = new();
    private bool _zelle;

    public string Feld
    {
        get => _b.Feld;
        set
        {
            _b.Feld = value;
            _text.Feld = value;
        }
    }

    /// <summary>Name der vorschlagsgebenden Eigenschaft am Hauptmodell.</summary>
    public string Liste { get; set; } = "";

    /// <summary>
    /// Zellenansicht für den Einsatz in einer Liste. Als Eigenschaft, damit sie sich aus der
    /// Oberfläche heraus setzen lässt.
    /// </summary>
    public bool Zelle
    {
        get => _zelle;
        set
        {
            _zelle = value;
            _text.Zelle = value;
            if (value)
            {
                Feldbindung.AlsZellknopf(_knopf);
            }
        }
    }

    public VorschlagFeld()
    {
        // The text field shows and writes what is typed itself; this binding only writes a choice
        // from the menu, so it has nothing of its own to show.
        _b = new Feldbindung(this, () => { });
        ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(_knopf, 1);
        Children.Add(_text);
        Children.Add(_knopf);
        _text.MinWidth = 0;
        _knopf.Padding = new Thickness(8, 0, 8, 0);
        _knopf.Margin = new Thickness(4, 0, 0, 0);
        _knopf.VerticalAlignment = VerticalAlignment.Center;
        _knopf.Flyout = _menue;
        AutomationProperties.SetName(_knopf, "Vorschläge");
        ToolTipService.SetToolTip(_knopf, "Vorschläge");
        // Der Tipp auf den Knopf wird nicht weitergereicht.
        _knopf.Tapped += (_, e) => e.Handled = true;
        _menue.Opening += MenueOeffnet;
    }

    private void Fuellen()
    {
        _menue.Items.Clear();
        // Rebuilt on each call, so the menu reflects the current list. A missing property or a
        // non-enumerable value gives no entries; null and empty entries are dropped.
        IEnumerable werte = typeof(MainViewModel).GetProperty(Liste)?.GetValue(MainViewModel.Instanz) as IEnumerable
            ?? Array.Empty<string>();
        System.Collections.Generic.List<string> eintraege = werte.Cast<object?>().Select(x => x?.ToString() ?? "")
            .Where(t => t != "").ToList();
        if (eintraege.Count == 0)
        {
            // A disabled placeholder keeps the menu from opening empty.
            _menue.Items.Add(new MenuFlyoutItem { Text = "Keine Vorschläge", IsEnabled = false });
        }
        foreach (string t in eintraege)
        {
            MenuFlyoutItem eintrag = new() { Text = t };
            // Each item captures its own t. _text shows the choice only when the source reports
            // the change.
            eintrag.Click += (_, _) => _b.Schreib(t);
            _menue.Items.Add(eintrag);
        }
    }

    private void MenueOeffnet(object? sender, object e) => Fuellen();
}
