using FluentResults;
using FluentValidation.Results;

namespace WelreNo.CyleZo.API.Errors;

/// <summary>Holds the failures of a request's validators.</summary>
public sealed class ValidationError(IReadOnlyList<ValidationFailure> failures) : Error("The request is not valid.")
{
    public IReadOnlyList<ValidationFailure> Failures { get; } = failures;
}
