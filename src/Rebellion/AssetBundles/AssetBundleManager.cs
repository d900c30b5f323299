/*
 * Keeps a static cache of loaded asset bundles, keyed by bundle name. Initialize must run first:
 * it loads the bundle named after the platform and reads its AssetBundleManifest. Later loads go
 * through LoadBundleWithDependencies, which uses the manifest to load dependent bundles alongside
 * the requested one. Loads still in progress are tracked, so repeated requests for one bundle
 * share a single download. Asset paths of the form "bundle/asset" are split at the last slash, and
 * the recycle-bin helpers wrap prefabs from loaded bundles in TrashMan pools.
 */
using System;
using System.Collections.Generic;
using Rebellion.Battle;
using UnityEngine;
using Promises;
using UnityEngine.UI;

namespace Rebellion.AssetBundles
{
    public class AssetBundleManager
    {
        // Dictionary<name,AssetBundle>
        static Dictionary<string, AssetBundle> ASSETBUNDLES = new Dictionary<string, AssetBundle>();
        /// <summary>
        /// Per bundle, the dependency names found in the manifest. An entry means the dependencies
        /// were already requested, so they are not requested again. Only a full unload clears it;
        /// unloading a single bundle leaves its entry and its dependency bundles in place.
        /// </summary>
        static Dictionary<string, string[]> DEPENDENCIES = new Dictionary<string, string[]>();
        /// <summary>
        /// Promises for loads still in progress, keyed by bundle name, so a second request during a
        /// download gets the same promise.
        /// </summary>
        static Dictionary<string, IPromise<AssetBundle>> LOADING = new Dictionary<string, IPromise<AssetBundle>>();
        /// <summary>
        /// Stays null until Initialize's load completes; until then every non-manifest load is
        /// rejected.
        /// </summary>
        static AssetBundleManifest MANIFEST = null;
        static bool ISLOADED;

        public static bool IsInitialized
        {
            get { return ISLOADED; }
        }

        // Load main asset bundle,then load its manifest
        public static IPromise<AssetBundle> Initialize()
        {
            if (ISLOADED)
            {
                return Promise2<AssetBundle>.Resolved(null);
            }
            // The flag is set before the asynchronous load finishes, so a second Initialize call
            // during loading resolves at once with null while MANIFEST is still null.
            ISLOADED = true;

            var platform = AssetBundlePlatform.GetPlatformName();

            Debug.Log($"platform {platform}");
            // Passing true skips the manifest check and the dependency lookup, since the manifest
            // itself is what is being loaded.
            return LoadBundleWithDependencies(platform, true)
                .Then(ab =>
                {
                    var mainab = GetLoadedBundle(platform);
                    Debug.Log($"main manifestbundle {mainab}");
                    // If the bundle has no asset with this name, LoadAsset returns null and
                    // MANIFEST stays null.
                    MANIFEST = mainab.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
                    Debug.Log($"main manifest {MANIFEST}");
                });
        }

        // Determine whether the asset exist in asset bundle manager.
        public static bool ContainsAsset(string assetBundleName, string assetName)
        {
            AssetBundle bundle = null;
            ASSETBUNDLES.TryGetValue(assetBundleName, out bundle);
            if (bundle == null)
            {
                return false;
            }
            return bundle.Contains(assetName);
        }

        public static bool ContainsAsset(string path)
        {
            // Example: "ui/hud/icon" gives bundle "ui/hud" and asset "icon"; a path with no slash
            // gives index -1, and Substring(0, -1) throws ArgumentOutOfRangeException.
            var index = path.LastIndexOf('/');
            return ContainsAsset(path.Substring(0, index), path.Substring(index + 1));
        }

        // Return loaded asset or null if asset bundle was not loaded.
        public static T LoadAsset<T>(string assetBundleName, string assetName) where T : UnityEngine.Object
        {
            AssetBundle bundle = null;
            ASSETBUNDLES.TryGetValue(assetBundleName, out bundle);
            if (bundle != null)
            {
                return bundle.LoadAsset<T>(assetName);
            }
            return default(T);
        }

        // Return loaded asset or null if asset bundle was not loaded.
        public static T LoadAsset<T>(string path) where T : UnityEngine.Object
        {
            if (path == null)
            {
                return default(T);
            }

            var index = path.LastIndexOf('/');
            return LoadAsset<T>(path.Substring(0, index), path.Substring(index + 1));
        }

