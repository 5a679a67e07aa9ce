// Stand-in for the QuestPDF package: the fluent calls that src/Services/PdfExport.cs makes. Each call
// puts an element into the container it is made on and hands back the container inside it.
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

public interface IDocumentContainer
{
    void Page(Action<PageDescriptor> seite);
}

/// <summary>Ein Dokument aus Seitenfolgen; jeder Aufruf von Page beginnt eine neue.</summary>
public sealed class Document : IDocumentContainer
{
    private readonly List<PageDescriptor> _folgen = new();

    private Document() { }

    public static Document Create(Action<IDocumentContainer> inhalt)
    {
        var dokument = new Document();
        inhalt(dokument);
        return dokument;
    }

    void IDocumentContainer.Page(Action<PageDescriptor> seite)
    {
        var folge = new PageDescriptor();
        seite(folge);
        _folgen.Add(folge);
    }

    public void GeneratePdf(string pfad)
    {
        // The first pass only lays out, to learn the pages of each section for "Seite x von y";
        // the second draws with those counts.
        var zaehlung = new Zeichner();
        Setzen(zaehlung, null);
        var zeichner = new Zeichner { Abschnitte = zaehlung.Abschnitte };
        using var datei = File.Create(pfad);
        using var pdf = SKDocument.CreatePdf(datei);
        Setzen(zeichner, pdf);
        pdf.Close();
    }

    private void Setzen(Zeichner z, SKDocument? pdf)
    {
        Zeichner.Aktuell = z;
        try
        {
            foreach (var f in _folgen)
            {
                f.Kopf.Zuruecksetzen();
                f.Inhalt.Zuruecksetzen();
                f.Fuss.Zuruecksetzen();
                var breite = f.Groesse.Width - f.Links - f.Rechts;
                var hoehe = f.Groesse.Height - f.Oben - f.Unten;
                while (true)
                {
                    z.Seite++;
                    z.Leinwand = pdf?.BeginPage(f.Groesse.Width, f.Groesse.Height);
                    // Header and footer are drawn whole on every page of the sequence.
                    f.Kopf.Zuruecksetzen();
                    f.Fuss.Zuruecksetzen();
                    var kopf = f.Kopf.Messen(breite, hoehe);
                    var fuss = f.Fuss.Messen(breite, hoehe);
                    var platz = hoehe - kopf.Hoehe - fuss.Hoehe;
                    var inhalt = f.Inhalt.Messen(breite, platz);
                    // When the content does not fit even on an empty page, or header or footer do
                    // not fit whole, this stub throws InvalidOperationException; QuestPDF reports
                    // such a layout with its own DocumentLayoutException.
                    if (inhalt.Art == Art.Umbruch || kopf.Art != Art.Voll || fuss.Art != Art.Voll)
                        throw new InvalidOperationException($"Der Inhalt passt auch auf eine leere Seite nicht (Seite {z.Seite}).");
                    z.Verschoben(f.Links, f.Oben, () => f.Kopf.Zeichnen(z, breite, kopf.Hoehe));
                    z.Verschoben(f.Links, f.Oben + kopf.Hoehe, () => f.Inhalt.Zeichnen(z, breite, platz));
                    z.Verschoben(f.Links, f.Groesse.Height - f.Unten - fuss.Hoehe, () => f.Fuss.Zeichnen(z, breite, fuss.Hoehe));
                    pdf?.EndPage();
                    z.Leinwand = null;
                    if (inhalt.Art == Art.Voll) break;
                }
            }
        }
        finally { Zeichner.Aktuell = null; }
    }
}

/// <summary>Eine Seitenfolge: Größe, Ränder, Textstil, Kopf, Inhalt und Fuß.</summary>
public sealed class PageDescriptor
{
    internal PageSize Groesse = PageSizes.A4;
    internal float Links, Rechts, Oben, Unten;
    private TextStyle _stil = TextStyle.Default;
    internal readonly Huelle Kopf = new(), Inhalt = new(), Fuss = new();

    public void Size(PageSize groesse) => Groesse = groesse;
    public void MarginLeft(float wert, Unit einheit = Unit.Point) => Links = einheit.Punkte(wert);
    public void MarginRight(float wert, Unit einheit = Unit.Point) => Rechts = einheit.Punkte(wert);
    public void MarginTop(float wert, Unit einheit = Unit.Point) => Oben = einheit.Punkte(wert);
    public void MarginBottom(float wert, Unit einheit = Unit.Point) => Unten = einheit.Punkte(wert);

    public void DefaultTextStyle(Func<TextStyle, TextStyle> stil)
    {
        _stil = stil(_stil);
        Kopf.Stil = Inhalt.Stil = Fuss.Stil = _stil;
    }

    public IContainer Header() => Kopf;
    public IContainer Content() => Inhalt;
    public IContainer Footer() => Fuss;
}

