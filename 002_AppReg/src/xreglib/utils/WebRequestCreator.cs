using System;
using System.Net;

namespace xreglib.utils
{
    /// <summary>
    /// Tworzy żądania HTTP do urządzenia, które ma zwykle certyfikat samopodpisany: certyfikat serwera jest przyjmowany.
    /// </summary>
    public class WebRequestCreator : IWebRequestCreate
    {
        public WebRequest Create(Uri uri)
        {
            var request = WebRequest.CreateHttp(uri);
            request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            return request;
        }
    }
}
