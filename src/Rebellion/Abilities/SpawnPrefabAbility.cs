/*
 * Spawns a prefab at each resolved target position, either from the recycle pool or as a fresh
 * instance. The constructor reads the prefab path, the recycle and snap flags, and a Parent
 * keyword that it turns into a parent type code. Execute can align each position to the center of
 * a map cell and then attaches the object under the chosen holder.
 */
using System.Collections.Generic;
using UnityEngine;
using KVLib;
using Rebellion.AssetBundles;

namespace Rebellion.Abilities
{
    public class SpawnPrefabAbility : AbilityAction2
    {
		//具体地图对象的prefab路径
        private string prefabPath;
        private bool recycle;
        /// <summary>
        /// 0 means the map parent, 1 the creep holder and 2 no parent; any unknown keyword falls
        /// back to 0.
        /// </summary>
        private int parentType = 0;
        private bool snapToGrid = true;	//是否与网格对齐，默认对齐

        public SpawnPrefabAbility(string name, KeyValue keyValue, AbilityBase ownerAbility) : base(name, keyValue, ownerAbility)
        {
            owner.TryGetString(keyValue["Prefab"], ref prefabPath);
			owner.TryGetBool(keyValue["Recycle"], ref recycle);   //是否是回收池对象
            owner.TryGetBool(keyValue["Snap"], ref snapToGrid);  //是否对齐
            string text = "MAP";
            owner.TryGetString(keyValue["Parent"], ref text);
            switch (text)
            {
                case "CREEP":
                    parentType = 1;
                    break;
                case "NO":
                    parentType = 2;
                    break;
                default:
                    parentType = 0;
                    break;
            }
        }

        public override void Execute(Unit2 target = null)
        {
			//计算目标
            List<AbilityTarget> targets = Utils.ListPool<AbilityTarget>.Rent();
            // The rented list is filled by the resolver and handed back to the pool at the end of
            // Execute.
            TargetResolver.ResolveTargets(targets, targetData, owner, context, target);
            foreach (AbilityTarget abilityTarget in targets)
            {
                Vector2 position = abilityTarget.GetPosition();
                if (snapToGrid)
                {
                    CellGrid mapGenManager = MapSystem.Instance2.Layout;
                    // Converting to a cell and back to world coordinates snaps the position to
                    // that cell's world point.
                    var gridPos = mapGenManager.ToCell(position);
                    position = mapGenManager.ToWorld(gridPos);
                }

				//生成对象
                GameObject spawned ;
                if (recycle)
                {
                    spawned = Rebellion.AssetBundles.AssetBundleManager.GetRecycledGameObject(prefabPath, true);
                }
                else
                {
                    spawned = Object.Instantiate(AssetBundleManager.LoadAsset<GameObject>(prefabPath));
                }

				//挂接
                switch (parentType)
                {
                    case 0:
                        spawned.transform.parent = MapSystem.Instance2.MapParent.transform;
                        break;
                    case 1:
                        spawned.transform.parent = UnitSpawnMgr.Instance.CreepHolder;
                        break;
                }

				//设置位置
                spawned.transform.position = position;
            }
			
            Utils.ListPool<AbilityTarget>.Return(targets);
        }
    }
}
