// Stands in for Unity's AssetBundle: a bundle is the folder of the data folder named after it, its assets come from Resources, and it has no dependencies.
namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal AssetBundle(string bundleName)
        {
            name = bundleName;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            if (typeof(T) == typeof(AssetBundleManifest))
                return (T)(Object)new AssetBundleManifest();
            return (T)Resources.Load(this.name + "/" + name, typeof(T));
        }

        public bool Contains(string name) => Resources.Load(this.name + "/" + name) != null;

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }

    public class AssetBundleManifest : Object
    {
        public string[] GetAllDependencies(string assetBundleName) => new string[0];
    }
}
