// Stands in for Unity's AssetBundle and its requests: a bundle is loaded from a file under the data folder, and its assets come from Resources.
using System;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
    }

    public class AssetBundleRequest : AsyncOperation
    {
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
    }

    public class AssetBundleManifest : Object
    {
    }
}
