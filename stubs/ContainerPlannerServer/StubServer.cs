// Stand-in for the ContainerPlanner server, which can't be had here. It answers only the routes the
// launcher calls, from the files in one folder: <id> and <id>.description for downloads,
// application.zip (its version in application.zip.description), database.cpb and cascos.dat.
// It also stands in for the licence server, and so it refuses every licence.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ContainerPlannerServer
{
    public sealed class StubServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        public StubServer(string folder, string address)
        {
            this.folder = folder;
            listener.Prefixes.Add(address);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            using (new StubServer(args[0], args[1]))
            {
                Console.WriteLine($"Stand-in ContainerPlanner server on {args[1]}, serving {Path.GetFullPath(args[0])}");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                try
                {
                    var context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
                catch (Exception) when (!listener.IsListening)
                {
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var body = Route(context.Request);
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception ex)
            {
                response.StatusCode = (int)(ex is FileNotFoundException ? HttpStatusCode.NotFound
                    : ex is UnauthorizedAccessException ? HttpStatusCode.Forbidden : HttpStatusCode.InternalServerError);
            }

            response.Close();
        }

        private byte[] Route(HttpListenerRequest request)
        {
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/');
            var id = request.QueryString["id"];
            var parts = path.Split(new[] { '/' }, 3);
            if (parts[0] == "downloads" && parts.Length == 3)
            {
                path = parts[0] + "/" + parts[1];
                id = parts[2];
            }

            switch (path)
            {
                case "api/launcher/connected":
                    return Encoding.UTF8.GetBytes("true");
                case "api/launcher/validatelicense":
                    return Encoding.UTF8.GetBytes("false");
                case "downloads/licensedata":
                    throw new UnauthorizedAccessException();
                case "downloads/description":
                    return Description(id);
                case "api/launcher/targetversion":
                    return Description("application.zip");
                case "downloads/download":
                    return Read(id);
                case "downloads/application":
                    return Read("application.zip");
                case "downloads/database":
                    return Read("database.cpb");
                case "downloads/cascos":
                    return Read("cascos.dat");
                case "api/launcher/cascosignature":
                    using (var reader = new GZipStream(new MemoryStream(Read("cascos.dat")), CompressionMode.Decompress))
                    {
                        return Encoding.UTF8.GetBytes(XDocument.Load(reader).Root.Element("Signature").Value);
                    }
                default:
                    throw new FileNotFoundException(path);
            }
        }

        private byte[] Description(string id)
        {
            var description = Path.Combine(folder, id + ".description");
            if (File.Exists(description))
            {
                return Encoding.UTF8.GetBytes(File.ReadAllText(description).Trim());
            }

            using (var md5 = MD5.Create())
            {
                return Encoding.UTF8.GetBytes(BitConverter.ToString(md5.ComputeHash(Read(id))).Replace("-", ""));
            }
        }

        private byte[] Read(string name)
        {
            var file = Path.Combine(folder, name);
            if (!File.Exists(file))
            {
                throw new FileNotFoundException(name);
            }

            return File.ReadAllBytes(file);
        }
    }
}
