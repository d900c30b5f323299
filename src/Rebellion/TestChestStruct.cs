/*
 * Defines serializable chest tables and a two-step roll. RollChest checks the config, picks a
 * chest type for a map from weighted rows, and packs it with drop requests into a ChestResult.
 * RollChestReward then picks an item quality from the weighted row for that chest type. Both read
 * ChestGenerator.Config, which must be set before either call. Each pick passes a weight array to
 * global::Utils.RandomHelper.WeightedIndex and uses the returned index.
 */
using UnityEngine;
using KVLib;


namespace Rebellion
{
    /// <summary>
    /// 宝箱类型概率和关卡的关系
    /// </summary>
    [System.Serializable]
    public class ChestTypeProbWithMap
    {
        /// <summary>
        /// 关卡
        /// </summary>
        [Tooltip("关卡")] public int mapId;
        /// <summary>
        /// 宝箱类型概率
        /// </summary>
        [Tooltip("宝箱类型概率")] public ChestTypeProb[] chestTypeProbs;
        /// <summary>
        /// One weighted option; RollChest copies prob into a weight array in the same order as the
        /// chestType array.
        /// </summary>
        [System.Serializable]
        public class ChestTypeProb
        {
            /// <summary>
            /// 宝箱类型
            /// </summary>
            [Tooltip("宝箱类型")] public ChestType chestType;
            /// <summary>
            /// 概率
            /// </summary>
            [Tooltip("概率")] public float prob;
        }
    }

    /// <summary>
    /// 物品品质概率和宝箱类型的关系
    /// </summary>
    [System.Serializable]
    public class ItemQualityProbWithChestType
    {
        /// <summary>
        /// 宝箱类型
        /// </summary>
        [Tooltip("宝箱类型")] public ChestType chestType;
        /// <summary>
        /// 物品品质概率
        /// </summary>
        [Tooltip("物品品质概率")] public QualityProb[] itemQualityProbs;
        /// <summary>
        /// One weighted quality option, read the same way by RollChestReward.
        /// </summary>
        [System.Serializable]
        public class QualityProb
        {
            /// <summary>
            /// 物品品质
            /// </summary>
            [Tooltip("物品品质")] public ItemQuality itemQuality;
            /// <summary>
            /// 概率
            /// </summary>
            [Tooltip("概率")] public float prob;
        }
    }
    /// <summary>
    /// Output of RollChest and input to RollChestReward.
    /// </summary>
    public class ChestResult
    {
        public ChestType ChestType;
        public int Count;
        public ChestItemRequest[] Items;
        public ChestResult(ChestType chestType, int count, ChestItemRequest[] items)
        {
            ChestType = chestType;
            Count = count;
            Items = items;
        }
    }
    /// <summary>
    /// Both arrays must be non-null for IsConfigComplete to pass.
    /// </summary>
    [System.Serializable]
    public class ChestStruct
    {
        [Tooltip("宝箱类型概率和关卡的关系")] public ChestTypeProbWithMap[] chestTypeProbWithMaps;
        [Tooltip("物品品质概率和宝箱类型的关系")] public ItemQualityProbWithChestType[] itemQualityProbWithChestTypes;
    }
    [System.Serializable]
    public class ItemDef
    {
        [Tooltip("物品等级")] public int itemLevel;
        [Tooltip("物品品质")] public ItemQuality itemQuality;
    }
    /// <summary>
    /// The parameterless constructor leaves every field at its default; RollChestReward sets only
    /// Count and Quality.
    /// </summary>
    public class ChestReward
    {
        public Item.ItemKind ItemType;
        public int Id;
        public int Count;
        public ItemQuality Quality;
        public KeyValue[] Properties;
        public ChestReward()
        {
        }
        public ChestReward(Item.ItemKind itemType, int id, int count, ItemQuality quality, KeyValue[] properties)
        {
            ItemType = itemType;
            Id = id;
            Count = count;
            Quality = quality;
            Properties = properties;
        }
    }
    public class ChestGenerator
    {
        public ChestStruct Config;
        /// <summary>
        /// Checks only that the config and its two arrays exist, not their contents.
        /// </summary>
        public static bool IsConfigComplete(ChestStruct jointConf)
        {
            if (jointConf == null || jointConf.chestTypeProbWithMaps == null || jointConf.itemQualityProbWithChestTypes == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 构建一个箱子里面的内容
        /// </summary>
        public static ChestResult RollChest(MapDef mapConf, ChestGenerator chestGenerator, ChestItemRequest[] drops)
        {
            // Logs and returns null, so the caller receives no ChestResult.
            if (!IsConfigComplete(chestGenerator.Config))
            {
                Debug.Log("chestConf is incomplete");
                return null;
            }
            int numberOfItemsToDrop = 1;
            ChestType chosenChestType = ChestType.wooden;
            // Uses the first row whose mapId equals mapConf.mapId[0], and later entries of mapId
            // are ignored. With no matching row, the chest stays wooden.
            foreach (var e in chestGenerator.Config.chestTypeProbWithMaps)
            {
                if (e.mapId == mapConf.mapId[0])
                {
                    var prob = e.chestTypeProbs;
                    ChestType[] chestType = new ChestType[prob.Length];
                    float[] probArr = new float[prob.Length];
                    for (int i = 0; i < prob.Length; i++)
                    {
                        chestType[i] = prob[i].chestType;
                        probArr[i] = prob[i].prob;
                    }
                    // The returned index is applied to the parallel chestType array, so both
                    // arrays must keep row order.
                    chosenChestType = chestType[global::Utils.RandomHelper.WeightedIndex(probArr)];
                    break;
                }
            }
            // Without drop requests, the chest gets one Weapon request with weight 1.
            if(drops == null)
            {
                drops = new ChestItemRequest[] { new ChestItemRequest() { ItemKind = Item.ItemKind.Weapon, probWeight = 1f } };
            }
            // numberOfItemsToDrop is fixed at 1 here.
            return new ChestResult(chosenChestType, numberOfItemsToDrop, drops);
        }
        /// <summary>
        /// 根据宝箱结果算出真实内容物
        /// </summary>
        public static ChestReward RollChestReward(ChestResult chestResult, ChestGenerator chestGenerator)
        {
            ChestReward chosenItemInfo = null;
            // none and guide skip the config and always give one green item.
            if (chestResult.ChestType == ChestType.none || chestResult.ChestType == ChestType.guide)
            {
                chosenItemInfo = new ChestReward();
                chosenItemInfo.Count = 1;
                chosenItemInfo.Quality = ItemQuality.green;
            }
            else
            {
                chosenItemInfo = new ChestReward();
                chosenItemInfo.Count = 1;
                // The first row for this chest type decides. If none matches, Quality keeps its
                // default value while Count is still 1.
                for (int i = 0; i < chestGenerator.Config.itemQualityProbWithChestTypes.Length; i++)
                {
                    var itemQualityProbWithChestType = chestGenerator.Config.itemQualityProbWithChestTypes[i];
                    if (itemQualityProbWithChestType.chestType == chestResult.ChestType)
                    {
                        float[] probArr = new float[itemQualityProbWithChestType.itemQualityProbs.Length];
                        for(int ii = 0; ii < itemQualityProbWithChestType.itemQualityProbs.Length; ii++)
                        {
                            probArr[ii] = itemQualityProbWithChestType.itemQualityProbs[ii].prob;
                        }
                        chosenItemInfo.Quality = itemQualityProbWithChestType.itemQualityProbs[global::Utils.RandomHelper.WeightedIndex(probArr)].itemQuality;
                        break;
                    }
                }
            }
            return chosenItemInfo;
        }
    }
}
