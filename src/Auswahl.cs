namespace Nebenkostenabrechnung
{
    // ── Auswahl-Wrapper (generisch) ──────────────────────────────────────

    /// <summary>
    /// Generischer Wrapper aus Wert und Anzeigetext.
    /// </summary>
    public record Auswahl<T>(T Wert, string Text);
}
