// Shared by the stand-in servers in stubs/: listeners on this machine (TLS over TCP, or HttpListener)
// that hand each connection or request to the stand-in, and the minimal HTTP/1.1 reading and writing
// the TLS stand-ins need.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Stubs
{
    public static class StubServer
    {
        /// <summary>
        /// TLS 1.2 on 127.0.0.1:port with the server certificate; a client certificate is required when
        /// clientCertificateCheck is given. Each connection is answered on a pool thread.
        /// </summary>
        public static TcpListener StartTls(int port, X509Certificate2 certificate, RemoteCertificateValidationCallback clientCertificateCheck, Action<SslStream> answer)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        using (client)
                        using (var ssl = new SslStream(client.GetStream(), false, clientCertificateCheck))
                        {
                            try
                            {
                                ssl.AuthenticateAsServer(certificate, clientCertificateCheck != null, SslProtocols.Tls12, false);
                                answer(ssl);
                            }
                            catch (Exception ex)
                            {
                                Console.Error.WriteLine(ex.Message);
                            }
                        }
                    });
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        /// <summary>
        /// HttpListener on the prefix; requests are answered one after another.
        /// </summary>
        public static HttpListener StartHttp(string prefix, Action<HttpListenerContext> answer)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        answer(listener.GetContext());
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        /// <summary>
        /// Request line, headers and a Content-Length body of one HTTP/1.1 request.
        /// </summary>
        public static (string method, Uri uri, Dictionary<string, string> headers, string body) ReadHttpRequest(Stream stream)
        {
            var reader = new StreamReader(stream, Encoding.UTF8);
            string[] requestLine = reader.ReadLine().Split(' ');
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string line;
            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
            {
                int colon = line.IndexOf(':');
                headers[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
            }

            var body = new char[headers.TryGetValue("Content-Length", out string length) ? int.Parse(length) : 0];
            for (int read = 0; read < body.Length;)
            {
                read += reader.Read(body, read, body.Length - read);
            }

            string host = headers.TryGetValue("Host", out string hostHeader) ? hostHeader : "localhost";
            return (requestLine[0], new Uri("https://" + host + requestLine[1]), headers, new string(body));
        }

        public static void WriteHttpResponse(Stream stream, int status, string contentType, string content)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(content);
            byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {(HttpStatusCode)status}\r\nContent-Type: {contentType}\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }
}
