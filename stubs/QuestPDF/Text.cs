// Stand-in for the QuestPDF package: text with spans of their own style, wrapped at word breaks to
// the width it is given and continued line by line on the next page.
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Elements;

internal sealed class Stueck
{
    public TextStyle Stil = TextStyle.Default;
    /// <summary>Der Text; für Seitenzahlen erst beim Legen bestimmt.</summary>
    public Func<string> Inhalt = () => "";
}

internal static class Schriften
{
    private static readonly Dictionary<(string, SKFontStyleWeight), SKTypeface> Vorrat = new();

    public static SKFont Schrift(TextStyle stil)
    {
        lock (Vorrat)
        {
            if (!Vorrat.TryGetValue((stil.Familie, stil.Gewicht), out var schrift))
            {
                var stilart = new SKFontStyle(stil.Gewicht, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
                schrift = SKTypeface.FromFamilyName(stil.Familie, stilart);
                // Fontconfig answers a missing family with its closest match, the system's sans font.
                if (schrift == null || !schrift.FamilyName.Equals(stil.Familie, StringComparison.OrdinalIgnoreCase))
                {
                    if (Settings.ThrowOnMissingFontFamilies)
                        throw new InvalidOperationException($"Die Schriftfamilie „{stil.Familie}“ ist nicht installiert.");
                    schrift ??= SKTypeface.FromFamilyName("sans-serif", stilart) ?? SKTypeface.Default;
                }
                Vorrat[(stil.Familie, stil.Gewicht)] = schrift;
            }
            // Unhinted, subpixel and linear metrics, so that what is measured is what is drawn.
            return new SKFont(schrift, stil.Groesse) { Hinting = SKFontHinting.None, Subpixel = true, LinearMetrics = true };
        }
    }
}

internal sealed class TextElement : Element
{
    public readonly List<Stueck> Stuecke = new();
    private int _naechsteZeile;

    private sealed record Lauf(TextStyle Stil, string Text, float X, float Breite);
    private sealed record Zeile(List<Lauf> Laeufe, float Breite, float Hoehe, float Grundlinie);

    private List<Zeile> Legen(float breite)
    {
        var zeilen = new List<Zeile>();
        var laeufe = new List<Lauf>();
        float x = 0;

        void Abschliessen()
        {
            // Spaces at the end of a line take no room.
            while (laeufe.Count > 0 && laeufe[^1].Text.Trim() == "") { x -= laeufe[^1].Breite; laeufe.RemoveAt(laeufe.Count - 1); }
            var stile = laeufe.Count > 0 ? laeufe.Select(l => l.Stil) : Stuecke.Select(s => s.Stil).Take(1);
            float oben = 0, unten = 0;
            foreach (var stil in stile.DefaultIfEmpty(TextStyle.Default))
            {
                using var f = Schriften.Schrift(stil);
                oben = Math.Max(oben, -f.Metrics.Ascent);
                unten = Math.Max(unten, f.Metrics.Descent);
            }
            zeilen.Add(new Zeile(laeufe, x, oben + unten, oben));
            laeufe = new List<Lauf>();
            x = 0;
        }

        foreach (var stueck in Stuecke)
        {
            using var schrift = Schriften.Schrift(stueck.Stil);
            // Words, the spaces between them and line breaks ("\r\n", "\r" or "\n"), each on its own;
            // a tab counts as a space.
            var teile = System.Text.RegularExpressions.Regex.Split(stueck.Inhalt().Replace('\t', ' '), @"(\r\n|\r|\n| +)");
            foreach (var teil in teile)
            {
                if (teil == "") continue;
                if (teil is "\r\n" or "\r" or "\n") { Abschliessen(); continue; }
                var w = schrift.MeasureText(teil);
                if (teil.Trim() == "")
                {
                    if (laeufe.Count > 0) { laeufe.Add(new Lauf(stueck.Stil, teil, x, w)); x += w; }
                    continue;
                }
                if (x + w > breite + Toleranz && laeufe.Any(l => l.Text.Trim() != "")) Abschliessen();
                var wort = teil;
                // A word wider than the whole line is broken between its letters.
                while (schrift.MeasureText(wort) > breite - x + Toleranz && wort.Length > 1)
                {
                    var n = wort.Length - 1;
                    while (n > 1 && schrift.MeasureText(wort[..n]) > breite - x + Toleranz) n--;
                    var vorne = wort[..n];
                    var vb = schrift.MeasureText(vorne);
                    laeufe.Add(new Lauf(stueck.Stil, vorne, x, vb));
                    x += vb;
                    Abschliessen();
                    wort = wort[n..];
                }
                w = schrift.MeasureText(wort);
                laeufe.Add(new Lauf(stueck.Stil, wort, x, w));
                x += w;
            }
        }
        Abschliessen();
        return zeilen;
    }

    /// <summary>Die Zeilen ab der nächsten, die in die Höhe passen.</summary>
    private (List<Zeile> Passend, bool Fertig) Passende(float breite, float hoehe)
    {
        var zeilen = Legen(breite);
        var passend = new List<Zeile>();
        float y = 0;
        for (var i = _naechsteZeile; i < zeilen.Count && y + zeilen[i].Hoehe <= hoehe + Toleranz; i++)
        {
            passend.Add(zeilen[i]);
            y += zeilen[i].Hoehe;
        }
        return (passend, _naechsteZeile + passend.Count >= zeilen.Count);
    }

    public override Plan Messen(float breite, float hoehe)
    {
        var (passend, fertig) = Passende(breite, hoehe);
        if (passend.Count == 0 && !fertig) return Plan.Nichts;
        return new Plan(fertig ? Art.Voll : Art.Teil,
            passend.Select(z => z.Breite).DefaultIfEmpty(0).Max(), passend.Sum(z => z.Hoehe));
    }

    public override void Zeichnen(Zeichner z, float breite, float hoehe)
    {
        var (passend, _) = Passende(breite, hoehe);
        _naechsteZeile += passend.Count;
        if (z.Leinwand is not { } l) return;
        float y = 0;
        foreach (var zeile in passend)
        {
            foreach (var lauf in zeile.Laeufe)
            {
                using var schrift = Schriften.Schrift(lauf.Stil);
                using var farbe = new SKPaint { Color = SKColor.Parse(lauf.Stil.Farbe), IsAntialias = true };
                // Every run is drawn at the X position it was given in `Legen`, which counts from
                // 0 on each line, so this stub always sets text flush left. QuestPDF text can also
                // be centred, right-aligned or justified.
                l.DrawText(lauf.Text, lauf.X, y + zeile.Grundlinie, SKTextAlign.Left, schrift, farbe);
                if (lauf.Stil.Unterstrichen)
                    l.DrawRect(lauf.X, y + zeile.Grundlinie + lauf.Stil.Groesse * 0.12f, lauf.Breite, Math.Max(0.3f, lauf.Stil.Groesse * 0.06f), farbe);
            }
            y += zeile.Hoehe;
        }
    }

    public override void Zuruecksetzen() => _naechsteZeile = 0;
}
