using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.Entities;
using WelreNo.CyleZo.API.Entities.Repositories;
using WelreNo.CyleZo.API.Options;

namespace WelreNo.CyleZo.API.Configuration;

public static class Database
{
    /// <summary>
    /// The context is chosen from DatabaseOptions when it is built, so settings given at start
    /// (files, variables, command line) decide between SQLite and MariaDB.
    /// </summary>
    public static WebApplicationBuilder AddDatabase(this WebApplicationBuilder builder)
    {
        builder.Services.AddScoped<CyleZoDbContext>(p =>
        {
            var options = p.GetRequiredService<IOptions<DatabaseOptions>>().Value;
            return options.Type == DatabaseType.MariaDb
                ? new MariaDbContext(Configure(new DbContextOptionsBuilder<MariaDbContext>()
                    .UseMySql(options.ConnectionString, new MariaDbServerVersion(new Version(10, 11)))).Options)
                : new SqLiteDbContext(Configure(new DbContextOptionsBuilder<SqLiteDbContext>()
                    .UseSqlite(options.ConnectionString)).Options);
        });
        builder.Services.AddScoped<IUnitOfWork>(p => p.GetRequiredService<CyleZoDbContext>());
        builder.Services.AddScoped(typeof(IRepository<>), typeof(Repository<>));
        builder.Services.AddScoped(typeof(IUuidRepository<>), typeof(Repository<>));
        builder.Services.AddScoped(typeof(IManyToManyJunctionRepository<>), typeof(Repository<>));

        return builder;
    }

    // The migrations carry no model snapshot, so EF Core would take the model as changed.
    private static DbContextOptionsBuilder<T> Configure<T>(DbContextOptionsBuilder<T> builder) where T : DbContext =>
        builder.ConfigureWarnings(w => w.Ignore(RelationalEventId.PendingModelChangesWarning));

    /// <summary>Applies the migrations of the configured database at start.</summary>
    public static WebApplication EnsureLocalDbCreation(this WebApplication app)
    {
        using var scope = app.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<CyleZoDbContext>().Database.Migrate();

        return app;
    }
}
