/*
 * On start, makes sure TrashMan recycle bins exist for two achievement item cell prefabs. For each
 * prefab it first looks up a bin by the asset path. If none is returned, it loads the prefab from
 * an asset bundle, wraps it in a new bin and registers that bin with TrashMan.
 */
using UnityEngine;
using Rebellion;
using Rebellion.AssetBundles;

public class ExchangeViewController : MonoBehaviour
{
    public GameObject ContentPanel;

    TrashManRecycleBin itemCell1Bin;

    TrashManRecycleBin itemCell2Bin;

	// Use this for initialization
	void Start()
    {
        InitItemCell1Bin();
        InitItemCell2Bin();
        AchievementExchangeCellController.CellSelected += cell => { };
    }

    void InitItemCell1Bin()
    {
        const string ProfileLoadingAssetBundle = "achievement/ItemCell1";
        itemCell1Bin = TrashMan.recycleBinForGameObjectName(ProfileLoadingAssetBundle);
        // The same path string serves as the lookup key and as the new bin's second argument.
        if (itemCell1Bin == null)
        {
            var ProfileLoadingPrefab = AssetBundleManager.LoadAsset<GameObject>(ProfileLoadingAssetBundle);
            itemCell1Bin = new TrashManRecycleBin(ProfileLoadingPrefab, ProfileLoadingAssetBundle);
            TrashMan.manageRecycleBin(itemCell1Bin);
        }
    }

    void InitItemCell2Bin()
    {
        const string ProfileLoadingAssetBundle = "achievement/ItemCell2";
        itemCell2Bin = TrashMan.recycleBinForGameObjectName(ProfileLoadingAssetBundle);
        if (itemCell2Bin == null)
        {
            var ProfileLoadingPrefab = AssetBundleManager.LoadAsset<GameObject>(ProfileLoadingAssetBundle);
            itemCell2Bin = new TrashManRecycleBin(ProfileLoadingPrefab, ProfileLoadingAssetBundle);
            TrashMan.manageRecycleBin(itemCell2Bin);
        }
    }
}
