// Stand-in for the Unity engine: WWW downloads (http, https, file), content packs (AssetBundle) as zip files, and the pack cache.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    // Starts fetching when made; http(s) in the background, file addresses at once. A coroutine yielding it waits until isDone.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly string url;
        readonly string cachePath;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        readonly ManualResetEventSlim finished = new ManualResetEventSlim(false);
        byte[] data;
        string errorText;
        AssetBundle bundle;

        public WWW(string url) : this(url, null, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, null) { }
        WWW(string url, byte[] postData, Dictionary<string, string> headers, string cachePath)
        {
            this.url = url;
            this.cachePath = cachePath;
            if (cachePath != null && File.Exists(cachePath)) { Finish(File.ReadAllBytes(cachePath), null); return; }
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri)) { Finish(null, "Invalid URL: " + url); return; }
            // A file address is read in the constructor, so isDone is already true when it
            // returns, while Unity finishes such requests on a later frame.
            if (uri.IsFile)
            {
                if (File.Exists(uri.LocalPath)) Finish(File.ReadAllBytes(uri.LocalPath), null);
                else Finish(null, "Couldn't open file " + uri.LocalPath);
            }
            else if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) Task.Run(() => Fetch(uri, postData, headers));
            else Finish(null, "Unsupported URL: " + url);
        }

        // A pack kept in the cache under this address and version loads from there; otherwise it is downloaded and kept.
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url, null, null, Caching.PathFor(url, version));
        }

        async Task Fetch(Uri uri, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
                if (postData != null) request.Content = new ByteArrayContent(postData);
                if (headers != null)
                    foreach (KeyValuePair<string, string> h in headers)
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                    Finish(body, response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase);
                }
            }
            catch (OperationCanceledException) { Finish(null, "Request aborted"); }
            catch (Exception e) { Finish(null, e.Message); }
        }

        void Finish(byte[] body, string error)
        {
            data = body;
            errorText = error;
            if (error == null && cachePath != null && !File.Exists(cachePath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(cachePath));
                File.WriteAllBytes(cachePath, body);
            }
            done = true;
            finished.Set();
        }

        bool polled;
        // Each later frame spent waiting on a download lasts a device frame of real time, so the answer can arrive.
        public override bool keepWaiting
        {
            get
            {
                // Here the game's thread blocks for up to one fixed frame time per poll, which
                // Unity never does; Time still moves only by its fixed step.
                if (!done && polled) finished.Wait(TimeSpan.FromSeconds(Time.FrameTime));
                polled = true;
                return !done;
            }
        }
        public bool isDone { get { return done; } }
        public string error { get { return done ? errorText : null; } }
        public string text
        {
            get
            {
                if (!done || data == null) return "";
                string s = Encoding.UTF8.GetString(data);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }
        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && done && errorText == null && data != null) bundle = AssetBundle.FromBytes(url, data);
                return bundle;
            }
        }

        public void Dispose() { if (!done) cancel.Cancel(); }
    }

    // A pack is a zip file whose entries are its assets: text entries load as TextAsset, the rest as blank placeholders.
    public class AssetBundle : Object
    {
        /// <summary>
        /// Only entries with these extensions load as text; the rest are kept as bytes and turned
        /// into blank objects.
        /// </summary>
        static readonly string[] textExtensions = { ".txt", ".csv", ".json", ".xml", ".html", ".htm", ".bytes", ".yaml", ".fnt" };
        readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
        readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        AssetBundle() { }

        internal static AssetBundle FromBytes(string url, byte[] data)
        {
            AssetBundle bundle = new AssetBundle();
            bundle.name = Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath);
            try
            {
                using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                    foreach (ZipArchiveEntry e in zip.Entries)
                    {
                        if (e.Name.Length == 0) continue;
                        using (Stream s = e.Open())
                        using (MemoryStream m = new MemoryStream())
                        {
                            s.CopyTo(m);
                            bundle.entries[e.FullName] = m.ToArray();
                        }
                    }
            }
            catch (InvalidDataException)
            {
                Debug.LogError("The AssetBundle '" + url + "' can't be loaded because it is not a content pack.");
                return null;
            }
            return bundle;
        }

        public string[] GetAllAssetNames() { return entries.Keys.Select(k => k.ToLowerInvariant()).ToArray(); }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
        // Found by its path, its file name or its file name without extension, in any case.
        public Object LoadAsset(string name, Type type)
        {
            string n = name.ToLowerInvariant();
            string key = entries.Keys.FirstOrDefault(k =>
            {
                string l = k.ToLowerInvariant();
                return l == n || Path.GetFileName(l) == n || Path.GetFileNameWithoutExtension(l) == n;
            });
            if (key == null) return null;
            if (loaded.TryGetValue((key, type), out Object o) && o != null) return o;
            o = Make(key, type);
            if (o != null) loaded[(key, type)] = o;
            return o;
        }

        Object Make(string key, Type type)
        {
            string assetName = Path.GetFileNameWithoutExtension(key);
            string ext = Path.GetExtension(key).ToLowerInvariant();
            if (textExtensions.Contains(ext) && type.IsAssignableFrom(typeof(TextAsset)))
                return new TextAsset(Encoding.UTF8.GetString(entries[key])) { name = assetName };
            if (type == typeof(Object)) type = MainType(ext);
            if (type == typeof(GameObject)) return Engine.NewPrefab(assetName);
            if (type == typeof(TextAsset) || typeof(Component).IsAssignableFrom(type) || type.IsAbstract) return null;
            Object o = (Object)Activator.CreateInstance(type, true);
            o.name = assetName;
            return o;
        }

        static Type MainType(string ext)
        {
            switch (ext)
            {
                case ".prefab": case ".fbx": return typeof(GameObject);
                case ".mat": return typeof(Material);
                case ".png": case ".jpg": case ".jpeg": case ".tga": case ".psd": return typeof(Texture2D);
                case ".shader": return typeof(Shader);
                case ".ttf": case ".otf": return typeof(Font);
                default: return typeof(Object);
            }
        }

        // Unloading ends the pack; with true, the objects loaded from it are destroyed too.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object o in loaded.Values) if (o != null) DestroyImmediate(o);
            loaded.Clear();
            entries.Clear();
            destroyed = true;
        }
    }

    // Downloaded packs are kept in the data folder, one file for each address and version.
    public static class Caching
    {
        static string Root { get { return Path.Combine(Application.persistentDataPath, "AssetBundleCache"); } }

        internal static string PathFor(string url, int version)
        {
            string key = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url)));
            return Path.Combine(Root, key, version.ToString());
        }

        public static bool IsVersionCached(string url, int version) { return File.Exists(PathFor(url, version)); }

        public static bool CleanCache()
        {
            if (!Directory.Exists(Root)) return true;
            try { Directory.Delete(Root, true); }
            catch (IOException) { return false; }
            return true;
        }
    }
}
