/*
 * Host example: a stand-in for the host ERP program that loads the plug-in. It loads the
 * preferences and users (host.settings) and the database files with their seed records
 * (database.json), starts the native stand-in, describes the files to WebResponder.Initialize and
 * serves WebResponder.ReceiveRequest over HTTP on localhost: each POST body is one request and the
 * answer is the response body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Belrelor;
using Newtonsoft.Json.Linq;
using WebServices;

namespace Host
{
    public static class Program
    {
        static readonly object sync = new object();
        static ManagedPWS webPws;

        /// <summary>Joins the plug-in to the stand-in host once and returns the web PWS.</summary>
        public static ManagedPWS Setup()
        {
            lock (sync)
            {
                if (webPws == null)
                {
                    var database = Path.Combine(AppContext.BaseDirectory, "database.json");
                    HostSettings.Load(Path.Combine(AppContext.BaseDirectory, "host.settings"));
                    HostDatabase.Load(database);
                    NativeHost.Start(typeof(WebResponder).Assembly);
                    WebResponder.Initialize(FileEntries(database));
                    webPws = new ManagedPWS(1);
                }
                return webPws;
            }
        }

        /// <summary>One FileEntry per file of the database, under its name.</summary>
        static Dictionary<string, List<FileEntry>> FileEntries(string database)
        {
            var files = JObject.Parse(File.ReadAllText(database))["files"].ToObject<List<FileEntry>>();
            foreach (var file in files)
            {
                file.MasterLinkDMA = HostDatabase.MasterLinkDMA(file.Id);
            }
            return files.ToDictionary(f => f.Name, f => new List<FileEntry> { f });
        }

        public static void Main()
        {
            // The plug-in writes its data model files into the working directory.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            var pws = Setup();
            var port = HostSettings.Get("PORT");
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{(port.Length > 0 ? port : "8080")}/");
            listener.Start();
            Console.WriteLine("Serving " + listener.Prefixes.First());
            while (true)
            {
                var context = listener.GetContext();
                string answer;
                if (context.Request.HttpMethod == "POST")
                {
                    using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
                    answer = WebResponder.ReceiveRequest(pws, reader.ReadToEnd());
                }
                else
                {
                    context.Response.StatusCode = 405;
                    answer = "POST a JSON request.";
                }
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
