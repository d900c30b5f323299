/*
 * Loads asset bundles from the streaming assets folder through one hidden component that runs
 * coroutines. The first call to the static entry point creates that component on a persistent
 * GameObject. Each request starts a coroutine that fetches the bundle through Unity's download
 * cache. The returned promise is resolved with the bundle, or rejected with the error text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rebellion.Battle;
using UnityEngine;
using Promises;
using UnityEngine.UI;

namespace Rebellion.AssetBundles
{
    public class AssetBundleLoader : MonoBehaviour
    {

        static string ASSETBUNDLE_ROOT = "";
        static AssetBundleLoader ASSETBUNDLE_LOADER = null;
        /// <summary>
        /// Runs once before the first use of the class, so the root path and cache compression are
        /// set before any load starts.
        /// </summary>
        static AssetBundleLoader()
        {
            ASSETBUNDLE_ROOT = Application.streamingAssetsPath + "/";
            
            Caching.compressionEnabled = true;

            Debug.Log(ASSETBUNDLE_ROOT);
        }

        public static IPromise<AssetBundle> LoadAssetBundle(string name)
        {
            if (ASSETBUNDLE_LOADER == null)
            {
                var go = new GameObject("_AssetBundleLoader");
                // Keeps the loader object through scene changes; otherwise a scene load would
                // destroy the component and stop its running coroutines.
                DontDestroyOnLoad(go);
                ASSETBUNDLE_LOADER = go.AddComponent<AssetBundleLoader>();
            }
            return ASSETBUNDLE_LOADER.LoadAssetBundleImpl(name);
        }


        IPromise<AssetBundle> LoadAssetBundleImpl(string name)
        {
            return new Promise2<AssetBundle>((resolve, reject) =>
            {
                StartCoroutine(LoadAssetBundleCoroutine(name, resolve, reject));
            });
        }

        IEnumerator LoadAssetBundleCoroutine(string name, Action<AssetBundle> done, Action<System.Exception> fail)
        {

            string url = ASSETBUNDLE_ROOT + name;
            // Version 0 is passed with the URL for the cache lookup; the using block disposes the
            // WWW once the bundle or error has been handed on.
            using (var loader = WWW.LoadFromCacheOrDownload(url, 0))
            {
                yield return loader;
                if (!string.IsNullOrEmpty(loader.error))
                {
                    Debug.LogError("Error:" + url + "," + loader.error);
                    // The rejection carries only the error text, which is also logged together
                    // with the URL.
                    fail(new System.ApplicationException(loader.error));
                }
                else
                {
                    done(loader.assetBundle);
                }
            }
        }
    }
}
