using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Net.Http;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;
using Common.Utils;

namespace Intel.WebStorage
{
    /// <summary>
    /// This class defines the connection to the AMT Web Storage service.
    /// </summary>
    /// <remarks>
    /// WebStorageConnection is used by the AMT Web Storage client to communicate with the AMT Web Storage service.
    /// </remarks>
    public class WebStorageConnection : IWebStorageConnection, IDisposable
    {
        private const string MAIN_DIRECTORY = "amt-storage";
        private const string INTEL_RESERVED = "intel";
        private const string CONTENT_TYPE_VALUE = "application/x-www-form-urlencoded";
        private const string CONTENT_TYPE_HEADER = "Content-Type";
        private const string CONTENT_LENGTH_HEADER = "Content-Length";
        private const string KERBEROS_AUTH = "Negotiate";
        /// <summary>
        /// This is the limit for file names including the extension, and for directory and
        /// subdirectory names.
        /// </summary>
        private const int MAX_LENGTH = 11;
        /// <summary>
        /// This is the size of each PUT body; the first body also carries the metadata.
        /// </summary>
        private const int MAX_CONTENT = 6000;
        /// <summary>
        /// Maximum password length allowed by AMT Web Storage.
        /// </summary>
        public const int MAX_PWD_LENGTH = 32;
        /// <summary>
        /// Minimum password length allowed by AMT Web Storage.
        /// </summary>
        public const int MIN_PWD_LENGTH = 8;
        /// <summary>
        /// Maximum username length allowed by AMT WebStorage.
        /// </summary>
        public const int MAX_USERNAME_LENGTH = 32;

        /// <summary>
        /// Only ASCII letters and digits are allowed, and at least one is required, so an empty
        /// name never matches.
        /// </summary>
        private readonly Regex _lettersAndDigits = new Regex(@"^[0-9a-zA-Z]+$");
        private Uri _host;
        private string _username;
        private SecureString _password;
        private bool _secure;
        private AuthenticationScheme _auth;
        private Dictionary<string, string> _contentTypeDictionary;
        private WebStorageConnectionOptions _options;
        private HttpClient _client;
        /// <summary>
        /// Set by the Host, UserName, Password, Authentication and Secure setters when their value
        /// differs. SendAsync clears it after discarding the old client.
        /// </summary>
        private bool _changed;
#pragma warning disable IDE0069 // Disposable fields should be disposed
        private bool _disposed;
#pragma warning restore IDE0069 // Disposable fields should be disposed

        /// <summary>
        /// Initializes a new instance of the WebStorageConnection class.
        /// </summary>
        /// <remarks>
        /// A WebStorageConnection object contains information necessary to communicate with the AMT
        /// Web Storage e.g. IP address of the host, Web Storage user name and password.
        /// </remarks>
        public WebStorageConnection(bool acceptSelfSignedCert = false)
        {
            // _host stays null until Host is set, and GetURI reads _host, so Host must be set
            // before any request.
            _options = new WebStorageConnectionOptions();
            if(acceptSelfSignedCert)
            {
                _options.ServerCertificateValidationCallback = SelfSignedCertificateCallback;
            }
            _host = null;
            _username = string.Empty;
            // An empty password is kept only until Password is set. The Password setter itself
            // rejects empty values unless the scheme is Kerberos.
            _password = new SecureString();
            _secure = false;
            _auth = AuthenticationScheme.Digest;
            SetContentTypeOptions();
        }

        /// <summary>
        /// Initializes a new instance of the WebStorageConnection class.
        /// </summary>
        /// <param name="host">An IP address of AMT.</param>
        /// <param name="username">AMT Web Storage user for read and write access to the associated namepace.</param>
        /// <param name="pwd">AMT Web Storage user password.</param>
        /// <param name="secure">Whether to communicate over HTTPS protocol.</param>
        /// <exception cref="WebStorageException">
        /// Thrown when the user name is not matching AMT's criteria of up to 32 characters;
        /// password contains less than 8 or more than 32 characters or host is not valid.
        /// </exception>
        public WebStorageConnection(string host, string username, SecureString pwd, bool secure, bool acceptSelfSignedCert = false)
            : this(host, username, pwd, secure, AuthenticationScheme.Digest, acceptSelfSignedCert)
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the WebStorageConnection class.
        /// </summary>
        /// <param name="host">An IP address of AMT.</param>
        /// <param name="username">AMT Web Storage user for read and write access to the associated namepace.</param>
        /// <param name="pwd">AMT Web Storage user password.</param>
        /// <param name="secure">Whether to communicate over HTTPS protocol.</param>
        /// <param name="authenticationScheme">Authentication scheme used to secure the client request.</param>
        /// <exception cref="WebStorageException">
        /// Thrown when the user name is not matching AMT's criteria of up to 32 characters;
        /// password contains less than 8 or more than 32 characters or host is not valid.
        /// </exception>
        public WebStorageConnection(string host, string username, SecureString pwd, bool secure, AuthenticationScheme authenticationScheme, bool acceptSelfSignedCert = false)
        {
            _options = new WebStorageConnectionOptions();
            // Authentication is set first because the UserName and Password setters accept empty
            // values only when the scheme is already Kerberos.
            Authentication = authenticationScheme;
            Host = host;
            UserName = username;
            Password = pwd;
            if(acceptSelfSignedCert)
            {
                _options.ServerCertificateValidationCallback = SelfSignedCertificateCallback;
            }
            Secure = secure;
            SetContentTypeOptions();
        }

