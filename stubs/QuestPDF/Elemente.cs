// Stand-in for the QuestPDF package: the layout engine behind the fluent calls. Each element is asked
// how much of it fits into a space (Messen, no change of state) and then draws that part (Zeichnen),
// remembering where to go on, so that content continues on the next page.
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Elements;

internal enum Art { Voll, Teil, Umbruch }

/// <summary>Was von einem Element in den Platz passt: alles, ein Teil oder nichts.</summary>
internal readonly record struct Plan(Art Art, float Breite, float Hoehe)
{
    public static Plan Nichts => new(Art.Umbruch, 0, 0);
}

/// <summary>Die Zeichenfläche der aktuellen Seite und die Seitenzählung.</summary>
internal sealed class Zeichner
{
    [ThreadStatic] public static Zeichner? Aktuell;

    /// <summary>Null im Zähldurchgang: dann wird nur gelegt, nicht gezeichnet.</summary>
    public SKCanvas? Leinwand;
    public int Seite;
    /// <summary>Die Seiten jedes benannten Abschnitts, gefüllt im Zähldurchgang.</summary>
    public Dictionary<string, List<int>> Abschnitte = new();

    public void Verschoben(float x, float y, Action zeichnen)
    {
        Leinwand?.Save();
        Leinwand?.Translate(x, y);
        zeichnen();
        Leinwand?.Restore();
    }
}

internal abstract class Element
{
    public abstract Plan Messen(float breite, float hoehe);
    public abstract void Zeichnen(Zeichner z, float breite, float hoehe);
    public virtual void Zuruecksetzen() { }

    /// <summary>Rounding of sums must not push content off a page.</summary>
    protected const float Toleranz = 0.01f;
}

/// <summary>Ein Platz mit höchstens einem Kind; Grundlage aller umhüllenden Elemente.</summary>
internal class Huelle : Element, IContainer
{
    public Element? Kind;
    public TextStyle Stil = TextStyle.Default;

    public T Setzen<T>(T kind) where T : Element
    {
        if (Kind != null) throw new InvalidOperationException("Ein Container nimmt nur ein Element auf.");
        if (kind is Huelle h) h.Stil = Stil;
        Kind = kind;
        return kind;
    }

    public override Plan Messen(float breite, float hoehe) => Kind?.Messen(breite, hoehe) ?? new Plan(Art.Voll, 0, 0);
    public override void Zeichnen(Zeichner z, float breite, float hoehe) => Kind?.Zeichnen(z, breite, hoehe);
    public override void Zuruecksetzen() => Kind?.Zuruecksetzen();
}

internal sealed class Innenabstand : Huelle
{
    public float Links, Oben, Rechts, Unten;

    public override Plan Messen(float breite, float hoehe)
    {
        if (breite < Links + Rechts - Toleranz || hoehe < Oben + Unten - Toleranz) return Plan.Nichts;
        var p = base.Messen(Math.Max(0, breite - Links - Rechts), Math.Max(0, hoehe - Oben - Unten));
        return p.Art == Art.Umbruch ? p : p with { Breite = p.Breite + Links + Rechts, Hoehe = p.Hoehe + Oben + Unten };
    }

    public override void Zeichnen(Zeichner z, float breite, float hoehe) =>
        z.Verschoben(Links, Oben, () => base.Zeichnen(z, breite - Links - Rechts, hoehe - Oben - Unten));
}

internal sealed class Hintergrund : Huelle
{
    public string Farbe = "#FFFFFF";

    public override void Zeichnen(Zeichner z, float breite, float hoehe)
    {
        using var farbe = new SKPaint { Color = SKColor.Parse(Farbe), Style = SKPaintStyle.Fill };
        z.Leinwand?.DrawRect(0, 0, breite, hoehe, farbe);
        base.Zeichnen(z, breite, hoehe);
    }
}

internal sealed class Rand : Huelle
{
    public float Oben, Unten, Links, Rechts;
    public string Farbe = "#000000";

