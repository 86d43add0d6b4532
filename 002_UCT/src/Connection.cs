using System.Security;

namespace UCT
{
    /// <summary>
    /// The connection fields the user fills in; Utilities.SaveConfigFile keeps all but the passwords.
    /// </summary>
    public class Connection
    {
        public string HostName { get; set; }
        public string UserName { get; set; }
        public SecureString Password { get; set; }
        public bool KerberosEnable { get; set; }
        public bool TLSEnable { get; set; }
        public bool MTLSEnable { get; set; }
        public string ClientCertificate { get; set; }
        public bool CiraEnable { get; set; }
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyUserName { get; set; }
        public SecureString ProxyPassword { get; set; }
    }
}
