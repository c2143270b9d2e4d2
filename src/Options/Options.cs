/*
 * Plain option classes filled from configuration by the section binders; values that are not set
 * keep their defaults.
 */
namespace WelreNo.CyleZo.API.Options;

/// <summary>
/// An unset Type binds to SQLite, the first value.
/// </summary>
public enum DatabaseType { SQLite, MariaDb }

public sealed class DatabaseOptions
{
    public DatabaseType Type { get; set; }
    public string? ConnectionString { get; set; }
}

public sealed class MailOptions;

public sealed class LicenseOptions
{
    /// <summary>
    /// Created up front, so CyleZo is not null when its section is absent.
    /// </summary>
    public LicenseServerOptions CyleZo { get; set; } = new();
}

public sealed class LicenseServerOptions
{
    public Uri? Address { get; set; }
}

public sealed class TrainingStorageOptions
{
    public string? Directory { get; set; }
}

public sealed class MockDeviceSerialNumberOptions
{
    public bool Enabled { get; set; }
    public string? SerialNumber { get; set; }
}

public sealed class MockWifiOptions
{
    public bool Enabled { get; set; }
}

public sealed class SystemCommandOptions
{
    public string? Type { get; set; }
    public string? User { get; set; }
    public string? Password { get; set; }
}
