// Stand-in written for this project: a small HTTP proxy for the AMT stand-in. It demands Basic
// proxy authentication, forwards absolute-URI requests and tunnels CONNECT, whatever host they name, to 127.0.0.1
// (the managed PC behind it), since clients send no request for a loopback name to a proxy.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace AmtDevice
{
    public sealed class Proxy
    {
        private readonly int _port;
        private readonly string _authorization;

        public Proxy(int port, string user, string password)
        {
            _port = port;
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
        }

        public async Task Run()
        {
            var listener = new TcpListener(IPAddress.Loopback, _port);
            listener.Start();
            while (true)
                _ = Serve(await listener.AcceptTcpClientAsync());
        }

        // One request per client connection: the answer closes it.
        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    string head = await ReadHead(stream);
                    if (head == null)
                        return;
                    string[] lines = head.Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
                    string[] requestLine = lines[0].Split(' ');
                    List<string> headers = lines.Skip(1).ToList();
                    // The Proxy-Authorization line has to equal this exact text apart from letter
                    // case. A header with other spacing after the colon or after Basic, which HTTP
                    // allows, is therefore answered with 407.
                    if (!headers.Contains("Proxy-Authorization: " + _authorization, StringComparer.OrdinalIgnoreCase))
                    {
                        Program.Log($"PROXY {lines[0]} 407");
                        await Write(stream, "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"AmtDevice proxy\"\r\nContent-Length: 0\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n");
                        return;
                    }
                    bool connect = requestLine[0] == "CONNECT";
                    Uri target = new Uri(connect ? "http://" + requestLine[1] : requestLine[1]);
                    Program.Log($"PROXY {lines[0]}");
                    using var server = new TcpClient();
                    await server.ConnectAsync(IPAddress.Loopback, target.Port);
                    NetworkStream serverStream = server.GetStream();
                    if (connect)
                    {
                        await Write(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                        await Task.WhenAny(stream.CopyToAsync(serverStream), serverStream.CopyToAsync(stream));
                        return;
                    }
                    IEnumerable<string> kept = headers.Where(h => !h.StartsWith("Proxy-", StringComparison.OrdinalIgnoreCase) && !h.StartsWith("Connection:", StringComparison.OrdinalIgnoreCase));
                    await Write(serverStream, $"{requestLine[0]} {target.PathAndQuery} {requestLine[2]}\r\n{string.Join("\r\n", kept)}\r\nConnection: close\r\n\r\n");
                    _ = stream.CopyToAsync(serverStream);
                    // Mono reads Proxy-Connection, not Connection, to know that a proxied connection ends.
                    string answer;
                    while ((answer = await ReadHead(serverStream)) != null && answer.StartsWith("HTTP/1.1 1"))
                        await Write(stream, answer);
                    if (answer == null)
                        return;
                    await Write(stream, answer.Substring(0, answer.Length - 2) + "Proxy-Connection: close\r\n\r\n");
                    await serverStream.CopyToAsync(stream);
                }
                catch (Exception ex) when (ex is IOException or SocketException or UriFormatException or IndexOutOfRangeException)
                {
                }
            }
        }

        private static async Task<string> ReadHead(NetworkStream stream)
        {
            var head = new StringBuilder();
            byte[] one = new byte[1];
            while (head.Length < 4 || head.ToString(head.Length - 4, 4) != "\r\n\r\n")
            {
                if (await stream.ReadAsync(one) == 0 || head.Length > 65536)
                    return null;
                head.Append((char)one[0]);
            }
            return head.ToString();
        }

        private static Task Write(NetworkStream stream, string text)
        {
            return stream.WriteAsync(Encoding.ASCII.GetBytes(text)).AsTask();
        }
    }
}
