/*
 * Subclasses supply only the service name. Send builds each request from the shared User, Password
 * and Device properties, so these must be set before the first call. It serializes the body to XML
 * and deserializes the XML response into the requested type.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;

namespace Xerox.EIP
{
    /// <summary>
    /// Wspólna obsługa usług EIP urządzenia Xerox: żądania XML (XmlSerializer) na https://{Device}/webservices/{usługa}
    /// z uwierzytelnieniem Basic administratora. Błąd HTTP lub połączenia zgłaszany jest wyjątkiem WebException.
    /// </summary>
    public abstract class ServiceHelper
    {
        public string User { get; set; }

        public string Password { get; set; }

        public string Device { get; set; }

        protected abstract string ServiceName { get; }

        protected TResponse Send<TResponse>(string method, string query, object body) where TResponse : class
        {
            // The query is appended without a separator, so it must be empty or begin with "/" or
            // "?", as the subclasses pass it.
            var request = (HttpWebRequest)WebRequest.Create($"https://{Device}/webservices/{ServiceName}{query}");
            request.Method = method;
            request.Timeout = 30000;
            request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(User + ":" + Password));
            if (body != null)
            {
                request.ContentType = "text/xml; charset=utf-8";
                using (var stream = request.GetRequestStream())
                {
                    new XmlSerializer(body.GetType()).Serialize(stream, body);
                }
            }

            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            {
                // Passing string as TResponse means no body is expected: the response is opened
                // but never parsed, and null is returned.
                return typeof(TResponse) == typeof(string) ? null : (TResponse)new XmlSerializer(typeof(TResponse)).Deserialize(stream);
            }
        }
    }
}
