/*
 * Checks the statement workflow of the view model: opening a first statement from the starter
 * catalog, carrying a statement into the following year, distributing costs by every allocation
 * key, and the heating calculator. Each test builds its own view model through Beispiel, so no
 * state is shared between tests; the first test's expected dates depend on today's date.
 */
namespace Teldetix.Tests;

public class AbrechnungTests
{
    [Fact]
    public void ErsteAbrechnungMitStartkatalog()
    {
        var vm = Beispiel.Leer();

        vm.NeueAbrechnung();

        var a = vm.Abrechnung!;
        // A new statement on empty data covers the whole previous calendar year, so the expected
        // dates are computed from DateTime.Today rather than fixed.
        Assert.Equal(new DateTime(DateTime.Today.Year - 1, 1, 1), a.Von);
        Assert.Equal(new DateTime(DateTime.Today.Year - 1, 12, 31), a.Bis);
        Assert.Contains(a.Kosten, k => k is { Bezeichnung: "Grundsteuer", Schluessel: Umlageschluessel.Wohnflaeche });
        Assert.Equal(new[] { "Kaltwasser", "Warmwasser", "Heizung/Wärme" }, a.Zaehlerarten.Select(z => z.Name));
        // The third meter type is the heat meter: both the heating settings and the Heizkosten
        // position must point to its Id.
        Assert.Equal(a.Zaehlerarten[2].Id, a.Heizung.HeizungZaehlerId);
        Assert.Equal(a.Zaehlerarten[2].Id, Beispiel.Kosten(a, "Heizkosten").ZaehlerId);
        Assert.Same(a, Assert.Single(vm.Objekt!.Abrechnungen));
        // Writing back the selected statement keeps added meter types in the choice.
        vm.Abrechnung = a;
        a.Zaehlerarten.Add(new Zaehlerart { Name = "Strom" });
        Assert.Equal(a.Zaehlerarten, vm.ZaehlerAuswahl);
    }

    [Fact]
    public void FolgejahrUebernimmtKatalogStaendeUndBestand()
    {
        var vm = Beispiel.Haus();
        var alt = vm.Abrechnung!;
        alt.Titel = "Nebenkostenabrechnung";
        alt.Hinweistext = "Eigener Hinweis";
        var conrad = vm.Objekt!.Mieter.Single(m => m.Name == "Conrad");

        vm.NeueAbrechnung();

        var a = vm.Abrechnung!;
        Assert.Equal(new DateTime(2025, 1, 1), a.Von);
        // Title and note text are copied from the old statement, and the meter types keep the same
        // Ids in the same order.
        Assert.Equal(("Nebenkostenabrechnung", "Eigener Hinweis"), (a.Titel, a.Hinweistext));
        Assert.Equal(alt.Zaehlerarten.Select(z => z.Id), a.Zaehlerarten.Select(z => z.Id));
        Assert.Equal(alt.Kosten.Select(k => (k.Bezeichnung, k.Schluessel)), a.Kosten.Select(k => (k.Bezeichnung, k.Schluessel)));
        // Amounts start at zero in the new year while the old amount moves into Vorjahr, as the
        // 1,000 € Grundsteuer shows.
        Assert.All(a.Kosten, k => Assert.Equal(0m, k.Betrag));
        Assert.Equal(1000m, Beispiel.Kosten(a, "Grundsteuer").Vorjahr);
        // 500 l left at the average price of 2,700 € for 3,000 l.
        Assert.Equal((500m, 450m), (a.Heizung.AnfangsbestandMenge, a.Heizung.AnfangsbestandWert));
        // Brandt moved out in 2024: accounts and readings for the three others.
        Assert.Equal(3, vm.KontenAnsicht.Count);
        Assert.Equal(3, a.Konten.Count);
        // Nine readings are the three remaining tenants times the three meter types.
        Assert.Equal(9, vm.ZaehlerstaendeAnsicht.Count);
        var kalt = a.Zaehlerarten.First(z => z.Name == "Kaltwasser");
        var stand = a.Zaehlerstaende.Single(s => s.MieterId == conrad.Id && s.ZaehlerId == kalt.Id);
        Assert.Equal((40m, 0m), (stand.Anfang, stand.Verbrauch));
        Assert.Equal("2 Conrad, V", stand.MieterAnzeige);
    }

