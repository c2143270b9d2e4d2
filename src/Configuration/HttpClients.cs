/*
 * Registers two named HTTP clients for the app. ApiPassthrough takes its base address from the
 * connection string of the same name and uses a handler with cookie handling turned off.
 * LicenseServer takes its address from license options and sends each request through the Google
 * Functions authenticating delegating handler.
 */
using WelreNo.CyleZo.API.Handlers;
using WelreNo.CyleZo.API.Options;

namespace WelreNo.CyleZo.API.Configuration;

public static class HttpClients
{
    public static IServiceCollection AddHttpClients(this IServiceCollection services)
    {
        services.AddHttpClient("ApiPassthrough", (s, c) =>
        {
            var baseAddress = s.GetRequiredService<IConfiguration>().GetConnectionString("ApiPassthrough");
            // This callback runs when a client is created, so a missing connection string throws
            // on first use of the client rather than at startup.
            c.BaseAddress = baseAddress switch
            {
                not null => new(baseAddress),
                _        => throw new InvalidOperationException("Missing API passthrough address"),
            };
        }).ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler {UseCookies = false});

        services.AddTransient<GoogleFunctionsAuthenticatingDelegatingHandler>();
        
        services.AddHttpClient("LicenseServer", (s, c) =>
        {
            var licenseOptions = s.GetRequiredService<IOptions<LicenseOptions>>();
            c.BaseAddress = licenseOptions.Value.CyleZo.Address;
        }).AddHttpMessageHandler<GoogleFunctionsAuthenticatingDelegatingHandler>();

        return services;
    }
}
