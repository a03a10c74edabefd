/*
 * Sends one text message over a TLS 1.2 connection that presents a client certificate, and returns
 * the server's reply. The constructor only stores the certificate, host, port and timeout. Each
 * SendAndReceive call opens a new TCP connection, authenticates, writes the message followed by an
 * end-of-text character, then reads the answer. Each failure in connecting, handshaking, writing
 * or reading is rethrown as TLSSysLogException with the host and port in its text. The server
 * certificate is judged by the overridable CertificateValidation callback.
 */
#region Using Directives

using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

# endregion

namespace dorleNor.Common.Library
{
    public class TLSSysLog 
    {
        private readonly Logger logger = Logger.GetInstance(Config.Instance);

        private readonly string sysLogServer;
        private readonly int sysLogPort;
        private readonly int timeout;
        /// <summary>
        /// Appended to every outgoing message as its terminator.
        /// </summary>
        private const string END_OF_TEXT = "\u0003";
        private readonly X509Certificate2 cert;

        public TLSSysLog(X509Certificate2 cert, string sysLogServer, int sysLogPort, int timeout)
        {
            this.cert = cert;
            this.sysLogServer = sysLogServer;
            this.sysLogPort = sysLogPort;
            this.timeout = timeout;
        }

        public string SendAndReceive(string message)
        {
            logger.WriteInfo("Rozpoczęcie wysyłki");

            // This sets a process-wide default, which is not what the SslStream below uses; the
            // handshake protocol is chosen explicitly in AuthenticateAsClient.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            logger.WriteInfo(string.Format("Użycie protokołu: {0}", ServicePointManager.SecurityProtocol));

            TcpClient client;
            try {
                client = new TcpClient(sysLogServer, sysLogPort);
            }
            catch (Exception ex) {
                throw new TLSSysLogException(string.Format("błąd podczas łączenia z '{0}:{1}': {2}", sysLogServer, sysLogPort, ex.Message));
            }
            // The values are in milliseconds and bound each socket send and receive made through
            // the stream.
            client.SendTimeout = client.ReceiveTimeout = timeout;

            // Passing false means disposing the SslStream also closes the underlying network
            // stream.
            using (SslStream sslStream = new SslStream(client.GetStream(), false, CertificateValidation, null)) {
                X509CertificateCollection certs = new X509CertificateCollection {new X509Certificate2(cert)};
                logger.WriteInfo("Dodano certyfikat TLS do komunikacji");

                logger.WriteInfo("Rozpoczęcie uwierzytelniania");
                try {
                    // The server certificate must match the host name, and revocation is not
                    // checked.
                    sslStream.AuthenticateAsClient(sysLogServer, certs, SslProtocols.Tls12, false);
                }
                catch(AuthenticationException ex) {
                    // Authentication errors report only the exception message, while other errors
                    // report the full exception text.
                    throw new TLSSysLogException(string.Format("błąd podczas łączenia z '{0}:{1}': {2}", sysLogServer, sysLogPort, ex.Message));
                }
                catch(Exception ex) {
                    throw new TLSSysLogException(string.Format("błąd podczas łączenia z '{0}:{1}': {2}", sysLogServer, sysLogPort, ex));
                }
                logger.WriteInfo("Zakończenie uwierzytelniania");

                logger.WriteInfo("Rozpoczęcie wysyłki");
                try {
                    sslStream.Write(Encoding.UTF8.GetBytes(message + TLSSysLog.END_OF_TEXT));
                    sslStream.Flush();
                }
                catch (Exception ex) {
                    throw new TLSSysLogException(string.Format("błąd wysyłki danych do '{0}:{1}': {2}", sysLogServer, sysLogPort, ex));
                }
               
                logger.WriteInfo("Zakończenie wysyłki");

                logger.WriteInfo("Rozpoczęcie odbioru danych");
                try {
                    string recdata = ReadMessage(sslStream);
                    logger.WriteInfo("Odebrano dane: " + recdata);
                    return recdata;
                }
                catch (Exception ex) {
                    throw new TLSSysLogException(string.Format("błąd podczas odczytu danych z '{0}:{1}': {2}", sysLogServer, sysLogPort, ex));
                }
            }
        }

        /// <summary>
        /// Weryfikacja certyfikatu serwera
        /// </summary>
        public virtual bool CertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // This accepts the server only when the name, chain and presence checks all passed,
            // and subclasses may override it.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        private String ReadMessage(SslStream sslStream)
        {
            byte[] buffer = new byte[2048];
            // A single Read delivers at most 2048 bytes, and a count of zero yields an empty
            // string.
            int bytes = sslStream.Read(buffer, 0, buffer.Length);

            Decoder decoder = Encoding.UTF8.GetDecoder();
            char[] chars = new char[decoder.GetCharCount(buffer, 0, bytes)];
            decoder.GetChars(buffer, 0, bytes, chars, 0);
            return new string(chars);
        }
    }
}
