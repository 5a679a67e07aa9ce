using Microsoft.UI.Xaml;
using System;
using System.Globalization;
using System.Threading;

namespace Nebenkostenabrechnung;

/// <summary>
/// Der Programmstart ist absichtlich flach: Velopack muss als allererstes laufen, weil es beim
/// ersten Start nach einer Installation die Verknüpfungen anlegt und danach gegebenenfalls beendet;
/// erst dann darf WinUI.
/// </summary>
public static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        // Velopack MUSS als aller Erstes laufen: Beim ersten Start nach einer Installation legt es
        // die Verknüpfungen an und kann anschließend das Programm beenden.
        Velopack.VelopackApp.Build().Run();

        // Set for the current thread and as the default for threads created later, so formatting
        // and parsing that take no explicit culture use German number and date formats everywhere.
        CultureInfo kultur = new CultureInfo("de-DE");
        CultureInfo.DefaultThreadCurrentCulture = kultur;
        CultureInfo.DefaultThreadCurrentUICulture = kultur;
        CultureInfo.CurrentCulture = kultur;
        CultureInfo.CurrentUICulture = kultur;

        WinRT.ComWrappersSupport.InitializeComWrappers();
        Application.Start(start =>
        {
            // Lets awaited continuations resume on the UI thread; without it they would run on a
            // pool thread.
            SynchronizationContext.SetSynchronizationContext(
                new Microsoft.UI.Dispatching.DispatcherQueueSynchronizationContext(
                    Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread()));
            new App();
        });
    }
}
