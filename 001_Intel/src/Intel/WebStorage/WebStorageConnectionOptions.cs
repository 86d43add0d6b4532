/*
 * Holds and checks the proxy, timeout, client-certificate and server-validation settings for a
 * WebStorage connection, and throws WebStorageException when a value breaks its limits. Setters
 * either normalise input or reject it. ClientCertificateCommonName looks the certificate up in the
 * current-user store and then the local-machine personal store, and saves the first match through
 * ClientCertificate, whose setter clears the stored common name. The Proxy getter builds a new
 * WebProxy from the stored address, user and password on every read, so changes to those
 * properties show up on the next read.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;
using System.Security.Cryptography;
using System.Security;

namespace Intel.WebStorage
{
    /// <summary>
    /// Options object to be used as parameter for WebStorage.WebStorageConnection constructor
    /// Allows the user to assign proxy and client certificate parameters
    /// </summary>
    internal class WebStorageConnectionOptions : IWebStorageConnectionOptions
    {
        /// <summary>
        /// Limits used by the ProxyPassword and ProxyUser setters; both bounds are inclusive, so
        /// values of exactly 8 and 32 characters pass.
        /// </summary>
        public const int MAX_PWD_LENGTH = 32;
        public const int MIN_PWD_LENGTH = 8;
        public const int MAX_USERNAME_LENGTH = 32;
        /// <summary>
        /// A certificate must list one of these enhanced key usage values for getCertFromStore to
        /// return it.
        /// </summary>
        private const string OID_LOCAL = "2.16.840.1.113741.1.2.2";
        private const string OID_REMOTE = "2.16.840.1.113741.1.2.1";
        /// <summary>
        /// Timeout bounds in milliseconds, both inclusive, checked by TimeOut; the constructor
        /// starts from DEFAULT_TIME_OUT, which lies inside the range.
        /// </summary>
        private const int MAX_TIME_OUT = 100000;
        private const int DEFAULT_TIME_OUT = 30000;
        private const int MIN_TIME_OUT = 5000;

        /// <summary>
        /// C'tor 
        /// Initialized the certificate, proxy address, proxy user and proxy password fileds to null.
        /// </summary>
        public WebStorageConnectionOptions()
        {
            _timeout = DEFAULT_TIME_OUT;
            _clientCertificateCN = null;
            _clientCert = null;
            _proxyAddress = null;
            _proxyUser = null;
            _proxyPassword = null;
        }

        /// <summary>
        /// Time to wait to establish connection and get response from server (in ms).
        /// The limitation of the HttpWebRequest object is that the Timeout property must  
        /// be set before accessing the request stream (StreamWriter over GetRequestStream). 
        /// </summary>
        private int _timeout;
        public int TimeOut
        {
            get { return _timeout; }
            set
            {
                // Example: 5000 and 100000 are accepted, while 4999 or 100001 throws and leaves
                // the previous value in place.
                if (value > MAX_TIME_OUT || value < MIN_TIME_OUT)
                {
                    throw new WebStorageException("Time out value must be between the range " + MIN_TIME_OUT + " and " + MAX_TIME_OUT);
                }
                _timeout = value;
            }
        }

        /// <summary>
        /// Common name of the certificate to be used on SSL authentication
        /// </summary>
        private string _clientCertificateCN;
        public string ClientCertificateCommonName
        {
            get { return _clientCertificateCN; }
            set
            {
                // Null or empty skips the store lookup and only clears the stored name;
                // ClientCertificate keeps whatever certificate it already held.
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.Length > 64)
                    {
                        throw new WebStorageException("Invalid argument - invalid certificate CN");
                    }

                    // getCertFromStore throws when nothing matches, so element 0 always exists
                    // here; the current-user store is searched first, so a match there wins over
                    // one in the local-machine store.
                    ClientCertificate = getCertFromStore(value)[0];
                }
                // This must come after the ClientCertificate assignment, because that setter
                // resets the common name to null; swapping the two lines would lose the name.
                _clientCertificateCN = value;
            }
        }

        private X509Certificate2 _clientCert;
        public X509Certificate2 ClientCertificate
        {
            get
            {
                return _clientCert;
            }
            set
            {
                // Setting a certificate directly drops any common name, so
                // ClientCertificateCommonName reports a name only when the certificate came from
                // the store lookup.
                _clientCertificateCN = null;
                _clientCert = value;
            }
        }

        /// <summary>
        /// Proxy user name
        /// </summary>
        private string _proxyUser;
        public string ProxyUser
        {
            get { return _proxyUser; }
            set
            {
                // Null and empty both become "", which is non-null and so still counts as a user
                // when Proxy decides whether to attach credentials.
                if (string.IsNullOrEmpty(value))
                {
                    _proxyUser = "";
                    return;
                }

                if (value.Length > MAX_USERNAME_LENGTH)
                {
                    throw new WebStorageException("Invalid Argument - Username can contain up to 32 characters.");
                }
                _proxyUser = value;
            }
        }

        /// <summary>
        /// Proxy password
        /// </summary>
        private SecureString _proxyPassword;
        public SecureString ProxyPassword
        {
            get { return _proxyPassword; }
            set
            {
                // Null or empty becomes a new empty SecureString rather than null, so Proxy treats
                // the password as set.
                if (value == null || value.Length == 0)
                {
                    _proxyPassword = new SecureString();
                    return;
                }
                if (value.Length < MIN_PWD_LENGTH || value.Length > MAX_PWD_LENGTH)
                {
                    throw new WebStorageException("Invalid Argument - Password can contain between 8 to 32 characters.");
                }
                // The setter takes ownership: it disposes the previously stored SecureString
                // before the new one replaces it, so callers should not keep using an instance
                // they assigned earlier.
                _proxyPassword?.Dispose();
                _proxyPassword = value;
            }
        }

        /// <summary>
        /// Proxy host name
        /// </summary>
        private string _proxyAddress;
        public string ProxyAddress
        {
            get { return _proxyAddress; }
            set
            {
                // Unlike ProxyUser and ProxyPassword, this setter rejects an empty value instead
                // of normalising it, so once an address is set it cannot be cleared through this
                // setter.
                if (string.IsNullOrEmpty(value))
                {
                    throw new WebStorageException("Host name is null or an empty string.");
                }

                if (!Uri.IsWellFormedUriString(value, UriKind.RelativeOrAbsolute))
                {
                    throw new WebStorageException("Incorrect uri.");
                }

                _proxyAddress = value;
            }
        }

        /// <summary>
        /// Proxy object represents the proxy Host, User Name and Password fields assigned to this
        /// object.
        /// credentials are determined by the ProxyUser and ProxyPassword fields.
        /// proxy host address is determined by the ProxyAddress field
        /// </summary>
        public IWebProxy Proxy
        {
            get
            {
                WebProxy proxy = null;
                if (_proxyAddress != null)
                {
                    // The false argument is bypassOnLocal, so requests to local addresses also go
                    // through the proxy.
                    proxy = new WebProxy(_proxyAddress, false);
                }

                // Credentials are attached only when address, user and password are all non-null.
                // After construction, user and password stay null until their setters run, and any
                // setter call, even with empty input, makes them non-null.
                if (proxy != null && _proxyUser != null && _proxyPassword != null)
                {
                    // Copy gives the credential its own SecureString, so when the ProxyPassword
                    // setter disposes the stored password, a proxy already handed out is not
                    // affected.
                    proxy.Credentials = new NetworkCredential(_proxyUser, _proxyPassword.Copy());
                }
                return proxy;
            }
        }

        /// <summary>
        /// The server certificate validation callback
        /// </summary>
        private ServerCertificateValidationCallback _serverCertificateValidationCallback;
        public ServerCertificateValidationCallback ServerCertificateValidationCallback
        {
            get
            {
                return _serverCertificateValidationCallback;
            }
            set
            {
                _serverCertificateValidationCallback = value;
            }
        }

        /// <summary>
        /// Scans the CurrentUser personal store and then the LocalMachine one for certificates
        /// whose subject contains clientCert, compared case-insensitively, and whose enhanced key
        /// usages include either OID constant. An empty clientCert matches every subject.
        /// </summary>
        private X509Certificate2Collection getCertFromStore(string clientCert)
        {
            X509Certificate2Collection returnCertificates = new X509Certificate2Collection();

            using (X509Store cStore = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                cStore.Open(OpenFlags.ReadOnly);

                foreach (X509Certificate2 certificate in cStore.Certificates)
                {
                    // Example: clientCert "host1" matches the subject "CN=HOST1, O=Org" because
                    // both sides are lowercased before the substring test.
                    if (string.Compare(clientCert, "") == 0 || certificate.Subject.ToLower().Contains(clientCert.ToLower()))
                    {
                        foreach (X509Extension extension in certificate.Extensions)
                        {
                            X509EnhancedKeyUsageExtension ext = extension as X509EnhancedKeyUsageExtension;
                            if (ext != null)
                            {
                                foreach (Oid usage in ext.EnhancedKeyUsages)
                                {
                                    // A certificate is added once for each matching usage, so one
                                    // that lists both values, or that sits in both stores, appears
                                    // more than once in the result.
                                    if (usage.Value == OID_REMOTE || usage.Value == OID_LOCAL)
                                    {
                                        returnCertificates.Add(certificate);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            using (X509Store cStore = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            {
                cStore.Open(OpenFlags.ReadOnly);

                foreach (X509Certificate2 certificate in cStore.Certificates)
                {
                    if (string.Compare(clientCert, "") == 0 || certificate.Subject.ToLower().Contains(clientCert.ToLower()))
                    {
                        foreach (X509Extension extension in certificate.Extensions)
                        {
                            X509EnhancedKeyUsageExtension ext = extension as X509EnhancedKeyUsageExtension;
                            if (ext != null)
                            {
                                foreach (Oid usage in ext.EnhancedKeyUsages)
                                {
                                    if (usage.Value == OID_REMOTE || usage.Value == OID_LOCAL)
                                    {
                                        returnCertificates.Add(certificate);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // An empty result throws instead of returning, so callers can index element 0 without
            // checking the count.
            if (returnCertificates.Count < 1)
            {
                throw new WebStorageException("Can not find appropriate certificate in certificate store");
            }

            return returnCertificates;
        }
    }
}
