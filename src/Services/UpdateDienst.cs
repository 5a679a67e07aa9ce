using System.Reflection;
using Velopack;
using Velopack.Locators;
using Velopack.Logging;
using Velopack.Sources;

namespace Nebenkostenabrechnung.Services;

/// <summary>
/// Updates über Velopack. Die Update-Adresse (Web-Adresse oder Ordner mit den Release-Dateien) wird
/// beim Bauen als MSBuild-Eigenschaft <c>UpdateQuelle</c> mitgegeben; ohne sie gibt es keine Updates.
/// </summary>
public static class UpdateDienst
{
    /// <summary>Die eingebaute Update-Adresse; "" ohne.</summary>
    public static string Quelle { get; } = typeof(UpdateDienst).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
        .FirstOrDefault(a => a.Key == "UpdateQuelle")?.Value ?? "";

    public static bool Konfiguriert => Quelle != "";

    /// <summary>
    /// Created on first use. Program.Main has run Velopack by then, which the manager needs.
    /// </summary>
    private static UpdateManager? _manager;
    private static UpdateManager Manager => _manager ??= new UpdateManager(Quelle);

    /// <summary>Über das Setup installiert – nur dann kann sich das Programm selbst aktualisieren.</summary>
    public static bool Installiert => Konfiguriert && Manager.IsInstalled;

    /// <summary>
    /// The installed version, else the assembly's informational version without the build suffix,
    /// so "1.4.0+3f2a9c" reads "1.4.0".
    /// </summary>
    public static string Programmversion =>
        (VelopackLocator.IsCurrentSet ? VelopackLocator.Current.CurrentlyInstalledVersion?.ToString() : null)
        ?? typeof(UpdateDienst).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
        ?? "";

    private static SemanticVersion? Laufend => SemanticVersion.TryParse(Programmversion, out var v) ? v : null;

    /// <summary>Die neuere Version an der Update-Adresse, sonst null.</summary>
    public static Task<UpdateInfo?> Suchen() => Manager.CheckForUpdatesAsync();

    public static string Version(UpdateInfo info) => info.TargetFullRelease.Version.ToString();

    public static Task Herunterladen(UpdateInfo info, Action<int> prozent) => Manager.DownloadUpdatesAsync(info, prozent);

    /// <summary>Beendet das Programm, spielt die Version ein und startet neu.</summary>
    public static void EinspielenUndNeuStarten(UpdateInfo info) => Manager.ApplyUpdatesAndRestart(info);

    /// <summary>
    /// Alle vollständigen Versionen an der Update-Adresse, die neueste zuerst. Gelesen wird der
    /// Release-Feed über die Quelle selbst, damit die Liste auch in einer nicht installierten Kopie
    /// erscheint.
    /// </summary>
    public static async Task<List<VelopackAsset>> Versionen()
    {
        IUpdateSource quelle = Uri.TryCreate(Quelle, UriKind.Absolute, out var adresse) && !adresse.IsFile
            ? new SimpleWebSource(adresse)
            : new SimpleFileSource(new DirectoryInfo(Quelle));
        // An uninstalled copy has no channel of its own; the feed is then the one of this system.
        var kanal = (VelopackLocator.IsCurrentSet ? VelopackLocator.Current.Channel : null)
                    ?? (OperatingSystem.IsWindows() ? "win" : OperatingSystem.IsMacOS() ? "osx" : "linux");
        var feed = await quelle.GetReleaseFeed(new NullVelopackLogger(), null, kanal, null, null);
        return feed.Assets.Where(a => a.Type == VelopackAssetType.Full).OrderByDescending(a => a.Version).ToList();
    }

    /// <summary>Ist diese Version die laufende?</summary>
    public static bool IstInstalliert(VelopackAsset asset) => Equals(asset.Version, Laufend);

    /// <summary>Ein Update auf genau diese Version; eine ältere gilt als Rückstufung.</summary>
    public static UpdateInfo Gezielt(VelopackAsset asset) =>
        new(asset, Laufend != null && asset.Version.CompareTo(Laufend) < 0);
}
