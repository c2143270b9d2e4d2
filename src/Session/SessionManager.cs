/*
 * Keeps sign-in sessions as random ids: the cookie principal carries only a session id claim, and
 * the in-process memory cache maps that id to the user's Uuid. CreateSessionAsync must run inside
 * a request, because it signs in through the current HttpContext. Each call to
 * GetSessionClaimAsync rebuilds SessionClaims through all registered updaters. Ending a session
 * only removes the cache entry; a cookie that still holds the id then finds nothing and gets null
 * claims.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.Extensions.Caching.Memory;
using Testably.Abstractions;
using WelreNo.CyleZo.API.Session.Claims;
using WelreNo.CyleZo.API.Session.ClaimsUpdater;

namespace WelreNo.CyleZo.API.Session;

/// <summary>
/// A session is a random id kept in the cookie and mapped in the cache to the user's Uuid; the
/// claims are built for each request by the registered updaters.
/// </summary>
public sealed class SessionManager : ISessionManager
{
    private const string SessionIdClaim = "sid";

    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IMemoryCache _cache;
    private readonly IRandomSystem _randomSystem;
    private readonly IEnumerable<ISessionClaimUpdater> _updaters;

    public SessionManager(IHttpContextAccessor httpContextAccessor, IMemoryCache cache, IRandomSystem randomSystem,
        IEnumerable<ISessionClaimUpdater> updaters)
    {
        _httpContextAccessor = httpContextAccessor;
        _cache = cache;
        _randomSystem = randomSystem;
        _updaters = updaters;
    }

    public async Task CreateSessionAsync(Guid userUuid, CancellationToken cancellationToken)
    {
        var bytes = new byte[32];
        _randomSystem.GetBytes(bytes);
        // 32 random bytes give a 44-character Base64 id. The entry is set with no expiry, so it
        // lasts until DisposeSessionAsync removes it or the in-process cache is lost.
        var sessionId = Convert.ToBase64String(bytes);
        _cache.Set(CacheKey(sessionId), userUuid);

        var principal = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(SessionIdClaim, sessionId) },
            CookieAuthenticationDefaults.AuthenticationScheme));
        var context = _httpContextAccessor.HttpContext!;
        // SignInAsync puts the principal into the response's authentication cookie.
        await context.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, principal);
        // Later steps of the same request see the new session.
        context.User = principal;
    }

    public Task DisposeSessionAsync(CancellationToken cancellationToken)
    {
        // Without a session id claim there is nothing to remove, and the call still completes
        // normally.
        if (SessionId(_httpContextAccessor.HttpContext?.User) is { } sessionId)
        {
            _cache.Remove(CacheKey(sessionId));
        }

        return Task.CompletedTask;
    }

    public async Task<SessionClaims?> GetSessionClaimAsync(CancellationToken cancellationToken)
    {
        // A missing claim and an id the cache no longer holds, such as after DisposeSessionAsync,
        // both yield null, which the handlers turn into UnauthorizedUserError.
        if (SessionId(_httpContextAccessor.HttpContext?.User) is not { } sessionId ||
            !_cache.TryGetValue(CacheKey(sessionId), out Guid userUuid))
        {
            return null;
        }

        var claims = new SessionClaims();
        // Every updater writes into the same claims object, in registration order; of the two
        // shown, one fills the facility role lists and the other fills the user id.
        foreach (var updater in _updaters)
        {
            await updater.UpdateAsync(claims, userUuid, cancellationToken);
        }

        return claims;
    }

    /// <summary>Tells whether the principal names a session that has not ended.</summary>
    public static bool IsLive(HttpContext context, ClaimsPrincipal? principal) =>
        SessionId(principal) is { } sessionId &&
        context.RequestServices.GetRequiredService<IMemoryCache>().TryGetValue(CacheKey(sessionId), out _);

    private static string? SessionId(ClaimsPrincipal? principal) => principal?.FindFirst(SessionIdClaim)?.Value;

    /// <summary>
    /// The prefix keeps session entries apart from any other keys in the shared memory cache.
    /// </summary>
    private static string CacheKey(string sessionId) => $"session:{sessionId}";
}
