/*
 * Loading screen. Start clears the cached bundles and unused assets, initializes the bundle
 * manager and, when that completes, replaces the fixed bundle name list with its
 * dependency-expanded form. Every bundle is requested at once, and onLoadAssetFinish counts
 * completions, updating the percent text and the slider. When the count equals the list length, a
 * coroutine waits for GameManager and ConfigManager to be ready, then loads "StartScene".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

namespace Rebellion
{
    public class LoadingScene: MonoBehaviour
    {
        private int totalLoadCount;
        private string[] AssetBundleList;
        private TextMeshProUGUI progressText;
        private Slider progressSlider;

        // Use this for initialization
        void Start()
        {
            Transform progressTra = this.transform.Find("ProgressText");
            progressText = progressTra.GetComponent<TextMeshProUGUI>();
            progressSlider = this.GetComponentInChildren<Slider>();
            AssetBundleList = new string[]{ 
                "common", "weapon", "achievement", "ui", "minimap", "map", "mapconfig",  "hero", 
            "chapterconfig", "ability", "creep", "item", "ability_icon", "pet", "buff_icon", "pet_icon", 
            "hero_icon", "creep_icon", "sound", "statue", "ai", "dailychallenge","coin_icon","weapon_icon", "bullet", "boss"
        };

            Rebellion.AssetBundles.AssetBundleManager.UnloadBundle(true);
            Resources.UnloadUnusedAssets();
            AssetBundles.AssetBundleManager.Initialize().Done(LoadAssetBundle);

        }

        void LoadAssetBundle(AssetBundle ab)
        {
            // The expanded list replaces the original, so progress is measured against the
            // expanded length.
            AssetBundleList = AssetBundles.AssetBundleManager.GetAllDependencies(AssetBundleList);
            DownLoadAssetBundle();
        }


        void DownLoadAssetBundle()
        {
            // All loads start in the same frame and can finish in any order; progress counts
            // completions only, not which bundle finished.
            for (int i = 0; i < AssetBundleList.Length; i++)
            {
                string name = AssetBundleList[i];
                var handle = AssetBundles.AssetBundleManager.LoadBundleAndCache(name);
                Debug.Log("Load ab:" + name);
                handle.Done((ab) => { onLoadAssetFinish(); });
            }
        }

        void onLoadAssetFinish()
        {
            
            totalLoadCount++;
            // For example, 7 of 28 done gives 25, shown as "25%" with the slider at 0.25.
            float progress = ((float)totalLoadCount / (float)AssetBundleList.Length * 100f);
            Debug.Log("Progress:" + progress +","+ totalLoadCount + "," + AssetBundleList.Length);
            progressText.text = string.Format("{0:0}%", progress);
            progressSlider.value = progress / 100f;
            // The equality test fires once only if each handle completes exactly once; if any
            // handle never reaches Done, onLoadFinish is not reached.
            if (totalLoadCount == AssetBundleList.Length)
            {
                onLoadFinish();
            }
        }

        void onLoadFinish()
        {
            StartCoroutine(Prewarm());
        }

        IEnumerator Prewarm()
        {
            GameManager gm = GameManager.Instance;
            ConfigManager cm = ConfigManager.Instance;
            // These loops poll once per frame and log on every frame they wait. The manager checks
            // come after bundle loading, not before.
            while (!gm.IsInitFinished)
            {
                Debug.Log("!gm.HasInit");
                yield return null;
            }
            while (!cm.IsLoaded)
            {
                Debug.Log("!cm.HasLoadConfig");
                yield return null;
            }

            SceneManager.LoadScene("StartScene");
        }
    }
}
