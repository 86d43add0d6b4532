using Intel.Management.Wsman;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using UCT.Utils;

namespace UCT
{
    /// <summary>
    /// The connection to the firmware that TargetSystem and its pollers share.
    /// </summary>
    public static class Configuration
    {
        private const string WiredPortSelector = "SELECT * FROM AMT_EthernetPortSettings WHERE InstanceID='Intel(r) AMT Ethernet Port Settings 0'";
        private const string WirelessPortSelector = "SELECT * FROM AMT_EthernetPortSettings WHERE InstanceID='Intel(r) AMT Ethernet Port Settings 1'";

        public static WsmanConnection _wsmanConnection;

        /// <summary>
        /// Set when the firmware's TLS certificate was issued to another address than the one connected to.
        /// </summary>
        public static bool HostNameMismatch;

        /// <summary>
        /// Builds the WS-Management connection from the user's connection fields.
        /// </summary>
        public static void CreateConnection(Connection connection)
        {
            string host = IPAddress.TryParse(connection.HostName, out IPAddress ip) && ip.AddressFamily == AddressFamily.InterNetworkV6
                ? "[" + connection.HostName + "]" : connection.HostName;
            HostNameMismatch = false;
            var wsman = new WsmanConnection
            {
                Address = connection.TLSEnable ? "https://" + host + ":16993/wsman" : "http://" + host + ":16992/wsman",
                Username = connection.UserName,
                Password = connection.Password,
                AuthenticationScheme = connection.KerberosEnable ? "Negotiate" : "Digest",
                ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                {
                    if ((errors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
                        HostNameMismatch = true;
                    return (errors & ~SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.None;
                }
            };
            if (connection.MTLSEnable)
            {
                var certificates = Utilities.getCertFromStore(connection.ClientCertificate);
                if (certificates.Count == 0)
                    throw new UCTException("No client certificate named " + connection.ClientCertificate + " in the certificate store.");
                wsman.ClientCertificate = certificates[0];
            }
            if (connection.CiraEnable)
            {
                wsman.ProxyAddress = "http://" + connection.ProxyHost + ":" + connection.ProxyPort;
                wsman.ProxyUser = connection.ProxyUserName;
                wsman.ProxyPassword = connection.ProxyPassword;
            }
            _wsmanConnection = wsman;
        }

        /// <summary>
        /// Which port the firmware is reached through, read once per connection.
        /// </summary>
        public class InterfaceSettings
        {
            private static InterfaceSettings _instance = new InterfaceSettings();

            public LinkInterface LinkInterface { get; private set; }

            /// <summary>
            /// The AMT_EthernetPortSettings reference of the port in use.
            /// </summary>
            public IManagedReference EthernetPortServiceEPR { get; private set; }

            /// <summary>
            /// CIM_WiFiEndpoint LANID; read only on the wireless link.
            /// </summary>
            public string LanID { get; private set; }

            public static InterfaceSettings GetInstance()
            {
                return _instance;
            }

            /// <summary>
            /// The wireless link is in use when the wired port reports its link down.
            /// </summary>
            internal void Load(IWsmanConnection connection)
            {
                IManagedInstance wiredPort = connection.NewReference(WiredPortSelector).Get();
                bool wiredUp = bool.Parse(wiredPort.GetProperty("LinkIsUp").ToString());
                LinkInterface = wiredUp ? LinkInterface.Wired : LinkInterface.Wireless;
                EthernetPortServiceEPR = connection.NewReference(wiredUp ? WiredPortSelector : WirelessPortSelector);
                LanID = wiredUp ? null : connection.NewReference("CIM_WiFiEndpoint").Get().GetProperty("LANID").ToString();
            }
        }
    }
}
