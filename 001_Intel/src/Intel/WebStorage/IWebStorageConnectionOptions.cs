using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Intel.WebStorage
{
    /// <summary>
    /// Exposed to COM as a dual interface under a fixed GUID, so adding, removing or reordering
    /// members changes the interface COM clients see.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.Guid("58A73241-12B8-4d6d-BA33-F8492A085E24")]
    public interface IWebStorageConnectionOptions
    {
        // Summary:
        //      Gets or sets the time to wait to get the XML response from the server.
        // Parameters:
        //   _timeout
        //
        // Returns:
        //     int value that represent the length of time to wait for a server response.
        int TimeOut { get; set; }

        // Summary:
        //      Gets or sets the proxy address
        string ProxyAddress { get; set; }

        // Summary:
        //      Gets or sets the proxy username
        string ProxyUser { get; set; }

        // Summary:
        //      Gets or sets the proxy password
        System.Security.SecureString ProxyPassword { get; set; }

        // Summary:
        //      Gets or sets the common name (CN) of the client certificate to use. 
        string ClientCertificateCommonName { get; set; }

        // Summary:
        //      Gets or sets the client certificate to use.
        X509Certificate2 ClientCertificate { get; set; }

        // Summary:
        //      Gets or sets the server certificate validation callback. 
        ServerCertificateValidationCallback ServerCertificateValidationCallback { get; set; }
    }
}
