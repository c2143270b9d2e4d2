/*
 * Registers API versioning so controllers declare their versions and the API explorer groups
 * endpoints by version.
 */
using Asp.Versioning;

namespace WelreNo.CyleZo.API.Configuration;

public static class Versioning
{
    public static IServiceCollection AddVersioning(this IServiceCollection services)
    {
        // A request that names no version is served as 1.0.
        services.AddApiVersioning(o =>
            {
                o.DefaultApiVersion = new ApiVersion(1, 0);
                o.AssumeDefaultVersionWhenUnspecified = true;
            })
            .AddMvc()
            .AddApiExplorer(o =>
            {
                // Names each explorer group with the letter v followed by the version, for example
                // v1 for version 1.0.
                o.GroupNameFormat = "'v'VVV";
                o.SubstituteApiVersionInUrl = true;
            });

        return services;
    }
}
