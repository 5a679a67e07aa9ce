using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace Nebenkostenabrechnung.Models;

/// <summary>Eine Liegenschaft mit ihren Einheiten, Mietern und Abrechnungen.</summary>
public class Objekt : Bindable
{
    private string _name = "";
    public string Name { get => _name; set => Set(ref _name, value); }
    private string _strasse = "";
    public string Strasse { get => _strasse; set { if (Set(ref _strasse, value)) OnPropertyChanged(nameof(Anschrift)); } }
    private string _plz = "";
    public string Plz { get => _plz; set { if (Set(ref _plz, value)) OnPropertyChanged(nameof(Anschrift)); } }
    private string _ort = "";
    public string Ort { get => _ort; set { if (Set(ref _ort, value)) OnPropertyChanged(nameof(Anschrift)); } }
    private string _vermieter = "";
    public string Vermieter { get => _vermieter; set => Set(ref _vermieter, value); }

    /// <summary>Bankverbindung des Objekts; ohne IBAN gilt die des Verwalters.</summary>
    private string _bank = "";
    public string Bank { get => _bank; set => Set(ref _bank, value); }
    private string _iban = "";
    public string Iban { get => _iban; set => Set(ref _iban, value); }
    private string _bic = "";
    public string Bic { get => _bic; set => Set(ref _bic, value); }

    public ObservableCollection<Einheit> Einheiten { get; set; } = new();
    public ObservableCollection<Mieter> Mieter { get; set; } = new();
    public ObservableCollection<Abrechnung> Abrechnungen { get; set; } = new();

    /// <summary>
    /// Street, then postal code and town, for example "Musterstraße 1, 12345 Musterstadt". Empty
    /// parts are left out together with their separator.
    /// </summary>
    [JsonIgnore] public string Anschrift =>
        string.Join(", ", new[] { Strasse.Trim(), $"{Plz} {Ort}".Trim() }.Where(t => t != ""));

    /// <summary>Die vorhandenen Lagen der Einheiten – Vorschläge für das Feld „Lage“.</summary>
    public List<string> Etagen() =>
        Einheiten.Select(e => e.Lage.Trim()).Where(l => l != "").Distinct().ToList();

    /// <summary>
    /// Teilt eine Einheit (z. B. eine WG mit Einzelverträgen) in Teile „a“, „b“, … Die Einheit
    /// selbst wird Teil „a“, damit ihre Mieter bei ihr bleiben; die weiteren Teile folgen direkt
    /// auf sie. Fläche und Umlageeinheiten werden gleichmäßig verteilt.
    /// </summary>
    public List<Einheit> EinheitTeilen(Einheit einheit, int teile)
    {
        var index = Einheiten.IndexOf(einheit);
        if (teile < 2 || index < 0) return new List<Einheit>();
        // Each share is rounded to cents and the rounding rest stays on part "a", so the sums of
        // area and units do not change. Example: 70 m² in 3 gives 23.34, 23.33 and 23.33.
        var flaeche = Math.Round(einheit.Flaeche / teile, 2);
        var umlage = Math.Round(einheit.Umlageeinheiten / teile, 2);
        var nummer = einheit.Nummer;
        var ergebnis = new List<Einheit> { einheit };
        for (var i = 1; i < teile; i++)
        {
            var teil = new Einheit
            {
                Nummer = nummer + (char)('a' + i), Lage = einheit.Lage, Art = einheit.Art,
                Flaeche = flaeche, Umlageeinheiten = umlage,
            };
            Einheiten.Insert(index + i, teil);
            ergebnis.Add(teil);
        }
        einheit.Nummer = nummer + "a";
        einheit.Flaeche -= flaeche * (teile - 1);
        einheit.Umlageeinheiten -= umlage * (teile - 1);
        return ergebnis;
    }
}

/// <summary>Eine Wohnung, ein Gewerbe oder ein Stellplatz des Objekts.</summary>
public class Einheit : Bindable
{
    public Guid Id { get; set; } = Guid.NewGuid();
    private string _nummer = "";
    public string Nummer { get => _nummer; set { if (Set(ref _nummer, value)) OnPropertyChanged(nameof(Anzeige)); } }
    private string _lage = "";
    public string Lage { get => _lage; set { if (Set(ref _lage, value)) OnPropertyChanged(nameof(Anzeige)); } }
    /// <summary>Eine der Arten aus MainViewModel.Arten.</summary>
    private string _art = "Wohnung";
    public string Art { get => _art; set => Set(ref _art, value); }
    private decimal _flaeche;
    public decimal Flaeche { get => _flaeche; set => Set(ref _flaeche, value); }
    /// <summary>
    /// Each unit counts once under the key "Einheiten" unless a different weight is entered.
    /// </summary>
    private decimal _umlageeinheiten = 1;
    public decimal Umlageeinheiten { get => _umlageeinheiten; set => Set(ref _umlageeinheiten, value); }

