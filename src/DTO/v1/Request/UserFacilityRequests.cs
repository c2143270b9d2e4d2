/*
 * Shapes the JSON bodies for signing in, creating and renaming a facility, and setting a facility
 * password. Passwords bind as char arrays and are empty when not sent.
 */
namespace WelreNo.CyleZo.API.DTO.v1.Request;

public class LoginRequestDto
{
    public string username { get; set; } = string.Empty;
    public char[] password { get; set; } = Array.Empty<char>();
}

public class CreateFacilityRequestDto
{
    public string Name { get; set; } = string.Empty;
    public string WelcomeCardCode { get; set; } = string.Empty;
}

public class UpdateFacilityRequestDto
{
    public string Name { get; set; } = string.Empty;
}

public class UpdateFacilityPasswordRequestDto
{
    public char[] password { get; set; } = Array.Empty<char>();
}
