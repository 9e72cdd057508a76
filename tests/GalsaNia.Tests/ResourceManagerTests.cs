/*
 * Drives AssetBundleResourcePackageManager against three JSON bundles written fresh for each test.
 * "root" holds a serialized ResourceManifest and a ShaderVariantCollection. "hero" holds assets
 * under the Hero package's base folder. "forest" holds an asset and two scene paths. Each test
 * pumps the job system through RunUntil, then checks one of these: initialization, per-requester
 * counting for packages and scenes, events, failures on unknown names, the debug provider, or the
 * example program.
 */
using GalsaNia.JobSystem;
using GalsaNia.ResourceSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests
{
    public class ResourceManagerTests : BundleFolder
    {
        /// <summary>
        /// The stub deserializes "fields" into the type named by its full name, so the manager's
        /// manifest is built from this JSON. The path makes the asset's name "resources_manifest".
        /// </summary>
        private const string ManifestAsset = "{'path': 'Assets/Data/resources_manifest.asset', 'type': 'GalsaNia.ResourceSystem.ResourceManifest', "
            + "'fields': {'Packages': [{'Name': 'Hero', 'BaseFolder': 'Assets/Characters/Hero', 'BudgetName': 'Characters'}]}}";
        private MainThreadJobSystem _jobs = new MainThreadJobSystem();
        private AssetBundleResourcePackageManager _manager;

        public ResourceManagerTests()
        {
            // This asset has no "fields", so the stub creates it with Activator.CreateInstance and
            // names it "ShaderVariants" after its path. InitializeReadsTheRootBundle looks it up
            // by that name.
            WriteBundle("root", "{'assets': [" + ManifestAsset + ", {'path': 'Assets/Shaders/ShaderVariants.shadervariants', 'type': 'UnityEngine.ShaderVariantCollection'}]}");
            WriteBundle("hero", "{'assets': [{'path': 'Assets/Characters/Hero/hero.png', 'type': 'UnityEngine.Object'}, "
                + "{'path': 'Assets/Characters/Hero/sword.png', 'type': 'UnityEngine.Object'}, "
                + "{'path': 'Assets/Characters/Hero/hero.shadervariants', 'type': 'UnityEngine.ShaderVariantCollection'}]}");
            // The forest bundle lists two scenes. Loading it makes both known, as
            // SceneBundleStaysUntilItsLastRequesterReleasesIt checks for Cave.
            WriteBundle("forest", "{'assets': [{'path': 'Assets/Scenes/tree.png', 'type': 'UnityEngine.Object'}], 'scenes': ['Assets/Scenes/Forest.unity', 'Assets/Scenes/Cave.unity']}");
            _manager = new AssetBundleResourcePackageManager(_jobs);
        }

        /// <summary>
        /// Runs at most 10 frames and stops early once done. The final assert makes a load that
        /// never finishes fail the test instead of hanging it.
        /// </summary>
        private void RunUntil(Func<bool> done)
        {
            for (int frame = 0; frame < 10 && !done(); frame++)
                _jobs.Update();
            Assert.True(done());
        }

        private void Initialize()
        {
            _manager.Initialize();
            RunUntil(() => _manager.IsInitialized);
        }

        [Fact]
        public void InitializeReadsTheRootBundle()
        {
            _manager.Initialize();
            // Initialization does not finish inside the call; it needs frames.
            Assert.False(_manager.IsInitialized);
            RunUntil(() => _manager.IsInitialized);

            Assert.Equal("Assets/Characters/Hero", _manager.Manifest.GetPackageByName("Hero").BaseFolder);
            Assert.Contains("Waming up shaders", _log.ToString());
            Assert.NotNull(_manager.GetGlobalAsset<ShaderVariantCollection>("ShaderVariants"));
        }

        [Fact]
        public void InitializeWarnsWhenTheRootHasNoShaderVariants()
        {
            // Replaces the root bundle written by the constructor before Initialize reads it.
            WriteBundle("root", "{'assets': [" + ManifestAsset + "]}");
            Initialize();
            Assert.Contains("ShaderVariants were not found", _log.ToString());
        }

        [Fact]
        public void RequestPackageLoadsItsBundle()
        {
            Initialize();
            var events = new List<string>();
            _manager.PackageRequested += (sender, name) => events.Add("requested " + name);
            _manager.PackageLoaded += (sender, name) => events.Add("loaded " + name);

            var op = _manager.RequestPackage("Hero", "a");
            // PackageRequested is raised within the RequestPackage call. PackageLoaded comes only
            // after frames have run.
            Assert.Equal(new[] { "requested Hero" }, events);
            RunUntil(() => _manager.IsPackageLoaded("Hero"));

            Assert.Equal(new[] { "requested Hero", "loaded Hero" }, events);
            Assert.Equal("Characters", ((AssetBundleDataJob)op).Package.BudgetName);
            // The lookup uses a path relative to the package. The bundle stores the full path
            // "Assets/Characters/Hero/hero.png" and names the asset "hero".
            Assert.Equal("hero", _manager.GetAsset<UnityEngine.Object>("Hero", "hero.png").name);
            Assert.Equal(new[] { "hero" }, _manager.GetAssets<UnityEngine.Object>("Hero", a => a.name != "sword").Select(a => a.name));
        }

        [Fact]
        public void RequestsOfMissingBundlesFail()
        {
            Initialize();
            Assert.Null(_manager.RequestPackage("Villain"));
            Assert.Contains("The requested Bundle 'Villain' does not exist!", _log.ToString());
            Assert.Null(_manager.RequestScene("Desert"));
            Assert.Contains("'Desert' does not exist!", _log.ToString());
            // Assert.Throws checks for the exact type, so only a plain Exception passes; a
            // subclass would fail the test.
            Assert.Throws<Exception>(() => _manager.GetAsset<UnityEngine.Object>("Villain", "villain.png"));
        }

        [Fact]
        public void PackageStaysUntilItsLastRequesterReleasesIt()
        {
            Initialize();
            var released = new List<string>();
            _manager.PackageReleased += (sender, name) => released.Add(name);
            var op = (AssetBundleDataJob)_manager.RequestPackage("Hero", "a");
            _manager.RequestPackage("Hero", "b");
            RunUntil(() => _manager.IsPackageLoaded("Hero"));

            _manager.ReleasePackage("Hero", "a");
            // One requester still holds the package, so it stays loaded and no release event is
            // raised.
            Assert.True(_manager.IsPackageLoaded("Hero"));
            Assert.Empty(released);

            _manager.ReleasePackage("Hero", "b");
            Assert.False(_manager.IsPackageLoaded("Hero"));
            Assert.Equal(new[] { "Hero" }, released);
            // After the last release, the job's bundle no longer yields the asset.
            Assert.Null(op.GetAsset<UnityEngine.Object>("hero.png"));

            // Released before it has loaded: its bundle is unloaded once it is read.
            op = (AssetBundleDataJob)_manager.RequestPackage("Hero", "a");
            _manager.ReleasePackage("Hero", "a");
            // The package counts as not loaded at once, even though its job is still running.
            Assert.False(_manager.IsPackageLoaded("Hero"));
            // Nothing in the manager will report this package as loaded, so the test waits on the
            // job itself.
            RunUntil(() => op.IsDone);
            Assert.Null(op.GetAsset<UnityEngine.Object>("hero.png"));
        }

        [Fact]
        public void SceneBundleStaysUntilItsLastRequesterReleasesIt()
        {
            // This test never calls Initialize; scenes are requested without a manifest.
            var forest = (AssetBundleDataJob)_manager.RequestScene("Forest", "a");
            _manager.RequestScene("Forest", "b");
            // Scenes are not known before the bundle is read.
            Assert.False(_manager.SceneExists("Forest"));
            RunUntil(() => _manager.IsSceneLoaded("Forest"));
            // A scene bundle loads no assets.
            Assert.Throws<ArgumentNullException>(() => forest.GetAssets<UnityEngine.Object>(null));
            Assert.True(_manager.SceneExists("Forest"));
            Assert.True(_manager.SceneExists("Cave"));
            Assert.False(_manager.SceneExists("Desert"));

            _manager.ReleaseScene("Forest", "a");
            Assert.True(_manager.IsSceneLoaded("Forest"));
            _manager.ReleaseScene("Forest", "b");
            Assert.False(_manager.IsSceneLoaded("Forest"));
        }

        [Fact]
        public void DebugProviderShowsWhatIsLoaded()
        {
            Initialize();
            var hero = _manager.RequestPackage("Hero");
            _manager.RequestScene("Forest");
            RunUntil(() => _manager.IsSceneLoaded("Forest") && _manager.IsPackageLoaded("Hero"));

            var debug = (IResourcePackageDebugProvider)_manager;
            // The debug provider gives back the same job object that RequestPackage returned.
            Assert.Same(hero, debug.GetPackageData("Hero"));
            // Loaded packages are listed in request order, with job names prefixed "[AB] ".
            Assert.Equal(new[] { "[AB] Hero", "[AB] Forest" }, debug.GetLoadedPackages().Select(p => p.Name));
        }

        [Fact]
        public void ExampleLoadsTheNamedPackages()
        {
            // BundleFolder has redirected the console, so the program's output lands in _log. The
            // request for "Villain" fails and the loop moves on.
            GalsaNia.Example.Program.Main(new[] { _folder, "Hero", "Villain" });
            Assert.Contains("Package Hero in Assets/Characters/Hero", _log.ToString());
            Assert.Contains("Hero: sword", _log.ToString());
            Assert.Contains("The requested Bundle 'Villain' does not exist!", _log.ToString());
        }
    }
}
