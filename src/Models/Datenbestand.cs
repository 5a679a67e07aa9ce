/*
 * Holds the whole stored state as one object tree: a Datenbestand owns one Verwalter and the
 * collection of Objekt entries. Each Verwalter property keeps its value in a private field that
 * starts as an empty string and is written only through Set from Bindable, so a freshly created
 * Verwalter has no null texts.
 */
using System.Collections.ObjectModel;

namespace Nebenkostenabrechnung.Models;

/// <summary>Der gesamte gespeicherte Bestand: Verwalter und alle Objekte.</summary>
public class Datenbestand : Bindable
{
    /// <summary>
    /// Unlike the Verwalter properties, these two are plain auto-properties: assigning a new
    /// Verwalter or a new collection bypasses Set, while adding or removing objects raises the
    /// ObservableCollection's own change events.
    /// </summary>
    public Verwalter Verwalter { get; set; } = new();
    public ObservableCollection<Objekt> Objekte { get; set; } = new();
}

/// <summary>Der Verwalter als Absender der Abrechnungen (Briefkopf, Fußzeile, Unterschrift).</summary>
public class Verwalter : Bindable
{
    private string _firma = "";
    public string Firma { get => _firma; set => Set(ref _firma, value); }
    private string _ansprechpartner = "";
    public string Ansprechpartner { get => _ansprechpartner; set => Set(ref _ansprechpartner, value); }
    private string _strasse = "";
    public string Strasse { get => _strasse; set => Set(ref _strasse, value); }
    private string _plzOrt = "";
    public string PlzOrt { get => _plzOrt; set => Set(ref _plzOrt, value); }
    /// <summary>Ort vor dem Datum des Schreibens.</summary>
    private string _ort = "";
    public string Ort { get => _ort; set => Set(ref _ort, value); }
    private string _telefon = "";
    public string Telefon { get => _telefon; set => Set(ref _telefon, value); }
    private string _email = "";
    public string Email { get => _email; set => Set(ref _email, value); }
    private string _website = "";
    public string Website { get => _website; set => Set(ref _website, value); }
    private string _bank = "";
    public string Bank { get => _bank; set => Set(ref _bank, value); }
    private string _iban = "";
    public string Iban { get => _iban; set => Set(ref _iban, value); }
    private string _bic = "";
    public string Bic { get => _bic; set => Set(ref _bic, value); }
}
