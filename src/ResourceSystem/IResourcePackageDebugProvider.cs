/*
 * Exposes the loading jobs behind packages and scenes for inspection.
 */
using System.Collections.Generic;

namespace GalsaNia.ResourceSystem
{
    public interface IResourcePackageDebugProvider
    {
        AssetBundleDataJob GetPackageData(string name);
        IEnumerable<AssetBundleDataJob> GetLoadedPackages();
    }
}
