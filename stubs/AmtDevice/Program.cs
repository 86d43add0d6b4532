// Stand-in written for this project: a plain imitation of a managed PC's firmware for
// running and testing the UCT. WS-Management on 127.0.0.1:16992 (HTTP) and 16993 (HTTPS) with HTTP
// Digest authentication, /amt-storage/ handed to StorageEndpoint, and an optional HTTP proxy.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Server.Kestrel.Https;

namespace AmtDevice
{
    public static class Program
    {
        /// <summary>
        /// The realm is fixed here, whereas AMT firmware puts a device-specific hex value after
        /// "Digest:" in its realm.
        /// </summary>
        private const string Realm = "Digest:AMT";
        private const string Usage = "Options: --user U --password P --version V --policy 0|1|4294967295 --screens N --wired-down\n" +
            "  --cert-name NAME --state-dir DIR --require-client-cert --make-client-cert NAME [--pfx-password P]\n" +
            "  --proxy-user U --proxy-password P [--proxy-port 3128]";
        private static readonly ConcurrentDictionary<string, bool> Nonces = new();
        private static string _user, _password;
        private static Firmware _firmware;

        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] is "--wired-down" or "--require-client-cert")
                    options[args[i]] = "";
                else if (args[i].StartsWith("--") && i + 1 < args.Length)
                    options[args[i]] = args[++i];
                else
                {
                    Console.Error.WriteLine("Unknown option: " + args[i] + "\n" + Usage);
                    return 2;
                }
            }
            string Option(string name, string fallback) => options.TryGetValue(name, out string value) ? value : fallback;

            string stateDir = Option("--state-dir", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "amtdevice"));
            Directory.CreateDirectory(stateDir);
            if (options.TryGetValue("--make-client-cert", out string clientName))
            {
                Console.WriteLine("Wrote " + Certificates.MakeClientCertificate(stateDir, clientName, Option("--pfx-password", "")));
                return 0;
            }

            _user = Option("--user", "admin");
            _password = Option("--password", "P@ssw0rd1");
            _firmware = new Firmware(Option("--version", "11.8.50"), Option("--policy", "4294967295"), Option("--screens", "3"), options.ContainsKey("--wired-down"));
            string certName = Option("--cert-name", "localhost");
            X509Certificate2 certificate = Certificates.DeviceCertificate(stateDir, certName);
            bool requireClientCertificate = options.ContainsKey("--require-client-cert");

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                // Both ports are bound only on the loopback address, unlike AMT firmware, which
                // answers on the managed PC's network address.
                kestrel.Listen(IPAddress.Loopback, 16992);
                kestrel.Listen(IPAddress.Loopback, 16993, listen => listen.UseHttps(https =>
                {
                    https.ServerCertificate = certificate;
                    if (requireClientCertificate)
                    {
                        https.ClientCertificateMode = ClientCertificateMode.RequireCertificate;
                        https.ClientCertificateValidation = (client, chain, errors) => Certificates.IsAmtClient(client);
                    }
                }));
            });
            WebApplication app = builder.Build();
            app.Run(Serve);
            if (options.TryGetValue("--proxy-user", out string proxyUser))
            {
                int proxyPort = int.Parse(Option("--proxy-port", "3128"));
                _ = new Proxy(proxyPort, proxyUser, Option("--proxy-password", "")).Run();
                Log($"Proxy on http://127.0.0.1:{proxyPort} (Basic, user {proxyUser})");
            }
            Log($"AMT stand-in on http://127.0.0.1:16992 and https://127.0.0.1:16993 (Digest, user {_user})");
            Log($"TLS certificate for '{certName}': {Path.Combine(stateDir, "device.crt")}" + (requireClientCertificate ? ", client certificate required" : ""));
            app.Run();
            return 0;
        }

        public static void Log(string text)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + text);
        }

        private static async Task Serve(HttpContext ctx)
        {
            HttpRequest request = ctx.Request;
            string scheme = request.IsHttps ? "https" : "http";
            if (!Authorized(request))
            {
                Log($"{request.Method} {request.Path} ({scheme}) 401 Digest challenge");
                string nonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
                Nonces[nonce] = true;
                ctx.Response.StatusCode = 401;
                ctx.Response.Headers.WWWAuthenticate = $"Digest realm=\"{Realm}\", nonce=\"{nonce}\", stale=\"false\", qop=\"auth\"";
                return;
            }
            if (request.Path.StartsWithSegments("/amt-storage"))
            {
                Log($"{request.Method} {request.Path} ({scheme})");
                await StorageEndpoint.Handle(ctx);
            }
            else if (request.Path == "/wsman" && request.Method == "POST")
                await _firmware.Handle(ctx, $"{request.Method} {request.Path} ({scheme})");
            else
            {
                Log($"{request.Method} {request.Path} ({scheme}) 404");
                ctx.Response.StatusCode = 404;
            }
        }

        // RFC 2617 Digest with MD5 and qop=auth against the one account; the nonce must be one this program issued.
        private static bool Authorized(HttpRequest request)
        {
            string header = request.Headers.Authorization;
            if (header == null || !header.StartsWith("Digest ", StringComparison.OrdinalIgnoreCase))
                return false;
            var p = Regex.Matches(header.Substring(7), @"(\w+)\s*=\s*(?:""([^""]*)""|([^\s,]+))")
                .ToDictionary(m => m.Groups[1].Value.ToLowerInvariant(), m => m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value);
            string Get(string name) => p.TryGetValue(name, out string value) ? value : "";
            if (Get("username") != _user || Get("realm") != Realm || Get("qop") != "auth" || !Nonces.ContainsKey(Get("nonce")))
                return false;
            string ha1 = Md5($"{_user}:{Realm}:{_password}"), ha2 = Md5($"{request.Method}:{Get("uri")}");
            return string.Equals(Get("response"), Md5($"{ha1}:{Get("nonce")}:{Get("nc")}:{Get("cnonce")}:auth:{ha2}"), StringComparison.OrdinalIgnoreCase);
        }

        private static string Md5(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
    }
}
