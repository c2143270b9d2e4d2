namespace WelreNo.CyleZo.API.Store;

// Only a registration names these; they have no members.
public interface ICertificateStore;

public sealed class CertificateStore : ICertificateStore;

public interface ILicenseStore;

public sealed class LicenseStore : ILicenseStore;