        /// <summary>
        /// Store AMT's IP address (as a string)
        /// </summary>
        /// <exception cref="WebStorageException">Thrown when the host name is unknown.</exception>
        public string Host
        {
            get
            {
                return _host?.Host;
            }
            set
            {
                if (Uri.CheckHostName(value) == UriHostNameType.Unknown)
                {
                    throw new WebStorageException("Invalid Argument - Unknown Host name.");
                }
                Uri address = new Uri(GetHostUriString(value));
                // Uri equality compares the built addresses, so setting the same host again leaves
                // _changed as it was.
                _changed = _changed || _host != address;
                _host = address;
            }
        }

        /// <summary>
        /// Store user name (as string)
        /// </summary>
        /// <exception cref="WebStorageException">Thrown when the user name is a null or empty string, or too long.</exception>
        public string UserName
        {
            get
            {
                return _username;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // Under Kerberos a missing user name becomes an empty string, so _username is
                    // never null. The check depends on Authentication at the moment of assignment.
                    if (Authentication == AuthenticationScheme.Kerberos)
                    {
                        value = string.Empty;
                    }
                    else
                    {
                        throw new WebStorageException("Invalid Argument - Username is null or an empty string.");
                    }
                }
                // The 32-character limit counts any "DOMAIN\" prefix used for Kerberos.
                if (value.Length > MAX_USERNAME_LENGTH)
                {
                    throw new WebStorageException("Invalid Argument - Username can contain up to 32 characters.");
                }
                _changed = _changed || _username != value;
                _username = value;
            }
        }

        /// <summary>
        /// Store the password.
        /// </summary>
        /// <exception cref="WebStorageException">Thrown when the password is null, empty or of invalid length.</exception>
        public SecureString Password
        {
            get
            {
                return _password;
            }
            set
            {
                if(value == null || value.Length == 0)
                {
                    // Under Kerberos a null or empty password is replaced by a fresh empty
                    // instance, and the old one is disposed.
                    if (Authentication == AuthenticationScheme.Kerberos)
                    {
                        _changed = _changed || _password?.Length > 0;
                        _password?.Dispose();
                        _password = new SecureString();
                        return;
                    }
                    else
                    {
                        throw new WebStorageException("Invalid Argument - Password can contain between 8 to 32 characters.");
                    }
                }
                // Both bounds are inclusive: 8 and 32 characters pass, 7 and 33 throw.
                if (value.Length < MIN_PWD_LENGTH || value.Length > MAX_PWD_LENGTH)
                {
                    throw new WebStorageException("Invalid Argument - Password can contain between 8 to 32 characters.");
                }
                // SecureString has no value equality, so any new instance counts as a change. The
                // connection keeps the caller's instance, disposes the previous one here, and
                // disposes the kept one in Dispose.
                _changed = _changed || _password != value;
                _password?.Dispose();
                _password = value;
            }
        }

        /// <summary>
        /// Gets or sets the value indicating what authentication scheme the Web Storage Client should use
        /// to communicate with the Web Storage Service.
        /// </summary>
        public AuthenticationScheme Authentication
        {
            get
            {
                return _auth;
            }
            set
            {
                _changed = _changed || _auth != value;
                _auth = value;
            }
        }


        /// <summary>
        /// Gets or sets the value indicating whether to communicate over HTTPS protocol.
        /// </summary>
        public bool Secure
        {
            get
            {
                return _secure;
            }
            set
            {
                bool changed = _secure != value;
                _secure = value;

                // The scheme and port follow Secure, so the URI is rebuilt from the bare host:
                // https uses 16993 and http uses 16992.
                if (changed && _host != null)
                {
                    _host = new Uri(GetHostUriString(_host.Host));
                }

                _changed = _changed || changed;
            }
        }

        /// <summary>
        /// Additional connection options specifically to be used when communicating with Intel Management Engine.
        /// </summary>
        public IWebStorageConnectionOptions Options { get { return _options; } }

