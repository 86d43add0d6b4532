// Stand-in written for this project: a small WS-Management client (SOAP 1.2 over HttpWebRequest)
// that replaces the vendor's Intel.Management.Wsman library. Written only from how the UCT calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Intel.Management.Wsman
{
    public interface IWsmanConnection
    {
        IManagedReference NewReference(string resourceUriOrSelect);
    }

    public interface IManagedReference
    {
        IManagedInstance Get();
        IManagedInstance Put(IManagedInstance instance);
        IManagedInstance CreateMethodInput(string methodName);
        IManagedInstance InvokeMethod(IManagedInstance input);
        IWsmanEnumeration Enumerate(string dialect, string filter);
    }

    public interface IManagedInstance
    {
        IWsmanItem GetProperty(string name);
        void SetProperty(string name, object value);
    }

    public interface IWsmanItem
    {
        bool IsNull { get; }
        IManagedInstance Object { get; }
    }

    public interface IWsmanEnumeration : IEnumerable
    {
        bool HasNext { get; }
    }

    public class WsmanException : Exception
    {
        public WsmanException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class WsmanConnection : IWsmanConnection
    {
        internal static readonly XNamespace S = "http://www.w3.org/2003/05/soap-envelope";
        internal static readonly XNamespace A = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
        internal static readonly XNamespace W = "http://schemas.dmtf.org/wbem/wsman/1/wsman.xsd";
        internal static readonly XNamespace N = "http://schemas.xmlsoap.org/ws/2004/09/enumeration";
        internal const string Anonymous = "http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous";
        private static readonly Regex Select = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(.*))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Pair = new Regex(@"(\w+)\s*=\s*'([^']*)'");

        public string Address { get; set; }
        public string Username { get; set; }
        public SecureString Password { get; set; }
        public string AuthenticationScheme { get; set; } = "Digest";
        public string ProxyAddress { get; set; }
        public string ProxyUser { get; set; }
        public SecureString ProxyPassword { get; set; }
        public X509Certificate ClientCertificate { get; set; }
        public RemoteCertificateValidationCallback ServerCertificateValidationCallback { get; set; }

        public IManagedReference NewReference(string resourceUriOrSelect)
        {
            string name = resourceUriOrSelect.Trim();
            var selectors = new List<KeyValuePair<string, string>>();
            Match select = Select.Match(name);
            if (select.Success)
            {
                name = select.Groups[1].Value;
                foreach (Match pair in Pair.Matches(select.Groups[2].Value))
                    selectors.Add(new KeyValuePair<string, string>(pair.Groups[1].Value, pair.Groups[2].Value));
            }
            return new ManagedReference(this, ResourceUri(name), selectors);
        }

        private static string ResourceUri(string name)
        {
            if (name.Contains("://"))
                return name;
            if (name.StartsWith("CIM_"))
                return "http://schemas.dmtf.org/wbem/wscim/1/cim-schema/2/" + name;
            if (name.StartsWith("AMT_"))
                return "http://intel.com/wbem/wscim/1/amt-schema/1/" + name;
            if (name.StartsWith("IPS_"))
                return "http://intel.com/wbem/wscim/1/ips-schema/1/" + name;
            throw new ArgumentException("Unknown class: " + name);
        }

        // Sends one request and returns the first element of the answer's Body (null when empty).
        internal XElement Send(string action, ManagedReference target, XElement body)
        {
            XElement envelope = new XElement(S + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", S), new XAttribute(XNamespace.Xmlns + "a", A),
                new XAttribute(XNamespace.Xmlns + "w", W), new XAttribute(XNamespace.Xmlns + "n", N),
                new XElement(S + "Header",
                    new XElement(A + "To", Address),
                    new XElement(W + "ResourceURI", MustUnderstand(), target.ResourceUri),
                    new XElement(A + "ReplyTo", new XElement(A + "Address", MustUnderstand(), Anonymous)),
                    new XElement(A + "Action", MustUnderstand(), action),
                    new XElement(A + "MessageID", "uuid:" + Guid.NewGuid().ToString().ToUpperInvariant()),
                    target.SelectorSet()),
                new XElement(S + "Body", body));
            byte[] data = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            XElement answer;
            try
            {
                HttpWebRequest request = CreateRequest();
                using (var stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
                using (WebResponse response = request.GetResponse())
                    answer = ReadBody(response);
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    XElement fault = null;
                    try { fault = ReadBody(ex.Response); } catch (Exception) { }
                    if (fault != null && fault.Name == S + "Fault")
                        throw Fault(fault);
                }
                // Mono words a refused connection differently from .NET Framework; callers compare with the latter's text.
                if (ex.Status == WebExceptionStatus.ConnectFailure)
                    ex = new WebException("Unable to connect to the remote server", ex, ex.Status, null);
                throw new WsmanException(ex.Message, ex);
            }
            catch (Exception ex) when (!(ex is WsmanException))
            {
                throw new WsmanException(ex.Message, ex);
            }
            if (answer != null && answer.Name == S + "Fault")
                throw Fault(answer);
            return answer;
        }

        private static XAttribute MustUnderstand() => new XAttribute(S + "mustUnderstand", "true");

        private HttpWebRequest CreateRequest()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Address);
            request.Method = "POST";
            request.ContentType = "application/soap+xml;charset=UTF-8";
            request.ServicePoint.Expect100Continue = false;
            if (AuthenticationScheme == "Negotiate" && string.IsNullOrEmpty(Username))
                request.Credentials = CredentialCache.DefaultNetworkCredentials;
            else
                request.Credentials = new CredentialCache { { new Uri(Address), AuthenticationScheme ?? "Digest", Credential(Username, Password) } };
            request.Proxy = null;
            if (!string.IsNullOrEmpty(ProxyAddress))
                request.Proxy = new Proxy(ProxyAddress) { Credentials = ProxyUser == null ? null : Credential(ProxyUser, ProxyPassword) };
            if (ClientCertificate != null)
                request.ClientCertificates.Add(ClientCertificate);
            if (ServerCertificateValidationCallback != null)
            {
                // A new connection for each request, so the callback sees every HTTPS request.
                request.KeepAlive = false;
                request.ServerCertificateValidationCallback = ServerCertificateValidationCallback;
            }
            return request;
        }

        private static NetworkCredential Credential(string user, SecureString password)
        {
            return password == null ? new NetworkCredential(user, "") : new NetworkCredential(user, password);
        }

        private static XElement ReadBody(WebResponse response)
        {
            using (var stream = response.GetResponseStream())
            {
                XElement body = XDocument.Load(stream).Root.Element(S + "Body");
                return body == null ? null : body.Elements().FirstOrDefault();
            }
        }

        private static WsmanException Fault(XElement fault)
        {
            string reason = (string)fault.Element(S + "Reason")?.Element(S + "Text") ?? "SOAP fault";
            return new WsmanException(reason, new Exception(reason));
        }

        // .NET Framework's WebProxy always bypasses loopback hosts; this one sends every request through it.
        private sealed class Proxy : WebProxy, IWebProxy
        {
            public Proxy(string address) : base(address) { }
            Uri IWebProxy.GetProxy(Uri destination) => Address;
            bool IWebProxy.IsBypassed(Uri host) => false;
        }
    }
}
