// Stand-in for the part of HP's OXPd SDK that HPService calls: service discovery and the UI
// configuration service (top-level buttons). It makes real HTTPS calls to the device
// (JSON, Basic authentication as "admin"): GET /oxpd/discovery, GET {ui}/profile,
// POST {ui}/buttons, DELETE {ui}/buttons/{id}. The address may carry its own port ("host:port").
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using OXPd.Domain.ServiceDiscovery;
using OXPd.Service.UIConfiguration;

namespace OXPd.Common
{
    public enum Binding
    {
        GET,
        POST
    }

    public class LocalizedString
    {
        public string code { get; set; }

        public string value { get; set; }
    }

    public class WebResource
    {
        public Binding binding { get; set; }

        public string uri { get; set; }
    }

    public class BrowserTarget
    {
        public string initialPostQueryFormatString { get; set; }

        public WebResource webApplication { get; set; }
    }
}

namespace OXPd.Domain.ServiceDiscovery
{
    /// <summary>
    /// The device's base address and the paths of its OXPd services by name.
    /// </summary>
    public class OXPdDiscoveryTree
    {
        public string BaseUri { get; set; }

        public Dictionary<string, string> Services { get; set; }
    }
}

namespace OXPd.Helpers
{
    public static class DiscoveryTreeTranslator
    {
        public static OXPdDiscoveryTree GetOXPdDiscoveryTree(string address, int port, bool secure)
        {
            string baseUri = (secure ? "https://" : "http://") + (address.Contains(":") ? address : address + ":" + port);
            var tree = JsonConvert.DeserializeObject<OXPdDiscoveryTree>(Http.Send("GET", baseUri + "/oxpd/discovery", null, null));
            tree.BaseUri = baseUri;
            return tree;
        }
    }

    public static class Http
    {
        public static string Send(string method, string uri, string password, object body)
        {
            var request = WebRequest.Create(uri);
            request.Method = method;
            request.Timeout = 30000;
            if (password != null)
            {
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:" + password));
            }

            if (body != null)
            {
                request.ContentType = "application/json";
                byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }

            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

namespace OXPd.Service.UIConfiguration
{
    public class UIProfile
    {
        public double buttonIconWidth { get; set; }

        public double buttonIconHeight { get; set; }
    }

    public class TopLevelButtonRecord
    {
        public string id { get; set; }

        public Common.LocalizedString[] title { get; set; }

        public Common.LocalizedString[] description { get; set; }

        public Common.BrowserTarget browserTarget { get; set; }

        public int requestedPosition { get; set; }

        public byte[] icon { get; set; }
    }

    public interface IUIConfigurationProxy
    {
        UIProfile GetUIProfile();

        void RegisterTopLevelButton(TopLevelButtonRecord record);

        void UnregisterTopLevelButton(string id);
    }

    public class UIConfigurationProxyFactory
    {
        public IUIConfigurationProxy CreateProxy(OXPdDiscoveryTree tree, string address, string password)
        {
            return new UIConfigurationProxy(tree.BaseUri + tree.Services["UIConfiguration"], password);
        }

        private class UIConfigurationProxy : IUIConfigurationProxy
        {
            private readonly string uri;
            private readonly string password;

            public UIConfigurationProxy(string uri, string password)
            {
                this.uri = uri;
                this.password = password;
            }

            public UIProfile GetUIProfile() => JsonConvert.DeserializeObject<UIProfile>(Helpers.Http.Send("GET", uri + "/profile", password, null));

            public void RegisterTopLevelButton(TopLevelButtonRecord record) => Helpers.Http.Send("POST", uri + "/buttons", password, record);

            public void UnregisterTopLevelButton(string id) => Helpers.Http.Send("DELETE", uri + "/buttons/" + Uri.EscapeDataString(id), password, null);
        }
    }
}
