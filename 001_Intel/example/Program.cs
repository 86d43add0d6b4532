/*
 * Parses six positional arguments and optional flags, opens a WebStorageConnection, and runs a
 * fixed series of calls on it. Each call is wrapped by Step so the console shows which call ran
 * and whether it finished. The proxy and client certificate options are set on the connection
 * before any call. A WebStorageException from any step stops the series, prints its message chain
 * to standard error and exits with 1. Bad arguments exit with 2, and a full run exits with 0.
 */
using System;
using System.IO;
using System.Security;
using Intel.WebStorage;

namespace WebStorageExample
{
    /// <summary>
    /// Walks through every public call of WebStorageConnection: the four Put forms, Get,
    /// GetFileContent, GetContent and Delete, printing what comes back.
    /// </summary>
    internal static class Program
    {
        private const string USAGE =
            "Usage: WebStorageExample HOST USER PASSWORD FILE DIRECTORY SUBDIRECTORY\n" +
            "       [--https] [--proxy URL [--proxy-user USER --proxy-password PASSWORD]] [--cert CN]";

        private static int Main(string[] args)
        {
            if (args.Length < 6)
            {
                Console.Error.WriteLine(USAGE);
                return 2;
            }
            string host = args[0], user = args[1], password = args[2], file = args[3], directory = args[4], subdirectory = args[5];
            bool https = false;
            string proxy = null, proxyUser = null, proxyPassword = null, certificateName = null;
            for (int i = 6; i < args.Length; i++)
            {
                string option = args[i];
                if (option == "--https")
                {
                    https = true;
                    continue;
                }
                // Every option except --https needs a value after it, so such an option in last
                // place is a usage error; for example, a trailing "--proxy" returns 2.
                if (i + 1 >= args.Length)
                {
                    Console.Error.WriteLine(USAGE);
                    return 2;
                }
                switch (option)
                {
                    // The pre-increment takes the value and moves i past it, so the loop does not
                    // read the value as an option.
                    case "--proxy": proxy = args[++i]; break;
                    case "--proxy-user": proxyUser = args[++i]; break;
                    case "--proxy-password": proxyPassword = args[++i]; break;
                    case "--cert": certificateName = args[++i]; break;
                    default:
                        Console.Error.WriteLine("Unknown option " + option + "\n" + USAGE);
                        return 2;
                }
            }

            try
            {
                // The https flag is passed twice: once for the scheme and once as
                // acceptSelfSignedCert, so both switch together.
                using (WebStorageConnection connection = new WebStorageConnection(host, user, ToSecureString(password), https, acceptSelfSignedCert: https))
                {
                    // Proxy user and password are applied only when --proxy is given; on their own
                    // they are ignored.
                    if (proxy != null)
                    {
                        connection.Options.ProxyAddress = proxy;
                        connection.Options.ProxyUser = proxyUser;
                        // ToSecureString turns a missing proxy password into an empty SecureString
                        // rather than null.
                        connection.Options.ProxyPassword = ToSecureString(proxyPassword);
                    }
                    if (certificateName != null)
                    {
                        connection.Options.ClientCertificateCommonName = certificateName;
                    }

                    // Put takes the local path, but Get, GetFileContent and Delete name the stored
                    // file by its file name alone; for example, "C:\data\a.bin" becomes "a.bin".
                    string name = Path.GetFileName(file);
                    Headers headers = new Headers { ContentType = "application/octet-stream", CacheControl = "no-cache" };

                    // Each second Put replaces the first one's file, so the listing shows the custom
                    // headers at the top and the extension's Content-Type and the link in the subdirectory.
                    Step("Put(file)", () => connection.Put(file));
                    Step("Put(file, headers)", () => connection.Put(file, headers));
                    Step("Put(file, directory, subdirectory, headers)", () => connection.Put(file, directory, subdirectory, headers));
                    Step("Put(file, directory, subdirectory, webUILinkName)", () => connection.Put(file, directory, subdirectory, "example.csv"));
                    Step("GetContent(null, null)", () => Console.WriteLine(connection.GetContent(null, null)));
                    Step("GetContent(directory, subdirectory)", () => Console.WriteLine(connection.GetContent(directory, subdirectory)));
                    Step("Get(directory, subdirectory, file)", () => Console.WriteLine(connection.Get(directory, subdirectory, name).Length + " bytes"));
                    Step("GetFileContent(directory, subdirectory, file)", () => Console.WriteLine(connection.GetFileContent(directory, subdirectory, name)));
                    Step("Delete(directory, subdirectory, file)", () => connection.Delete(directory, subdirectory, name));
                    Step("Delete(directory, null, null)", () => connection.Delete(directory, null, null));
                    Step("Delete(null, null, file)", () => connection.Delete(null, null, name));
                    Step("GetContent(null, null)", () => Console.WriteLine(connection.GetContent(null, null)));
                }
                // The return sits inside the using block, so the connection is disposed before 0
                // is returned.
                return 0;
            }
            catch (WebStorageException e)
            {
                Console.Error.WriteLine("Error: " + e.Message);
                // Walks the whole InnerException chain, printing one indented line per level, so
                // the root cause is shown as well.
                for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
                {
                    Console.Error.WriteLine("  caused by: " + inner.Message);
                }
                return 1;
            }
        }

        /// <summary>
        /// If the action throws, "done" is not printed, so the last "==" line without a "done"
        /// names the call that failed.
        /// </summary>
        private static void Step(string call, Action action)
        {
            Console.WriteLine("== " + call);
            action();
            Console.WriteLine("   done");
        }

        /// <summary>
        /// A null input gives an empty SecureString.
        /// </summary>
        private static SecureString ToSecureString(string text)
        {
            SecureString secure = new SecureString();
            foreach (char c in text ?? string.Empty)
            {
                secure.AppendChar(c);
            }
            return secure;
        }
    }
}
