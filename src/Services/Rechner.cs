/*
 * Splits the non-zero cost positions of one billing period among the tenants of a property and
 * gathers warnings to show before printing. The public Berechne clips each tenant's stay to the
 * period and counts vacant days per unit. It then distributes every position by its key through
 * the local Anteil function, prorated by days, and removes included VAT for tenants who are
 * charged VAT. Heat and hot-water amounts are summed per tenant and combined with Heizrechner's
 * result into CO₂ and energy figures. A full run also recomputes the latest earlier statement,
 * without checks, for the prior-year energy comparison, then runs Pruefen and removes duplicate
 * warnings.
 */
using Nebenkostenabrechnung.Models;

namespace Nebenkostenabrechnung.Services;

public static class Rechner
{
    /// <summary>
    /// German culture, so amounts print with dot grouping and decimal comma: N(1234.5m) gives
    /// "1.234,50".
    /// </summary>
    private static readonly System.Globalization.CultureInfo De = System.Globalization.CultureInfo.GetCultureInfo("de-DE");

    /// <summary>
    /// Rounds to cents with midpoints away from zero: 2.345 becomes 2.35 and -2.345 becomes -2.35,
    /// where banker's rounding would give 2.34.
    /// </summary>
    public static decimal R2(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);
    /// <summary>
    /// Number format with grouping and the given decimal count; stellen 0 drops the decimals
    /// entirely.
    /// </summary>
    private static string N(decimal v, int stellen = 2) => v.ToString("N" + stellen, De);

    /// <summary>Anzeigetext eines Umlageschlüssels.</summary>
    public static string SchluesselText(Umlageschluessel s) => s switch
    {
        Umlageschluessel.Wohnflaeche => "Wohnfläche",
        Umlageschluessel.Einheiten => "Einheiten",
        Umlageschluessel.Personen => "Personen",
        Umlageschluessel.Verbrauch => "Verbrauch",
        Umlageschluessel.FlaecheUndVerbrauch => "Fläche + Verbrauch",
        _ => s.ToString()
    };

    /// <summary>Ordnet eine Kostenposition der Heizung oder dem Warmwasser zu: nach der Bezeichnung<br/>oder – bei Fläche + Verbrauch – über den Warmwasserzähler des Heizkosten-Rechners;<br/>sonst sind es Heizkosten.</summary>
    public static Waermeart Waerme(Abrechnung abr, Kostenposition p)
    {
        // The name check runs before the key check, so a position named "Heizkosten" or
        // "Warmwasserkosten" is heat-related under any key. Spaces and case are ignored: "
        // heizkosten " still matches.
        if (p.Bezeichnung.Trim().Equals("Warmwasserkosten", StringComparison.OrdinalIgnoreCase))
            return Waermeart.Warmwasser;
        if (p.Bezeichnung.Trim().Equals("Heizkosten", StringComparison.OrdinalIgnoreCase))
            return Waermeart.Heizung;
        // Positions with any other name and a key other than area plus consumption are not
        // heat-related.
        if (p.Schluessel != Umlageschluessel.FlaecheUndVerbrauch) return Waermeart.Keine;
        // For area plus consumption, only a position whose meter is the heating setup's hot-water
        // meter counts as hot water. A null ZaehlerId never matches, so such a position counts as
        // heating.
        return p.ZaehlerId != null && p.ZaehlerId == abr.Heizung.WarmwasserZaehlerId ? Waermeart.Warmwasser : Waermeart.Heizung;
    }

    /// <summary>
    /// One tenant's stay clipped to the billing period; Tage counts both end days.
    /// </summary>
    private record Nutzung(Mieter Mieter, Einheit? Einheit, DateTime Von, DateTime Bis, int Tage);

    private static List<Nutzung> Nutzungen(Objekt objekt, Abrechnung abr) =>
        objekt.Mieter
            .Select(m =>
            {
                // The stay starts at the later of move-in and period start. It ends at the earlier
                // of move-out and period end, and the period end is used when there is no
                // move-out.
                var von = m.Einzug > abr.Von ? m.Einzug : abr.Von;
                var ende = m.Auszug ?? abr.Bis;
                var bis = ende < abr.Bis ? ende : abr.Bis;
                // A stay entirely outside the period gives bis < von and is dropped. Example:
                // move-in on day 74 of a 365-day period with no move-out gives 291 + 1 = 292 days.
                // Einheit stays null when no unit has the tenant's EinheitId.
                return bis < von ? null : new Nutzung(m, objekt.Einheiten.FirstOrDefault(e => e.Id == m.EinheitId), von, bis, (bis - von).Days + 1);
            })
            .Where(n => n != null).Cast<Nutzung>()
            .OrderBy(n => n.Einheit?.Nummer).ThenBy(n => n.Von).ToList();

