// Stand-in of the maker's content server, for development and tests on loopback only. It answers
// the paths the client library (src/VCSLib) asks for, from the JSON files and the zip in a data
// folder: news pages, the latest app version, the content list and detail, the content file; and
// from its pages/ folder the plain HTML pages at the editor's help addresses (manual, tutorial, site).
// Licence validation always refuses. Run: mono ContentServer.exe [dataFolder]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace ContentServer
{
    public class Server
    {
        public static void Main(string[] args)
        {
            string dataDir = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ContentServerData");
            var server = new Server();
            // The client's default base URL names localhost, so both host names are answered.
            server.Start(dataDir, "http://127.0.0.1:3000/", "http://localhost:3000/");
            Console.WriteLine("content server on http://127.0.0.1:3000/, data: " + Path.GetFullPath(dataDir) + "; Ctrl+C stops it");
            Thread.Sleep(Timeout.Infinite);
        }

        HttpListener listener;
        Thread thread;
        string dataDir;
        readonly JavaScriptSerializer json = new JavaScriptSerializer();

        public void Start(string dataDir, params string[] prefixes)
        {
            this.dataDir = dataDir;
            listener = new HttpListener();
            foreach (var prefix in prefixes)
                listener.Prefixes.Add(prefix);
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
            thread.Join();
        }

        void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(ctx); }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    try { Reply(ctx, 500, null); } catch (Exception) { }
                }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string[] path = req.Url.AbsolutePath.Trim('/').Split('/');
            if (req.HttpMethod == "GET" && path.Length == 1 && path[0] == "news")
                News(ctx);
            else if (req.HttpMethod == "GET" && path.Length == 2 && path[0] == "version_check")
                Version(ctx, path[1]);
            else if (req.HttpMethod == "GET" && path.Length == 1 && path[0] == "contents")
                Contents(ctx);
            else if (req.HttpMethod == "POST" && path.Length == 2 && path[0] == "contents")
                Detail(ctx, path[1]);
            else if (req.HttpMethod == "GET" && path.Length == 2 && path[0] == "files")
                File(ctx, path[1]);
            else if (req.HttpMethod == "POST" && path.Length == 1 && path[0] == "validation")
                Validation(ctx);
            else if (req.HttpMethod == "GET" && path.Length == 1)
                Html(ctx, path[0] == "" ? "index" : path[0]);
            else
                Reply(ctx, 404, null);
        }

        void News(HttpListenerContext ctx)
        {
            var q = ctx.Request.QueryString;
            string lang = q["lang"] == "en" ? "en" : "jp";
            var items = Load("news.json").Cast<Dictionary<string, object>>()
                .OrderByDescending(n => (string)n["date"], StringComparer.Ordinal).ToList();
            var page = Page(items, q["num"], q["page"]).Select(n => new Dictionary<string, object> {
                { "id", n["id"] }, { "date", n["date"] },
                { "title", ((Dictionary<string, object>)n["title"])[lang] },
                { "body", ((Dictionary<string, object>)n["body"])[lang] },
                { "tags", n["tags"] }, { "images", n["images"] },
            }).ToList();
            var reply = Status(200, "OK");
            reply["total_entries"] = items.Count;
            reply["news"] = page;
            Reply(ctx, 200, reply);
        }

        void Version(HttpListenerContext ctx, string appname)
        {
            var versions = (Dictionary<string, object>)json.DeserializeObject(Read("versions.json"));
            if (!versions.ContainsKey(appname))
            {
                Reply(ctx, 404, Status(404, "unknown app: " + appname));
                return;
            }
            var reply = Status(200, "OK");
            reply["version"] = versions[appname];
            Reply(ctx, 200, reply);
        }

        void Contents(HttpListenerContext ctx)
        {
            var q = ctx.Request.QueryString;
            var tags = q.GetValues("tags[]");
            var drps = q.GetValues("drps[]");
            string before = q["date_lator"];
            var items = Load("contents.json").Cast<Dictionary<string, object>>()
                .Where(c => tags == null || ((object[])c["tags"]).Any(t => tags.Contains((string)t)))
                .Where(c => drps == null || ((object[])c["products"]).Any(p => drps.Contains((string)((Dictionary<string, object>)p)["drp"])))
                .Where(c => before == null || string.CompareOrdinal((string)c["date"], before) < 0)
                .OrderBy(c => (string)c["date"], StringComparer.Ordinal).ToList();
            if (q["date_sort"] == "desc")
                items.Reverse();
            var reply = Status(200, "OK");
            reply["total_entries"] = items.Count;
            reply["contents"] = Page(items, q["num"], q["page"]).Select(WithoutFile).ToList();
            Reply(ctx, 200, reply);
        }

        void Detail(HttpListenerContext ctx, string id)
        {
            var key = json.DeserializeObject(ReadBody(ctx)) as Dictionary<string, object>;
            if (key == null || string.IsNullOrEmpty(Field(key, "serial_code")) || string.IsNullOrEmpty(Field(key, "component_id")))
            {
                Reply(ctx, 400, Status(400, "serial_code and component_id are required"));
                return;
            }
            var item = Load("contents.json").Cast<Dictionary<string, object>>().FirstOrDefault(c => c["id"].ToString() == id);
            if (item == null)
            {
                Reply(ctx, 404, Status(404, "no content " + id));
                return;
            }
            var content = WithoutFile(item);
            string file = (string)item["file"];
            content["file_url"] = "http://" + ctx.Request.Url.Authority + "/files/" + Uri.EscapeDataString(file);
            using (var md5 = MD5.Create())
            using (var stream = System.IO.File.OpenRead(FilePath(file)))
                content["file_md5"] = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            var reply = Status(200, "OK");
            reply["content"] = content;
            Reply(ctx, 200, reply);
        }

        void File(HttpListenerContext ctx, string name)
        {
            string path = FilePath(Uri.UnescapeDataString(name));
            if (!System.IO.File.Exists(path))
            {
                Reply(ctx, 404, null);
                return;
            }
            ctx.Response.ContentType = "application/zip";
            using (var stream = System.IO.File.OpenRead(path))
            {
                ctx.Response.ContentLength64 = stream.Length;
                stream.CopyTo(ctx.Response.OutputStream);
            }
            ctx.Response.Close();
        }

        // A help page (the manual, the tutorial, the site's front page at "/") as plain HTML from
        // pages/<name>.html.
        void Html(HttpListenerContext ctx, string name)
        {
            string path = Path.Combine(dataDir, "pages", name + ".html");
            if (!System.IO.File.Exists(path))
            {
                Reply(ctx, 404, null);
                return;
            }
            byte[] bytes = System.IO.File.ReadAllBytes(path);
            ctx.Response.ContentType = "text/html; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        // No licence is ever confirmed here: every request is refused, naming what it asked for.
        void Validation(HttpListenerContext ctx)
        {
            var products = (object[])((Dictionary<string, object>)json.DeserializeObject(ReadBody(ctx)))["products"];
            var serials = products.Select(p => (string)((Dictionary<string, object>)p)["serialCode"]);
            var error = new Dictionary<string, object> {
                { "code", 403 },
                { "message", "validation refused for serial code(s): " + string.Join(", ", serials) },
            };
            Reply(ctx, 403, new Dictionary<string, object> { { "error", error } });
        }

        static string ReadBody(HttpListenerContext ctx)
        {
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        // A content as the client sees it: the name of its file on this server stays hidden.
        static Dictionary<string, object> WithoutFile(Dictionary<string, object> content)
        {
            return content.Where(kv => kv.Key != "file").ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        static IEnumerable<T> Page<T>(List<T> items, string num, string page)
        {
            int n = num != null ? int.Parse(num) : 10;
            int p = page != null ? int.Parse(page) : 1;
            return items.Skip(n * (p - 1)).Take(n);
        }

        static string Field(Dictionary<string, object> dict, string name)
        {
            object value;
            return dict.TryGetValue(name, out value) ? value as string : null;
        }

        static Dictionary<string, object> Status(int http, string message)
        {
            return new Dictionary<string, object> {
                { "status", http == 200 ? "success" : "error" },
                { "code", (http * 1000).ToString() },
                { "message", message },
            };
        }

        object[] Load(string name)
        {
            return (object[])json.DeserializeObject(Read(name));
        }

        string Read(string name)
        {
            return System.IO.File.ReadAllText(Path.Combine(dataDir, name), Encoding.UTF8);
        }

        string FilePath(string name)
        {
            return Path.Combine(dataDir, "files", Path.GetFileName(name));
        }

        void Reply(HttpListenerContext ctx, int status, object body)
        {
            ctx.Response.StatusCode = status;
            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(json.Serialize(body));
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            ctx.Response.Close();
        }
    }
}
