// Stand-in for the ELDATIA medicine pack verification service (SinglePack and MixedBulk SOAP services)
// that ELDATIASinglePackService and ELDATIAMixedBulkService call: SOAP 1.1 over TLS on this machine
// with a required, currently valid client certificate. It checks the header's credentials, keeps
// each pack's state by product code and serial number (packs given at start, all active), answers
// G110 verify, G120 dispense, G121 undo dispense, G130 destroy, G150 sample and G151 undo sample
// by that state with the register's return codes, and keeps G195 bulk submissions (each item done
// as its single-pack operation) so that G196 gives their results.
// Usage: ELDATIAEndpoint.exe <port> <server P12 file> <password> <clientId> <userId> <user password>
//        <product code>/<batch>/<expiry YYMMDD>/<serial number> ...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using dorleNor.Common.Library.ELDATIA;
using MB = dorleNor.Common.Library.ELDATIA.MixedBulkServices;
using SP = dorleNor.Common.Library.ELDATIA.SinglePackServices;

namespace ELDATIAEndpoint
{
    public class Register
    {
        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        private readonly string clientId, userId, password;
        private readonly TcpListener listener;

        /// <summary>
        /// Packs by "product code/serial number": batch, expiry date, reason of an inactive state
        /// (null while active) and the ClientTrxId of the operation that set it.
        /// </summary>
        private readonly Dictionary<string, Pack> packs = new Dictionary<string, Pack>();

        /// <summary>
        /// Results of submitted bulk transactions by their NMVSTrxId.
        /// </summary>
        private readonly Dictionary<string, MB.ResponseMixedSingle_Type[]> bulks = new Dictionary<string, MB.ResponseMixedSingle_Type[]>();

        private class Pack
        {
            public string Batch, ExpDate, Reason, TrxId;
        }

        public static void Main(string[] args)
        {
            new Register(int.Parse(args[0]), new X509Certificate2(args[1], args[2]), args[3], args[4], args[5], args.Skip(6));
            Console.WriteLine($"ELDATIA stand-in listening on https://localhost:{args[0]}/");
            Thread.Sleep(Timeout.Infinite);
        }

        public Register(int port, X509Certificate2 certificate, string clientId, string userId, string password, IEnumerable<string> packs)
        {
            this.clientId = clientId;
            this.userId = userId;
            this.password = password;
            foreach (string[] pack in packs.Select(x => x.Split('/')))
            {
                this.packs[pack[0] + "/" + pack[3]] = new Pack { Batch = pack[1], ExpDate = pack[2] };
            }

            listener = Stubs.StubServer.StartTls(port, certificate,
                (sender, clientCertificate, chain, errors) => clientCertificate != null && DateTime.Now < new X509Certificate2(clientCertificate).NotAfter, Serve);
        }

        public void Stop() => listener.Stop();

        private void Serve(SslStream ssl)
        {
            var (_, _, headers, body) = Stubs.StubServer.ReadHttpRequest(ssl);
            string operation = headers["SOAPAction"].Trim('"').Substring(3, 4);
            var envelope = new XmlDocument();
            envelope.LoadXml(body);
            var element = (XmlElement)envelope.GetElementsByTagName("Body", Soap)[0].SelectSingleNode("*");
            object request = new XmlSerializer(Type(operation + "Request"), new XmlRootAttribute(element.LocalName) { Namespace = element.NamespaceURI })
                .Deserialize(new XmlNodeReader(element));
            object response;
            lock (packs)
            {
                response = operation == "G195" ? Submit((MB.G195Request)request) : operation == "G196" ? Results((MB.G196Request)request) : Single(operation, request);
            }

            var output = new StringWriter();
            new XmlSerializer(response.GetType(), new XmlRootAttribute(response.GetType().Name) { Namespace = element.NamespaceURI })
                .Serialize(XmlWriter.Create(output, new XmlWriterSettings { OmitXmlDeclaration = true }), response);
            Stubs.StubServer.WriteHttpResponse(ssl, 200, "text/xml; charset=utf-8", $"<s:Envelope xmlns:s=\"{Soap}\"><s:Body>{output}</s:Body></s:Envelope>");
        }

        private static Type Type(string name)
        {
            return typeof(Namespaces).Assembly.GetType((name.StartsWith("G19") ? typeof(MB.G195Request) : typeof(SP.G161Request)).Namespace + "." + name, true);
        }

        private bool Authorized(RequestHeaderData_Type header)
        {
            return header?.Auth != null && header.Auth.ClientLoginId == clientId && header.Auth.UserId == userId && header.Auth.Password == password;
        }

        /// <summary>
        /// The single-pack operation on the pack's state: its return code, description and the pack (null when unknown).
        /// </summary>
        private (string code, string desc, Pack pack) Apply(string operation, string product, BaseBatch_Type batch, string serialNumber, string trxId, string refTrxId)
        {
            if (!packs.TryGetValue(product + "/" + serialNumber, out Pack pack) || pack.Batch != batch?.Id || pack.ExpDate != batch?.ExpDate)
            {
                return ("NMVS_NC_PCK_01", $"Nieznane opakowanie: {product}, {serialNumber}.", null);
            }

            switch (operation)
            {
                case "G120":
                case "G130":
                case "G150":
                    if (pack.Reason != null)
                    {
                        return ("NMVS_NC_PCK_22", $"Opakowanie jest nieaktywne ({pack.Reason}).", pack);
                    }

                    pack.Reason = operation == "G120" ? "SUPPLIED" : operation == "G130" ? "DESTROYED" : "SAMPLE";
                    pack.TrxId = trxId;
                    break;
                case "G121":
                case "G151":
                    // An undo here succeeds at any later time, as long as the pack's reason and
                    // ClientTrxId match. The register allows a reversal only within a limited
                    // period after the original operation, and this stub keeps no times.
                    if (pack.Reason != (operation == "G121" ? "SUPPLIED" : "SAMPLE") || pack.TrxId != refTrxId)
                    {
                        return ("NMVS_NC_PCK_19", $"Nie można wycofać operacji {refTrxId}.", pack);
                    }

                    pack.Reason = null;
                    pack.TrxId = null;
                    break;
            }

            return ("NMVS_SUCCESS", null, pack);
        }

