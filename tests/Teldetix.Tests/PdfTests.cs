/*
 * Renders statements to PDF and reads the pages back with PdfPig. The tests check file names and
 * folders, the letter text, the sender and account lines, and page numbering for single and
 * collective files. Seiten reduces each page to its words joined by single spaces, so the
 * assertions match text regardless of line breaks.
 */
using UglyToad.PdfPig;

namespace Teldetix.Tests;

public class PdfTests
{
    /// <summary>
    /// One string per page in page order, so index 0 is the first page.
    /// </summary>
    private static List<string> Seiten(string datei)
    {
        using var pdf = PdfDocument.Open(datei);
        return pdf.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))).ToList();
    }

    [Fact]
    public void EinMieterMitHeizkostenSeite()
    {
        var vm = Beispiel.Haus();
        // A multi-line TextBox in the window writes "\r" between lines.
        vm.Abrechnung!.Hinweistext = "Erste Zeile\rZweite Zeile";
        vm.Berechnen();
        var albers = Beispiel.Ergebnis(vm, "Albers");

        var datei = vm.PdfErzeugen(albers);

        Assert.Equal(Path.Combine(vm.PdfOrdner, "Betriebskostenabrechnung 2024 - 1 Albers V.pdf"), datei);
        Assert.EndsWith(Path.Combine("Abrechnungen", "Musterstraße 1", "2024"), vm.PdfOrdner);
        var seiten = Seiten(datei);
        Assert.Contains("Herr V Albers", seiten[0]);
        Assert.Contains("Grundsteuer 1.000,00 €", seiten[0]);
        Assert.Contains("Kostenart Gesamtkosten Verteilung", seiten[0]);
        // The two lines come out as separate words, so the "\r" neither joins them nor shows as a
        // character.
        Assert.Contains("Erste Zeile Zweite Zeile", string.Join(" ", seiten));
        Assert.True(albers.Saldo > 0);
        Assert.Contains("Ergebnis: Nachzahlung " + albers.SaldoBetrag.ToString("N2", new System.Globalization.CultureInfo("de-DE")) + " €", seiten[0]);
        // The heating information starts a page of its own after the letter.
        var heiz = seiten.FindIndex(s => s.Contains("Informationen zu Ihrer Heizkostenabrechnung"));
        Assert.True(heiz > 0);
        Assert.DoesNotContain("Ergebnis:", seiten[heiz]);
        Assert.Contains($"Seite {heiz + 1} von {seiten.Count}", seiten[heiz]);
    }

    [Fact]
    public void VerwalterAlsAbsenderUndKonto()
    {
        var vm = Beispiel.Haus();
        var v = vm.Verwalter;
        v.Firma = "Verwaltung Berger"; v.Strasse = "Hauptstraße 5"; v.PlzOrt = "12345 Musterstadt";
        v.Bank = "Musterbank"; v.Iban = "DE89370400440532013000";
        vm.Speichern();

        // A fresh model loaded from the saved file shows that the manager's details survive the
        // round trip before they reach the letter.
        var neu = new MainViewModel();
        neu.Laden(vm.Pfad);
        neu.Berechnen();
        var seite = Seiten(neu.PdfErzeugen(Beispiel.Ergebnis(neu, "Albers")))[0];

        Assert.Contains("Verwaltung Berger", seite);
        Assert.Contains("Hauptstraße 5", seite);
        // The object has no IBAN of its own, so the back payment goes to the manager's account.
        Assert.Contains("auf unser Konto IBAN DE89370400440532013000 (Musterbank)", seite);
    }

    [Fact]
    public void SammelPdfZaehltSeitenJeMieter()
    {
        var vm = Beispiel.Leer();
        var e1 = Beispiel.Einheit(vm, "1", 50);
        var e2 = Beispiel.Einheit(vm, "2", 50);
        Beispiel.Mieter(vm, e1, "Erster", "2020-01-01");
        Beispiel.Mieter(vm, e2, "Zweiter", "2020-01-01");
        vm.Abrechnung = MainViewModel.AbrechnungAnlegen(vm.Objekt!, 2024);
        Beispiel.Kosten(vm.Abrechnung, "Grundsteuer").Betrag = 500;
        vm.Berechnen();
        vm.Abrechnung.Konten[0].Vorauszahlungen = 300;
        vm.Berechnen();

        // Each 50 m² unit bears half of the 500 € tax, 250 €. The first tenant paid 300 € in
        // advance and gets 50 € back, while the second owes the full 250 €. Pages are counted per
        // tenant, so each one-page letter reads Seite 1 von 1.
        var datei = vm.SammelPdfErzeugen();
        var seiten = Seiten(datei);

        Assert.EndsWith(" - alle Mieter.pdf", datei);
        Assert.Equal(2, seiten.Count);
        Assert.All(seiten, s => Assert.Contains("Seite 1 von 1", s));
        Assert.Contains("Ergebnis: Guthaben 50,00 €", seiten[0]);
        Assert.Contains("Ergebnis: Nachzahlung 250,00 €", seiten[1]);
    }
}
