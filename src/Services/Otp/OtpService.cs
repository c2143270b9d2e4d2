namespace WelreNo.CyleZo.API.Services.Otp;

/// <summary>Only a registration names this; it has no members.</summary>
public interface IOtpService;

public sealed class OtpService : IOtpService;
