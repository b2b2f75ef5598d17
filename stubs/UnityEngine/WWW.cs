// Stands in for the Unity engine: WWW over real HTTP (shared HttpClient), WWWForm, AssetBundle placeholders and Caching as an empty cache.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum ThreadPriority { Low = 0, Normal = 2 }

    public sealed class WWWForm
    {
        readonly List<(string name, byte[] data, string fileName, string mimeType)> m_Fields = new List<(string, byte[], string, string)>();
        bool m_Multipart;
        readonly string m_Boundary = "----UnityBoundary" + Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
        public void AddField(string fieldName, string value, Encoding e) { m_Fields.Add((fieldName, e.GetBytes(value ?? ""), null, null)); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_Multipart = true;
            m_Fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }
        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string> { { "Content-Type", m_Multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded" } };
            }
        }
        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                void W(string s) { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                if (!m_Multipart)
                {
                    W(string.Join("&", m_Fields.Select(f => Uri.EscapeDataString(f.name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(f.data)))));
                    return ms.ToArray();
                }
                foreach (var f in m_Fields)
                {
                    W("--" + m_Boundary + "\r\n");
                    if (f.fileName == null) W("Content-Disposition: form-data; name=\"" + f.name + "\"\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n\r\n");
                    else W("Content-Disposition: form-data; name=\"" + f.name + "\"; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mimeType + "\r\n\r\n");
                    ms.Write(f.data, 0, f.data.Length);
                    W("\r\n");
                }
                W("--" + m_Boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient();
        internal static int s_InFlight;
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        string m_Error;

        public WWW(string url) { this.url = url; Start(HttpMethod.Get, null, null); }
        public WWW(string url, WWWForm form) { this.url = url; Start(HttpMethod.Post, form.data, form.headers); }
        /// <summary>
        /// The version is ignored and every call downloads anew, unlike Unity, which keeps the
        /// download in its cache under that version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

        public string url { get; private set; }
        public bool isDone { get { return m_Done; } }
        public override bool keepWaiting { get { return !m_Done; } }
        /// <summary>
        /// Progress jumps straight from 0 to 1 when the request ends; Unity reports fractions in
        /// between while bytes arrive.
        /// </summary>
        public float progress { get { return m_Done ? 1f : 0f; } }
        public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;
        public string error { get { return m_Done ? m_Error : null; } }
        public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
        public string text
        {
            get
            {
                if (!m_Done) return "";
                using (var r = new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true)) return r.ReadToEnd();
            }
        }
        /// <summary>
        /// Each read gives a new blank 8×8 texture named after the url, whatever was downloaded;
        /// Unity decodes the downloaded image.
        /// </summary>
        public Texture2D texture { get { return new Texture2D(8, 8) { name = url }; } }
        public AssetBundle assetBundle { get { return m_Done && m_Error == null ? new AssetBundle { name = url, m_Bytes = bytes } : null; } }
        public void Dispose() { m_Cancel.Cancel(); }


        void Start(HttpMethod method, byte[] body, Dictionary<string, string> headers)
        {
            Interlocked.Increment(ref s_InFlight);
            Task.Run(async () =>
            {
                try
                {
                    Uri uri;
                    if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) { m_Error = "<url> malformed"; return; }
                    if (uri.IsFile) { m_Bytes = File.ReadAllBytes(uri.LocalPath); return; }
                    var req = new HttpRequestMessage(method, uri);
                    if (body != null)
                    {
                        req.Content = new ByteArrayContent(body);
                        req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/x-www-form-urlencoded");
                    }
                    if (headers != null)
                        foreach (var h in headers)
                        {
                            if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) { if (req.Content != null) req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value); }
                            else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    using (HttpResponseMessage resp = await s_Client.SendAsync(req, m_Cancel.Token))
                    {
                        m_Bytes = await resp.Content.ReadAsByteArrayAsync();
                        if (!resp.IsSuccessStatusCode) m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    }
                }
                catch (Exception e) { m_Error = e is OperationCanceledException ? "Request aborted" : e.Message; }
                finally { m_Done = true; Interlocked.Decrement(ref s_InFlight); }
            });
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    // A downloaded bundle: its asset is built from the bytes when they are a prefab file, else a blank placeholder named after it.
    public class AssetBundle : Object
    {
        internal byte[] m_Bytes;
        public Object LoadAsset(string name, Type type)
        {
            Type kind = type == typeof(Object) ? typeof(GameObject) : type;
            if (!PrefabFile.IsPrefabText(m_Bytes)) return Resources.Placeholder(name, kind);
            GameObject go = PrefabFile.Build(name.Replace('\\', '/').Split('/').Last(), System.Text.Encoding.UTF8.GetString(m_Bytes));
            return kind == typeof(GameObject) ? go : typeof(Component).IsAssignableFrom(kind) ? go.GetComponent(kind) : Resources.Placeholder(name, kind);
        }
        /// <summary>
        /// This always returns an empty array, unlike Unity, which returns every asset in the
        /// bundle.
        /// </summary>
        public Object[] LoadAllAssets() { return new Object[0]; }
        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(GameObject)); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return LoadAssetAsync(name, typeof(T)); }
        /// <summary>
        /// The asset is loaded synchronously and the request is marked done at once; in Unity the
        /// load can span frames.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest { asset = LoadAsset(name, type), m_Done = true }; }
        /// <summary>
        /// The flag is ignored: only the bundle is marked destroyed, while Unity with true also
        /// destroys the assets loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { m_Destroyed = true; }
    }

    // The cache is always empty: nothing is ever kept between downloads.
    public static class Caching
    {
        public static bool ready { get { return true; } }
        public static bool IsVersionCached(string url, int version) { return false; }
        public static bool MarkAsUsed(string url, int version) { return false; }
    }
}
