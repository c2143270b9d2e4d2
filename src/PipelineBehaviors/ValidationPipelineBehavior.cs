/*
 * Sits in the mediator pipeline between sender and handler. Validation errors travel as a
 * ValidationError inside the result, which HasValidationProblem later turns into a 422 body.
 */
using FluentResults;
using Mediator;
using WelreNo.CyleZo.API.Errors;

namespace WelreNo.CyleZo.API.PipelineBehaviors;

/// <summary>
/// Runs the request's validators ahead of its handler; on failures the handler is not called and
/// a failed result holding them is answered.
/// </summary>
public sealed class ValidationPipelineBehavior<TMessage, TResponse> : IPipelineBehavior<TMessage, TResponse>
    where TMessage : notnull, IMessage
{
    private readonly IEnumerable<IValidator<TMessage>> _validators;

    public ValidationPipelineBehavior(IEnumerable<IValidator<TMessage>> validators)
    {
        _validators = validators;
    }

    public async ValueTask<TResponse> Handle(TMessage message, MessageHandlerDelegate<TMessage, TResponse> next,
        CancellationToken cancellationToken)
    {
        var failures = new List<FluentValidation.Results.ValidationFailure>();
        // Every validator runs, one after another, even after one fails, so all failures reach the
        // caller together.
        foreach (var validator in _validators)
        {
            var result = await validator.ValidateAsync(message, cancellationToken);
            failures.AddRange(result.Errors);
        }

        if (failures.Count == 0)
        {
            return await next(message, cancellationToken);
        }

        var error = new ValidationError(failures);
        // The response type is only known at run time. A plain Result gets Result.Fail, while a
        // Result<T> is created empty and made failed by adding the error to its reasons. Any other
        // response type throws ValidationException with the failures.
        if (typeof(TResponse) == typeof(Result))
        {
            return (TResponse)(object)Result.Fail(error);
        }

        if (typeof(TResponse).IsGenericType && typeof(TResponse).GetGenericTypeDefinition() == typeof(Result<>))
        {
            var failed = (IResultBase)Activator.CreateInstance(typeof(TResponse))!;
            failed.Reasons.Add(error);
            return (TResponse)failed;
        }

        throw new ValidationException(failures);
    }
}
