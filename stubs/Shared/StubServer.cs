// Shared by the stand-in servers in stubs/: listeners on this machine (TLS over TCP, or HttpListener)
// that hand each connection or request to the stand-in, and the minimal HTTP/1.1 reading and writing
// the TLS stand-ins need.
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
                    HttpListenerContext context = null;
                    try
                    {
                        context = listener.GetContext();
                        answer(context);
                    }
                    catch (Exception ex) when (listener.IsListening && context != null)
                    {
                        Console.Error.WriteLine(ex.Message);
                        context.Response.StatusCode = 500;
                        context.Response.Close();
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
            var head = new List<byte>();
            for (int b; !(head.Count >= 4 && head[head.Count - 1] == '\n' && head[head.Count - 3] == '\n') && (b = stream.ReadByte()) >= 0;)
            {
                head.Add((byte)b);
            }

            string[] lines = Encoding.UTF8.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] requestLine = lines[0].Split(' ');
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                headers[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
            }

            // A chunked body, which HTTP/1.1 clients may send without Content-Length, is read as
            // empty here.
            var body = new byte[headers.TryGetValue("Content-Length", out string length) ? int.Parse(length) : 0];
            int read = 0;
            for (int count; read < body.Length && (count = stream.Read(body, read, body.Length - read)) > 0;)
            {
                read += count;
            }

            string host = headers.TryGetValue("Host", out string hostHeader) ? hostHeader : "localhost";
            return (requestLine[0], new Uri("https://" + host + requestLine[1]), headers, Encoding.UTF8.GetString(body, 0, read));
        }

        public static void WriteHttpResponse(Stream stream, int status, string contentType, string content)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(content);
            // One request is answered per connection, and the response says so with Connection:
            // close, where an HTTP/1.1 server would keep the connection open for further requests
            // by default.
            byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {(HttpStatusCode)status}\r\nContent-Type: {contentType}\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }
}
