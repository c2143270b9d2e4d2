/*
 * Helpers that turn handler output into response shapes: a page of a list, and the 422 body for
 * validation failures.
 */
using FluentResults;
using WelreNo.CyleZo.API.DTO.v1;
using WelreNo.CyleZo.API.DTO.v1.Common;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Validation;

namespace WelreNo.CyleZo.API.Extensions;

public static class ResultExtensions
{
    /// <summary>Answers the requested page of the items.</summary>
    public static PagedPayloadDto<T> ToPagedPayload<T>(this IEnumerable<T> items, PageableDto pageable)
    {
        // The items are listed once, so the total and the page come from the same list. Page
        // counts from 1, so page 3 of size 10 skips 20 and takes up to 10, and Total is the full
        // count.
        var list = items.ToList();
        return new PagedPayloadDto<T>
        {
            Items = list.Skip((pageable.Page - 1) * pageable.Size).Take(pageable.Size).ToList(),
            Page = pageable.Page,
            Size = pageable.Size,
            Total = list.Count,
        };
    }

    /// <summary>Tells whether the result failed validation, and gives the 422 body for it.</summary>
    public static bool HasValidationProblem(this IResultBase result, out ApiValidationProblemDetails problemDetails)
    {
        var failures = result.Errors.OfType<ValidationError>().SelectMany(e => e.Failures).ToList();
        problemDetails = new ApiValidationProblemDetails(failures);
        return failures.Count > 0;
    }
}
