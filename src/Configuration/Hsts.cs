/*
 * Registers HSTS options with preload, subdomain coverage and a thirty-day max age for the
 * response header.
 */
namespace WelreNo.CyleZo.API.Configuration;

public static class Hsts
{
    public static IServiceCollection ConfigureHsts(this IServiceCollection services)
    {
        services.AddHsts(o =>
        {
            o.Preload = true;
            o.IncludeSubDomains = true;
            o.MaxAge = TimeSpan.FromDays(30);
        });

        return services;
    }
}
