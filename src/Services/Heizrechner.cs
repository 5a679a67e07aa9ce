using Nebenkostenabrechnung.Models;

namespace Nebenkostenabrechnung.Services;

/// <summary>Ergebnis der Heizkostenberechnung (alle Beträge in Euro, Wärme/Menge in kWh).</summary>
public record HeizkostenErgebnis(
    decimal Liefermenge, decimal Lieferwert, decimal Durchschnittspreis,
    decimal Verbrauchsmenge, decimal Brennstoffkosten, decimal Nebenkosten, decimal Gesamtkosten,
    decimal WarmwasserEnergieKwh, decimal WarmwasserBrennstoff, decimal WarmwasserAnteil,
    decimal Warmwasserkosten, decimal Heizkosten,
    decimal Co2Kosten = 0, decimal Co2Menge = 0, decimal Co2Flaeche = 0, decimal Co2JeQm = 0,
    decimal Co2VermieterAnteil = 0, decimal Co2Vermieter = 0, decimal Co2Mieter = 0,
    decimal EnergieKwh = 0, string WarmwasserGrundlage = "")
{
    /// <summary>Warmwasser wurde nicht per Wärmezähler gemessen, sondern berechnet oder pauschal geschätzt.</summary>
    public bool WarmwasserNichtGemessen => WarmwasserGrundlage.Length > 0 && !WarmwasserGrundlage.StartsWith("gemessen");

    /// <summary>Umlagefähige Kosten: Gesamtkosten abzüglich des CO₂-Vermieteranteils.</summary>
    public decimal Umlagefaehig => Gesamtkosten - Co2Vermieter;
}

/// <summary>
/// Berechnung des Anteils Heizkosten in der Nebenkostenabrechnung.
/// </summary>
public static class Heizrechner
{
    /// <summary>CO₂-Vermieteranteil, gestaffelt nach kg CO₂ je m² und Jahr.</summary>
    public static decimal Co2VermieterAnteil(decimal kgJeQmJahr)
    {
        // Each lower bound falls into the higher tier, so exactly 12 kg gives 0.10.
        if (kgJeQmJahr < 12m) return 0m;
        if (kgJeQmJahr < 17m) return 0.10m;
        if (kgJeQmJahr < 22m) return 0.20m;
        if (kgJeQmJahr < 27m) return 0.30m;
        if (kgJeQmJahr < 32m) return 0.40m;
        if (kgJeQmJahr < 37m) return 0.50m;
        if (kgJeQmJahr < 42m) return 0.60m;
        if (kgJeQmJahr < 47m) return 0.70m;
        if (kgJeQmJahr < 52m) return 0.80m;
        return 0.95m;
    }

    /// <summary>Bezugsfläche für die CO₂-Staffel (ohne Garagen/Stellplätze, sofern keine eigene Fläche angegeben ist).</summary>
    public static decimal Co2Flaeche(Objekt objekt, Heizkostenrechner h)
        => h.Co2Flaeche > 0 ? h.Co2Flaeche : objekt.Einheiten.Where(e => e.Art != "Garage/Stellplatz").Sum(e => e.Flaeche);

    /// <summary>Wohnfläche ohne Garagen/Stellplätze (für die Warmwasser-Pauschale).</summary>
    public static decimal Warmwasserflaeche(Objekt objekt) => objekt.Einheiten.Where(e => e.Art != "Garage/Stellplatz").Sum(e => e.Flaeche);

