using AMT_SW_GUI;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using UCT.Properties;

namespace UCT.Utils
{

    internal static class Utilities
    {
        private const string SPECIAL_CHARS = "! @ # $ % ^ & * ( ) - _ + = [ ] { } \\ | ; ' ` ~ < > . / ?";
        private const string INVALID_USERNAME_CHARS = ": , < > &";
        private const string HELP_FILE_NAME = "UserConsentTool.chm";

        /// <summary>
        /// Enhanced key usage OIDs that getCertFromStore accepts for client certificates.
        /// </summary>
        private const string OID_LOCAL = "2.16.840.1.113741.1.2.2";
        private const string OID_REMOTE = "2.16.840.1.113741.1.2.1";

        /// <summary>
        /// Get the printable description of an enumeration value.
        /// </summary>
        /// <param name="eValue">The value to get the description for.</param>
        /// <returns>String containing the printable description.</returns>
        internal static string GetEnumDescription(this Enum eValue)
        {
            //Get the detail
            FieldInfo fieldInfo = eValue.GetType().GetField(eValue.ToString());
            if (fieldInfo != null) // field exists?
            {
                //Get the description from the attribute
                DescriptionAttribute[] attributes = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    return attributes[0].Description;
                }
                else
                {
                    return eValue.ToString();
                }
            }

            // Reached when the value has no named field, such as a numeric value that no member
            // defines or a combination of flags.
            return eValue.ToString() + " (Unknown) ";
        }

