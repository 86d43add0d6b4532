using System.Security;

namespace Intel.WebStorage
{
    //summary
    //This object represents the various request methods of an HTTP request.
    public enum HttpRequestMethod
    {
        /// <summary>
        /// Values map to the HTTP verbs used for upload, download and delete.
        /// </summary>
        PUT,
        GET,
        DELETE
    }

    // Summary:
    //      Defines the supported Authentication schemes
    public enum AuthenticationScheme
    {
        /// <summary>
        /// Digest is the zero value, so a default AuthenticationScheme is Digest.
        /// </summary>
        Digest,
        Kerberos
    }
}
