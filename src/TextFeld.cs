using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Nebenkostenabrechnung;

/// <summary>
/// Textfeld, dessen Text schon beim Tippen (nicht erst beim Verlassen) an die gebundene
/// Eigenschaft geht.
/// </summary>
public sealed class TextFeld : TextBox
{
    private readonly Feldbindung _b;
    private bool _zelle;

    public string Feld
    {
        get => _b.Feld;
        set => _b.Feld = value;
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

    public TextFeld()
    {
        _b = new Feldbindung(this, Anzeigen);
        TextChanged += (_, _) =>
        {
            // Only typing while focused is written back, so text set by Anzeigen from the source
            // does not loop back into it.
            if (FocusState != FocusState.Unfocused)
            {
                _b.Schreib(Text);
            }
        };
    }

    private void Anzeigen()
    {
        string content = _b.Lies() as string ?? "";
        // Assigns only on a difference, so the echo of the user's own typing does not reset the
        // text box.
        if (Text != content)
        {
            Text = content;
        }
    }
}
