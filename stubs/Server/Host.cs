// Stands in for the company's servers (the Melroren API, the catalog host and the web store's
// pages): one HTTP listener on 127.0.0.1 whose answers come from seed.json, catalog.sql and what
// clients sent.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public sealed partial class Host : IDisposable
    {
        class Req
        {
            public string Method, Path, AuthKeyCookie;
            public NameValueCollection Query, Headers;
            public byte[] Body;
            public string Text => Encoding.UTF8.GetString(Body);
        }

        class Reply
        {
            public int Status = 200;
            public string Type;
            public byte[] Body;
            public string Cookie;
        }

        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        readonly string dataDir;
        readonly JObject seed;

        /// <summary>http://127.0.0.1:PORT, without a trailing slash.</summary>
        public readonly string BaseUrl;

        /// <summary>
        /// Builds the catalog into dataDir, or takes back the state and catalog an earlier start left
        /// there, and starts listening; port 0 takes a free port. seedDir
        /// holds seed.json and catalog.sql (default: the program's folder).
        /// </summary>
        public static Host Start(int port, string dataDir, string seedDir = null)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            return new Host(port, dataDir, seedDir ?? AppContext.BaseDirectory);
        }

        Host(int port, string dataDir, string seedDir)
        {
            BaseUrl = "http://127.0.0.1:" + port;
            this.dataDir = dataDir;
            Directory.CreateDirectory(dataDir);
            seed = JObject.Parse(File.ReadAllText(Path.Combine(seedDir, "seed.json")));
            catalogSql = File.ReadAllText(Path.Combine(seedDir, "catalog.sql"));
            int kept = LoadState();
            if (File.Exists(Path.Combine(dataDir, kept + ".sqlite")))
                OpenCatalog(Path.Combine(dataDir, kept + ".sqlite"));
            else
            {
                foreach (var old in Directory.GetFiles(dataDir, "*.sqlite"))
                    File.Delete(old);
                BuildCatalog(null, null);
            }
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Task.Run(Loop);
        }

        /// <summary>The app settings (Plugin.Settings keys) that point the app at this server.</summary>
        public static Dictionary<string, string> AppSettings(string baseUrl) => new Dictionary<string, string>
        {
            ["api_environment_override"] = baseUrl,
            ["database_cloundfront"] = baseUrl + "/",
            ["url_shop"] = baseUrl + "/",
            ["url_trade_in"] = baseUrl + "/buylist",
            ["url_account"] = baseUrl + "/myaccount/buylist/",
            ["url_feedback"] = baseUrl + "/hc/en-us/requests/new",
            ["url_login"] = baseUrl + "/login",
            ["url_logout"] = baseUrl + "/home/logout",
            ["url_seller_admin"] = baseUrl + "/admin/",
            ["url_store_credit"] = baseUrl + "/myaccount/storecredit",
            ["url_seller_orders"] = baseUrl + "/admin/orders/orderlist",
            ["url_seller_inventory"] = baseUrl + "/admin/product/catalog",
        };

        public void Dispose()
        {
            listener.Close();
            lock (gate) db?.Close();
        }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var r = ctx.Request;
            var body = new MemoryStream();
            r.InputStream.CopyTo(body);
            var q = new Req
            {
                Method = r.HttpMethod, Path = r.Url.AbsolutePath, Query = HttpUtility.ParseQueryString(r.Url.Query),
                Headers = r.Headers, Body = body.ToArray(), AuthKeyCookie = r.Cookies["authkey"]?.Value,
            };
            Reply a;
            try { lock (gate) { a = Route(q); SaveState(); } }
            catch (Exception e) { a = new Reply { Status = 500, Type = "text/plain", Body = Encoding.UTF8.GetBytes(e.ToString()) }; }
            Console.WriteLine($"{q.Method} {r.RawUrl} -> {a.Status}");
            try
            {
                var res = ctx.Response;
                res.StatusCode = a.Status;
                res.ContentType = a.Type;
                if (a.Cookie != null) res.AppendHeader("Set-Cookie", "authkey=" + a.Cookie + "; Path=/");
                res.ContentLength64 = a.Body.Length;
                res.OutputStream.Write(a.Body, 0, a.Body.Length);
                res.Close();
            }
            catch (Exception) { }
        }

        Reply Route(Req q)
        {
            var api = Regex.Match(q.Path, @"^/v\d[^/]*(/.*)$");
            if (api.Success) return Api(q, api.Groups[1].Value.TrimEnd('/'));
            var file = Regex.Match(q.Path, @"^/(\d+)\.sqlite$");
            if (file.Success && q.Method == "GET")
            {
                string path = Path.Combine(dataDir, file.Groups[1].Value + ".sqlite");
                return File.Exists(path) ? new Reply { Type = "application/octet-stream", Body = File.ReadAllBytes(path) } : Text(404, "No such catalog");
            }
            if (q.Path == "/latest.json") return Json(new JObject { ["Version"] = version, ["MinimumAppVersion"] = minimumAppVersion });
            if (q.Path == "/publish" && q.Method == "POST") return Json(new JObject { ["Version"] = Publish(q.Body.Length > 0 ? q.Text : null) });
            if (q.Path.StartsWith("/uploads/")) return Upload(q, q.Path.Substring(9));
            return Web(q);
        }

        static Reply Text(int status, string text) => new Reply { Status = status, Type = "text/plain", Body = Encoding.UTF8.GetBytes(text) };

        static Reply Json(JToken o, int status = 200) =>
            new Reply { Status = status, Type = "application/json", Body = Encoding.UTF8.GetBytes(o.ToString(Formatting.None)) };
    }
}
