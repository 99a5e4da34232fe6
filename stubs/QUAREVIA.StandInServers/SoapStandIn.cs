// Stand-in for the trading platform's SmartClient and AuthService web services: one HttpListener on 127.0.0.1 that answers
// the discovery document (GET, as SoapHttpClientProtocol.Discover() asks for it) and the SOAP 1.1 document/literal calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace QUAREVIA.StandInServers
{
    /// <summary>
    /// A web service of the stand-in: computes the result of a call (null for a void method).
    /// </summary>
    public interface ISoapService
    {
        string Namespace { get; }
        string BindingName { get; }
        object Call(string method, SoapRequest request);
    }

    public sealed class SoapStandIn : IDisposable
    {
        public const string AuthServicePath = "/AuthService.asmx";
        public const string SmartClientPath = "/SmartClient.asmx";

        private static readonly XNamespace _soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly ConcurrentDictionary<Tuple<Type, string, string>, XmlSerializer> _serializers =
            new ConcurrentDictionary<Tuple<Type, string, string>, XmlSerializer>();

        private HttpListener _listener = new HttpListener();
        private int _port;

        /// <summary>
        /// The web services on the given port; a port 0 is a free port, another one if it is taken before it is bound.
        /// </summary>
        public SoapStandIn(int port, IList<ListedTrader> traders, StandInSettings settings)
        {
            _port = port;
            AuthService = new AuthServiceStandIn(traders, settings);
            SmartClient = new SmartClientStandIn(traders, settings, () => AuthServiceUrl);
        }

        public AuthServiceStandIn AuthService { get; private set; }
        public SmartClientStandIn SmartClient { get; private set; }
        public string AuthServiceUrl { get { return BaseUrl + AuthServicePath; } }
        public string SmartClientUrl { get { return BaseUrl + SmartClientPath; } }
        private string BaseUrl { get { return "http://127.0.0.1:" + _port.ToString(CultureInfo.InvariantCulture); } }

        public void Start()
        {
            bool freePort = _port == 0;
            while (true)
            {
                if (freePort)
                {
                    _port = StandInHost.FreePort();
                }
                _listener.Prefixes.Add(BaseUrl + "/");
                try
                {
                    _listener.Start();
                    break;
                }
                catch (SocketException) when (freePort)
                {
                    _listener = new HttpListener();
                }
            }
            new Thread(listen) { IsBackground = true, Name = "SOAP stand-in" }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }
                ThreadPool.QueueUserWorkItem(state => serve(context));
            }
        }

        private void serve(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            ISoapService service = string.Equals(path, AuthServicePath, StringComparison.OrdinalIgnoreCase) ? AuthService
                : string.Equals(path, SmartClientPath, StringComparison.OrdinalIgnoreCase) ? (ISoapService)SmartClient : null;
            try
            {
                if (service == null)
                    write(context, HttpStatusCode.NotFound, new XDocument(new XElement("error", "No service at " + path)));
                else if (context.Request.HttpMethod == "GET")
                    write(context, HttpStatusCode.OK, discoveryDocument(service, BaseUrl + path));
                else
                    write(context, HttpStatusCode.OK, answer(service, XDocument.Load(context.Request.InputStream)));
            }
            catch (Exception ex)
            {
                write(context, HttpStatusCode.InternalServerError, envelope(new XElement(_soap + "Fault",
                    new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.ToString()))));
            }
        }

        private static XDocument discoveryDocument(ISoapService service, string url)
        {
            XNamespace disco = "http://schemas.xmlsoap.org/disco/";
            XNamespace scl = "http://schemas.xmlsoap.org/disco/scl/";
            XNamespace soapDisco = "http://schemas.xmlsoap.org/disco/soap/";
            return new XDocument(new XElement(disco + "discovery",
                new XElement(scl + "contractRef", new XAttribute("ref", url + "?wsdl"), new XAttribute("docRef", url)),
                new XElement(soapDisco + "soap", new XAttribute("address", url),
                    new XAttribute(XNamespace.Xmlns + "q1", service.Namespace), new XAttribute("binding", "q1:" + service.BindingName))));
        }

        private static XDocument answer(ISoapService service, XDocument request)
        {
            XElement call = request.Root.Element(_soap + "Body").Elements().First();
            string method = call.Name.LocalName;
            object result = service.Call(method, new SoapRequest(call));
            XNamespace ns = service.Namespace;
            var response = new XElement(ns + (method + "Response"));
            if (result != null)
            {
                var text = new StringWriter(CultureInfo.InvariantCulture);
                serializer(result.GetType(), method + "Result", service.Namespace).Serialize(text, result);
                response.Add(XElement.Parse(text.ToString()));
            }
            return envelope(response);
        }

        private static XDocument envelope(XElement body)
        {
            return new XDocument(new XElement(_soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", _soap), new XElement(_soap + "Body", body)));
        }

        internal static XmlSerializer serializer(Type type, string elementName, string ns)
        {
            return _serializers.GetOrAdd(Tuple.Create(type, elementName, ns),
                key => new XmlSerializer(type, new XmlRootAttribute(elementName) { Namespace = ns }));
        }

        private static void write(HttpListenerContext context, HttpStatusCode status, XDocument document)
        {
            byte[] body = Encoding.UTF8.GetBytes(document.Declaration == null ? "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + document : document.ToString());
            context.Response.StatusCode = (int)status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    /// <summary>
    /// The parameters of a SOAP call, read by name from the call element.
    /// </summary>
    public sealed class SoapRequest
    {
        private readonly XElement _call;

        public SoapRequest(XElement call)
        {
            _call = call;
        }

        public string Text(string name)
        {
            XElement element = _call.Elements().FirstOrDefault(e => e.Name.LocalName == name);
            return element == null ? null : element.Value;
        }

        public T Enum<T>(string name)
        {
            return (T)System.Enum.Parse(typeof(T), Text(name).Trim().Replace(' ', ','));
        }

        public string[] Strings(string name)
        {
            XElement element = _call.Elements().FirstOrDefault(e => e.Name.LocalName == name);
            return element == null ? new string[0] : element.Elements().Select(e => e.Value).ToArray();
        }

        public T Object<T>(string name) where T : class
        {
            XElement element = _call.Elements().FirstOrDefault(e => e.Name.LocalName == name);
            if (element == null)
                return null;
            using (var reader = XmlReader.Create(new StringReader(element.ToString())))
            {
                return (T)SoapStandIn.serializer(typeof(T), name, element.Name.NamespaceName).Deserialize(reader);
            }
        }
    }
}
