using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace TorteTix.Infrastructure.Persistence;

// Wird nur von den EF-Core-Werkzeugen (Migrations-Befehle) verwendet, nicht von der
// Anwendung. Der Pfad ist irrelevant, solange die Werkzeuge nur Migrationen erzeugen.
internal sealed class DesignTimeDbContextFactory
    : IDesignTimeDbContextFactory<TorteTixDbContext>
{
    /// <summary>
    /// The relative file name lands in the working directory of the tool run; migrations generated
    /// here do not depend on any data in it.
    /// </summary>
    public TorteTixDbContext CreateDbContext(string[] args) =>
        new(new DbContextOptionsBuilder<TorteTixDbContext>()
            .UseSqlite("Data Source=design-time.db")
            .Options);
}
