using Nebenkostenabrechnung.Models;

namespace Nebenkostenabrechnung.Services;

/// <summary>Eine umgelegte Kostenposition eines Mieters.</summary>
public record Zeile(string Bezeichnung, decimal Gesamtbetrag, string Schluessel, string Berechnung,
    decimal Betrag, bool Haushaltsnah, decimal Lohnanteil = 0, Waermeart Waerme = Waermeart.Keine);

/// <summary>
/// Energiewerte eines Mieters: was der Zähler meldet, auf die Fläche, aufs Jahr und
/// aufs Klima gerechnet. Erst daraus wird sichtbar, warum zwei Mieter trotz gleicher
/// Fläche unterschiedlich viel Heizung bekommen — und ob das Vorjahr vergleichbar ist.
/// </summary>
public record Energieinfo(decimal HeizungKwh, decimal WarmwasserKwh, decimal Flaeche, int Tage, decimal Klimafaktor)
{
    /// <summary>
    /// This sum is not climate-adjusted. JeQmJahr scales it to a full year: 12,000 kWh over 80 m²
    /// in 182 days gives 150 × 365 / 182 ≈ 300.8 kWh/m². Zero area or zero days yields 0.
    /// </summary>
    public decimal Gesamt => HeizungKwh + WarmwasserKwh;

    /// <summary>Heizung aufs Klima bereinigt — der Maßstab, an dem Vorjahre vergleichbar sind.</summary>
    public decimal Bereinigt => HeizungKwh * Klimafaktor + WarmwasserKwh;

    /// <summary>Kilowattstunden je Quadratmeter und Jahr.</summary>
    public decimal JeQmJahr => Flaeche > 0 && Tage > 0 ? Gesamt / Flaeche * 365 / Tage : 0;
}

/// <summary>
/// All sums below are recomputed on each read from Zeilen and Einzel, so entries added later show
/// up at once.
/// </summary>
public class MieterErgebnis
{
    public required Mieter Mieter { get; init; }

    /// <summary>Null bei Gewerbe ohne zugeordnete Einheit.</summary>
    public Einheit? Einheit { get; init; }
    public DateTime Von { get; init; }
    public DateTime Bis { get; init; }
    public int Tage { get; init; }

    public List<Zeile> Zeilen { get; } = [];
    public List<Einzelkosten> Einzel { get; } = [];
    public decimal Vorauszahlungen { get; set; }

    /// <summary>0, wenn die Umlage umsatzsteuerfrei ist.</summary>
    public decimal UmsatzsteuerProzent { get; init; }

    public decimal SummeUmlage => Zeilen.Sum(z => z.Betrag);
    public decimal SummeEinzel => Einzel.Sum(e => e.Betrag);
    /// <summary>
    /// VAT applies to apportioned and individual costs together. At 19 %, 1,000.00 adds 190.00 for
    /// a Brutto of 1,190.00. With 1,100.00 in advances, Saldo is 90.00, which is a Nachzahlung.
    /// </summary>
    public decimal Gesamtkosten => SummeUmlage + SummeEinzel;

    /// <summary>Gesondert ausgewiesen. Null ohne MwSt-Gruppe.</summary>
    public decimal Umsatzsteuer => UmsatzsteuerProzent > 0
        ? Rechner.R2(Gesamtkosten * UmsatzsteuerProzent / 100m)
        : 0;

    /// <summary>Null ohne MwSt-Gruppe — Anzeigefelder sollen dann nicht einen sinnlosen
    /// 0,00 €-Wert zeigen, sondern ganz ausbleiben.</summary>
    public decimal? UmsatzsteuerAnzeige => UmsatzsteuerProzent > 0 ? Umsatzsteuer : null;

    /// <summary>Bruttobetrag — das, was der Mieter tatsächlich zu zahlen hat, sobald
    /// MwSt ausgewiesen wird.</summary>
    public decimal Brutto => Gesamtkosten + Umsatzsteuer;

    /// <summary>Vorauszahlungen werden gegen den Bruttobetrag gerechnet. Ohne MwSt-Gruppe
    /// ist Brutto identisch Gesamtkosten.</summary>
    public decimal Saldo => Brutto - Vorauszahlungen;
    /// <summary>
    /// A positive Saldo means the tenant owes money, and only an exact zero counts as balanced.
    /// </summary>
    public string Status => Saldo > 0 ? "Nachzahlung" : Saldo < 0 ? "Guthaben" : "ausgeglichen";

    /// <summary>Neue monatliche Vorauszahlung — null, wenn keine festgesetzt ist.</summary>
    public decimal? NeueVorauszahlung { get; set; }

    /// <summary>Heizanlagen-Verteilung und CO₂-Kostenaufteilung.</summary>
    public HeizkostenErgebnis? Heizanlage { get; set; }

    /// <summary>CO₂-Kosten des Mieters.</summary>
    public decimal? Co2Kosten { get; set; }

    /// <summary>Verbrauchsinfo: Heizung aufs Klima bereinigt, auf die Fläche, aufs Jahr bezogen.
    /// Null, wenn der Mieter ohne Zähler ist (Pauschale).</summary>
    public Energieinfo? Energie { get; set; }

    /// <summary>Dieselben Werte aus dem Vorabrechnungsjahr, sofern vorhanden — damit die
    /// Veränderung gegenüber dem Vorjahr sichtbar wird.</summary>
    public Energieinfo? EnergieVorjahr { get; set; }

    /// <summary>Wahr, wenn mindestens eine Zeile Wärmekosten enthält.</summary>
    public bool HatWaerme => Zeilen.Any(z => z.Waerme != Waermeart.Keine);

    public string MieterAnzeige => Mieter.Anzeige;
    public string EinheitAnzeige => Einheit?.Anzeige ?? "";

    /// <summary>
    /// The "." is a literal here, so the date reads dd.MM.yyyy in every culture.
    /// </summary>
    public string Zeitraum => $"{Von:dd.MM.yyyy} – {Bis:dd.MM.yyyy}";
    /// <summary>
    /// This drops the sign, so it is meaningful only alongside Status.
    /// </summary>
    public decimal SaldoBetrag => Math.Abs(Saldo);
}

/// <summary>Salden aller Mieter auf Positionsebene — zur Bestätigung vor dem Druck.</summary>
public record PositionsKontrolle(string Bezeichnung, decimal Gesamt, decimal Verteilt)
{
    /// <summary>
    /// A positive Rest is cost not yet distributed. A negative Rest means more was distributed than
    /// the position totals.
    /// </summary>
    public decimal Rest => Gesamt - Verteilt;
}
public class Gesamtergebnis
{
    public HeizkostenErgebnis? Heizanlage { get; set; }
    public List<MieterErgebnis> Mieter { get; } = [];
    public List<PositionsKontrolle> Kontrolle { get; } = [];
    public List<string> Warnungen { get; } = [];
}
