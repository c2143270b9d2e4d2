/*
 * Adds three converters to the MVC System.Text.Json options: a nullable converter factory, a
 * char-array-to-string converter, and the string enum converter, so enums are read and written as
 * names.
 */
using System.Text.Json.Serialization;
using WelreNo.CyleZo.API.Converters;
using Microsoft.AspNetCore.Mvc;

namespace WelreNo.CyleZo.API.Configuration;

public static class JsonSerializer
{
    public static IMvcBuilder ConfigureJsonSerialization(this IMvcBuilder builder)
    {
        builder.AddJsonOptions(options =>
        {
            options.JsonSerializerOptions.Converters.Add(new NullableConverterFactory());
            options.JsonSerializerOptions.Converters.Add(new CharArrayToStringConverter());
            options.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
        });

        return builder;
    }
}
