/*
 * Holds the data model of an operating-cost statement: Abrechnung carries the period, the letter
 * texts and collections of cost items, meter types, readings, tenant accounts, single charges and
 * the heating-calculator inputs. Every class derives from Bindable and stores each value through
 * Set; where a computed property depends on a field, the setter re-announces it with
 * OnPropertyChanged only when Set returns true. Tenants and meters are referenced by Guid rather
 * than by object. Properties marked JsonIgnore are computed or display-only and are skipped by
 * System.Text.Json.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace Nebenkostenabrechnung.Models;

/// <summary>Eine Betriebskostenabrechnung für eine Liegenschaft und einen Zeitraum.</summary>
public class Abrechnung : Bindable
{
    /// <summary>
    /// A fresh Guid is created per instance; because the setter is public, a deserialized Id
    /// replaces it.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    private string _bezeichnung = "";
    public string Bezeichnung { get => _bezeichnung; set => Set(ref _bezeichnung, value); }

    private DateTime _von;
    public DateTime Von
    {
        get => _von;
        set
        {
            // Only the date part is kept, so Tage counts whole calendar days.
            if (Set(ref _von, value.Date)) OnPropertyChanged(nameof(Tage));
        }
    }

    private DateTime _bis;
    public DateTime Bis
    {
        get => _bis;
        set
        {
            // Bis feeds both Tage and Zustellfrist, so both are re-announced.
            if (Set(ref _bis, value.Date))
            {
                OnPropertyChanged(nameof(Tage));
                // Zustellfrist is Bis plus 12 months, or Bis itself while its year is below 2,
                // such as an unset default DateTime.
                OnPropertyChanged(nameof(Zustellfrist));
            }
        }
    }

    /// <summary>
    /// Defaults to today's date and, like Von and Bis, drops the time of day.
    /// </summary>
    private DateTime _datum = DateTime.Today;
    /// <summary>Datum der Abrechnung.</summary>
    public DateTime Datum { get => _datum; set => Set(ref _datum, value.Date); }

    private bool _neueVorauszahlungAnzeigen = true;
    /// <summary>Soll im Abrechnungsschreiben die neue monatliche Vorauszahlung genannt werden?</summary>
    public bool NeueVorauszahlungAnzeigen { get => _neueVorauszahlungAnzeigen; set => Set(ref _neueVorauszahlungAnzeigen, value); }

    /// <summary>Titel des Schreibens.</summary>
    private string _titel = "Betriebskostenabrechnung";
    public string Titel { get => _titel; set => Set(ref _titel, value); }

    /// <summary>
    /// Initial value of Hinweistext; as a const it stays available after the text has been edited.
    /// </summary>
    public const string StandardHinweis =
        "Die Abrechnung erfolgt im Namen und für Rechnung des Vermieters. Sie steht unter " +
        "dem Vorbehalt der Nachprüfung und Nachberechnung. Belege können nach vorheriger " +
        "Terminabsprache bei uns eingesehen werden. Einwendungen sind spätestens bis zum " +
        "Ablauf des zwölften Monats nach Zugang dieser Abrechnung mitzuteilen.";

    /// <summary>Hinweistext im Abrechnungsschreiben.</summary>
    private string _hinweistext = StandardHinweis;
    public string Hinweistext { get => _hinweistext; set => Set(ref _hinweistext, value); }

    /// <summary>
    /// The bracketed parts are placeholders that the user still has to fill in.
    /// </summary>
    public const string StandardEnergieHinweise =
        "Steuern, Abgaben und Zölle: In den Brennstoffkosten sind Umsatzsteuer, Energiesteuer " +
        "und der CO₂-Preis nach dem Brennstoffemissionshandelsgesetz enthalten " +
        "[Beträge laut Rechnung des Lieferanten ergänzen].\n" +
        "Entgelte für Geräte zur Verbrauchserfassung, Ablesung und Abrechnung: " +
        "[Betrag laut Rechnung des Messdienstes ergänzen].\n" +
        "Informationen zu Maßnahmen der Energieeffizienzverbesserung, zu Endnutzer-Vergleichs" +
        "profilen und zu technischen Spezifikationen energiebetriebener Geräte erhalten Sie bei " +
        "der Energieberatung der Verbraucherzentrale (www.verbraucherzentrale-energieberatung.de), " +
        "der Deutschen Energie-Agentur (www.dena.de) und bei co2online (www.co2online.de, " +
        "www.heizspiegel.de).\n" +
        "Streitbeilegung: [Angabe ergänzen, ob der Vermieter an Streitbeilegungsverfahren vor " +
        "einer Verbraucherschlichtungsstelle teilnimmt, und ggf. die zuständige Stelle nennen].";

    /// <summary>Energie-Hinweise im Abrechnungsschreiben: Steuern, Abgaben und Zölle,
    /// Entgelte für Erfassungsgeräte, Informationsstellen und Streitbeilegung.</summary>
    private string _energieHinweise = StandardEnergieHinweise;
    public string EnergieHinweise { get => _energieHinweise; set => Set(ref _energieHinweise, value); }

    /// <summary>Personen, die für eine leer stehende Wohnung angesetzt werden.</summary>
    private decimal _leerstandPersonen = 1;
    /// <summary>
    /// Starts at 1 and is a decimal, so non-whole values are accepted.
    /// </summary>
    public decimal LeerstandPersonen { get => _leerstandPersonen; set => Set(ref _leerstandPersonen, value); }

    /// <summary>
    /// Inclusive day count: Von 01.01.2023 and Bis 31.12.2023 give 364 + 1 = 365. If Bis lies
    /// before Von, the result is 0, never negative.
    /// </summary>
    [JsonIgnore] public int Tage => Bis >= Von ? (Bis - Von).Days + 1 : 0;

    /// <summary>Frist für die Abrechnung: 12 Monate nach dem Ende des Abrechnungszeitraums.</summary>
    [JsonIgnore] public DateTime Zustellfrist => Bis.Year >= 2 ? Bis.AddMonths(12) : Bis;

    /// <summary>
    /// All collections start empty after construction, and their setters are public.
    /// </summary>
    public ObservableCollection<Kostenposition> Kosten { get; set; } = new();
    public ObservableCollection<Zaehlerart> Zaehlerarten { get; set; } = new();
    public ObservableCollection<Zaehlerstand> Zaehlerstaende { get; set; } = new();
    /// <summary>
    /// One entry per tenant, matched by MieterId.
    /// </summary>
    public ObservableCollection<MieterKonto> Konten { get; set; } = new();
    public ObservableCollection<Einzelkosten> Einzelkosten { get; set; } = new();
    public Heizkostenrechner Heizung { get; set; } = new();

    /// <summary>
    /// Falls back to the period when Bezeichnung is empty or whitespace, e.g. "01.01.2023 –
    /// 31.12.2023". The dots in the format are literal characters.
    /// </summary>
    public override string ToString() =>
        string.IsNullOrWhiteSpace(Bezeichnung) ? $"{Von:dd.MM.yyyy} – {Bis:dd.MM.yyyy}" : Bezeichnung;
}

/// <summary>Eine umzulegende Kostenposition.</summary>
public class Kostenposition : Bindable
{
    /// <summary>
    /// Kostenposition keeps its own Guid, like Abrechnung.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    private string _bezeichnung = "";
    public string Bezeichnung { get => _bezeichnung; set => Set(ref _bezeichnung, value); }
    private decimal _betrag;
    /// <summary>
    /// A change of Betrag also re-announces Abweichung, which depends on it.
    /// </summary>
    public decimal Betrag { get => _betrag; set { if (Set(ref _betrag, value)) OnPropertyChanged(nameof(Abweichung)); } }
    private Umlageschluessel _schluessel;
    public Umlageschluessel Schluessel { get => _schluessel; set => Set(ref _schluessel, value); }

    /// <summary>Betrag der Vorjahres-Abrechnung (optionaler Abgleich, wird nicht gespeichert).</summary>
    private decimal? _vorjahr;
    /// <summary>
    /// Excluded from JSON, so it is empty again after loading and has to be entered anew.
    /// </summary>
    [JsonIgnore] public decimal? Vorjahr
    {
        get => _vorjahr;
        // Abweichung is null when Vorjahr is null or 0, which avoids dividing by zero, and also
        // when Betrag is 0. Example: Vorjahr 1000 and Betrag 1110 give (1110 − 1000) / 1000 =
        // 0.11.
        set { if (Set(ref _vorjahr, value)) OnPropertyChanged(nameof(Abweichung)); }
    }

    /// <summary>Abweichung des Betrags zum Vorjahr als Anteil (0,11 = +11 %). Null ohne Vorjahres-Wert.</summary>
    [JsonIgnore] public decimal? Abweichung =>
        Vorjahr is { } v && v != 0 && Betrag != 0 ? (Betrag - v) / v : null;

    private Guid? _zaehlerId;
    public Guid? ZaehlerId { get => _zaehlerId; set => Set(ref _zaehlerId, value); }

    /// <summary>
    /// Percentage in whole-number form (30 means 30 %); nothing here limits the range.
    /// </summary>
    private decimal _grundkostenProzent = 30;
    public decimal GrundkostenProzent { get => _grundkostenProzent; set => Set(ref _grundkostenProzent, value); }

    private bool _haushaltsnah;
    /// <summary>Haushaltsnahe Position — § 35a EStG.</summary>
    public bool Haushaltsnah { get => _haushaltsnah; set => Set(ref _haushaltsnah, value); }

    /// <summary>
    /// Defaults to the full amount, as the summary describes.
    /// </summary>
    private decimal _lohnanteilProzent = 100;
    /// <summary>Arbeitsanteil einer haushaltsnahen Leistung, % —
    /// wird vom § 35a-Nachweis angesetzt; 100 %, wenn unbekannt.</summary>
    public decimal LohnanteilProzent { get => _lohnanteilProzent; set => Set(ref _lohnanteilProzent, value); }

    /// <summary>Vorsteuerabzugsfähiger Anteil, %.</summary>
    private decimal _vorsteuerProzent;
    /// <summary>
    /// Defaults to 0 %.
    /// </summary>
    public decimal VorsteuerProzent { get => _vorsteuerProzent; set => Set(ref _vorsteuerProzent, value); }
}

/// <summary>Eine Zählerart (z. B. Warmwasser, Kaltwasser) mit zugehörigen Messwerten.</summary>
public class Zaehlerart : Bindable
{
    public Guid Id { get; set; } = Guid.NewGuid();
    private string _name = "";
    public string Name { get => _name; set => Set(ref _name, value); }
    /// <summary>
    /// Used by ToString, e.g. "Kaltwasser (m³)".
    /// </summary>
    private string _einheit = "m³";
    public string Einheit { get => _einheit; set => Set(ref _einheit, value); }

    /// <summary>Angenommener Verbrauch (in <see cref="Einheit"/>) einer leer stehenden Wohnung.</summary>
    private decimal _leerstandVerbrauch;
    /// <summary>
    /// Defaults to 0.
    /// </summary>
    public decimal LeerstandVerbrauch { get => _leerstandVerbrauch; set => Set(ref _leerstandVerbrauch, value); }

    public override string ToString() => $"{Name} ({Einheit})";
}

/// <summary>Ein Zählerstand (Anfang/Ende) eines Mieters für eine Zählerart.</summary>
public class Zaehlerstand : Bindable
{
    /// <summary>
    /// Plain auto-properties with no change notification, unlike the measured values below.
    /// </summary>
    public Guid MieterId { get; set; }
    public Guid ZaehlerId { get; set; }
    /// <summary>Anzeigenamen — werden beim Laden gesetzt und nicht gespeichert.</summary>
    [JsonIgnore] public string MieterAnzeige { get; set; } = "";
    /// <summary>
    /// Excluded from JSON like MieterAnzeige.
    /// </summary>
    [JsonIgnore] public string ZaehlerAnzeige { get; set; } = "";

    private decimal _anfang;
    /// <summary>
    /// Each of Anfang, Ende and Korrektur re-announces Verbrauch, so the displayed consumption
    /// follows any edit.
    /// </summary>
    public decimal Anfang { get => _anfang; set { if (Set(ref _anfang, value)) OnPropertyChanged(nameof(Verbrauch)); } }
    private decimal _ende;
    public decimal Ende { get => _ende; set { if (Set(ref _ende, value)) OnPropertyChanged(nameof(Verbrauch)); } }

    /// <summary>Korrektur des Verbrauchs (+/−), z. B. bei Zählertausch.</summary>
    private decimal _korrektur;
    public decimal Korrektur { get => _korrektur; set { if (Set(ref _korrektur, value)) OnPropertyChanged(nameof(Verbrauch)); } }

    /// <summary>
    /// Example: Ende 120.5, Anfang 100 and Korrektur −2 give 18.5. There is no clamping, so Ende
    /// below Anfang yields a negative value.
    /// </summary>
    [JsonIgnore] public decimal Verbrauch => Ende - Anfang + Korrektur;
}

/// <summary>Die Vorauszahlungen eines Mieters innerhalb einer Abrechnung.</summary>
public class MieterKonto : Bindable
{
    /// <summary>
    /// Plain auto-property without notification; only Vorauszahlungen raises change events.
    /// </summary>
    public Guid MieterId { get; set; }

    /// <summary>Anzeigename — wird beim Laden gesetzt und nicht gespeichert.</summary>
    [JsonIgnore] public string MieterAnzeige { get; set; } = "";

    private decimal _vorauszahlungen;
    /// <summary>
    /// Total advance payments of the tenant, one decimal per account.
    /// </summary>
    public decimal Vorauszahlungen { get => _vorauszahlungen; set => Set(ref _vorauszahlungen, value); }
}

/// <summary>Eine separat (ohne Umlage) gebuchte Kostenposition eines Mieters.</summary>
public class Einzelkosten : Bindable
{
    /// <summary>
    /// Unlike in Zaehlerstand and MieterKonto, MieterId here goes through Set and raises change
    /// notification.
    /// </summary>
    private Guid _mieterId;
    public Guid MieterId { get => _mieterId; set => Set(ref _mieterId, value); }
    private string _bezeichnung = "";
    public string Bezeichnung { get => _bezeichnung; set => Set(ref _bezeichnung, value); }
    private decimal _betrag;
    public decimal Betrag { get => _betrag; set => Set(ref _betrag, value); }
}

/// <summary>Eingaben des Heizkostenrechners.</summary>
public class Heizkostenrechner : Bindable
{
    private string _brennstoff = "Heizöl";
    /// <summary>
    /// A free string; the trailing comment names the expected values, but the setter accepts any
    /// text.
    /// </summary>
    public string Brennstoff { get => _brennstoff; set => Set(ref _brennstoff, value); }   // Erdgas | Heizöl | Fernwärme
    private string _mengeneinheit = "l";
    public string Mengeneinheit { get => _mengeneinheit; set => Set(ref _mengeneinheit, value); }
    /// <summary>
    /// Together with Mengeneinheit "l", the defaults describe 10 kWh per litre.
    /// </summary>
    private decimal _heizwert = 10;                   // kWh je Mengeneinheit
    public decimal Heizwert { get => _heizwert; set => Set(ref _heizwert, value); }

    /// <summary>
    /// Deliveries and further heating costs are kept as two separate collections.
    /// </summary>
    public ObservableCollection<Lieferung> Lieferungen { get; set; } = new();
    public ObservableCollection<Heiznebenkosten> Nebenkosten { get; set; } = new();
    /// <summary>
    /// Opening stock is held as quantity and value, the closing stock only as a quantity.
    /// </summary>
    private decimal _anfangsbestandMenge;
    public decimal AnfangsbestandMenge { get => _anfangsbestandMenge; set => Set(ref _anfangsbestandMenge, value); }
    private decimal _anfangsbestandWert;
    public decimal AnfangsbestandWert { get => _anfangsbestandWert; set => Set(ref _anfangsbestandWert, value); }
    private decimal _endbestandMenge;
    public decimal EndbestandMenge { get => _endbestandMenge; set => Set(ref _endbestandMenge, value); }

    /// <summary>
    /// Defaults to true, so central hot-water preparation is assumed unless it is switched off.
    /// </summary>
    private bool _warmwasserZentral = true;
    public bool WarmwasserZentral { get => _warmwasserZentral; set => Set(ref _warmwasserZentral, value); }
    private decimal _warmwasserMenge;
    public decimal WarmwasserMenge { get => _warmwasserMenge; set => Set(ref _warmwasserMenge, value); }
    /// <summary>
    /// Defaults to 60; the unit is given in the trailing comment.
    /// </summary>
    private decimal _warmwasserTemperatur = 60;       // °C
    public decimal WarmwasserTemperatur { get => _warmwasserTemperatur; set => Set(ref _warmwasserTemperatur, value); }
    private decimal _warmwasserWaermeKwh;             // Alternative: Messung des Wärmeverbrauchs [kWh]
    public decimal WarmwasserWaermeKwh { get => _warmwasserWaermeKwh; set => Set(ref _warmwasserWaermeKwh, value); }
    private bool _warmwasserPauschal;                 // Warmwasseranteil pauschal ansetzen
    public bool WarmwasserPauschal { get => _warmwasserPauschal; set => Set(ref _warmwasserPauschal, value); }
    /// <summary>Wärmeversorgung durch Wärmelieferung statt eigener Heizanlage.</summary>
    private bool _waermelieferung;
    public bool Waermelieferung { get => _waermelieferung; set => Set(ref _waermelieferung, value); }
    /// <summary>
    /// Kept separately from Kostenposition.GrundkostenProzent and starts at 30 as well.
    /// </summary>
    private decimal _grundkostenProzent = 30;
    public decimal GrundkostenProzent { get => _grundkostenProzent; set => Set(ref _grundkostenProzent, value); }

    // Zählerzuordnung aus den Betriebskosten
    public Guid? HeizungZaehlerId { get; set; }
    /// <summary>
    /// Nullable auto-properties with no change notification, so a binding does not refresh when
    /// code assigns them.
    /// </summary>
    public Guid? WarmwasserZaehlerId { get; set; }

    // CO₂-Kostenaufteilungsgesetz
    private decimal _co2Menge;
    /// <summary>
    /// Inputs for the CO₂ split, all decimals starting at 0.
    /// </summary>
    public decimal Co2Menge { get => _co2Menge; set => Set(ref _co2Menge, value); }
    private decimal _co2Kosten;
    public decimal Co2Kosten { get => _co2Kosten; set => Set(ref _co2Kosten, value); }
    private decimal _co2Flaeche;
    public decimal Co2Flaeche { get => _co2Flaeche; set => Set(ref _co2Flaeche, value); }
    private bool _co2Nichtwohngebaeude;
    public bool Co2Nichtwohngebaeude { get => _co2Nichtwohngebaeude; set => Set(ref _co2Nichtwohngebaeude, value); }
    private bool _co2Entfaellt;
    public bool Co2Entfaellt { get => _co2Entfaellt; set => Set(ref _co2Entfaellt, value); }
    /// <summary>
    /// Defaults to 1.
    /// </summary>
    private decimal _klimafaktor = 1;
    public decimal Klimafaktor { get => _klimafaktor; set => Set(ref _klimafaktor, value); }

    // Vergleichswert für den Verbrauchsvergleich
    private decimal _vergleichswert;
    /// <summary>
    /// Defaults to 0.
    /// </summary>
    public decimal Vergleichswert { get => _vergleichswert; set => Set(ref _vergleichswert, value); }
}

/// <summary>Eine Brennstofflieferung.</summary>
public class Lieferung : Bindable
{
    /// <summary>
    /// Nullable, so a delivery may have no date.
    /// </summary>
    private DateTime? _datum;
    public DateTime? Datum { get => _datum; set => Set(ref _datum, value); }
    private string _text = "";
    public string Text { get => _text; set => Set(ref _text, value); }
    private decimal _menge;
    public decimal Menge { get => _menge; set => Set(ref _menge, value); }
    private decimal _betrag;
    /// <summary>
    /// Betrag and Menge are stored independently; no unit price is derived here.
    /// </summary>
    public decimal Betrag { get => _betrag; set => Set(ref _betrag, value); }
}

/// <summary>Weitere Kosten der Heizungsanlage.</summary>
public class Heiznebenkosten : Bindable
{
    private string _bezeichnung = "";
    public string Bezeichnung { get => _bezeichnung; set => Set(ref _bezeichnung, value); }
    private decimal _betrag;
    /// <summary>
    /// Plain amount per further heating cost, with no key or tenant reference.
    /// </summary>
    public decimal Betrag { get => _betrag; set => Set(ref _betrag, value); }
}
