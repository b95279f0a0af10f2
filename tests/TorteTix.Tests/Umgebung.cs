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
    public ServiceProvider Dienste { get; }

    private readonly TimeProvider? _uhr;

    /// <param name="uhr">Eine feste Uhr statt der Systemzeit; <c>AddApplication</c> lässt eine vorher registrierte stehen.</param>
    public Umgebung(TimeProvider? uhr = null)
    {
        Ordner = Directory.CreateTempSubdirectory("tortetix-test-").FullName;
        _uhr = uhr;
        Dienste = Verbinden();
    }

    public T Dienst<T>() where T : notnull => Dienste.GetRequiredService<T>();

    private ServiceProvider Verbinden()
    {
        var dienste = new ServiceCollection();
        if (_uhr is not null)
            dienste.AddSingleton(_uhr);
        dienste
            .AddLogging()
            .AddApplication()
            .AddInfrastructure(new AppPaths(Ordner));
        // Windows-DPAPI gibt es nur unter Windows; sonst steht der Ersatz aus stubs/ bereit.
        if (!OperatingSystem.IsWindows())
            dienste.AddSingleton<IGeheimnisSchutz, AesGeheimnisSchutz>();
        return dienste.BuildServiceProvider();
    }

    /// <summary>Startet das Programm: Datenbank anlegen bzw. migrieren.</summary>
    public static async Task<Umgebung> StartenAsync(TimeProvider? uhr = null)
    {
        var umgebung = new Umgebung(uhr);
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

/// <summary>Eine stehende Uhr in UTC.</summary>
internal sealed class FesteUhr(DateTimeOffset jetzt) : TimeProvider
{
    public override DateTimeOffset GetUtcNow() => jetzt;
    public override TimeZoneInfo LocalTimeZone => TimeZoneInfo.Utc;
}
