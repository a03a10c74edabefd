/*
 * Sends one text message over a TLS 1.2 connection authenticated with a client certificate and
 * returns the reply read back. The constructor only stores the certificate, host, port and
 * timeout. SendAndReceive then connects, authenticates through an SslStream that checks the server
 * with CertificateValidation, writes the message followed by END_OF_TEXT and reads the answer with
 * ReadMessage. Each stage's failure is rethrown as TLSSysLogException naming the host and port.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace dorleNor.Common.Library
{
	public class TLSSysLog
	{
		private readonly Logger logger = Logger.GetInstance(Config.Instance);
		private readonly string sysLogServer;
		private readonly int sysLogPort;
		private readonly int timeout;
		private readonly X509Certificate2 cert;
		/// <summary>
		/// Appended after every outgoing message as its terminator.
		/// </summary>
		private const string END_OF_TEXT = "\x3";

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

			System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
			logger.WriteInfo($"Użycie protokołu: {System.Net.ServicePointManager.SecurityProtocol}");

			TcpClient client;
			try
			{
				client = new TcpClient(sysLogServer, sysLogPort);
			}
			catch (Exception e)
			{
				throw new TLSSysLogException($"błąd podczas łączenia z '{sysLogServer}:{sysLogPort}': {e.Message}");
			}
			// Both socket timeouts are set in milliseconds right after connecting, before the TLS
			// handshake starts.
			client.SendTimeout = client.ReceiveTimeout = timeout;
			// With leaveInnerStreamOpen false, disposing the SslStream also closes the network
			// stream.
			using (SslStream sslStream = new SslStream(client.GetStream(), false,
				new RemoteCertificateValidationCallback(CertificateValidation), null))
			{
				X509Certificate2Collection certificatesToUse = new X509Certificate2Collection
				{
					new X509Certificate2(cert)
				};

				logger.WriteInfo("Dodano certyfikat TLS do komunikacji");

				logger.WriteInfo("Rozpoczęcie uwierzytelniania");
				try
				{
					// The server certificate is checked against sysLogServer as the target host,
					// and only TLS 1.2 is offered.
					sslStream.AuthenticateAsClient(sysLogServer, certificatesToUse, SslProtocols.Tls12, false);
				}
				catch (AuthenticationException e)
				{
					throw new TLSSysLogException($"błąd podczas łączenia z '{sysLogServer}:{sysLogPort}': {e.Message}");
				}
				catch (Exception e)
				{
					throw new TLSSysLogException($"błąd podczas łączenia z '{sysLogServer}:{sysLogPort}': {e}");
				}
				logger.WriteInfo("Zakończenie uwierzytelniania");

				logger.WriteInfo("Rozpoczęcie wysyłki");
				try
				{
					sslStream.Write(Encoding.UTF8.GetBytes(message + END_OF_TEXT));
					sslStream.Flush();
				}
				catch (Exception e)
				{
					throw new TLSSysLogException($"błąd wysyłki danych do '{sysLogServer}:{sysLogPort}': {e}");
				}
				logger.WriteInfo("Zakończenie wysyłki");

				logger.WriteInfo("Rozpoczęcie odbioru danych");
				try
				{
					var returnedMessage = ReadMessage(sslStream);

					logger.WriteInfo("Odebrano dane: " + returnedMessage);
					return returnedMessage;
				}
				catch (Exception e)
				{
					throw new TLSSysLogException($"błąd podczas odczytu danych z '{sysLogServer}:{sysLogPort}': {e}");
				}
			}
		}

		/// <summary>
		/// Accepts the server certificate only when there are no policy errors; because the method
		/// is virtual, a subclass can replace this rule.
		/// </summary>
		public virtual bool CertificateValidation(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors
									 sslPolicyErrors)
		{
			return sslPolicyErrors == SslPolicyErrors.None;
		}

		/// <summary>
		/// Only the bytes returned by one Read call, at most 2048, are decoded as UTF-8, and a
		/// connection closed by the peer gives an empty string.
		/// </summary>
		private string ReadMessage(SslStream sslStream)
		{
			byte[] buffer = new byte[2048];

			// received data into a stream
			int bytes = sslStream.Read(buffer, 0, buffer.Length);

			Decoder decoder = Encoding.UTF8.GetDecoder();
			char[] chars = new char[decoder.GetCharCount(buffer, 0, bytes)];
			decoder.GetChars(buffer, 0, bytes, chars, 0);

			return new string(chars);
		}
	}
}
