/*
 * Makes Serilog the host's logger, configured from the Serilog section of app configuration.
 */
using Serilog;

namespace WelreNo.CyleZo.API.Configuration;

public static class Serilog
{
    public static IHostBuilder ConfigureSerilog(this IHostBuilder builder)
    {
        return builder.UseSerilog((context, config) => config.ReadFrom.Configuration(context.Configuration));
    }
}
