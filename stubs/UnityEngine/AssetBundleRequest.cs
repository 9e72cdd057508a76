// Stands in for Unity's asynchronous bundle requests; Unity is not rebuilt here.
// The stand-in reads a bundle at once, so every request it gives is finished.
namespace UnityEngine
{
    public class AsyncOperation
    {
        public bool isDone { get { return true; } }
        public float progress { get { return 1; } }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; private set; }

        public AssetBundleCreateRequest(AssetBundle bundle)
        {
            assetBundle = bundle;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object[] allAssets { get; private set; }

        public AssetBundleRequest(Object[] assets)
        {
            allAssets = assets;
        }
    }
}
