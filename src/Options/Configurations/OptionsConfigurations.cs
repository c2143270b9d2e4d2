using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace WelreNo.CyleZo.API.Options.Configurations
{
    public sealed class DatabaseOptionsConfiguration : IConfigureOptions<DatabaseOptions>
    {
        private const string SectionName = "Database";
        private readonly IConfiguration _configuration;

        public DatabaseOptionsConfiguration(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public void Configure(DatabaseOptions options) =>
            _configuration.GetSection(SectionName).Bind(options);
    }

    public sealed class MailOptionsConfiguration : IConfigureOptions<MailOptions>
    {
        private const string SectionName = "Mail";
        private readonly IConfiguration _configuration;

        public MailOptionsConfiguration(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public void Configure(MailOptions options) =>
            _configuration.GetSection(SectionName).Bind(options);
    }

    public sealed class LicenseOptionsConfiguration : IConfigureOptions<LicenseOptions>
    {
        private const string SectionName = "License";
        private readonly IConfiguration _configuration;

        public LicenseOptionsConfiguration(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public void Configure(LicenseOptions options) =>
            _configuration.GetSection(SectionName).Bind(options);
    }

    public sealed class TrainingStorageOptionsConfiguration : IConfigureOptions<TrainingStorageOptions>
    {
        private const string SectionName = "TrainingStorage";
        private readonly IConfiguration _configuration;

        public TrainingStorageOptionsConfiguration(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public void Configure(TrainingStorageOptions options) =>
            _configuration.GetSection(SectionName).Bind(options);
    }

    public sealed class MockWifiOptionsConfiguration : IConfigureOptions<MockWifiOptions>
    {
        private const string SectionName = "Mock:Wifi";
        private readonly IConfiguration _configuration;

        public MockWifiOptionsConfiguration(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public void Configure(MockWifiOptions options) =>
            _configuration.GetSection(SectionName).Bind(options);
    }

    public sealed class SystemCommandOptionsConfiguration : IConfigureOptions<SystemCommandOptions>
    {
        private const string SectionName = "SystemCommand";
        private readonly IConfiguration _configuration;

        public SystemCommandOptionsConfiguration(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public void Configure(SystemCommandOptions options) =>
            _configuration.GetSection(SectionName).Bind(options);
    }
}
