// Stand-in for the cloud sign-in of license-server requests, which is not rebuilt: requests pass on
// unchanged. Nothing sends through the LicenseServer client.
namespace WelreNo.CyleZo.API.Handlers;

public sealed class GoogleFunctionsAuthenticatingDelegatingHandler : DelegatingHandler;
