using System;

namespace Intel.WebStorage
{
    /// <summary>
    /// Disposable; dispose the connection when finished with it.
    /// </summary>
    public interface IWebStorageConnection : IDisposable
    {
        // Summary:
        //      The mandatory argument contains host name to which the WebStorage clients will connect
        string Host { get; set; } 

        // Summary:
        //      Gets or sets the account user name
        // Parameters:
        //   _userName
        // Return value:
        // May return empty value ("") if not set to allow dynamic authenticate clients
        // If set, WebStorageg will validate you are using the same user name that was registered with
        string UserName { get; set; }

        // Summary:
        //      Gets or sets the account password
        // May return empty value ("") if not set to allow dynamic authenticate clients
        // If set, WebStorageg will validate you are using the same password that was registered with
        System.Security.SecureString Password { get; set; }

        // Summary:
        //      Gets or sets an AuthenticationScheme enumeration value, which represents the authentication method that WebStorage will use.
        // Accepted Values:
        //      Kerberos, Digest
        AuthenticationScheme Authentication { get; set; }

        // Summary: 
        //      Gets or sets a bool param to indicate whether the user is using HTTP or HTTPS 
        // Accepted Values:
        //      true, false
        bool Secure { get; set; }

        // Summary:
        //      Gets a WebStorageConnectionOptions object which can be used for manipulating proxy server address, user name and password
        //      client side or machine certificates for presenting client identity to the WebStorage server or service
        // May contain null
        IWebStorageConnectionOptions Options { get; }

        // Summary:
        //      This method copies specified files with Web Storage
        // Parameters:
        //   filePath
        void Put(string filePath);

        // Summary:
        //      This method copies specified files with Web Storage, with given headers
        // Parameters:
        //   filePath
        //
        //   headers
        void Put(string filePath, Headers headers);

        // Summary:
        //      This method copies specified files with Web Storage
        // Parameters:
        //   filePath
        //
        //   directory
        //
        //   subdirectory
        //
        //   webUILinkName
        void Put(string filePath, string directory, string subdirectory, string webUILinkName);

        // Summary:
        //      This method copies specified files with Web Storage, with the given headers
        // Parameters:
        //   filePath
        //
        //   directory
        //
        //   subdirectory
        //
        //   headers
        void Put(string filePath, string directory, string subdirectory, Headers headers);

        // Summary:
        //      Retrieves ressources from the server of the specified file, under the specified folder and subdirectory
        // Parameters:
        //   directory
        //
        //   subdirectory
        //
        //   fileName
        // Return:
        //   A collection of ressources.
        byte[] Get(string directory, string subdirectory, string fileName);

        // Summary:
        //      Retrieves the content of the specified file, under the specified directory and subdirectory
        // Parameters:
        //   directory
        //
        //   subdirectory
        //
        //   fileName
        // Return:
        //   A string containing the file content
        string GetFileContent(string directory, string subdirectory, string fileName);

        //. Summary:
        //      Retrieves the content from within the specifid directory and subdirectory folder
        string GetContent(string directory, string subdirectory);

        // Summary:
        //      Delete the specified ressource from the server
        // Parameters:
        //   directory
        //
        //   subdirectory
        //
        //   fileName
        void Delete(string directory, string subdirectory, string fileName);
    }
}