    public override void Zeichnen(Zeichner z, float breite, float hoehe)
    {
        base.Zeichnen(z, breite, hoehe);
        if (z.Leinwand is not { } l) return;
        using var farbe = new SKPaint { Color = SKColor.Parse(Farbe), Style = SKPaintStyle.Fill };
        // Each line is centred on the edge of the space, as wide as its stroke.
        if (Oben > 0) l.DrawRect(-Links / 2, -Oben / 2, breite + (Links + Rechts) / 2, Oben, farbe);
        if (Unten > 0) l.DrawRect(-Links / 2, hoehe - Unten / 2, breite + (Links + Rechts) / 2, Unten, farbe);
        if (Links > 0) l.DrawRect(-Links / 2, -Oben / 2, Links, hoehe + (Oben + Unten) / 2, farbe);
        if (Rechts > 0) l.DrawRect(breite - Rechts / 2, -Oben / 2, Rechts, hoehe + (Oben + Unten) / 2, farbe);
    }
}

/// <summary>Setzt das Kind in seiner eigenen Größe an eine Seite oder in die Mitte des Platzes.</summary>
internal sealed class Ausrichtung : Huelle
{
    /// <summary>0 = links bzw. oben, 0,5 = Mitte, 1 = rechts bzw. unten; null = unverändert.</summary>
    public float? Waagerecht, Senkrecht;

    public override void Zeichnen(Zeichner z, float breite, float hoehe)
    {
        var p = base.Messen(breite, hoehe);
        if (p.Art == Art.Umbruch) return;
        var b = Waagerecht == null ? breite : p.Breite;
        var h = Senkrecht == null ? hoehe : p.Hoehe;
        z.Verschoben((breite - b) * (Waagerecht ?? 0), (hoehe - h) * (Senkrecht ?? 0), () => base.Zeichnen(z, b, h));
    }
}

/// <summary>Feste Breite, feste Höhe oder Mindesthöhe.</summary>
internal sealed class Groesse : Huelle
{
    public float? Breite, Hoehe, MinHoehe;

    public override Plan Messen(float breite, float hoehe)
    {
        if (Breite > breite + Toleranz || Hoehe > hoehe + Toleranz) return Plan.Nichts;
        var p = base.Messen(Breite ?? breite, Hoehe ?? hoehe);
        if (p.Art == Art.Umbruch) return p;
        var h = Hoehe ?? Math.Max(p.Hoehe, MinHoehe ?? 0);
        if (h > hoehe + Toleranz) return Plan.Nichts;
        return new Plan(p.Art, Breite ?? p.Breite, h);
    }

    public override void Zeichnen(Zeichner z, float breite, float hoehe) => base.Zeichnen(z, Breite ?? breite, Hoehe ?? hoehe);
}

/// <summary>Merkt sich, auf welchen Seiten der benannte Abschnitt steht.</summary>
internal sealed class Abschnitt : Huelle
{
    public string Name = "";

    public override void Zeichnen(Zeichner z, float breite, float hoehe)
    {
        if (!z.Abschnitte.TryGetValue(Name, out var seiten)) z.Abschnitte[Name] = seiten = new List<int>();
        if (!seiten.Contains(z.Seite)) seiten.Add(z.Seite);
        base.Zeichnen(z, breite, hoehe);
    }
}

/// <summary>Passt das Kind nicht ganz auf die Seite, beginnt es auf der nächsten.</summary>
internal sealed class GanzZeigen : Huelle
{
    public override Plan Messen(float breite, float hoehe)
    {
        var p = base.Messen(breite, hoehe);
        return p.Art == Art.Teil ? Plan.Nichts : p;
    }
}

internal sealed class Seitenumbruch : Element
{
    private bool _erledigt;
    public override Plan Messen(float breite, float hoehe) => new(_erledigt ? Art.Voll : Art.Teil, 0, 0);
    public override void Zeichnen(Zeichner z, float breite, float hoehe) => _erledigt = true;
    public override void Zuruecksetzen() => _erledigt = false;
}