        /// <summary>
        /// Uploads a file to AMT, if valid.
        /// </summary>
        /// <param name="filePath">The path of the file to upload.</param>
        /// <remarks>
        /// This method may throw a WebStorageException if the file name contains more
        /// than 11 characters, including the extension, or if the file name does not consist of
        /// only letters and numbers. The filename of the uploaded file (excluding the extension)
        /// becomes the filename of the resource on the Web Storage directory and can be queried
        /// with a GET request.
        /// </remarks>
        /// <exception cref="WebStorageException">Thrown when the file cannot be accessed or saved.</exception>
        /// <exception cref="WebStorageConnectionException">Thrown when the connection to the Service could not be established or the connection status was invalid.</exception>
        public void Put(string filePath)
        {
            // The extension is checked against the content-type table before the file itself is
            // opened or validated.
            Headers headers = GetHeaders(filePath, null);
            HandlePutRequest(filePath, null, null, headers);
        }

        /// <summary>
        /// Uploads a file to AMT, if valid.
        /// </summary>
        /// <param name="filePath">The path of the file to upload.</param>
        /// <param name="headers">Fields to be sent containing information about the ContentType and ContentEncoding of the file to upload.</param>
        /// <remarks>
        /// This method may throw a WebStorageException if the file name contains more
        /// than 11 characters, including the extension, or if the file name does not consist of
        /// only letters and numbers. The filename of the uploaded file (excluding the extension)
        /// becomes the filename of the resource on the Web Storage directory and can be queried
        /// with a GET request.
        /// </remarks>
        /// <exception cref="WebStorageException">Thrown when the file cannot be accessed or saved.</exception>
        /// <exception cref="WebStorageConnectionException">Thrown when the connection to the Service could not be established or the connection status was invalid.</exception>
        public void Put(string filePath, Headers headers)
        {
            HandlePutRequest(filePath, null, null, headers);
        }

        /// <summary>
        /// Uploads a file to AMT, if valid.
        /// </summary>
        /// <param name="filePath">The path of the file to upload.</param>
        /// <param name="directory">
        /// Directory to store the file within this namespace. 
        /// Allows to create sub-directories within the namespace. Directory name cannot be "intel".
        /// </param>
        /// <param name="subdirectory">
        /// Subdirectory to be created within given directory.
        /// Allows to create subdirectories within the directories of each namespace.
        /// </param>
        /// <param name="webUILinkName">csv file name to be linked to the file in storage.</param>
        /// <remarks>
        /// LinkName will contain a link to the file specified in filePath and it will be available in the Web UI.
        /// This method may throw a WebStorageException if the file name contains more than 11 characters,
        /// including the extension, if the file name does not consist of only letters and numbers,
        /// or if directory and/or subdirectory names are not within restrictions.
        /// </remarks>
        /// <exception cref="WebStorageException">Thrown when the file cannot be accessed or saved.</exception>
        /// <exception cref="WebStorageConnectionException">Thrown when the connection to the Service could not be established or the connection status was invalid.</exception>
        public void Put(string filePath, string directory, string subdirectory, string webUILinkName)
        {
            // This overload requires both directory and subdirectory to be non-empty. The plain
            // Put overloads write to the namespace root.
            ValidateArgument(directory, "Directory");
            ValidateArgument(subdirectory, "Subdirectory");

            Headers headers = GetHeaders(filePath, webUILinkName);
            HandlePutRequest(filePath, directory, subdirectory, headers);
        }

        /// <summary>
        ///Uploads a file to AMT, if valid.
        /// </summary>
        /// <param name="filePath">The path of the file to upload.</param>
        /// <param name="directory">
        /// Directory to store the file within this namespace. 
        /// Allows to create sub-directories within the namespace. Directory name cannot be "intel".
        /// </param>
        /// <param name="subdirectory">
        /// Subdirectory to be created within given directory.
        /// Allows to create subdirectories within the directories of each namespace.
        /// </param>
        /// <param name="headers">Fields to be sent containing information about the ContentType and ContentEncoding of the file to upload.</param>
        /// <remarks>
        /// This method may throw a WebStorageException if the file name contains more than 11 characters,
        /// including the extension, if the file name does not consist of only letters and numbers,
        /// or if directory and/or subdirectory names are not within restrictions.
        /// </remarks>
        /// <exception cref="WebStorageException">Thrown when the file cannot be accessed or saved.</exception>
        /// <exception cref="WebStorageConnectionException">Thrown when the connection to the Service could not be established or the connection status was invalid.</exception>
        public void Put(string filePath, string directory, string subdirectory, Headers headers)
        {
            ValidateArgument(directory, "Directory");
            ValidateArgument(subdirectory, "Subdirectory");

            HandlePutRequest(filePath, directory, subdirectory, headers);
        }

