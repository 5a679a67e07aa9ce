/*
 * Tests the Excel side: the overview export read back cell by cell, and the import of unit and
 * tenant lists with preview, repeat runs, Soll counting, duplicate lists and address splitting.
 * Input workbooks are built on the fly by Mappe in a folder from Beispiel.Ordner, so each test
 * controls every cell it reads. Export checks find columns by header text and rows by their label,
 * so they do not rely on fixed positions.
 */
using ClosedXML.Excel;

namespace Teldetix.Tests;

public class ExcelTests
{
    [Fact]
    public void UebersichtJeMieterUndKontrolle()
    {
        var vm = Beispiel.Haus();
        vm.Berechnen();

        var datei = vm.ExcelUebersichtErzeugen();

        Assert.Equal(Path.Combine(vm.PdfOrdner, "Betriebskostenabrechnung 2024 - Musterstraße 1 - Übersicht.xlsx"), datei);
        using var mappe = new XLWorkbook(datei);
        var blatt = mappe.Worksheet(1);
        var kopf = blatt.Row(3).CellsUsed().Select(c => c.GetString()).ToList();
        // Maps a header title to its 1-based column; an unknown title gives IndexOf −1 and thus
        // column 0.
        int Spalte(string name) => kopf.IndexOf(name) + 1;
        foreach (var m in vm.Ergebnis!.Mieter)
        {
            // Tenant rows are found by the MieterAnzeige text in column B.
            var zeile = blatt.RowsUsed().First(r => r.Cell(2).GetString() == m.MieterAnzeige);
            Assert.Equal(m.EinheitAnzeige, zeile.Cell(1).GetString());
            foreach (var z in m.Zeilen) Assert.Equal(z.Betrag, zeile.Cell(Spalte(z.Bezeichnung)).GetValue<decimal>());
            Assert.Equal(m.Saldo, zeile.Cell(Spalte("Saldo")).GetValue<decimal>());
            Assert.Equal(m.Status, zeile.Cell(Spalte("Status")).GetString());
        }
        var summe = blatt.RowsUsed().First(r => r.Cell(1).GetString() == "Summe");
        Assert.Equal(vm.Ergebnis.Mieter.Sum(m => m.Brutto), summe.Cell(Spalte("Brutto")).GetValue<decimal>());
        foreach (var k in vm.Ergebnis.Kontrolle)
        {
            // Last is used because the check table comes below the tenant rows, so its row is the
            // lowest with this label in column A.
            var zeile = blatt.RowsUsed().Last(r => r.Cell(1).GetString() == k.Bezeichnung);
            Assert.Equal(new[] { k.Gesamt, k.Verteilt, k.Rest }, new[] { 2, 3, 4 }.Select(s => zeile.Cell(s).GetValue<decimal>()));
        }
        // Row 4 is the first tenant row; stripping the thousands part leaves the two-decimal
        // format to compare.
        Assert.Equal("0.00", blatt.Cell(4, Spalte("Saldo")).Style.NumberFormat.Format.Replace("#,##", ""));
    }

    private static readonly string[] Monate = { "Jan", "Feb", "März", "April", "Mai", "Juni", "Juli", "Aug", "Sept", "Okt", "Nov", "Dez" };

    /// <summary>Eine Mappe mit einem Blatt; die erste Zeile steht in A1.</summary>
    private static string Mappe(string ordner, string name, string blattname, params object?[][] zeilen)
    {
        using var mappe = new XLWorkbook();
        var blatt = mappe.Worksheets.Add(blattname);
        // Null becomes a blank cell, strings stay text and every other value is stored as a
        // double, so ints and decimals both arrive as numbers while "72.5" stays text.
        for (var z = 0; z < zeilen.Length; z++)
            for (var s = 0; s < zeilen[z].Length; s++)
                blatt.Cell(z + 1, s + 1).Value = zeilen[z][s] switch { null => Blank.Value, string t => t, var w => Convert.ToDouble(w) };
        var datei = Path.Combine(ordner, name);
        mappe.SaveAs(datei);
        return datei;
    }

