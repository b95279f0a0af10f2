using Microsoft.Extensions.DependencyInjection;
using TorteTix.Application;
using TorteTix.Application.Abstractions;
using TorteTix.Stubs.GeheimnisSchutz;
using TorteTix.Infrastructure;
using TorteTix.Infrastructure.Persistence;

namespace TorteTix.Tests;

/// <summary>Ein eigener Datenordner mit echter SQLite-Datei, verbunden wie in <c>Program.Main</c>.</summary>
public sealed class Umgebung : IAsyncDisposable
{
    public string Ordner { get; }
    public ServiceProvider Dienste { get; private set; }

    public Umgebung(string? ordner = null)
    {
        Ordner = ordner ?? Directory.CreateTempSubdirectory("tortetix-test-").FullName;
        Dienste = Verbinden();
    }

    public T Dienst<T>() where T : notnull => Dienste.GetRequiredService<T>();

    private ServiceProvider Verbinden()
    {
        var dienste = new ServiceCollection()
            .AddLogging()
            .AddApplication()
            .AddInfrastructure(new AppPaths(Ordner));
        // Windows-DPAPI gibt es nur unter Windows; sonst steht der Ersatz aus stubs/ bereit.
        if (!OperatingSystem.IsWindows())
            dienste.AddSingleton<IGeheimnisSchutz, AesGeheimnisSchutz>();
        return dienste.BuildServiceProvider();
    }

    /// <summary>Startet das Programm: Datenbank anlegen bzw. migrieren.</summary>
    public static async Task<Umgebung> StartenAsync(string? ordner = null)
    {
        var umgebung = new Umgebung(ordner);
        await umgebung.Dienst<DatabaseInitializer>().InitializeAsync();
        return umgebung;
    }

    public async ValueTask DisposeAsync()
    {
        await Dienste.DisposeAsync();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(Ordner, recursive: true);
    }
}
