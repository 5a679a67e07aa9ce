/*
 * Allocation keys with fixed integer values, including combined area and consumption.
 */
namespace Nebenkostenabrechnung.Models
{
    public enum Umlageschluessel
    {
        Wohnflaeche = 0,
        Einheiten = 1,
        Personen = 2,
        Verbrauch = 3,
        FlaecheUndVerbrauch = 4
    }
}
