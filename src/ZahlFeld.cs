using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Globalization;
using System.Linq;

namespace Nebenkostenabrechnung;

/// <summary>
/// Zahlenfeld in der Kultur <c>de-DE</c>: ein Punkt ist Tausendertrennzeichen, ein Komma der
/// Dezimaltrenner. Gebunden werden <see cref="decimal"/>- und <see cref="int"/>-Eigenschaften.
/// </summary>
public sealed class ZahlFeld : TextBox
{
    private static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

    private readonly Feldbindung _b;
    private bool _zelle;

    public string Feld
    {
        get => _b.Feld;
        set => _b.Feld = value;
    }

    public string SichtbarWenn
    {
        get => _b.SichtbarWenn;
        set => _b.SichtbarWenn = value;
    }

    /// <summary>
    /// Zellenansicht für den Einsatz in einer Liste (kein eigener Rahmen, durchsichtiger
    /// Hintergrund). Als Eigenschaft, damit sie sich aus der Oberfläche heraus setzen lässt.
    /// </summary>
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

    /// <summary>
    /// Used only for decimal values; int values are always shown without thousands separators.
    /// </summary>
    public string Format { get; set; } = "N2";

    public ZahlFeld()
    {
        // While the field has focus, source refreshes are not shown, so they cannot overwrite what
        // is being typed.
        _b = new Feldbindung(this, () => { if (FocusState is FocusState.Unfocused) Anzeigen(); });
        TextAlignment = TextAlignment.Right;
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
                // Escape discards the typed text by showing the stored value again.
                Anzeigen();
                SelectAll();
                e.Handled = true;
            }
        };
    }

    private void Anzeigen()
    {
        Text = _b.Lies() switch
        {
            decimal d => d.ToString(Format, De),
            int i => i.ToString(De),
            _ => "",
        };
    }

    /// <summary>
    /// Übernimmt den Text in die Eigenschaft. Ein leeres Feld wird bei Nullable-Eigenschaften zu
    /// null, sonst zu 0. Nicht Lesbares wird verworfen und der bisherige Wert wieder angezeigt.
    /// </summary>
    public void Uebernehmen()
    {
        Type? typ = _b.Typ;
        if (typ is null)
        {
            return;
        }
        bool nullbar = Nullable.GetUnderlyingType(typ) is not null;
        Type basis = Nullable.GetUnderlyingType(typ) ?? typ;

        // Currency and percent signs, normal spaces and non-breaking spaces are removed, so
        // displayed or pasted amounts parse.
        string t = Text.Replace("€", "").Replace("%", "").Replace(" ", "").Replace("\u00A0", "").Trim();

        // Ein einzelner Punkt ohne Komma, dem nicht genau drei Ziffern folgen, gilt als Dezimaltrenner.
        if (!t.Contains(",") && t.Count(c => c is '.') == 1 && t.Length - t.IndexOf('.') - 1 != 3)
        {
            // Example: "12.5" becomes "12,5"; "1.2345" becomes "1,2345"; "1.250" is left alone and
            // read as 1250.
            t = t.Replace('.', ',');
        }

        object? wert;
        if (t == "")
        {
            // Empty input clears only nullable properties; otherwise it becomes 0 of the base
            // type.
            wert = nullbar ? (object?)null : (basis == typeof(int) ? (object)0 : decimal.Zero);
        }
        else if (basis == typeof(int) && int.TryParse(t, NumberStyles.Integer | NumberStyles.AllowThousands, De, out int ganz))
        {
            wert = ganz;
        }
        else if (basis == typeof(decimal) && decimal.TryParse(t, NumberStyles.Number, De, out decimal dez))
        {
            wert = dez;
        }
        else
        {
            // Unreadable text, or a property that is neither int nor decimal, leaves the value
            // unchanged and restores the display.
            Anzeigen();
            return;
        }
        _b.Schreib(wert);
        // Shows the value in normalised form, e.g. "1250" becomes "1.250,00" with Format N2.
        Anzeigen();
    }
}
