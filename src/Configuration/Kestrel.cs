/*
 * Configures Kestrel to leave out the Server response header and to accept only TLS 1.2 and 1.3 on
 * HTTPS endpoints. On platforms other than Windows it also limits each TLS handshake to a fixed
 * list of AEAD cipher suites.
 */
using System.Runtime.InteropServices;
using System.Net.Security;
using System.Security.Authentication;

namespace WelreNo.CyleZo.API.Configuration;

public static class Kestrel
{
    public static IWebHostBuilder ConfigureKestrel(this IWebHostBuilder webHost)
    {
        webHost.ConfigureKestrel(options =>
        {
            options.AddServerHeader = false;
            options.ConfigureHttpsDefaults(httpsOptions =>
            {
                httpsOptions.SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13;
                // CipherSuitesPolicy is not supported on Windows, where setting it throws
                // PlatformNotSupportedException, so the list is skipped there and the operating
                // system's suites apply.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return;
                }

                // This callback runs for each connection, so a new policy is built on every
                // handshake.
                httpsOptions.OnAuthenticate = (_, sslOptions) =>
                {
                    sslOptions.CipherSuitesPolicy = new CipherSuitesPolicy(new []
                    {
                        TlsCipherSuite.TLS_AES_128_GCM_SHA256,
                        TlsCipherSuite.TLS_AES_256_GCM_SHA384,
                        TlsCipherSuite.TLS_CHACHA20_POLY1305_SHA256,
                        TlsCipherSuite.TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256,
                        TlsCipherSuite.TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256,
                        TlsCipherSuite.TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384,
                        TlsCipherSuite.TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384,
                        TlsCipherSuite.TLS_ECDHE_ECDSA_WITH_CHACHA20_POLY1305_SHA256,
                        TlsCipherSuite.TLS_ECDHE_RSA_WITH_CHACHA20_POLY1305_SHA256,
                    });
                };
            });
        });

        return webHost;
    }
}
