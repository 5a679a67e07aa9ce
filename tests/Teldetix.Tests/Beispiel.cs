using System.Runtime.CompilerServices;

// Settings are one per process (Einstellungen.Aktuell), so the tests run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Teldetix.Tests;

/// <summary>Ein kleines Haus für die Tests, angelegt über das Hauptmodell wie im Fenster.</summary>
internal static class Beispiel
{
    /// <summary>Settings and logs go to a folder of the test run, not into the user's.</summary>
    [ModuleInitializer]
    internal static void Vorbereiten() =>
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Ordner());

    public static string Ordner()
    {
        var ordner = Path.Combine(Path.GetTempPath(), "teldetix-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(ordner);
        return ordner;
    }

    /// <summary>Ein Hauptmodell mit leerer, neuer Datei in einem eigenen Ordner und einem Objekt.</summary>
    public static MainViewModel Leer()
    {
        var vm = new MainViewModel();
        vm.Laden(Path.Combine(Ordner(), "daten.json"));
        vm.NeuesObjekt();
        return vm;
    }

    public static Einheit Einheit(MainViewModel vm, string nummer, decimal flaeche, string lage = "", string art = "Wohnung")
    {
        var e = new Einheit { Nummer = nummer, Flaeche = flaeche, Lage = lage, Art = art };
        vm.Objekt!.Einheiten.Add(e);
        return e;
    }

    public static Mieter Mieter(MainViewModel vm, Einheit e, string name, string einzug, string? auszug = null, int personen = 1, string anrede = "Frau")
    {
        var m = vm.MieterNeu()!;
        m.EinheitId = e.Id; m.Name = name; m.Vorname = "V"; m.Anrede = anrede; m.Personen = personen;
        m.Einzug = DateTime.Parse(einzug);
        m.Auszug = auszug == null ? null : DateTime.Parse(auszug);
        return m;
    }

    /// <summary>
    /// Musterstraße 1 with three flats (60, 80, 60 m²), four tenancies in 2024: Albers all year
    /// (2 persons), Brandt until 30.06., Conrad from 01.07. (3 persons), the dental practice from
    /// 01.04. with 19 % VAT (flat 3 empty for 91 days). Costs by area, persons, units, water and
    /// heating, readings and advances for all, one individual cost.
    /// </summary>
    public static MainViewModel Haus()
    {
        var vm = Leer();
        var o = vm.Objekt!;
        o.Name = "Musterstraße 1"; o.Strasse = "Musterstraße 1"; o.Plz = "12345"; o.Ort = "Musterstadt";
        vm.Verwalter.Firma = "Hausverwaltung Muster"; vm.Verwalter.Iban = "DE02120300000000202051";
        var e1 = Einheit(vm, "1", 60, "EG");
        var e2 = Einheit(vm, "2", 80, "1. OG");
        var e3 = Einheit(vm, "3", 60, "2. OG");
        var albers = Mieter(vm, e1, "Albers", "2020-01-01", personen: 2, anrede: "Herr");
        var brandt = Mieter(vm, e2, "Brandt", "2019-05-01", "2024-06-30");
        var conrad = Mieter(vm, e2, "Conrad", "2024-07-01", personen: 3);
        var praxis = Mieter(vm, e3, "", "2024-04-01", personen: 2, anrede: "Firma");
        praxis.Firma = "Dental GmbH"; praxis.Vorname = ""; praxis.UmsatzsteuerProzent = 19;

        vm.Abrechnung = MainViewModel.AbrechnungAnlegen(o, 2024);
        var a = vm.Abrechnung;
        a.EnergieHinweise = "Steuern und Abgaben: 120,00 €.";
        Kosten(a, "Grundsteuer").Betrag = 1000;
        Kosten(a, "Müllbeseitigung").Betrag = 600;
        Kosten(a, "Kabelanschluss / Antenne").Betrag = 300;
        Kosten(a, "Wasserversorgung").Betrag = 900;
        Kosten(a, "Gartenpflege").Betrag = 400;
        Kosten(a, "Gartenpflege").LohnanteilProzent = 80;

        var h = a.Heizung;
        h.AnfangsbestandMenge = 1000; h.AnfangsbestandWert = 800; h.EndbestandMenge = 500;
        h.Lieferungen.Add(new Lieferung { Datum = new DateTime(2024, 10, 1), Menge = 2000, Betrag = 1900 });
        h.Nebenkosten[1].Betrag = 300;
        h.WarmwasserMenge = 50;
        h.Co2Kosten = 200; h.Co2Menge = 5000; h.Vergleichswert = 120;
        vm.HeizkostenUebernehmen();

        vm.AbrechnungSynchronisieren();
        Stand(vm, albers, "Kaltwasser", 100, 160);
        Stand(vm, brandt, "Kaltwasser", 50, 70);
        Stand(vm, conrad, "Kaltwasser", 0, 40);
        Stand(vm, praxis, "Kaltwasser", 10, 40);
        Stand(vm, albers, "Heizung/Wärme", 0, 300);
        Stand(vm, brandt, "Heizung/Wärme", 0, 200);
        Stand(vm, conrad, "Heizung/Wärme", 0, 200);
        Stand(vm, praxis, "Heizung/Wärme", 0, 300);
        Stand(vm, albers, "Warmwasser", 0, 20);
        Stand(vm, brandt, "Warmwasser", 0, 10);
        Stand(vm, conrad, "Warmwasser", 0, 10);
        Stand(vm, praxis, "Warmwasser", 0, 5);
        foreach (var (m, betrag) in new[] { (albers, 1500m), (brandt, 500m), (conrad, 900m), (praxis, 800m) })
            a.Konten.First(k => k.MieterId == m.Id).Vorauszahlungen = betrag;
        a.Einzelkosten.Add(new Einzelkosten { MieterId = conrad.Id, Bezeichnung = "Schlüsseldienst", Betrag = 85 });
        return vm;
    }

    public static Kostenposition Kosten(Abrechnung a, string name) => a.Kosten.First(k => k.Bezeichnung == name);

    public static void Stand(MainViewModel vm, Mieter m, string zaehler, decimal anfang, decimal ende)
    {
        var z = vm.Abrechnung!.Zaehlerarten.First(x => x.Name == zaehler);
        var s = vm.Abrechnung.Zaehlerstaende.First(x => x.MieterId == m.Id && x.ZaehlerId == z.Id);
        s.Anfang = anfang; s.Ende = ende;
    }

    public static MieterErgebnis Ergebnis(MainViewModel vm, string name) =>
        vm.Ergebnis!.Mieter.First(m => m.Mieter.Anzeige.StartsWith(name));
}
