/*
 * Checks the update service against a local release feed written into UpdateDienst.Quelle.
 * Versions are read, reduced to one entry each, ordered newest first and compared with the running
 * version.
 */
using Velopack;

namespace Teldetix.Tests;

public class UpdateTests
{
    /// <summary>Program.Main runs Velopack first, before anything asks it about the installation.</summary>
    static UpdateTests() => VelopackApp.Build().Run();

    [Fact]
    public async Task VersionenAusDemReleaseFeed()
    {
        Assert.True(UpdateDienst.Konfiguriert);
        Directory.CreateDirectory(UpdateDienst.Quelle);
        // The feed file is named by channel, win or linux. The 1.1.0 delta and full entries
        // collapse into one version.
        var kanal = OperatingSystem.IsWindows() ? "win" : "linux";
        string Eintrag(string version, string art) =>
            $$"""{"PackageId":"Teldetix","Version":"{{version}}","Type":"{{art}}","FileName":"Teldetix-{{version}}-{{art.ToLower()}}.nupkg","SHA1":"","SHA256":"","Size":1}""";
        File.WriteAllText(Path.Combine(UpdateDienst.Quelle, $"releases.{kanal}.json"),
            $"{{\"Assets\":[{Eintrag("1.0.0", "Full")},{Eintrag("0.9.0", "Full")},{Eintrag("1.1.0", "Delta")},{Eintrag("1.1.0", "Full")}]}}");

        var versionen = await UpdateDienst.Versionen();

        Assert.Equal(new[] { "1.1.0", "1.0.0", "0.9.0" }, versionen.Select(a => a.Version.ToString()));
        Assert.Equal("1.0.0", UpdateDienst.Programmversion);
        // Only 1.0.0 matches the running version. Targeting 0.9.0 counts as a downgrade, and the
        // test process is not an installed copy.
        Assert.Equal(new[] { false, true, false }, versionen.Select(UpdateDienst.IstInstalliert));
        Assert.False(UpdateDienst.Gezielt(versionen[0]).IsDowngrade);
        Assert.True(UpdateDienst.Gezielt(versionen[2]).IsDowngrade);
        Assert.Equal("0.9.0", UpdateDienst.Version(UpdateDienst.Gezielt(versionen[2])));
        Assert.False(UpdateDienst.Installiert);
    }
}
