/*
 * Value converters for one-way XAML bindings: numbers formatted in German style, visibility from a
 * null check, and a brush chosen by balance kind; ConvertBack always returns UnsetValue.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace Nebenkostenabrechnung;

public class ZahlText : IValueConverter
{
    static readonly System.Globalization.CultureInfo De = System.Globalization.CultureInfo.GetCultureInfo("de-DE");
    public object Convert(object value, Type targetType, object? parameter, string language)
    {
        // The parameter holds a format and an optional suffix split at the first space, e.g.
        // 1234.5 with "N2 €" gives "1.234,50 €"; without a parameter N2 is used.
        string f = parameter as string ?? "N2";
        int leer = f.IndexOf(' ');
        string format = leer < 0 ? f : f[..leer];
        string nachsatz = leer < 0 ? "" : f[leer..];
        // Values that are not IFormattable fall back to ToString, and null becomes an empty
        // string.
        return value is IFormattable zahl ? zahl.ToString(format, De) + nachsatz : value?.ToString() ?? "";
    }
    public object ConvertBack(object value, Type targetType, object? parameter, string language) => DependencyProperty.UnsetValue;
}

public class NichtNull : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, string language)
    {
        bool vorhanden = value is not null;
        // The "invert" parameter shows the element only when the value is null.
        if (parameter is string p && p == "invert") vorhanden = !vorhanden;
        return vorhanden ? Visibility.Visible : Visibility.Collapsed;
    }
    public object ConvertBack(object value, Type targetType, object? parameter, string language) => DependencyProperty.UnsetValue;
}

public class SaldoFarbe : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, string language)
        => (value as string) switch { "Guthaben" => Farben.Pinsel("Guthaben"), "Nachzahlung" => Farben.Pinsel("Nachzahlung"), _ => Farben.Pinsel("Text") };
    public object ConvertBack(object value, Type targetType, object? parameter, string language) => DependencyProperty.UnsetValue;
}
