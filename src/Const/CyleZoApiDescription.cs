using Asp.Versioning;

namespace WelreNo.CyleZo.API.Const;

/// <summary>Title and description of each API version's Swagger document.</summary>
public static class CyleZoApiDescription
{
    public sealed record Description(string Name, string Text);

    public static IReadOnlyDictionary<ApiVersion, Description> Get { get; } = new Dictionary<ApiVersion, Description>
    {
        [new ApiVersion(1, 0)] = new("CyleZo API v1", "Facilities, patients, trainings and the device."),
    };
}
