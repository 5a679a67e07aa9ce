/*
 * Text box bound through Feldbindung to a DateTime or DateTime? property, accepting only the fixed
 * input formats. Text is committed on focus loss or Enter, and Escape restores the bound value.
 * Unreadable text is dropped and the stored date is shown again as dd.MM.yyyy. While the box has
 * focus, source changes do not overwrite what is being typed.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Globalization;

namespace Nebenkostenabrechnung;

/// <summary>
/// Datumsfeld zur Eingabe mit der Tastatur; erkannt werden die Eingabeformen aus
/// <see cref="Formate"/>.
/// </summary>
public sealed class DatumText : TextBox
{
    /// <summary>
    /// Matched exactly with the invariant culture, so "3.4.2024" and "03042024" both give 3 April
    /// 2024.
    /// </summary>
    private static readonly string[] Formate = { "d.M.yyyy", "d.M.yy", "ddMMyyyy", "ddMMyy", "yyyy-MM-dd", "d/M/yyyy", "d-M-yyyy" };

    private readonly Feldbindung _b;
    private bool _zelle;

    public string Feld
    {
        get => _b.Feld;
        set => _b.Feld = value;
    }

    /// <summary>Zellenansicht für den Einsatz in einer Liste.</summary>
    public bool Zelle
    {
        get => _zelle;
        set
        {
            _zelle = value;
            if (value)
            {
                Feldbindung.AlsZelle(this);
            }
        }
    }

    /// <summary>Das Datum des Feldes oder <see langword="null"/>.</summary>
    public DateTime? Datum => _b.Lies() as DateTime?;

    /// <summary>Setzt ein Datum unmittelbar – für Knopf und Kalender.</summary>
    public void Setzen(DateTime datum)
    {
        // Without a resolvable property (empty Feld, no data context or unknown name) nothing is
        // written or shown.
        if (_b.Typ is null)
        {
            return;
        }
        _b.Schreib(datum.Date);
        Anzeigen();
    }

    public DatumText()
    {
        // The refresh callback redraws only while unfocused, so updates from the source never
        // replace text still being typed.
        _b = new Feldbindung(this, () => { if (FocusState is FocusState.Unfocused) Anzeigen(); });
        PlaceholderText = "TT.MM.JJJJ";
        GotFocus += (_, _) => SelectAll();
        LostFocus += (_, _) => Uebernehmen();
        KeyDown += (_, e) =>
        {
            if (e.Key is Windows.System.VirtualKey.Enter)
            {
                Uebernehmen();
                SelectAll();
                e.Handled = true;
            }
            else if (e.Key is Windows.System.VirtualKey.Escape)
            {
                Anzeigen();
                SelectAll();
                e.Handled = true;
            }
        };
    }

    private void Anzeigen() => Text = _b.Lies() is DateTime d ? d.ToString("dd.MM.yyyy") : "";

    /// <summary>Übernimmt das Eingegebene. Nicht Lesbares wird verworfen, statt geraten.</summary>
    public void Uebernehmen()
    {
        Type? typ = _b.Typ;
        if (typ is null)
        {
            return;
        }
        string t = Text.Trim();
        if (t == "")
        {
            // Empty input clears only nullable properties; for a plain DateTime the old value
            // stays and is shown again by Anzeigen.
            if (Nullable.GetUnderlyingType(typ) is not null)
            {
                _b.Schreib(null);
            }
        }
        else if (DateTime.TryParseExact(t, Formate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime wert))
        {
            // Text that matches no format skips this write, and the Anzeigen call below replaces
            // it with the stored date.
            _b.Schreib(wert.Date);
        }
        Anzeigen();
    }
}
