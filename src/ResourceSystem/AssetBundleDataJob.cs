/*
 * Loads one asset bundle file as a job, tracks which requesters still hold it, and serves its
 * assets once loaded. ExecuteJob checks the file name and hands LoadAsync to the job's coroutine,
 * which opens the bundle, loads all assets unless it is a scene bundle, then runs the post
 * actions. Unload may be called at any time: if the load has not finished it only sets a flag, and
 * LoadAsync unloads the bundle after its post actions have run.
 */
using GalsaNia.JobSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GalsaNia.ResourceSystem
{
    public class AssetBundleDataJob : AbstarctJob, IResourcePackageOp
    {
        public string AssetBundleFileName { get; set; }
        public string BasePathName { get; set; }
        public bool IsSceneBundle { get; set; }
        /// <summary>
        /// The requester list acts as a reference count by distinct name; a null requester counts
        /// as one entry.
        /// </summary>
        public bool IsRequested { get { return _requesters.Count > 0; } }
        public IEnumerable<string> Requesters { get { return _requesters; } }
        public ResourceManifest.PackageMapping Package { get; set; }
        private AssetBundle _bundle;
        private Object[] _assets;
        private string[] _assetNames;
        protected List<Action> _postActions = new List<Action>();
        private List<string> _requesters = new List<string>();
        private bool _unloaded;

        public AssetBundleDataJob()
        {
            MayExecute = true;
        }

        public void AddRequester(string requester)
        {
            // Duplicates are ignored, so a requester has to release only once to drop its hold.
            if(!_requesters.Contains(requester))
                _requesters.Add(requester);
        }

        public void RemoveRequester(string requester)
        {
            _requesters.Remove(requester);
        }

        protected override void ExecuteJob()
        {
            if (string.IsNullOrEmpty(AssetBundleFileName))
            {
                throw new ArgumentException("AssetBundleFileName is not set");
            }

            SetCoroutine(LoadAsync);
        }

        private IEnumerator LoadAsync()
        {
            // A missing file is only logged; the load is still attempted, and the null bundle
            // check below ends the coroutine.
            if(!File.Exists(AssetBundleFileName))
                Debug.LogError("AssetBundle '" + AssetBundleFileName + "' does not exist!");
            AssetBundleCreateRequest createRequest = AssetBundle.LoadFromFileAsync(AssetBundleFileName);
            while (!createRequest.isDone)
            {
                // Opening the file fills progress 0 to 0.1 and loading assets fills 0.1 to 1; for
                // example, an asset progress of 0.5 gives 0.55. Scene bundles stop at 0.1 here.
                _progress = Mathf.Lerp(0, 0.1f, createRequest.progress);
                yield return null;
            }

            _bundle = createRequest.assetBundle;

            if (_bundle == null)
            {
                Debug.LogError("Bundle '" + AssetBundleFileName + "' was not loaded!");
                yield break;
            }

            if (!IsSceneBundle)
            {
                AssetBundleRequest loadRequest = createRequest.assetBundle.LoadAllAssetsAsync();
                while (!loadRequest.isDone)
                {
                    _progress = Mathf.Lerp(0.1f, 1, loadRequest.progress);
                    yield return null;
                }

                _assets = loadRequest.allAssets;
                _assetNames = _bundle.GetAllAssetNames();
            }

            // Post actions run once the bundle has opened, even when Unload was called during the
            // load, and before the bundle is unloaded below.
            foreach (var postAction in _postActions)
                postAction();

            // Released while it was loading: unload it now that the load has ended.
            if (_unloaded)
            {
                _assets = null;
                _bundle.Unload(true);
            }
        }

        public void AddPostAction(Action action)
        {
            _postActions.Add(action);
        }

        public T GetAsset<T>(string name) where T : Object
        {
            // With BasePathName "Assets/Chars" and name "hero.prefab", the lookup key is
            // "Assets/Chars/hero.prefab", and backslashes become forward slashes.
            if (!string.IsNullOrEmpty(BasePathName))
                name = Path.Combine(BasePathName, name).Replace('\\', '/');
            return _bundle.LoadAsset<T>(name);
        }

        public IEnumerable<T> GetAssets<T>(Func<T,bool> where) where T : Object
        {
            // The type match is exact, so subclasses of T are skipped, and a null filter keeps
            // every match. _assets is filled only for non-scene bundles and is cleared by Unload.
            return _assets.Where(a => a.GetType() == typeof(T)).Cast<T>().Where(where ?? (a => true));
        }

        public bool HasScene(string sceneName)
        {
            return _bundle != null && _bundle.GetAllScenePaths().Any(p => Path.GetFileNameWithoutExtension(p) == sceneName);
        }

        public void Unload()
        {
            _assets = null;
            _unloaded = true;
            if (IsDone && _bundle != null)
                _bundle.Unload(true);
        }
    }
}
