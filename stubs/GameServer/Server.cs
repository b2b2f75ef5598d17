// Stands in for the game's PHP web server: HTTP on 127.0.0.1, the call handler, the CSVs, the castle layouts, the model
// placeholders of the asset bundles (prefab files from Models/), and empty art; and, under /chat/, Photon Chat's service (Chat.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace GameServer
{
    public class Server
    {
        private HttpListener _listener;
        private readonly Calls _calls;
        private readonly Chat _chat = new Chat();

        public string Url { get; private set; }
        public string DataFolder { get; private set; }
        public string ModelsFolder { get; private set; }

        // The asset bundles' first folder (AssetBundleManager: <prefix>/assetbundles/<platform>/<folder>/.../<name>_v<version>.unity3d)
        // and the model file each kind is served from; map zones have a file per zone, named after the bundle.
        private static readonly Dictionary<string, string> ModelFiles = new Dictionary<string, string>
        {
            ["characters"] = "Hero", ["monsters"] = "Monster", ["castlehearts"] = "CastleHeart",
            ["defenses"] = "Defense", ["revgens"] = "RevGen", ["decors"] = "Decor",
        };
        public string DevPassword = Environment.GetEnvironmentVariable("GAME_SERVER_DEV_PASSWORD");

        public Server(string pDataFolder = null)
        {
            DataFolder = pDataFolder ?? FindDataFolder();
            ModelsFolder = FindFolder("Models", "stubs/GameServer/Models");
            _calls = new Calls(this);
        }

        public void Start(int pPort = 0)
        {
            if (pPort == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                pPort = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + pPort;
            _listener = new HttpListener();
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            if (_listener != null) { _listener.Close(); _listener = null; }
        }

        // The folder that holds the game's CSVs: src/Resources/TextAssets (or the copy in a build output), found upwards from here.
        private static string FindDataFolder()
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    foreach (string rel in new[] { "src/Resources/TextAssets", "Resources/TextAssets" })
                        if (Directory.Exists(Path.Combine(dir.FullName, rel))) return Path.Combine(dir.FullName, rel);
            return null;
        }

        private static string FindFolder(string pBeside, string pInTree)
        {
            if (Directory.Exists(Path.Combine(AppContext.BaseDirectory, pBeside))) return Path.Combine(AppContext.BaseDirectory, pBeside);
            for (DirectoryInfo dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, pInTree))) return Path.Combine(dir.FullName, pInTree);
            return null;
        }

        // Each cinematic (cinematics/Level_NN/Level_NN_<Start|Win>_Image_MM.jpg) is this many blank slides; the next answers 404.
        public const int CINEMATIC_IMAGES = 3;

        // The model placeholder for an asset bundle's path, or an empty body (room skins, equipment and other art).
        private byte[] ReadModel(string pPath)
        {
            string[] parts = pPath.ToLowerInvariant().Split('/', StringSplitOptions.RemoveEmptyEntries);
            int at = Array.IndexOf(parts, "assetbundles");
            if (ModelsFolder == null || at < 0 || parts.Length < at + 4) return new byte[0];
            string file;
            if (parts[at + 2] == "mapzones") file = Regex.Replace(parts[parts.Length - 1], @"_v\d+\.unity3d$", string.Empty);
            else if (!ModelFiles.TryGetValue(parts[at + 2], out file)) return new byte[0];
            string full = Path.Combine(ModelsFolder, file + ".prefab");
            return File.Exists(full) ? File.ReadAllBytes(full) : new byte[0];
        }

        private void Listen()
        {
            HttpListener listener = _listener;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext pContext)
        {
            int status = 200;
            byte[] body = new byte[0];
            string path = pContext.Request.Url.AbsolutePath;
            try
            {
                if (pContext.Request.HttpMethod == "POST" && path.EndsWith("/MultiCallHandler.php"))
                    body = Encoding.UTF8.GetBytes(_calls.Answer(ReadForm(pContext.Request)));
                else if (pContext.Request.HttpMethod == "POST" && path.StartsWith("/chat/"))
                {
                    string answer = _chat.Answer(path.Substring("/chat/".Length), ReadForm(pContext.Request));
                    if (answer == null) status = 404;
                    else body = Encoding.UTF8.GetBytes(answer);
                }
                else if (path.Contains("/data/csvs/") || path.Contains("/data/layouts/"))
                {
                    string name = Path.GetFileName(path);
                    body = path.Contains("/data/csvs/") ? ReadDataFile(name) : (_calls.UploadedLayout(name) ?? ReadDataFile(name));
                    if (body == null) { status = 404; body = new byte[0]; }
                }
                else if (path.Contains("/assetbundles/"))
                    body = ReadModel(path);
                else if (path.Contains("/cinematics/") && int.Parse("0" + Regex.Match(path, @"_Image_(\d+)\.jpg$").Groups[1].Value) > CINEMATIC_IMAGES)
                    status = 404;  // past a cinematic's last slide
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("GameServer: " + ex);
                status = 500;
            }
            try
            {
                pContext.Response.StatusCode = status;
                pContext.Response.ContentType = "text/plain; charset=utf-8";
                pContext.Response.ContentLength64 = body.Length;
                pContext.Response.OutputStream.Write(body, 0, body.Length);
                pContext.Response.Close();
            }
            catch (Exception) { }
        }

        public byte[] ReadDataFile(string pName)
        {
            if (DataFolder == null) return null;
            string file = Path.Combine(DataFolder, pName);
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        // The form as PHPHandler posts it: urlencoded, or multipart when a file goes with it.
        private static Request ReadForm(HttpListenerRequest pRequest)
        {
            Request req = new Request();
            MemoryStream ms = new MemoryStream();
            pRequest.InputStream.CopyTo(ms);
            string raw = Encoding.Latin1.GetString(ms.ToArray());
            string type = pRequest.ContentType ?? string.Empty;
            int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && b >= 0)
            {
                string boundary = "--" + type.Substring(b + 9).Split(';')[0].Trim('"', ' ');
                foreach (string part in raw.Split(boundary))
                {
                    int headEnd = part.IndexOf("\r\n\r\n");
                    if (headEnd < 0) continue;
                    string head = part.Substring(0, headEnd);
                    string content = part.Substring(headEnd + 4);
                    if (content.EndsWith("\r\n")) content = content.Substring(0, content.Length - 2);
                    string name = HeaderValue(head, "name"), fileName = HeaderValue(head, "filename");
                    byte[] bytes = Encoding.Latin1.GetBytes(content);
                    if (name == null) continue;
                    if (fileName != null) req.Files[name] = bytes;
                    else req.Params[name] = Encoding.UTF8.GetString(bytes);
                }
            }
            else
            {
                foreach (string pair in Encoding.UTF8.GetString(ms.ToArray()).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] kv = pair.Split('=', 2);
                    req.Params[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : string.Empty;
                }
            }
            return req;
        }

        private static string HeaderValue(string pHead, string pKey)
        {
            Match m = Regex.Match(pHead, "[;\\s]" + pKey + "=(?:\"([^\"]*)\"|([^;\\r\\n]*))", RegexOptions.IgnoreCase);
            return m.Success ? (m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value.Trim()) : null;
        }
    }

    public class Request
    {
        public Dictionary<string, string> Params = new Dictionary<string, string>();
        public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

        public string this[string pName]
        {
            get { string v; return Params.TryGetValue(pName, out v) ? v : string.Empty; }
        }

        public int Int(string pName)
        {
            int v;
            return int.TryParse(this[pName], out v) ? v : 0;
        }
    }
}
