/*
 * Builds a SOAP 1.1 envelope from a request's message contract by reflection. It signs the
 * envelope with the certificate through EnvelopeHelper.Sign and posts it with the request's action
 * name through EnvelopeHelper.Send over TLS 1.2. The raw response text is returned.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Wywołanie usługi Profilu Zaufanego: koperta SOAP 1.1 z żądania (kontrakt wiadomości), podpisana certyfikatem
    /// jako WS-Security (EnvelopeHelper), wysłana z akcją żądania.
    /// </summary>
    internal static class PZCallerHelper
    {
        private const int TIMEOUT = 60000;
        /// <summary>
        /// Used both as the wsu:Id on soapenv:Body and as the id handed to EnvelopeHelper.Sign, so
        /// the two always agree.
        /// </summary>
        private const string BODY_ID = "PZBody";

        /// <summary>
        /// Zwraca treść odpowiedzi, także błędu SOAP (faultstring); brak odpowiedzi zgłasza SpecialException.
        /// </summary>
        public static string InvokeService(string url, IPZReference request, X509Certificate2 certificate)
        {
            string envelope = EnvelopeHelper.Sign(BuildEnvelope(request), certificate, BODY_ID, null, 5);
            string errorDesc = null, response = null;
            // A response is returned when Send reports success, or when Send failed but left a
            // response that Utils.HasValue accepts, such as a fault body. Only when both fail is
            // errorDesc thrown.
            if (EnvelopeHelper.Send(envelope, request.GetActionName(), SoapVersion.Soap11, null, url, TIMEOUT, SecurityProtocolType.Tls12, false, false, ref errorDesc, ref response)
                || Utils.HasValue(response, true))
            {
                return response;
            }

            throw new SpecialException(errorDesc);
        }

        private static string BuildEnvelope(IPZReference request)
        {
            var type = request.GetType();
            // The PZReferences subclasses carry no MessageContract of their own (inherit is
            // false), so this loop climbs to the base contract class. The request type or one of
            // its ancestors must carry the attribute.
            while (type.GetCustomAttribute<MessageContractAttribute>(false) == null)
            {
                type = type.BaseType;
            }

            var contract = type.GetCustomAttribute<MessageContractAttribute>(false);
            var body = new StringBuilder($"<w:{contract.WrapperName} xmlns:w=\"{contract.WrapperNamespace}\">");
            // GetFields reads only public fields, and OrderBy on Order gives the wire order. For
            // example, a multi-sign GetSignedDocument with requestUrl "u", requestWideId 3, and
            // null authSubject and extra yields
            // <requestUrl>u</requestUrl><requestWideId>3</requestWideId>.
            foreach (var field in type.GetFields().Where(x => x.GetCustomAttribute<MessageBodyMemberAttribute>() != null)
                .OrderBy(x => x.GetCustomAttribute<MessageBodyMemberAttribute>().Order))
            {
                object value = field.GetValue(request);
                if (value is Array items)
                {
                    foreach (var item in items)
                    {
                        body.Append($"<{field.Name}>{SecurityElement.Escape(item?.ToString())}</{field.Name}>");
                    }
                }
                else if (value != null)
                {
                    body.Append($"<{field.Name}>{SecurityElement.Escape(value.ToString())}</{field.Name}>");
                }
            }

            body.Append($"</w:{contract.WrapperName}>");
            return "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" "
                + "xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">"
                + $"<soapenv:Header/><soapenv:Body wsu:Id=\"{BODY_ID}\">{body}</soapenv:Body></soapenv:Envelope>";
        }
    }
}
