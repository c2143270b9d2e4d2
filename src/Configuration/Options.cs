/*
 * Binds the app's options classes through IConfigureOptions implementations, and adds an
 * environment-variable configuration source that is given the real file system.
 */
using WelreNo.CyleZo.API.Options.Configurations;

// ReSharper disable once CheckNamespace
namespace WelreNo.CyleZo.API.Configuration;

public static class Options
{
    public static IServiceCollection ConfigureOptions(this IServiceCollection services)
    {
        // Each call registers a configurator that runs when its options type is first resolved.
        services.ConfigureOptions<DatabaseOptionsConfiguration>();
        services.ConfigureOptions<MailOptionsConfiguration>();
        services.ConfigureOptions<LicenseOptionsConfiguration>();
        services.ConfigureOptions<TrainingStorageOptionsConfiguration>();
        services.ConfigureOptions<MockDeviceSerialNumberOptionsConfiguration>();
        services.ConfigureOptions<MockWifiOptionsConfiguration>();
        services.ConfigureOptions<SystemCommandOptionsConfiguration>();

        return services;
    }

    /// <summary>
    /// Sources added later override earlier ones for the same key, so where this is called among
    /// the other sources decides precedence.
    /// </summary>
    public static IConfigurationBuilder ConfigureEnvironmentVariables(this IConfigurationBuilder builder)
    {
        // Only variables with the CYLEZO_ prefix are read through this source.
        builder.Add(new FileEnvironmentVariableConfigurationSource(new Testably.Abstractions.RealFileSystem())
        {
            Prefix = "CYLEZO_",
        });
        return builder;
    }
}