public sealed class ColumnDescriptor
{
    internal readonly Spalte Spalte = new();
    internal TextStyle Stil = TextStyle.Default;

    public IContainer Item()
    {
        var eintrag = new Huelle { Stil = Stil };
        Spalte.Eintraege.Add(eintrag);
        return eintrag;
    }
}

public sealed class RowDescriptor
{
    internal readonly Reihe Reihe = new();
    internal TextStyle Stil = TextStyle.Default;

    private IContainer Neu(bool fest, float wert)
    {
        var eintrag = new Huelle { Stil = Stil };
        Reihe.Teile.Add((fest, wert));
        Reihe.Eintraege.Add(eintrag);
        return eintrag;
    }

    public IContainer RelativeItem(float anteil = 1) => Neu(false, anteil);
    public IContainer ConstantItem(float breite, Unit einheit = Unit.Point) => Neu(true, einheit.Punkte(breite));
}

public sealed class TableColumnsDefinitionDescriptor
{
    internal readonly Tabelle Tabelle;
    internal TableColumnsDefinitionDescriptor(Tabelle tabelle) => Tabelle = tabelle;

    public void ConstantColumn(float breite, Unit einheit = Unit.Point) => Tabelle.Spalten.Add((true, einheit.Punkte(breite)));
    public void RelativeColumn(float anteil = 1) => Tabelle.Spalten.Add((false, anteil));
}

public sealed class TableCellDescriptor
{
    private readonly List<Zelle> _zellen;
    private readonly TextStyle _stil;
    internal TableCellDescriptor(List<Zelle> zellen, TextStyle stil) { _zellen = zellen; _stil = stil; }

    public ITableCellContainer Cell()
    {
        var zelle = new Zelle { Stil = _stil };
        _zellen.Add(zelle);
        return zelle;
    }
}

public sealed class TableDescriptor
{
    internal readonly Tabelle Tabelle = new();
    internal TextStyle Stil = TextStyle.Default;

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> spalten) => spalten(new TableColumnsDefinitionDescriptor(Tabelle));
    public void Header(Action<TableCellDescriptor> kopf) => kopf(new TableCellDescriptor(Tabelle.Kopf, Stil));
    public ITableCellContainer Cell() => new TableCellDescriptor(Tabelle.Rumpf, Stil).Cell();
}

/// <summary>Ein Textstück; jede Stilangabe ändert genau dieses Stück.</summary>
public sealed class TextSpanDescriptor
{
    private readonly Stueck _stueck;
    internal TextSpanDescriptor(Stueck stueck) => _stueck = stueck;

    private TextSpanDescriptor Stil(Func<TextStyle, TextStyle> aendern) { _stueck.Stil = aendern(_stueck.Stil); return this; }

    public TextSpanDescriptor FontSize(float groesse) => Stil(s => s.FontSize(groesse));
    public TextSpanDescriptor FontColor(string farbe) => Stil(s => s.FontColor(farbe));
    public TextSpanDescriptor Bold() => Stil(s => s with { Gewicht = SKFontStyleWeight.Bold });
    public TextSpanDescriptor SemiBold() => Stil(s => s with { Gewicht = SKFontStyleWeight.SemiBold });
    public TextSpanDescriptor Underline() => Stil(s => s with { Unterstrichen = true });
}

public sealed class TextDescriptor
{
    internal readonly TextElement Text = new();
    internal TextStyle Stil = TextStyle.Default;

    private TextSpanDescriptor Neu(Func<string> inhalt)
    {
        var stueck = new Stueck { Stil = Stil, Inhalt = inhalt };
        Text.Stuecke.Add(stueck);
        return new TextSpanDescriptor(stueck);
    }

    public TextSpanDescriptor Span(string text) => Neu(() => text);

    /// <summary>Die wievielte Seite des Abschnitts die aktuelle ist.</summary>
    public TextSpanDescriptor PageNumberWithinSection(string abschnitt) =>
        Neu(() => Seiten(abschnitt) is { } s && s.IndexOf(Zeichner.Aktuell!.Seite) is >= 0 and var i ? (i + 1).ToString() : "0");

    /// <summary>Wie viele Seiten der Abschnitt hat; im Zähldurchgang noch 0.</summary>
    public TextSpanDescriptor TotalPagesWithinSection(string abschnitt) => Neu(() => (Seiten(abschnitt)?.Count ?? 0).ToString());

    private static List<int>? Seiten(string abschnitt) =>
        Zeichner.Aktuell?.Abschnitte.TryGetValue(abschnitt, out var seiten) == true ? seiten : null;
}

public static class ContainerExtensions
{
    private static Huelle H(IContainer c) => (Huelle)c;
    private static IContainer Setzen(IContainer c, Huelle kind) => H(c).Setzen(kind);

