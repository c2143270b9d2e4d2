using WelreNo.CyleZo.API.Commands;

namespace WelreNo.CyleZo.API.Configuration;

public static class ApiPassthrough
{
    /// <summary>
    /// Every request that no controller route serves (any method, any path) goes to the old API.
    /// A fallback endpoint has the lowest priority, so controller routes still win.
    /// </summary>
    public static WebApplication UseApiPassthrough(this WebApplication app)
    {
        app.MapFallback("{**path}", async (HttpContext context, global::Mediator.IMediator mediator) =>
        {
            await mediator.Send(new PassthroughOldApiRequest(), context.RequestAborted);
        }).AllowAnonymous();

        return app;
    }
}