    /// <summary>Wohnungsliste und Mieterliste 2024 mit Monatsspalten für den Musterweg 5.</summary>
    private static List<string> Listen(string ordner) =>
    [
        Mappe(ordner, "Wohnungen.xlsx", "Wohnungen",
            ["Liegenschaft", "Musterweg 5, 12345 Musterstadt"],
            [],
            ["Whg", "Fläche", "Lage"],
            ["1", 55.5, "EG"],
            ["2", 70, "1. OG"]),
        Mappe(ordner, "Mieter.xlsx", "Mieter 2024",
            ["Liegenschaft", "Musterweg 5, 12345 Musterstadt"],
            ["Vermieter", "Erna Eigner, Hauptstraße 2, 12345 Musterstadt"],
            [],
            ["Whg", "Nachname", "Vorname", "Personen", .. Monate, "BEKOVZ"],
            ["1", "Meier", "Anna", 2, .. Enumerable.Repeat("bez.", 12), 150],
            // Not counted January to June, paid July to November.
            ["2", "Schulz", "Bernd", null, .. Enumerable.Repeat("x", 6), .. Enumerable.Repeat("bez.", 5), null, 100]),
    ];

    [Fact]
    public void ImportMitVorschau()
    {
        var vm = Beispiel.Leer();
        var daten = ExcelImport.Lesen(Listen(Beispiel.Ordner()));
        Assert.Empty(daten.Warnungen);

        // The preview with soll: false only lists planned actions; the object list still holds
        // just the object from Leer() afterwards.
        var vorschau = vm.ImportVorschau(daten, soll: false);

        Assert.Contains(vorschau, z => z is { Bereich: "Objekt", Bezeichnung: "Musterweg 5", Aktion: "neu" });
        Assert.Equal(2, vorschau.Count(z => z is { Bereich: "Einheit", Aktion: "neu" }));
        // The first six months of the second tenant are marked x, so the preview shows his start
        // in July.
        Assert.Contains(vorschau, z => z is { Bereich: "Mieter", Bezeichnung: "Schulz, Bernd (2)", Aktion: "neu" } && z.Details.StartsWith("ab 01.07.2024"));
        Assert.Equal(2, vorschau.Count(z => z is { Bereich: "Vorauszahlung 2024", Aktion: "Abrechnung neu" }));
        Assert.Equal(new[] { "Objekt 1" }, vm.Objekte.Select(o => o.Name));

        vm.ImportAusfuehren(daten, soll: false);

        var o = Assert.Single(vm.Objekte);
        Assert.Same(o, vm.Objekt);
        Assert.Equal(("Musterweg 5", "12345", "Musterstadt", "Erna Eigner"), (o.Strasse, o.Plz, o.Ort, o.Vermieter));
        Assert.Equal(new[] { 55.5m, 70m }, o.Einheiten.Select(e => e.Flaeche));
        var schulz = o.Mieter.Single(m => m.Name == "Schulz");
        // The blank persons cell marks this tenant as PersonenUnklar.
        Assert.True(schulz.PersonenUnklar);
        Assert.Equal(new DateTime(2024, 7, 1), schulz.Einzug);
        var abr = Assert.Single(o.Abrechnungen);
        Assert.Same(abr, vm.Abrechnung);
        Assert.Equal(new DateTime(2024, 1, 1), abr.Von);
        // Paid advances: 5 months × 100 € = 500 € for Schulz, 12 × 150 € = 1,800 € for the other
        // tenant.
        Assert.Equal(500m, abr.Konten.Single(k => k.MieterId == schulz.Id).Vorauszahlungen);
        Assert.Equal(1800m, abr.Konten.Single(k => k.MieterId != schulz.Id).Vorauszahlungen);

        // The same files again add nothing and leave the advances as they were.
        var nochmal = vm.ImportVorschau(daten, soll: false);
        Assert.DoesNotContain(nochmal, z => z.Aktion == "neu");
        Assert.Equal(2, nochmal.Count(z => z is { Bereich: "Mieter", Aktion: "vorhanden" }));
        vm.ImportAusfuehren(daten, soll: false);
        Assert.Equal((1, 2, 2), (vm.Objekte.Count, o.Einheiten.Count, o.Mieter.Count));
        // 1,800 + 500 = 2,300: the second run did not add the advances again.
        Assert.Equal(2300m, abr.Konten.Sum(k => k.Vorauszahlungen));

        // With „Soll“ the months due count, paid or not.
        vm.ImportAusfuehren(daten, soll: true);
        // Due months are July to December, six × 100 € = 600 €, counting the blank December.
        Assert.Equal(600m, abr.Konten.Single(k => k.MieterId == schulz.Id).Vorauszahlungen);
    }

