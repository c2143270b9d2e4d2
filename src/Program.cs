// ReSharper disable once StringLiteralTypo
using WelreNo.CyleZo.API.Configuration;

namespace WelreNo.CyleZo.API;

public class Program
{
    /// <summary>
    /// Entry point: registers services on the builder, then builds the app, assembles its request
    /// pipeline in order and blocks serving requests.
    /// </summary>
    private static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);

        // Service Configuration
        builder.Services.AddSystemAbstractions();
        builder.Services.ConfigureOptions();
        builder.Configuration.ConfigureEnvironmentVariables();
        builder.Services.AddControllers().ConfigureJsonSerialization();
        builder.Services.AddCache();
        builder.Services.AddVersioning();
        builder.Services.AddSwagger();
        builder.Services.AddMediatorConfig();
        builder.Services.ConfigureHsts();
        builder.Services.AddHttpClients();
        builder.AddDatabase();
        builder.Services.AddMockRepositories();
        builder.Services.AddValidators();

        builder.Services.AddCors(o => o.AddDefaultPolicy(b =>
        {
            b.AllowAnyMethod()
             .SetIsOriginAllowed(static origin =>
             {
                 // An origin string that is not an absolute URI makes this constructor throw
                 // instead of yielding false.
                 var uri = new Uri(origin);
                 // Only the host is checked, so any scheme or port on a loopback address or on
                 // "welreno" passes. Credentials are allowed, which requires a predicate rather
                 // than a wildcard origin.
                 return uri.IsLoopback || uri.Host is "welreno";
             })
             .AllowAnyHeader()
             .AllowCredentials()
             .Build();
        }));

        builder.Services.AddAuthenticationAndAuthorization();
        builder.Services.AddServices();
        builder.Services.AddScopedServices();
        builder.Services.AddSessionManager();
        builder.Services.AddProblemDetails();

        // Logging and Kestrel are set up on the host and web host rather than on the service
        // collection, and both happen before Build is called.
        builder.Host.ConfigureSerilog();
        builder.WebHost.ConfigureKestrel();

        // Application Configuration
        var app = builder.Build();
        // Swagger and the developer exception page are added only in the Development environment;
        // every other environment gets HSTS instead.
        if (app.Environment.IsDevelopment())
        {
            app.UseSwagger();
            app.UseDeveloperExceptionPage();
        }
        else app.UseHsts();

        // CORS comes before the authentication and authorization step so that preflight requests
        // are answered by the default policy registered above.
        app.UseCors();
        app.UseAuthenticationAndAuthorization();
        app.MapControllers();
        app.UseApiPassthrough();
        app.EnsureLocalDbCreation();

        // Blocks until the host shuts down.
        app.Run();
    }
}
