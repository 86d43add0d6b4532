using System;
using System.IO;
using System.Security;
using Intel.WebStorage;
using Xunit;

/// <summary>
/// One stand-in firmware for the whole class, started with an authenticating proxy.
/// </summary>
public sealed class AmtDeviceFixture : IDisposable
{
    public const string ProxyUser = "proxyuser";
    public const string ProxyPassword = "ProxyPass1";
    public readonly StandIn Device = new StandIn("--proxy-user", ProxyUser, "--proxy-password", ProxyPassword);

    public void Dispose()
    {
        Device.Dispose();
    }
}

public class WebStorageTests : IClassFixture<AmtDeviceFixture>, IDisposable
{
    private const string HOST = "127.0.0.1";
    private const string USER = "admin";
    private const string PASSWORD = "P@ssw0rd1";
    private const string PROXY = "http://127.0.0.1:3128";
    /// <summary>
    /// A GUID makes the folder name unique for each test instance.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "WebStorageTests" + Guid.NewGuid().ToString("N"));

    public WebStorageTests()
    {
        Directory.CreateDirectory(_folder);
    }

    public void Dispose()
    {
        Directory.Delete(_folder, true);
    }

    private static SecureString Secure(string text)
    {
        SecureString secure = new SecureString();
        foreach (char c in text)
        {
            secure.AppendChar(c);
        }
        return secure;
    }

    /// <summary>
    /// Without further options, the connection uses plain HTTP and only a certificate check that is
    /// not relaxed.
    /// </summary>
    private static WebStorageConnection Connect(bool secure = false, bool acceptSelfSignedCert = false)
    {
        return new WebStorageConnection(HOST, USER, Secure(PASSWORD), secure, acceptSelfSignedCert);
    }

    private static void UseProxy(WebStorageConnection connection, string password)
    {
        connection.Options.ProxyAddress = PROXY;
        connection.Options.ProxyUser = AmtDeviceFixture.ProxyUser;
        connection.Options.ProxyPassword = Secure(password);
    }

    private string NewFile(string name, int size)
    {
        string path = Path.Combine(_folder, name);
        byte[] content = new byte[size];
        // The generator is seeded with the size, so files of equal size get equal bytes.
        new Random(size).NextBytes(content);
        File.WriteAllBytes(path, content);
        return path;
    }

    [Theory]
    [InlineData("logo.png", "image/png", null)]
    [InlineData("page.gz", "text/html", "gzip")]
    public void Put_SendsFileInChunks_WithHeadersFromExtension(string name, string contentType, string encoding)
    {
        string path = NewFile(name, 15000);
        using (WebStorageConnection connection = Connect())
        {
            // Content-Type and Content-Encoding come from the extension: .png gives image/png, and
            // .gz gives text/html with gzip. The last argument appears in the listing as a link.
            connection.Put(path, "upload", "files", "upload.csv");

            Assert.Equal(File.ReadAllBytes(path), connection.Get("upload", "files", name));
            string listing = connection.GetContent("upload", "files");
            Assert.Contains("<h>Content-Type:" + contentType + "</h>", listing);
            // Content-Encoding must appear only for the row that names one.
            Assert.Equal(encoding != null, listing.Contains("<h>Content-Encoding:" + encoding + "</h>"));
            Assert.Contains("<link>upload.csv</link>", listing);
        }
    }

    [Fact]
    public void Put_WithHeaders_StoresTheGivenHeaders()
    {
        string path = NewFile("given.htm", 100);
        Headers headers = new Headers { ContentType = "application/octet-stream", CacheControl = "no-store" };
        using (WebStorageConnection connection = Connect())
        {
            connection.Put(path, headers);

            string listing = connection.GetContent(null, null);
            // The listing entry holds the file name, its size and exactly the text of
            // Headers.ToString.
            Assert.Contains("<file name=\"given.htm\" size=\"100\">" + headers + "</file>", listing);
        }
    }

    [Fact]
    public void GetFileContent_ReturnsText_AndMissingFileThrows()
    {
        string path = Path.Combine(_folder, "hello.htm");
        File.WriteAllText(path, "<p>Hello, web storage</p>");
        using (WebStorageConnection connection = Connect())
        {
            // The cast to string selects the Put overload whose last parameter is a string, since
            // a bare null could match more than one overload.
            connection.Put(path, "read", "back", (string)null);

            Assert.Equal("<p>Hello, web storage</p>", connection.GetFileContent("read", "back", "hello.htm"));
            // Reading a file that was never uploaded throws WebStorageConnectionException.
            Assert.Throws<WebStorageConnectionException>(() => connection.Get("read", "back", "missing.htm"));
        }
    }

