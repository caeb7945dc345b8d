// Stand-in for GitHub's REST contents API and its raw downloads, which no machine here reaches:
// serves the repositories of a folder (<root>/<owner>/<repo>/...) on 127.0.0.1.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace GitHubApi
{
    /// <summary>
    /// The listing carries only these six fields, with a null sha and size 0 for folders. GitHub's
    /// listing also has url, git_url, html_url and _links, and it gives a folder the SHA of its
    /// tree.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// dotnet run --project stubs/GitHubApi -- &lt;root&gt; &lt;port&gt;
        /// </summary>
        static void Main(string[] args)
        {
            Serve(args[0], int.Parse(args[1]));
            Console.WriteLine("Serving " + args[0] + " on http://127.0.0.1:" + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts serving root on 127.0.0.1:port; GET /repos/{owner}/{repo}/contents/{path} lists a folder,
        /// GET /raw/{owner}/{repo}/{path} gives a file's bytes
        /// </summary>
        public static HttpListener Serve(string root, int port)
        {
            string url = "http://127.0.0.1:" + port;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url + "/");
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    answer(context, root, url);
                    context.Response.Close();
                }
            });
            return listener;
        }

        private static void answer(HttpListenerContext context, string root, string url)
        {
            string[] parts = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Trim('/').Split('/');
            if (parts.Length >= 4 && parts[0] == "repos" && parts[3] == "contents")
            {
                string repo = parts[1] + "/" + parts[2];
                string path = string.Join("/", parts.Skip(4));
                string folder = Path.Combine(root, repo, path);
                if (Directory.Exists(folder))
                {
                    var entries = Directory.GetFileSystemEntries(folder).OrderBy(e => e, StringComparer.Ordinal).Select(e =>
                    {
                        string entryPath = Path.GetRelativePath(Path.Combine(root, repo), e).Replace('\\', '/');
                        bool isFile = File.Exists(e);
                        byte[] bytes = isFile ? File.ReadAllBytes(e) : null;
                        return new
                        {
                            name = Path.GetFileName(e),
                            path = entryPath,
                            sha = isFile ? blobSha(bytes) : null,
                            size = isFile ? bytes.Length : 0,
                            type = isFile ? "file" : "dir",
                            download_url = isFile ? url + "/raw/" + repo + "/" + entryPath : null
                        };
                    });
                    send(context, "application/json", Encoding.UTF8.GetBytes(JsonSerializer.Serialize(entries)));
                    return;
                }
            }
            else if (parts.Length >= 4 && parts[0] == "raw")
            {
                string file = Path.Combine(root, string.Join("/", parts.Skip(1)));
                if (File.Exists(file))
                {
                    send(context, "application/octet-stream", File.ReadAllBytes(file));
                    return;
                }
            }
            // Any unmatched path gets an empty 404 here, and so does a contents path that names a
            // file. GitHub instead returns that file's own object for a file path, and a JSON
            // message with its 404.
            context.Response.StatusCode = 404;
        }

        /// <summary>
        /// The git blob SHA-1: sha1("blob {size}\0{content}")
        /// </summary>
        private static string blobSha(byte[] content)
        {
            byte[] header = Encoding.ASCII.GetBytes("blob " + content.Length + "\0");
            return Convert.ToHexStringLower(SHA1.HashData(header.Concat(content).ToArray()));
        }

        private static void send(HttpListenerContext context, string type, byte[] body)
        {
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
