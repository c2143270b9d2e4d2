/*
 * Sets up cookie sign-in. The memory cache is registered and the cookie scheme is made the
 * default. Each incoming cookie is checked against the live sessions, so an ended session no
 * longer authenticates.
 */
using Microsoft.AspNetCore.Authentication.Cookies;
using WelreNo.CyleZo.API.Session;

namespace WelreNo.CyleZo.API.Configuration;

public static class Authentication
{
    /// <summary>Holds the live sessions: session id to the user's Uuid.</summary>
    public static IServiceCollection AddCache(this IServiceCollection services) => services.AddMemoryCache();

    /// <summary>
    /// Cookie sessions: a cookie whose session has ended is rejected, and API callers get 401/403
    /// instead of redirects.
    /// </summary>
    public static IServiceCollection AddAuthenticationAndAuthorization(this IServiceCollection services)
    {
        services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie(o =>
        {
            o.Events.OnRedirectToLogin = c => Reject(c.Response, StatusCodes.Status401Unauthorized);
            o.Events.OnRedirectToAccessDenied = c => Reject(c.Response, StatusCodes.Status403Forbidden);
            o.Events.OnValidatePrincipal = c =>
            {
                // Runs on each request that carries a cookie; rejecting the principal makes the
                // request unauthenticated.
                if (!SessionManager.IsLive(c.HttpContext, c.Principal))
                {
                    c.RejectPrincipal();
                }

                return Task.CompletedTask;
            };
        });
        services.AddAuthorization();

        return services;
    }

    public static WebApplication UseAuthenticationAndAuthorization(this WebApplication app)
    {
        // Authentication must run before authorization so that authorization sees the signed-in
        // user.
        app.UseAuthentication();
        app.UseAuthorization();

        return app;
    }

    /// <summary>
    /// Writes no body; the response carries only the status code.
    /// </summary>
    private static Task Reject(HttpResponse response, int statusCode)
    {
        response.StatusCode = statusCode;
        return Task.CompletedTask;
    }
}
