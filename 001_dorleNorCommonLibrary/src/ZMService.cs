/*
 * Obtains a P1 access token. A JWT of claims is built from the arguments and signed RS256 with the
 * WSS certificate, which also goes into the x5c header. It is then POSTed as a jwt-bearer grant
 * through ZMClient.Send together with the TLS certificate. Failure at any step returns false with
 * errorDesc set. On success, token and its local expiry time are filled.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Pobieranie tokenu dostępowego P1 (ZM): token JWT z oświadczeniami podpisany certyfikatem WSS (RS256)
    /// wysyłany z certyfikatem TLS jako JWT bearer (RFC 7523).
    /// </summary>
    internal static class ZMService
    {
        private const string DATE_PATTERN = "yyyy-MM-dd HH:mm:ss";
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        public static bool DownloadZMToken(string uri, byte[] tlsCertRaw, string tlsCertPassword, byte[] wssCertRaw, string wssCertPassword,
            string scope, string iss, string childOrganization, int exp, string userId, string con, string userRole, string purpose,
            string regon, string resCode1, string resCode5, string resCode7, int timeout, out string errorDesc, out string token, out string expirationTime)
        {
            // The outputs are set before the try, so every return path, the catch included, leaves
            // them defined: errorDesc null, token and expirationTime empty.
            errorDesc = null;
            token = expirationTime = string.Empty;
            try
            {
                var tlsCert = CertificateHelper.GetCert(tlsCertRaw, tlsCertPassword, ref errorDesc, true);
                // The WSS certificate is loaded only after the TLS one succeeded, so errorDesc
                // keeps the first GetCert failure. A null from either call ends with false.
                var wssCert = tlsCert == null ? null : CertificateHelper.GetCert(wssCertRaw, wssCertPassword, ref errorDesc, true);
                if (wssCert == null)
                {
                    return false;
                }

                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                // exp is in minutes: with now = 1000 and exp = 5, Iat is 1000 and Exp is 1300. Sub
                // falls back to iss. SubRole keeps only the name:value pairs whose value passes
                // Utils.HasValue; for example, only con = A and regon = B give ["con:A",
                // "regon:B"].
                var claims = new ZMToken
                {
                    Aud = scope,
                    Iss = iss,
                    Sub = Utils.HasValue(childOrganization, true) ? childOrganization : iss,
                    UserId = userId,
                    UserRole = userRole,
                    Purpose = Utils.HasValue(purpose, true) ? purpose : null,
                    Iat = (int)now,
                    Exp = (int)(now + exp * 60),
                    Jti = Guid.NewGuid().ToString(),
                    SubRole = new[] { ("con", con), ("regon", regon), ("resCode1", resCode1), ("resCode5", resCode5), ("resCode7", resCode7) }
                        .Where(x => Utils.HasValue(x.Item2, true)).Select(x => $"{x.Item1}:{x.Item2}").ToArray()
                };
                // NullValueHandling.Ignore drops claims left null, such as Purpose when none was
                // given, instead of sending them as null.
                string payload = JsonConvert.SerializeObject(claims, new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                    NullValueHandling = NullValueHandling.Ignore
                });
                logger.WriteInfo("Oświadczenia tokenu: " + payload);

                string assertion = Jose.JWT.Encode(payload, wssCert.GetRSAPrivateKey(), Jose.JwsAlgorithm.RS256,
                    new System.Collections.Generic.Dictionary<string, object> { { "x5c", new[] { Convert.ToBase64String(wssCert.RawData) } } });

                // Only grant_type is escaped. A compact JWT consists of base64url characters and
                // dots, which are valid in a form body as they are.
                var response = ZMClient.Send(uri, "POST",
                    "grant_type=" + Uri.EscapeDataString("urn:ietf:params:oauth:grant-type:jwt-bearer") + "&assertion=" + assertion,
                    "application/x-www-form-urlencoded", "application/json", null, null, tlsCert, null, timeout);

                var tokenResponse = response.Content == null ? null
                    : JsonConvert.DeserializeObject<ZMTokenResponse>(Encoding.UTF8.GetString(response.Content));
                // The server's own error object is checked first, so its severity, diagnostics and
                // location take precedence over response.Error.
                if (tokenResponse?.Error != null)
                {
                    errorDesc = $"{tokenResponse.Error.Severity}: {tokenResponse.Error.Diagnostics} ({tokenResponse.Error.Location})";
                    return false;
                }

                if (response.Error != null || !Utils.HasValue(tokenResponse?.AccessToken, true))
                {
                    errorDesc = response.Error ?? "Serwer nie zwrócił tokenu.";
                    return false;
                }

                token = tokenResponse.AccessToken;
                var issued = JsonConvert.DeserializeObject<ZMToken>(Jose.JWT.Payload(token));
                // Expiry comes from the issued token's exp, read without verifying its signature,
                // and falls back to the requested Exp. It is shown in local time as yyyy-MM-dd
                // HH:mm:ss.
                expirationTime = DateTimeOffset.FromUnixTimeSeconds(issued.Exp ?? claims.Exp.Value).LocalDateTime.ToString(DATE_PATTERN);
                return true;
            }
            catch (Exception ex)
            {
                errorDesc = "Wystąpił błąd podczas pobierania tokenu: " + ex.Message;
            }

            return false;
        }
    }
}
