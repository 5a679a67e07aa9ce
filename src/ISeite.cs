/*
 * Single-member contract: implementers provide a parameterless, result-free Aktualisieren.
 */
namespace Nebenkostenabrechnung
{
    public interface ISeite
    {
        void Aktualisieren();
    }
}
