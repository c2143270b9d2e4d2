/*
 * Checks that the app starts. It covers the default SQLite setup with Swagger and no pending
 * migrations, and a real MariaDB server when one is named. It also covers settings read from
 * CYLEZO_ environment variables, including a _FILE form whose value is read from a file.
 * MariaDbFactAttribute turns its test into a skip when the variable is unset. EnvironmentTests is
 * kept out of parallel runs because it changes process-wide environment variables.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using MySqlConnector;
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.Options;

namespace WelreNo.CyleZo.API.Tests;

/// <summary>A fact that runs only where CYLEZO_TEST_MARIADB names a MariaDB server.</summary>
public sealed class MariaDbFactAttribute : FactAttribute
{
    /// <summary>
    /// Read once when the type is first used, so setting the variable later in the run has no
    /// effect.
    /// </summary>
    public static readonly string? Server = Environment.GetEnvironmentVariable("CYLEZO_TEST_MARIADB");
    /// <summary>
    /// A non-null Skip makes xUnit report the test as skipped with this reason.
    /// </summary>
    public MariaDbFactAttribute() => Skip = Server is null ? "CYLEZO_TEST_MARIADB is not set" : null;
}

public class StartupTests
{
    [Fact]
    public async Task StartsOnSqliteAndServesSwagger()
    {
        await using var app = new TestApp();
        var json = await app.CreateClient().GetStringAsync("/swagger/v1/swagger.json");
        Assert.Contains("\"/facility\"", json);
        // The missing closing quote lets any path starting with /training match.
        Assert.Contains("\"/training", json);
        using var scope = app.Services.CreateScope();
        // The cast succeeds only because the IUnitOfWork registered here is the DbContext itself.
        var db = (DbContext)scope.ServiceProvider.GetRequiredService<IUnitOfWork>();
        // The connection string holds the temp path, so the app used TestApp's own SQLite file.
        Assert.Contains(Path.GetTempPath(), db.Database.GetConnectionString());
        // No pending migrations means startup applied all of them.
        Assert.Empty(await db.Database.GetPendingMigrationsAsync());
    }

    [MariaDbFact]
    public async Task StartsOnMariaDbAndCreatesTables()
    {
        // The N format gives 32 hex digits without dashes, so each run gets its own database name.
        var database = $"cylezo_{Guid.NewGuid():N}";
        await using (var app = new TestApp($"{MariaDbFactAttribute.Server};Database={database}"))
            await app.CreateFacilityAsync(app.CreateClient());

        await using var connection = new MySqlConnection(MariaDbFactAttribute.Server);
        await connection.OpenAsync();
        var count = new MySqlCommand("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = @db AND table_name IN ('Users', 'Facilities', 'Trainings')", connection);
        count.Parameters.AddWithValue("@db", database);
        // COUNT(*) comes back as a long, hence 3L.
        Assert.Equal(3L, await count.ExecuteScalarAsync());
        // The database is dropped so runs do not leave databases behind.
        await new MySqlCommand($"DROP DATABASE `{database}`", connection).ExecuteNonQueryAsync();
    }
}

[CollectionDefinition(nameof(EnvironmentTests), DisableParallelization = true)]
[Collection(nameof(EnvironmentTests))]
public class EnvironmentTests
{
    [Fact]
    public async Task VariableAndFileFormOverrideSettings()
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "from-file");
        // The CYLEZO_ prefix is stripped and the double underscores become section separators,
        // giving License:CyleZo:Address.
        Environment.SetEnvironmentVariable("CYLEZO_License__CyleZo__Address", "http://127.0.0.1:5999/");
        // The _FILE form names a file, and the expected setting is that file's contents.
        Environment.SetEnvironmentVariable("CYLEZO_SystemCommand__User_FILE", file);
        try
        {
            await using var app = new TestApp();
            Assert.Equal("http://127.0.0.1:5999/", app.Services.GetRequiredService<IOptions<LicenseOptions>>().Value.CyleZo.Address?.ToString());
            Assert.Equal("from-file", app.Services.GetRequiredService<IOptions<SystemCommandOptions>>().Value.User);
        }
        finally
        {
            // Clearing the variables keeps them out of any TestApp started after this test.
            Environment.SetEnvironmentVariable("CYLEZO_License__CyleZo__Address", null);
            Environment.SetEnvironmentVariable("CYLEZO_SystemCommand__User_FILE", null);
            File.Delete(file);
        }
    }
}
