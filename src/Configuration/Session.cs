/*
 * Registers the session manager, the session store and two claim updaters, all per request scope.
 */
namespace WelreNo.CyleZo.API.Configuration;

using WelreNo.CyleZo.API.Session;
using WelreNo.CyleZo.API.Session.ClaimsUpdater;

public static class Session
{
    public static IServiceCollection AddSessionManager(this IServiceCollection services)
    {
        services.AddScoped<ISessionManager, SessionManager>();
        // This is a second registration, so ISessionStore gets a different SessionManager instance
        // from ISessionManager.
        services.AddScoped<ISessionStore, SessionManager>();
        // Both updaters are registered, so injecting IEnumerable<ISessionClaimUpdater> yields
        // both, in this order.
        services.AddScoped<ISessionClaimUpdater, FacilitySessionClaimUpdater>();
        services.AddScoped<ISessionClaimUpdater, UserSessionClaimUpdater>();

        return services;
    }
}