    /// <summary>
    /// Counts the uncovered period days of each unit. Every stay marks its days in a per-day array
    /// whose index is the offset from abr.Von, so overlapping stays count only once. Only units
    /// with at least one empty day get an entry. Tenants without a unit never mark anything.
    /// </summary>
    private static Dictionary<Einheit, int> LeereTage(Objekt objekt, Abrechnung abr, List<Nutzung> nutzungen)
    {
        var result = new Dictionary<Einheit, int>();
        var n = abr.Tage;
        foreach (var e in objekt.Einheiten)
        {
            var belegt = new bool[n];
            foreach (var u in nutzungen.Where(u => u.Einheit == e))
                for (var t = (u.Von - abr.Von).Days; t <= (u.Bis - abr.Von).Days; t++) belegt[t] = true;
            var leer = belegt.Count(b => !b);
            if (leer > 0) result[e] = leer;
        }
        return result;
    }

    /// <summary>Mieter, die im Abrechnungszeitraum mindestens einen Tag in einer Einheit wohnten.</summary>
    public static IEnumerable<Mieter> MieterImZeitraum(Objekt objekt, Abrechnung abr) =>
        Nutzungen(objekt, abr).Select(n => n.Mieter);

    // ------------------------------------------------------------------ Prüfungen

    /// <summary>Abrechnung des letzten Abrechnungszeitraums vor der laufenden.</summary>
    public static Abrechnung? Vorjahresabrechnung(Objekt objekt, Abrechnung abr) =>
        objekt.Abrechnungen.Where(a => a.Von < abr.Von).OrderByDescending(a => a.Von).FirstOrDefault();

