// Stand-in for Unity's AssetBundle, AssetBundleManifest and Caching: a bundle is a folder (src/Bundles/<name>)
// or a zip archive of one in memory. LoadAsset<TextAsset> reads the text file whose name (without extension)
// matches; any other type gives a blank placeholder named after the asset (an untyped load: as Resources). A manifest lists the bundles
// given to it: loaded from a bundle, it reads <asset name>.json ({"bundle": ["dependency", ...]}) from the
// bundle when there is one, else lists the bundle folders beside it. Nothing is ever cached.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly string m_Folder;                        // a bundle folder, or
        readonly Dictionary<string, byte[]> m_Files;     // the files of a bundle loaded from memory
        readonly Dictionary<string, Object> m_Cache = new Dictionary<string, Object>();
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();

        AssetBundle(string name, string folder, Dictionary<string, byte[]> files)
        {
            this.name = name;
            m_Folder = folder;
            m_Files = files;
            s_Loaded.Add(this);
        }

        // The bundles loaded and not unloaded yet.
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
        {
            s_Loaded.RemoveAll(b => b == null);
            return s_Loaded.ToArray();
        }

        // path: a bundle folder, or a zip file of one.
        public static AssetBundle LoadFromFile(string path)
        {
            // The same folder or file can be loaded as many bundles at once here, while Unity
            // refuses to load a bundle whose files are already loaded and logs an error.
            if (Directory.Exists(path)) return new AssetBundle(Path.GetFileName(path.TrimEnd('/', '\\')), Path.GetFullPath(path), null);
            if (File.Exists(path))
            {
                AssetBundle bundle = LoadFromMemory(File.ReadAllBytes(path));
                if (bundle != null) bundle.name = Path.GetFileNameWithoutExtension(path);
                return bundle;
            }
            Debug.LogError("Unable to open archive file: " + path);
            return null;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            request.m_AssetBundle = LoadFromFile(path);
            request.CompleteNextFrame();
            return request;
        }

        // binary: a zip archive of the bundle folder's files.
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                Dictionary<string, byte[]> files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
                using (ZipArchive zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        if (entry.FullName.EndsWith("/")) continue;
                        using (Stream s = entry.Open())
                        using (MemoryStream ms = new MemoryStream())
                        {
                            s.CopyTo(ms);
                            files[entry.FullName.Replace('\\', '/')] = ms.ToArray();
                        }
                    }
                }
                return new AssetBundle("", null, files);
            }
            catch (InvalidDataException)
            {
                Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'.");
                return null;
            }
        }

        // Paths of the files relative to the bundle, with '/'.
        IEnumerable<string> FilePaths()
        {
            if (m_Files != null) return m_Files.Keys;
            if (!Directory.Exists(m_Folder)) return new string[0];
            return Directory.GetFiles(m_Folder, "*", SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(m_Folder, f).Replace('\\', '/'))
                .OrderBy(f => f, StringComparer.Ordinal);
        }

        byte[] Read(string relPath)
        {
            return m_Files != null ? m_Files[relPath] : File.ReadAllBytes(Path.Combine(m_Folder, relPath));
        }

        public string[] GetAllAssetNames()
        {
            return FilePaths().Where(f => !f.EndsWith(".unity", StringComparison.OrdinalIgnoreCase))
                .Select(f => f.ToLowerInvariant()).ToArray();
        }

        // Files ending in .unity stand for the bundle's scenes (loaded through the scene registry).
        public string[] GetAllScenePaths()
        {
            return FilePaths().Where(f => f.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        public Object LoadAsset(string name)
        {
            return LoadAsset(name, typeof(Object));
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return LoadAsset(name, typeof(T)) as T;
        }

        public Object LoadAsset(string name, Type type)
        {
            if (name == null) return null;
            string assetName = Path.GetFileNameWithoutExtension(name);
            string file = FindFile(name);
            if (type != null && typeof(AssetBundleManifest).IsAssignableFrom(type))
            {
                Object cached;
                if (m_Cache.TryGetValue("manifest|" + assetName, out cached) && cached != null) return cached;
                AssetBundleManifest manifest = BuildManifest(file);
                manifest.name = assetName;
                m_Cache["manifest|" + assetName] = manifest;
                return manifest;
            }
            return AssetFiles.LoadAsset(m_Cache, assetName.ToLowerInvariant(), assetName, type, file, () => Read(file));
        }

        public AssetBundleRequest LoadAssetAsync(string name)
        {
            return LoadAssetAsync(name, typeof(Object));
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name)
        {
            return LoadAssetAsync(name, typeof(T));
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            AssetBundleRequest request = new AssetBundleRequest();
            request.m_Asset = LoadAsset(name, type);
            request.CompleteNextFrame();
            return request;
        }

        string FindFile(string name)
        {
            string[] files = FilePaths().ToArray();
            string wanted = name.Replace('\\', '/');
            foreach (string f in files)
                if (string.Equals(f, wanted, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileName(f), wanted, StringComparison.OrdinalIgnoreCase))
                    return f;
            return AssetFiles.BestFile(files, Path.GetFileNameWithoutExtension(wanted));
        }

        AssetBundleManifest BuildManifest(string file)
        {
            AssetBundleManifest manifest = new AssetBundleManifest();
            if (file != null && file.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                Dictionary<string, string[]> entries = JsonSerializer.Deserialize<Dictionary<string, string[]>>(Read(file));
                foreach (KeyValuePair<string, string[]> e in entries)
                    manifest.AddAssetBundle(e.Key, Hash128.Compute(e.Key), e.Value ?? new string[0]);
            }
            else if (m_Folder != null)
            {
                string parent = Path.GetDirectoryName(m_Folder);
                foreach (string dir in Directory.GetDirectories(parent).OrderBy(d => d, StringComparer.Ordinal))
                {
                    if (dir == m_Folder) continue;
                    manifest.AddAssetBundle(Path.GetFileName(dir), Hash128.Compute(Path.GetFileName(dir)));
                }
            }
            return manifest;
        }

        // unloadAllLoadedObjects: the assets loaded from the bundle are destroyed too.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object o in m_Cache.Values) DestroyImmediate(o);
            m_Cache.Clear();
            m_Destroyed = true;
            s_Loaded.Remove(this);
        }
    }

    public class AssetBundleManifest : Object
    {
        readonly List<string> m_Names = new List<string>();
        readonly Dictionary<string, Hash128> m_Hashes = new Dictionary<string, Hash128>();
        readonly Dictionary<string, string[]> m_Dependencies = new Dictionary<string, string[]>();

        public AssetBundleManifest() { }

        // Stand-in only: a bundle that the manifest lists, with its hash and direct dependencies.
        public void AddAssetBundle(string assetBundleName, Hash128 hash, params string[] dependencies)
        {
            if (!m_Names.Contains(assetBundleName)) m_Names.Add(assetBundleName);
            m_Hashes[assetBundleName] = hash;
            m_Dependencies[assetBundleName] = dependencies ?? new string[0];
        }

        public string[] GetAllAssetBundles()
        {
            return m_Names.ToArray();
        }

        // Bundle names with a variant (a '.' in the name).
        public string[] GetAllAssetBundlesWithVariant()
        {
            return m_Names.Where(n => n.Contains('.')).ToArray();
        }

        /// <summary>
        /// This is internal here, while Unity's AssetBundleManifest makes GetDirectDependencies
        /// public.
        /// </summary>
        internal string[] GetDirectDependencies(string assetBundleName)
        {
            string[] deps;
            return m_Dependencies.TryGetValue(assetBundleName, out deps) ? (string[])deps.Clone() : new string[0];
        }

        // Direct and indirect dependencies.
        public string[] GetAllDependencies(string assetBundleName)
        {
            List<string> all = new List<string>();
            Queue<string> queue = new Queue<string>(GetDirectDependencies(assetBundleName));
            while (queue.Count > 0)
            {
                string d = queue.Dequeue();
                if (d == assetBundleName || all.Contains(d)) continue;
                all.Add(d);
                foreach (string next in GetDirectDependencies(d)) queue.Enqueue(next);
            }
            return all.ToArray();
        }

        public Hash128 GetAssetBundleHash(string assetBundleName)
        {
            Hash128 hash;
            return m_Hashes.TryGetValue(assetBundleName, out hash) ? hash : default(Hash128);
        }
    }

    public static class Caching
    {
        public static bool ClearCache()
        {
            return true;
        }

        public static bool IsVersionCached(string url, Hash128 hash)
        {
            return false;
        }
    }
}
