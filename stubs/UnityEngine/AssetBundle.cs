// Stands in for Unity's AssetBundle; Unity is not rebuilt here.
// Real bundles cannot be read, so a bundle file is a UTF-8 JSON text:
// {"assets": [{"path": "...", "type": "<full name of a UnityEngine.Object type>", "fields": {...}}], "scenes": ["..."]}
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public class AssetBundle
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };
        private string[] _paths;
        private Object[] _assets;
        private string[] _scenes;

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest(File.Exists(path) ? Read(path) : null);
        }

        private static AssetBundle Read(string path)
        {
            BundleFile file;
            try
            {
                file = JsonSerializer.Deserialize<BundleFile>(File.ReadAllText(path), Options);
            }
            catch (JsonException)
            {
                return null;
            }

            if (file == null)
                return null;

            var assets = new List<Object>();
            foreach (var entry in file.assets)
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(entry.type)).FirstOrDefault(t => t != null);
                if (type == null || !typeof(Object).IsAssignableFrom(type))
                    return null;
                var asset = (Object)(entry.fields.ValueKind == JsonValueKind.Object
                    ? entry.fields.Deserialize(type, Options)
                    : Activator.CreateInstance(type));
                asset.name = Path.GetFileNameWithoutExtension(entry.path);
                assets.Add(asset);
            }

            return new AssetBundle
            {
                _paths = file.assets.Select(a => a.path).ToArray(),
                _assets = assets.ToArray(),
                _scenes = file.scenes.ToArray()
            };
        }

        public AssetBundleRequest LoadAllAssetsAsync()
        {
            return new AssetBundleRequest(_assets);
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            for (int i = 0; i < _assets.Length; i++)
            {
                if ((string.Equals(_paths[i], name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(_assets[i].name, name, StringComparison.OrdinalIgnoreCase)) && _assets[i] is T)
                    return (T)_assets[i];
            }

            return null;
        }

        public string[] GetAllAssetNames()
        {
            return _paths.Select(p => p.ToLower()).ToArray();
        }

        public string[] GetAllScenePaths()
        {
            return _scenes;
        }

        /// <summary>
        /// This stub ignores unloadAllLoadedObjects and only empties the asset lists; objects
        /// already handed out and the scene paths stay. Unity destroys the loaded objects when the
        /// argument is true.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            _paths = new string[0];
            _assets = new Object[0];
        }

        private class BundleFile
        {
            public List<AssetEntry> assets = new List<AssetEntry>();
            public List<string> scenes = new List<string>();
        }

        private class AssetEntry
        {
            public string path { get; set; }
            public string type { get; set; }
            public JsonElement fields { get; set; }
        }
    }
}
