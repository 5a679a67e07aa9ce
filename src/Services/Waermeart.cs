/*
 * Heat kinds with explicit values; Keine, zero, is the default.
 */
namespace Nebenkostenabrechnung.Services
{
    public enum Waermeart
    {
        Keine = 0,
        Heizung = 1,
        Warmwasser = 2
    }
}
