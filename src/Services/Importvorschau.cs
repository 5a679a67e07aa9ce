/*
 * Merges imported spreadsheet data into the existing data set and returns one preview row per
 * decision it makes. The same pass runs for the preview and for the real import. With ausfuehren
 * false, new objects, units, tenants and accounts are built but not attached to the data set.
 * Local lookups still track them, so later rows see earlier results. Within each imported object,
 * the code first matches or creates the object, then fills in units, then derives missing move-out
 * dates, then merges tenants and books prepayments per year, and finally flags names that appear
 * in several units.
 */
using System.Text.RegularExpressions;
using Nebenkostenabrechnung.Models;

namespace Nebenkostenabrechnung.Services;

/// <summary>Eine Zeile der Importvorschau — was übernommen wird.</summary>
public record ImportZeile(
    string Objekt,
    string Bereich,        // Objekt / Einheit / Mieter / Vorauszahlung <Jahr>
    string Bezeichnung,
    string Details,
    string Aktion);        // neu / ergänzt / vorhanden / Hinweis / Abrechnung neu / übernommen

public static class ImportUebernahme
{
    /// <summary>
    /// Every comparison of names, streets and unit numbers goes through this key, so matching
    /// follows ExcelImport.Schluessel rather than the raw text.
    /// </summary>
    static string K(string? s) => ExcelImport.Schluessel(s);

