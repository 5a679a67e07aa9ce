/*
 * Builds the tenant cost statements as a QuestPDF document. Each tenant gets its own run of pages,
 * written to one file. Erzeuge passes the tenants to Dokument, which sets up one page definition
 * per tenant. Each page definition draws a repeated letterhead (Kopf), the letter body (Inhalt)
 * and a footer with per-tenant page numbers (Fuss). Inhalt may add a heating appendix (Heizinfo),
 * whose comparison bars come from Balken. Konto chooses the bank details, and both the footer and
 * the payment sentence use it, so they always show the same account.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Nebenkostenabrechnung.Models;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace Nebenkostenabrechnung.Services;

/// <summary>
/// Erstellt die Mieter-Abrechnung als PDF (Briefbogen-Stil: Seitenkopf auf jeder Seite, Fußzeile mit
/// Absenderdaten und Seitenzahl). Die Zahl der Seiten richtet sich nach dem Inhalt.
/// </summary>
public static class PdfExport
{
    /// <summary>
    /// The static constructor runs once, before any member of this class is first used. The
    /// QuestPDF settings it changes are process-wide, so they also apply to any other QuestPDF
    /// document created later in the same process. Using system fonts lets the Arial family set on
    /// each page be found on the machine, and turning off the missing-font exception means a
    /// machine without Arial still produces a PDF rather than failing.
    /// </summary>
    static PdfExport()
    {
        QuestPDF.Settings.License = LicenseType.Community;
        QuestPDF.Settings.UseSystemFonts = true;
        QuestPDF.Settings.ThrowOnMissingFontFamilies = false;
    }

    /// <summary>
    /// German number formatting is used for every amount and quantity. For example, E(1234.5m)
    /// gives "1.234,50 €" and Zahl(1234.567m, 2) gives "1.234,57", whatever the current thread
    /// culture is.
    /// </summary>
    private static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

    /// <summary>
    /// Colours are given as hex strings. The Guthaben/Nachzahlung pairs supply the border and text
    /// colour (the plain constant) and the background (the Flaeche constant) of the result box.
    /// </summary>
    private const string Akzent = "#2F4354";
    private const string Linie = "#D5DCE2";
    private const string Hinterlegt = "#EEF2F5";
    private const string Zeilenwechsel = "#F8FAFC";
    private const string Text = "#262626";
    private const string TextGrau = "#5F6B76";
    private const string Guthaben = "#2E7D4F";
    private const string GuthabenFlaeche = "#EAF4EE";
    private const string Nachzahlung = "#C62828";
    private const string NachzahlungFlaeche = "#FBEDED";

    /// <summary>Betrag für die Aufstellung – immer mit zwei Stellen.</summary>
    private static string E(decimal v) => v.ToString("N2", De) + " €";

    /// <summary>
    /// Wraps the single tenant in a one-element array, so one tenant gets exactly the same layout
    /// as a batch export.
    /// </summary>
    public static void Erzeuge(string pfad, Verwalter v, Objekt objekt, Abrechnung abr, MieterErgebnis m)
        => Erzeuge(pfad, v, objekt, abr, new[] { m });

    /// <summary>
    /// Alle Mieter in einer PDF-Datei – je Mieter eine eigene Seitenfolge, damit jede Abrechnung
    /// einzeln entnommen und versendet werden kann (z. B. zum Einschreiben).
    /// </summary>
    public static void Erzeuge(string pfad, Verwalter v, Objekt objekt, Abrechnung abr, IReadOnlyList<MieterErgebnis> mieter)
        => Dokument(v, objekt, abr, mieter).GeneratePdf(pfad);

    /// <summary>
    /// Returns the document without writing it, and Erzeuge calls GeneratePdf on the result. If the
    /// tenant list is empty, no page definition is added at all.
    /// </summary>
    internal static Document Dokument(Verwalter v, Objekt objekt, Abrechnung abr, IReadOnlyList<MieterErgebnis> mieter)
    {
        return Document.Create(doc =>
        {
            // Je Mieter ein eigenes Section-Block → Seitennummern pro Mieter ("Seite x von y" auf der
            // jeweils letzten Seite dieses Mieters, nicht über die ganze Datei).
            for (int i = 0; i < mieter.Count; i++)
            {
                // m and abschnitt are declared inside the loop body, so each iteration has its own
                // variables. The page lambdas therefore capture the correct tenant even if
                // QuestPDF runs them after the loop has finished.
                var m = mieter[i];
                // The section name ("mieter0", "mieter1", …) ties this tenant's content to the
                // footer's page counters. The same string must be passed to Section and to Fuss,
                // otherwise "Seite x von y" cannot be resolved for this tenant.
                var abschnitt = "mieter" + i;
                doc.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.MarginLeft(25, Unit.Millimetre);
                    page.MarginRight(18, Unit.Millimetre);
                    page.MarginTop(14, Unit.Millimetre);
                    page.MarginBottom(14, Unit.Millimetre);
                    // Arial is requested by name. With the settings from the static constructor, a
                    // missing Arial does not abort generation.
                    page.DefaultTextStyle(t => t.FontFamily("Arial").FontSize(9.5f).FontColor(Text));

                    // The header and footer are repeated on every page that this tenant's content
                    // overflows onto. The content only fills the space left between them.
                    page.Header().PaddingBottom(6, Unit.Millimetre).Element(c => Kopf(c, v));
                    page.Content().Section(abschnitt).Element(c => Inhalt(c, v, objekt, abr, m));
                    page.Footer().Element(c => Fuss(c, v, objekt, abschnitt));
                });
            }
        });
    }

    /// <summary>Bankverbindung für Zahlungen: die des Objekts, sonst die des Verwalters.</summary>
    private static (string Bank, string Iban, string Bic, string Empfaenger) Konto(Verwalter v, Objekt o)
    {
        // The object's account wins as soon as its IBAN is non-blank. The recipient is then the
        // object's Vermieter, or the manager's Firma if Vermieter is blank. Example: object IBAN
        // set, Vermieter empty → (o.Bank, o.Iban, o.Bic, v.Firma). Otherwise the manager's full
        // set is returned, even if some of its fields are blank.
        if (!string.IsNullOrWhiteSpace(o.Iban))
        {
            return (o.Bank, o.Iban, o.Bic, string.IsNullOrWhiteSpace(o.Vermieter) ? v.Firma : o.Vermieter);
        }
        return (v.Bank, v.Iban, v.Bic, v.Firma);
    }

    /// <summary>Seitenkopf mit Absenderdaten – wird automatisch auf jeder Seite wiederholt.</summary>
    private static void Kopf(IContainer c, Verwalter v)
    {
        c.Row(row =>
        {
            row.RelativeItem().AlignBottom().Text(v.Firma).FontSize(16).Bold().FontColor(Akzent);
            row.ConstantItem(65, Unit.Millimetre).AlignRight().DefaultTextStyle(t => t.FontSize(8).FontColor(TextGrau)).Column(col =>
            {
                if (!string.IsNullOrWhiteSpace(v.Ansprechpartner)) col.Item().AlignRight().Text(v.Ansprechpartner);
                if (!string.IsNullOrWhiteSpace(v.Strasse)) col.Item().AlignRight().Text(v.Strasse);
                if (!string.IsNullOrWhiteSpace(v.PlzOrt)) col.Item().AlignRight().Text(v.PlzOrt);
                if (!string.IsNullOrWhiteSpace(v.Telefon)) col.Item().AlignRight().Text("Tel. " + v.Telefon);
                if (!string.IsNullOrWhiteSpace(v.Email)) col.Item().AlignRight().Text(v.Email);
            });
        });
    }

    /// <summary>Fußzeile mit Kontoverbindung und „Seite x von y".</summary>
    private static void Fuss(IContainer c, Verwalter v, Objekt o, string abschnitt)
    {
        // The company name is always the first part. The street is appended together with PlzOrt
        // even when PlzOrt is blank, which leaves a trailing ", ".
        var teile = new List<string> { v.Firma };
        if (!string.IsNullOrWhiteSpace(v.Strasse)) teile.Add(v.Strasse + ", " + v.PlzOrt);
        if (!string.IsNullOrWhiteSpace(v.Telefon)) teile.Add("Tel. " + v.Telefon);
        if (!string.IsNullOrWhiteSpace(v.Website)) teile.Add(v.Website);

        var (bank, iban, bic, empfaenger) = Konto(v, o);
        var bankteile = new List<string>();
        // "Konto <name>" is prefixed only when an IBAN exists and the recipient differs from the
        // manager's Firma (ordinal string comparison). In practice this happens for an object
        // account with its own Vermieter.
        if (!string.IsNullOrWhiteSpace(iban) && empfaenger != v.Firma) bankteile.Add("Konto " + empfaenger);
        if (!string.IsNullOrWhiteSpace(bank)) bankteile.Add(bank);
        if (!string.IsNullOrWhiteSpace(iban)) bankteile.Add("IBAN " + iban);
        if (!string.IsNullOrWhiteSpace(bic)) bankteile.Add("BIC " + bic);

        c.BorderTop(0.5f).BorderColor(Linie).PaddingTop(4)
         .DefaultTextStyle(t => t.FontSize(7).FontColor(TextGrau)).Column(col =>
        {
            col.Item().AlignCenter().Text(string.Join("  ·  ", teile));
            if (bankteile.Count > 0) col.Item().AlignCenter().Text(string.Join("  ·  ", bankteile));
            // These page counters are scoped to the tenant's section, so numbering restarts at 1
            // for each tenant in a combined file.
            col.Item().AlignRight().Text(t =>
            {
                t.Span("Seite ");
                t.PageNumberWithinSection(abschnitt);
                t.Span(" von ");
                t.TotalPagesWithinSection(abschnitt);
            });
        });
    }

    /// <summary>
    /// Inhalt der Abrechnung – der Seitenkopf mit Absenderdaten und die Fußzeile werden NICHT hier,
    /// sondern als Kopf-/Fußzeile auf jeder Seite gezeichnet. Die Seitenzahl richtet sich nach dem
    /// Inhalt (z. B. Haushaltsnahe-Leistungen-Tabelle, Heizkosten-Anlage).
    /// </summary>
    private static void Inhalt(IContainer c, Verwalter v, Objekt objekt, Abrechnung abr, MieterErgebnis m)
    {
        var mi = m.Mieter;
        c.Column(col =>
        {
                // The recipient address block has a fixed width of 85 mm and a minimum height of
                // 24 mm. Its height therefore does not shrink when address lines are missing.
                col.Item().PaddingTop(4, Unit.Millimetre).MinHeight(24, Unit.Millimetre).Width(85, Unit.Millimetre)
                   .Column(a =>
            {
                // The sender line is built from three parts. Trim only strips separators at the
                // ends. Example: only Firma "A" set → "A ·  · " becomes "A". If only the street is
                // empty, "A ·  · 12345 X" keeps the double separator in the middle.
                a.Item().PaddingBottom(3).Text($"{v.Firma} · {v.Strasse} · {v.PlzOrt}".Trim(' ', '·'))
                 .FontSize(6.5f).Underline().FontColor(TextGrau);
                if (!string.IsNullOrWhiteSpace(mi.Firma)) a.Item().Text(mi.Firma);
                // The salutation line is printed only when Name is non-blank. Anrede and Vorname
                // alone never produce a line.
                var anrede = $"{mi.Anrede} {mi.Vorname} {mi.Name}".Trim();
                if (!string.IsNullOrWhiteSpace(mi.Name)) a.Item().Text(anrede);
                // A non-blank PostStrasse switches both address lines to the tenant's postal
                // address. PostPlzOrt is then printed as it is, even if blank. Otherwise the
                // object's address is used, and a blank Plz or Ort is trimmed away.
                var postAn = !string.IsNullOrWhiteSpace(mi.PostStrasse);
                a.Item().Text(postAn ? mi.PostStrasse : objekt.Strasse);
                a.Item().Text(postAn ? mi.PostPlzOrt : (objekt.Plz + " " + objekt.Ort).Trim());
            });

            // Example: Ort "Berlin" and Datum 3 March → "Berlin, 03.03.yyyy". With no Ort, only
            // the date is shown.
            col.Item().AlignRight().Text($"{(string.IsNullOrWhiteSpace(v.Ort) ? "" : v.Ort + ", ")}{abr.Datum:dd.MM.yyyy}");

            // abr is inserted through its ToString, after the title.
            col.Item().PaddingTop(8).Text($"{abr.Titel} {abr}").FontSize(13).Bold().FontColor(Akzent);

            // A shaded block of key facts, laid out as two label/value pairs per row.
            col.Item().PaddingTop(6).Background(Hinterlegt).Padding(6).Table(t =>
            {
                t.ColumnsDefinition(cd =>
                {
                    // Four columns hold two label/value pairs per row. Each Angabe call adds exactly
                    // two cells.
                    cd.ConstantColumn(36, Unit.Millimetre);
                    cd.RelativeColumn(1.5f);
                    cd.ConstantColumn(26, Unit.Millimetre);
                    cd.RelativeColumn(1f);
                });
                // Each call adds a label cell and a value cell. Two calls fill one four-column
                // row, so the calls must come in pairs to keep labels in columns 1 and 3.
                void Angabe(string k, string w)
                {
                    t.Cell().Text(k).FontColor(TextGrau);
                    t.Cell().Text(w).SemiBold();
                }
                Angabe("Objekt:", objekt.Anschrift);
                Angabe("Wohneinheit:", m.EinheitAnzeige);
                Angabe("Abrechnungszeitraum:", $"{abr.Von:dd.MM.yyyy} – {abr.Bis:dd.MM.yyyy}");
                // Without an Einheit, the value cell is left empty rather than showing a zero
                // area.
                Angabe("Wohnfläche:", m.Einheit == null ? "" : m.Einheit.Flaeche.ToString("N2", De) + " m²");
                Angabe("Ihr Nutzungszeitraum:", $"{m.Von:dd.MM.yyyy} – {m.Bis:dd.MM.yyyy} ({m.Tage} Tage)");
                Angabe("Personen:", mi.Personen.ToString(De));
                // The six calls above fill three rows. Vermieter opens a fourth row, and the empty
                // pair completes it so the table stays aligned.
                if (!string.IsNullOrWhiteSpace(objekt.Vermieter))
                {
                    Angabe("Vermieter:", objekt.Vermieter);
                    Angabe("", "");
                }
            });

            // Only the exact strings "Herr" and "Frau" (case-sensitive) produce a personal
            // greeting. Any other value, including null or empty, falls back to the generic form.
            var anrede = mi.Anrede switch { "Herr" => "Sehr geehrter Herr " + mi.Name + ",", "Frau" => "Sehr geehrte Frau " + mi.Name + ",", _ => "Sehr geehrte Damen und Herren," };
            col.Item().PaddingTop(10).Text(anrede);

            col.Item().PaddingTop(4).Text($"nachfolgend erhalten Sie die {abr.Titel} für den oben genannten Zeitraum. Die Gesamtkosten des Objekts wurden nach den jeweils angegebenen Umlageschlüsseln auf die Nutzer verteilt.");

            // Column widths are relative, in the ratio 3 : 1.75 : 4.6 : 1.4. The explanation
            // column is the widest because it holds the key and the calculation text.
            col.Item().PaddingTop(10).Table(t =>
            {
                t.ColumnsDefinition(cd =>
                {
                    cd.RelativeColumn(3);
                    cd.RelativeColumn(1.75f);
                    cd.RelativeColumn(4.6f);
                    cd.RelativeColumn(1.4f);
                });
                // QuestPDF repeats a table header on every page the table spans. The flag r
                // right-aligns the two amount columns so they line up with their values.
                t.Header(h =>
                {
                    foreach (var (k, r) in new[] { ("Kostenart", false), ("Gesamtkosten", true), ("Verteilung / Ihr Anteil", false), ("Ihr Betrag", true) })
                    {
                        var cell = h.Cell().Background(Akzent).PaddingVertical(4).PaddingHorizontal(4);
                        (r ? cell.AlignRight() : cell).Text(k).FontColor(Colors.White).Bold().FontSize(8.5f);
                    }
                });
                // gerade is toggled before each row, and Zelle reads it when called. All four
                // cells of a row therefore share one background: the first row is white, the
                // second striped, and so on.
                bool gerade = false;
                IContainer Zelle()
                {
                    return t.Cell().Background(gerade ? Colors.White : Zeilenwechsel)
                            .BorderBottom(0.4f).BorderColor(Linie).PaddingVertical(2).PaddingHorizontal(4);
                }
                // The label spans the first three columns and is always bold. The fett and farbe
                // arguments only affect the amount cell.
                void Summenzeile(string text, decimal betrag, bool fett = false, string? farbe = null)
                {
                    t.Cell().ColumnSpan(3).PaddingVertical(3).PaddingHorizontal(4).Text(text).Bold();
                    var b = t.Cell().PaddingVertical(3).PaddingHorizontal(4).AlignRight().Text(E(betrag));
                    if (fett) b.Bold();
                    if (farbe != null) b.FontColor(farbe);
                }
                foreach (var z in m.Zeilen)
                {
                    gerade = !gerade;
                    Zelle().Text(z.Bezeichnung);
                    Zelle().AlignRight().Text(E(z.Gesamtbetrag));
                    Zelle().Text(tx =>
                    {
                        tx.Span(z.Schluessel + ": ").FontSize(8).FontColor(TextGrau);
                        tx.Span(z.Berechnung).FontSize(8);
                    });
                    Zelle().AlignRight().Text(E(z.Betrag));
                }

                // In den Gesamtkosten stecken ggf. Umsatzsteuer, weitere Kosten und Vorauszahlungen.
                // Davon wird nur das ausgewiesen, was auch wirklich enthalten ist.
                var netto = m.UmsatzsteuerProzent > 0;
                // The sum block depends on the VAT rate and on the extra costs (Einzel). Example
                // with 19 % and one extra cost: Summe (netto), zzgl. item, Zwischensumme netto,
                // zzgl. 19 % Umsatzsteuer, Ihre Gesamtkosten (Brutto), then the prepayments. With
                // no VAT and no extras, only the first sum and the prepayment row appear.
                Summenzeile(netto ? "Summe umlagefähige Kosten (netto)" : "Summe umlagefähige Kosten", m.SummeUmlage, true);
                foreach (var e in m.Einzel)
                    Summenzeile("zzgl. " + e.Bezeichnung, e.Betrag);
                if (netto)
                {
                    if (m.Einzel.Count > 0) Summenzeile("Zwischensumme netto", m.Gesamtkosten);
                    // The format "0.##" drops trailing zeros: 19 → "19", 7.5 → "7,5".
                    Summenzeile("zzgl. " + m.UmsatzsteuerProzent.ToString("0.##", De) + " % Umsatzsteuer", m.Umsatzsteuer);
                    Summenzeile("Ihre Gesamtkosten", m.Brutto, true);
                }
                else if (m.Einzel.Count > 0)
                {
                    // Without VAT, "Ihre Gesamtkosten" is only repeated when extras were added.
                    // Otherwise it would duplicate the first sum. The prepayment row that follows
                    // shows the amount negated, e.g. 1200 → "-1.200,00 €".
                    Summenzeile("Ihre Gesamtkosten", m.Gesamtkosten, true);
                }
                // Vorauszahlungen absetzen, sonst stimmt der Saldo nicht mit „Ihre Gesamtkosten“ zusammen
                Summenzeile("abzgl. geleistete Vorauszahlungen", -m.Vorauszahlungen);
            });

            {
                // The sign of Saldo chooses the case. A value above zero is an additional payment
                // (red), below zero a credit (green), and exactly zero a neutral box in the accent
                // colour. The box shows SaldoBetrag, not Saldo.
                var nachzahlung = m.Saldo > 0;
                var flaeche = m.Saldo == 0 ? Hinterlegt : nachzahlung ? NachzahlungFlaeche : GuthabenFlaeche;
                var farbe = m.Saldo == 0 ? Akzent : nachzahlung ? Nachzahlung : Guthaben;
                col.Item().PaddingTop(6).Background(flaeche).Border(0.8f).BorderColor(farbe)
                   .Padding(8).Row(r =>
                {
                    r.RelativeItem().Text(m.Saldo == 0 ? "Ergebnis: ausgeglichen" : nachzahlung ? "Ergebnis: Nachzahlung" : "Ergebnis: Guthaben")
                     .FontSize(12).Bold().FontColor(farbe);
                    r.ConstantItem(45, Unit.Millimetre).AlignRight().Text(E(m.SaldoBetrag))
                     .FontSize(12).Bold().FontColor(farbe);
                });

                // Bankverbindung für die Nachzahlung: die des Objekts, sonst die des Verwalters.
                var (bankname, iban, bic, empfaenger) = Konto(v, objekt);
                // There are three wordings. With no IBAN, the payment text refers to the known
                // rent account. If the recipient differs from Firma, it names the recipient.
                // Otherwise it says "our account". The bank name is appended in brackets only when
                // it is non-blank.
                var kontoZeile = string.IsNullOrWhiteSpace(iban)
                    ? "auf das Ihnen bekannte Mietkonto"
                    : empfaenger != v.Firma
                        ? $"auf das Konto von {empfaenger}, IBAN {iban}" + (string.IsNullOrWhiteSpace(bankname) ? "" : " (" + bankname + ")")
                        : "auf unser Konto IBAN " + iban + (string.IsNullOrWhiteSpace(bankname) ? "" : " (" + bankname + ")");

                // The payment request, including the purpose text with abr and the unit, is
                // printed only for an additional payment. A credit or a balanced result gets a
                // fixed sentence instead.
                col.Item().PaddingTop(6).Text(
                    m.Saldo > 0 ? $"Bitte überweisen Sie den Nachzahlungsbetrag innerhalb von 30 Tagen nach Erhalt dieser Abrechnung {kontoZeile}. Bitte geben Sie als Verwendungszweck „NK {abr} {m.EinheitAnzeige}“ an."
                    : m.Saldo < 0 ? $"Das Guthaben überweisen wir Ihnen innerhalb von 30 Tagen bzw. verrechnen es mit der nächsten Mietzahlung. Sollte sich Ihre Bankverbindung geändert haben, teilen Sie uns diese bitte mit."
                    : "Es ergibt sich weder eine Nachzahlung noch ein Guthaben.");
            }

            // The proposed new monthly prepayment appears only when the statement enables it and
            // the tenant's value is not null.
            if (abr.NeueVorauszahlungAnzeigen && m.NeueVorauszahlung is decimal neu)
                col.Item().PaddingTop(6).Text(t =>
                {
                    t.Span("Auf Grundlage dieser Abrechnung ergibt sich eine angemessene monatliche Betriebskostenvorauszahlung von ");
                    t.Span(E(neu)).Bold();
                    t.Span(". Wir bitten Sie, ab dem übernächsten Monat diesen Betrag zu leisten.");
                });

            // Only rows marked as household-related with a non-zero labour share are listed. The
            // whole section is skipped when VAT is charged. ShowEntire moves the block to the next
            // page rather than splitting it.
            var hn = m.Zeilen.Where(z => z.Haushaltsnah && z.Lohnanteil != 0).ToList();
            if (hn.Count > 0 && m.UmsatzsteuerProzent == 0)
                col.Item().PaddingTop(10).ShowEntire().Column(s35 =>
                {
                    s35.Item().Text("Haushaltsnahe Dienstleistungen / Handwerkerleistungen (§ 35a EStG)").FontColor(Akzent).Bold();
                    s35.Item().PaddingTop(2).Text("In Ihren Kosten enthaltene Lohn-, Arbeits- und Fahrtkosten (ohne Material), die Sie ggf. steuerlich geltend machen können:").FontSize(8);
                    s35.Item().PaddingTop(3).Table(t =>
                    {
                        t.ColumnsDefinition(cd => { cd.RelativeColumn(1); cd.ConstantColumn(35, Unit.Millimetre); });
                        foreach (var z in hn)
                        {
                            // If the labour share equals the tenant's amount, only the label is
                            // shown. Otherwise the tenant's full amount is added for context, e.g.
                            // amount 120, labour 80 → "X (aus Ihrem Anteil von 120,00 €)" with
                            // "80,00 €" on the right.
                            var hinweis = z.Lohnanteil == z.Betrag
                                ? z.Bezeichnung
                                : z.Bezeichnung + " (aus Ihrem Anteil von " + E(z.Betrag) + ")";
                            t.Cell().PaddingVertical(1).Text(hinweis).FontSize(8.5f);
                            t.Cell().PaddingVertical(1).AlignRight().Text(E(z.Lohnanteil)).FontSize(8.5f);
                        }
                        t.Cell().BorderTop(0.5f).PaddingTop(2).Text("Summe").FontSize(8.5f).Bold();
                        // The total sums only the listed labour shares, not the full amounts.
                        t.Cell().BorderTop(0.5f).PaddingTop(2).AlignRight().Text(E(hn.Sum(z => z.Lohnanteil))).FontSize(8.5f).Bold();
                    });
                });

            // ShowEntire keeps the closing phrase and the signature on the same page.
            col.Item().PaddingTop(10).ShowEntire().Column(gruss =>
            {
                gruss.Item().Text("Mit freundlichen Grüßen");
                // With a contact person, the name and the company appear on two lines. Otherwise
                // only the company is shown.
                gruss.Item().PaddingTop(4).Text(string.IsNullOrWhiteSpace(v.Ansprechpartner) ? v.Firma : v.Ansprechpartner + "\n" + v.Firma);
            });

            if (!string.IsNullOrWhiteSpace(abr.Hinweistext))
                col.Item().PaddingTop(10).ShowEntire().Text(abr.Hinweistext).FontSize(7.5f).FontColor(TextGrau);

            // The heating appendix always starts on a new page, and only when the tenant has heat
            // costs and a heating result is present.
            if (m.HatWaerme && m.Heizanlage is { } anlage)
            {
                col.Item().PageBreak();
                col.Item().Element(x => Heizinfo(x, abr, m, anlage));
            }
        });
    }

    /// <summary>Aufbereitung der Heizkostenabrechnung: Brennstoff, CO₂-Kosten und Verbrauchsvergleich.</summary>
    private static void Heizinfo(IContainer c, Abrechnung abr, MieterErgebnis m, HeizkostenErgebnis anlage)
    {
        // h holds the statement's heating settings: fuel, unit, CO₂ building type, comparison
        // value. anlage holds the calculated figures for the plant.
        var h = abr.Heizung;

        c.Column(col =>
        {
            // Each section heading gets the same top spacing and accent style.
            void Ueberschrift(string text)
            {
                col.Item().PaddingTop(12).Text(text).Bold().FontColor(Akzent);
            }

            col.Item().Text("Informationen zu Ihrer Heizkostenabrechnung").FontSize(13).Bold().FontColor(Akzent);
            col.Item().PaddingTop(2).Text($"{abr.Titel} {abr} · {m.EinheitAnzeige} · {m.MieterAnzeige}").FontColor(TextGrau);

            Ueberschrift("Energieträger");
            col.Item().PaddingTop(2).Text(t =>
            {
                t.Span("Die Heizanlage wird mit " + h.Brennstoff + " betrieben (Anteil 100 %). ");
                // The consumption sentence is added only when the energy in kWh is positive.
                // Otherwise only the fuel sentence remains.
                if (anlage.EnergieKwh > 0)
                    t.Span($"Im Abrechnungszeitraum wurden {Zahl(anlage.Verbrauchsmenge, 2)} {h.Mengeneinheit} verbraucht, das entspricht {Zahl(anlage.EnergieKwh, 0)} kWh.");
            });

            // The whole CO₂ block, including the table and the closing note, is omitted when the
            // building's CO₂ costs are zero or below.
            if (anlage.Co2Kosten > 0)
            {
                Ueberschrift("Aufteilung der Kohlendioxidkosten (CO2KostAufG)");

                col.Item().PaddingTop(2).Text(h.Co2Nichtwohngebaeude
                    ? "Die im Brennstoffpreis enthaltenen CO₂-Kosten werden bei Nichtwohngebäuden je zur Hälfte von Vermieter und Mieter getragen."
                    : "Die im Brennstoffpreis enthaltenen CO₂-Kosten werden zwischen Vermieter und Mieter aufgeteilt. Maßgeblich ist der CO₂-Ausstoß des Gebäudes je m² Wohnfläche und Jahr.")
                 .FontSize(8.5f);

                col.Item().PaddingTop(4).Background(Hinterlegt).Padding(6).Table(t =>
                {
                    t.ColumnsDefinition(cd => { cd.RelativeColumn(1); cd.ConstantColumn(45, Unit.Millimetre); });

                    void Wertzeile(string k, string w, bool fett = false)
                    {
                        t.Cell().PaddingVertical(1).Text(k);
                        var wert = t.Cell().PaddingVertical(1).AlignRight().Text(w);
                        if (fett) wert.Bold();
                    }

                    // The kg row is omitted when no quantity is known. The area and per-m² rows
                    // appear only for residential buildings, because the text above says
                    // non-residential buildings split the costs in half.
                    if (anlage.Co2Menge > 0) Wertzeile("CO₂-Ausstoß des Gebäudes im Abrechnungszeitraum", Zahl(anlage.Co2Menge, 0) + " kg");
                    if (!h.Co2Nichtwohngebaeude)
                    {
                        Wertzeile("Wohnfläche des Gebäudes", Zahl(anlage.Co2Flaeche, 2) + " m²");
                        Wertzeile("CO₂-Ausstoß je m² Wohnfläche und Jahr", Zahl(anlage.Co2JeQm, 1) + " kg");
                    }
                    // Example: Co2VermieterAnteil 0.7 → "70 % / 30 %". Zahl with 0 decimals rounds
                    // through the N0 format.
                    Wertzeile("Einstufung: Anteil Vermieter / Anteil Mieter", Zahl(anlage.Co2VermieterAnteil * 100, 0) + " % / " + Zahl((1 - anlage.Co2VermieterAnteil) * 100, 0) + " %");
                    Wertzeile("CO₂-Kosten des Gebäudes", E(anlage.Co2Kosten));
                    Wertzeile("davon trägt der Vermieter", E(anlage.Co2Vermieter));
                    Wertzeile("davon tragen die Mieter", E(anlage.Co2Mieter));
                    // Ohne Heizung (z. B. Gewerbeeinheit) gibt es keinen Mieter-Anteil
                    if (m.Co2Kosten is decimal co2Anteil)
                        Wertzeile("Ihr Anteil an den CO₂-Kosten", E(co2Anteil), fett: true);
                });

                col.Item().PaddingTop(3).Text(
                    "Der Anteil des Vermieters ist von den umgelegten Heiz- und Warmwasserkosten bereits abgezogen. " +
                    "Ihr Anteil ist in Ihren Heiz- und Warmwasserkosten enthalten und kommt nicht hinzu.")
                 .FontSize(8).FontColor(TextGrau);
            }

            // The pattern requires Energie to be non-null and its total to be positive. Otherwise
            // the consumption section, including both comparisons, is skipped.
            if (m.Energie is { Gesamt: > 0 } meinEnergie)
            {
                Ueberschrift("Ihr Energieverbrauch");
                // The per-m² clause is added only when JeQmJahr is positive. Otherwise the
                // sentence ends after the breakdown.
                col.Item().PaddingTop(2).Text(
                    $"Auf Ihre Einheit entfallen {Zahl(meinEnergie.Gesamt)} kWh (Heizung {Zahl(meinEnergie.HeizungKwh)} kWh, Warmwasser {Zahl(meinEnergie.WarmwasserKwh)} kWh)" +
                    (meinEnergie.JeQmJahr > 0 ? ", das sind " + Zahl(meinEnergie.JeQmJahr) + " kWh je m² und Jahr." : ".") +
                    " Der Wert ist aus dem Brennstoffverbrauch der Heizanlage im Verhältnis Ihrer Heiz- und Warmwasserkosten ermittelt.")
                 .FontSize(8.5f);

                // Vergleich mit einem Durchschnittsnutzer
                if (h.Vergleichswert > 0 && meinEnergie.JeQmJahr > 0)
                {
                    col.Item().PaddingTop(6).Text("Vergleich mit einem Durchschnittsnutzer (kWh je m² und Jahr)").FontSize(8.5f).SemiBold();
                    // Both bars are scaled against the same maximum, so the larger value fills the
                    // full width. Example: 80 and 120 → the first bar is two thirds as long.
                    var maxV = Math.Max(meinEnergie.JeQmJahr, h.Vergleichswert);
                    Balken(col, "Ihr Verbrauch", meinEnergie.JeQmJahr, maxV, Akzent);
                    Balken(col, "Durchschnittsnutzer", h.Vergleichswert, maxV, Linie);
                }

                // Vergleich mit dem Vorjahr, der Heizanteil ist witterungsbereinigt.
                col.Item().PaddingTop(6).Text("Vergleich mit dem vorhergehenden Abrechnungszeitraum (kWh, witterungsbereinigt)").FontSize(8.5f).SemiBold();
                // The comparison heading is always printed. Bars follow only if previous-year data
                // exists with a positive total. Otherwise a sentence explains that no comparison
                // is possible.
                if (m.EnergieVorjahr is { Gesamt: > 0 } vj)
                {
                    var maxV = Math.Max(meinEnergie.Bereinigt, vj.Bereinigt);
                    Balken(col, $"{m.Von:dd.MM.yyyy} – {m.Bis:dd.MM.yyyy}", meinEnergie.Bereinigt, maxV, Akzent);
                    Balken(col, $"Vorjahr ({vj.Tage} Tage)", vj.Bereinigt, maxV, Linie);
                    // Both climate factors are shown with two decimals in German notation.
                    col.Item().PaddingTop(2).Text($"Der Heizanteil ist mit dem Klimafaktor des Deutschen Wetterdienstes bereinigt ({meinEnergie.Klimafaktor.ToString("0.00", De)}, Vorjahr {vj.Klimafaktor.ToString("0.00", De)}).").FontSize(8).FontColor(TextGrau);
                }
                else
                    col.Item().PaddingTop(2).Text("Für den vorhergehenden Abrechnungszeitraum liegen für Ihr Mietverhältnis keine Verbrauchswerte vor; ein Vergleich ist deshalb nicht möglich.").FontSize(8.5f);
            }

            if (!string.IsNullOrWhiteSpace(abr.EnergieHinweise))
            {
                Ueberschrift("Weitere Angaben nach § 6a Heizkostenverordnung");
                // Lines are split on CR and LF separately. Empty entries are dropped after
                // trimming, so "a\r\nb" yields exactly "a" and "b", and blank lines print nothing.
                foreach (var zeile in abr.EnergieHinweise.Split(new[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries))
                    col.Item().PaddingTop(3).Text(zeile).FontSize(8.5f);
            }
        });
    }

    /// <summary>Ein Balken für den Verbrauchsvergleich.</summary>
    private static void Balken(ColumnDescriptor col, string text, decimal wert, decimal max, string farbe)
    {
        // The bar fraction is wert / max, clamped to 0.01..1. Example: 80 / 120 → 0.667. A value
        // above max shows a full bar, and a zero or negative value, or a max of 0, still draws a
        // minimal 1 % stub. The empty remainder is added only below 1, so a full bar gets no
        // zero-width spacer.
        var anteil = max > 0 ? (float)Math.Clamp(wert / max, 0.01m, 1m) : 0.01f;
        col.Item().PaddingTop(3).Row(r =>
        {
            r.ConstantItem(48, Unit.Millimetre).AlignMiddle().Text(text).FontSize(8.5f);
            r.RelativeItem().Height(11).Row(b =>
            {
                b.RelativeItem(anteil).Background(farbe);
                if (anteil < 1) b.RelativeItem(1 - anteil);
            });
            // The label shows the value itself, rounded to whole numbers, not the clamped
            // fraction.
            r.ConstantItem(24, Unit.Millimetre).AlignMiddle().AlignRight().Text(wert.ToString("N0", De)).FontSize(8.5f);
        });
    }

    /// <summary>Zahl mit frei wählbarer Nachkommastellenzahl.</summary>
    internal static string Zahl(decimal v, int stellen = 0) => v.ToString("N" + stellen, De);
}
