/*
 * Central view model for a utility-cost billing app. It holds the loaded data set, the selected
 * property (Objekt) and statement (Abrechnung), and the observable lists the UI binds to.
 * Selecting a property mirrors its units, refilters its tenants and selects its newest statement.
 * Selecting a statement mirrors its meter types, drops stale results and syncs accounts and meter
 * readings for the tenants in its period. Loading, saving and change detection rely on a JSON
 * snapshot and a file stamp from Speicher. The actions create or delete properties and statements,
 * import spreadsheets, take over heating costs and write PDF and Excel files into a folder next to
 * the data file.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using Nebenkostenabrechnung.Models;
using Nebenkostenabrechnung.Services;

namespace Nebenkostenabrechnung;

public class MainViewModel : Bindable
{
    /// <summary>
    /// A single shared instance, so every caller works on the same selection and lists.
    /// </summary>
    public static MainViewModel Instanz { get; } = new();

    private Datenbestand _daten = new();
    public Datenbestand Daten
    {
        get => _daten;
        // Verwalter and Objekte only pass through to the current data set, so they are announced
        // as changed too; otherwise bindings would keep showing the old set.
        private set { Set(ref _daten, value); OnPropertyChanged(nameof(Verwalter)); OnPropertyChanged(nameof(Objekte)); }
    }
    private string _pfad = "";
    public string Pfad { get => _pfad; private set => Set(ref _pfad, value); }
    public Verwalter Verwalter => Daten.Verwalter;
    public ObservableCollection<Objekt> Objekte => Daten.Objekte;

    private Objekt? _objekt;
    private Abrechnung? _abrechnung;
    private string _status = "";
    public string Status { get => _status; set => Set(ref _status, value); }

    private bool _beschaeftigt;
    /// <summary>Während ein Vorgang Zeit braucht (z. B. eine Datei lesen), sperren sich die wichtigen Schaltflächen gegen doppelte Klicks.</summary>
    public bool Beschaeftigt { get => _beschaeftigt; set => Set(ref _beschaeftigt, value); }

    private bool _speichernGesperrt;
    /// <summary>Solange eine Datei nicht gelesen werden konnte, darf sie nicht überschrieben werden.</summary>
    public bool SpeichernGesperrt { get => _speichernGesperrt; private set => Set(ref _speichernGesperrt, value); }

    public Objekt? Objekt
    {
        get => _objekt;
        set
        {
            // The handler is detached from the old units before switching, so their changes no
            // longer reach the new selection. The same object written back keeps it.
            if (_objekt != null && _objekt != value) _objekt.Einheiten.CollectionChanged -= EinheitenGeaendert;
            if (!Set(ref _objekt, value)) return;
            if (value != null) value.Einheiten.CollectionChanged += EinheitenGeaendert;
            Spiegeln(value?.Einheiten, EinheitenAuswahl);
            MieterFiltern();
            // The statement with the latest start date becomes current. With no statements or no
            // property it is null, and the Abrechnung setter then also detaches its meter-type
            // handler.
            Abrechnung = value?.Abrechnungen.OrderByDescending(a => a.Von).FirstOrDefault();
            SummenAktualisieren();
        }
    }

    public string MieterSuche
    {
        get => _mieterSuche;
        // Each filter setter refilters only when the value really changed.
        set { if (Set(ref _mieterSuche, value)) MieterFiltern(); }
    }

    public bool NurAktuelle
    {
        get => _nurAktuelle;
        set { if (Set(ref _nurAktuelle, value)) MieterFiltern(); }
    }

    public bool NurUnvollstaendig
    {
        get => _nurUnvollstaendig;
        set { if (Set(ref _nurUnvollstaendig, value)) MieterFiltern(); }
    }

    private string _mieterInfo = "";
    public string MieterInfo { get => _mieterInfo; private set => Set(ref _mieterInfo, value); }

    private string _mieterSuche = "";
    private bool _nurAktuelle, _nurUnvollstaendig;

    /// <summary>Filtert und sortiert die <b>Anzeige</b>, nicht die Daten.</summary>
    public void MieterFiltern()
    {
        // The view is rebuilt from scratch on every call, so a tenant shown by MieterNeu despite
        // the filters disappears again on the next filtering.
        MieterAnsicht.Clear();
        if (Objekt == null) { MieterInfo = ""; return; }
        var o = Objekt;
        // A search made only of blanks counts as empty and matches every tenant.
        var suche = MieterSuche.Trim();

        // The three filters combine with AND, and each is off while its flag is false. The search
        // text joins surname, first name, company and the unit's display text and is matched
        // case-insensitively in the current culture, so searching a unit label also finds its
        // tenants.
        var ergebnis = o.Mieter
            .Where(m => !NurAktuelle || m.IstAktuell(DateTime.Today))
            .Where(m => !NurUnvollstaendig || m.Unvollstaendig != "")
            .Where(m => suche == ""
                || $"{m.Name} {m.Vorname} {m.Firma} {o.Einheiten.FirstOrDefault(e => e.Id == m.EinheitId)?.Anzeige}"
                    .Contains(suche, StringComparison.CurrentCultureIgnoreCase))
            .ToList();

        // Sortiert nach Einheitsnummer, bei gleicher Einheit nach Einzug.
        ergebnis.Sort(new MieterSortierung(o));

        foreach (var m in ergebnis) MieterAnsicht.Add(m);
        MieterInfoAktualisieren();
    }

    private void MieterInfoAktualisieren()
    {
        if (Objekt == null) { MieterInfo = ""; return; }
        // Counts run over all tenants of the property, not just the visible ones, giving for
        // example "4 von 10 Mietern angezeigt · 2 mit fehlenden Angaben".
        var unvollstaendig = Objekt.Mieter.Count(m => m.Unvollstaendig != "");
        MieterInfo = $"{MieterAnsicht.Count} von {Objekt.Mieter.Count} Mietern angezeigt"
            + (unvollstaendig > 0 ? $" · {unvollstaendig} mit fehlenden Angaben" : "");
    }

    /// <summary>Legt einen neuen Mieter an und zeigt ihn sofort – auch wenn der Filter ihn sonst ausblendet.</summary>
    public Mieter? MieterNeu()
    {
        // Without a selected property nothing is created and null is returned.
        if (Objekt == null) return null;
        var m = new Mieter();
        Objekt.Mieter.Add(m);
        // Added to the view directly instead of refiltering, so it stays visible until the next
        // MieterFiltern call.
        MieterAnsicht.Add(m);
        MieterInfoAktualisieren();
        return m;
    }

    public void MieterLoeschen(Mieter m)
    {
        // Removes the tenant from both the data and the view; with no property selected only the
        // view entry goes.
        Objekt?.Mieter.Remove(m);
        MieterAnsicht.Remove(m);
        MieterInfoAktualisieren();
    }

    public Abrechnung? Abrechnung
    {
        get => _abrechnung;
        set
        {
            // Same pattern as the Objekt setter: detach only on a real switch, stop if Set reports
            // no change, then attach to the new meter types.
            if (_abrechnung != null && _abrechnung != value) _abrechnung.Zaehlerarten.CollectionChanged -= ZaehlerGeaendert;
            if (!Set(ref _abrechnung, value)) return;
            if (value != null) value.Zaehlerarten.CollectionChanged += ZaehlerGeaendert;
            Spiegeln(value?.Zaehlerarten, ZaehlerAuswahl);
            // Ein vorhandenes Ergebnis gehört zur bisherigen Auswahl: erst neu rechnen, nicht stehengelassen zeigen.
            Ergebnis = null;
            HeizErgebnis = null;
            // Resyncing before the sums makes accounts and readings match the new statement; a
            // null statement just leaves those lists empty.
            AbrechnungSynchronisieren();
            SummenAktualisieren();
        }
    }

    /// <summary>Einheiten, die für diesen Mieter wählbar sind: Leerstände und die eigene, alles andere erst nach Auszug.</summary>
    public List<Einheit> FreieEinheiten(object? zeile)
    {
        // A row that is not a Mieter, such as null, counts as no tenant, so every tenant without a
        // move-out blocks his unit.
        var mieter = zeile as Mieter;
        // Example: A lives in unit 1, B moved out of unit 2, and the row is C in unit 3. Then
        // belegt is {1}, so units 2 and 3 and all vacant units are offered, but not unit 1.
        // Without a property belegt is empty and all mirrored units are offered.
        var belegt = Objekt?.Mieter
            .Where(m => !ReferenceEquals(m, mieter) && m.Auszug == null)   // ein ausgezogener Mieter gibt die Einheit frei
            .Select(m => m.EinheitId).ToHashSet() ?? [];
        // Die eigene Einheit bleibt auch dann wählbar, wenn das Feld sie zurücksetzt – sonst
        // verschwinde sie aus der Auswahl, während sie noch gesetzt ist.
        return EinheitenAuswahl.Where(e => !belegt.Contains(e.Id) || e.Id == mieter?.EinheitId).ToList();
    }

    /// <summary>
    /// Runs when units are added to, removed from or moved in the selected property's list; it
    /// re-mirrors the choice list and refreshes the sum line.
    /// </summary>
    private void EinheitenGeaendert(object? s, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        Spiegeln(Objekt?.Einheiten, EinheitenAuswahl);
        SummenAktualisieren();
    }

    /// <summary>
    /// Meter types only feed the mirrored choice list; no sum line depends on them.
    /// </summary>
    private void ZaehlerGeaendert(object? s, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        => Spiegeln(Abrechnung?.Zaehlerarten, ZaehlerAuswahl);

    // Auswahllisten spiegeln nur die Quelllisten. Wären sie selbst die ObservableCollection, würde die
    // Auswahl beim Neuaufbau geleert – eine bereits gesetzte Einheitszuordnung verschwindet einfach.
    private static void Spiegeln<T>(IList<T>? quelle, ObservableCollection<T> ziel)
    {
        // A null source counts as empty, which clears the target completely.
        quelle ??= new List<T>();
        // Erst die wegfallenden entfernen.
        foreach (var alt in ziel.Where(x => !quelle.Contains(x)).ToList()) ziel.Remove(alt);
        // Jeden Eintrag auf seine Stelle setzen, ohne die übrigen zu verrücken.
        for (var i = 0; i < quelle.Count; i++)
        {
            // Example: source [A,B,C] and target [C,X,A]. X is removed, giving [C,A]. At i=0, A is
            // found at 1 and moved, giving [A,C]. At i=1, B is missing and inserted, giving
            // [A,B,C]. At i=2, C is already in place. Items are only moved or inserted, so bound
            // selections that refer to them survive.
            var vorhanden = ziel.IndexOf(quelle[i]);
            if (vorhanden < 0) ziel.Insert(i, quelle[i]);
            else if (vorhanden != i) ziel.Move(vorhanden, i);
        }
    }

    public Gesamtergebnis? Ergebnis
    {
        get => _ergebnis;
        // A new result preselects its first tenant and refreshes the summary text; null clears the
        // tenant selection.
        set { Set(ref _ergebnis, value); ErgebnisAuswahl = value?.Mieter.FirstOrDefault(); OnPropertyChanged(nameof(ErgebnisZusammenfassung)); }
    }

    private Gesamtergebnis? _ergebnis;
    public MieterErgebnis? ErgebnisAuswahl { get => _ergebnisAuswahl; set => Set(ref _ergebnisAuswahl, value); }
    private MieterErgebnis? _ergebnisAuswahl;

    public HeizkostenErgebnis? HeizErgebnis { get => _heizErgebnis; set => Set(ref _heizErgebnis, value); }
    private HeizkostenErgebnis? _heizErgebnis;

    public string ErgebnisZusammenfassung
    {
        get
        {
            if (Ergebnis == null) return "";
            // Example: checks totalling 1000 with 950 distributed leave an owner share of 50.
            // Saldos of 40, -30 and -20 give back-payments of 40 and a credit of 50, because the
            // negative sum is negated. Amounts use German "N2" formatting, e.g. 1.000,00.
            var gesamt = Ergebnis.Kontrolle.Sum(k => k.Gesamt);
            var verteilt = Ergebnis.Kontrolle.Sum(k => k.Verteilt);
            return $"Gesamtkosten {gesamt.ToString("N2", De)} € · auf Mieter verteilt {verteilt.ToString("N2", De)} € · "
                 + $"Eigentümeranteil (Leerstand/Rundung) {(gesamt - verteilt).ToString("N2", De)} € · "
                 + $"Nachzahlungen {Ergebnis.Mieter.Where(m => m.Saldo > 0).Sum(m => m.Saldo).ToString("N2", De)} € · "
                 + $"Guthaben {(-Ergebnis.Mieter.Where(m => m.Saldo < 0).Sum(m => m.Saldo)).ToString("N2", De)} €";
        }
    }

    // -------- Summenzeilen --------

    public string EinheitenSumme => Objekt is { } o
        ? $"{o.Einheiten.Count} Einheiten · Gesamtfläche {o.Einheiten.Sum(x => x.Flaeche).ToString("N2", De)} m² · "
          + $"Umlageeinheiten {o.Einheiten.Sum(x => x.Umlageeinheiten).ToString("0.##", De)}"
        : "";
    /// <summary>
    /// The sum of all cost amounts of the current statement; empty when no statement is selected.
    /// </summary>
    public string KostenSumme => Abrechnung is { } a ? a.Kosten.Sum(k => k.Betrag).ToString("N2", De) + " €" : "";
    /// <summary>
    /// Both sum lines are computed on read, so they need explicit change notices after units, costs
    /// or the selection change.
    /// </summary>
    public void SummenAktualisieren() { OnPropertyChanged(nameof(EinheitenSumme)); OnPropertyChanged(nameof(KostenSumme)); }

    /// <summary>
    /// Returns an empty list when no property is selected.
    /// </summary>
    public IReadOnlyList<string> Etagen => Objekt?.Etagen() ?? new List<string>();
    public void Laden(string pfad)
    {
        var daten = Speicher.Laden(pfad);
        Uebernehmen(daten, pfad, gesperrt: false);
        // The status is set after Uebernehmen and tells an existing file apart from a path that
        // does not exist yet.
        Status = File.Exists(pfad) ? "Geladen: " + pfad : "Neue Datei: " + pfad;
    }

    /// <summary>Öffnet den leeren Bestand, ohne die Datei je wieder zu beschreiben.</summary>
    public void LeerNachLesefehler(string pfad)
    {
        // The path becomes current but is not stored in the settings, because Uebernehmen only
        // remembers unlocked paths.
        Uebernehmen(new Datenbestand(), pfad, gesperrt: true);
        Status = "Nicht lesbar: " + pfad + " – Speichern nur unter neuem Namen.";
    }

    /// <summary>
    /// The file stamp from Speicher.Stand at the last load or save; ExternGeaendert compares it
    /// with the file's current stamp.
    /// </summary>
    private (DateTime, long)? _dateiStand;
    /// <summary>
    /// The JSON snapshot from the last load, save or StandMerken call; HatAenderungen compares
    /// against it.
    /// </summary>
    private string _gespeicherterStand = "";

    private void Uebernehmen(Datenbestand daten, string pfad, bool gesperrt)
    {
        // Clearing the selection first detaches the event handlers from the old units and meter
        // types while they still belong to the old data. Through the Objekt setter it also sets
        // Abrechnung to null.
        Objekt = null;
        Daten = daten;
        Pfad = pfad;
        SpeichernGesperrt = gesperrt;
        _dateiStand = Speicher.Stand(pfad);
        // The snapshot and the file stamp are taken right after the data set and path are in
        // place.
        _gespeicherterStand = Serialisiert();
        Objekt = Objekte.FirstOrDefault();
        if (!gesperrt) PfadMerken();
    }

    /// <summary>Merkt sich den zuletzt benutzten Pfad in den Einstellungen.</summary>
    private void PfadMerken()
    {
        // The settings are written only when the path differs, so a repeated save does not rewrite
        // them.
        if (Einstellungen.Aktuell.Datenpfad == Pfad) return;
        Einstellungen.Aktuell.Datenpfad = Pfad;
        Einstellungen.Aktuell.Speichern();
    }

    public void Speichern(string? pfad = null)
    {
        // Ein neues Ziel hebt die Schreibsperre auf – die ungelesene Datei selbst bleibt unberührt.
        if (pfad != null && !string.Equals(pfad, Pfad, StringComparison.OrdinalIgnoreCase))
        {
            // The comparison above ignores case, so the same path in different case keeps both the
            // target and the lock.
            Pfad = pfad;
            SpeichernGesperrt = false;
        }
        // This check runs after a possible new target, so saving under another name gets through,
        // while a plain save of a locked file throws before anything is written.
        if (SpeichernGesperrt) throw new InvalidOperationException("Die Datei konnte beim Öffnen nicht gelesen werden und wird deshalb nicht überschrieben. Bitte „Speichern unter“ verwenden.");
        Speicher.Speichern(Daten, Pfad);
        // The stamp and snapshot are refreshed after writing, so the program's own write does not
        // count as an external change and HatAenderungen turns false.
        _dateiStand = Speicher.Stand(Pfad);
        _gespeicherterStand = Serialisiert();
        PfadMerken();
        Status = $"Gespeichert {DateTime.Now:HH:mm:ss} – {Pfad}";
    }

    /// <summary>Hat sich die Datei seit dem Öffnen geändert? Sonst würde Speichern unbemerkt überschreiben.</summary>
    public bool ExternGeaendert => !SpeichernGesperrt && !Equals(Speicher.Stand(Pfad), _dateiStand);

    /// <summary>Ungespeicherte Änderungen? Verglichen wird der aktuelle mit dem zuletzt gespeicherten Stand.</summary>
    public bool HatAenderungen => Serialisiert() != _gespeicherterStand;
    /// <summary>
    /// Lets callers declare the current state as saved without writing the file.
    /// </summary>
    public void StandMerken() => _gespeicherterStand = Serialisiert();
    /// <summary>
    /// The whole data set is serialized on every call, and comparisons are made on the full text.
    /// </summary>
    private string Serialisiert() => JsonSerializer.Serialize(Daten);

    // -------- Aktionen --------

    public void NeuesObjekt()
    {
        // The name comes from the count plus one, e.g. with two properties "Objekt 3".
        // ImportAusfuehren removes empty properties with this prefix as placeholders.
        var o = new Objekt { Name = $"Objekt {Objekte.Count + 1}" };
        Objekte.Add(o);
        Objekt = o;
    }

    public void ObjektLoeschen()
    {
        if (Objekt == null) return;
        Objekte.Remove(Objekt);
        // After deleting, the first remaining property is selected, or none.
        Objekt = Objekte.FirstOrDefault();
    }

    public void NeueAbrechnung()
    {
        if (Objekt == null) return;
        var letzte = Objekt.Abrechnungen.OrderByDescending(a => a.Von).FirstOrDefault();
        // If the latest statement starts in year N, the new one covers N+1; with none it covers
        // the year before today. AbrechnungAnlegen already attaches it to the property.
        Abrechnung = AbrechnungAnlegen(Objekt, letzte != null ? letzte.Von.Year + 1 : DateTime.Today.Year - 1);
    }

    /// <summary>Der Kostenkatalog aufs Jahr umgeschrieben – gemeinsam von „Neue Abrechnung" und vom Import genutzt.</summary>
    public static Abrechnung AbrechnungAnlegen(Objekt objekt, int jahr)
    {
        // The statement always spans a full calendar year and is labelled with the year number.
        var abrechnung = new Abrechnung { Von = new DateTime(jahr, 1, 1), Bis = new DateTime(jahr, 12, 31), Bezeichnung = jahr.ToString() };
        // Titel, Hinweise und der Kostenkatalog des letzten Jahres werden uebernommen.
        var letzte = objekt.Abrechnungen.Where(x => x.Von.Year < jahr).OrderByDescending(x => x.Von).FirstOrDefault();
        if (letzte != null)
        {
            abrechnung.Titel = letzte.Titel;
            abrechnung.Hinweistext = letzte.Hinweistext;
            abrechnung.EnergieHinweise = letzte.EnergieHinweise;
            abrechnung.NeueVorauszahlungAnzeigen = letzte.NeueVorauszahlungAnzeigen;
            // Die Zählerarten behalten ihre Schlüssel, damit Kosten und Stände verknüpft bleiben.
            foreach (var z in letzte.Zaehlerarten)
                abrechnung.Zaehlerarten.Add(new Zaehlerart { Id = z.Id, Name = z.Name, Einheit = z.Einheit });
            // Copied cost positions keep their key, meter link and percentages, but Betrag is not
            // set, so amounts start empty.
            foreach (var k in letzte.Kosten)
                abrechnung.Kosten.Add(new Kostenposition
                {
                    Bezeichnung = k.Bezeichnung, Schluessel = k.Schluessel, ZaehlerId = k.ZaehlerId,
                    GrundkostenProzent = k.GrundkostenProzent, Haushaltsnah = k.Haushaltsnah,
                    LohnanteilProzent = k.LohnanteilProzent, VorsteuerProzent = k.VorsteuerProzent,
                });
            // Der Ablesestand des Vorjahres wird Anfangsstand.
            foreach (var s in letzte.Zaehlerstaende)
                abrechnung.Zaehlerstaende.Add(new Zaehlerstand { MieterId = s.MieterId, ZaehlerId = s.ZaehlerId, Anfang = s.Ende, Ende = s.Ende });
            // Brennstoff, Angaben für die CO₂-Aufteilung und der Bestandswert werden übernommen.
            var h = letzte.Heizung;
            // Carried-over readings start with Anfang and Ende both at last year's end, e.g.
            // 120/120, so consumption is zero until a new reading is entered. The closing fuel
            // stock becomes the opening stock, valued at the quantity times the average price that
            // Heizrechner.Berechne returns for last year's heating over 365 days with zero areas.
            abrechnung.Heizung = new Heizkostenrechner
            {
                Brennstoff = h.Brennstoff, Mengeneinheit = h.Mengeneinheit, Heizwert = h.Heizwert,
                AnfangsbestandMenge = h.EndbestandMenge,
                AnfangsbestandWert = Rechner.R2(h.EndbestandMenge * Heizrechner.Berechne(h, 0, 365, 0).Durchschnittspreis),
                WarmwasserZentral = h.WarmwasserZentral, WarmwasserTemperatur = h.WarmwasserTemperatur,
                GrundkostenProzent = h.GrundkostenProzent,
                HeizungZaehlerId = h.HeizungZaehlerId, WarmwasserZaehlerId = h.WarmwasserZaehlerId,
                Co2Flaeche = h.Co2Flaeche, Co2Nichtwohngebaeude = h.Co2Nichtwohngebaeude,
                Co2Entfaellt = h.Co2Entfaellt, Vergleichswert = h.Vergleichswert,
            };
            // Only the names of the heating extra costs carry over; their amounts start empty.
            foreach (var k in h.Nebenkosten) abrechnung.Heizung.Nebenkosten.Add(new Heiznebenkosten { Bezeichnung = k.Bezeichnung });
        }
        else
        {
            // Erstes Jahr: ein Startkatalog üblicher Betriebskosten.
            var wasser = new Zaehlerart { Name = "Kaltwasser", Einheit = "m³" };
            var ww = new Zaehlerart { Name = "Warmwasser", Einheit = "m³" };
            var heiz = new Zaehlerart { Name = "Heizung/Wärme", Einheit = "Einh." };
            abrechnung.Zaehlerarten.Add(wasser); abrechnung.Zaehlerarten.Add(ww); abrechnung.Zaehlerarten.Add(heiz);
            // The new heating setup is linked to the heat and warm-water meter types just created,
            // so copying next year can pass on their ids.
            abrechnung.Heizung.HeizungZaehlerId = heiz.Id;
            abrechnung.Heizung.WarmwasserZaehlerId = ww.Id;
            foreach (var n in new[] { "Betriebsstrom Brenner/Pumpe", "Wartung Heizung", "Messdienst/Ablesung", "Schornsteinfeger (Heizung)" })
                abrechnung.Heizung.Nebenkosten.Add(new Heiznebenkosten { Bezeichnung = n });
            // K adds one cost position with a key, the household-service flag and an optional
            // meter link; the consumption-based positions point at the meter types created above.
            void K(string name, Umlageschluessel s, bool hn = false, Guid? z = null) => abrechnung.Kosten.Add(new Kostenposition { Bezeichnung = name, Schluessel = s, Haushaltsnah = hn, ZaehlerId = z });
            K("Grundsteuer", Umlageschluessel.Wohnflaeche);
            K("Wasserversorgung", Umlageschluessel.Verbrauch, z: wasser.Id);
            K("Entwässerung", Umlageschluessel.Verbrauch, z: wasser.Id);
            K("Heizkosten", Umlageschluessel.FlaecheUndVerbrauch, z: heiz.Id);
            K("Warmwasserkosten", Umlageschluessel.FlaecheUndVerbrauch, z: ww.Id);
            K("Aufzug", Umlageschluessel.Wohnflaeche, true);
            K("Straßenreinigung", Umlageschluessel.Wohnflaeche);
            K("Müllbeseitigung", Umlageschluessel.Personen);
            K("Gebäudereinigung / Ungezieferbekämpfung", Umlageschluessel.Wohnflaeche, true);
            K("Gartenpflege", Umlageschluessel.Wohnflaeche, true);
            K("Allgemeinstrom / Beleuchtung", Umlageschluessel.Wohnflaeche);
            K("Schornsteinreinigung", Umlageschluessel.Einheiten, true);
            K("Sach- und Haftpflichtversicherung", Umlageschluessel.Wohnflaeche);
            K("Hauswart", Umlageschluessel.Wohnflaeche, true);
            K("Kabelanschluss / Antenne", Umlageschluessel.Einheiten);
            K("Sonstige Betriebskosten", Umlageschluessel.Wohnflaeche);
        }
        // The statement is attached to the property here, so callers need not add it themselves.
        objekt.Abrechnungen.Add(abrechnung);
        return abrechnung;
    }

    /// <summary>Liest eine vorhandene Tabelle aus – ohne die Oberfläche zu be- oder veraendern.</summary>
    public List<ImportZeile> ImportVorschau(ImportDaten d, bool soll) =>
        ImportUebernahme.Anwenden(Daten, d, soll, ausfuehren: false, AbrechnungAnlegen);

    /// <summary>Abrechnungen aus einer vorhandenen Liste übernehmen</summary>
    public void ImportAusfuehren(ImportDaten d, bool soll)
    {
        // Same call as the preview but with ausfuehren true; AbrechnungAnlegen is passed along to
        // create the statements.
        ImportUebernahme.Anwenden(Daten, d, soll, ausfuehren: true, AbrechnungAnlegen);

        // Das erste eben importierte Objekt vorwählen.
        var erstes = d.Objekte.Select(io => Objekte.FirstOrDefault(o =>
                ExcelImport.Schluessel(o.Name) == ExcelImport.Schluessel(io.Strasse)
                || ExcelImport.Schluessel(o.Strasse) == ExcelImport.Schluessel(io.Strasse)))
            .FirstOrDefault(o => o != null);
        // The selection goes to the first imported entry whose street key matches an existing
        // property's name or street. Placeholders are removed next: empty properties named with
        // the "Objekt " prefix that NeuesObjekt produces.
        if (erstes != null)
        {
            // Der Platzhalter „Objekt 1" neben einer frisch importierten Liste wäre Müll – er wird still weggeräumt.
            foreach (var leer in Objekte.Where(o => o != erstes && o.Einheiten.Count == 0
                     && o.Mieter.Count == 0 && o.Abrechnungen.Count == 0 && o.Name.StartsWith("Objekt ")).ToList())
                Objekte.Remove(leer);
            // The refresh below runs in any case, because the setter skips its work when the same
            // property is assigned again, while the import may have changed that property's lists.
            if (erstes != Objekt) Objekt = erstes;
        }
        Spiegeln(Objekt?.Einheiten, EinheitenAuswahl);
        MieterFiltern();
        // A statement is chosen only if none is current yet.
        if (Abrechnung == null && Objekt != null)
            Abrechnung = Objekt.Abrechnungen.OrderByDescending(a => a.Von).FirstOrDefault();
        AbrechnungSynchronisieren();
        SummenAktualisieren();
        Status = $"Import abgeschlossen: {d.Objekte.Count} Objekt(e). Bitte Anrede, Personen und Flächen prüfen und speichern.";
    }

    public void AbrechnungLoeschen()
    {
        if (Objekt == null || Abrechnung == null) return;
        Objekt.Abrechnungen.Remove(Abrechnung);
        // The newest remaining statement by start date becomes current, or null.
        Abrechnung = Objekt.Abrechnungen.OrderByDescending(a => a.Von).FirstOrDefault();
    }

    /// <summary>
    /// Verzahnt die Kataloge der Abrechnung mit Mietern und Einheiten und holt die Vorjahreswerte.
    /// Wird vor jeder Berechnung bzw. vor dem Anlegen neuer Zeilen aufgerufen.
    /// </summary>
    public void AbrechnungSynchronisieren()
    {
        // The lists are cleared first, so they stay empty without a property or statement.
        ZaehlerstaendeAnsicht.Clear();
        KontenAnsicht.Clear();
        MieterImZeitraum.Clear();
        if (Objekt == null || Abrechnung == null) return;
        var a = Abrechnung;
        // Vorjahreswerte aus der Vorjahresabrechnung.
        var vorjahr = Rechner.Vorjahresabrechnung(Objekt, a);
        // Each cost position gets the previous-year amount found under its label.
        foreach (var k in a.Kosten) k.Vorjahr = Rechner.VorjahrBetrag(vorjahr, k.Bezeichnung);
        foreach (var m in Rechner.MieterImZeitraum(Objekt, a))
        {
            MieterImZeitraum.Add(m);
            // The label is the unit number plus the tenant's display text; without a unit only the
            // display text remains after trimming.
            var einheit = (Objekt.Einheiten.FirstOrDefault(e => e.Id == m.EinheitId)?.Nummer + " " + m.Anzeige).Trim();
            // Konto
            var konto = a.Konten.FirstOrDefault(k => k.MieterId == m.Id);
            // Missing accounts are created and stored in the statement, so syncing changes the
            // data, not just the view.
            if (konto == null) { konto = new MieterKonto { MieterId = m.Id }; a.Konten.Add(konto); }
            konto.MieterAnzeige = einheit;
            KontenAnsicht.Add(konto);
            // Zählerstand pro Zählerart
            foreach (var z in a.Zaehlerarten)
            {
                // One reading per tenant and meter type: 3 tenants and 3 meter types give 9 rows,
                // and missing ones are created empty.
                var stand = a.Zaehlerstaende.FirstOrDefault(s => s.MieterId == m.Id && s.ZaehlerId == z.Id);
                if (stand == null) { stand = new Zaehlerstand { MieterId = m.Id, ZaehlerId = z.Id }; a.Zaehlerstaende.Add(stand); }
                stand.MieterAnzeige = einheit;
                stand.ZaehlerAnzeige = z.ToString();
                ZaehlerstaendeAnsicht.Add(stand);
            }
        }
    }

    public void Berechnen()
    {
        // Without a selection any old result is cleared.
        if (Objekt == null || Abrechnung == null) { Ergebnis = null; return; }
        // Syncing first gives tenants who are new to the period their accounts and readings before
        // the calculation.
        AbrechnungSynchronisieren();
        Ergebnis = Rechner.Berechne(Objekt, Abrechnung);
    }

    public void BrennstoffGewaehlt(string name)
    {
        if (Abrechnung == null) return;
        // Mengeneinheit und Heizwert aus der Vorlage – sonst rechnet der Dialog mit dem alten Wert weiter.
        var wahl = Heizrechner.Brennstoffe.FirstOrDefault(x => x.Name == name);
        // An unknown name leaves the heating settings unchanged.
        if (wahl.Name == null) return;
        Abrechnung.Heizung.Mengeneinheit = wahl.Einheit;
        Abrechnung.Heizung.Heizwert = wahl.Heizwert;
        Abrechnung.Heizung.Waermelieferung = wahl.Name == "Fernwärme";
    }

    /// <summary>
    /// Uses the area from Heizrechner.Co2Flaeche, the statement's day count and the warm-water
    /// area; the result is null without a statement or property.
    /// </summary>
    public void HeizkostenBerechnen()
        => HeizErgebnis = Abrechnung == null || Objekt == null ? null : Heizrechner.Berechne(
            Abrechnung.Heizung, Heizrechner.Co2Flaeche(Objekt, Abrechnung.Heizung), Abrechnung.Tage, Heizrechner.Warmwasserflaeche(Objekt));

    /// <remarks><b>CO₂-Anteil:</b> Die übernommenen Heizkosten enthalten den Vermieteranteil an den CO₂-Kosten
    /// nicht mehr; ein weiterer Abzug findet nicht statt.</remarks>
    public void HeizkostenUebernehmen()
    {
        if (Abrechnung == null) return;
        // Recomputes first, so the amounts taken over are current.
        HeizkostenBerechnen();
        bool Gleich(string a, string b) => a.Equals(b, StringComparison.OrdinalIgnoreCase);
        var h = Abrechnung.Heizung;
        Kostenposition Pos(string name)
        {
            var p = Abrechnung.Kosten.FirstOrDefault(k => Gleich(k.Bezeichnung, name));
            // Positions are matched by name ignoring case, and a missing one is inserted at the
            // top. The key and base percentage are overwritten on every call, also for existing
            // positions.
            if (p == null) { p = new Kostenposition { Bezeichnung = name }; Abrechnung.Kosten.Insert(0, p); }
            p.Schluessel = Umlageschluessel.FlaecheUndVerbrauch;
            p.GrundkostenProzent = h.GrundkostenProzent;           // Grundkostenanteil aus der Heizkostenabrechnung
            return p;
        }
        var e = HeizErgebnis!;
        var heiz = Pos("Heizkosten"); heiz.Betrag = e.Heizkosten; heiz.ZaehlerId = h.HeizungZaehlerId;
        // The warm-water position is only touched when warm water is central; otherwise it stays
        // as it is.
        if (h.WarmwasserZentral)
        {
            var ww = Pos("Warmwasserkosten"); ww.Betrag = e.Warmwasserkosten; ww.ZaehlerId = h.WarmwasserZaehlerId;
        }
        SummenAktualisieren();
        // The landlord's CO₂ share is mentioned only when it is positive.
        Status = e.Co2Vermieter > 0
            ? "Heiz- und Warmwasserkosten wurden in die Kostenpositionen übernommen – ohne den Vermieteranteil an den CO₂-Kosten (" + e.Co2Vermieter.ToString("N2", De) + " €)."
            : "Heiz- und Warmwasserkosten wurden in die Kostenpositionen übernommen.";
    }

    // -------- PDF --------

    /// <summary>Der Ordner, in dem alle Dateien einer Abrechnung liegen.</summary>
    public string PdfOrdner
    {
        get
        {
            // The base folder "Abrechnungen" lies next to the data file. With a selection,
            // subfolders follow for the property name and the statement text, each passed through
            // Sauber.
            var basis = Path.Combine(Path.GetDirectoryName(Pfad)!, "Abrechnungen");
            return Objekt == null || Abrechnung == null ? basis : Path.Combine(basis, Sauber(Objekt.Name), Sauber(Abrechnung.ToString()));
        }
    }

    /// <summary>
    /// Every character invalid in file names becomes '_' and the ends are trimmed, e.g. "A/B "
    /// becomes "A_B".
    /// </summary>
    private static string Sauber(string s) { foreach (var c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_'); return s.Trim(); }

    /// <summary>
    /// Needs both a statement and a property to be selected.
    /// </summary>
    private string DateiBasis => Sauber($"{Abrechnung!.Titel} {Abrechnung} - {Objekt!.Name}");

    /// <summary>Alle Zettel eines Objekts zusammen – ein Druckauftrag statt jeden Zettel einzeln anzufassen.</summary>
    public string SammelPdfErzeugen()
    {
        // The folder is created if missing. A result from Berechnen must exist.
        Directory.CreateDirectory(PdfOrdner);
        var datei = Path.Combine(PdfOrdner, DateiBasis + " - alle Mieter.pdf");
        // All tenants' results go into one file.
        PdfExport.Erzeuge(datei, Verwalter, Objekt!, Abrechnung!, Ergebnis!.Mieter);
        return datei;
    }

    /// <summary>Die Gesamtübersicht aller Mieter in Tabellenform – für die Kostenkontrolle.</summary>
    public string ExcelUebersichtErzeugen()
    {
        // Same folder and base name as the combined PDF, but as a spreadsheet of the whole result.
        Directory.CreateDirectory(PdfOrdner);
        var datei = Path.Combine(PdfOrdner, DateiBasis + " - Übersicht.xlsx");
        ExcelExport.Uebersicht(datei, Objekt!, Abrechnung!, Ergebnis!);
        return datei;
    }

    public string PdfErzeugen(MieterErgebnis m)
    {
        Directory.CreateDirectory(PdfOrdner);
        // The company appears in the file name only when the surname is blank.
        var firma = string.IsNullOrWhiteSpace(m.Mieter.Name) ? m.Mieter.Firma : "";
        // Double spaces left by empty parts are reduced before cleaning.
        var name = Sauber($"{Abrechnung!.Titel} {Abrechnung} - {m.Einheit?.Nummer} {m.Mieter.Name} {m.Mieter.Vorname} {firma}".Replace("  ", " ")) + ".pdf";
        var datei = Path.Combine(PdfOrdner, name);
        PdfExport.Erzeuge(datei, Verwalter, Objekt!, Abrechnung!, m);
        return datei;
    }

    // -------- Listen --------

    public ObservableCollection<Mieter> MieterAnsicht { get; } = new();
    /// <summary>
    /// These collections are never replaced, only refilled or mirrored, so the UI bindings to them
    /// stay valid.
    /// </summary>
    public ObservableCollection<Einheit> EinheitenAuswahl { get; } = new();
    public ObservableCollection<Zaehlerart> ZaehlerAuswahl { get; } = new();
    /// <summary>
    /// Filled by AbrechnungSynchronisieren with one row per tenant in the period and meter type.
    /// </summary>
    public ObservableCollection<Zaehlerstand> ZaehlerstaendeAnsicht { get; } = new();
    /// <summary>
    /// Also filled by AbrechnungSynchronisieren, with one account per tenant in the period.
    /// </summary>
    public ObservableCollection<MieterKonto> KontenAnsicht { get; } = new();
    public ObservableCollection<Mieter> MieterImZeitraum { get; } = new();

    /// <summary>
    /// One entry per enum value, paired with its text from Rechner.SchluesselText.
    /// </summary>
    public IReadOnlyList<Auswahl<Umlageschluessel>> Schluessel { get; } =
        Enum.GetValues<Umlageschluessel>().Select(s => new Auswahl<Umlageschluessel>(s, Rechner.SchluesselText(s))).ToList();

    /// <summary>
    /// German number formatting: 1234.5 with "N2" gives "1.234,50".
    /// </summary>
    private static readonly System.Globalization.CultureInfo De = System.Globalization.CultureInfo.GetCultureInfo("de-DE");
    /// <summary>
    /// The empty entry allows leaving out the salutation.
    /// </summary>
    public IReadOnlyList<string> Anreden { get; } = new[] { "Herr", "Frau", "Firma", "Familie", "Eheleute", "" };
    public IReadOnlyList<string> Arten { get; } = new[] { "Wohnung", "Gewerbe", "Garage/Stellplatz", "Sonstiges" };
    public IReadOnlyList<string> Brennstoffe { get; } = Heizrechner.Brennstoffe.Select(b => b.Name).ToList();
    public IReadOnlyList<string> Titel { get; } = new[] { "Betriebskostenabrechnung", "Nebenkostenabrechnung", "Betriebs- und Heizkostenabrechnung" };

    /// <summary>Sortiert die angezeigten Mieter nach Einheitsnummer (Zahlen nach ihrem Wert),
    /// bei gleicher Einheit nach Einzug.</summary>
    private sealed class MieterSortierung : IComparer<Mieter>
    {
        /// <summary>
        /// The property whose units supply the numbers to compare.
        /// </summary>
        private Objekt _objekt;
        public MieterSortierung(Objekt o) { _objekt = o; }

        public int Compare(Mieter? a, Mieter? b)
        {
            // A null on either side counts as equal.
            if (a == null || b == null) return 0;
            // A tenant without a matching unit gets "" and so sorts before the numbered ones.
            var nummerA = _objekt.Einheiten.FirstOrDefault(e => e.Id == a.EinheitId)?.Nummer ?? "";
            var nummerB = _objekt.Einheiten.FirstOrDefault(e => e.Id == b.EinheitId)?.Nummer ?? "";
            // NumericOrdering compares runs of digits by value, so "2" sorts before "10" and "W2"
            // before "W10".
            var nummer = string.Compare(nummerA, nummerB, System.Globalization.CultureInfo.CurrentCulture,
                System.Globalization.CompareOptions.IgnoreCase | System.Globalization.CompareOptions.NumericOrdering);
            // Within the same unit number, the earlier move-in comes first.
            return nummer == 0 ? a.Einzug.CompareTo(b.Einzug) : nummer;
        }
    }
}
