using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.ComponentModel;
using System.Reflection;

namespace Nebenkostenabrechnung;

/// <summary>
/// Zwei-Wege-Bindung eines Eingabefeldes an eine einzelne Eigenschaft – ohne ein einziges
/// XAML-Binding. Die Eigenschaft wird über ihren Namen (<see cref="Feld"/>) an der Datenquelle
/// des Feldes gesucht; verdrahtet wird beim Laden und bei jedem Wechsel der Datenquelle.
/// </summary>
internal sealed class Feldbindung
{
    private readonly FrameworkElement _element;
    private readonly Action _anzeigen;
    private INotifyPropertyChanged? _quelle;

    /// <summary>Meldet aus jedem Feld heraus, dass sich Daten geändert haben.</summary>
    public static event Action? WertGeaendert;

    /// <summary>Name der Eigenschaft an der Datenquelle des Feldes.</summary>
    public string Feld { get; set; } = "";

    /// <summary>
    /// Blendet das Feld aus, solange die angegebene Eigenschaft einen anderen Wert hat, etwa
    /// <c>Verwendung=Wegekosten</c>. Der Wert nach <c>=</c> darf mehrere durch <c>|</c> getrennte
    /// Werte enthalten.
    /// </summary>
    public string SichtbarWenn { get; set; } = "";

    public Feldbindung(FrameworkElement element, Action anzeigen)
    {
        _element = element;
        _anzeigen = anzeigen;
        element.DataContextChanged += (_, _) => Verbinden();
        element.Loaded += (_, _) => Verbinden();
        element.Unloaded += (_, _) => Trennen();
    }

    /// <summary>Die Datenquelle des Feldes (<c>DataContext</c>).</summary>
    private object? Quelle => _element.DataContext;

    /// <summary>
    /// Looked up again on every access, so a new data source is picked up at once. An empty Feld or
    /// a source without that property gives null; reading then yields null and writing does
    /// nothing.
    /// </summary>
    private PropertyInfo? Eigenschaft => Feld == "" ? null : Quelle?.GetType().GetProperty(Feld);

    public Type? Typ => Eigenschaft?.PropertyType;

    public object? Lies() => Eigenschaft?.GetValue(Quelle);

    public void Schreib(object? wert)
    {
        PropertyInfo? eigenschaft = Eigenschaft;
        if (eigenschaft is null || !eigenschaft.CanWrite)
        {
            return;
        }
        // Equal values are not written. This keeps WertGeaendert to real changes and stops the
        // PropertyChanged echo, which redisplays the field, from writing the same value again.
        if (Equals(eigenschaft.GetValue(Quelle), wert))
        {
            return;
        }
        eigenschaft.SetValue(Quelle, wert);
        WertGeaendert?.Invoke();
    }

    private void Verbinden()
    {
        // Disconnect first, because Loaded and DataContextChanged can both fire and must never
        // leave two subscriptions or one on an old source.
        Trennen();
        _quelle = Quelle as INotifyPropertyChanged;
        if (_quelle is not null)
        {
            _quelle.PropertyChanged += Geaendert;
        }
        Aktualisieren();
    }

    private void Trennen()
    {
        if (_quelle is not null)
        {
            _quelle.PropertyChanged -= Geaendert;
        }
        _quelle = null;
    }

    /// <summary>
    /// Any property change of the source refreshes this field, not only changes to the bound
    /// property.
    /// </summary>
    private void Geaendert(object? sender, PropertyChangedEventArgs e) => Aktualisieren();

    private void Aktualisieren()
    {
        if (SichtbarWenn != "")
        {
            string[] teile = SichtbarWenn.Split('=', 2);
            // Compares the ToString text. A missing source, property or null value counts as "".
            // Example: "Verwendung=Wegekosten|Heizung" shows the field when Verwendung is either
            // value; without '=' the field stays collapsed.
            string? istWert = Quelle?.GetType().GetProperty(teile[0])?.GetValue(Quelle)?.ToString() ?? "";
            _element.Visibility = teile.Length == 2
                && teile[1].Split('|').Contains(istWert)
                ? Visibility.Visible : Visibility.Collapsed;
        }
        _anzeigen();
    }

    /// <summary>
    /// Gestaltung für ein Eingabefeld, das in einer Liste wie eine Zelle aussehen soll: kein
    /// eigener Rahmen, durchsichtiger Hintergrund.
    /// </summary>
    public static void AlsZelle(Control c)
    {
        c.BorderThickness = new Thickness(0);
        c.Background = Farben.Durchsichtig;
        c.CornerRadius = new CornerRadius(0);
        c.HorizontalAlignment = HorizontalAlignment.Stretch;
        c.VerticalAlignment = VerticalAlignment.Stretch;
        c.MinWidth = 0;
    }

    /// <summary>Gestaltung für eine Schaltfläche in einer Liste, die wie ein Zellknopf aussehen soll.</summary>
    public static void AlsZellknopf(Control c)
    {
        c.Background = Farben.Pinsel("AkzentHell");
        c.BorderBrush = Farben.Pinsel("Rahmen");
        c.BorderThickness = new Thickness(1);
        c.CornerRadius = new CornerRadius(4);
        c.Foreground = Farben.Pinsel("Akzent");
        c.Margin = new Thickness(4, 4, 6, 4);
        c.MinWidth = 0;
        c.VerticalAlignment = VerticalAlignment.Stretch;
    }
}
