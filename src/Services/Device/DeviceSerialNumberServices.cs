/*
 * Two ways to get the device serial number behind one interface: the Linux one reads it from
 * /proc/cpuinfo through an IFileSystem, and the mock one reads it from configuration. Both return
 * an empty string rather than null when nothing is found.
 */
using System.IO.Abstractions;
using WelreNo.CyleZo.API.Options;

namespace WelreNo.CyleZo.API.Services.Device;

public interface IDeviceSerialNumberService
{
    Task<string> GetSerialNumberAsync(CancellationToken cancellationToken);
}

/// <summary>Reads the "Serial" line of /proc/cpuinfo.</summary>
public sealed class LinuxDeviceSerialNumberService : IDeviceSerialNumberService
{
    private readonly IFileSystem _fileSystem;

    public LinuxDeviceSerialNumberService(IFileSystem fileSystem)
    {
        _fileSystem = fileSystem;
    }

    public async Task<string> GetSerialNumberAsync(CancellationToken cancellationToken)
    {
        var lines = await _fileSystem.File.ReadAllLinesAsync("/proc/cpuinfo", cancellationToken);
        // Only the text before the first colon is compared, after trimming, so a line like "Serial
        // : 1234" matches and "SerialX : 1" does not.
        var line = lines.FirstOrDefault(l => l.Split(':')[0].Trim() == "Serial");
        // The value is everything after the first colon, trimmed, so "Serial : 1234" yields
        // "1234". No matching line yields an empty string, and a bare "Serial" line with no colon
        // yields the whole word "Serial", since IndexOf gives -1 and the slice starts at 0.
        return line?[(line.IndexOf(':') + 1)..].Trim() ?? string.Empty;
    }
}

/// <summary>Answers the configured Mock:SerialNumber:SerialNumber.</summary>
public sealed class MockDeviceSerialNumberService : IDeviceSerialNumberService
{
    private readonly IOptions<MockDeviceSerialNumberOptions> _options;

    public MockDeviceSerialNumberService(IOptions<MockDeviceSerialNumberOptions> options)
    {
        _options = options;
    }

    /// <summary>
    /// A null configured SerialNumber becomes an empty string, the same answer the Linux service
    /// gives when no line matches.
    /// </summary>
    public Task<string> GetSerialNumberAsync(CancellationToken cancellationToken) =>
        Task.FromResult(_options.Value.SerialNumber ?? string.Empty);
}
