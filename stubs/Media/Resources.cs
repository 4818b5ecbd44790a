// Stand-in for Unity's Resources: loads assets from the Resources folder copied next to the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Paths are relative to `&lt;program folder&gt;/Resources/`, without extension, matched without regard to case, as
    /// Unity does. Images (.png) load as Texture2D, or as a Sprite over the whole texture (pivot centre,
    /// 100 pixels per unit); .wav files as AudioClip. Repeated loads give the same object; a missing asset gives null.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Asset> cache = new Dictionary<string, Asset>(StringComparer.Ordinal);

        sealed class Asset { public Texture2D texture; public Sprite sprite; public AudioClip clip; }

        internal static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            foreach (string file in FilesNamed(path))
                foreach (Object asset in AssetsOf(file, typeof(T))) return (T)asset;
            return null;
        }

        /// <summary>The assets of the file at path and of every file in the folder at path (and below).</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var files = FilesNamed(path).ToList();
            string dir = ResolveDirectory(path);
            if (dir != null)
                files.AddRange(Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal));
            return files.Distinct().SelectMany(f => AssetsOf(f, typeof(T))).Cast<T>().ToArray();
        }

        /// <summary>Drops cached assets, as a new process would start without them.</summary>
        internal static void ClearCache() => cache.Clear();

        static IEnumerable<Object> AssetsOf(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (!cache.TryGetValue(file, out Asset asset)) cache[file] = asset = new Asset();
            string name = Path.GetFileNameWithoutExtension(file);
            if (ext == ".png")
            {
                bool wantTexture = type.IsAssignableFrom(typeof(Texture2D)), wantSprite = type.IsAssignableFrom(typeof(Sprite));
                if (!wantTexture && !wantSprite) yield break;
                if (asset.texture == null)
                {
                    asset.sprite = null;
                    var tex = new Texture2D(2, 2, TextureFormat.RGBA32, true) { name = name };
                    if (!tex.LoadImage(File.ReadAllBytes(file))) { Debug.LogError($"Resources: could not decode image '{file}'."); yield break; }
                    asset.texture = tex;
                }
                if (wantTexture) yield return asset.texture;
                if (wantSprite)
                {
                    if (asset.sprite == null)
                    {
                        Texture2D t = asset.texture;
                        asset.sprite = Sprite.Create(t, new Rect(0f, 0f, t.width, t.height), new Vector2(0.5f, 0.5f), 100f);
                        if (asset.sprite != null) asset.sprite.name = name;
                    }
                    if (asset.sprite != null) yield return asset.sprite;
                }
            }
            else if (ext == ".wav" && type.IsAssignableFrom(typeof(AudioClip)))
            {
                if (asset.clip == null)
                {
                    asset.clip = AudioClip.FromWav(name, File.ReadAllBytes(file));
                    if (asset.clip == null) { Debug.LogError($"Resources: '{file}' is not a readable WAV file."); yield break; }
                }
                yield return asset.clip;
            }
        }

        static string[] Parts(string path) =>
            (path ?? "").Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);

        /// <summary>Walks folder names without regard to case; null when a folder is missing.</summary>
        static string Walk(string[] parts, int count)
        {
            string dir = Root;
            if (!Directory.Exists(dir)) return null;
            for (int i = 0; i < count; i++)
            {
                string next = Directory.GetDirectories(dir)
                    .FirstOrDefault(d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase));
                if (next == null) return null;
                dir = next;
            }
            return dir;
        }

        static string ResolveDirectory(string path)
        {
            string[] parts = Parts(path);
            return Walk(parts, parts.Length);
        }

        /// <summary>Files in the path's folder whose name without extension is the path's last part.</summary>
        static IEnumerable<string> FilesNamed(string path)
        {
            string[] parts = Parts(path);
            if (parts.Length == 0) return Enumerable.Empty<string>();
            string dir = Walk(parts, parts.Length - 1);
            if (dir == null) return Enumerable.Empty<string>();
            string last = parts[parts.Length - 1];
            return Directory.GetFiles(dir)
                .Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), last, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.Ordinal);
        }
    }
}
