/*
 * Builds the overview workbook for one calculated statement on a single sheet and saves it to the
 * given path through ClosedXML. Blocks run top to bottom: a title in A1, headers in row 3, one row
 * per tenant, a bold sum row, the check table two rows below, and the review notes two rows below
 * that. Each block's first row is computed from where the previous one ended, so a row added above
 * shifts everything after it.
 */
using ClosedXML.Excel;
using Nebenkostenabrechnung.Models;

namespace Nebenkostenabrechnung.Services;

/// <summary>
/// Die Gesamtübersicht einer Abrechnung als Excel-Tabelle: je Mieter eine Zeile mit allen
/// Kostenanteilen, darunter die Kontrolle je Kostenposition und die Prüfhinweise.
/// </summary>
public static class ExcelExport
{
    private const string Betrag = "#,##0.00";

    public static void Uebersicht(string datei, Objekt objekt, Abrechnung abr, Gesamtergebnis ergebnis)
    {
        using var mappe = new XLWorkbook();
        var blatt = mappe.Worksheets.Add("Übersicht");
        blatt.Cell(1, 1).Value = $"{objekt.Name} · {abr.Titel} {abr} · {abr.Von:dd.MM.yyyy} – {abr.Bis:dd.MM.yyyy}";
        blatt.Cell(1, 1).Style.Font.Bold = true;
        blatt.Cell(1, 1).Style.Font.FontSize = 13;

        // With K control entries the header has K + 12 titles; for K = 3, columns 5 to 13 hold
        // amounts, Status lands in column 14 and Neue Vorauszahlung in column 15, the last header
        // column.
        var kopf = new List<string> { "Einheit", "Mieter", "Zeitraum", "Tage" };
        kopf.AddRange(ergebnis.Kontrolle.Select(k => k.Bezeichnung));
        kopf.AddRange(new[] { "Summe Umlage", "Einzelkosten", "Umsatzsteuer", "Brutto", "Vorauszahlungen", "Saldo", "Status", "Neue Vorauszahlung" });
        const int kopfZeile = 3;
        for (var s = 0; s < kopf.Count; s++) blatt.Cell(kopfZeile, s + 1).Value = kopf[s];
        blatt.Row(kopfZeile).Style.Font.Bold = true;

        // Betragsspalten ab Spalte 5: die Kostenpositionen, dann Summe Umlage bis Saldo.
        var summen = new decimal[ergebnis.Kontrolle.Count + 6];
        var zeile = kopfZeile;
        foreach (var m in ergebnis.Mieter)
        {
            zeile++;
            blatt.Cell(zeile, 1).Value = m.EinheitAnzeige;
            blatt.Cell(zeile, 2).Value = m.MieterAnzeige;
            blatt.Cell(zeile, 3).Value = m.Zeitraum;
            blatt.Cell(zeile, 4).Value = m.Tage;
            // Rechner adds one line per tenant for every control entry, in the same order, so the
            // tenant's line i belongs to control entry i.
            var werte = m.Zeilen.Take(ergebnis.Kontrolle.Count).Select(z => z.Betrag)
                .Concat(new[] { m.SummeUmlage, m.SummeEinzel, m.Umsatzsteuer, m.Brutto, m.Vorauszahlungen, m.Saldo }).ToList();
            for (var i = 0; i < werte.Count; i++)
            {
                blatt.Cell(zeile, 5 + i).Value = werte[i];
                summen[i] += werte[i];
            }
            // Status and the new advance sit right after the summed amounts; the advance cell
            // stays empty when the tenant has none, and neither column goes into the sum row.
            blatt.Cell(zeile, 5 + summen.Length).Value = m.Status;
            if (m.NeueVorauszahlung is { } neu) blatt.Cell(zeile, 6 + summen.Length).Value = neu;
        }

        var summe = zeile + 1;
        blatt.Cell(summe, 1).Value = "Summe";
        for (var i = 0; i < summen.Length; i++) blatt.Cell(summe, 5 + i).Value = summen[i];
        blatt.Row(summe).Style.Font.Bold = true;
        // The number format spans from the first tenant row to the sum row and out to the last
        // header column; with no tenants the sum row is row 4 and every total is zero.
        blatt.Range(kopfZeile + 1, 5, summe, kopf.Count).Style.NumberFormat.Format = Betrag;

        // Kontrolle je Kostenposition
        var kontrollTitel = summe + 2;
        blatt.Cell(kontrollTitel, 1).Value = "Kontrolle je Kostenposition";
        blatt.Cell(kontrollTitel, 1).Style.Font.Bold = true;
        string[] kontrollKopf = { "Kostenposition", "Gesamt", "Verteilt", "Rest" };
        for (var s = 0; s < kontrollKopf.Length; s++) blatt.Cell(kontrollTitel + 1, s + 1).Value = kontrollKopf[s];
        blatt.Row(kontrollTitel + 1).Style.Font.Bold = true;
        var kontrollZeile = kontrollTitel + 1;
        foreach (var k in ergebnis.Kontrolle)
        {
            kontrollZeile++;
            blatt.Cell(kontrollZeile, 1).Value = k.Bezeichnung;
            blatt.Cell(kontrollZeile, 2).Value = k.Gesamt;
            blatt.Cell(kontrollZeile, 3).Value = k.Verteilt;
            blatt.Cell(kontrollZeile, 4).Value = k.Rest;
        }
        // With no control entries kontrollZeile is still the header row, and Math.Max keeps the
        // formatted range on the first data row instead of ending above where it starts.
        blatt.Range(kontrollTitel + 2, 2, Math.Max(kontrollZeile, kontrollTitel + 2), 4).Style.NumberFormat.Format = Betrag;

        // Prüfhinweise
        var hinweisZeile = kontrollZeile + 2;
        blatt.Cell(hinweisZeile, 1).Value = ergebnis.Warnungen.Count == 0 ? "Keine Prüfhinweise." : "Prüfhinweise";
        blatt.Cell(hinweisZeile, 1).Style.Font.Bold = true;
        for (var i = 0; i < ergebnis.Warnungen.Count; i++) blatt.Cell(hinweisZeile + 1 + i, 1).Value = ergebnis.Warnungen[i];

        // Widths are measured only from the header row to the sum row, so the long title in A1 and
        // the check and note texts below do not widen the columns.
        blatt.Columns(1, kopf.Count).AdjustToContents(kopfZeile, summe);
        mappe.SaveAs(datei);
    }
}
