/*
 * Combines a DatumText for typed dates with a button whose flyout holds a Monday-first German
 * CalendarView. Opening the flyout first commits the typed text, then preselects the field's date
 * and shows its month, or the current month if there is none. Picking a day writes it back through
 * DatumText.Setzen and closes the flyout. Feld and Zelle are forwarded to the inner text box,
 * which holds the actual binding.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using System;

namespace Nebenkostenabrechnung;

/// <summary>
/// Datumseingabefeld: ein Textfeld mit Direkteingabe plus Kalender-Knopf, der einen
/// Monatskalender aufklappt – Klick auf einen Tag übernimmt ihn.
/// </summary>
public sealed class DatumFeld : Grid
{
    private readonly DatumText _text = new();
    private readonly Button _knopf = new();
    private readonly CalendarView _kalender = new()
    {
        SelectionMode = CalendarViewSelectionMode.Single,
        FirstDayOfWeek = Windows.Globalization.DayOfWeek.Monday,
        IsTodayHighlighted = true,
        Language = "de-DE",
    };
    private readonly Flyout _flyout = new() { Placement = FlyoutPlacementMode.BottomEdgeAlignedRight };
    /// <summary>
    /// Set while the Opening handler changes the selection in code, so SelectedDatesChanged ignores
    /// those changes instead of writing them back and hiding the flyout at once.
    /// </summary>
    private bool _intern;
    private bool _zelle;

    public string Feld
    {
        get => _text.Feld;
        set => _text.Feld = value;
    }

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
                // Only true applies the cell styling; setting false later leaves the earlier
                // styling in place.
                Feldbindung.AlsZellknopf(_knopf);
            }
        }
    }

    public DatumFeld()
    {
        ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(_knopf, 1);
        Children.Add(_text);
        Children.Add(_knopf);
        _text.MinWidth = 0;
        _knopf.Content = new FontIcon { Glyph = "\uE787", FontSize = 14 };
        _knopf.Padding = new Thickness(8, 0, 8, 0);
        _knopf.Margin = new Thickness(4, 0, 0, 0);
        _knopf.VerticalAlignment = VerticalAlignment.Center;
        _knopf.Flyout = _flyout;
        AutomationProperties.SetName(_knopf, "Kalender");
        ToolTipService.SetToolTip(_knopf, "Kalender");
        // Der Tipp auf den Knopf wird nicht weitergereicht.
        _knopf.Tapped += (_, e) => e.Handled = true;
        _flyout.Content = _kalender;
        _flyout.Opening += (_, _) =>
        {
            // Committing first makes a date that was typed but not yet confirmed the one the
            // calendar preselects.
            _text.Uebernehmen();
            _intern = true;
            _kalender.SelectedDates.Clear();
            DateTime anzeige = _text.Datum ?? DateTime.Today;
            if (_text.Datum is { } d)
            {
                _kalender.SelectedDates.Add(new DateTimeOffset(d));
            }
            _kalender.SetDisplayDate(new DateTimeOffset(anzeige));
            _intern = false;
        };
        _kalender.SelectedDatesChanged += (_, e) =>
        {
            // Clicking the selected day again deselects it and raises the event with no added
            // dates; that case leaves the field unchanged.
            if (_intern || e.AddedDates.Count == 0)
            {
                return;
            }
            _text.Setzen(e.AddedDates[0].Date);
            _flyout.Hide();
        };
    }
}