    /// <summary>Betrag einer Kostenart in einer früheren Abrechnung (nach Bezeichnung).</summary>
    public static decimal? VorjahrBetrag(Abrechnung? vorjahr, string bezeichnung)
    {
        // Adds up every earlier position with the same name, ignoring spaces and case. It returns
        // null, not 0, when there is no earlier statement or no matching name, so callers can tell
        // "absent" from a zero sum.
        var poss = vorjahr?.Kosten.Where(k => k.Bezeichnung.Trim()
            .Equals(bezeichnung.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
        return poss is { Count: > 0 } ? poss.Sum(k => k.Betrag) : null;
    }

    /// <summary>
    /// Singular and plural word forms for the warning texts: "1 Mieter", "3 Mietern".
    /// </summary>
    private static string Mietern(int n) => n == 1 ? "1 Mieter" : n + " Mietern";
    private static string Namen(IEnumerable<string> namen)
    {
        var l = namen.ToList();
        // Lists at most four names. Six names give the first four and "und 2 weitere".
        return l.Count <= 4 ? string.Join(", ", l) : $"{string.Join(", ", l.Take(4))} und {l.Count - 4} weitere";
    }

    /// <summary>Prüfungen vor dem Druck: Abrechnungsfrist, fehlende Angaben, Sprünge gegenüber dem Vorjahr<br/>und die Pflichtangaben der Heizkostenabrechnung.</summary>
    private static void Pruefen(Objekt objekt, Abrechnung abr, List<Nutzung> nutzungen, Gesamtergebnis erg,
        DateTime heute, decimal waermeGesamt, Dictionary<Einheit, int> leerTage)
    {
        // Zero-amount positions are left out of every check, so a position entered with 0 €
        // triggers no warning.
        var kosten = abr.Kosten.Where(k => k.Betrag != 0).ToList();
        // Unit number and tenant name; Trim removes the leading space when the tenant has no unit.
        string Name(Nutzung n) => (n.Einheit?.Nummer + " " + n.Mieter.Anzeige).Trim();

        // Abrechnungsfrist (§ 556 Abs. 3 BGB)
        var frist = abr.Zustellfrist;
        // Days left until the delivery deadline, measured from today's date without its time.
        // Negative means the deadline has passed, and 0 prints "heute".
        var restTage = (frist - heute.Date).Days;
        if (restTage < 0)
            erg.Warnungen.Add($"Abrechnungsfrist abgelaufen: Die Abrechnung hätte den Mietern bis {frist:dd.MM.yyyy} zugehen müssen (§ 556 Abs. 3 BGB). " +
                "Nachzahlungen kann der Vermieter bei Wohnraum nur noch verlangen, wenn er die Verspätung nicht zu vertreten hat; Guthaben sind weiter auszuzahlen.");
        else
        {
            // The reminder appears only within 60 days of the deadline; 45 days left reads "noch
            // 45 Tage".
            if (restTage <= 60)
            {
                var rest = restTage switch { 0 => "heute", 1 => "noch 1 Tag", _ => $"noch {restTage} Tage" };
                erg.Warnungen.Add($"Abrechnungsfrist: Die Abrechnung muss den Mietern spätestens am {frist:dd.MM.yyyy} zugehen " +
                    $"({rest}, § 556 Abs. 3 BGB) – Postlaufzeit einplanen.");
            }
            // Checked even while the deadline is still open, because the letter date can already
            // lie after it.
            if (abr.Datum > frist)
                erg.Warnungen.Add($"Das Datum des Schreibens ({abr.Datum:dd.MM.yyyy}) liegt nach dem Ende der Abrechnungsfrist ({frist:dd.MM.yyyy}).");
        }

        // fehlende Personenzahlen
        if (kosten.Any(k => k.Schluessel == Umlageschluessel.Personen))
        {
            // Only tenants living in the period are checked, and only when some non-zero position
            // is split by persons.
            var unklar = nutzungen.Where(n => n.Mieter.PersonenUnklar).ToList();
            if (unklar.Count > 0)
                erg.Warnungen.Add($"Personenzahl ungeklärt (1 angenommen) bei {Mietern(unklar.Count)}: {Namen(unklar.Select(Name))}.");
        }

        // Einheiten ohne Fläche
        if (kosten.Any(k => k.Schluessel is Umlageschluessel.Wohnflaeche or Umlageschluessel.FlaecheUndVerbrauch))
        {
            // Covers all units of the property, occupied or not, whose area is zero or negative.
            var ohneFlaeche = objekt.Einheiten.Where(e => e.Flaeche <= 0).Select(e => e.Anzeige).ToList();
            if (ohneFlaeche.Count > 0)
                erg.Warnungen.Add("Einheiten ohne Fläche: " + Namen(ohneFlaeche) + " – sie zahlen nichts bei Umlage nach Fläche.");
        }

        // Mieter ohne Zählerstände
        foreach (var zaehlerId in kosten.Where(k => k.Schluessel is Umlageschluessel.Verbrauch or Umlageschluessel.FlaecheUndVerbrauch)
                     .Select(k => k.ZaehlerId).Distinct())
        {
            // Each meter used by a consumption-based position is checked once. A position without
            // a meter, or with an unknown meter, is skipped here; Anteil reports it instead.
            var zaehler = abr.Zaehlerarten.FirstOrDefault(z => z.Id == zaehlerId);
            if (zaehler == null) continue;
            // A tenant counts as having no readings when no reading row for this meter has a
            // non-zero start, end or correction. A row of all zeros counts as missing.
            var ohneStand = nutzungen.Where(n => !abr.Zaehlerstaende.Any(s => s.MieterId == n.Mieter.Id && s.ZaehlerId == zaehlerId
                && (s.Anfang != 0 || s.Ende != 0 || s.Korrektur != 0))).ToList();
            if (ohneStand.Count > 0)
                erg.Warnungen.Add($"Keine Zählerstände „{zaehler.Name}“ bei {Mietern(ohneStand.Count)}: {Namen(ohneStand.Select(Name))}.");
        }

        // Leerstand im Wärmebereich
        var leer = leerTage.Where(x => x.Key.Art != "Garage/Stellplatz" && x.Key.Flaeche > 0).ToList();
        // Only vacant units that are not garage/parking spaces and have an area are reported.
        if (leer.Count > 0)
        {
            // Warns per area-plus-consumption meter only when no vacancy consumption is entered
            // for it.
            foreach (var zaehlerId in kosten.Where(k => k.Schluessel == Umlageschluessel.FlaecheUndVerbrauch)
                         .Select(k => k.ZaehlerId).Distinct())
            {
                var zaehler = abr.Zaehlerarten.FirstOrDefault(z => z.Id == zaehlerId);
                if (zaehler != null && zaehler.LeerstandVerbrauch == 0)
                    erg.Warnungen.Add($"Leerstand bei „{zaehler.Name}“: {Namen(leer.Select(x => $"{x.Key.Anzeige} ({x.Value} Tage)"))}. " +
                        "Gab es dort Verbrauch (z. B. Frostschutz-Heizung), ihn unter „Zähler & Verbrauch“ in der Spalte „Leerstand“ eintragen – sonst tragen ihn die Mieter.");
            }
        }

        // Mieter ohne Vorauszahlung
        var ohneVorauszahlung = nutzungen.Where(n =>
            (abr.Konten.FirstOrDefault(k => k.MieterId == n.Mieter.Id)?.Vorauszahlungen ?? 0) == 0).ToList();
        // Missing payments means either no account row for the tenant or advance payments of 0.
        if (ohneVorauszahlung.Count > 0)
            erg.Warnungen.Add($"Keine Vorauszahlungen erfasst bei {Mietern(ohneVorauszahlung.Count)}: {Namen(ohneVorauszahlung.Select(Name))}.");

        // Mieter ohne Anrede
        var ohneAnrede = nutzungen.Where(n => string.IsNullOrWhiteSpace(n.Mieter.Anrede)).ToList();
        // A salutation that is null, empty or only spaces counts as missing.
        if (ohneAnrede.Count > 0)
            erg.Warnungen.Add($"Anrede fehlt bei {Mietern(ohneAnrede.Count)} (Brief beginnt dann mit „Sehr geehrte Damen und Herren“): {Namen(ohneAnrede.Select(Name))}.");

        // Sprünge gegenüber dem Vorjahr
        var vorjahr = Vorjahresabrechnung(objekt, abr);
        if (vorjahr != null)
        {
            foreach (var pos in kosten)
            {
                var alt = VorjahrBetrag(vorjahr, pos.Bezeichnung);
                // Flags a change of more than 25 % either way, with the percentage printed signed.
                // 1000 € to 1300 € warns with "+30%", while 1000 € to 1250 € is exactly 25 % and
                // does not. Positions with no earlier match, or an earlier sum of 0, are skipped,
                // which also avoids dividing by zero.
                if (alt is { } betragAlt && betragAlt != 0 && Math.Abs((pos.Betrag - betragAlt) / betragAlt) > 0.25m)
                    erg.Warnungen.Add($"„{pos.Bezeichnung}“: {N(pos.Betrag)} € statt {N(betragAlt)} € im Vorjahr ({(pos.Betrag - betragAlt) / betragAlt:+0%;-0%}) – Betrag prüfen.");
            }
        }

        // Lohnanteile
        foreach (var pos in kosten.Where(k => k.Haushaltsnah && (k.LohnanteilProzent < 0 || k.LohnanteilProzent > 100)))
            erg.Warnungen.Add($"„{pos.Bezeichnung}“: Lohnanteil {N(pos.LohnanteilProzent, 0)} % – möglich sind 0 bis 100 %.");

        // Umsatzsteuer ohne eingetragene Vorsteuer
        var mitUst = nutzungen.Where(n => n.Mieter.UmsatzsteuerProzent > 0).ToList();
        // Triggers when a tenant is charged VAT but every non-zero position has a VAT rate of
        // exactly 0. Berechne only removes VAT from a position whose rate is above 0.
        if (mitUst.Count > 0 && kosten.All(k => k.VorsteuerProzent == 0))
            erg.Warnungen.Add($"Umsatzsteuer bei {Mietern(mitUst.Count)} ({Namen(mitUst.Select(Name))}), aber bei keiner Kostenart ist die enthaltene Umsatzsteuer " +
                "eingetragen (Spalte „USt %“): Die Bruttokosten werden dann noch einmal mit Umsatzsteuer belegt.");

        // Heizkostenabrechnung
        var heiz = erg.Heizanlage;
        // The heating checks below need the calculator result that Berechne stored and a non-zero
        // sum of heat-related positions. Otherwise the method ends here.
        if (heiz == null || heiz.Gesamtkosten == 0 || waermeGesamt == 0) return;
        var anlage = abr.Heizung;
        // Hot-water checks apply only when hot water is produced centrally.
        if (anlage.WarmwasserZentral)
        {
            // With no hot-water energy, the two messages exclude each other. The district-heating
            // check below still runs on its own.
            if (heiz.WarmwasserEnergieKwh <= 0)
                erg.Warnungen.Add("Warmwasser wird zentral erzeugt, aber der Warmwasseranteil ist 0: Im Heizkosten-Rechner fehlen gemessene Wärmemenge, Warmwassermenge oder die Pauschale – alle Kosten der Anlage gelten dann als Heizkosten.");
            else if (heiz.WarmwasserNichtGemessen)
                erg.Warnungen.Add("Warmwasser-Wärmemenge ist nicht gemessen (" + heiz.WarmwasserGrundlage + "). Seit 2014 ist ein Wärmezähler Pflicht (§ 9 Abs. 2 HeizkostenV); Formel und Pauschale sind nur zulässig, wenn die Messung unzumutbar aufwendig bzw. unmöglich ist.");
            if (heiz.WarmwasserNichtGemessen && !anlage.Waermelieferung && anlage.Brennstoff.Contains("Fernwärme", StringComparison.OrdinalIgnoreCase))
                erg.Warnungen.Add("Brennstoff Fernwärme, aber „Gewerbliche Wärmelieferung“ ist nicht angekreuzt: Die berechnete Wärmemenge fürs Warmwasser muss dann durch 1,15 geteilt werden (§ 9 Abs. 2 Satz 5 HeizkostenV).");
        }

        // CO₂ checks apply only when CO₂ costs are not marked as absent and the period starts on
        // or after the fixed date in the code.
        if (!anlage.Co2Entfaellt && abr.Von >= new DateTime(2023, 1, 1))
        {
            if (anlage.Co2Kosten == 0)
                erg.Warnungen.Add("CO₂-Kosten sind im Heizkosten-Rechner nicht erfasst. Bei Öl, Gas, Kohle und Fernwärme muss die Abrechnung die Aufteilung zwischen Mieter und Vermieter ausweisen, sonst darf der Mieter seinen Heizkostenanteil um 3 % kürzen (§ 7 Abs. 4 CO2KostAufG). Fallen keine CO₂-Kosten an, dort „Keine CO₂-Kosten“ ankreuzen.");
            else
            {
                // Residential buildings need both an emission amount and an area for the
                // classification. Non-residential buildings skip this check.
                if (!anlage.Co2Nichtwohngebaeude && (anlage.Co2Menge <= 0 || Heizrechner.Co2Flaeche(objekt, anlage) <= 0))
                    erg.Warnungen.Add("CO₂-Aufteilung: CO₂-Ausstoß in kg oder Fläche fehlt – ohne sie ist keine Einstufung möglich, der Vermieteranteil ist mit 0 % gerechnet.");
                var rechnerKosten = heiz.Heizkosten + heiz.Warmwasserkosten;
                // Compares the heat-related positions with the calculator's heating plus hot-water
                // total, allowing 1 cent of rounding difference.
                if (Math.Abs(waermeGesamt - rechnerKosten) > 0.01m)
                    erg.Warnungen.Add($"Heiz- und Warmwasserkosten in den Kostenpositionen ({N(waermeGesamt, 2)} €) weichen vom Heizkosten-Rechner ab ({N(rechnerKosten, 2)} €). " +
                        "Im Heizkosten-Rechner „In Kostenpositionen übernehmen“ wählen – sonst ist der Vermieteranteil an den CO₂-Kosten nicht abgezogen.");
            }
        }

        // The notes, comparison value and climate factor checks apply only to periods starting on
        // or after the fixed date in the code.
        if (abr.Von >= new DateTime(2021, 12, 1))
        {
            if (string.IsNullOrWhiteSpace(abr.EnergieHinweise))
                erg.Warnungen.Add("Hinweise zur Heizkostenabrechnung sind leer (Zeitraum & Texte). § 6a Abs. 3 HeizkostenV verlangt Angaben zu Steuern und Abgaben, Messentgelten, Beratungsstellen und Streitbeilegung; fehlen sie, darf der Mieter um 3 % kürzen (§ 12 Abs. 1 HeizkostenV).");
            else if (abr.EnergieHinweise.Contains('['))
                erg.Warnungen.Add("Hinweise zur Heizkostenabrechnung (Zeitraum & Texte) enthalten noch Platzhalter in eckigen Klammern – bitte ausfüllen, sie würden so gedruckt.");
            // A comparison value of zero or below counts as missing.
            if (anlage.Vergleichswert <= 0)
                erg.Warnungen.Add("Vergleichswert eines Durchschnittsnutzers fehlt (Heizkosten-Rechner). § 6a Abs. 3 Nr. 4 HeizkostenV verlangt den Vergleich in der Abrechnung.");
            // Matches Berechne, which replaces a climate factor of zero or below with 1.
            if (anlage.Klimafaktor <= 0)
                erg.Warnungen.Add("Klimafaktor im Heizkosten-Rechner ist 0 – für den Vorjahresvergleich wird 1 angenommen.");
        }
    }

    /// <summary>
    /// Public entry point: uses today when no date is given and always runs the full calculation
    /// with checks.
    /// </summary>
    public static Gesamtergebnis Berechne(Objekt objekt, Abrechnung abr, DateTime? heute = null) =>
        Berechne(objekt, abr, heute ?? DateTime.Today, vollstaendig: true);

    /// <summary>
    /// vollstaendig false skips the prior-year comparison and all checks. This keeps the recursive
    /// prior-year call to one level.
    /// </summary>
    private static Gesamtergebnis Berechne(Objekt objekt, Abrechnung abr, DateTime heute, bool vollstaendig)
    {
        var erg = new Gesamtergebnis();
        var periodeTage = abr.Tage;
        // Without a valid period the result holds only this warning and no tenants.
        if (periodeTage <= 0) { erg.Warnungen.Add("Der Abrechnungszeitraum ist ungültig (Ende liegt vor dem Beginn)."); return erg; }

        var nutzungen = Nutzungen(objekt, abr);
        // Totals include vacant units. Their share of area- or unit-based costs is not assigned to
        // any tenant, and the control entry shows the gap.
        var gesamtflaeche = objekt.Einheiten.Sum(e => e.Flaeche);
        var gesamteinheiten = objekt.Einheiten.Sum(e => e.Umlageeinheiten);
        var leerTage = LeereTage(objekt, abr, nutzungen);
        // Leerstand: je leerem Tag zählen die angenommenen Leerstandspersonen mit (ohne Garagen/Stellplätze)
        var leerstandPersonentage = (decimal)leerTage.Where(x => x.Key.Art != "Garage/Stellplatz").Sum(x => x.Value) * Math.Max(0, abr.LeerstandPersonen);
        // Denominator for the persons key: each tenant's persons times days, plus the vacancy
        // person-days.
        var personentage = nutzungen.Sum(n => (decimal)n.Mieter.Personen * n.Tage) + leerstandPersonentage;

        // Mieter ohne Einheit darf nicht „unsichtbar“ verschwinden
        foreach (var n in nutzungen.Where(n => n.Einheit == null))
            erg.Warnungen.Add($"Mieter „{n.Mieter.Anzeige}“ ist keiner Wohneinheit zugeordnet.");
        // doppelte Belegung derselben Einheit
        foreach (var g in nutzungen.Where(n => n.Einheit != null).GroupBy(n => n.Einheit!.Id))
        {
            // Stays per unit are sorted by start, and only neighbours are compared. A start on or
            // before the previous stay's end, even on the same day, counts as overlap.
            var l = g.OrderBy(n => n.Von).ToList();
            // Three mutually overlapping stays produce two warnings, one for each neighbouring
            // pair.
            for (var i = 1; i < l.Count; i++)
                if (l[i].Von <= l[i - 1].Bis)
                    erg.Warnungen.Add($"Einheit {l[i].Einheit!.Anzeige}: Mietzeiten von „" + l[i - 1].Mieter.Anzeige + $"“ und „{l[i].Mieter.Anzeige}“ überschneiden sich.");
        }

        // One result per stay, in the same order as nutzungen. The index i later links heizSumme,
        // wwSumme and bisher to the same tenant. The VAT rate is clamped to at least 0.
        var bisher = nutzungen.Select(n => new MieterErgebnis
        {
            Mieter = n.Mieter,
            Einheit = n.Einheit,
            Von = n.Von,
            Bis = n.Bis,
            Tage = n.Tage,
            Vorauszahlungen = abr.Konten.FirstOrDefault(k => k.MieterId == n.Mieter.Id)?.Vorauszahlungen ?? 0,
            UmsatzsteuerProzent = Math.Max(0, n.Mieter.UmsatzsteuerProzent)
        }).ToList();

        // Shows the day fraction only for partial stays, e.g. " · 182/365 Tage".
        string AnteilText(Nutzung n) => n.Tage == periodeTage ? "" : $" · {n.Tage}/{periodeTage} Tage";

        (decimal, string) Anteil(Umlageschluessel s, Nutzung n, Guid? zaehlerId, string posName)
        {
            var flaeche = n.Einheit?.Flaeche ?? 0;
            switch (s)
            {
                case Umlageschluessel.Wohnflaeche:
                    if (gesamtflaeche <= 0)
                    {
                        erg.Warnungen.Add("„" + posName + "“: Gesamtfläche ist 0.");
                        return (0, "");
                    }
                    // Area share prorated by days: 80 m² of 400 m² for 182 of 365 days gives
                    // 80·182/(400·365) ≈ 0.0997. A tenant without a unit gets 0.
                    return (flaeche * n.Tage / (gesamtflaeche * periodeTage), $"{N(flaeche)} m² von {N(gesamtflaeche)} m²{AnteilText(n)}");
                case Umlageschluessel.Einheiten:
                    // Units can be fractional; the text prints decimals only when the value is not
                    // whole.
                    var einheiten = n.Einheit?.Umlageeinheiten ?? 0;
                    if (gesamteinheiten <= 0)
                    {
                        erg.Warnungen.Add("„" + posName + "“: Anzahl Einheiten ist 0.");
                        return (0, "");
                    }
                    // Same day proration as for area, using the unit's allocation units.
                    return (einheiten * n.Tage / (gesamteinheiten * periodeTage),
                        $"{N(einheiten, einheiten == Math.Round(einheiten) ? 0 : 2)} von {N(gesamteinheiten, gesamteinheiten == Math.Round(gesamteinheiten) ? 0 : 2)} Einheiten{AnteilText(n)}");
                case Umlageschluessel.Personen:
                    // Zero person-days would divide by zero, so every tenant gets 0 and a warning.
                    if (personentage <= 0)
                    {
                        erg.Warnungen.Add("„" + posName + "“: Keine Personen erfasst.");
                        return (0, "");
                    }
                    var eigenePersonentage = (decimal)n.Mieter.Personen * n.Tage;
                    // 2 persons for 365 days out of 1460 person-days gives 0.5.
                    return (eigenePersonentage / personentage,
                        $"{n.Mieter.Personen} Pers. × {n.Tage} Tage = {N(eigenePersonentage, 0)} von {N(personentage, 0)} Personentagen" +
                        (leerstandPersonentage > 0 ? " (davon " + N(leerstandPersonentage, 0) + " Leerstand)" : ""));
                // Reached by the consumption key and any other key value. Area plus consumption
                // never gets here, because its positions are split into an area part and a
                // consumption part before Anteil is called.
                default:
                    var zaehler = abr.Zaehlerarten.FirstOrDefault(z => z.Id == zaehlerId);
                    if (zaehler == null)
                    {
                        erg.Warnungen.Add("„" + posName + "“: Kein Zähler ausgewählt.");
                        return (0, "");
                    }
                    // Vacancy consumption, clamped to at least 0, is added to the total but
                    // charged to no tenant. The total is recomputed on every call.
                    var leerVerbrauch = Math.Max(0, zaehler.LeerstandVerbrauch);
                    var gesamtVerbrauch = nutzungen.Sum(x => Verbrauch(abr, x.Mieter.Id, zaehlerId)) + leerVerbrauch;
                    if (gesamtVerbrauch <= 0)
                    {
                        erg.Warnungen.Add($"„{posName}“: Gesamtverbrauch „{zaehler.Name}“ ist 0.");
                        return (0, "");
                    }
                    var eigenerVerbrauch = Verbrauch(abr, n.Mieter.Id, zaehlerId);
                    // A negative reading is only reported; the tenant still gets a negative share,
                    // which lowers their amount.
                    if (eigenerVerbrauch < 0)
                        erg.Warnungen.Add($"„{n.Mieter.Anzeige}“: negativer Verbrauch bei „{zaehler.Name}“.");
                    return (eigenerVerbrauch / gesamtVerbrauch,
                        $"{N(eigenerVerbrauch, 3)} von {N(gesamtVerbrauch, 3)} {zaehler.Einheit}" +
                        (leerVerbrauch > 0 ? " (davon " + N(leerVerbrauch, 3) + " Leerstand)" : ""));
            }
        }

        // Kostenverteilung – Beträge nach Waermeart ausweisen
        var heizSumme = new decimal[nutzungen.Count];
        // Heating and hot-water amounts per tenant, indexed like nutzungen and bisher. They are
        // filled with gross amounts before any VAT is removed.
        var wwSumme = new decimal[nutzungen.Count];
        decimal heizkostenGesamt = 0, warmwasserGesamt = 0;
        // The heat classification is made once per position and applies to both parts of an
        // area-plus-consumption split.
        foreach (var pos in abr.Kosten.Where(k => k.Betrag != 0))
        {
            var art = Waerme(abr, pos);
            if (art == Waermeart.Heizung) heizkostenGesamt += pos.Betrag;
            else if (art == Waermeart.Warmwasser) warmwasserGesamt += pos.Betrag;
            // enthaltene Umsatzsteuer wird herausgerechnet
            var vsSatz = Math.Max(0, pos.VorsteuerProzent);
            // § 35a EStG: Lohnanteil haushaltsnaher Leistungen
            var lohnSatz = pos.Haushaltsnah ? Math.Clamp(pos.LohnanteilProzent, 0, 100) : 0;

            // HeizkostenV § 8 Abs. 2: der Grundkostenanteil wird getrennt nach Wohnfläche,
            // der Heizkostenanteil nach Verbrauch umgelegt
            var verteilungen = new List<(string name, decimal anteil, Umlageschluessel schl, string schlText)>();
            // The fixed-cost percentage is clamped to 0–100 and only warned about when outside
            // 30–50, so the calculation continues with the clamped value.
            if (pos.Schluessel == Umlageschluessel.FlaecheUndVerbrauch)
            {
                var grundProz = Math.Clamp(pos.GrundkostenProzent, 0, 100);
                if (grundProz < 30 || grundProz > 50)
                    erg.Warnungen.Add($"„{pos.Bezeichnung}“: Grundkostenanteil {N(grundProz, 0)} % – die HeizkostenV erlaubt nur 30–50 %.");
                // The fixed-cost part is rounded and the consumption part gets the remainder, so
                // both add up exactly to the amount. 1000.05 € at 30 % gives 300.02 € and 700.03
                // €.
                var gr = R2(pos.Betrag * grundProz / 100);
                verteilungen.Add((pos.Bezeichnung + " (" + N(grundProz, 0) + " % Grundkosten)", gr, Umlageschluessel.Wohnflaeche, "Wohnfläche"));
                verteilungen.Add((pos.Bezeichnung + " (" + N(100 - grundProz, 0) + " % Verbrauch)", pos.Betrag - gr, Umlageschluessel.Verbrauch, "Verbrauch"));
            }
            else
                verteilungen.Add((pos.Bezeichnung, pos.Betrag, pos.Schluessel, SchluesselText(pos.Schluessel)));

            foreach (var (name, anteil, schl, schlText) in verteilungen)
            {
            // Sum of the rounded tenant shares for this part. It differs from the part's amount by
            // rounding and by any vacant share.
            decimal summe = 0;
            for (var i = 0; i < nutzungen.Count; i++)
            {
                var (f, info) = Anteil(schl, nutzungen[i], pos.ZaehlerId, pos.Bezeichnung);
                // Each tenant's amount is rounded on its own, so rounding differences are not
                // redistributed.
                var hk = R2(anteil * f);
                summe += hk;
                if (art == Waermeart.Heizung) heizSumme[i] += hk;
                else if (art == Waermeart.Warmwasser) wwSumme[i] += hk;
                var hkNetto = hk;
                // VAT is removed only when the tenant is charged VAT and the position has a rate.
                // 119.00 € at 19 % becomes 100.00 €, and the labour share is then taken from the
                // net amount.
                if (bisher[i].UmsatzsteuerProzent > 0 && vsSatz > 0)
                {
                    hkNetto = R2(hk / (1 + vsSatz / 100));
                    info += " · netto";
                }
                bisher[i].Zeilen.Add(new Zeile(name, anteil, schlText, info, hkNetto, pos.Haushaltsnah, R2(hkNetto * lohnSatz / 100), art));
            }
            // One control entry per position part, comparing the amount to distribute with the sum
            // actually assigned.
            erg.Kontrolle.Add(new PositionsKontrolle(name, anteil, summe));
            } // Verteilungen (Grundkosten/Verbrauch)
        }

        // Einzelkosten
        foreach (var m in bisher)
        {
            // Attaches the tenant's individual costs, leaving out zero amounts.
            m.Einzel.AddRange(abr.Einzelkosten.Where(k => k.MieterId == m.Mieter.Id && k.Betrag != 0));
            // Only tenants still living there after the period get a new monthly advance, as
            // yearly Brutto per day over 12 months rounded up to whole euros. 1200 € over 180 days
            // gives 6.67·365/12 ≈ 202.78, so 203.
            if ((m.Mieter.Auszug == null || m.Mieter.Auszug > abr.Bis) && m.Tage > 0)
                m.NeueVorauszahlung = Math.Ceiling(m.Brutto / m.Tage * 365 / 12);
        }

        // Heizkosten-Rechner
        var heiz = Heizrechner.Berechne(abr.Heizung, Heizrechner.Co2Flaeche(objekt, abr.Heizung), periodeTage, Heizrechner.Warmwasserflaeche(objekt));
        // Sum of all heat-related positions; it is the base for the CO₂ split and the checks.
        var waermeGesamt = heizkostenGesamt + warmwasserGesamt;
        // A negative consumed quantity is reported but still passed on in the calculator result.
        if (heiz.Verbrauchsmenge < 0)
            erg.Warnungen.Add($"Heizkosten-Rechner: Endbestand ist größer als Anfangsbestand plus Lieferungen – verbrauchte Menge {N(heiz.Verbrauchsmenge, 2)}. Bestände prüfen.");

        // Heating figures are attached only when the calculator has costs and the heat-related
        // positions are positive. Pruefen uses erg.Heizanlage to decide whether to run its heating
        // checks.
        if (heiz.Gesamtkosten != 0 && waermeGesamt > 0)
        {
            erg.Heizanlage = heiz;
            // With no hot-water positions, all measured energy counts as heating energy.
            var wwEnergie = warmwasserGesamt > 0 ? heiz.EnergieKwh * heiz.WarmwasserAnteil : 0;
            var heizEnergie = heiz.EnergieKwh - wwEnergie;
            // A climate factor of zero or below is replaced by 1.
            var klimafaktor = abr.Heizung.Klimafaktor > 0 ? abr.Heizung.Klimafaktor : 1m;
            for (var i = 0; i < bisher.Count; i++)
            {
                var m = bisher[i];
                // Tenants with no heating or hot-water amount get no heating info.
                if (heizSumme[i] + wwSumme[i] == 0) continue;
                m.Heizanlage = heiz;
                if (heiz.Co2Kosten > 0)
                    m.Co2Kosten = R2(heiz.Co2Mieter * (heizSumme[i] + wwSumme[i]) / waermeGesamt);
                // Heating and hot-water energy are split in proportion to the tenant's amounts in
                // each category.
                if (heiz.EnergieKwh > 0)
                    m.Energie = new Energieinfo(
                        heizkostenGesamt > 0 ? heizEnergie * heizSumme[i] / heizkostenGesamt : 0,
                        warmwasserGesamt > 0 ? wwEnergie * wwSumme[i] / warmwasserGesamt : 0,
                        m.Einheit?.Flaeche ?? 0, m.Tage, klimafaktor);
            }
        }

        // Only the full run compares with the prior year and runs the checks.
        if (vollstaendig)
        {
        // Energieverbrauch im Vergleich zum Vorjahr (Hinweispflicht § 6a HeizkostenV)
        if (erg.Heizanlage != null)
        {
            var vorjahr = Vorjahresabrechnung(objekt, abr);
            if (vorjahr != null)
            {
                // The earlier period is recalculated with the property's current tenants and
                // units, without checks and without going back any further.
                var vergleich = Berechne(objekt, vorjahr, heute, vollstaendig: false);
                foreach (var m in bisher)
                    m.EnergieVorjahr = vergleich.Mieter.FirstOrDefault(x => x.Mieter.Id == m.Mieter.Id)?.Energie;
            }
        }

        // ---------------------------------------------------------------- Prüfungen
        Pruefen(objekt, abr, nutzungen, erg, heute, waermeGesamt, leerTage);
        }

        // Anteil adds the same warning once per tenant, so duplicates are removed here, keeping
        // the order of first occurrence.
        var warnungen = erg.Warnungen.Distinct().ToList();
        erg.Warnungen.Clear();
        erg.Warnungen.AddRange(warnungen);
        erg.Mieter.AddRange(bisher);
        return erg;
    }

    /// <summary>
    /// Adds up the consumption of every reading row for this tenant and meter, and gives 0 when
    /// there are none.
    /// </summary>
    public static decimal Verbrauch(Abrechnung abr, Guid mieterId, Guid? zaehlerId) =>
        abr.Zaehlerstaende.Where(z => z.MieterId == mieterId && z.ZaehlerId == zaehlerId).Sum(z => z.Verbrauch);
}