    [Fact]
    public void BerechnenVerteiltNachAllenSchluesseln()
    {
        var vm = Beispiel.Haus();

        vm.Berechnen();

        var e = vm.Ergebnis!;
        decimal Betrag(string mieter, string zeile) => Beispiel.Ergebnis(vm, mieter).Zeilen.Single(z => z.Bezeichnung == zeile).Betrag;
        // Area: 60 of 200 m² all year; 80 m² for 182 of 366 days.
        Assert.Equal(300m, Betrag("Albers", "Grundsteuer"));
        // Albers' 300 € is 1,000 × 60/200, so the Grundsteuer total is 1,000 €; Brandt gets 1,000
        // × 80/200 × 182/366 = 198.91 €, and the 74.59 € Rest is what no tenant carries.
        Assert.Equal(198.91m, Betrag("Brandt", "Grundsteuer"));
        Assert.Equal(74.59m, e.Kontrolle.Single(k => k.Bezeichnung == "Grundsteuer").Rest);
        // Persons: 2 × 366 of 2,107 person-days, 91 of them for the empty flat.
        Assert.Equal(208.45m, Betrag("Albers", "Müllbeseitigung"));
        // Units: one of three for 275 of 366 days.
        Assert.Equal(75.14m, Betrag("Dental", "Kabelanschluss / Antenne"));
        // Consumption: 60 of 150 m³.
        Assert.Equal(360m, Betrag("Albers", "Wasserversorgung"));
        // Area + consumption: 30 % of the heating costs by area, 70 % by the meter.
        Assert.Equal(168.08m, Betrag("Albers", "Heizkosten (30 % Grundkosten)"));
        // The 30 % part is 1,867.50 × 0.3 = 560.25 € × 60/200 = 168.08 €; the 70 % part is
        // 1,307.25 € × 300/1,000 = 392.18 €.
        Assert.Equal(392.18m, Betrag("Albers", "Heizkosten (70 % Verbrauch)"));
        // Positions split by meter readings must hand out everything but rounding cents, so their
        // Rest stays within two cents of zero.
        foreach (var k in e.Kontrolle.Where(k => k.Bezeichnung.Contains("Verbrauch") || k.Bezeichnung == "Wasserversorgung"))
            Assert.InRange(k.Rest, -0.02m, 0.02m);

        var praxis = Beispiel.Ergebnis(vm, "Dental");
        // 275 of 366 days: 225.41 + 156.62 + 75.14 + 180 (30 of 150 m³) + 90.16 + 126.29 + 392.18
        // (300 of 1,000) + 42.10 + 48.42 (5 of 45 m³) = 1,336.32 €; 19 % VAT 253.90 €, less 800 € paid.
        Assert.Equal(1336.32m, praxis.Gesamtkosten);
        // Gross is 1,336.32 + 253.90 = 1,590.22 €; less the 800 € paid this leaves the 790.22 €
        // Saldo.
        Assert.Equal(253.90m, praxis.Umsatzsteuer);
        Assert.Equal(790.22m, praxis.Saldo);
        var conrad = Beispiel.Ergebnis(vm, "Conrad");
        // Conrad's gross is the allocated sum plus 85 €, so no VAT is added for him.
        Assert.Equal(conrad.SummeUmlage + 85m, conrad.Brutto);
        var albers = Beispiel.Ergebnis(vm, "Albers");
        Assert.Equal(albers.Brutto - 1500m, albers.Saldo);
        // A positive Saldo, gross above the 1,500 € paid, is reported as Nachzahlung.
        Assert.Equal("Nachzahlung", albers.Status);
        // 1,898.41 € for 366 days is 157.77 € a month over 365 days, rounded up.
        Assert.Equal(158m, albers.NeueVorauszahlung);
        Assert.Null(Beispiel.Ergebnis(vm, "Brandt").NeueVorauszahlung);

        var de = new System.Globalization.CultureInfo("de-DE");
        // The summary is compared with de-DE N2 formatting, and the credit figure is the negated
        // sum of all negative balances.
        Assert.StartsWith($"Gesamtkosten {e.Kontrolle.Sum(k => k.Gesamt).ToString("N2", de)} € · auf Mieter verteilt {e.Kontrolle.Sum(k => k.Verteilt).ToString("N2", de)} €", vm.ErgebnisZusammenfassung);
        Assert.Contains($"Guthaben {(-e.Mieter.Where(m => m.Saldo < 0).Sum(m => m.Saldo)).ToString("N2", de)} €", vm.ErgebnisZusammenfassung);
        // After calculating, the first tenant's result is selected.
        Assert.Same(e.Mieter[0], vm.ErgebnisAuswahl);
    }

    [Fact]
    public void HeizkostenRechnerUndUebernahme()
    {
        var vm = Beispiel.Haus();
        var h = vm.Abrechnung!.Heizung;

        // Haus() took the calculator over: 2,550 € less the landlord's 30 % of 200 € CO₂ costs.
        Assert.Equal(1867.50m, Beispiel.Kosten(vm.Abrechnung, "Heizkosten").Betrag);
        // 2,550 € less the 60 € landlord CO₂ share is 2,490 €, split 25 % to hot water (622.50 €)
        // and 75 % to heating (1,867.50 €).
        Assert.Equal(622.50m, Beispiel.Kosten(vm.Abrechnung, "Warmwasserkosten").Betrag);
        Assert.Contains("ohne den Vermieteranteil an den CO₂-Kosten (60,00 €)", vm.Status);
        Assert.Equal((2550m, 60m, 0.25m), (vm.HeizErgebnis!.Gesamtkosten, vm.HeizErgebnis.Co2Vermieter, vm.HeizErgebnis.WarmwasserAnteil));

        vm.BrennstoffGewaehlt("Fernwärme");
        // Choosing a fuel sets unit, heating value and Waermelieferung together: Fernwärme in kWh
        // with 1, Erdgas L in m³ with 9.
        Assert.Equal(("kWh", 1m, true), (h.Mengeneinheit, h.Heizwert, h.Waermelieferung));
        vm.BrennstoffGewaehlt("Erdgas L");
        Assert.Equal(("m³", 9m, false), (h.Mengeneinheit, h.Heizwert, h.Waermelieferung));
    }
}
