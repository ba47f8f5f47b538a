// Stand-in for GitHub's REST API for release assets: an HTTP server on 127.0.0.1 (a free port) over
// a folder of releases of one repository, where {folder}/{tag}/{id}_{name} is asset {id}, named
// {name}, of the release tagged {tag}; so a manifest can name the ids.
//   GET /repos/{owner}/{repo}/releases/tags/{tag}  -> {"tag_name", "assets": [{"id", "name", "size"}]}
//   GET /repos/{owner}/{repo}/releases/assets/{id} -> the bytes with "Accept: application/octet-stream",
//                                                      else the asset's JSON
// A request whose "Authorization: token ..." is not the token whose SHA-256 (hex) the server was
// given gets 401; an unknown tag or id, or any other path, 404. Owner and repo are not checked.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace GitHub
{
    public sealed class ReleaseServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;
        private readonly string tokenSha256;

        public ReleaseServer(string folder, string tokenSha256)
        {
            this.folder = folder;
            this.tokenSha256 = tokenSha256.ToLowerInvariant();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Origin = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();
            listener.Prefixes.Add(Origin + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The server's origin, e.g. http://127.0.0.1:40123, to map https://api.github.com onto.
        /// </summary>
        public string Origin { get; }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                (int status, string type, byte[] body) = Answer(context.Request);
                context.Response.StatusCode = status;
                context.Response.ContentType = type;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        }

        private (int, string, byte[]) Answer(HttpListenerRequest request)
        {
            if (!IsAuthorized(request.Headers["Authorization"]))
            {
                return Json(401, new { message = "Bad credentials" });
            }
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            if (path.Length == 6 && path[0] == "repos" && path[3] == "releases")
            {
                string release = Path.Combine(folder, path[5]);
                if (path[4] == "tags" && !path[5].StartsWith('.') && Directory.Exists(release))
                {
                    return Json(200, new { tag_name = path[5], assets = Directory.GetFiles(release).Select(Describe).Where(a => a != null) });
                }
                FileInfo asset = path[4] == "assets" ? FindAsset(path[5]) : null;
                if (asset != null)
                {
                    return (request.Headers["Accept"] ?? "").Contains("application/octet-stream")
                        ? (200, "application/octet-stream", File.ReadAllBytes(asset.FullName))
                        : Json(200, Describe(asset.FullName));
                }
            }
            return Json(404, new { message = "Not Found" });
        }

        private bool IsAuthorized(string authorization)
        {
            string token = authorization?.StartsWith("token ") == true ? authorization.Substring(6) : null;
            return token != null && Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(token))).ToLowerInvariant() == tokenSha256;
        }

        private FileInfo FindAsset(string id)
        {
            return Directory.GetDirectories(folder)
                .SelectMany(Directory.GetFiles)
                .Where(file => Path.GetFileName(file).StartsWith(id + "_") && long.TryParse(id, out _))
                .Select(file => new FileInfo(file))
                .FirstOrDefault();
        }

        /// <summary>
        /// The asset that an "{id}_{name}" file is; null for any other file.
        /// </summary>
        private static object Describe(string file)
        {
            string fileName = Path.GetFileName(file);
            int separator = fileName.IndexOf('_');
            if (separator <= 0 || !long.TryParse(fileName.Substring(0, separator), out long id))
            {
                return null;
            }
            return new { id, name = fileName.Substring(separator + 1), size = new FileInfo(file).Length };
        }

        private static (int, string, byte[]) Json(int status, object value)
        {
            return (status, "application/json", JsonSerializer.SerializeToUtf8Bytes(value));
        }
    }
}
