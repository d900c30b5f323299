/*
 * Sends a pooled crystal-road object from the caster outward toward each resolved target. The
 * constructor reuses or registers a TrashMan recycle bin for the prefab path, so instances share
 * one pool. Execute spawns one object per target and schedules its despawn.
 */
using Bullet;
using Rebellion.AssetBundles;
using UnityEngine;
using Rebellion.Item;
using Rebellion;
using System;
using System.Collections.Generic;
using KVLib;

namespace Rebellion.Abilities
{
	public class CrystalRoadAbility : AbilityAction2
	{
		private TrashManRecycleBin recycleBin;
		private float range = 8f;
        private string prefabPath = "item/CrystalRoad";

        public CrystalRoadAbility( string name, KeyValue actionData, AbilityBase abilityContext ) : base( name, actionData, abilityContext )
		{
			// Range is only read when the key exists; otherwise the default of 8 stays.
			KeyValue wValue = actionData[ "Range" ];
			if ( wValue != null )
			{
				ValueReader.TryGetFloat( wValue, ref range );
			}

			if ( recycleBin == null )
			{
				recycleBin = TrashMan.recycleBinForGameObjectName(prefabPath);
                if ( recycleBin == null )
				{
                    GameObject wPrefab = AssetBundleManager.LoadAsset< GameObject >( prefabPath );
                    recycleBin = new TrashManRecycleBin( wPrefab, prefabPath );
					TrashMan.manageRecycleBin( recycleBin );
				}
			}
		}


		public override void Execute( Unit2 eventUnit = null )
		{
            Vector3 wCenter = context.GetCasterUnit().GetController().transform.position;
            List<AbilityTarget> wUnitList = Utils.ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(wUnitList, targetData, owner, context, eventUnit);

            foreach (AbilityTarget target in wUnitList){
                Vector3 wVec = target.TargetUnit.GetController().transform.position - wCenter;
                // The end point always lies range units from the caster toward the target, however
                // near or far the target is: caster at (0,0,0), target at (3,4,0) and range 8 give
                // (4.8,6.4,0). A target exactly on the caster normalizes to zero, so that road
                // ends where it starts.
                Vector3 wTargetPos = wCenter + wVec.normalized * range;

                GameObject wGO = recycleBin.Spawn();
                wGO.SetActive(true);
                CrystalRoad lRoad = wGO.GetComponent<CrystalRoad>();
                lRoad.transform.position = wCenter;
                lRoad.Run(wTargetPos);
                TrashMan.despawnAfterDelay(wGO, 7);
            }
            Utils.ListPool<AbilityTarget>.Release(wUnitList);

		}

	}
}
