using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace Nebenkostenabrechnung
{
    // ── AbweichungFarbe (IValueConverter) ────────────────────────────────

    /// <summary>
    /// Wandelt einen Differenz-Wert in eine Farbe um:
    ///   |Diff| > 0.25 → Kupfer  (auffällig)
    ///   sonst        → TextGrau (neutral)
    /// </summary>
    public class AbweichungFarbe : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Only decimal values are checked, so a double, an int or null always gets TextGrau.
            // The comparison is strict: a difference of exactly 0.25 or -0.25 stays neutral, while
            // -0.30 turns Kupfer.
            if (value is decimal d && Math.Abs(d) > 0.25m)
                return Farben.Pinsel("Kupfer");
            return Farben.Pinsel("TextGrau");
        }
        /// <summary>
        /// Returning UnsetValue makes a two-way binding leave its source unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => DependencyProperty.UnsetValue;
    }

    // ── WarnHintergrund (IValueConverter) ────────────────────────────────

    /// <summary>
    /// Wandelt einen bool-Wert in eine Hintergrundfarbe um:
    ///   true  → WarnFlaeche
    ///   false → transparent
    /// </summary>
    public class WarnHintergrund : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null or any non-bool value gives a transparent background, just like false.
            return value is true ? Farben.Pinsel("WarnFlaeche") : Farben.Durchsichtig;
        }
        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => DependencyProperty.UnsetValue;
    }

    // ── AlsText (IValueConverter) ────────────────────────────────────────

    /// <summary>
    /// Gibt Object.ToString() zurück, bei null einen leeren String.
    /// </summary>
    public class AlsText : IValueConverter
    {
        /// <summary>
        /// Null becomes an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
            => value?.ToString() ?? "";
        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => DependencyProperty.UnsetValue;
    }
}
