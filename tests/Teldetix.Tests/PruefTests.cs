/*
 * Checks the warnings of the calculation and the rules of the heating cost calculator. Warnings
 * come from Rechner.Berechne with a fixed current date, so deadline checks do not depend on the
 * day the tests run. Most cases change one detail of the sample house and look for the matching
 * message. The CO2 and hot-water cases call Heizrechner.Berechne directly with prepared
 * Heizkostenrechner values.
 */
namespace Teldetix.Tests;

/// <summary>Die Prüfliste und die Regeln hinter Berechnung und Heizkosten-Rechner.</summary>
public class PruefTests
{
    private static List<string> Warnungen(MainViewModel vm, string heute) =>
        Rechner.Berechne(vm.Objekt!, vm.Abrechnung!, DateTime.Parse(heute)).Warnungen;

    [Fact]
    public void Abrechnungsfrist()
    {
        var vm = Beispiel.Haus();

        // The deadline here is 31.12.2025, and the warning starts 60 days before it. 1 November is
        // 60 days out and warns, while 31 October is 61 days out and stays silent. On the last day
        // the message reads heute, and after it the deadline has passed.
        Assert.Contains(Warnungen(vm, "2026-01-01"), w => w.StartsWith("Abrechnungsfrist abgelaufen: Die Abrechnung hätte den Mietern bis 31.12.2025"));
        Assert.Contains(Warnungen(vm, "2025-11-01"), w => w.Contains("(noch 60 Tage, § 556 Abs. 3 BGB)"));
        Assert.Contains(Warnungen(vm, "2025-12-31"), w => w.Contains("(heute, § 556 Abs. 3 BGB)"));
        Assert.DoesNotContain(Warnungen(vm, "2025-10-31"), w => w.StartsWith("Abrechnungsfrist"));
        // A letter dated after the deadline is flagged even when today is well before it.
        vm.Abrechnung!.Datum = new DateTime(2026, 1, 15);
        Assert.Contains(Warnungen(vm, "2025-06-01"), w => w.StartsWith("Das Datum des Schreibens (15.01.2026) liegt nach dem Ende der Abrechnungsfrist"));
    }

    [Fact]
    public void FehlendeAngaben()
    {
        var vm = Beispiel.Haus();
        var o = vm.Objekt!;
        o.Mieter.Single(m => m.Name == "Albers").PersonenUnklar = true;
        Beispiel.Einheit(vm, "4", 0, art: "Garage/Stellplatz");
        var conrad = o.Mieter.Single(m => m.Name == "Conrad");
        // Zeroing both readings leaves this tenant with no consumption on the cold water meter.
        foreach (var s in vm.Abrechnung!.Zaehlerstaende.Where(s => s.MieterId == conrad.Id)) s.Anfang = s.Ende = 0;
        vm.Abrechnung.Konten.Single(k => k.MieterId == conrad.Id).Vorauszahlungen = 0;
        o.Mieter.Single(m => m.Name == "Brandt").Anrede = "";

        var w = Warnungen(vm, "2025-03-01");

        Assert.Contains("Personenzahl ungeklärt (1 angenommen) bei 1 Mieter: 1 Albers, V.", w);
        Assert.Contains("Einheiten ohne Fläche: 4 – sie zahlen nichts bei Umlage nach Fläche.", w);
        Assert.Contains("Keine Zählerstände „Kaltwasser“ bei 1 Mieter: 2 Conrad, V.", w);
        Assert.Contains("Keine Vorauszahlungen erfasst bei 1 Mieter: 2 Conrad, V.", w);
        Assert.Contains(w, x => x.StartsWith("Anrede fehlt bei 1 Mieter") && x.EndsWith(": 2 Brandt, V."));
        Assert.Contains(w, x => x.StartsWith("Leerstand bei „Heizung/Wärme“: 3 (2. OG) (91 Tage)."));
    }

    [Fact]
    public void UeberschneidungUndMieterOhneEinheit()
    {
        var vm = Beispiel.Haus();
        var o = vm.Objekt!;
        // The previous tenant of unit 2 moves out on 30.06.2024, so a move-in on the same day
        // shares that day with it.
        o.Mieter.Single(m => m.Name == "Conrad").Einzug = new DateTime(2024, 6, 30);
        // MieterNeu leaves the unit unset, which causes the second warning.
        var ohne = vm.MieterNeu()!;
        ohne.Name = "Ohne"; ohne.Einzug = new DateTime(2024, 1, 1);

        var w = Warnungen(vm, "2025-03-01");

        Assert.Contains("Einheit 2 (1. OG): Mietzeiten von „Brandt, V“ und „Conrad, V“ überschneiden sich.", w);
        Assert.Contains("Mieter „Ohne“ ist keiner Wohneinheit zugeordnet.", w);
    }

    [Fact]
    public void SprungGegenueberDemVorjahr()
    {
        var vm = Beispiel.Haus();
        // The previous year's statement is never assigned to the model, yet the warning finds it,
        // so AbrechnungAnlegen ties it to the object.
        var vorjahr = MainViewModel.AbrechnungAnlegen(vm.Objekt!, 2023);
        Beispiel.Kosten(vorjahr, "Grundsteuer").Betrag = 700;
        Beispiel.Kosten(vorjahr, "Müllbeseitigung").Betrag = 500;

        var w = Warnungen(vm, "2025-03-01");

        // 1,000 against 700 is a rise of 42.86 %, shown rounded as +43 %. The waste costs raise no
        // such warning.
        Assert.Contains("„Grundsteuer“: 1.000,00 € statt 700,00 € im Vorjahr (+43%) – Betrag prüfen.", w);
        Assert.DoesNotContain(w, x => x.StartsWith("„Müllbeseitigung“"));
    }