        // Return assetbundle
        public static AssetBundle GetLoadedBundle(string assetBundleName)
        {
            AssetBundle bundle = null;
            ASSETBUNDLES.TryGetValue(assetBundleName, out bundle);
            if (bundle != null)
            {
                return bundle;
            }
            return null;
        }

        // Load multiple asset bundles at once.
        public static IPromise<AssetBundle> LoadAllBundles(string[] assetBundleNames)
        {
            // A null or empty list resolves at once with null and loads nothing.
            if (assetBundleNames == null || assetBundleNames.Length == 0)
            {
                return Promise2<AssetBundle>.Resolved(null);
            }

            if (assetBundleNames.Length == 1)
            {
                return LoadBundleWithDependencies(assetBundleNames[0], false);
            }

            // Loads run one after another: each next load starts only in the callback of the
            // previous promise, and the chain resolves with the last bundle's result.
            var promise = LoadBundleWithDependencies(assetBundleNames[0], false);
            for (int i = 1; i < assetBundleNames.Length; i++)
            {
                // Copying i gives each lambda its own value; the for-loop variable is shared
                // across iterations, so without the copy every callback would read the final i.
                int index = i;
                promise = promise.Then(ab => LoadBundleWithDependencies(assetBundleNames[index], false));
            }
            return promise;
        }


        //加载资源 如果AssetBundle 没加载过 就把所有依赖的 一起加载并缓存依赖关系 用于卸载
        public static IPromise<AssetBundle> LoadBundleWithDependencies(string assetBundleName, bool loadMainifest = false)
        {
            // Ordinary loads need the manifest to find dependencies, so without it they are
            // rejected at once instead of loading part of the set.
            if (!loadMainifest && MANIFEST == null)
            {
                Debug.LogError("Please initialize AssetBundleManifest by calling AssetBundleManager.Initialize()");
                var rejected = new Promise2<AssetBundle>();
                rejected.Reject(new System.ApplicationException("Please initialize AssetBundleManifest by calling AssetBundleManager.Initialize()"));
                return rejected;
            }

            IPromise<AssetBundle> promise = LoadBundleInternal(assetBundleName, loadMainifest);
            // Dependencies are fetched only on the first dependency-aware request for a bundle;
            // after that the DEPENDENCIES entry makes this a plain cached load.
            if (!loadMainifest && !DEPENDENCIES.ContainsKey(assetBundleName))
            {
                // Waits for the bundle, then for all its dependencies, and then resolves with the
                // bundle itself rather than the dependency list.
                return promise.Then(p => LoadDependencies(assetBundleName).Then(deps => Promise2<AssetBundle>.Resolved(p)));
            }

            return promise;
        }


        //释放单个资源
        public static void UnloadBundle(string assetBundleName)
        {
            AssetBundle bundle = null;
            ASSETBUNDLES.TryGetValue(assetBundleName, out bundle);
            if (bundle != null)
            {
                // Unload(false) keeps objects already taken from the bundle alive, and its
                // dependency bundles stay loaded.
                bundle.Unload(false);
                ASSETBUNDLES.Remove(assetBundleName);
                Debug.Log("Unload assetbundle " + assetBundleName);
            }
        }


        //释放全部
        public static void UnloadBundle(bool unloadAllLoadedObjects)
        {
            // Every cached bundle is unloaded, and the three tables and the flag are reset so
            // Initialize will load the manifest again. MANIFEST itself is reassigned only when
            // Initialize runs again.
            foreach (var bundle in ASSETBUNDLES)
            {
                bundle.Value.Unload(unloadAllLoadedObjects);
            }
            ASSETBUNDLES.Clear();
            DEPENDENCIES.Clear();
            LOADING.Clear();
            ISLOADED = false;
        }

        // Load asset bundle and cache it.
        protected static IPromise<AssetBundle> LoadBundleInternal(string assetBundleName, bool loadMainfest)
        {
            AssetBundle bundle = null;
            ASSETBUNDLES.TryGetValue(assetBundleName, out bundle);
            // A bundle already cached is returned without touching the loader.
            if (bundle != null)
            {
                return Promise2<AssetBundle>.Resolved(bundle);
            }
            IPromise<AssetBundle> loading;
            if (LOADING.TryGetValue(assetBundleName, out loading))
            {
                return loading;
            }

            var promise = AssetBundleLoader.LoadAssetBundle(assetBundleName);
            LOADING.Add(assetBundleName, promise);
            // Finally removes the in-progress entry whether the load succeeds or fails, so a
            // failed name can be requested again.
            promise.Finally(() => LOADING.Remove(assetBundleName));
            // Only a successful load is added to the cache.
            promise.Done(ab => { ASSETBUNDLES.Add(assetBundleName, ab); });
            return promise;
        }

