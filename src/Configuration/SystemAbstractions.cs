/*
 * Registers infrastructure services in three groups. The first is the real file system, random and
 * clock abstractions. The second is process-wide singletons, several of which pick an
 * implementation from options when first resolved. The third is per-scope mail, certificate and
 * license stores. Factory singletons read their options only once, so later option changes do not
 * switch the implementation. The Linux Wi-Fi manager uses the system command service chosen here,
 * and the serial number and training storage services both resolve the single IFileSystem.
 */
using System.IO.Abstractions;
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.Options;
using WelreNo.CyleZo.API.Services;
using WelreNo.CyleZo.API.Services.Device;
using WelreNo.CyleZo.API.Services.Otp;
using WelreNo.CyleZo.API.Services.WiFiManager;
using WelreNo.CyleZo.API.Session;
using WelreNo.CyleZo.API.Session.ClaimsUpdater;
using WelreNo.CyleZo.API.Store;
using Microsoft.AspNetCore.Http;
using Testably.Abstractions;

namespace WelreNo.CyleZo.API.Configuration;

public static class SystemAbstractions
{
    public static IServiceCollection AddSystemAbstractions(this IServiceCollection services)
    {
        services.AddSingleton<IFileSystem, RealFileSystem>();
        services.AddSingleton<IRandomSystem, RealRandomSystem>();
        services.AddSingleton<IDateTimeProvider, DateTimeProvider>();
        return services;
    }

    public static IServiceCollection AddServices(this IServiceCollection services)
    {
        // The accessor is a singleton but returns the current request's context through
        // async-local storage.
        services.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();
        services.AddSingleton<ICryptographicService, CryptographicService>();
        services.AddSingleton<IPasswordService, PasswordHasherCloneService>();
        services.AddSingleton<ISystemCommandService>(p =>
        {
            var systemCommandOptions = p.GetRequiredService<IOptions<SystemCommandOptions>>();
            // An option Type equal to SSHSystemCommandService.Type selects the SSH runner; any
            // other value, including none, falls back to SystemCommandService.
            if(systemCommandOptions.Value.Type == SSHSystemCommandService.Type)
            {
                return new SSHSystemCommandService(systemCommandOptions.Value);
            }
            return new SystemCommandService(systemCommandOptions.Value);
        });
        services.AddSingleton<IDeviceSerialNumberService>(p =>
        {
            var options = p.GetRequiredService<IOptions<MockDeviceSerialNumberOptions>>();
            // Unless the mock is enabled, the Linux service is used, and it needs IFileSystem, so
            // AddSystemAbstractions must also be called.
            if (!options.Value.Enabled)
            {
                return new LinuxDeviceSerialNumberService(p.GetRequiredService<IFileSystem>());
            }

            return new MockDeviceSerialNumberService(options);
        });
        services.AddSingleton<IWiFiManagerService>(p =>
        {
            var wiFiOptions = p.GetRequiredService<IOptions<MockWifiOptions>>().Value;
            // With the mock enabled, no system command service is resolved.
            if (wiFiOptions.Enabled)
            {
                return new MockWiFiManagerService();
            }

            var systemCommandService = p.GetRequiredService<ISystemCommandService>();
            return new LinuxWiFiManagerService(systemCommandService);
        });
        services.AddSingleton<ITrainingStorageService>(p =>
        {
            var trainingStorageOptions = p.GetRequiredService<IOptions<TrainingStorageOptions>>().Value;
            return new TrainingStorageService(p.GetRequiredService<IFileSystem>(), trainingStorageOptions);
        });
        services.AddSingleton<IOtpService, OtpService>();
        services.AddSingleton<ISpecialAccountService, SpecialAccountService>();

        // One FluidParser instance is shared by all consumers for the life of the process.
        services.AddSingleton<Fluid.FluidParser>();

        return services;
    }

    public static IServiceCollection AddScopedServices(this IServiceCollection services)
    {
        services.AddScoped<IMailService, MailService>();
        services.AddScoped<ICertificateStore, CertificateStore>();
        services.AddScoped<ILicenseStore, LicenseStore>();

        return services;
    }
}
