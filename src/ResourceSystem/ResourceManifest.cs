/*
 * A serialized asset that maps package names to base folders and budgets, lists per-type size
 * budgets and scene chunks, and answers lookups over those lists. Every lookup returns the first
 * match in list order, or null or 0 when none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalsaNia.ResourceSystem
{
    public class ResourceManifest : ScriptableObject
    {
        public List<PackageBudget> Budgets;
        public List<PackageMapping> Packages;
        public List<SceneChunk> Scenes;
        public List<AllowedScenePackages> ScenePackages;
        public List<UnityEngine.Object> GlobalAssets;

        public enum ResourceType
        {
            Textures,
            Meshes,
            Animations,
            Sounds,
            Shader,
            Other,
        }

        public enum BudgetUsage { Scene, Spawn }

        [Serializable]
        public class PackageMapping
        {
            public string Name;
            public string BaseFolder;
            public string BudgetName;
        }

        [Serializable]
        public class PackageBudget
        {
            public string Name;
            public List<ResourceTypeBudget> TypeBudgets;
            public BudgetUsage Usage;

            public int GetMaxSize(ResourceType type)
            {
                // A type with no entry gets a budget of 0.
                var typeBudget = TypeBudgets.Find(e => e.Type == type);
                if (typeBudget != null) return typeBudget.MaxSize;
                return 0;
            }
        }

        [Serializable]
        public class ResourceTypeBudget
        {
            public ResourceType Type;
            public int MaxSize;
        }

        [Serializable]
        public class SceneChunk
        {
            public int ChunkId;
            public List<string> Scenes;
        }

        [Serializable]
        public class AllowedScenePackages
        {
            public string BudgetName;
            public int MaxAllowed;
        }
        public PackageBudget GetBudgetByName(string name)
        {
            return Budgets.Find(b => b.Name == name);
        }

        public PackageMapping GetPackageByAssetPath(string dependency)
        {
            // Prefix match in list order: a mapping with BaseFolder "Assets/A" also matches
            // "Assets/AB/x", so more specific folders must come first to win.
            return Packages.Find(p => dependency.StartsWith(p.BaseFolder));
        }

        public PackageMapping GetPackageByName(string packageName)
        {
            // Also matches when the mapping's lower-cased name equals the argument, so "forest"
            // finds a mapping named "Forest", but not the other way round.
            return Packages.Find(p => p.Name == packageName || p.Name.ToLower() == packageName);
        }

        public string GetEditorPath(string packageName, string type)
        {
            var package = GetPackageByName(packageName);
            if (package == null) return null;

            var budget = GetBudgetByName(package.BudgetName);
            if (budget == null) return null;

            // For a Scene budget and type "Meshes", the result is BaseFolder combined with
            // "Meshes"; Spawn budgets return BaseFolder itself.
            if (budget.Usage == BudgetUsage.Scene)
                return System.IO.Path.Combine(package.BaseFolder, type);
            else
                return package.BaseFolder;
        }

        public int GetMaxAllowedBudgets(string name)
        {
            // A budget name without an entry allows 0.
            var sceneData = ScenePackages.Find(s => s.BudgetName == name);
            if (sceneData != null) return sceneData.MaxAllowed;
            return 0;
        }

        public bool HasPackage(string name)
        {
            // Unlike GetPackageByName, this comparison is exact and case-sensitive.
            return Packages.Any(p => p.Name == name);
        }
    }
}
