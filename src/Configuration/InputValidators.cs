/*
 * Adds a validation pipeline behavior for every mediator request and response type, and registers
 * all validators found in the assembly containing Program.
 */
using Mediator;
using WelreNo.CyleZo.API.PipelineBehaviors;

namespace WelreNo.CyleZo.API.Configuration;

public static class InputValidators
{
    public static IServiceCollection AddValidators(this IServiceCollection services)
    {
        services.AddScoped(typeof(IPipelineBehavior<,>), typeof(ValidationPipelineBehavior<,>));
        services.AddValidatorsFromAssemblyContaining<Program>();

        return services;
    }
}
