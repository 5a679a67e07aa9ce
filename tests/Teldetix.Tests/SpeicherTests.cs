/*
 * Covers storage of the data file: a save-and-reload round trip, a new empty file, a file that
 * cannot be read, and the error log. Saving clears the change flag and remembers the path in
 * Einstellungen.Aktuell. A repeated save keeps the previous file as a backup, and other models on
 * the same file notice the write.
 */
namespace Teldetix.Tests;

public class SpeicherTests
{
    [Fact]
    public void SpeichernUndWiederLaden()
    {
        var vm = Beispiel.Haus();
        Beispiel.Kosten(vm.Abrechnung!, "Müllbeseitigung").Schluessel = Umlageschluessel.Einheiten;
        Assert.True(vm.HatAenderungen);
        vm.Speichern();
        Assert.False(vm.HatAenderungen);
        Assert.Equal(vm.Pfad, Einstellungen.Aktuell.Datenpfad);
        var gespeichert = File.ReadAllText(vm.Pfad);

        var neu = new MainViewModel();
        neu.Laden(vm.Pfad);

        Assert.Equal("Geladen: " + vm.Pfad, neu.Status);
        Assert.False(neu.HatAenderungen);
        var o = neu.Objekt!;
        Assert.Equal("Musterstraße 1", o.Name);
        Assert.Equal(new[] { "1", "2", "3" }, o.Einheiten.Select(e => e.Nummer));
        Assert.Equal(4, o.Mieter.Count);
        Assert.Equal(new DateTime(2024, 6, 30), o.Mieter.First(m => m.Name == "Brandt").Auszug);
        var a = neu.Abrechnung!;
        Assert.Equal(Umlageschluessel.Einheiten, Beispiel.Kosten(a, "Müllbeseitigung").Schluessel);
        Assert.Equal(1000m, Beispiel.Kosten(a, "Grundsteuer").Betrag);
        Assert.Equal(vm.Abrechnung!.Zaehlerarten.Select(z => z.Id), a.Zaehlerarten.Select(z => z.Id));
        Assert.Equal(vm.Abrechnung.Zaehlerstaende.Sum(s => s.Verbrauch), a.Zaehlerstaende.Sum(s => s.Verbrauch));
        Assert.Equal(3700m, a.Konten.Sum(k => k.Vorauszahlungen));
        // Loading does not rewrite the file, because its text is unchanged since the save.
        Assert.Equal(gespeichert, File.ReadAllText(vm.Pfad));

        // An edit is a change; a second save keeps the first state in „Sicherungen“.
        o.Name = "Geändert";
        Assert.True(neu.HatAenderungen);
        neu.Speichern();
        // The backup lies in a Sicherungen folder beside the data file and holds the text of the
        // first save, not the new one.
        var sicherung = Assert.Single(Directory.GetFiles(Path.Combine(Path.GetDirectoryName(vm.Pfad)!, "Sicherungen")));
        Assert.Equal(gespeichert, File.ReadAllText(sicherung));

        // The first model now sees the save from the other workplace.
        Assert.True(vm.ExternGeaendert);
        Assert.False(neu.ExternGeaendert);
    }

    [Fact]
    public void NeueDateiIstLeer()
    {
        var vm = new MainViewModel();
        var pfad = Path.Combine(Beispiel.Ordner(), "neu.json");
        // A path with no file behind it opens an empty model with no object selected, and the path
        // is still remembered.
        vm.Laden(pfad);

        Assert.Equal("Neue Datei: " + pfad, vm.Status);
        Assert.Empty(vm.Objekte);
        Assert.Null(vm.Objekt);
        Assert.Equal(pfad, Einstellungen.Aktuell.Datenpfad);
    }

    [Fact]
    public void UnlesbareDateiWirdNichtUeberschrieben()
    {
        var pfad = Path.Combine(Beispiel.Ordner(), "kaputt.json");
        File.WriteAllText(pfad, "{ kein JSON");
        var vm = new MainViewModel();

        Assert.ThrowsAny<System.Text.Json.JsonException>(() => vm.Laden(pfad));
        // After a read error, LeerNachLesefehler gives an empty model whose plain save is blocked.
        // The unreadable file therefore stays as it was, even after an object is added.
        vm.LeerNachLesefehler(pfad);
        vm.NeuesObjekt();

        Assert.True(vm.SpeichernGesperrt);
        Assert.False(vm.ExternGeaendert);
        Assert.Throws<InvalidOperationException>(() => vm.Speichern());
        Assert.Equal("{ kein JSON", File.ReadAllText(pfad));

        var anders = Path.Combine(Path.GetDirectoryName(pfad)!, "anders.json");
        // Saving under another path is allowed, lifts the block and makes that path the current
        // one.
        vm.Speichern(anders);
        Assert.False(vm.SpeichernGesperrt);
        Assert.Equal("Objekt 1", Speicher.Laden(anders).Objekte.Single().Name);
        Assert.Equal(anders, Einstellungen.Aktuell.Datenpfad);
    }

    [Fact]
    public void FehlerprotokollWirdAngehaengtUndAbgeloest()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Protokoll.Datei)!);
        // A log just over 1,000,000 bytes is moved to a .alt.log file before the next entry is
        // written, so the first entry already goes to a fresh log.
        File.WriteAllText(Protokoll.Datei, new string('x', 1_000_001));

        Protokoll.Fehler(new InvalidOperationException("erster"), "Laden");
        Protokoll.Fehler(new IOException("zweiter"), "Speichern");

        // Past about 1 MB the old log moves aside and a fresh one begins.
        Assert.Equal(1_000_001, new FileInfo(Path.ChangeExtension(Protokoll.Datei, ".alt.log")).Length);
        var text = File.ReadAllText(Protokoll.Datei);
        Assert.Contains("FEHLER Laden" + Environment.NewLine + "System.InvalidOperationException: erster", text);
        Assert.Contains("FEHLER Speichern" + Environment.NewLine + "System.IO.IOException: zweiter", text);
    }
}