    [Fact]
    public void GetContent_ListsOnlyTheFilesOfTheDirectory()
    {
        using (WebStorageConnection connection = Connect())
        {
            connection.Put(NewFile("first.xml", 10), "list", "mine", (string)null);
            connection.Put(NewFile("second.css", 20), "list", "mine", (string)null);
            connection.Put(NewFile("other.js", 30), "list", "other", (string)null);

            // A listing with a subdirectory shows only that subdirectory; a null subdirectory
            // lists all subdirectories of the directory.
            string listing = connection.GetContent("list", "mine");
            Assert.Contains("list/mine/first.xml", listing);
            Assert.Contains("list/mine/second.css", listing);
            Assert.DoesNotContain("other.js", listing);
            Assert.Contains("list/other/other.js", connection.GetContent("list", null));
        }
    }

    [Fact]
    public void Delete_RemovesFileAndDirectory()
    {
        using (WebStorageConnection connection = Connect())
        {
            connection.Put(NewFile("gone.htm", 10), "trash", "bin", (string)null);
            connection.Put(NewFile("kept.htm", 10), "trash", "bin", (string)null);
            connection.Put(NewFile("top.htm", 10));

            connection.Delete("trash", "bin", "gone.htm");
            Assert.Throws<WebStorageConnectionException>(() => connection.Get("trash", "bin", "gone.htm"));
            Assert.Equal(10, connection.Get("trash", "bin", "kept.htm").Length);

            // Deleting with only a directory removes its subdirectories and their files.
            connection.Delete("trash", null, null);
            Assert.Throws<WebStorageConnectionException>(() => connection.Get("trash", "bin", "kept.htm"));

            connection.Delete(null, null, "top.htm");
            Assert.DoesNotContain("top.htm", connection.GetContent(null, null));
            // Deleting a file that is already gone throws.
            Assert.Throws<WebStorageConnectionException>(() => connection.Delete(null, null, "top.htm"));
        }
    }

    [Fact]
    public void Https_HandsTheCertificateCallbackToTheConnection()
    {
        string path = NewFile("secure.htm", 7000);
        // Accepting self-signed certificates lets the upload and read back succeed over HTTPS.
        using (WebStorageConnection selfSigned = Connect(secure: true, acceptSelfSignedCert: true))
        {
            selfSigned.Put(path, "tls", "files", (string)null);
            Assert.Equal(File.ReadAllBytes(path), selfSigned.Get("tls", "files", "secure.htm"));
        }
        using (WebStorageConnection strict = Connect(secure: true))
        {
            Assert.ThrowsAny<WebStorageException>(() => strict.GetContent(null, null));
        }
        int calls = 0;
        using (WebStorageConnection own = Connect(secure: true))
        {
            // A callback set on the options replaces the built-in check. It must be called at
            // least once for the request to go through.
            own.Options.ServerCertificateValidationCallback = (certificate, errors) =>
            {
                calls++;
                return true;
            };
            own.GetContent(null, null);
        }
        Assert.NotEqual(0, calls);
    }

    [Theory]
    [InlineData(AmtDeviceFixture.ProxyPassword, true)]
    [InlineData("WrongPass1", false)]
    public void Proxy_CarriesTheRequestWithItsCredentials(string proxyPassword, bool accepted)
    {
        string path = NewFile("proxied.htm", 100);
        using (WebStorageConnection connection = Connect())
        {
            UseProxy(connection, proxyPassword);
            connection.Host = "managed-pc"; // a loopback address never goes through a proxy

            Exception error = Record.Exception(() => connection.Put(path, "proxy", "files", (string)null));

            // The right proxy password gives no exception; the wrong one gives
            // WebStorageConnectionException.
            Assert.Equal(accepted ? null : typeof(WebStorageConnectionException), error?.GetType());
        }
    }