        /// <summary>
        /// Loads one bundle without the manifest check and without loading dependencies.
        /// </summary>
        public static IPromise<AssetBundle> LoadBundleAndCache(string assetBundleName)
        {
            return LoadBundleInternal(assetBundleName, false);
        }

        protected static IPromise<IEnumerable<AssetBundle>> LoadDependencies(string assetBundleName)
        {
            if (MANIFEST == null)
            {
                Debug.LogError("Please initialize AssetBundleManifest by calling AssetBundleManager.Initialize()");
                return Promise2<AssetBundle>.All();
            }

            // The manifest's GetAllDependencies lists direct and indirect dependencies, so one
            // pass covers the whole tree.
            var all = MANIFEST.GetAllDependencies(assetBundleName);
            // Bundles without dependencies are not recorded in DEPENDENCIES, so each later request
            // looks them up in the manifest again; the empty All() call resolves with no bundles.
            if (all.Length == 0) return Promise2<AssetBundle>.All();

            DEPENDENCIES[assetBundleName] = all;

            var loads = new IPromise<AssetBundle>[all.Length];
            for (int i = 0; i < all.Length; i++)
            {
                loads[i] = LoadBundleInternal(all[i], false);
            }
            return Promise2<AssetBundle>.All(loads);
        }

        /// <summary>
        /// Returns the given names plus their dependencies with no duplicates, each input name
        /// placed before the dependencies it brings in. Example: with A depending on B and C, and B
        /// on C, input [A] gives [A, B, C]. The already list stops any bundle from being walked
        /// twice, which also ends cycles.
        /// </summary>
        public static string[] GetAllDependencies(string[] assetBundleNames)
        {
            var res = new List<string>();
            var already = new List<string>();
            for (int i = 0; i < assetBundleNames.Length; i++)
            {
                var abName = assetBundleNames[i];
                if (!res.Contains(abName))
                {
                    res.Add(abName);
                }
                CollectDependencies(abName, ref res, ref already);
            }
            return res.ToArray();
        }


        protected static void CollectDependencies(string assetBundleName, ref List<string> dependencies, ref List<string> already)
        {
            if (MANIFEST == null)
            {
                Debug.LogError("Please initialize AssetBundleManifest by calling AssetBundleManager.Initialize()");
                return;
            }

            if (already.Contains(assetBundleName))
                return;

            already.Add(assetBundleName);
            var all = MANIFEST.GetAllDependencies(assetBundleName);
            if (all.Length == 0)
                return;
            for (int i = 0; i < all.Length; i++)
            {
                var abName = all[i];
                if (!dependencies.Contains(abName))
                {
                    dependencies.Add(abName);
                }
                CollectDependencies(abName, ref dependencies, ref already);
            }
        }

        /**
         *  从子资源栏加载
         */
        public static GameObject GetRecycledGameObject(string path, bool add2Scene = true)
        {
            // The pool is looked up by the asset path; on first use the prefab is loaded from its
            // cached bundle, and null is returned if the bundle isn't loaded or the asset is
            // missing.
            var bin = TrashMan.recycleBinForGameObjectName(path);

            if (bin == null)
            {
                var go = LoadAsset<GameObject>(path);
                if (!go)
                {
                    return null;
                }
                // The new bin is registered with TrashMan under the same path that is used for the
                // lookup above.
                bin = new TrashManRecycleBin(go, path);
                TrashMan.manageRecycleBin(bin);
            }
            var poolGO = bin.spawn();
            // With add2Scene false, the object's active state is left as spawn returned it.
            if (add2Scene)
            {
                poolGO.SetActive(true);
            }
            return poolGO;
        }

        public static TrashManRecycleBin GetRecycleBin(string path)
        {
            var bin = TrashMan.recycleBinForGameObjectName(path);

            if (bin == null)
            {
                var go = LoadAsset<GameObject>(path);
                if (!go)
                {
                    // Here bin is still null, so a missing prefab returns null just like the other
                    // helper.
                    return bin;
                }
                bin = new TrashManRecycleBin(go, path);
                TrashMan.manageRecycleBin(bin);
            }
            return bin;
        }
    }
}