/// <summary>Elemente untereinander; bricht zwischen ihnen oder innerhalb eines Elements um.</summary>
internal sealed class Spalte : Element
{
    public readonly List<Huelle> Eintraege = new();
    private int _naechster;

    public override Plan Messen(float breite, float hoehe)
    {
        float y = 0, b = 0;
        for (var i = _naechster; i < Eintraege.Count; i++)
        {
            var p = Eintraege[i].Messen(breite, hoehe - y);
            if (p.Art == Art.Umbruch) return i == _naechster ? Plan.Nichts : new Plan(Art.Teil, b, y);
            y += p.Hoehe;
            b = Math.Max(b, p.Breite);
            if (p.Art == Art.Teil) return new Plan(Art.Teil, b, y);
        }
        return new Plan(Art.Voll, b, y);
    }

    public override void Zeichnen(Zeichner z, float breite, float hoehe)
    {
        float y = 0;
        while (_naechster < Eintraege.Count)
        {
            var eintrag = Eintraege[_naechster];
            var p = eintrag.Messen(breite, hoehe - y);
            if (p.Art == Art.Umbruch) return;
            z.Verschoben(0, y, () => eintrag.Zeichnen(z, breite, p.Hoehe));
            y += p.Hoehe;
            if (p.Art == Art.Teil) return;
            _naechster++;
        }
    }

    public override void Zuruecksetzen()
    {
        _naechster = 0;
        foreach (var e in Eintraege) e.Zuruecksetzen();
    }
}

/// <summary>Teilt die Breite in feste und anteilige Stücke (Zeile bzw. Tabellenspalten).</summary>
internal static class Aufteilung
{
    public static float[] Breiten(List<(bool Fest, float Wert)> teile, float breite)
    {
        var rest = Math.Max(0, breite - teile.Where(t => t.Fest).Sum(t => t.Wert));
        var anteile = teile.Where(t => !t.Fest).Sum(t => t.Wert);
        return teile.Select(t => t.Fest ? t.Wert : anteile > 0 ? rest * t.Wert / anteile : 0).ToArray();
    }
}

/// <summary>Elemente nebeneinander, alle so hoch wie das höchste.</summary>
internal sealed class Reihe : Element
{
    public readonly List<(bool Fest, float Wert)> Teile = new();
    public readonly List<Huelle> Eintraege = new();

    public override Plan Messen(float breite, float hoehe)
    {
        var breiten = Aufteilung.Breiten(Teile, breite);
        var art = Art.Voll;
        float h = 0;
        for (var i = 0; i < Eintraege.Count; i++)
        {
            var p = Eintraege[i].Messen(breiten[i], hoehe);
            if (p.Art == Art.Umbruch) return Plan.Nichts;
            if (p.Art == Art.Teil) art = Art.Teil;
            h = Math.Max(h, p.Hoehe);
        }
        return new Plan(art, breite, h);
    }

    public override void Zeichnen(Zeichner z, float breite, float hoehe)
    {
        var breiten = Aufteilung.Breiten(Teile, breite);
        float x = 0;
        for (var i = 0; i < Eintraege.Count; i++)
        {
            var eintrag = Eintraege[i];
            var b = breiten[i];
            z.Verschoben(x, 0, () => eintrag.Zeichnen(z, b, hoehe));
            x += b;
        }
    }

    public override void Zuruecksetzen() { foreach (var e in Eintraege) e.Zuruecksetzen(); }
}

internal sealed class Zelle : Huelle, ITableCellContainer
{
    public int Spann = 1;
    public int Spalte;
}

/// <summary>Tabelle; bricht zwischen den Zeilen um und wiederholt dann die Kopfzeilen.</summary>
internal sealed class Tabelle : Element
{
    public readonly List<(bool Fest, float Wert)> Spalten = new();
    public readonly List<Zelle> Kopf = new();
    public readonly List<Zelle> Rumpf = new();
    private int _naechste;
    private bool _begonnen;