    /// <summary>
    /// Each row must be refused: a ten-letter base name, an underscore, a .txt extension, an empty
    /// file, a file that does not exist, the directory "Intel", a twelve-letter directory, a hyphen
    /// in the subdirectory, and an empty directory.
    /// </summary>
    [Theory]
    [InlineData("abcdefghij.htm", 10, "docs", "v1")]
    [InlineData("bad_name.htm", 10, "docs", "v1")]
    [InlineData("notes.txt", 10, "docs", "v1")]
    [InlineData("empty.htm", 0, "docs", "v1")]
    [InlineData("absent.htm", -1, "docs", "v1")]
    [InlineData("notes.htm", 10, "Intel", "v1")]
    [InlineData("notes.htm", 10, "abcdefghijkl", "v1")]
    [InlineData("notes.htm", 10, "docs", "sub-dir")]
    [InlineData("notes.htm", 10, "", "v1")]
    public void Put_RefusesInvalidFileOrDirectory(string name, int size, string directory, string subdirectory)
    {
        // A negative size means the path is used without creating the file.
        string path = size < 0 ? Path.Combine(_folder, name) : NewFile(name, size);
        using (WebStorageConnection connection = Connect())
        {
            Assert.Throws<WebStorageException>(() => connection.Put(path, directory, subdirectory, (string)null));
        }
    }

    [Theory]
    [InlineData("Content-Type")]
    [InlineData("Content-Encoding")]
    [InlineData("Content-Disposition")]
    [InlineData("Cache-Control")]
    [InlineData("X-Frame-Options")]
    public void Headers_LimitEachFieldTo256Characters(string field)
    {
        Headers headers = new Headers();
        // Sets the header property that matches the field name; the default branch covers
        // X-Frame-Options.
        void Set(string value)
        {
            switch (field)
            {
                case "Content-Type": headers.ContentType = value; break;
                case "Content-Encoding": headers.ContentEncoding = value; break;
                case "Content-Disposition": headers.ContentDisposition = value; break;
                case "Cache-Control": headers.CacheControl = value; break;
                default: headers.XFrameOptions = value; break;
            }
        }

        Set(new string('a', 256));
        // 256 characters are accepted and 257 throw, while the earlier 256-character value stays
        // in the output as "<h>Field:value</h>".
        Assert.Throws<WebStorageException>(() => Set(new string('b', 257)));
        Assert.Contains("<h>" + field + ":" + new string('a', 256) + "</h>", headers.ToString());
    }

    [Theory]
    [InlineData(4999, false)]
    [InlineData(5000, true)]
    [InlineData(100000, true)]
    [InlineData(100001, false)]
    public void TimeOut_AcceptsOnlyFrom5To100Seconds(int timeOut, bool accepted)
    {
        using (WebStorageConnection connection = Connect())
        {
            // Sets a known value first, so a refused row can show that 20000 is kept. Rows 4999
            // and 100001 are refused; the bounds 5000 and 100000 are accepted.
            connection.Options.TimeOut = 20000;

            Exception error = Record.Exception(() => connection.Options.TimeOut = timeOut);

            Assert.Equal(accepted, error == null);
            Assert.Equal(accepted ? timeOut : 20000, connection.Options.TimeOut);
        }
    }

    [Fact]
    public void Kerberos_TakesAnEmptyAccount()
    {
        // Kerberos accepts an empty user name and an empty password.
        using (WebStorageConnection connection = new WebStorageConnection("amt.example.com", "", new SecureString(), false, AuthenticationScheme.Kerberos))
        {
            Assert.Equal(AuthenticationScheme.Kerberos, connection.Authentication);
            Assert.Equal("", connection.UserName);
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RefusedUserName_DoesNotStaySet(bool proxyUser)
    {
        string path = NewFile("users.htm", 10);
        // Thirty-three characters are refused for both the user name and the proxy user.
        string tooLong = new string('u', 33);
        using (WebStorageConnection connection = Connect())
        {
            // The proxy user is set first, so the proxy row can show that the old value remains.
            connection.Options.ProxyUser = AmtDeviceFixture.ProxyUser;
            Action refused = proxyUser ? (Action)(() => connection.Options.ProxyUser = tooLong) : () => connection.UserName = tooLong;

            Assert.Throws<WebStorageException>(refused);
            // Neither property may hold the refused name after the exception.
            Assert.DoesNotContain(tooLong, new[] { connection.UserName, connection.Options.ProxyUser });
            // The device still accepts the account the connection had.
            connection.Put(path, "users", "files", (string)null);
            Assert.Equal(10, connection.Get("users", "files", "users.htm").Length);
        }
    }
}
