// Stand-in for the QuestPDF package (not served by this machine's NuGet): only the members that
// src/Services/PdfExport.cs calls, written from those calls. The drawing goes to SkiaSharp's PDF backend.
using SkiaSharp;

namespace QuestPDF
{
    /// <summary>Globale Einstellungen der PDF-Erzeugung.</summary>
    public static class Settings
    {
        public static Infrastructure.LicenseType? License { get; set; }
        /// <summary>Schriften des Systems verwenden (der Ersatz kennt nur diese).</summary>
        public static bool UseSystemFonts { get; set; } = true;
        /// <summary>Fehlt eine Schriftfamilie, wird sonst die serifenlose Schrift des Systems genommen.</summary>
        public static bool ThrowOnMissingFontFamilies { get; set; } = true;
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType { Community }

    /// <summary>Längeneinheit; intern wird in Punkt (1/72 Zoll) gerechnet.</summary>
    public enum Unit { Point, Millimetre }

    /// <summary>Seitengröße in Punkt.</summary>
    public readonly record struct PageSize(float Width, float Height);

    /// <summary>Ein Platz im Dokument, in den genau ein Element gesetzt wird.</summary>
    public interface IContainer { }

    /// <summary>Eine Tabellenzelle.</summary>
    public interface ITableCellContainer : IContainer { }

    /// <summary>Textstil; jede Änderung liefert einen neuen Stil, der Rest wird geerbt.</summary>
    public sealed record TextStyle
    {
        internal string Familie { get; init; } = "Lato";
        internal float Groesse { get; init; } = 12;
        internal string Farbe { get; init; } = "#000000";
        internal SKFontStyleWeight Gewicht { get; init; } = SKFontStyleWeight.Normal;
        internal bool Unterstrichen { get; init; }

        public static TextStyle Default { get; } = new();

        public TextStyle FontFamily(string familie) => this with { Familie = familie };
        public TextStyle FontSize(float groesse) => this with { Groesse = groesse };
        public TextStyle FontColor(string farbe) => this with { Farbe = farbe };
    }

    internal static class Einheiten
    {
        /// <summary>In Punkt umgerechnet: 25,4 mm sind 72 pt.</summary>
        public static float Punkte(this Unit einheit, float wert) => einheit == Unit.Millimetre ? wert * 72f / 25.4f : wert;
    }
}

namespace QuestPDF.Helpers
{
    using QuestPDF.Infrastructure;

    public static class PageSizes
    {
        /// <summary>210 × 297 mm.</summary>
        public static readonly PageSize A4 = new(595.28f, 841.89f);
    }

    public static class Colors
    {
        public const string White = "#FFFFFF";
    }
}
