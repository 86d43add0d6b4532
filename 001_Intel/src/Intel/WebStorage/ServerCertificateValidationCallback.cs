using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace Intel.WebStorage
{
    /// <summary> 
    /// Delegate of the method used to decide whether to accept the server certificate. 
    /// </summary> 
    /// <param name="certificate">Server certificate.</param> 
    /// <param name="errors">SslPolicyErrors indicating error status.</param> 
    /// <returns>true to accept, false to reject.</returns> 
    public delegate bool ServerCertificateValidationCallback(X509Certificate certificate, SslPolicyErrors errors);
}