    [Fact]
    public void ZeitraumMonateUndNichtAktiv()
    {
        var datei = Mappe(Beispiel.Ordner(), "NK 2023.xlsx", "Liste",
            ["Objekt", "Ringstraße 7 in 54321 Dorf"],
            [],
            ["Wohnung", "Nachname", "Vorname", "Zeitraum Monate", "Gesamt NK 2023", "BEKOVZ", "Aktiv", "Auszug"],
            ["1", "Kurz", "Karl", "3/12 NK", 400, 150, "ja", null],
            ["2", "Alt", "Olga", "12", 1200, 100, "nein", null]);

        // This list has a Zeitraum column and a yearly total instead of month columns.
        var daten = ExcelImport.Lesen([datei]);

        var o = Assert.Single(daten.Objekte);
        Assert.Equal(("Ringstraße 7", "54321", "Dorf"), (o.Strasse, o.Plz, o.Ort));
        var kurz = Assert.Single(o.Mieter);
        // "12 NK" counts twelve months due; 400 € at 150 € a month are three paid.
        Assert.Equal((2023, 12, 3, 1800m, 400m), (kurz.Jahr!.Value, kurz.MonateSoll, kurz.MonateBezahlt, kurz.VorauszahlungSoll, kurz.VorauszahlungBezahlt));
        // The row marked nein under Aktiv is left out of the tenants, only one is read, and it is
        // reported as a warning instead.
        Assert.Contains(daten.Warnungen, w => w.Contains("„Alt, Olga“ (2) ist als nicht aktiv markiert"));
    }

    [Fact]
    public void GleicheListeInZweiDateienNimmtDieNeuere()
    {
        var ordner = Beispiel.Ordner();
        object?[] kopf = ["Whg", "Nachname", "Vorname", .. Monate, "BEKOVZ"];
        var alt = Mappe(ordner, "alt.xlsx", "2024", ["Liegenschaft", "Musterweg 5, 12345 Musterstadt"], kopf,
            ["1", "Alt", "A", .. Enumerable.Repeat("bez.", 12), 100]);
        var neu = Mappe(ordner, "neu.xlsx", "2024", ["Liegenschaft", "Musterweg 5, 12345 Musterstadt"], kopf,
            ["1", "Neu", "N", .. Enumerable.Repeat("bez.", 12), 100]);
        // The old file gets an earlier write time while the new one keeps the time it was just
        // written, so the new file is the newer of the two lists for the same sheet.
        File.SetLastWriteTime(alt, new DateTime(2024, 1, 1));

        var daten = ExcelImport.Lesen([neu, alt]);

        // Only the tenant from the newer file is kept, and the older list is named in a warning as
        // ignored.
        Assert.Equal(new[] { "Neu" }, daten.Objekte.Single().Mieter.Select(m => m.Nachname));
        Assert.Contains(daten.Warnungen, w => w.StartsWith("alt.xlsx › 2024: ebenfalls Zahlungsliste 2024 – ignoriert"));

        // A property per row and none above the header: the lists of two properties are both read.
        object?[] jeZeile = ["Liegenschaft", "Whg", "Qm", "Nachname", .. Monate, "BEKOVZ"];
        // Here the property stands in each data row instead of above the header, and the area is
        // text in one file and a number in the other.
        var ring = Mappe(ordner, "ring.xlsx", "2024", jeZeile, ["Ringstraße 7, 54321 Dorf", "1", "72.5", "Ring", .. Enumerable.Repeat("bez.", 12), 100]);
        var berg = Mappe(ordner, "berg.xlsx", "2024", jeZeile, ["Bergweg 2, 54321 Dorf", "1", 60, "Berg", .. Enumerable.Repeat("bez.", 12), 100]);

        daten = ExcelImport.Lesen([ring, berg]);

        // In this case the objects come back in the order the files were passed.
        Assert.Equal(new[] { "Ring", "Berg" }, daten.Objekte.Select(o => o.Mieter.Single().Nachname));
        // A text area with a decimal point, not followed by three digits, is not read as thousands.
        Assert.Equal(72.5m, daten.Objekte[0].Einheiten.Single().Flaeche);
    }

    [Fact]
    public void AdresseZerlegen()
    {
        // A comma with extra spaces still separates the street from postcode and town, and the
        // town keeps all of its words.
        Assert.Equal(("Am Markt 3", "01234", "Neustadt an der Weinstraße"), ExcelImport.AdresseZerlegen("Am Markt 3,  01234 Neustadt an der Weinstraße"));
        // The word in also works as a separator.
        Assert.Equal(("Am Markt 3", "01234", "Neustadt"), ExcelImport.AdresseZerlegen("Am Markt 3 in 01234 Neustadt"));
        // Without postcode and town, both come back as empty strings.
        Assert.Equal(("Am Markt 3", "", ""), ExcelImport.AdresseZerlegen("Am Markt 3, "));
    }
}
