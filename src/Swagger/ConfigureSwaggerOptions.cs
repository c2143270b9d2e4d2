/*
 * Adds one Swagger document for each API version the explorer reports. Each document is named by
 * the version's group, and its title and text are looked up by version in
 * CyleZoApiDescription.Get.
 */
using Asp.Versioning.ApiExplorer;
using Microsoft.OpenApi.Models;
using WelreNo.CyleZo.API.Const;

namespace WelreNo.CyleZo.API.Swagger;

/// <summary>One Swagger document per API version.</summary>
public sealed class ConfigureSwaggerOptions(IApiVersionDescriptionProvider provider) : IConfigureOptions<SwaggerGenOptions>
{
    public void Configure(SwaggerGenOptions options)
    {
        foreach (var description in provider.ApiVersionDescriptions)
        {
            var api = CyleZoApiDescription.Get[description.ApiVersion];
            // A deprecated version keeps its text with " (deprecated)" appended.
            options.SwaggerDoc(description.GroupName, new OpenApiInfo
            {
                Title = api.Name,
                Version = description.ApiVersion.ToString(),
                Description = description.IsDeprecated ? api.Text + " (deprecated)" : api.Text,
            });
        }
    }
}
