/*
 * Exercises the view model's handling of objects, units and tenancies. Each test starts from an
 * empty model from Beispiel.Leer and adds units and tenants through the Beispiel helpers. Together
 * the tests pin down how objects are added and removed, how splitting a unit keeps areas and
 * tenants, how the tenant list is filtered and sorted, and which units a tenancy may choose.
 */
namespace Teldetix.Tests;

public class ObjektMieterTests
{
    [Fact]
    public void ObjekteAnlegenUndLoeschen()
    {
        var vm = Beispiel.Leer();
        var erstes = vm.Objekt;
        // The new object becomes the selected one, so its name can be read through vm.Objekt.
        vm.NeuesObjekt();
        Assert.Equal("Objekt 2", vm.Objekt!.Name);
        Assert.Equal(2, vm.Objekte.Count);

        // Deleting the selected object falls back to the object that remains.
        vm.ObjektLoeschen();

        Assert.Same(erstes, vm.Objekt);
        Assert.Single(vm.Objekte);
    }

    [Fact]
    public void EinheitTeilenBehaeltSummenUndMieter()
    {
        var vm = Beispiel.Leer();
        Beispiel.Einheit(vm, "1", 40);
        var wg = Beispiel.Einheit(vm, "2", 70, "1. OG");
        Beispiel.Einheit(vm, "3", 30);
        var mieter = Beispiel.Mieter(vm, wg, "Wagner", "2022-01-01");
        var summe = vm.EinheitenSumme;

        // 70 m² in three parts: 70 / 3 rounds to 23.33, three of those leave 0.01 over, and the
        // first part takes it as 23.34. The split unit stays first as 2a and keeps its Id, and
        // with it its tenant.
        var teile = vm.Objekt!.EinheitTeilen(wg, 3);

        Assert.Equal(new[] { "1", "2a", "2b", "2c", "3" }, vm.Objekt.Einheiten.Select(e => e.Nummer));
        Assert.Same(wg, teile[0]);
        Assert.Equal(new[] { 23.34m, 23.33m, 23.33m }, teile.Select(e => e.Flaeche));
        Assert.All(teile, e => Assert.Equal("1. OG", e.Lage));
        Assert.Equal(wg.Id, mieter.EinheitId);
        // Area and apportionment units add up as before; only the count of units grows.
        Assert.Equal(summe.Replace("3 Einheiten", "5 Einheiten"), vm.EinheitenSumme);
        Assert.Equal(new[] { "1. OG" }, vm.Etagen);
        // A split into a single part makes nothing and returns an empty list.
        Assert.Empty(vm.Objekt.EinheitTeilen(wg, 1));
    }

    [Fact]
    public void MieterFilternUndSortieren()
    {
        var vm = Beispiel.Leer();
        var e10 = Beispiel.Einheit(vm, "10", 50);
        var e2 = Beispiel.Einheit(vm, "2", 50, "Dachgeschoss");
        var spaet = Beispiel.Mieter(vm, e2, "Zimmer", "2023-05-01");
        var frueh = Beispiel.Mieter(vm, e2, "Yilmaz", "2019-01-01", "2023-04-30");
        var zehn = Beispiel.Mieter(vm, e10, "Adler", "2020-01-01");
        zehn.PersonenUnklar = true;
        // MieterFiltern builds MieterAnsicht once; the later search and flag settings change the
        // view without another call.
        vm.MieterFiltern();

        // Unit "2" before "10", within a unit by move-in.
        Assert.Equal(new[] { frueh, spaet, zehn }, vm.MieterAnsicht);
        Assert.Equal("3 von 3 Mietern angezeigt · 1 mit fehlenden Angaben", vm.MieterInfo);

        vm.MieterSuche = "dachgeschoss";
        Assert.Equal(new[] { frueh, spaet }, vm.MieterAnsicht);
        vm.MieterSuche = "";
        // The tenancy that ended in 2023 is not current, so NurAktuelle hides it.
        vm.NurAktuelle = true;
        Assert.Equal(new[] { spaet, zehn }, vm.MieterAnsicht);
        vm.NurUnvollstaendig = true;
        Assert.Equal(new[] { zehn }, vm.MieterAnsicht);
        Assert.Equal("Personenzahl unklar", zehn.Unvollstaendig);

        // A new tenancy stays visible under the filter until it is filtered again.
        var neu = vm.MieterNeu()!;
        Assert.Contains(neu, vm.MieterAnsicht);
        Assert.Equal("Einheit, Name, Anrede fehlt", neu.Unvollstaendig);
        Assert.Equal(DateTime.Today, neu.Einzug);
        vm.MieterLoeschen(neu);
        Assert.DoesNotContain(neu, vm.Objekt!.Mieter);
    }

    [Fact]
    public void FreieEinheiten()
    {
        var vm = Beispiel.Leer();
        // Writing back the selected object, as a binding does, keeps its units in the choice.
        vm.Objekt = vm.Objekt;
        var belegt = Beispiel.Einheit(vm, "1", 50);
        var frei = Beispiel.Einheit(vm, "2", 50);
        var geraeumt = Beispiel.Einheit(vm, "3", 50);
        var anderer = Beispiel.Mieter(vm, belegt, "Anders", "2020-01-01");
        Beispiel.Mieter(vm, geraeumt, "Weg", "2020-01-01", "2023-12-31");
        var neu = vm.MieterNeu()!;

        Assert.Equal(new[] { frei, geraeumt }, vm.FreieEinheiten(neu));
        // The tenant's own unit stays selectable.
        Assert.Equal(new[] { belegt, frei, geraeumt }, vm.FreieEinheiten(anderer));
    }
}
