using FluentValidation.Results;
using Microsoft.AspNetCore.Mvc;

namespace WelreNo.CyleZo.API.Validation;

/// <summary>The 422 body: each field with the messages of its failed rules.</summary>
public class ApiValidationProblemDetails : ValidationProblemDetails
{
    public ApiValidationProblemDetails(IEnumerable<ValidationFailure> failures)
        : base(failures.GroupBy(f => f.PropertyName)
            .ToDictionary(g => g.Key, g => g.Select(f => f.ErrorMessage).ToArray()))
    {
        Status = StatusCodes.Status422UnprocessableEntity;
    }
}