    /// <summary>
    /// Übernimmt die Importdaten. Bereits vorhandene Objekte, Wohnungen
    /// und Mieter werden erkannt und nur ergänzt – nichts wird doppelt
    /// angelegt und nichts vorhandenes überschrieben (außer einem früheren
    /// Einzug und einer abweichenden Personenzahl aus der Excel-Datei).
    /// Mit <paramref name="ausfuehren"/> false wird nur geprüft.
    /// </summary>
    public static List<ImportZeile> Anwenden(Datenbestand bestand, ImportDaten daten,
        bool sollStattBezahlt, bool ausfuehren, Func<Objekt, int, Abrechnung> abrechnungAnlegen)
    {
        var z = new List<ImportZeile>();

        foreach (var io in daten.Objekte)
        {
            // Objekt suchen: Name oder Straße passt
            var o = bestand.Objekte.FirstOrDefault(x =>
                K(x.Name) == K(io.Strasse) || K(x.Strasse) == K(io.Strasse));
            // The imported street is compared with both the name and the street of stored objects,
            // so an object renamed to its street still matches.
            if (o is null)
            {
                o = new Objekt
                {
                    Name = io.Strasse, Strasse = io.Strasse,
                    Plz = io.Plz, Ort = io.Ort, Vermieter = io.Vermieter
                };
                // In preview mode the new object stays detached, but units and tenants are still
                // attached to it locally, so the preview lists them too.
                if (ausfuehren) bestand.Objekte.Add(o);
                z.Add(new ImportZeile(io.Strasse, "Objekt", io.Strasse,
                    $"{io.Plz} {io.Ort}".Trim() + (io.Vermieter != "" ? $" · Vermieter: {io.Vermieter}" : ""), "neu"));
            }
            else
            {
                // Ergänzen wo noch leer
                if (o.Vermieter == "" && io.Vermieter != "")
                    z.Add(new ImportZeile(io.Strasse, "Objekt", io.Strasse, $"Vermieter: {io.Vermieter}", "ergänzt"));
                // Only empty fields are filled. Only the landlord gets an "ergänzt" row; filling
                // street, postcode or town is not reported.
                if (ausfuehren)
                {
                    if (o.Strasse == "") o.Strasse = io.Strasse;
                    if (o.Plz == "") o.Plz = io.Plz;
                    if (o.Ort == "") o.Ort = io.Ort;
                    if (o.Vermieter == "") o.Vermieter = io.Vermieter;
                }
            }

            // Keys come from K(Nummer). If two stored units produce the same key, ToDictionary
            // throws.
            var einheiten = o.Einheiten.ToDictionary(e => K(e.Nummer), e => e);

            // This returns the existing unit for the number or creates one. The new unit is stored
            // in the local dictionary even in preview mode, so a unit named again by later tenant
            // rows yields only one "neu" row. The type is Gewerbe when the note or number contains
            // one of the listed words, ignoring case, for example number "Lager 2"; otherwise it
            // is Wohnung.
            Einheit EnsureEinheit(string nummer, ImportEinheit? ie)
            {
                if (einheiten.TryGetValue(K(nummer), out var had)) return had;
                var neu = new Einheit
                {
                    Nummer = nummer,
                    Lage = ie?.Lage ?? "",
                    Flaeche = ie?.Flaeche ?? 0,
                    Art = Regex.IsMatch((ie?.Notiz ?? "") + " " + nummer,
                        "gewerbe|werkstatt|lager|büro", RegexOptions.IgnoreCase) ? "Gewerbe" : "Wohnung"
                };
                einheiten[K(nummer)] = neu;
                if (ausfuehren) o.Einheiten.Add(neu);
                z.Add(new ImportZeile(io.Strasse, "Einheit", nummer,
                    (neu.Flaeche > 0 ? neu.Flaeche.ToString("N2", De) + " m²" : "⚠ Fläche fehlt") +
                    (neu.Lage != "" ? " · " + neu.Lage : ""), "neu"));
                return neu;
            }

            // Wohnungsblatt: Fläche/Lage auch für vorhandene nachtragen, wenn leer
            foreach (var ie in io.Einheiten)
            {
                if (einheiten.TryGetValue(K(ie.Nummer), out var e))
                {
                    var aend = new List<string>();
                    // A stored area of 0 counts as missing and is filled. A different positive
                    // area only yields a Hinweis row and is never overwritten.
                    if (e.Flaeche == 0 && ie.Flaeche > 0)
                    {
                        aend.Add($"Fläche {ie.Flaeche.Value.ToString("N2", De)} m²");
                        if (ausfuehren) e.Flaeche = ie.Flaeche.Value;
                    }
                    else if (ie.Flaeche > 0 && e.Flaeche != ie.Flaeche.Value)
                        z.Add(new ImportZeile(io.Strasse, "Einheit", ie.Nummer,
                            $"⚠ Fläche in Excel {ie.Flaeche.Value.ToString("N2", De)} m², im Programm {e.Flaeche.ToString("N2", De)} m² – nicht geändert", "Hinweis"));
                    if (e.Lage == "" && ie.Lage != "") { aend.Add($"Lage {ie.Lage}"); if (ausfuehren) e.Lage = ie.Lage; }
                    if (aend.Count > 0)
                        z.Add(new ImportZeile(io.Strasse, "Einheit", ie.Nummer, string.Join(" · ", aend), "ergänzt"));
                }
                else
                    EnsureEinheit(ie.Nummer, ie); // fehlt noch ganz
            }

            // This is the highest year among the tenant rows. Max over nullable ints gives null
            // when no row has a year, and then the comparison below is never true.
            var letztes = io.Mieter.Max(m => m.Jahr);
            // fehlenden Auszug aus dem letzten Abrechnungsjahr herleiten (Vorjahresliste)
            foreach (var g in io.Mieter.Where(m => m.Jahr.HasValue)
                         .GroupBy(m => K(m.Einheit) + "|" + K(m.Nachname) + "|" + K(m.Vorname)))
            {
                // For each person in a unit, the latest row is checked. Example: rows for 2021 and
                // 2022 with letztes 2023, and no move-out in 2022, get Auszug 31.12.2022. This
                // writes into the import records in both modes.
                var last = g.OrderBy(m => m.Jahr).Last();
                if (last.Jahr < letztes && last.Auszug is null)
                    last.Auszug = new DateTime(last.Jahr!.Value, 12, 31);
            }

            var mieterListe = o.Mieter.ToList();
            // Rows run by year, with rows without a year first. A tenant created from an earlier
            // year is found again by a later year's row through mieterListe.
            foreach (var im in io.Mieter.OrderBy(m => m.Jahr ?? 0))
            {
                var einheit = EnsureEinheit(im.Einheit,
                    io.Einheiten.FirstOrDefault(x => K(x.Nummer) == K(im.Einheit)));

                Mieter? mieter = mieterListe.FirstOrDefault(m =>
                    m.EinheitId == einheit.Id && K(m.Name) == K(im.Nachname) && K(m.Vorname) == K(im.Vorname));
                var hinweis = string.Join(", ", new[] { im.Nachname, im.Vorname }.Where(s => s != ""));
                var zeitraum = (im.Einzug is { } einzug ? "ab " + einzug.ToString("dd.MM.yyyy") : "Einzug unbekannt") +
                               (im.Auszug is { } auszug ? " bis " + auszug.ToString("dd.MM.yyyy") : "");

                if (mieter is null)
                {
                    // Without a person count, 1 is assumed and PersonenUnklar marks it. Without a
                    // move-in date, 1 January of the row's year is used, or of last year if the
                    // row has no year.
                    mieter = new Mieter
                    {
                        EinheitId = einheit.Id, Name = im.Nachname, Vorname = im.Vorname,
                        Anrede = "", Personen = im.Personen ?? 1, PersonenUnklar = im.Personen is null,
                        Einzug = im.Einzug ?? new DateTime(im.Jahr ?? DateTime.Today.Year - 1, 1, 1),
                        Auszug = im.Auszug
                    };
                    if (ausfuehren) o.Mieter.Add(mieter);
                    // The new tenant is added to the local list in both modes, so a later row for
                    // the same person takes the merge branch instead of creating a duplicate.
                    mieterListe.Add(mieter);
                    z.Add(new ImportZeile(io.Strasse, "Mieter", $"{hinweis} ({im.Einheit})",
                        $"{zeitraum} · {(im.Personen is { } p ? $"{p} Pers." : "Personen unbekannt (1 angenommen)")}", "neu"));
                }
                else
                {
                    // nur fehlendes ergänzen
                    var aend = new List<string>();
                    // Move-in is only moved earlier. Move-out is only set when none exists and it
                    // is not before move-in. The person count is replaced whenever it differs.
                    if (im.Einzug is { } ein && ein < mieter.Einzug) { aend.Add($"Einzug {ein:dd.MM.yyyy}"); if (ausfuehren) mieter.Einzug = ein; }
                    if (im.Auszug is { } aus && mieter.Auszug is null && aus >= mieter.Einzug) { aend.Add($"Auszug {aus:dd.MM.yyyy}"); if (ausfuehren) mieter.Auszug = aus; }
                    if (im.Personen is { } pers && pers != mieter.Personen) { aend.Add($"{pers} Personen"); if (ausfuehren) mieter.Personen = pers; }

                    // The stored tenant is left unchanged. A copy with the values the import would
                    // set replaces it in the local list, so later rows compare against that state
                    // and do not report the same change twice.
                    if (!ausfuehren)
                    {
                        var kopie = new Mieter
                        {
                            Id = mieter.Id, EinheitId = mieter.EinheitId, Name = mieter.Name, Vorname = mieter.Vorname,
                            Personen = im.Personen ?? mieter.Personen,
                            Einzug = im.Einzug is { } s && s < mieter.Einzug ? s : mieter.Einzug,
                            Auszug = mieter.Auszug ?? (im.Auszug >= mieter.Einzug ? im.Auszug : null)
                        };
                        mieter = kopie;
                        mieterListe[mieterListe.FindIndex(x => x.Id == mieter.Id)] = mieter;
                    }

                    z.Add(new ImportZeile(io.Strasse, "Mieter", $"{hinweis} ({im.Einheit})",
                        aend.Count > 0 ? string.Join(" · ", aend) : "bereits vorhanden", aend.Count > 0 ? "ergänzt" : "vorhanden"));
                }

                // Vorauszahlung ins passende Abrechnungsjahr (falls in der Datei geplant)
                if (im.Jahr is { } jahr && im.MonateSoll > 0)
                {
                    // sollStattBezahlt picks the planned amount instead of the amount actually
                    // received.
                    var betrag = sollStattBezahlt ? im.VorauszahlungSoll : im.VorauszahlungBezahlt;
                    // The statement for a year is found by the year of its start date.
                    var abr = o.Abrechnungen.FirstOrDefault(a => a.Von.Year == jahr);
                    var txt = $"{betrag.ToString("N2", De)} € · {im.MonateBezahlt} von {im.MonateSoll} Monaten mit Zahlungseingang";
                    if (im.MonateBezahlt < im.MonateSoll) txt = "⚠ " + txt;
                    if (betrag == 0) txt = "⚠ keine Vorauszahlung (Bekovz. 0 oder leer) · " + txt;
                    z.Add(new ImportZeile(io.Strasse, $"Vorauszahlung {jahr}", $"{hinweis} ({im.Einheit})", txt,
                        abr is null ? "Abrechnung neu" : "übernommen"));
                    if (ausfuehren)
                    {
                        // A statement is only created through the callback when executing. In
                        // preview mode, every row of that year therefore shows "Abrechnung neu".
                        abr ??= abrechnungAnlegen(o, jahr);
                        var konto = abr.Konten.FirstOrDefault(k => k.MieterId == mieter.Id);
                        if (konto is null) { konto = new MieterKonto { MieterId = mieter.Id }; abr.Konten.Add(konto); }
                        // The amount replaces the account's prepayment rather than adding to it,
                        // so the last row per tenant and year wins.
                        konto.Vorauszahlungen = betrag;
                    }
                }
            }

            // Hinweis: derselbe Name in mehreren Wohnungen
            foreach (var g in io.Mieter.GroupBy(m => K(m.Nachname) + "|" + K(m.Vorname))
                         .Where(g => g.Select(m => K(m.Einheit)).Distinct().Count() > 1))
            {
                // One note is written per name. It lists the unit of every row, so a unit appears
                // once per year the person is listed there.
                z.Add(new ImportZeile(io.Strasse, "Mieter", $"{g.First().Nachname}, {g.First().Vorname}",
                    "⚠ steht in mehreren Wohnungen: " + string.Join(", ", g.Select(m => m.Einheit)) + " – bitte prüfen", "Hinweis"));
            }
        }

        return z;
    }

    /// <summary>
    /// Amounts are formatted with German culture, so N2 turns 1234.5 into "1.234,50".
    /// </summary>
    private static readonly System.Globalization.CultureInfo De =
        System.Globalization.CultureInfo.GetCultureInfo("de-DE");
}