        private object Single(string operation, object request)
        {
            (RequestHeaderData_Type header, SP.RequestData_Type data, string refTrxId) = request is SP.I3_UndoSinglePack_Type undo
                ? (undo.Header, undo.Body, undo.Body?.RefClientTrxId)
                : (((SP.I1_SinglePack_Type)request).Header, ((SP.I1_SinglePack_Type)request).Body, (string)null);
            var (code, desc, pack) = Authorized(header)
                ? Apply(operation, data?.Product?.ProductCode?.Value, data?.Product?.Batch, data?.Pack?.sn, header.Transaction?.ClientTrxId, refTrxId)
                : ("NMVS_FE_AU_01", "Nieprawidłowe dane uwierzytelniające.", null);
            var response = (SP.O1_SinglePack_Type)Activator.CreateInstance(Type(operation + "Response"));
            response.Header = new SP.Header_Type { Transaction = Transaction(header) };
            response.Body = new SP.ResponseData_Type
            {
                ReturnCode = new SP.ReturnCode_Type { code = Parse<SP.CatalogReturnCode_Type>(code), desc = desc },
                Pack = pack == null ? null : new SP.ResponsePack_Type { sn = data.Pack.sn, state = Parse<SP.CatalogState_Type>(pack.Reason == null ? "ACTIVE" : "INACTIVE"), Reason = pack.Reason == null ? null : new[] { Parse<SP.CatalogStateReason_Type>(pack.Reason) } },
                Product = pack == null ? null : new SP.ResponseProduct_Type { IntermarketFlag = false, IntermarketFlagSpecified = true }
            };
            return response;
        }

        private MB.G195Response Submit(MB.G195Request request)
        {
            var response = new MB.G195Response { Header = new MB.Header_Type { Transaction = Transaction(request.Header) } };
            if (!Authorized(request.Header))
            {
                response.Body = new MB.ResponseBulkData_Type { ReturnCode = new MB.ReturnCode_Type { code = MB.CatalogReturnCode_Type.NMVS_FE_AU_01, desc = "Nieprawidłowe dane uwierzytelniające." } };
                return response;
            }

            // Each item is applied as soon as the submission arrives, and its results are stored
            // under the new NMVSTrxId. So G196 never finds a bulk that is still being processed,
            // unlike the register, which works through bulk submissions asynchronously.
            bulks[response.Header.Transaction.NMVSTrxId] = (request.Body?.TrxList ?? new MB.RequestMixedBulkData_TypeTrxItem[0]).Select(x => x.Item).Select(item =>
            {
                var (code, desc, pack) = Apply(item.reqType.ToString(), item.Product?.ProductCode?.Value, item.Product?.Batch, item.Pack?.sn, item.Transaction?.ClientTrxId, null);
                return new MB.ResponseMixedSingle_Type
                {
                    reqType = item.reqType,
                    Transaction = new ResponseTransactionHeaderData_Type { ClientTrxId = item.Transaction?.ClientTrxId, NMVSTrxId = Guid.NewGuid().ToString() },
                    Product = new MB.ResponseProduct_Type { ProductCode = item.Product?.ProductCode, Batch = item.Product?.Batch, IntermarketFlag = false, IntermarketFlagSpecified = true },
                    Pack = new MB.ResponsePack_Type
                    {
                        sn = item.Pack?.sn,
                        state = Parse<MB.CatalogState_Type>(pack == null ? "UNKNOWN" : pack.Reason == null ? "ACTIVE" : "INACTIVE"),
                        Reason = pack?.Reason == null ? null : new[] { Parse<MB.CatalogStateReason_Type>(pack.Reason) },
                        ReturnCode = new MB.ReturnCode_Type { code = Parse<MB.CatalogReturnCode_Type>(code), desc = desc }
                    }
                };
            }).ToArray();
            response.Body = new MB.ResponseBulkData_Type { ReturnCode = new MB.ReturnCode_Type { code = MB.CatalogReturnCode_Type.NMVS_SUCCESS, desc = null } };
            return response;
        }

        private MB.G196Response Results(MB.G196Request request)
        {
            string id = request.Body?.RefNMVSTrxId ?? "";
            var (code, desc) = !Authorized(request.Header) ? ("NMVS_FE_AU_01", "Nieprawidłowe dane uwierzytelniające.")
                : bulks.ContainsKey(id) ? ("NMVS_SUCCESS", null) : ("NMVS_FE_TX_01", $"Nieznana transakcja: {id}.");
            return new MB.G196Response
            {
                Header = new MB.Header_Type { Transaction = Transaction(request.Header) },
                Body = new MB.ResponseResultMixedBulkData_Type
                {
                    TrxList = code == "NMVS_SUCCESS" ? bulks[id] : null,
                    ReturnCode = new MB.ReturnCode_Type { code = Parse<MB.CatalogReturnCode_Type>(code), desc = desc }
                }
            };
        }

        private static ResponseTransactionHeaderData_Type Transaction(RequestHeaderData_Type header)
        {
            return new ResponseTransactionHeaderData_Type { ClientTrxId = header?.Transaction?.ClientTrxId, NMVSTrxId = Guid.NewGuid().ToString() };
        }

        private static T Parse<T>(string value) => (T)Enum.Parse(typeof(T), value);
    }
}
