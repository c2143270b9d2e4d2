/*
 * Registers Mediator with scoped lifetime, so handlers can take per-request services, and puts its
 * generated code in a fixed namespace.
 */
using Mediator;

namespace WelreNo.CyleZo.API.Configuration;

public static class Mediator
{
    public static IServiceCollection AddMediatorConfig(this IServiceCollection services)
    {
        const string mediatorNamespace = "WelreNo.CyleZo.API.Mediator";

        services.AddMediator(options =>
        {
            options.Namespace = mediatorNamespace;
            options.ServiceLifetime = ServiceLifetime.Scoped;
        });

        return services;
    }
}
