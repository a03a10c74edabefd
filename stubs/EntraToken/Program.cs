// Stand-in for the Microsoft Entra ID sign-in service that Azure.Identity asks for the Azure Storage
// token (client credentials with a client secret). It listens over HTTPS on this machine; point
// Azure.Identity at it with AZURE_AUTHORITY_HOST=https://localhost:<port>/. It answers MSAL's
// instance discovery and OpenID configuration and, for the one tenant/client/secret it is given,
// issues an access token that Azurite (--oauth basic) accepts; a wrong client or secret gets
// invalid_client.
// Usage: EntraToken.exe <port> <server P12 file> <P12 password> <tenant id> <client id> <client secret>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace EntraToken
{
    public class TokenEndpoint
    {
        private readonly TcpListener listener;
        private readonly string tenantId, clientId, clientSecret;
        /// <summary>
        /// Tokens are signed with HS256 and a random key made at start, unlike Entra ID, which
        /// signs access tokens with RS256 keys it publishes, so only a receiver that does not
        /// verify the signature can accept them.
        /// </summary>
        private readonly byte[] signingKey = Guid.NewGuid().ToByteArray();

        public static void Main(string[] args)
        {
            new TokenEndpoint(int.Parse(args[0]), new X509Certificate2(args[1], args[2]), args[3], args[4], args[5]);
            Console.WriteLine($"token endpoint listening on https://localhost:{args[0]}/");
            Thread.Sleep(Timeout.Infinite);
        }

        public TokenEndpoint(int port, X509Certificate2 certificate, string tenantId, string clientId, string clientSecret)
        {
            this.tenantId = tenantId;
            this.clientId = clientId;
            this.clientSecret = clientSecret;
            listener = Stubs.StubServer.StartTls(port, certificate, null, Serve);
        }

        public void Stop() => listener.Stop();

        private void Serve(SslStream ssl)
        {
            var (method, uri, _, body) = Stubs.StubServer.ReadHttpRequest(ssl);
            var (status, answer) = Answer(method, uri, body);
            Stubs.StubServer.WriteHttpResponse(ssl, status, "application/json", JsonConvert.SerializeObject(answer));
        }

        private (int, object) Answer(string method, Uri uri, string body)
        {
            string authority = uri.GetLeftPart(UriPartial.Authority);
            if (uri.AbsolutePath == "/common/discovery/instance")
            {
                return (200, new Dictionary<string, object>
                {
                    ["tenant_discovery_endpoint"] = $"{authority}/{tenantId}/v2.0/.well-known/openid-configuration",
                    ["api-version"] = "1.1",
                    ["metadata"] = new[] { new { preferred_network = uri.Authority, preferred_cache = uri.Authority, aliases = new[] { uri.Authority } } }
                });
            }

            if (uri.AbsolutePath.EndsWith("/v2.0/.well-known/openid-configuration"))
            {
                // Only three fields are returned; a real OpenID configuration also carries
                // jwks_uri and the supported response types, among others.
                return (200, new
                {
                    token_endpoint = $"{authority}/{tenantId}/oauth2/v2.0/token",
                    authorization_endpoint = $"{authority}/{tenantId}/oauth2/v2.0/authorize",
                    issuer = $"{authority}/{tenantId}/v2.0"
                });
            }

            // grant_type and scope are never read, so any POST with the right client id and secret
            // gets a token, whereas Entra ID checks both.
            if (method == "POST" && uri.AbsolutePath == $"/{tenantId}/oauth2/v2.0/token")
            {
                var form = body.Split('&').Select(x => x.Split(new[] { '=' }, 2))
                    .ToDictionary(x => Uri.UnescapeDataString(x[0]), x => x.Length > 1 ? Uri.UnescapeDataString(x[1].Replace('+', ' ')) : "");
                if (!form.TryGetValue("client_id", out string id) || id != clientId || !form.TryGetValue("client_secret", out string secret) || secret != clientSecret)
                {
                    return (401, new { error = "invalid_client", error_description = "Invalid client or client secret.", error_codes = new[] { 7000215 } });
                }

                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                string token = Jose.JWT.Encode(new Dictionary<string, object>
                {
                    ["aud"] = "https://storage.azure.com",
                    ["iss"] = $"https://sts.windows.net/{tenantId}/",
                    ["iat"] = now,
                    ["nbf"] = now - 60,
                    ["exp"] = now + 3600,
                    ["tid"] = tenantId,
                    ["appid"] = clientId,
                    ["oid"] = clientId
                }, signingKey, Jose.JwsAlgorithm.HS256);
                return (200, new { token_type = "Bearer", expires_in = 3599, ext_expires_in = 3599, access_token = token });
            }

            return (404, new { error = "not_found" });
        }
    }
}
