/*
 * Defines the contract for loading named resource packages and scene bundles on request, with
 * events for request, load and release and with typed access to their assets. Requests and
 * releases carry an optional requester name, so one package can be shared among callers.
 */
using GalsaNia.JobSystem;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.ResourceSystem
{
    public delegate void PackageRequested(IResourcePackageManager sender, string name);
    public delegate void PackageLoaded(IResourcePackageManager sender, string name);
    public delegate void PackageReleased(IResourcePackageManager sender, string name);

    public interface IResourcePackageManager
    {
        event PackageRequested PackageRequested;
        event PackageLoaded PackageLoaded;
        event PackageReleased PackageReleased;
        ResourceManifest Manifest { get; }
        /// <summary>
        /// Returns an operation to wait on; the implementation returns null when the bundle file
        /// does not exist.
        /// </summary>
        IAsyncOp RequestPackage(string name, string requester = null);
        void ReleasePackage(string name, string requester = null);
        bool IsPackageLoaded(string name);

        T GetAsset<T>(string packageName, string resourceName) where T : UnityEngine.Object;
        IEnumerable<T> GetAssets<T>(string packageName, Func<T, bool> where = null) where T : UnityEngine.Object;
        T GetGlobalAsset<T>(string name) where T : UnityEngine.Object;

        IAsyncOp RequestScene(string name, string requester = null);
        void ReleaseScene(string name, string requester = null);
        bool IsSceneLoaded(string name);
        bool SceneExists(string name);
    }

    public interface IResourcePackageOp
    {
        void AddPostAction(Action action);
    }
}
