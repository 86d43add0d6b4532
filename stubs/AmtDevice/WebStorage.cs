// Stand-in written for this project: the firmware web storage under /amt-storage/ of the AMT
// stand-in, kept in memory. It is not the vendor's firmware and holds no canned replies.
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;

namespace AmtDevice
{
    public static class StorageEndpoint
    {
        private const string Root = "/amt-storage/";
        private const string MetadataEnd = "</metadata>";

        private sealed class StoredFile
        {
            public string Metadata = "";
            public readonly List<KeyValuePair<string, string>> Headers = new();
            public readonly MemoryStream Content = new();
        }

        // Keyed by the path under /amt-storage/, e.g. "a.htm" or "dir/sub/a.htm"; a directory such as
        // "dir/" or "dir/sub/" exists from the first file put under it until it is deleted. Guarded by Gate.
        private static readonly SortedDictionary<string, StoredFile> Files = new(StringComparer.Ordinal);
        private static readonly HashSet<string> Directories = new(StringComparer.Ordinal) { "" };
        private static readonly object Gate = new();

        public static async Task Handle(HttpContext ctx)
        {
            string path = ctx.Request.Path.Value ?? "";
            string name = path.StartsWith(Root, StringComparison.Ordinal) ? path.Substring(Root.Length) : "";
            bool isDirectory = name.Length == 0 || name.EndsWith('/');
            byte[] body = Array.Empty<byte>();
            if (ctx.Request.Method == "PUT")
            {
                using var buffer = new MemoryStream();
                await ctx.Request.Body.CopyToAsync(buffer);
                body = buffer.ToArray();
            }

            (int status, byte[] reply) = ctx.Request.Method switch
            {
                "PUT" when isDirectory => (400, Text("a directory cannot be written")),
                "PUT" when ctx.Request.Query.ContainsKey("append") => Append(name, body),
                "PUT" => Store(name, body),
                "GET" when isDirectory => List(name, ctx.Response),
                "GET" => Read(name, ctx.Response),
                "DELETE" => Delete(name, isDirectory),
                _ => (405, Text("method not allowed")),
            };
            Program.Log($"storage: {ctx.Request.Method} {path}{ctx.Request.QueryString} ({body.Length} bytes in) -> {status} ({reply.Length} bytes out)");
            ctx.Response.StatusCode = status;
            if (status != 200)
                ctx.Response.ContentType = "text/plain";
            await ctx.Response.Body.WriteAsync(reply);
        }

        private static (int, byte[]) Store(string name, byte[] body)
        {
            string text = Encoding.UTF8.GetString(body);
            int end = text.IndexOf(MetadataEnd, StringComparison.Ordinal);
            if (!text.StartsWith("<metadata>", StringComparison.Ordinal) || end < 0)
                return (400, Text("the body must start with a <metadata>...</metadata> block"));
            var file = new StoredFile { Metadata = text.Substring(0, end + MetadataEnd.Length) };
            foreach (Match m in Regex.Matches(file.Metadata, "<h>([^:<]+):([^<]*)</h>"))
                file.Headers.Add(new(m.Groups[1].Value, m.Groups[2].Value));
            int metadataBytes = Encoding.UTF8.GetByteCount(file.Metadata);
            file.Content.Write(body, metadataBytes, body.Length - metadataBytes);
            lock (Gate)
            {
                Files[name] = file;
                for (int slash = name.IndexOf('/'); slash >= 0; slash = name.IndexOf('/', slash + 1))
                    Directories.Add(name.Substring(0, slash + 1));
            }
            return (200, Array.Empty<byte>());
        }

        private static (int, byte[]) Append(string name, byte[] body)
        {
            lock (Gate)
            {
                if (!Files.TryGetValue(name, out StoredFile file))
                    return (404, Text("no such file to append to"));
                file.Content.Write(body);
            }
            return (200, Array.Empty<byte>());
        }

        private static (int, byte[]) Read(string name, HttpResponse response)
        {
            lock (Gate)
            {
                if (!Files.TryGetValue(name, out StoredFile file))
                    return (404, Text("file not found"));
                foreach (var header in file.Headers)
                    response.Headers[header.Key] = header.Value;
                return (200, file.Content.ToArray());
            }
        }

        // One XML element per stored file under the directory: its full name, its content size and
        // the metadata block it was stored with.
        private static (int, byte[]) List(string directory, HttpResponse response)
        {
            var listing = new StringBuilder("<files>\n");
            lock (Gate)
            {
                if (!Directories.Contains(directory))
                    return (404, Text("directory not found"));
                foreach (var (name, file) in Files.Where(f => f.Key.StartsWith(directory, StringComparison.Ordinal)))
                    listing.Append($"<file name=\"{SecurityElement.Escape(name)}\" size=\"{file.Content.Length}\">{file.Metadata}</file>\n");
            }
            response.ContentType = "application/xml; charset=utf-8";
            return (200, Encoding.UTF8.GetBytes(listing.Append("</files>\n").ToString()));
        }

        private static (int, byte[]) Delete(string name, bool isDirectory)
        {
            lock (Gate)
            {
                if (isDirectory ? !Directories.Contains(name) : !Files.ContainsKey(name))
                    return (404, Text("nothing to delete"));
                Files.Keys.Where(k => isDirectory ? k.StartsWith(name, StringComparison.Ordinal) : k == name).ToList().ForEach(k => Files.Remove(k));
                if (isDirectory)
                    Directories.RemoveWhere(d => d.Length > 0 && d.StartsWith(name, StringComparison.Ordinal));
            }
            return (200, Array.Empty<byte>());
        }

        private static byte[] Text(string message)
        {
            return Encoding.UTF8.GetBytes(message + "\n");
        }
    }
}
