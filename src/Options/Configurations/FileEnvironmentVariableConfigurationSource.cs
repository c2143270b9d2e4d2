using System.Collections;
using System.IO.Abstractions;

namespace WelreNo.CyleZo.API.Options.Configurations;

/// <summary>
/// Environment variables that start with <see cref="Prefix"/>, prefix dropped and <c>__</c> read as
/// <c>:</c>; a name ending in <c>_FILE</c> gives the key without it, its value read from the file it names.
/// </summary>
public sealed class FileEnvironmentVariableConfigurationSource(IFileSystem fileSystem) : IConfigurationSource
{
    public string Prefix { get; init; } = "";

    public IConfigurationProvider Build(IConfigurationBuilder builder) =>
        new FileEnvironmentVariableConfigurationProvider(fileSystem, Prefix);
}

public sealed class FileEnvironmentVariableConfigurationProvider(IFileSystem fileSystem, string prefix)
    : ConfigurationProvider
{
    private const string FileSuffix = "_FILE";

    public override void Load()
    {
        var data = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
        foreach (DictionaryEntry entry in Environment.GetEnvironmentVariables())
        {
            var name = (string) entry.Key;
            if (!name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) continue;

            var key = name[prefix.Length..];
            var value = (string?) entry.Value;
            if (key.EndsWith(FileSuffix, StringComparison.OrdinalIgnoreCase))
            {
                key = key[..^FileSuffix.Length];
                value = fileSystem.File.ReadAllText(value!).TrimEnd('\r', '\n');
            }

            data[key.Replace("__", ConfigurationPath.KeyDelimiter)] = value;
        }

        Data = data;
    }
}
