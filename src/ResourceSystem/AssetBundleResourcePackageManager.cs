/*
 * Keeps one AssetBundleDataJob per requested package and per requested scene bundle, keyed by
 * name, and shares that job among requesters until the last one releases it. Initialize must run
 * first: it starts the root bundle job, whose completion loads the manifest and shader variants
 * and sets IsInitialized. Requests look up bundle files in the streaming assets folder, create
 * main-thread jobs on the first request and raise the package events. Releases unload the job and
 * forget it when no requesters remain.
 */
using GalsaNia.JobSystem;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace GalsaNia.ResourceSystem
{
    public class AssetBundleResourcePackageManager : IResourcePackageManager, IResourcePackageDebugProvider
    {
        public event PackageRequested PackageRequested;
        public event PackageLoaded PackageLoaded;
        public event PackageReleased PackageReleased;

        public bool IsInitialized { get; private set; }
        public bool MayInitialize { get { return true; } }
        private IJobSystem _jobSystem;
        private ResourceManifest _manifest;
        private AssetBundleDataJob _mainData;
        private ShaderVariantCollection _shaderVariantCollection;
        /// <summary>
        /// Packages and scenes are tracked separately, so the same name may have an entry in each.
        /// </summary>
        private Dictionary<string,AssetBundleDataJob> _packages = new Dictionary<string, AssetBundleDataJob>();
        private Dictionary<string, AssetBundleDataJob> _scenes = new Dictionary<string, AssetBundleDataJob>();

        public AssetBundleResourcePackageManager(IJobSystem jobs)
        {
            _jobSystem = jobs;
            IsInitialized = false;
        }

        public void Initialize()
        {
            _mainData = _jobSystem.CreateMainThreadJob<AssetBundleDataJob>("[AB] root");
            _mainData.AssetBundleFileName = GetBundleFileName("root");
            // The manifest becomes available only after the root job completes; until then
            // RequestPackage creates jobs without a package mapping or base path.
            _mainData.Completed += () =>
            {
                _manifest = _mainData.GetAsset<ResourceManifest>("resources_manifest");
                _shaderVariantCollection = _mainData.GetAsset<ShaderVariantCollection>("ShaderVariants");
                if (_shaderVariantCollection != null)
                {
                    var start = DateTime.Now;
                    Debug.Log("Waming up shaders ...");
                    _shaderVariantCollection.WarmUp();
                    Debug.Log("Shader warmed up in " + (DateTime.Now - start).TotalMilliseconds);
                }
                else
                {
                    Debug.LogWarning("ShaderVariants were not found. Shaders are not warmed up!");
                }
                // IsInitialized turns true after the manifest and shader lookups even when either
                // asset was not found.
                IsInitialized = true;
            };
        }
    
        public T GetGlobalAsset<T>(string name) where T : UnityEngine.Object
        {
            return _mainData.GetAsset<T>(name);
        }

        public ResourceManifest Manifest { get { return _manifest; } }

        public IAsyncOp RequestPackage(string name, string requester = null)
        {
            // A job is created only on the first request for a name; later requests just add their
            // requester and get the same job back.
            if (!_packages.ContainsKey(name))
            {
                var bundleFileName = GetBundleFileName(name);

                if (File.Exists(bundleFileName))
                {
                    var job = _jobSystem.CreateMainThreadJob<AssetBundleDataJob>("[AB] " + name);
                    if (_manifest != null)
                        job.Package = _manifest.GetPackageByName(name);
                    job.AssetBundleFileName = bundleFileName;
                    job.BasePathName = GetBasePathName(name);
                    _packages.Add(name,job);
                    // PackageRequested fires once per created job, and PackageLoaded is wired to
                    // that job's completion.
                    if (PackageRequested != null) PackageRequested(this, name);
                    job.Completed +=()=> { if (PackageLoaded != null) PackageLoaded(this, name); };
                }
                else
                {
                    Debug.LogError("The requested Bundle '" + name + "' does not exist!");
                    // A missing bundle file yields null instead of an operation, and nothing is
                    // tracked.
                    return null;
                }
            }

            _packages[name].AddRequester(requester);
            return _packages[name];
        }

        private string GetBundleFileName(string name)
        {
            // The name is lower-cased, so "Forest" maps to the file forest in the streaming assets
            // folder.
            return Path.Combine(Application.streamingAssetsPath, name.ToLower());
        }

        private string GetBasePathName(string name)
        {
            if (_manifest != null)
            {
                var package = _manifest.GetPackageByName(name);
                if (package != null)
                    return package.BaseFolder;
            }

            // Returns null when the manifest is not loaded or has no mapping, which leaves asset
            // names unprefixed.
            return null;
        }

        public bool IsPackageLoaded(string name)
        {
            if (_packages.ContainsKey(name))
                return _packages[name].IsDone;

            return false;
        }

        public T GetAsset<T>(string packageName, string resourceName) where T : UnityEngine.Object
        {
            if(!_packages.ContainsKey(packageName)) 
                throw new Exception("the package '" + packageName + "' was not requested");
            return _packages[packageName].GetAsset<T>(resourceName);
        }

        public IEnumerable<T> GetAssets<T>(string packageName, Func<T, bool> where = null) where T : UnityEngine.Object
        {
            if (!_packages.ContainsKey(packageName))
                throw new Exception("the package '" + packageName + "' was not requested");
            return _packages[packageName].GetAssets(where);
        }

        public void ReleasePackage(string name, string requester = null)
        {
            if (_packages.ContainsKey(name))
            {
                _packages[name].RemoveRequester(requester);

                // Removing the entry after Unload means a later request builds a fresh job, and
                // Unload defers the bundle release if the load is still running.
                if (!_packages[name].IsRequested)
                {
                    _packages[name].Unload();
                    _packages.Remove(name);
                    if (PackageReleased != null) PackageReleased(this, name);
                }
            }
        }

        public bool IsSceneLoaded(string name)
        {
            if (_scenes.ContainsKey(name))
                return _scenes[name].IsDone;

            return false;
        }

        public void ReleaseScene(string name, string requester = null)
        {
            if (_scenes.ContainsKey(name))
            {
                _scenes[name].RemoveRequester(requester);
                // Unlike package release, scene release raises no event.
                if (!_scenes[name].IsRequested)
                {
                    _scenes[name].Unload();
                    _scenes.Remove(name);
                }
            }
        }

        public IAsyncOp RequestScene(string name, string requester = null)
        {
            // Scene bundles get no manifest mapping or base path and raise no request or load
            // events.
            if (!_scenes.ContainsKey(name))
            {
                var bundleFileName = GetBundleFileName(name);

                if (File.Exists(bundleFileName))
                {
                    var job = _jobSystem.CreateMainThreadJob<AssetBundleDataJob>("[AB] " + name);
                    job.AssetBundleFileName = bundleFileName;
                    job.IsSceneBundle = true;
                    _scenes.Add(name, job);
                }
                else
                {
                    Debug.LogError("The requested scene Bundle '" + name + "' does not exist!");
                    return null;
                }
            }

            _scenes[name].AddRequester(requester);
            return _scenes[name];
        }

        public bool SceneExists(string name)
        {
            // Only scene bundles that were already requested and have opened are searched, and the
            // name is compared against scene file names without their extension.
            return _scenes.Values.Any(b => b.HasScene(name));
        }

        AssetBundleDataJob IResourcePackageDebugProvider.GetPackageData(string name)
        {
            // An unknown name throws the dictionary's KeyNotFoundException.
            return _packages[name];
        }

        IEnumerable<AssetBundleDataJob> IResourcePackageDebugProvider.GetLoadedPackages()
        {
            // Yields every tracked job, packages first and then scenes, whether or not its load
            // has finished.
            foreach (var package in _packages.Values)
                yield return package;

            foreach (var scene in _scenes.Values)
                yield return scene;
        }
    }
}