        /// <summary>
        /// Reads a designated file from the AMT Web Storage.
        /// </summary>
        /// <param name="directory">
        /// The name of the directory in which the file to get is located.
        /// </param>
        /// <param name="subdirectory">
        /// The name of the subdirectory in which the file is located.
        /// </param>
        /// <param name="fileName">The name of the file to get.</param>
        /// <returns> The value of the requested file as a byte array.</returns>
        /// <remarks>
        /// If the directory or subdirectory names are not within restrictions then this method may throw a WebStorageException.
        /// </remarks>
        /// <exception cref="WebStorageException">Thrown when response is empty, the file or a resource could not be found.</exception>
        /// <exception cref="WebStorageConnectionException">Thrown when the connection to the Service could not be established or the connection status was invalid.</exception>
        public byte[] Get(string directory, string subdirectory, string fileName)
        {
            ValidateArgument(directory, "Directory");
            ValidateArgument(subdirectory, "Subdirectory");

            Uri requestUri = GetURI(directory, subdirectory, fileName);
            byte[] output = Send(HttpRequestMethod.GET, requestUri, null, null);
            return output;
        }

        /// <summary>
        /// Reads a designated file from the AMT Web Storage.
        /// </summary>
        /// <param name="directory">
        /// The name of the directory in which the file to get is located.
        /// </param>
        /// <param name="subdirectory">
        /// The name of the subdirectory in which the file is located.
        /// </param>
        /// <param name="fileName">The name of the file to get.</param>
        /// <returns> The value of the requested file as a string.</returns>
        /// <remarks>
        /// If the directory or subdirectory names are not within restrictions then this method may throw a WebStorageException.
        /// </remarks>
        /// <exception cref="WebStorageException">Thrown when response is empty, the file or a resource could not be found.</exception>
        /// <exception cref="WebStorageConnectionException">Thrown when the connection to the Service could not be established or the connection status was invalid.</exception>
        public string GetFileContent(string directory, string subdirectory, string fileName)
        {
            byte[] output = Get(directory, subdirectory, fileName);
            return Encoding.UTF8.GetString(output);
        }

        /// <summary>
        /// Reads all the metadata from a directory.
        /// </summary>
        /// <param name="directory">
        /// The name of the directory from which metadata will be obtained.
        /// </param>
        /// <param name="subdirectory">
        /// The name of the subdirectory from which metadata will be obtained.
        /// </param>
        /// <returns>Returns a response string that contains the metadata for all files within the specified directory/subdirectory.</returns>
        /// <exception cref="WebStorageException">Thrown when response is empty, the file or a resource could not be found.</exception>
        public string GetContent(string directory, string subdirectory)
        {
            // Both names are optional here, but a subdirectory is only accepted together with its
            // directory. Two empty names list the root.
            if (string.IsNullOrEmpty(directory) && !string.IsNullOrEmpty(subdirectory))
            {
                throw new WebStorageException("Directory name has not been provided.");
            }

            Uri requestUri = GetURI(directory, subdirectory, null);
            byte[] output = Send(HttpRequestMethod.GET, requestUri, null, null);
            return Encoding.UTF8.GetString(output);
        }

        /// <summary>
        /// Deletes the record of a designated file.
        /// </summary>
        /// <param name="directory">
        /// The name of the directory witin which the file to delete is located.
        /// Optional.
        /// </param>
        /// <param name="subdirectory">
        /// The name of the subdirectory which the file to delete is located.
        /// Optional. Cannot be null unless the parent directory was provided.
        /// </param>
        /// <param name="fileName">
        /// The name of the file to delete. Optional, unless the desired file is within a subdirectory.
        /// </param>
        /// <remarks>
        /// If the directory or subdirectory names are not within restrictions then this method may throw a WebStorageException.
        /// </remarks>
        /// <exception cref="WebStorageException">Thrown when response is empty, the file or a resource could not be found.</exception>
        /// <exception cref="WebStorageConnectionException">Thrown when the connection to the Service could not be established or the connection status was invalid.</exception>
        public void Delete(string directory, string subdirectory, string fileName)
        {
            // Delete also allows empty names; only the non-empty ones are validated.
            if (string.IsNullOrEmpty(directory) && !string.IsNullOrEmpty(subdirectory))
            {
                throw new WebStorageException("Must provide directory name.");
            }
            // An empty directory with a subdirectory was already rejected above.
            if (!string.IsNullOrEmpty(directory))
            {
                ValidateArgument(directory, "Directory");
            }
            if (!string.IsNullOrEmpty(subdirectory))
            {
                ValidateArgument(subdirectory, "Subdirectory");
            }
            Uri requestUri = GetURI(directory, subdirectory, fileName);
            // An empty body lets Mono's handler send the request again with the Digest answer.
            Send(HttpRequestMethod.DELETE, requestUri, new byte[0], 0);
        }

        /// <summary>
        /// Releases the resources used by this connection.
        /// </summary>
        /// <param name="disposing">True to release managed resources as well.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Dispose can be called repeatedly; only the first call releases anything.
            if (_disposed)
            {
                return;
            }

