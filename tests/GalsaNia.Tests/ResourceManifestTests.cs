/*
 * Checks ResourceManifest lookups on a manifest deserialized straight from JSON, with single
 * quotes swapped for double quotes. No bundles or job system are involved.
 */
using GalsaNia.ResourceSystem;
using System.Text.Json;
using Xunit;

namespace GalsaNia.Tests
{
    public class ResourceManifestTests
    {
        // Usage 0 is Scene and 1 is Spawn; Type 0 is Textures and 3 is Sounds.
        private readonly ResourceManifest _manifest = JsonSerializer.Deserialize<ResourceManifest>((
            "{'Budgets': [{'Name': 'Level', 'Usage': 0, 'TypeBudgets': [{'Type': 0, 'MaxSize': 512}]}, {'Name': 'Characters', 'Usage': 1}],"
            + " 'Packages': [{'Name': 'Forest', 'BaseFolder': 'Assets/Levels/Forest', 'BudgetName': 'Level'}, {'Name': 'Hero', 'BaseFolder': 'Assets/Characters/Hero', 'BudgetName': 'Characters'}],"
            + " 'ScenePackages': [{'BudgetName': 'Characters', 'MaxAllowed': 3}]}").Replace('\'', '"'), new JsonSerializerOptions { IncludeFields = true });

        [Fact]
        public void EditorPathDependsOnTheBudgetUsage()
        {
            // Forest's budget Level has Scene usage, so the type folder is appended to the base
            // folder. Hero's budget Characters has Spawn usage, so only the base folder is
            // returned.
            Assert.Equal("Assets/Levels/Forest/Textures", _manifest.GetEditorPath("Forest", "Textures"));
            Assert.Equal("Assets/Characters/Hero", _manifest.GetEditorPath("Hero", "Textures"));
            // An unknown package gives null.
            Assert.Null(_manifest.GetEditorPath("Villain", "Textures"));
        }

        [Fact]
        public void BudgetsGiveTheirLimits()
        {
            var level = _manifest.GetBudgetByName("Level");
            Assert.Equal(512, level.GetMaxSize(ResourceManifest.ResourceType.Textures));
            // Level sets a size only for Textures, so Sounds reads 0.
            Assert.Equal(0, level.GetMaxSize(ResourceManifest.ResourceType.Sounds));
            Assert.Equal(3, _manifest.GetMaxAllowedBudgets("Characters"));
            // Characters has a scene-package entry with MaxAllowed 3. Level has no such entry, so
            // it reads 0.
            Assert.Equal(0, _manifest.GetMaxAllowedBudgets("Level"));
        }

        [Fact]
        public void PackagesAreFoundByNameAndAssetPath()
        {
            // GetPackageByName matches "hero" regardless of case, while HasPackage("hero") below
            // is false. The two lookups treat case differently.
            Assert.Equal("Hero", _manifest.GetPackageByName("hero").Name);
            Assert.Equal("Hero", _manifest.GetPackageByAssetPath("Assets/Characters/Hero/hero.png").Name);
            // The package is found by the base folder that prefixes the asset path. A path under
            // Assets/Props matches no package and gives null.
            Assert.Null(_manifest.GetPackageByAssetPath("Assets/Props/barrel.png"));
            Assert.True(_manifest.HasPackage("Hero"));
            Assert.False(_manifest.HasPackage("hero"));
        }
    }
}
