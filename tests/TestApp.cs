using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Services;

namespace WelreNo.CyleZo.API.Tests;

/// <summary>The program in Development on its own temp SQLite file (or the given MariaDB), with the device mocks on.</summary>
public sealed class TestApp(string? mariaDbConnectionString = null) : WebApplicationFactory<Program>
{
    public const string SerialNumber = "TEST-SERIAL";
    private readonly string _dir = Directory.CreateTempSubdirectory("cylezo-test").FullName;

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseEnvironment("Development");
        // Added after Program's own sources, so these win over appsettings and CYLEZO_ variables.
        builder.ConfigureAppConfiguration(c => c.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Database:Type"] = mariaDbConnectionString is null ? "SQLite" : "MariaDb",
            ["Database:ConnectionString"] = mariaDbConnectionString ?? $"Data Source={Path.Combine(_dir, "test.db")}",
            ["Mock:SerialNumber:Enabled"] = "true",
            ["Mock:SerialNumber:SerialNumber"] = SerialNumber,
            ["Mock:Wifi:Enabled"] = "true",
            ["TrainingStorage:Directory"] = Path.Combine(_dir, "trainings"),
        }));
    }

    /// <summary>Inserts a user row, as the accounts service outside this API would.</summary>
    public async Task<User> AddUserAsync(string username, string? password = null)
    {
        using var scope = Services.CreateScope();
        var services = scope.ServiceProvider;
        var user = new User
        {
            Name = username, Username = username,
            PasswordHash = password is null ? null : services.GetRequiredService<IPasswordService>().GetPasswordHash(password.ToCharArray()),
        };
        services.GetRequiredService<IUuidRepository<User>>().Add(user);
        await services.GetRequiredService<IUnitOfWork>().SaveChangesAsync();
        return user;
    }

    /// <summary>Adds an owner and creates a facility for it; the client then holds the owner's session.</summary>
    public async Task<Guid> CreateFacilityAsync(HttpClient client, string name = "Clinic")
    {
        await AddUserAsync("owner");
        var response = await client.PostAsJsonAsync("/facility", new { name, welcomeCardCode = SerialNumber });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return Guid.Parse(response.Headers.Location!.OriginalString.Split('?')[0].Split('/')[^1]);
    }

    public override async ValueTask DisposeAsync()
    {
        await base.DisposeAsync();
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }
}
