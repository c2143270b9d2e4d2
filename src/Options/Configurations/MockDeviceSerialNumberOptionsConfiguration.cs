/*
 * Fills MockDeviceSerialNumberOptions from the "Mock:SerialNumber" configuration section each time
 * the options system builds that options instance.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace WelreNo.CyleZo.API.Options.Configurations
{
    public sealed class MockDeviceSerialNumberOptionsConfiguration : IConfigureOptions<MockDeviceSerialNumberOptions>
    {
        private const string SectionName = "Mock:SerialNumber";
        private readonly IConfiguration _configuration;

        public MockDeviceSerialNumberOptionsConfiguration(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Bind sets only the properties whose keys appear in the section, so a missing section
        /// leaves every value at its default.
        /// </summary>
        public void Configure(MockDeviceSerialNumberOptions options) =>
            _configuration.GetSection(SectionName).Bind(options);
    }
}