    /// <summary>Cells fill a row from left to right; a cell that does not fit starts the next row.</summary>
    private List<List<Zelle>> Zeilen(List<Zelle> zellen)
    {
        var zeilen = new List<List<Zelle>>();
        var spalte = Spalten.Count;
        foreach (var zelle in zellen)
        {
            if (spalte + zelle.Spann > Spalten.Count) { zeilen.Add(new List<Zelle>()); spalte = 0; }
            zelle.Spalte = spalte;
            spalte += zelle.Spann;
            zeilen[^1].Add(zelle);
        }
        return zeilen;
    }

    private static float Breite(float[] breiten, Zelle z) => breiten.Skip(z.Spalte).Take(z.Spann).Sum();

    /// <summary>Höhe einer Zeile, die ganz passen muss; null, wenn sie es nicht tut.</summary>
    private static float? Hoehe(List<Zelle> zeile, float[] breiten, float hoehe)
    {
        float h = 0;
        foreach (var zelle in zeile)
        {
            var p = zelle.Messen(Breite(breiten, zelle), hoehe);
            if (p.Art != Art.Voll) return null;
            h = Math.Max(h, p.Hoehe);
        }
        return h;
    }

    /// <summary>Die Kopfzeilen und die Rumpfzeilen ab der nächsten, die auf die Seite passen.</summary>
    private (List<(List<Zelle> Zeile, float Hoehe)> Kopf, List<(List<Zelle> Zeile, float Hoehe)> Rumpf, bool Fertig)? Legen(float breite, float hoehe)
    {
        var breiten = Aufteilung.Breiten(Spalten, breite);
        var kopf = new List<(List<Zelle>, float)>();
        float y = 0;
        foreach (var zeile in Zeilen(Kopf))
        {
            // The header is drawn again on each page, so it is measured from its start.
            foreach (var zelle in zeile) zelle.Zuruecksetzen();
            if (Hoehe(zeile, breiten, hoehe - y) is not { } h) return null;
            kopf.Add((zeile, h));
            y += h;
        }
        var rumpf = new List<(List<Zelle>, float)>();
        var zeilen = Zeilen(Rumpf);
        var i = _naechste;
        for (; i < zeilen.Count; i++)
        {
            if (Hoehe(zeilen[i], breiten, hoehe - y) is not { } h) break;
            rumpf.Add((zeilen[i], h));
            y += h;
        }
        if (rumpf.Count == 0 && i < zeilen.Count) return null;
        return (kopf, rumpf, i == zeilen.Count);
    }

    public override Plan Messen(float breite, float hoehe)
    {
        if (_begonnen && _naechste >= Zeilen(Rumpf).Count) return new Plan(Art.Voll, 0, 0);
        if (Legen(breite, hoehe) is not { } l) return Plan.Nichts;
        var h = l.Kopf.Sum(k => k.Hoehe) + l.Rumpf.Sum(r => r.Hoehe);
        return new Plan(l.Fertig ? Art.Voll : Art.Teil, breite, h);
    }

    public override void Zeichnen(Zeichner z, float breite, float hoehe)
    {
        if (_begonnen && _naechste >= Zeilen(Rumpf).Count) return;
        if (Legen(breite, hoehe) is not { } l) return;
        _begonnen = true;
        var breiten = Aufteilung.Breiten(Spalten, breite);
        float y = 0;
        foreach (var (zeile, h) in l.Kopf.Concat(l.Rumpf))
        {
            foreach (var zelle in zeile)
            {
                var x = breiten.Take(zelle.Spalte).Sum();
                var b = Breite(breiten, zelle);
                var zy = y;
                z.Verschoben(x, zy, () => zelle.Zeichnen(z, b, h));
            }
            y += h;
        }
        _naechste += l.Rumpf.Count;
    }

    public override void Zuruecksetzen()
    {
        _naechste = 0;
        _begonnen = false;
        foreach (var zelle in Kopf.Concat(Rumpf)) zelle.Zuruecksetzen();
    }
}