    public static HeizkostenErgebnis Berechne(Heizkostenrechner h, decimal flaeche = 0m, int tage = 365, decimal wohnflaeche = 0m)
    {
        decimal liefermenge = h.Lieferungen.Sum(l => l.Menge);
        decimal lieferwert = h.Lieferungen.Sum(l => l.Betrag);
        decimal bestand = h.AnfangsbestandMenge + liefermenge;
        // Weighted average price over opening stock plus deliveries. For example, 1000 l worth 800
        // € plus 2000 l for 1900 € gives 2700 / 3000 = 0.90 €/l. With no stock at all the price is
        // 0 rather than a division by zero.
        decimal preis = bestand > 0 ? (h.AnfangsbestandWert + lieferwert) / bestand : 0m;
        decimal verbrauch = bestand - h.EndbestandMenge;
        decimal brennstoff = Rechner.R2(verbrauch * preis);
        decimal nebenkosten = h.Nebenkosten.Sum(n => n.Betrag);
        decimal gesamt = brennstoff + nebenkosten;

        // CO₂-Kosten: Vermieteranteil gestaffelt nach kg/m² und Jahr
        decimal co2 = h.Co2Entfaellt ? 0m : Math.Max(0, h.Co2Kosten);
        decimal co2JeQm = 0, co2Anteil = 0;
        if (co2 > 0)
        {
            if (flaeche > 0 && tage > 0 && h.Co2Menge > 0)
                co2JeQm = h.Co2Menge / flaeche * (tage >= 365 ? 1m : 365m / tage);
            co2Anteil = h.Co2Nichtwohngebaeude ? 0.5m : (co2JeQm > 0 ? Co2VermieterAnteil(co2JeQm) : 0m);
        }
        decimal co2VomVermieter = Rechner.R2(co2 * co2Anteil);
        // The landlord's CO₂ share is removed before the hot-water split, so neither hot water nor
        // heating carries it.
        decimal umlagefaehig = gesamt - co2VomVermieter;

        // Warmwasser: gemessene Wärme bzw. aus der Warmwassermenge (2,5 × Menge × (Temperatur − 10)) oder pauschal je m².
        // Bei Wärmelieferung wird der berechnete Wert durch 1,15 geteilt.
        decimal wwKwh = 0, wwBrennstoff = 0, wwAnteil = 0;
        string wwGrundlage = "";
        if (h.WarmwasserZentral && h.Heizwert > 0)
        {
            // This text must start with "gemessen", because WarmwasserNichtGemessen tests that
            // prefix.
            if (h.WarmwasserWaermeKwh > 0) { wwKwh = h.WarmwasserWaermeKwh; wwGrundlage = "gemessen (Wärmezähler)"; }
            else
            {
                if (h.WarmwasserMenge > 0) { wwKwh = 2.5m * h.WarmwasserMenge * (h.WarmwasserTemperatur - 10m); wwGrundlage = "berechnet aus der Warmwassermenge"; }
                else if (h.WarmwasserPauschal && wohnflaeche > 0 && tage > 0) { wwKwh = 32m * wohnflaeche * (tage >= 365 ? 1m : (decimal)tage / 365); wwGrundlage = "Pauschale 32 kWh/m²"; }
                // Only calculated values are divided; metered heat is used as is.
                if (wwKwh > 0 && h.Waermelieferung) { wwKwh /= 1.15m; wwGrundlage += ", ÷ 1,15 (Wärmelieferung)"; }
            }
            wwBrennstoff = wwKwh / h.Heizwert;
            // The clamp keeps hot water between 0 and the whole cost. Zero or negative consumption
            // yields no hot-water share.
            wwAnteil = verbrauch > 0 ? Math.Clamp(wwBrennstoff / verbrauch, 0m, 1m) : 0m;
        }
        // Only the hot-water part is rounded. Heating takes the remainder, so both always add up
        // exactly to umlagefaehig.
        decimal vomWarmwasser = Rechner.R2(umlagefaehig * wwAnteil);
        decimal vomHeizen = umlagefaehig - vomWarmwasser;

        decimal energieKwh = Math.Max(0, verbrauch) * Math.Max(0, h.Heizwert);

        return new HeizkostenErgebnis(liefermenge, lieferwert, preis, verbrauch, brennstoff,
            nebenkosten, gesamt, wwKwh, wwBrennstoff, wwAnteil, vomWarmwasser, vomHeizen,
            co2, co2 > 0 ? h.Co2Menge : 0, co2 > 0 ? flaeche : 0, co2JeQm, co2Anteil,
            co2VomVermieter, co2 - co2VomVermieter, energieKwh, wwGrundlage);
    }

    /// <summary>Typische Heizwerte je Brennstoff (z. B. für den Warmwasser-Anteil, wenn kein Wert bekannt). (Name, Einheit, kWh je Einheit.)</summary>
    public static readonly (string Name, string Einheit, decimal Heizwert)[] Brennstoffe =
    {
        ("Heizöl", "l", 10m),
        ("Erdgas H", "m³", 10m),
        ("Erdgas L", "m³", 9m),
        // Gasversorger rechnen oft direkt in kWh um — auf der Rechnung steht kWh, der Heizwert ist schon eingerechnet.
        ("Erdgas (kWh laut Rechnung, Brennwert)", "kWh", 1m / 1.11m),
        ("Flüssiggas", "kg", 13m),
        ("Koks", "kg", 8m),
        ("Braunkohle", "kg", 5.5m),
        ("Steinkohle", "kg", 8m),
        ("Holzpellets", "kg", 5m),
        ("Brennholz (lufttrocken)", "kg", 4.1m),
        ("Fernwärme", "kWh", 1m),
        ("Strom (Wärmepumpe)", "kWh", 1m),
    };
}