            // Managed objects are released only on an explicit Dispose. The finalizer path skips
            // them because they may already have been finalized.
            if (disposing)
            {
                _client?.Dispose();
                _client = null;
                _password?.Dispose();
            }

            _disposed = true;
        }

        /// <summary>
        /// Releases all resources used by this connection.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~WebStorageConnection()
        {
            Dispose(false);
        }

        /// <summary>
        /// Checks the validity of a TLS certificate, accepting self-signed certificates.
        /// </summary>
        private static bool SelfSignedCertificateCallback(X509Certificate certificate, SslPolicyErrors error)
        {
            if(certificate.Subject.Equals(certificate.Issuer))
            {
                return true;
            }

            if(error == SslPolicyErrors.None)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Prepares the PUT HTTP request.
        /// </summary>
        /// <param name="filePath">The path of the file to upload.</param>
        /// <param name="directory">
        /// Directory to store the file within this namespace. 
        /// Allows to create sub-directories within the namespace. Directory name cannot be "intel".
        /// </param>
        /// <param name="subdirectory">
        /// Subdirectory to be created within given directory.
        /// Allows to create subdirectories within the directories of each namespace.
        /// </param>
        /// <param name="headers">
        /// Fields to be sent containing information about the ContentType and ContentEncoding of the file to upload.
        /// </param>
        /// <remarks>
        /// If the directory or subdirectory names are not within restrictions then this method may throw a WebStorageException.
        /// </remarks>
        /// <exception cref="WebStorageException">Thrown when response is empty, the file or a resource could not be found.</exception>
        /// <exception cref="WebStorageConnectionException">Thrown when the connection to the Service could not be established or the connection status was invalid.</exception>        
        private void HandlePutRequest(string filePath, string directory, string subdirectory, Headers headers)
        {
            // This checks existence, non-zero size and the name rules before the file is opened.
            string fileName = GetFileName(filePath);
            Uri requestUri = GetURI(directory, subdirectory, fileName);

            // FileShare.Read lets other readers keep the file open during the upload, but not
            // writers.
            using (FileStream fileReader = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                bool fileMetadata = true;
                int bytesRead = 0;

                byte[] byteArray = new byte[MAX_CONTENT];
                do
                {
                    if (fileMetadata)
                    {
                        // Start the byte array with the header fields and fill the rest with the content of the file.
                        byte[] headersBytes = headers.GetBytes();
                        // Metadata longer than MAX_CONTENT makes Array.Copy throw. Metadata of
                        // exactly 6000 bytes leaves no room, so the read below returns 0 and the
                        // method throws.
                        Array.Copy(headersBytes, byteArray, headersBytes.Length);
                        
                        // Metadata and file data share the first 6000-byte body. With 60 metadata
                        // bytes and a 10000-byte file, the first PUT carries 60 + 5940 bytes, the
                        // second 4060, and the next read returns 0, which ends the loop.
                        bytesRead = fileReader.Read(byteArray, headersBytes.Length, byteArray.Length - headersBytes.Length);
                        // An empty file was already rejected by GetFileName, so zero here means
                        // the metadata left no space in the buffer.
                        if (bytesRead == 0)
                        {
                            throw new WebStorageException("Failed to read the contents of the file.");
                        }

                        Send(HttpRequestMethod.PUT, requestUri, byteArray, headersBytes.Length + bytesRead);
                        // The query is added once. Only the first body carries the metadata; every
                        // later chunk is sent to ".../name?append=".
                        requestUri = new Uri(requestUri.ToString() + "?append=");
                        fileMetadata = false;
                    }
                    else
                    {
                        // Reads fileStream into the byte array
                        bytesRead = fileReader.Read(byteArray, 0, byteArray.Length);

                        if (bytesRead != 0)
                        {
                            Send(HttpRequestMethod.PUT, requestUri, byteArray, bytesRead);
                        }
                    }
                }
                while (bytesRead != 0);
            }
        }

        /// <summary>
        /// Creates the message handler for HTTP requests based on whether Digest or Kerberos authentication is used.
        /// </summary>
        /// <returns>HttpClientHandler for this connection.</returns>
        private HttpClientHandler CreateHttpHandler()
        {
            CredentialCache myCache = null;
            WebRequestHandler httpHandler = new WebRequestHandler();
            // Once a request has authenticated, later requests to the same URI send credentials
            // without waiting for a challenge. This matters for the chunked PUT sequence.
            httpHandler.PreAuthenticate = true;

            // Manual means only the certificate added below is offered; none is chosen
            // automatically.
            httpHandler.ClientCertificateOptions = ClientCertificateOption.Manual;
            httpHandler.Proxy = _options.Proxy;
            if (_options.ClientCertificate != null)
            {
                httpHandler.ClientCertificates.Add(_options.ClientCertificate);
            }
            ServerCertificateValidationCallback validate = _options.ServerCertificateValidationCallback;
            if (validate != null)
            {
                httpHandler.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => validate(certificate, errors);
                // Mono's handler does not pass its callback on to its requests; the process-wide one does,
                // for this connection's own requests to its host and port, and checks any other as usual.
                if (Type.GetType("Mono.Runtime") != null)
                {
                    // The host is captured when the handler is built. A host change raises
                    // _changed, which rebuilds the handler together with this callback.
                    Uri host = _host;
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                        sender is HttpWebRequest request && request.RequestUri.Authority == host.Authority && request.Credentials == httpHandler.Credentials
                            ? validate(certificate, errors) : errors == SslPolicyErrors.None;
                }
            }

            switch (_auth)
            {
                case AuthenticationScheme.Digest:
                    myCache = new CredentialCache();
                    // The credential gets its own copy of the password, so it survives later
                    // disposal of _password by the Password setter or Dispose. The cache key
                    // "Digest" comes from the enum name and must match the server's challenge
                    // scheme.
                    myCache.Add(this._host, this._auth.ToString(), new NetworkCredential(this._username, this._password.Copy()));
                    break;
                case AuthenticationScheme.Kerberos:
                    // Check whether username contains 'DOMAIN\' information.
                    // 'Negotiate' challenge requires username='domain\username' or 'username' and empty password.
                    int ix = _username.IndexOf('\\');
                    string domainName = null;
                    string userName = null;
                    if (ix > 0)
                    {
                        domainName = _username.Substring(0, ix);
                        userName = _username.Substring(ix + 1);
                    }

                    if (domainName != null && (!domainName.Equals(string.Empty)))
                    {
                        myCache = new CredentialCache();
                        myCache.Add(
                            this._host,
                            KERBEROS_AUTH,
                            new NetworkCredential(userName, _password.Copy(), domainName));
                    }

                    // Add Custom target name if the AuthenticationManager doesn't already contain it
                    if (!AuthenticationManager.CustomTargetNameDictionary.ContainsKey(this._host.OriginalString) && this._host != null && this._host.Authority != null)
                    {
                        string spn = "HTTP/" + this._host.Authority.ToUpper();
                        AuthenticationManager.CustomTargetNameDictionary.Add(this._host.OriginalString, spn);
                    }
                    httpHandler.PreAuthenticate = true;
                    break;
            }

            if (myCache != null)
            {
                httpHandler.Credentials = myCache;
            }
            else
            {
                // Without an explicit cache, for example Kerberos with no domain in the user name,
                // the handler uses the default network credentials of the current security
                // context.
                httpHandler.Credentials = CredentialCache.DefaultNetworkCredentials.GetCredential(this._host, KERBEROS_AUTH);
            }

            return httpHandler;
        }

        /// <summary>
        /// Configures the HttpClient.
        /// </summary>
        private void CreateHttpClient()
        {
            _client = new HttpClient(CreateHttpHandler());
            _client.BaseAddress = _host;
            // TimeOut is taken as milliseconds and applies to each request.
            _client.Timeout = TimeSpan.FromMilliseconds(_options.TimeOut);

            // The connection is kept open so that successive chunked PUTs can reuse it.
            _client.DefaultRequestHeaders.ConnectionClose = false;
            _client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("*/*"));
            _client.DefaultRequestHeaders.Add("Accept-Encoding", "gzip, deflate");
            _client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue() { NoCache = true };
            _client.DefaultRequestHeaders.Connection.Add("keep-alive");
        }
        /// <summary>
        /// Sends an HTTP request to access or change a resource on AMT Web Storage and waits for the response.
        /// </summary>
        /// <param name="method">The HTTP request method.</param>
        /// <param name="address">The request URI for the resource on which the request operates.</param>
        /// <param name="data">The data to be sent.</param>
        /// <returns>The server's response.</returns>
        /// <remarks>
        ///Thrown when response is empty, the file or a resource could not be found.
        /// </remarks>
        private byte[] Send(HttpRequestMethod method, Uri address, byte[] data, int? dataLength)
        {
            // The async send runs on the thread pool so that blocking here does not wait on a
            // caller's synchronization context. GetResult rethrows the original exception, not an
            // AggregateException.
            return System.Threading.Tasks.Task.Run(() => SendAsync(method, address, data, dataLength)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Sends an HTTP request to access or change a resource on AMT Web Storage.
        /// </summary>
        /// <param name="method">The HTTP request method.</param>
        /// <param name="address">The request URI for the resource on which the request operates.</param>
        /// <param name="data">The data to be sent.</param>
        /// <returns>The server's response.</returns>
        /// <remarks>
        ///Thrown when response is empty, the file or a resource could not be found.
        /// </remarks>
        private async System.Threading.Tasks.Task<byte[]> SendAsync(HttpRequestMethod method, Uri address, byte[] data, int? dataLength)
        {
            byte[] responseArr = null;
            HttpStatusCode statusCode = HttpStatusCode.OK;

            // Every setter that alters host, scheme, credentials or authentication raises
            // _changed. The client is rebuilt so that the handler picks up the new settings before
            // this request.
            if (_changed)
            {
                _client?.Dispose();
                _client = null;
                _changed = false;
            }

            if (_client == null)
            {
                CreateHttpClient();
            }

            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method.ToString()), address))
                {
                    // GET passes no data and sends no body. DELETE passes an empty array with
                    // length 0, which sends a body with Content-Length 0.
                    if (data != null && dataLength != null)
                    {
                        // Needs to be created every time we send a PUT request because of .remove()
                        var content = new ByteArrayContent(data, 0, (int)dataLength);
                        content.Headers.Remove(CONTENT_TYPE_HEADER);
                        content.Headers.Add(CONTENT_TYPE_HEADER, CONTENT_TYPE_VALUE);
                        content.Headers.Add(CONTENT_LENGTH_HEADER, dataLength.ToString());
                        request.Content = content;
                    }

                    using (HttpResponseMessage response = await _client.SendAsync(request).ConfigureAwait(false))
                    {
                        // The body is read before EnsureSuccessStatusCode throws, so the catch
                        // below can still see it and choose its message by status.
                        responseArr = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        statusCode = response.StatusCode;
                        response.EnsureSuccessStatusCode();
                    }
                }
            }
            catch (HttpRequestException wce)
            {
                // A non-empty error body selects the 404 or connection message. When no response
                // arrived at all, responseArr is null and the generic request message is used.
                if (responseArr != null && responseArr.Length != 0)
                {
                    if (statusCode == HttpStatusCode.NotFound)
                    {
                        throw new WebStorageConnectionException(string.Format("File at {0} not found. Returned Status: {1} {2}", address.AbsolutePath, (int)statusCode, statusCode), wce);
                    }

                    throw new WebStorageConnectionException(string.Format("Failed to establish connection to the AMT. Returned Status: {0} {1}", (int)statusCode, statusCode), wce);
                }

                throw new WebStorageConnectionException(string.Format("Failed to perform {0} request. Reason: {1} {2}", method, (int)statusCode, statusCode), wce);
            }
            catch (Exception e)
            {
                throw new WebStorageException(string.Format("Failed to perform {0} request.", method), e);
            }
            return responseArr;
        }
        #region helpers
        private string GetHostUriString(string host)
        {
            string scheme = _secure ? "https://" : "http://";
            string port = _secure ? "16993" : "16992";
            if (Uri.CheckHostName(host) == UriHostNameType.IPv6)
            {
                return scheme + "[" + host + "]" + ":" + port + "/" + MAIN_DIRECTORY + "/";
            }
            else
            {
                return scheme + host + ":" + port + "/" + MAIN_DIRECTORY + "/";
            }
        }


        /// <summary>
        /// Get the Uri for given resource. 
        /// </summary>
        /// <param name="directory">Optional.</param>
        /// <param name="subdirectory">Optional.</param>
        /// <param name="fileName">Optional.</param>
        /// <returns>Uri to the requested resource.</returns>
        private Uri GetURI(string directory, string subdirectory, string fileName)
        {
            // OriginalString always ends with "/amt-storage/", so parts can be appended directly:
            // "docs", "v1", "a.png" give ".../amt-storage/docs/v1/a.png". An empty fileName yields
            // a directory URI.
            StringBuilder sb = new StringBuilder(_host.OriginalString);
            if (!string.IsNullOrEmpty(directory))
            {
                sb.Append(directory + "/");
            }
            if (!string.IsNullOrEmpty(subdirectory))
            {
                sb.Append(subdirectory + "/");
            }
            if (!string.IsNullOrEmpty(fileName))
            {
                sb.Append(fileName);
            }

            return new Uri(sb.ToString());
        }

        /// <summary>
        /// Maps HTTP request headers to file headers.
        /// </summary>
        /// <param name="filePath">The path to be mapped. Content-Type will by mapped from the file's extension.</param>
        /// <param name="webUILinkName">Name of the csv file which will be mapped to Link header.</param>
        /// <returns>Mapped HTTP request headers.</returns>
        /// <remarks>
        /// If file's extension is not valid then this method may throw a WebStorageException.
        /// </remarks>
        /// <exception cref="WebStorageException">Thrown when the file's extension is not valid.</exception>
        private Headers GetHeaders(string filePath, string webUILinkName)
        {
            Headers headers = new Headers();
            string fileExtension = GetFileExtension(filePath);
            // The extension is lowercased before lookup. A file with no extension yields "", which
            // is not in the table and throws.
            if (_contentTypeDictionary.ContainsKey(fileExtension))
            {
                headers.ContentType = _contentTypeDictionary[fileExtension];
            }
            else
            {
                throw new WebStorageException("Invalid file extension.");
            }

            // Compressed files are sent with Content-Type text/html from the table plus
            // Content-Encoding gzip.
            if (fileExtension.CompareTo(".gzip") == 0 || fileExtension.CompareTo(".gz") == 0)
            {
                headers.ContentEncoding = "gzip";
            }

            if (!string.IsNullOrEmpty(webUILinkName))
            {
                headers.Link = webUILinkName;
            }
            return headers;
        }

        /// <summary>
        /// Sets the current files extensions mapped to HTTP Content-Type request headers.
        /// </summary>
        private void SetContentTypeOptions()
        {
            if (_contentTypeDictionary == null)
            {
                // The table is built once per instance; both constructors call this.
                _contentTypeDictionary = new Dictionary<string, string>
                {
                    { ".js", "application/javascript" },
                    { ".jsx", "text/jscript" },
                    { ".css", "text/css" },
                    { ".htm", "text/html" },
                    { ".html", "text/html" },
                    { ".gzip", "text/html" },
                    { ".gz", "text/html" },
                    { ".jpg", "image/jpeg" },
                    { ".jpeg", "image/jpeg" },
                    { ".png", "image/png" },
                    { ".bmp", "image/bmp" },
                    { ".gif", "image/gif" },
                    { ".ico", "image/x-icon" },
                    { ".xml", "application/xml" },
                    { ".xls", "application/vnd.ms-excel" },
                    { ".pdf", "application/pdf" },
                };
            }
        }

        /// <summary>
        /// Get the file extension of the given path.
        /// </summary>
        /// <param name="filePath">Path to get the extension from.</param>
        /// <returns>File extention as string. Never returns null.</returns>
        private string GetFileExtension(string filePath)
        {
            return Path.GetExtension(filePath).ToLower();
        }

        /// <summary>
        /// Get the file name from a given path. This method also validates the file in the file path.
        /// </summary>
        /// <param name="filePath">Path to get the file name from.</param>
        /// <returns>The file name (including the extension) as string. Never returns null.</returns>
        /// <remarks>
        /// If the file is not valid or does not comply with the AMT requirements then this method may throw a WebStorageException.
        /// </remarks>
        /// <exception cref="WebStorageException">Thrown when the file is empty, when its name contains more than 11 characters or contains not allowed characters.</exception>
        private string GetFileName(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new WebStorageException("File not found.");
            }

            FileInfo file = new FileInfo(filePath);
            if (file.Length == 0)
            {
                throw new WebStorageException("The selected file is empty.");
            }

            string name = Path.GetFileName(filePath);
            // Counted with the extension: "report.html" (11) passes and "report1.html" (12)
            // throws.
            if (name.Length > MAX_LENGTH)
            {
                throw new WebStorageException("Filename, including extension, can contain only up to 11 characters.");
            }

            // Only the part before the last dot is checked, so "a.b.png" fails on "a.b" and
            // "my-file.png" fails on the hyphen.
            string nameOnly = Path.GetFileNameWithoutExtension(filePath);
            if (!_lettersAndDigits.IsMatch(nameOnly))
            {
                throw new WebStorageException("File name can contain only letters and numbers.");
            }

            return name;
        }

        /// <summary>
        /// Validate a given argument. AMT requires for example directory and subdirectory names to be
        /// not null or empty, not containg more than 11 chars and not containing not allowed characters.
        /// </summary>
        /// <param name="arg">String to validate.</param>
        /// <param name="argName">Name of the argument to validate. This is needed to report a sensible error message.</param>
        /// <remarks>
        /// If the directory or subdirectory names are not within restrictions then this method may throw a WebStorageException.
        /// </remarks>
        /// <exception cref="WebStorageException">
        /// Thrown when argument is null or empty, when it contains more than 11 characters, is equal to the reserved Intel's 
        /// directory name or contains not allowed characters.
        /// </exception>
        private void ValidateArgument(string arg, string argName)
        {
            // The checks run in a fixed order: empty, length, reserved name, then characters. A
            // 12-character "intel" variant therefore reports the length error.
            if (string.IsNullOrEmpty(arg))
            {
                throw new WebStorageException(argName + " name cannot be null or an empty string.");
            }

            if (arg.Length > MAX_LENGTH)
            {
                throw new WebStorageException(argName + " name can contain up to 11 characters.");
            }

            // The comparison is case-insensitive: "INTEL" and "Intel" are rejected, while "intel1"
            // passes the reserved check.
            if (arg.ToLower().CompareTo(INTEL_RESERVED) == 0)
            {
                throw new WebStorageException("'Intel' namespace is reserved for Intel use only.");
            }

            if (!_lettersAndDigits.IsMatch(arg))
            {
                throw new WebStorageException(argName + " name can contain only letters and numbers.");
            }
        }
        #endregion
    }
}
