/*
 * Reads Excel workbooks and merges their tenant and unit sheets into one ImportDaten: objects
 * matched by street, units by number within an object, tenants by unit, year and name. Lesen reads
 * each file through DateiLesen, which finds the header row, the property, the year and any unit
 * prefix per sheet. Older duplicate payment lists are then dropped, and each remaining sheet goes
 * to MieterLesen or WohnungenLesen. Values already set are only filled when still empty, so the
 * sheet read first wins for those fields. Problems are collected as warnings instead of stopping
 * the import.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ExcelDataReader;

namespace Nebenkostenabrechnung.Services;

/// <summary>
/// Excel-Listen (Mieter-/Wohnungsliste) als Datenquelle.
/// Ein Arbeitsblatt wird als Tabelle gelesen: die Kopfzeile benennt die Spalten,
/// unter ihr stehen die Einheiten bzw. Mieter.
/// </summary>
public static class ExcelImport
{
    /// <summary>
    /// Runs before any member is used, so the code page provider is registered before the first
    /// CreateReader call decodes a workbook.
    /// </summary>
    static ExcelImport() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); // für ältere .xls-Dateien

    /// <summary>Ein gelesenes Arbeitsblatt mit Datei- und Blattnamen.</summary>
    private record Blatt(string Datei, DateTime Stand, string Name, List<object[]> Zeilen, int Kopf,
        Dictionary<string, int> Spalten, string Liegenschaft, string Praefix, int? Jahr)
    {
        /// <summary>Datei- und Blattname für Meldungen.</summary>
        public string Quelle => Path.GetFileName(Datei) + " › " + Name;

        /// <summary>Monatsspalten oder „Gesamt NK“ vorhanden.</summary>
        public bool HatZahlungen => Spalten.ContainsKey("monat0") || Spalten.ContainsKey("nkgesamt");

        /// <summary>Straßen der Liegenschaften wie in MieterLesen: aus der Spalte je Zeile, sonst über dem Kopf.</summary>
        public string Strassen => string.Join("|", (Spalten.ContainsKey("liegenschaft")
                ? Zeilen.Skip(Kopf + 1).Select(z => Feld(z, Spalten, "liegenschaft")) : [Liegenschaft])
            .Select(l => Schluessel(AdresseZerlegen(l).Strasse)).Where(s => s != "").Distinct().Order());
    }

    /// <summary>Beschriftungen der Monatsspalten Jan … Dez.</summary>
    private static readonly string[] Monate = { "jan", "feb", "märz", "april", "mai", "juni", "juli", "aug", "sept", "okt", "nov", "dez" };

    /// <summary>„Leerstand“ bzw. „leer“ statt eines Mieternamens.</summary>
    private static readonly Regex Leerstand = new("^leer(stand)?$", RegexOptions.IgnoreCase);

    /// <summary>
    /// Schlüssel für den Abgleich von Schreibweisen: klein geschrieben, ohne
    /// Leerzeichen und Punkte.
    /// </summary>
    public static string Schluessel(string s) => Regex.Replace((s ?? "").ToLowerInvariant(), @"[\s\.]", "");

    // ------------------------------------------------------------------ Einlesen

    public static ImportDaten Lesen(IEnumerable<string> dateien)
    {
        var daten = new ImportDaten();
        var alleBlätter = new List<Blatt>();
        foreach (var datei in dateien)
        {
            // One failing file only adds a warning and the loop goes on. IOException is reported
            // as unreadable, while any other exception is reported as not a readable Excel file.
            try
            {
                alleBlätter.AddRange(DateiLesen(datei));
            }
            catch (IOException e)
            {
                daten.Warnungen.Add(Path.GetFileName(datei) + ": Datei konnte nicht gelesen werden (" + e.Message + ").");
            }
            catch (Exception e)
            {
                daten.Warnungen.Add(Path.GetFileName(datei) + ": keine lesbare Excel-Datei (" + e.Message + ").");
            }
        }
        // Dieselbe Zahlungsliste (Objekt, Präfix, Jahr) in mehreren Dateien:
        // die neuere Datei wird genommen.
        var alt = alleBlätter
            .Where(b => b.HatZahlungen && b.Jahr != null)
            .GroupBy(b => (b.Strassen, Schluessel(b.Praefix), b.Jahr))
            .Where(g => g.Count() > 1);
        // Only sheets with payment columns and a known year take part, grouped by their normalized
        // streets, prefix and year. Of each group with more than one sheet, only the one with the
        // latest file write time is kept.
        foreach (var g in alt)
        {
            var neueste = g.OrderByDescending(b => b.Stand).First();
            foreach (var b in g.Where(b => b != neueste).ToList())
            {
                alleBlätter.Remove(b);
                daten.Warnungen.Add($"{b.Quelle}: ebenfalls Zahlungsliste {g.Key.Item3} – ignoriert, verwendet wird die neuere Datei {neueste.Quelle}.");
            }
        }

        // Sheets are processed in file order, so fields that are only filled when empty come from
        // the earliest file. A "nachname" column makes a sheet a tenant list, otherwise it is read
        // as a unit list.
        foreach (var blatt in alleBlätter)
        {
            if (blatt.Spalten.ContainsKey("nachname"))
                MieterLesen(blatt.Zeilen, blatt.Kopf, blatt.Spalten, blatt.Liegenschaft, blatt.Praefix, blatt.Jahr, daten, blatt.Quelle);
            else
                WohnungenLesen(blatt.Zeilen, blatt.Kopf, blatt.Spalten, blatt.Liegenschaft, daten, blatt.Quelle);
            daten.GeleseneTabellen.Add(blatt.Quelle);
        }
        return daten;
    }

    private static List<Blatt> DateiLesen(string datei)
    {
        var rohe = new List<(string Name, List<object[]> Zeilen)>();
        using (var strom = File.Open(datei, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) // geöffnete Excel-Datei
        using (var reader = ExcelReaderFactory.CreateReader(strom))
            do
            {
                var zeilen = new List<object[]>();
                // Each row becomes an array of the sheet's FieldCount, so column indexes from the
                // header apply to every row of the same sheet.
                while (reader.Read())
                {
                    var rec = new object[reader.FieldCount];
                    reader.GetValues(rec);
                    zeilen.Add(rec);
                }
                rohe.Add((reader.Name, zeilen));
            } while (reader.NextResult());

        var dateiname = Path.GetFileName(datei);
        var ergebnis = new List<(string name, List<object[]> zeilen, int kopf, Dictionary<string, int> sp, string liegenschaft)>();
        foreach (var (name, zeilen) in rohe)
        {
            // Sheets without a recognizable header row within the first rows are skipped without a
            // warning.
            var (kopf, sp) = KopfSuchen(zeilen);
            if (kopf < 0) continue;
            // A tenant sheet needs unit and surname plus at least one of the month, total, BEKOVZ
            // or property columns. A unit sheet needs unit and area and no surname; all other
            // sheets are dropped.
            bool mieter = sp.ContainsKey("nachname") && sp.ContainsKey("einheit")
                          && (sp.ContainsKey("monat0") || sp.ContainsKey("nkgesamt") || sp.ContainsKey("bekovz") || sp.ContainsKey("liegenschaft"));
            bool wohnungen =
                !sp.ContainsKey("nachname") && sp.ContainsKey("einheit") && sp.ContainsKey("flaeche");
            if (!mieter && !wohnungen) continue;
            ergebnis.Add((name, zeilen, kopf, sp, LiegenschaftSuchen(zeilen, kopf)));
        }

        // Stehen mehrere Blätter derselben Liegenschaft in einer Datei, wird der
        // Blattname (ohne Jahreszahl) zum Präfix der Einheiten.
        var mehrfach = ergebnis
            .Where(t => t.liegenschaft != "")
            .GroupBy(t => Schluessel(AdresseZerlegen(t.liegenschaft).Strasse))
            .Where(g => g.Count() > 1)
            .SelectMany(g => g)
            .Select(t => t.name)
            .ToHashSet();
        // The write time is the file's "Stand" and decides which duplicate payment list counts as
        // newer in Lesen.
        var stand = File.GetLastWriteTime(datei);
        // The prefix is only set for sheets whose property street occurs on several sheets of this
        // file. It is the sheet name with four-digit years from 1900 to 2099 removed, e.g. "Haus A
        // 2024" gives "Haus A".
        return ergebnis
            .Select(t => new Blatt(datei, stand, t.name, t.zeilen, t.kopf, t.sp,
                t.liegenschaft,
                mehrfach.Contains(t.name)
                    ? Regex.Replace(t.name, @"\b(19|20)\d{2}\b", "").Trim()
                    : "",
                JahrSuchen(t.zeilen, t.kopf, t.name, dateiname)))
            .ToList();
    }

    /// <summary>Die Kopfzeile ist die erste Zeile mit Spaltenbeschriftungen.</summary>
    private static (int Zeile, Dictionary<string, int> Spalten) KopfSuchen(List<object[]> zeilen)
    {
        // Only the first 15 rows are searched for a header.
        for (int i = 0; i < Math.Min(zeilen.Count, 15); i++)
        {
            var sp = new Dictionary<string, int>();
            for (int c = 0; c < zeilen[i].Length; c++)
            {
                // Labels are lower-cased, stripped of "*" and "€", trimmed, and a trailing dot is
                // removed, so "Whg." and "WHG" both become "whg".
                var t = Text(zeilen[i][c]).ToLowerInvariant().Replace("*", "").Replace("€", "").Trim().TrimEnd('.').Trim();
                string feld = t switch
                {
                    "whg" or "wohnung" or "einheit" or "wohnung/bezeichnung" => "einheit",
                    "mieter nachname" or "nachname" => "nachname",
                    "vorname" or "mieter vorname" => "vorname",
                    "qm" or "fläche m²" or "fläche" or "wohnfläche" or "fläche (m²)" => "flaeche",
                    "bekovz." or "bekovz" or "nebenkosten" or "nk-vz" => "bekovz",
                    "lage/etage" or "etage" or "lage" => "lage",
                    "personen" => "personen",
                    "einzug" or "mietbeginn" or "mieter seit" => "einzug",
                    "auszug" or "mietende" => "auszug",
                    "zeitraum monate" or "monate" => "monate",
                    _ when Regex.IsMatch(t, @"^gesamt nk\b") => "nkgesamt", // Gesamt NK, Gesamt NK 2025
                    "aktiv (ja/nein)" or "aktiv" => "aktiv",
                    "liegenschaft" => "liegenschaft",
                    "notiz" or "bemerkung" => "notiz",
                    _ => null,
                };
                // Month labels override the switch result, e.g. "Jan" maps to "monat0" and "Dez"
                // to "monat11".
                var monat = Array.IndexOf(Monate, t);
                if (monat >= 0) feld = "monat" + monat;
                // If several columns map to the same field, the leftmost one is kept.
                if (feld != null && !sp.ContainsKey(feld)) sp[feld] = c;
            }
            // The first row with a unit column and either a surname or an area column is the
            // header; its index and the column map are returned.
            if (sp.ContainsKey("einheit") && (sp.ContainsKey("nachname") || sp.ContainsKey("flaeche")))
                return (i, sp);
        }
        // -1 tells DateiLesen that the sheet has no header.
        return (-1, new());
    }

    /// <summary>
    /// Liegenschaft aus den Zeilen über der Kopfzeile („Liegenschaft“ bzw. „Objekt“);
    /// fehlt sie, wird ein leerer Wert geliefert.
    /// </summary>
    private static string LiegenschaftSuchen(List<object[]> zeilen, int kopf)
        => KopfWert(zeilen, kopf, "liegenschaft", "objekt");

    /// <summary>Vermieter ohne Anschrift: alles ab dem ersten Teil mit einer Ziffer (Hausnummer, PLZ) entfällt.</summary>
    private static string NameOhneAnschrift(string s)
    {
        // E.g. "A. Beispiel, Hauptstr. 5, 12345 Ort" gives "A. Beispiel". If the first part
        // already contains a digit, or no part does, all parts are kept.
        var teile = s.Split(',').Select(t => t.Trim()).Where(t => t != "").ToList();
        var erste = teile.FindIndex(t => Regex.IsMatch(t, @"\d")); // erstes Teil mit Hausnummer bzw. PLZ
        var nur = erste > 0 ? teile.Take(erste) : teile;
        return string.Join(", ", nur);
    }

    /// <summary>Wert zur ersten Beschriftung: erste nicht leere Zelle rechts daneben.</summary>
    private static string KopfWert(List<object[]> zeilen, int kopf, params string[] beschriftungen)
    {
        // Only rows above the header are searched. Labels match by prefix, so "Liegenschaft:"
        // matches "liegenschaft". A label without a non-empty cell to its right lets the search
        // continue.
        for (int i = 0; i < kopf; i++)
        {
            var z = zeilen[i];
            for (int c = 0; c < z.Length - 1; c++)
            {
                var b = Text(z[c]).ToLowerInvariant();
                if (beschriftungen.Any(b.StartsWith))
                    for (int d = c + 1; d < z.Length; d++)
                        if (Text(z[d]) != "") return Text(z[d]);
            }
        }
        return "";
    }

    /// <summary>Berechnungsjahr: im Blattnamen, sonst in den Kopfzeilen – sonst der Dateiname.</summary>
    private static int? JahrSuchen(List<object[]> zeilen, int kopf, string blatt, string datei)
    {
        // Texts are searched in this order: sheet name, cells above the header row by row, then
        // file name. The first year from 2000 to 2099 wins, e.g. sheet "NK" in "Mieter 2024.xlsx"
        // gives 2024.
        var texte = new List<string> { blatt };
        for (int i = 0; i < kopf; i++) texte.AddRange(zeilen[i].Select(Text));
        texte.Add(datei);
        foreach (var t in texte)
        {
            var m = Regex.Match(t, @"\b(20\d{2})\b");
            if (m.Success) return int.Parse(m.Value);
        }
        return null;
    }

    /// <summary>„Musterstraße 1, 12345 Musterstadt“ in Straße, PLZ und Ort zerlegt.</summary>
    public static (string Strasse, string Plz, string Ort) AdresseZerlegen(string s)
    {
        // Whitespace is collapsed first. The split needs a comma or " in" before a five-digit
        // postcode, e.g. "Hauptstr. 3 in 12345 Ort" gives ("Hauptstr. 3", "12345", "Ort"). Without
        // a match, the whole text becomes the street with empty postcode and town.
        s = Regex.Replace(s, @"\s+", " ").Trim();
        var m = Regex.Match(s, @"^(?<str>.+?)(?:,|\s+in)\s+(?<plz>\d{5})\s+(?<ort>.+)$");
        return m.Success
            ? (m.Groups["str"].Value.Trim().TrimEnd(','), m.Groups["plz"].Value, m.Groups["ort"].Value.Trim())
            : (s.TrimEnd(' ', ','), "", "");
    }

    /// <summary>
    /// Streets are compared by Schluessel, so "Hauptstr. 3" and "hauptstr 3" share one object.
    /// Postcode and town are only taken while still empty.
    /// </summary>
    private static ImportObjekt ObjektHolen(ImportDaten daten, string liegenschaft)
    {
        var (strasse, plz, ort) = AdresseZerlegen(liegenschaft);
        var o = daten.Objekte.FirstOrDefault(x => Schluessel(x.Strasse) == Schluessel(strasse));
        if (o == null) { o = new ImportObjekt { Strasse = strasse }; daten.Objekte.Add(o); }
        if (o.Plz == "") o.Plz = plz;
        if (o.Ort == "") o.Ort = ort;
        return o;
    }

    /// <summary>
    /// Unit numbers are matched with Schluessel as well, so "1.OG" and "1 OG" resolve to the same
    /// unit.
    /// </summary>
    private static ImportEinheit EinheitHolen(ImportObjekt o, string nummer)
    {
        var e = o.Einheiten.FirstOrDefault(x => Schluessel(x.Nummer) == Schluessel(nummer));
        if (e == null) { e = new ImportEinheit { Nummer = nummer }; o.Einheiten.Add(e); }
        return e;
    }

    // ------------------------------------------------------------------ Wohnungsliste

    private static void WohnungenLesen(List<object[]> zeilen, int kopf, Dictionary<string, int> sp, string liegenschaft, ImportDaten daten, string quelle)
    {
        // A property column in the row takes precedence over the one above the header. Area,
        // position and note are only set when the unit has none yet.
        for (int i = kopf + 1; i < zeilen.Count; i++)
        {
            var z = zeilen[i];
            var nummer = Feld(z, sp, "einheit");
            if (nummer == "") continue;
            var lieg = sp.ContainsKey("liegenschaft") ? Feld(z, sp, "liegenschaft") : liegenschaft;
            if (lieg == "") { daten.Warnungen.Add(quelle + ": Wohnung „" + nummer + "“ ohne Liegenschaft – übersprungen."); continue; }
            var e = EinheitHolen(ObjektHolen(daten, lieg), nummer);
            e.Flaeche ??= Zahl(Wert(z, sp, "flaeche"));
            if (e.Lage == "") e.Lage = Feld(z, sp, "lage");
            if (e.Notiz == "") e.Notiz = Feld(z, sp, "notiz");
        }
    }

    // ------------------------------------------------------------------ Mieterliste

    private static void MieterLesen(List<object[]> zeilen, int kopf, Dictionary<string, int> sp, string liegenschaft, string praefix, int? jahr, ImportDaten daten, string quelle)
    {
        // Zwei Formate der Mieterliste:
        //  zwölf Monatsspalten Jan … Dez (Einträge je Monat, „x“ = nicht berücksichtigt)
        //  oder Zeitraum Monate („x/xx NK“) mit Gesamt NK und BEKOVZ.
        var monatsSpalten = Enumerable.Range(0, 12).All(i => sp.ContainsKey("monat" + i));
        // The period format is only used when the twelve month columns are not all present.
        var zeitraum = !monatsSpalten && sp.ContainsKey("nkgesamt");
        if ((monatsSpalten || zeitraum) && jahr == null)
            daten.Warnungen.Add(quelle + ": Jahr nicht erkennbar – Vorauszahlungen werden nicht übernommen.");

        // The landlord is taken from the area above the header and stored on each object that has
        // none yet.
        var vermieter = NameOhneAnschrift(KopfWert(zeilen, kopf, "vermieter", "eigentümer"));
        // These carry the last unit number and area to following rows without a unit number, such
        // as further tenants of the same flat. Both are reset when a new number appears.
        string letzteEinheit = "";
        decimal? letzteFlaeche = null;
        var gelesen = new HashSet<ImportMieter>();
        for (int i = kopf + 1; i < zeilen.Count; i++)
        {
            var z = zeilen[i];
            var nummer = Feld(z, sp, "einheit");
            var nachname = Feld(z, sp, "nachname");
            var vorname = Feld(z, sp, "vorname");
            if (nummer == "" && nachname == "") continue;
            // Rows without a surname are only kept if they have a numeric area or BEKOVZ; such
            // rows can still create the unit and set its area.
            if (nachname == "" && (Zahl(Wert(z, sp, "flaeche")) ?? Zahl(Wert(z, sp, "bekovz"))) == null) continue;

            // Einheitennummer bzw. Fläche wie in der Wohnungsliste nur einmal je Wohnung
            if (nummer != "") { letzteEinheit = nummer; letzteFlaeche = null; }
            if (letzteEinheit == "")
            {
                daten.Warnungen.Add($"{quelle}, Zeile {i + 1}: „{nachname}“ ohne Wohnung – übersprungen.");
                continue;
            }
            var lieg = sp.ContainsKey("liegenschaft") ? Feld(z, sp, "liegenschaft") : liegenschaft;
            // Returning here stops the whole sheet. Objects, units and tenants from earlier rows
            // stay in the data.
            if (lieg == "") { daten.Warnungen.Add(quelle + ": keine Liegenschaft erkennbar – Tabelle übersprungen."); return; }
            var obj = ObjektHolen(daten, lieg);
            if (obj.Vermieter == "") obj.Vermieter = vermieter;
            // With a prefix, the unit becomes e.g. "Haus A 3", keeping equal numbers from
            // different sheets of the same property apart.
            var nr = praefix == "" ? letzteEinheit : praefix + " " + letzteEinheit;
            var e = EinheitHolen(obj, nr);
            var flaeche = Zahl(Wert(z, sp, "flaeche"));
            // Only a positive area is carried over, and it is written only into a unit without an
            // area or with area 0.
            if (flaeche is > 0) letzteFlaeche = flaeche;
            if (e.Flaeche is null or 0) { if (letzteFlaeche is > 0) e.Flaeche = letzteFlaeche; }
            if (e.Lage == "") e.Lage = Feld(z, sp, "lage");
            // Vacant rows still create the unit and its area above but add no tenant.
            if (nachname == "" || Leerstand.IsMatch(nachname)) continue;

            if (sp.ContainsKey("aktiv") && Feld(z, sp, "aktiv").Equals("nein", StringComparison.OrdinalIgnoreCase))
            {
                // „nein“ = Mieter ausgezogen: mit Auszugsdatum wird er übernommen, sonst ist
                // der Eintrag ohne vernünftigen Berechnungszeitraum – dann lieber melden als zu raten.
                var auszug = Datum(Wert(z, sp, "auszug"));
                if (auszug == null)
                {
                    daten.Warnungen.Add($"{quelle}: „{nachname}, {vorname}“ ({nr}) ist als nicht aktiv markiert und hat kein Auszugsdatum – nicht übernommen.");
                    continue;
                }
            }
            // Nur Listen mit Monatsspalten oder Zeitraum gehören zu einem Jahr;
            // sonst wird der Mieter ohne Jahr geführt.
            var eintragJahr = monatsSpalten || zeitraum ? jahr : null;
            // A tenant is identified by unit, year, surname and first name via Schluessel. The
            // same person in several rows or sheets of one year accumulates into one entry.
            var m = obj.Mieter.FirstOrDefault(x => Schluessel(x.Einheit) == Schluessel(nr) && x.Jahr == eintragJahr
                && Schluessel(x.Nachname) == Schluessel(nachname) && Schluessel(x.Vorname) == Schluessel(vorname));
            if (m == null) { m = new ImportMieter { Einheit = nr, Nachname = nachname, Vorname = vorname, Jahr = eintragJahr }; obj.Mieter.Add(m); }
            // Collects the tenants touched by this sheet for the move-in and move-out completion
            // after the loop.
            gelesen.Add(m);
            var personen = Zahl(Wert(z, sp, "personen"));
            // Only positive counts are used; the cast drops any fractional part.
            if (personen is > 0) m.Personen = (int)personen.Value;
            // The first date found stays; later rows only fill a missing date.
            m.Einzug ??= Datum(Wert(z, sp, "einzug"));
            m.Auszug ??= Datum(Wert(z, sp, "auszug"));

            // Without a year, tenants are kept but no payments are added.
            if (jahr is null) continue;
            if (zeitraum)
            {
                var monate = Feld(z, sp, "monate");
                var nkMonate = Regex.Match(monate, @"(\d+)\s*NK", RegexOptions.IgnoreCase);
                var ersteZahl = Regex.Match(monate, @"\d+");
                // "6/12 NK" gives 6 via the "NK" match; without "NK" the first number is used, and
                // with no digits the months are 0.
                var zeitMonate = nkMonate.Success ? int.Parse(nkMonate.Groups[1].Value)
                    : ersteZahl.Success ? int.Parse(ersteZahl.Value) : 0;
                var rate = Zahl(Wert(z, sp, "bekovz")) ?? 0;
                var gesamt = Zahl(Wert(z, sp, "nkgesamt")) ?? 0;
                if (zeitMonate != 0 || gesamt != 0)
                {
                    m.MonateSoll += zeitMonate;
                    // E.g. 6 months, rate 150, total 750: paid months min(6, round(5)) = 5, due
                    // 900, paid 750. Math.Round rounds halves to even. With no rate but a positive
                    // total, all months count as paid.
                    m.MonateBezahlt += rate > 0 ? Math.Min(zeitMonate, (int)Math.Round(gesamt / rate)) : gesamt > 0 ? zeitMonate : 0;
                    m.VorauszahlungSoll += rate * zeitMonate;
                    m.VorauszahlungBezahlt += gesamt;
                }
                continue;
            }
            if (!monatsSpalten) continue;
            // „x“ heißt „nicht berücksichtigt“ – für diese Monate wird keine BEKOVZ verlangt.
            decimal betrag = Zahl(Wert(z, sp, "bekovz")) ?? 0;
            int soll = 0, bezahlt = 0;
            // "x" months are not due; empty months are due but unpaid; any other content counts as
            // paid. E.g. Jan–Mar "x" and June empty at rate 100 gives 9 due, 8 paid, 900 due and
            // 800 paid.
            for (int monatNr = 0; monatNr < 12; monatNr++)
            {
                var monat = Feld(z, sp, "monat" + monatNr);
                if (monat.Equals("x", StringComparison.OrdinalIgnoreCase)) continue;
                soll++;
                if (monat != "") bezahlt++;
                m.ErsterMonat = Math.Min(m.ErsterMonat, monatNr);
                m.LetzterMonat = Math.Max(m.LetzterMonat, monatNr);
            }
            // A row with every month marked "x" adds nothing.
            if (soll == 0) continue;
            m.MonateSoll += soll;
            m.MonateBezahlt += bezahlt;
            m.VorauszahlungSoll += betrag * soll;
            m.VorauszahlungBezahlt += betrag * bezahlt;
        }

        // Zeitraum ergänzen, wenn Ein-/Auszug fehlen: Ersatzwerte aus dem belegten Zeitraum.
        foreach (var m in gelesen.Where(m => m.Jahr != null && m.LetzterMonat >= 0))
        {
            var j = m.Jahr!.Value;
            // Runs after all rows, so months from several rows combine. E.g. first month 3 and
            // last month 8 in 2024 give move-in 01.04.2024 and move-out 30.09.2024; a tenant due
            // from January or through December gets no substitute date.
            if (m.Einzug == null && m.ErsterMonat > 0) m.Einzug = new DateTime(j, m.ErsterMonat + 1, 1);
            if (m.Auszug == null && m.LetzterMonat < 11) m.Auszug = new DateTime(j, m.LetzterMonat + 1, 1).AddMonths(1).AddDays(-1);
        }
    }

    // ------------------------------------------------------------------ Zellenwerte

    private static object? Wert(object[] z, Dictionary<string, int> sp, string feld)
        => sp.TryGetValue(feld, out var i) && i < z.Length ? z[i] : null;

    /// <summary>
    /// Yields "" for a missing column or a row too short for it, through Wert returning null.
    /// </summary>
    private static string Feld(object[] z, Dictionary<string, int> sp, string feld) => Text(Wert(z, sp, feld));

    /// <summary>
    /// Dates become "dd.MM.yyyy" and doubles use invariant formatting, so whole numbers have no
    /// decimal part; other values are trimmed with whitespace collapsed.
    /// </summary>
    private static string Text(object? v) => v switch
    {
        null or DBNull => "",
        DateTime d => d.ToString("dd.MM.yyyy"),
        double db => db.ToString(CultureInfo.InvariantCulture),
        _ => Regex.Replace(v.ToString() ?? "", @"\s+", " ").Trim(),
    };

    /// <summary>
    /// Numeric cells are taken directly; other cell types give null.
    /// </summary>
    private static decimal? Zahl(object? v)
    {
        switch (v)
        {
            case double d: return (decimal)d;
            case int i: return i;
            case decimal dec: return dec;
            case string s when s.Trim() != "":
                // E.g. "12.5" becomes "12,5" and reads as 12.5, while "1.250" keeps its dot and
                // reads as 1250 under German rules. The invariant culture is only tried if German
                // parsing fails.
                var t = s.Replace("€", "").Replace("m²", "").Trim();
                // Ein einzelner Punkt ohne Komma, dem nicht genau drei Ziffern folgen, gilt als Dezimaltrenner.
                if (!t.Contains(',') && t.Count(c => c is '.') == 1 && t.Length - t.IndexOf('.') - 1 != 3) t = t.Replace('.', ',');
                if (decimal.TryParse(t, NumberStyles.Number, CultureInfo.GetCultureInfo("de-DE"), out var de)) return de;
                if (decimal.TryParse(t, NumberStyles.Number, CultureInfo.InvariantCulture, out var en)) return en;
                return null;
            default: return null;
        }
    }

    private static DateTime? Datum(object? v)
    {
        switch (v)
        {
            case DateTime d: return d.Date;
            // Doubles in this range are read as OLE Automation date serials; other numbers give no
            // date.
            case double db when db is > 20000 and < 80000: // Excel-Seriennummer
                return DateTime.FromOADate(db).Date;
            case string s when DateTime.TryParseExact(s.Trim(),
                ["dd.MM.yyyy", "d.M.yyyy", "dd.MM.yy", "yyyy-MM-dd"],
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var d):
                return d;
            default: return null;
        }
    }
}