    public static IContainer Padding(this IContainer c, float wert, Unit einheit = Unit.Point) =>
        Abstand(c, einheit.Punkte(wert), einheit.Punkte(wert), einheit.Punkte(wert), einheit.Punkte(wert));
    public static IContainer PaddingTop(this IContainer c, float wert, Unit einheit = Unit.Point) => Abstand(c, 0, einheit.Punkte(wert), 0, 0);
    public static IContainer PaddingBottom(this IContainer c, float wert, Unit einheit = Unit.Point) => Abstand(c, 0, 0, 0, einheit.Punkte(wert));
    public static IContainer PaddingVertical(this IContainer c, float wert, Unit einheit = Unit.Point) => Abstand(c, 0, einheit.Punkte(wert), 0, einheit.Punkte(wert));
    public static IContainer PaddingHorizontal(this IContainer c, float wert, Unit einheit = Unit.Point) => Abstand(c, einheit.Punkte(wert), 0, einheit.Punkte(wert), 0);
    private static IContainer Abstand(IContainer c, float links, float oben, float rechts, float unten) =>
        Setzen(c, new Innenabstand { Links = links, Oben = oben, Rechts = rechts, Unten = unten });

    public static IContainer Background(this IContainer c, string farbe) => Setzen(c, new Hintergrund { Farbe = farbe });

    public static IContainer Border(this IContainer c, float breite) => Setzen(c, new Rand { Oben = breite, Unten = breite, Links = breite, Rechts = breite });
    public static IContainer BorderTop(this IContainer c, float breite) => Setzen(c, new Rand { Oben = breite });
    public static IContainer BorderBottom(this IContainer c, float breite) => Setzen(c, new Rand { Unten = breite });

    /// <summary>Die Farbe des Rahmens, auf dem der Aufruf steht.</summary>
    public static IContainer BorderColor(this IContainer c, string farbe)
    {
        if (c is Rand rand) rand.Farbe = farbe;
        return c;
    }

    public static IContainer AlignCenter(this IContainer c) => Setzen(c, new Ausrichtung { Waagerecht = 0.5f });
    public static IContainer AlignRight(this IContainer c) => Setzen(c, new Ausrichtung { Waagerecht = 1 });
    public static IContainer AlignMiddle(this IContainer c) => Setzen(c, new Ausrichtung { Senkrecht = 0.5f });
    public static IContainer AlignBottom(this IContainer c) => Setzen(c, new Ausrichtung { Senkrecht = 1 });

    public static IContainer Width(this IContainer c, float wert, Unit einheit = Unit.Point) => Setzen(c, new Groesse { Breite = einheit.Punkte(wert) });
    public static IContainer Height(this IContainer c, float wert, Unit einheit = Unit.Point) => Setzen(c, new Groesse { Hoehe = einheit.Punkte(wert) });
    public static IContainer MinHeight(this IContainer c, float wert, Unit einheit = Unit.Point) => Setzen(c, new Groesse { MinHoehe = einheit.Punkte(wert) });

    public static IContainer DefaultTextStyle(this IContainer c, Func<TextStyle, TextStyle> stil)
    {
        var kind = Setzen(c, new Huelle());
        H(kind).Stil = stil(H(c).Stil);
        return kind;
    }

    public static IContainer Section(this IContainer c, string name) => Setzen(c, new Abschnitt { Name = name });
    public static IContainer ShowEntire(this IContainer c) => Setzen(c, new GanzZeigen());
    public static void PageBreak(this IContainer c) => H(c).Setzen(new Seitenumbruch());
    public static void Element(this IContainer c, Action<IContainer> inhalt) => inhalt(c);

    public static void Column(this IContainer c, Action<ColumnDescriptor> inhalt)
    {
        var spalte = new ColumnDescriptor { Stil = H(c).Stil };
        H(c).Setzen(spalte.Spalte);
        inhalt(spalte);
    }

    public static void Row(this IContainer c, Action<RowDescriptor> inhalt)
    {
        var reihe = new RowDescriptor { Stil = H(c).Stil };
        H(c).Setzen(reihe.Reihe);
        inhalt(reihe);
    }

    public static void Table(this IContainer c, Action<TableDescriptor> inhalt)
    {
        var tabelle = new TableDescriptor { Stil = H(c).Stil };
        H(c).Setzen(tabelle.Tabelle);
        inhalt(tabelle);
    }

    public static ITableCellContainer ColumnSpan(this ITableCellContainer zelle, uint spalten)
    {
        ((Zelle)zelle).Spann = (int)spalten;
        return zelle;
    }

    public static TextSpanDescriptor Text(this IContainer c, string text)
    {
        var beschreibung = new TextDescriptor { Stil = H(c).Stil };
        H(c).Setzen(beschreibung.Text);
        return beschreibung.Span(text);
    }

    public static void Text(this IContainer c, Action<TextDescriptor> inhalt)
    {
        var beschreibung = new TextDescriptor { Stil = H(c).Stil };
        H(c).Setzen(beschreibung.Text);
        inhalt(beschreibung);
    }
}
