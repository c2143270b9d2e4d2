/*
 * Binds each options class to its configuration section when the options system builds it. A
 * shared base does the binding, and the subclasses differ only by section name.
 */
namespace WelreNo.CyleZo.API.Options.Configurations;

/// <summary>Binds the options to their own section, as MockDeviceSerialNumberOptionsConfiguration does.</summary>
public abstract class SectionOptionsConfiguration<T>(IConfiguration configuration, string sectionName) : IConfigureOptions<T>
    where T : class
{
    /// <summary>
    /// Bind sets only the properties found in the section, so a missing section leaves the
    /// defaults. A colon walks nested sections, so "Mock:Wifi" reads the Wifi section inside Mock.
    /// </summary>
    public void Configure(T options) => configuration.GetSection(sectionName).Bind(options);
}

public sealed class DatabaseOptionsConfiguration(IConfiguration configuration)
    : SectionOptionsConfiguration<DatabaseOptions>(configuration, "Database");

public sealed class MailOptionsConfiguration(IConfiguration configuration)
    : SectionOptionsConfiguration<MailOptions>(configuration, "Mail");

public sealed class LicenseOptionsConfiguration(IConfiguration configuration)
    : SectionOptionsConfiguration<LicenseOptions>(configuration, "License");

public sealed class TrainingStorageOptionsConfiguration(IConfiguration configuration)
    : SectionOptionsConfiguration<TrainingStorageOptions>(configuration, "TrainingStorage");

public sealed class MockWifiOptionsConfiguration(IConfiguration configuration)
    : SectionOptionsConfiguration<MockWifiOptions>(configuration, "Mock:Wifi");

public sealed class SystemCommandOptionsConfiguration(IConfiguration configuration)
    : SectionOptionsConfiguration<SystemCommandOptions>(configuration, "SystemCommand");
