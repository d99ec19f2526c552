// STAND-IN. The cloud templates service and the update server can't be had in the build and test
// environment. This small HTTP server on 127.0.0.1 takes their place: it serves the template
// packages (*.etpk) and the update manifest (update.json) lying in one folder.
//   POST /templates        -> the list of packages: [{ name, revision, url }] from each one's meta.json
//   GET  /templates/<file> -> that package
//   GET  /<file>           -> that file (the update manifest)
// It is compiled into the test project only, never into the program.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sollavik.Stubs
{
    public sealed class CloudServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        /// <summary>The server's base address, http://127.0.0.1:port/.</summary>
        public string Address { get; }

        public CloudServer(string folder)
        {
            this.folder = folder;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Address = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Address);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception) { context.Response.StatusCode = 500; }
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.Trim('/');
            byte[] body;
            if (context.Request.HttpMethod == "POST" && path == "templates")
            {
                // The request body carries the installation's telemetry; the list doesn't depend on it.
                new StreamReader(context.Request.InputStream).ReadToEnd();
                var list = new JArray(Directory.GetFiles(folder, "*.etpk").Select(file =>
                {
                    JObject meta = ReadMeta(file);
                    return new JObject
                    {
                        ["name"] = meta["name"],
                        ["revision"] = meta["version"],
                        ["url"] = Address + "templates/" + Uri.EscapeDataString(Path.GetFileName(file)),
                    };
                }));
                body = Encoding.UTF8.GetBytes(list.ToString(Formatting.None));
            }
            else
            {
                string file = Path.Combine(folder, Path.GetFileName(Uri.UnescapeDataString(path)));
                if (!File.Exists(file))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                body = File.ReadAllBytes(file);
            }
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        private static JObject ReadMeta(string package)
        {
            using (var zip = new ZipArchive(File.OpenRead(package), ZipArchiveMode.Read))
            using (var reader = new StreamReader(zip.GetEntry("meta.json").Open(), Encoding.UTF8))
                return JObject.Parse(reader.ReadToEnd());
        }

        public void Dispose() => listener.Close();
    }
}
