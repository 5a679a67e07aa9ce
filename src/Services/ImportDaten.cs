/*
 * Plain data holders for imported rental data: an ImportDaten gathers property records
 * (ImportObjekt), warning texts and the names of the tables read, and each property owns its own
 * lists of units and tenants.
 */
using System;
using System.Collections.Generic;
using ClosedXML.Excel;

namespace Nebenkostenabrechnung.Services
{
    public class ImportEinheit
    {
        public string Nummer { get; set; } = "";
        /// <summary>
        /// Nullable, so a missing area stays distinct from an area of 0.
        /// </summary>
        public decimal? Flaeche { get; set; }
        public string Lage { get; set; } = "";
        public string Notiz { get; set; } = "";
    }

    public class ImportMieter
    {
        /// <summary>
        /// A plain string, not a reference to an ImportEinheit, so linking a tenant to a unit's
        /// Nummer goes by text.
        /// </summary>
        public string Einheit { get; set; } = "";
        public string Nachname { get; set; } = "";
        public string Vorname { get; set; } = "";
        public int? Personen { get; set; }
        public DateTime? Einzug { get; set; }
        public DateTime? Auszug { get; set; }
        public int? Jahr { get; set; }
        public int MonateSoll { get; set; }
        public int MonateBezahlt { get; set; }
        public decimal VorauszahlungSoll { get; set; }
        public decimal VorauszahlungBezahlt { get; set; }
        /// <summary>
        /// Internal, so only code in this assembly sets them; they start outside 0 to 11, with the
        /// first above the last.
        /// </summary>
        internal int ErsterMonat = 12, LetzterMonat = -1;
    }

    public class ImportObjekt
    {
        public string Strasse { get; set; } = "";
        public string Plz { get; set; } = "";
        public string Ort { get; set; } = "";
        public string Vermieter { get; set; } = "";
        /// <summary>
        /// Get-only and created up front, so the lists are never null; callers add to them rather
        /// than replace them.
        /// </summary>
        public List<ImportEinheit> Einheiten { get; } = new();
        public List<ImportMieter> Mieter { get; } = new();
    }

    public class ImportDaten
    {
        public List<ImportObjekt> Objekte { get; } = new();
        public List<string> Warnungen { get; } = new();
        public List<string> GeleseneTabellen { get; } = new();
    }
}
