using System.Collections;
using System.Collections.Generic;
using Rebellion.AssetBundles;
using UnityEngine;

/// <summary>
/// Start and Update are empty, so this component does nothing at runtime.
/// </summary>
public class NewBehaviourScript : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}

/// <summary>
/// 热更新加载ab包图集里的资源示例
/// </summary>
public class AssetBundleTest : MonoBehaviour
{
    // Start is called before the first frame update
    private IEnumerator Start()
    {
        //热更资源初始化
        yield return AssetBundleManager.Initialize();

        //加载图集ab包
        yield return AssetBundleManager.LoadBundleWithDependencies("weapon", false);

        // Runs only after Initialize and the bundle load have both finished.
        UnityEngine.Debug.Log(AssetBundleManager.LoadAsset<UnityEngine.Sprite>("weapon", "qiang").name);
    }
}