    [Fact]
    public void UmsatzsteuerMieter()
    {
        var vm = Beispiel.Haus();
        Assert.Contains(Warnungen(vm, "2025-03-01"), w => w.StartsWith("Umsatzsteuer bei 1 Mieter (3 Dental GmbH), aber bei keiner Kostenart"));

        // With the input tax entered, the VAT tenant's share is taken net; others pay gross.
        Beispiel.Kosten(vm.Abrechnung!, "Grundsteuer").VorsteuerProzent = 19;
        vm.Berechnen();

        // Input tax on a single cost type is enough to clear the VAT warning.
        Assert.DoesNotContain(vm.Ergebnis!.Warnungen, w => w.StartsWith("Umsatzsteuer bei"));
        var zeile = Beispiel.Ergebnis(vm, "Dental").Zeilen.Single(z => z.Bezeichnung == "Grundsteuer");
        Assert.Equal((189.42m, true), (zeile.Betrag, zeile.Berechnung.EndsWith(" · netto")));
        Assert.Equal(300m, Beispiel.Ergebnis(vm, "Albers").Zeilen.Single(z => z.Bezeichnung == "Grundsteuer").Betrag);
    }

    [Fact]
    public void Co2Stufen()
    {
        // Each step starts at its lower bound: 12 gives 10 %, 17 gives 20 %, 51.99 still gives 80
        // %, and 52 gives 95 %.
        Assert.Equal(new[] { 0m, 0.10m, 0.10m, 0.20m, 0.80m, 0.95m },
            new[] { 11.99m, 12m, 16.99m, 17m, 51.99m, 52m }.Select(Heizrechner.Co2VermieterAnteil));

        var h = new Heizkostenrechner { AnfangsbestandMenge = 1000, AnfangsbestandWert = 1000, Co2Kosten = 100, Co2Menge = 2000 };
        // 2,000 kg on 100 m² in 182 days count as 40.11 kg a year: 60 % for the landlord.
        var halbesJahr = Heizrechner.Berechne(h, 100, 182);
        Assert.Equal((40.11m, 0.6m, 60m), (Math.Round(halbesJahr.Co2JeQm, 2), halbesJahr.Co2VermieterAnteil, halbesJahr.Co2Vermieter));
        // A non-residential building splits the cost half and half instead of using the step
        // table.
        h.Co2Nichtwohngebaeude = true;
        Assert.Equal((0.5m, 50m), (Heizrechner.Berechne(h, 100).Co2VermieterAnteil, Heizrechner.Berechne(h, 100).Co2Mieter));
        h.Co2Entfaellt = true;
        Assert.Equal(0m, Heizrechner.Berechne(h, 100).Co2Vermieter);
    }

    [Fact]
    public void Warmwasseranteil()
    {
        // 10,000 l of oil at 10 kWh each, 1 € a litre.
        var h = new Heizkostenrechner { AnfangsbestandMenge = 10000, AnfangsbestandWert = 10000, WarmwasserWaermeKwh = 20000, WarmwasserMenge = 100 };
        // The heat meter's 20,000 kWh are 20 % of the 100,000 kWh of oil, so 2,000 of the 10,000 €
        // go to hot water.
        var gemessen = Heizrechner.Berechne(h);
        Assert.Equal((20000m, 2000m, "gemessen (Wärmezähler)", false), (gemessen.WarmwasserEnergieKwh, gemessen.Warmwasserkosten, gemessen.WarmwasserGrundlage, gemessen.WarmwasserNichtGemessen));

        h.WarmwasserWaermeKwh = 0;
        // 2.5 × 100 m³ × (60 − 10) K.
        Assert.Equal(12500m, Heizrechner.Berechne(h).WarmwasserEnergieKwh);
        // Wärmelieferung divides the derived energy by 1.15. The comparison rounds to six places
        // because the quotient does not end.
        h.Waermelieferung = true;
        var geteilt = Heizrechner.Berechne(h);
        Assert.Equal((Math.Round(12500m / 1.15m, 6), "berechnet aus der Warmwassermenge, ÷ 1,15 (Wärmelieferung)"), (Math.Round(geteilt.WarmwasserEnergieKwh, 6), geteilt.WarmwasserGrundlage));

        h.WarmwasserMenge = 0; h.Waermelieferung = false; h.WarmwasserPauschal = true;
        // With no volume either, the flat rate applies: 32 kWh × 150 m² = 4,800 kWh, which is 4.8
        // % of the oil, so 480 €. Heating keeps the other 9,520 €.
        var pauschal = Heizrechner.Berechne(h, 0, 365, 150);
        Assert.Equal((4800m, 480m, "Pauschale 32 kWh/m²"), (pauschal.WarmwasserEnergieKwh, pauschal.Warmwasserkosten, pauschal.WarmwasserGrundlage));
        Assert.Equal(10000m - 480m, pauschal.Heizkosten);
    }

    [Fact]
    public void UngueltigerZeitraum()
    {
        var vm = Beispiel.Haus();
        // An end date before the start stops the calculation with this single warning and no
        // tenant results.
        vm.Abrechnung!.Bis = new DateTime(2023, 12, 31);

        vm.Berechnen();

        Assert.Equal(new[] { "Der Abrechnungszeitraum ist ungültig (Ende liegt vor dem Beginn)." }, vm.Ergebnis!.Warnungen);
        Assert.Empty(vm.Ergebnis.Mieter);
    }
}
