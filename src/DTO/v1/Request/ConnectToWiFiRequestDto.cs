namespace WelreNo.CyleZo.API.DTO.v1.Request;

/// <summary>The network to join (or leave); password and hidden only matter when joining.</summary>
public class ConnectToWiFiRequestDto
{
    public string ssid { get; set; } = string.Empty;
    public char[]? password { get; set; }
    public bool hidden { get; set; }
}
