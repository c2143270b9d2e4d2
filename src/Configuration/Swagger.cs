/*
 * Sets up Swagger document generation and the Swagger UI. AddSwagger registers an options
 * configurator and a default-values operation filter. It also adds hand-written schemas for three
 * request DTOs and the build's XML documentation file. UseSwagger serves the generated documents
 * and adds one UI endpoint for each described API version, titled from CyleZoApiDescription.
 */
using System.Reflection;
using WelreNo.CyleZo.API.Const;
using WelreNo.CyleZo.API.DTO.v1.Request;
using WelreNo.CyleZo.API.Swagger;
using Microsoft.OpenApi.Models;

namespace WelreNo.CyleZo.API.Configuration;

public static class Swagger
{
    public static IServiceCollection AddSwagger(this IServiceCollection services)
    {
        services.AddTransient<IConfigureOptions<SwaggerGenOptions>, ConfigureSwaggerOptions>();
        services.AddSwaggerGen(options =>
        {
            options.OperationFilter<SwaggerDefaultValues>();

            // MapType replaces the schema Swagger would infer. The property names come from nameof
            // and must stay in step with the DTO. Extra properties are disallowed only in the
            // documented schema.
            options.MapType<LoginRequestDto>(() => new OpenApiSchema
            {
                Required = new HashSet<string> {nameof(LoginRequestDto.password), nameof(LoginRequestDto.username)},
                Type = "object",
                Properties = new Dictionary<string, OpenApiSchema>
                {
                    [nameof(LoginRequestDto.username)] = new() {Type = "string"},
                    [nameof(LoginRequestDto.password)] = new() {Type = "string"}
                },
                AdditionalPropertiesAllowed = false
            });

            options.MapType<UpdateFacilityPasswordRequestDto>(() => new OpenApiSchema
            {
                Required = new HashSet<string> {nameof(UpdateFacilityPasswordRequestDto.password)},
                Type = "object",
                Properties = new Dictionary<string, OpenApiSchema>
                {
                    [nameof(UpdateFacilityPasswordRequestDto.password)] = new() {Type = "string"}
                },
                AdditionalPropertiesAllowed = false
            });

            // Only ssid is required here; password and hidden may be left out.
            options.MapType<ConnectToWiFiRequestDto>(() => new OpenApiSchema
            {
                Required = new HashSet<string> {nameof(ConnectToWiFiRequestDto.ssid)},
                Type = "object",
                Properties = new Dictionary<string, OpenApiSchema>
                {
                    [nameof(ConnectToWiFiRequestDto.ssid)] = new() {Type = "string"},
                    [nameof(ConnectToWiFiRequestDto.password)] = new() {Type = "string"},
                    [nameof(ConnectToWiFiRequestDto.hidden)] = new() {Type = "boolean"}
                },
                AdditionalPropertiesAllowed = false
            });

            // The XML file is named after the executing assembly and is read from the app's base
            // directory, so the project must produce its documentation file there; controller
            // comments are not used for tags.
            var xmlFilename = $"{Assembly.GetExecutingAssembly().GetName().Name}.xml";
            options.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory, xmlFilename), includeControllerXmlComments: false);
        });

        return services;
    }

    public static IApplicationBuilder UseSwagger(this WebApplication app)
    {
        // This is called through the static class because this method is also named UseSwagger;
        // app.UseSwagger() here would bind back to this method and recurse.
        SwaggerBuilderExtensions.UseSwagger(app);
        app.UseSwaggerUI(options =>
        {
            options.DisplayOperationId();
            var apiVersionDescriptionProvider = app.DescribeApiVersions();
            foreach (var apiVersionDescription in apiVersionDescriptionProvider)
            {
                // The path uses the group name, which matches the route where the Swagger
                // middleware serves each version's document by default.
                var urlApiRoot = $"/swagger/{apiVersionDescription.GroupName}/swagger.json";
                // Every described API version needs an entry in CyleZoApiDescription.Get to
                // supply its title.
                var apiTitle = CyleZoApiDescription.Get[apiVersionDescription.ApiVersion].Name;
                options.SwaggerEndpoint(urlApiRoot, apiTitle);
            }
        });
        return app;
    }
}
