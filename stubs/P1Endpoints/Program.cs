// Stand-ins for two P1 servers that ExportP1 and ExportP1EDM talk to, both over TLS on this machine
// with a required client certificate:
//   token  - an HTTPS token server: takes a JWT bearer assertion (RFC 7523), checks its RS256
//            signature against the x5c certificate and its claims, and answers {"AccessToken":...}
//            or {"Error":{ZMError}} (401 for a bad signature, 422 for bad claims);
//   syslog - a TLS syslog receiver: reads one message up to the END OF TEXT byte and answers
//            "ACK <bytes received>".
// Usage: P1Endpoints.exe token|syslog <port> <server P12 file> <password>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace P1Endpoints
{
    public static class Program
    {
        private static readonly byte[] tokenKey = Guid.NewGuid().ToByteArray();

        public static void Main(string[] args)
        {
            var certificate = new X509Certificate2(args[2], args[3], X509KeyStorageFlags.Exportable);
            Start(int.Parse(args[1]), certificate, args[0] == "token" ? (Action<Stream>)AnswerToken : AnswerSysLog);
            Console.WriteLine($"{args[0]} listening on port {args[1]}");
            Thread.Sleep(Timeout.Infinite);
        }

        public static TcpListener StartTokenServer(int port, X509Certificate2 certificate) => Start(port, certificate, AnswerToken);

        public static TcpListener StartSysLogReceiver(int port, X509Certificate2 certificate) => Start(port, certificate, AnswerSysLog);

        private static TcpListener Start(int port, X509Certificate2 certificate, Action<Stream> answer)
        {
            // A client certificate passes if it is present and not yet expired; unlike a usual
            // mutual-TLS server, its chain, issuer and start date are not checked.
            return Stubs.StubServer.StartTls(port, certificate,
                (sender, clientCertificate, chain, errors) => clientCertificate != null && DateTime.Now < new X509Certificate2(clientCertificate).NotAfter,
                answer);
        }

        private static void AnswerSysLog(Stream stream)
        {
            var message = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != 3)
            {
                message.Add((byte)b);
            }

            Console.WriteLine("syslog: " + Encoding.UTF8.GetString(message.ToArray()));
            byte[] answer = Encoding.UTF8.GetBytes("ACK " + message.Count);
            stream.Write(answer, 0, answer.Length);
            stream.Flush();
        }

        private static void AnswerToken(Stream stream)
        {
            var form = Stubs.StubServer.ReadHttpRequest(stream).body.Split('&').Select(x => x.Split(new[] { '=' }, 2))
                .ToDictionary(x => Uri.UnescapeDataString(x[0]), x => x.Length > 1 ? Uri.UnescapeDataString(x[1]) : "");
            var (status, answer) = IssueToken(form);
            Stubs.StubServer.WriteHttpResponse(stream, status, "application/json", answer);
        }

        private static (int status, string answer) IssueToken(Dictionary<string, string> form)
        {
            if (!form.TryGetValue("grant_type", out string grantType) || grantType != "urn:ietf:params:oauth:grant-type:jwt-bearer"
                || !form.TryGetValue("assertion", out string assertion))
            {
                return Error(422, "Żądanie nie zawiera asercji JWT bearer.", "grant_type");
            }

            JObject claims;
            try
            {
                var header = Jose.JWT.Headers(assertion);
                var signer = new X509Certificate2(Convert.FromBase64String(((Newtonsoft.Json.Linq.JArray)JToken.FromObject(header["x5c"]))[0].ToString()));
                claims = JObject.Parse(Jose.JWT.Decode(assertion, signer.GetRSAPublicKey(), Jose.JwsAlgorithm.RS256));
            }
            catch (Exception ex)
            {
                return Error(401, "Sygnatura tokenu jest niepoprawna: " + ex.Message, "assertion");
            }

            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // These claims only have to be non-empty: aud is not compared with this server's
            // identity, as RFC 7523 requires, and iss and sub are not checked against known
            // clients.
            foreach (var claim in new[] { "aud", "iss", "sub", "user_id", "user_role", "jti" })
            {
                if (string.IsNullOrEmpty((string)claims[claim]))
                {
                    return Error(422, $"Brak oświadczenia '{claim}'.", claim);
                }
            }

            long iat = (long?)claims["iat"] ?? 0, exp = (long?)claims["exp"] ?? 0;
            if (exp <= now || exp - iat > 3600 || iat > now + 60)
            {
                return Error(422, "Nieprawidłowy okres ważności tokenu (iat/exp).", "exp");
            }

            string accessToken = Jose.JWT.Encode(new Dictionary<string, object>
            {
                { "sub", (string)claims["user_id"] },
                { "aud", (string)claims["aud"] },
                { "org", (string)claims["sub"] },
                { "exp", exp }
            }, tokenKey, Jose.JwsAlgorithm.HS256);
            return (200, JsonConvert.SerializeObject(new { AccessToken = accessToken }));
        }

        private static (int, string) Error(int status, string diagnostics, string location)
        {
            return (status, JsonConvert.SerializeObject(new { Error = new { Severity = "error", Diagnostics = diagnostics, Location = location } }));
        }
    }
}
