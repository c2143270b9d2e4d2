/*
 * An operation filter that copies deprecation, parameter descriptions and required flags from the
 * API explorer into each generated operation.
 */
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.OpenApi.Models;

namespace WelreNo.CyleZo.API.Swagger;

/// <summary>Marks deprecated operations and fills parameter descriptions and required flags from the API explorer.</summary>
public sealed class SwaggerDefaultValues : IOperationFilter
{
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        var apiDescription = context.ApiDescription;
        // The |= only ever sets the flag, so an operation already marked deprecated stays
        // deprecated.
        operation.Deprecated |= apiDescription.IsDeprecated;

        foreach (var parameter in operation.Parameters ?? [])
        {
            var description = apiDescription.ParameterDescriptions.FirstOrDefault(p => p.Name == parameter.Name);
            if (description is null) continue;
            // The ??= keeps any description already present; a parameter with no matching explorer
            // entry was skipped on the line above.
            parameter.Description ??= description.ModelMetadata?.Description;
            parameter.Required |= description.IsRequired;
        }
    }
}
