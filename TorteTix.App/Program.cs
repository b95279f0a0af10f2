using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using TorteTix.Application;
using TorteTix.App.Services;
using TorteTix.Infrastructure;
using TorteTix.Infrastructure.Persistence;
using TorteTix.Application.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;

namespace TorteTix.App;

public static class Program
{
    private const string SingleInstanceMutexName = "TorteTix.SingleInstance";

    [STAThread]
    public static int Main(string[] args)
    {
        // Muss vor allem anderen stehen: Velopack spielt eine gerade heruntergeladene
        // Aktualisierung hier ein und beendet den Start.
        Velopack.VelopackApp.Build().Run();

        // The name is system-wide, so a second process opening it gets the same mutex and the
        // check below works across processes.
        using var mutex = new Mutex(initiallyOwned: false, SingleInstanceMutexName);

        bool erhalten;
        try
        {
            // Ein Neustart nach einer Aktualisierung wartet, bis die frühere Fassung aufgeräumt
            // hat — ohne Toleranz stünde sie noch da und verwiese auf ein Programm, das es bald nicht mehr gibt.
            var wieder = args.Contains(Neustart.Argument);
            // A normal start does not wait at all; only a restart marked with "--neustart" waits
            // up to 30 seconds for the earlier process to let go.
            erhalten = mutex.WaitOne(wieder ? TimeSpan.FromSeconds(30) : TimeSpan.Zero);
        }
        catch (AbandonedMutexException)
        {
            // Eine vorherige Instanz wurde beendet, ohne den Mutex freizugeben. Der Mutex
            // gehört uns jetzt, und mit ReleaseMutex ganz am Ende wird er wieder freigegeben.
            erhalten = true;
        }

        if (!erhalten)
        {
            // Die Zeichenfolge steht hier statt in den Textquellen, weil in diesem Augenblick noch
            // keine Kultur gesetzt ist und keine Sprachdatei geladen wird.
            MessageBox.Show("TorteTix ist bereits geöffnet.", "TorteTix",
                MessageBoxButton.OK, MessageBoxImage.Information);
            // Exits with 0 because a second instance is not an error; the mutex is disposed
            // without being released since this process never owned it.
            return 0;
        }

        // Culture is set before logging and the host start so every later thread and WPF binding
        // formats dates and numbers as de-DE.
        ConfigureCulture();

        var paths = new AppPaths();
        // The log and data directories must exist before the file sink below writes into them.
        paths.EnsureDirectoriesExist();

        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Warning)
            .WriteTo.File(
                Path.Combine(paths.LogDirectory, "tortetix-.log"),
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 30,
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
            .CreateLogger();

        try
        {
            Log.Information("TorteTix {Version} startet. Datenordner: {DataDirectory}", AppInfo.Version, paths.DataDirectory);

            var builder = Host.CreateApplicationBuilder(args);
            // Default providers are removed so that all logging from the host goes only through
            // Serilog.
            builder.Logging.ClearProviders();
            builder.Services.AddSerilog();
            builder.Services
                .AddApplication()
                .AddInfrastructure(paths)
                .AddPresentation();

            using var host = builder.Build();
            // The host is started before the database check so hosted services and logging are
            // running when the initializer needs them.
            host.Start();

            var initializer = host.Services.GetRequiredService<DatabaseInitializer>();
            // Runs synchronously on the STA thread, so no window opens until the database is
            // initialized or a newer database has aborted the start.
            initializer.InitializeAsync().GetAwaiter().GetResult();

            var app = new App();
            app.InitializeComponent();
            // Handlers are attached before Run so errors raised while the main window loads are
            // caught as well.
            RegisterGlobalExceptionHandlers(app);

            var window = host.Services.GetRequiredService<Views.MainWindow>();
            var exitCode = app.Run(window);

            // Automatische Datensicherung, nachdem das Fenster geschlossen wurde.
            AutomatischSichern(host.Services);

            // Eine gerade heruntergeladene Aktualisierung wird erst jetzt eingespielt.
            host.Services.GetRequiredService<UpdateDienst>().BeimBeendenInstallieren();

            host.StopAsync().GetAwaiter().GetResult();
            // Only reached on a normal exit; on the error paths the mutex is disposed by the using
            // statement without ReleaseMutex.
            mutex.ReleaseMutex();
            return exitCode;
        }
        catch (DatenbankZuNeuException ex)
        {
            // Eine ältere Fassung stößt auf Daten, die mit einer neueren Version
            // geführt wurden. Sie kennt deren Aufbau nicht — lieber draußen lassen und
            // verständlich auf die notwendige Aktualisierung verweisen.
            Log.Fatal(ex, "Start abgebrochen: Datenbank ist neuer als das Programm ({Version})", AppInfo.Version);
            MessageBox.Show(
                "Ihre Daten wurden bereits mit einer neueren Version von TorteTix bearbeitet.\n\n" +
                $"Diese Version ({AppInfo.Version}) kann sie nicht sicher öffnen. Bitte installieren " +
                $"Sie die aktuelle Version von TorteTix – Ihre Daten bleiben dabei erhalten.",
                "TorteTix", MessageBoxButton.OK, MessageBoxImage.Warning);
            // Exit code 2 separates a too-new database from the general start failure (1).
            return 2;
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "Unerwarteter Fehler beim Start");
            MessageBox.Show(
                $"TorteTix konnte nicht gestartet werden.\n\n{ex.Message}\n\nDetails stehen in der Protokolldatei unter:\n{paths.LogDirectory}",
                "TorteTix", MessageBoxButton.OK, MessageBoxImage.Error);
            return 1;
        }
        finally
        {
            Log.CloseAndFlush();
        }
    }

    /// <summary>
    /// Legt beim Beenden eine automatische Datensicherung an und räumt alte ab.
    /// </summary>
    private static void AutomatischSichern(IServiceProvider services)
    {
        try
        {
            var sicherung = services.GetRequiredService<IDatensicherung>();
            sicherung.SichernAsync(Sicherungsanlass.Beenden)
                .GetAwaiter().GetResult();
            // Cleanup only runs if the backup itself succeeded; an exception in either step is
            // logged and the shutdown continues.
            sicherung.Aufraeumen(30);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Automatische Datensicherung beim Beenden fehlgeschlagen");
        }
    }

    private static void ConfigureCulture()
    {
        var culture = CultureInfo.GetCultureInfo("de-DE");
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        // Without this, WPF bindings would keep formatting with en-US regardless of the thread
        // culture; it may only be overridden once per process.
        FrameworkElement.LanguageProperty.OverrideMetadata(
            typeof(FrameworkElement),
            new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(culture.IetfLanguageTag)));
    }

    private static void RegisterGlobalExceptionHandlers(App app)
    {
        app.DispatcherUnhandledException += (_, e) =>
        {
            Log.Error(e.Exception, "Unbehandelter Fehler in der Oberfläche");
            MessageBox.Show(
                $"Es ist ein unerwarteter Fehler aufgetreten:\n\n{e.Exception.Message}",
                "TorteTix", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the error handled keeps the application running after the message instead of
            // letting the process terminate.
            e.Handled = true;
        };

        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            Log.Fatal(e.ExceptionObject as Exception, "Unbehandelter Fehler");

        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            Log.Error(e.Exception, "Unbeobachteter Task-Fehler");
            // Marking the exception observed stops it from being escalated any further after it is
            // logged.
            e.SetObserved();
        };
    }
}