    /// <summary>Nummer, mit der Lage in Klammern, etwa „3 (1. OG links)“.</summary>
    [JsonIgnore] public string Anzeige => Lage.Trim() == "" ? Nummer : $"{Nummer} ({Lage.Trim()})";
}

/// <summary>Ein Mietverhältnis in einer Einheit.</summary>
public class Mieter : Bindable
{
    public Guid Id { get; set; } = Guid.NewGuid();
    /// <summary>
    /// Guid.Empty means the tenancy has no unit yet.
    /// </summary>
    private Guid _einheitId;
    public Guid EinheitId { get => _einheitId; set { if (Set(ref _einheitId, value)) OnPropertyChanged(nameof(Unvollstaendig)); } }
    private string _anrede = "";
    public string Anrede { get => _anrede; set { if (Set(ref _anrede, value)) OnPropertyChanged(nameof(Unvollstaendig)); } }
    private string _name = "";
    public string Name { get => _name; set { if (Set(ref _name, value)) NameGeaendert(); } }
    private string _vorname = "";
    public string Vorname { get => _vorname; set { if (Set(ref _vorname, value)) NameGeaendert(); } }
    private string _firma = "";
    public string Firma { get => _firma; set { if (Set(ref _firma, value)) NameGeaendert(); } }
    private int _personen = 1;
    public int Personen { get => _personen; set => Set(ref _personen, value); }
    /// <summary>Personenzahl nicht bekannt – gerechnet wird mit der eingetragenen Zahl.</summary>
    private bool _personenUnklar;
    public bool PersonenUnklar { get => _personenUnklar; set { if (Set(ref _personenUnklar, value)) OnPropertyChanged(nameof(Unvollstaendig)); } }
    /// <summary>
    /// A new tenancy starts today, like Abrechnung.Datum; the deserializer overwrites it.
    /// </summary>
    private DateTime _einzug = DateTime.Today;
    public DateTime Einzug { get => _einzug; set => Set(ref _einzug, value.Date); }
    private DateTime? _auszug;
    public DateTime? Auszug { get => _auszug; set => Set(ref _auszug, value?.Date); }
    /// <summary>Umsatzsteuer auf die Umlage, % (Gewerbe); 0 = keine.</summary>
    private decimal _umsatzsteuerProzent;
    public decimal UmsatzsteuerProzent { get => _umsatzsteuerProzent; set => Set(ref _umsatzsteuerProzent, value); }
    /// <summary>Abweichende Postanschrift; leer = Anschrift des Objekts.</summary>
    private string _postStrasse = "";
    public string PostStrasse { get => _postStrasse; set => Set(ref _postStrasse, value); }
    private string _postPlzOrt = "";
    public string PostPlzOrt { get => _postPlzOrt; set => Set(ref _postPlzOrt, value); }

    private void NameGeaendert()
    {
        OnPropertyChanged(nameof(Anzeige));
        OnPropertyChanged(nameof(Unvollstaendig));
    }

    /// <summary>„Name, Vorname“ der vorhandenen Teile, ohne Namen die Firma.</summary>
    [JsonIgnore] public string Anzeige
    {
        get
        {
            var name = string.Join(", ", new[] { Name.Trim(), Vorname.Trim() }.Where(t => t != ""));
            return name != "" ? name : Firma.Trim();
        }
    }

    /// <summary>Wohnt der Mieter an diesem Tag hier? Einzug bis einschließlich Auszug.</summary>
    public bool IstAktuell(DateTime tag) => Einzug <= tag.Date && (Auszug == null || Auszug >= tag.Date);

    /// <summary>Was fehlt, als kurzer Text; "" wenn vollständig.</summary>
    [JsonIgnore] public string Unvollstaendig
    {
        get
        {
            var fehlt = new List<string>();
            if (EinheitId == Guid.Empty) fehlt.Add("Einheit");
            if (Name.Trim() == "" && Firma.Trim() == "") fehlt.Add("Name");
            if (Anrede.Trim() == "") fehlt.Add("Anrede");
            var text = fehlt.Count > 0 ? string.Join(", ", fehlt) + " fehlt" : "";
            if (PersonenUnklar) text += (text == "" ? "" : " · ") + "Personenzahl unklar";
            return text;
        }
    }
}
