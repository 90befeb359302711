using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using UnityEngine;

namespace WELLEBEX.Core
{
    public static class WELLEBEXImage
    {
        /// <summary>
        /// Keys compare case-insensitively, so "Icons/A.png" and "icons/a.png" share one cached
        /// sprite. File entries are keyed by resolved path and embedded ones by an "embedded::"
        /// prefix, so the two never collide.
        /// </summary>
        private static readonly Dictionary<string, Sprite> _spriteCache = new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Loads a .png or .jpg file from disk and converts it to a Unity Sprite.
        /// The file path can be absolute or relative. Relative paths are resolved 
        /// relative to the BepInEx plugin folder or the BepInEx root folder.
        /// Images are cached by default.
        /// </summary>
        public static Sprite Load(string filePath, bool useCache = true, float pixelsPerUnit = 100f)
        {
            if (string.IsNullOrEmpty(filePath)) return null;

            // The path is resolved before the cache lookup, so the same file reached by a relative
            // or an absolute path maps to one entry.
            string resolvedPath = ResolvePath(filePath);

            // Check cache
            if (useCache && _spriteCache.TryGetValue(resolvedPath, out Sprite cachedSprite) && cachedSprite != null)
            {
                return cachedSprite;
            }

            // A missing file is not an error yet: the raw name, not the resolved path, is retried
            // as a manifest resource name.
            if (!File.Exists(resolvedPath))
            {
                // Passing null makes LoadEmbedded take its own caller, which from here is this
                // assembly rather than the mod that called Load.
                Sprite embeddedSprite = LoadEmbedded(
                    filePath,
                    null,
                    useCache,
                    pixelsPerUnit);

                if (embeddedSprite != null)
                    return embeddedSprite;

                Plugin.Log.LogWarning($"[WELLEBEXImage] Image file or embedded resource not found: {resolvedPath}");
                return null;
            }

            try
            {
                byte[] fileData = File.ReadAllBytes(resolvedPath);
                Sprite newSprite = LoadFromBytes(fileData, pixelsPerUnit);
                
                if (newSprite != null)
                {
                    // The sprite name is the file name without its extension, e.g.
                    // "C:/x/close.png" gives "close".
                    newSprite.name = Path.GetFileNameWithoutExtension(resolvedPath);
                    
                    // Failed decodes are never cached, so a later call retries the read.
                    if (useCache)
                    {
                        _spriteCache[resolvedPath] = newSprite;
                    }
                }
                
                return newSprite;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[WELLEBEXImage] Failed to load image from '{resolvedPath}': {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Loads an image embedded as a Manifest Resource in the calling assembly.
        /// </summary>
        public static Sprite LoadEmbedded(string resourceName, Assembly assembly = null, bool useCache = true, float pixelsPerUnit = 100f)
        {
            if (string.IsNullOrEmpty(resourceName)) return null;
            
            if (assembly == null)
                assembly = Assembly.GetCallingAssembly();

            // The assembly full name is part of the key, so two mods embedding the same resource
            // name get separate sprites.
            string cacheKey = $"embedded::{assembly.FullName}::{resourceName}";

            if (useCache && _spriteCache.TryGetValue(cacheKey, out var cachedSprite) && cachedSprite != null)
                return cachedSprite;

            byte[] data = ReadManifestResourceBytes(assembly, resourceName);
            // Fall back to the resources embedded in the WELLEBEX assembly itself.
            if (data == null && assembly != typeof(WELLEBEXImage).Assembly)
                data = ReadManifestResourceBytes(typeof(WELLEBEXImage).Assembly, resourceName);
            // Null means neither the given assembly nor this library holds a matching resource;
            // nothing is logged here, unlike in Load.
            if (data == null) return null;

            Sprite newSprite = LoadFromBytes(data, pixelsPerUnit);
            if (newSprite != null)
            {
                newSprite.name = Path.GetFileNameWithoutExtension(resourceName);
                if (useCache)
                    _spriteCache[cacheKey] = newSprite;
            }

            return newSprite;
        }

        /// <summary>
        /// Loads a Sprite directly from raw image bytes (e.g. from HTTP downloads).
        /// </summary>
        public static Sprite LoadFromBytes(byte[] bytes, float pixelsPerUnit = 100f)
        {
            // Null or empty input returns null without logging.
            if (bytes == null || bytes.Length == 0) return null;

            try
            {
                // The 2x2 size is only a placeholder; LoadImage replaces the size and contents
                // with the decoded image.
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                // If decoding fails the texture is neither used nor destroyed, and the method
                // returns null.
                if (texture.LoadImage(bytes))
                {
                    texture.filterMode = FilterMode.Bilinear;
                    // Use clamp so windows / icons do not tile like repeating patterns (Unity UI default wraps)
                    texture.wrapMode = TextureWrapMode.Clamp;

                    // Create a sprite
                    return Sprite.Create(
                        texture, 
                        new Rect(0, 0, texture.width, texture.height), 
                        new Vector2(0.5f, 0.5f), 
                        pixelsPerUnit
                    );
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[WELLEBEXImage] Failed to create sprite from bytes: {ex.Message}");
            }

            return null;
        }
        
        /// <summary>
        /// Clears the internal sprite cache for files loaded through WELLEBEXImage.
        /// </summary>
        public static void ClearCache()
        {
            // Cached sprites and textures are only dropped from the dictionary here, not
            // destroyed.
            _spriteCache.Clear();
        }

        /// <summary>
        /// Order: a rooted path is returned as is, then the plugin folder is tried, then the
        /// BepInEx root, then the working directory. The last result may not exist, which Load
        /// checks.
        /// </summary>
        private static string ResolvePath(string rawPath)
        {
            // If it's already an absolute path, just return it
            if (Path.IsPathRooted(rawPath))
                return rawPath;

            // BepInEx plugin folder (mods/plugins)
            string pluginPath = Path.Combine(Paths.PluginPath, rawPath);
            if (File.Exists(pluginPath))
                return pluginPath;

            // BepInEx root folder (BepInEx/)
            string rootPath = Path.Combine(Paths.BepInExRootPath, rawPath);
            if (File.Exists(rootPath))
                return rootPath;

            // Finally, resolve the raw path relative to the working directory
            return Path.GetFullPath(rawPath);
        }

        private static byte[] ReadManifestResourceBytes(Assembly assembly, string name)
        {
            if (assembly == null || string.IsNullOrEmpty(name)) return null;

            string[] names = assembly.GetManifestResourceNames();
            string resourceName = null;

            // An exact case-insensitive match is tried first so it beats a looser suffix match.
            for (int i = 0; i < names.Length; i++)
            {
                if (string.Equals(names[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    resourceName = names[i];
                    break;
                }
            }

            if (resourceName == null)
            {
                // Resource names are usually prefixed with a namespace, so "icon.png" matches e.g.
                // "Mod.Assets.icon.png". The first suffix hit wins, in the order the assembly
                // lists them.
                for (int i = 0; i < names.Length; i++)
                {
                    if (names[i].EndsWith("." + name, StringComparison.OrdinalIgnoreCase))
                    {
                        resourceName = names[i];
                        break;
                    }
                }
            }

            if (resourceName == null) return null;
            using Stream stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null) return null;
            using MemoryStream ms = new MemoryStream();
            stream.CopyTo(ms);
            return ms.ToArray();
        }
    }
}