        /// <summary>
        /// Display help document.
        /// </summary>
        /// <param name="parent">The calling form as a Control</param>
        internal static void DisplayHelpDocument(Control parent)
        {
            string helpFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, HELP_FILE_NAME);
            if (!File.Exists(helpFile))
            {
                MessageManager.ShowErrorMessage("User Consent Tool help file does not exist.", "Help File Not Found");
                return;
            }
            Help.ShowHelp(parent, helpFile);
        }

        /// <summary>
        /// Compares a version to the device's version.
        /// </summary>
        /// <param name="amtversion">The device's version</param>
        /// <param name="version">The version to be compared</param>
        /// <returns>An integer indicating whether version is higher/equal/lower to device's version</returns>
        public static int CompareVersions(string amtversion, string version)
        {
            // Version needs two to four numeric parts, so "11.8.50" parses but "11" or "11.8-beta"
            // does not.
            try
            {
                var deviceVersion = new Version(amtversion);
                var questionedVersion = new Version(version);
                // Positive when the device version is higher, zero when equal, negative when
                // lower. "11.8" against "11.8.0" is negative, because a missing part counts as
                // lower.
                return deviceVersion.CompareTo(questionedVersion);
            }
            catch (Exception)
            {
                // Any parse failure, including null input, turns into this generic exception
                // without the inner exception.
                throw new Exception("Failed to compare versions. Check if the versions are in a correct format.");
            }
        }
        /// <summary>
        /// Collects certificates whose subject contains clientCert and that carry one of the two
        /// EKU OIDs. The current user store is searched first, then the local machine store.
        /// </summary>
        internal static X509CertificateCollection getCertFromStore(string clientCert)
        {
            X509CertificateCollection clientCertColl = new X509CertificateCollection();
            using (var clientuserstore = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                clientuserstore.Open(OpenFlags.ReadOnly);
                var clientenum = clientuserstore.Certificates.GetEnumerator();
                while (clientenum.MoveNext())
                {

                    var c = clientenum.Current;
                    // Substring match, so an empty clientCert matches every certificate and a
                    // short name can match several.
                    if (c.Subject.Contains(clientCert))
                    {
                        //checking for certificates with Client Authentication OIDs.
                        var extensionEnum = c.Extensions.GetEnumerator();
                        while (extensionEnum.MoveNext())
                        {
                            var extension = extensionEnum.Current;
                            if (extension is X509EnhancedKeyUsageExtension)
                            {
                                var eku = (X509EnhancedKeyUsageExtension)extension;
                                var ekuEnum = eku.EnhancedKeyUsages.GetEnumerator();
                                while (ekuEnum.MoveNext())
                                {
                                    var oid = ekuEnum.Current;
                                    // A certificate listing both OIDs is added twice, and one
                                    // present in both stores appears once from each.
                                    if (oid.Value == OID_REMOTE || oid.Value == OID_LOCAL)
                                    {
                                        clientCertColl.Add(c);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Same search as above against the machine-wide store; results are appended after the
            // user store matches.
            using (var clientmachinestore = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            {
                clientmachinestore.Open(OpenFlags.ReadOnly);
                var clientenum = clientmachinestore.Certificates.GetEnumerator();
                while (clientenum.MoveNext())
                {

                    var c = clientenum.Current;
                    if (c.Subject.Contains(clientCert))
                    {
                        //checking for certificates with Client Authentication OIDs.
                        var extensionEnum = c.Extensions.GetEnumerator();
                        while (extensionEnum.MoveNext())
                        {
                            var extension = extensionEnum.Current;
                            if (extension is X509EnhancedKeyUsageExtension)
                            {
                                var eku = (X509EnhancedKeyUsageExtension)extension;
                                var ekuEnum = eku.EnhancedKeyUsages.GetEnumerator();
                                while (ekuEnum.MoveNext())
                                {
                                    var oid = ekuEnum.Current;
                                    if (oid.Value == OID_REMOTE || oid.Value == OID_LOCAL)
                                    {
                                        clientCertColl.Add(c);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return clientCertColl;
        }

        /// <summary>
        /// Checks if a character is valid for a hostname.
        /// </summary>
        /// <param name="c">The character to be checked</param>
        /// <returns>True if the character is allowed in a hostname. False otherwise.</returns>
        internal static bool LegalHostnameChar(char c)
        {
            // Letters, digits, '-', '_', '/' and '#' only. The '.' is absent, so IsValidFQDN
            // handles periods itself.
            if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_'
                || c == '/' || c == '#')
                return true;

            return false;
        }

        /// <summary>
        /// Checks if a FQDN is valid.
        /// </summary>
        /// <param name="fqdn">The FQDN to be checked</param>
        /// <returns>True if the fqdn only contains allowed characters. False otherwise.</returns>
        internal static bool IsValidFQDN(string fqdn)
        {
            if (!fqdn.Equals(""))
            {
                bool periodSeen = false;
                for (int i = 0; i < fqdn.Length; i++)
                {
                    char c = fqdn[i];

                    if (c == '.')
                        periodSeen = true;
                    else if (!LegalHostnameChar(c))
                        return false;

                    // Rejects a digit right after the last period. For "a.1b", the 'b' at index 3
                    // is checked, since the test looks one position past the last period.
                    if (i - 1 == fqdn.LastIndexOf('.') && c >= '0' && c <= '9')
                        return false;

                    // A trailing period is rejected, so "host.example." fails.
                    if (i == fqdn.Length - 1 && c == '.')
                        return false;

                }
                if (!periodSeen)
                    return false;                
                // The lookahead limits the total length to 1-254 characters. Each label is 1-63
                // characters, may not start with digits followed by a period or with '-', and the
                // last label must be letters or digits only.
                Regex r = new Regex(@"(?=^.{1,254}$)(^(?:(?!\d+\.|-)[a-zA-Z0-9_\-]{1,63}(?!-)\.?)+(?:[a-zA-Z\d]{1,})$)");
                return r.IsMatch(fqdn);
            }
            else
                return false;
            
        }

        /// <summary>
        /// Checks if the hostname is valid.
        /// </summary>
        /// <param name="hostname">Hostname to be checked</param>
        /// <returns>True if the hostname is valid. False otherwise.</returns>
        public static bool ValidateHostname(string hostname)
        {
            // A single label of 1 to 63 characters. Periods fail LegalHostnameChar, so a dotted
            // name returns false here.
            if (hostname.Length > 63 || hostname.Length < 1)
                return false;

            for (int i = 0; i < hostname.Length; i++)
            {
                if (!LegalHostnameChar(hostname[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Checks if an IPV6 is valid
        /// </summary>
        /// <param name="ip">An IP as a string</param>
        /// <returns>True if an IP is valid. False otherwise.</returns>
        internal static bool IsValidIPV6(string ip)
        {
            // Any string IPAddress.TryParse accepts counts, including scoped forms such as
            // "fe80::1%3".
            if (IPAddress.TryParse(ip, out IPAddress IPV6) && IPV6.AddressFamily.Equals(System.Net.Sockets.AddressFamily.InterNetworkV6))
                return true;
            return false;
        }

        /// <summary>
        /// Checks if an IPV4 is valid
        /// </summary>
        /// <param name="ip">An IP as a string</param>
        /// <returns>True if an IP is valid. False otherwise.</returns>
        internal static bool IsValidIPV4(string ip)
        {
            // TryParse also accepts short forms, so "1" or "10.1" parse as IPv4 addresses.
            if (IPAddress.TryParse(ip, out IPAddress IPV4) && IPV4.AddressFamily.Equals(System.Net.Sockets.AddressFamily.InterNetwork))
                return true;
            return false;
        }

        /// <summary>
        /// Checks if an address is valid and what type it is.
        /// </summary>
        /// <param name="inAddress">The Address parameter takes a string that represents an IP, FQDN, or hostname and parses it into
        /// an IPAddress object.</param>
        /// <returns>The type of an address (i.e. Host, IPV4, IPV6, or other) as an Address object.</returns>
        internal static Address CheckAddressFormat(string inAddress)
        {
            // Order matters. An IP literal is classified before the hostname check, because a
            // dotless string like "10" would also pass ValidateHostname.
            if (IPAddress.TryParse(inAddress, out IPAddress address))
            {
                switch (address.AddressFamily)
                {
                    case System.Net.Sockets.AddressFamily.InterNetwork:
                        return Address.IPV4;
                    case System.Net.Sockets.AddressFamily.InterNetworkV6:
                        return Address.IPV6;
                    default:
                        break;
                }
            }
            // A dotted FQDN fails ValidateHostname and falls through to Address.other.
            if (ValidateHostname(inAddress))
                return Address.Host;

            return Address.other;
        }

        /// <summary>
        /// Checks if the mac address in string form is in the right format.
        /// </summary>
        /// <param name="macAddr">MAC address as a string</param>
        /// <returns>True if the format is valid. False otherwise.</returns>
        internal static bool IsValidMACAddr(string macAddr)
        {
            if (string.IsNullOrEmpty(macAddr))
                return false;
            // Only colon separators with six two-digit hex groups; "00-11-22-33-44-55" is
            // rejected.
            return Regex.IsMatch(macAddr, "^([0-9a-fA-F]{2}:){5}[0-9a-fA-F]{2}$");
        }

        /// <summary>
        /// Checks if a password is strong enough based on minimum requirements
        /// </summary>
        internal static bool IsStrongPassword(string password)
        {
            // Null input throws here, because there is no null check before Length.
            if (password.Length < 8)
                return false;

            bool hasUppercase = false,
                hasLowercase = false,
                hasDigit = false,
                hasSpecial = false;
            foreach (var c in password)
            {
                // Char.IsDigit, IsLower and IsUpper accept non-ASCII letters and digits too, so
                // "É" counts as uppercase.
                if (Char.IsDigit(c))
                {
                    hasDigit = true;
                }
                else if (Char.IsLower(c))
                {
                    hasLowercase = true;
                }
                else if (Char.IsUpper(c))
                {
                    hasUppercase = true;
                }
                else if (SPECIAL_CHARS.Contains(Char.ToString(c)))
                {
                    hasSpecial = true;
                }
                else
                {
                    // Any character outside the four classes rejects the whole password, even when
                    // the other rules are met.
                    return false;
                }
            }
            // All four classes must appear, so "Abcdefg1" fails for lack of a special character.
            return hasDigit && hasLowercase && hasUppercase && hasSpecial;
        }

        /// <summary>
        /// Check if the username is valid
        /// <para>Can be in the combination of letters (uppercase or lowercase) and digits.</para>
        /// <para>Can not include: ": , &lt; &gt; &amp;"</para>
        /// </summary>
        /// <param name="username">Username to be checked</param>
        /// <returns>True if the username is valid. False otherwise</returns>
        internal static bool IsValidUserName(string username)
        {
            // Case-sensitive, so only the exact spelling "Admin" is refused; "admin" passes this
            // check.
            if (username.CompareTo("Admin") == 0)
                return false;
            if (username.StartsWith("$$"))
                return false;

            bool validUsername = false;
            foreach (var c in username)
            {
                // At least one letter or digit is required, so an empty name or "__" returns
                // false. Characters that are neither allowed nor forbidden, like '_' or '.', are
                // permitted.
                if (char.IsLetterOrDigit(c))
                {
                    validUsername = true;
                }
                else if (INVALID_USERNAME_CHARS.Contains(Char.ToString(c)) || c.CompareTo('"') == 0)
                {
                    return false;
                }
            }
            return validUsername;
        }
        /// <summary>
        /// Saves the connection fields to user settings. Passwords are not among the saved fields,
        /// and ProxyPort is stored as text.
        /// </summary>
        public static void SaveConfigFile(Connection connection)
        {
            Settings.Default.HOST_NAME = connection.HostName;
            Settings.Default.USER_NAME = connection.UserName;
            Settings.Default.KRB_ENABLE = connection.KerberosEnable;
            Settings.Default.TLS_ENABLE = connection.TLSEnable;
            Settings.Default.MTLS_ENABLE = connection.MTLSEnable;
            Settings.Default.CLIENT_CERTIFICATE = connection.ClientCertificate;
            Settings.Default.USE_CIRA = connection.CiraEnable;
            Settings.Default.PROXY_HOSTNAME = connection.ProxyHost;
            Settings.Default.PROXY_PORT = connection.ProxyPort.ToString();
            Settings.Default.PROXY_USERNAME = connection.ProxyUserName;
            Settings.Default.Save();
        }
    }
    public class UCTException : Exception
    {
        public UCTException() { }

        public UCTException(string msg)
            : base(msg)
        { }
    }
}
