using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Nebenkostenabrechnung;

/// <summary>
/// Basis des Hauptmodells und aller Datenklassen: meldet geänderte Eigenschaften an die Oberfläche.
/// </summary>
public abstract class Bindable : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Stores a changed value and raises PropertyChanged for the calling property. An equal value
    /// is not stored, raises nothing and returns false.
    /// </summary>
    protected bool Set<T>(ref T feld, T wert, [CallerMemberName] string? name = null)
    {
        if (EqualityComparer<T>.Default.Equals(feld, wert)) return false;
        feld = wert;
        OnPropertyChanged(name);
        return true;
    }

    /// <summary>Meldet eine Eigenschaft als geändert, etwa einen abgeleiteten Wert.</summary>
    protected void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
