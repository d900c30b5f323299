/*
 * Spawns a pooled expanding wave circle for each resolved target and starts it from the caster
 * against all enemies. The constructor reads the attach mode, Duration and MaxRadius, and
 * registers a recycle bin for the fixed ability/WaveCircle prefab if none exists. Execute places
 * each instance at the target's position or attaches it to the target unit. It then calls
 * BeginWave with the caster, TargetFilter.AllEnemies, MaxRadius and Duration.
 */
using UnityEngine;
using KVLib;
using Rebellion.AssetBundles;
using Utils;

namespace Rebellion.Abilities
{
    public class WaveCircleAbility : AbilityAction2
    {
        AttachMode EffectAttachType;
        GameObject WaveCirclePrefab;
        float MaxRadius;
        float Duration;
        public WaveCircleAbility(string assetBundleName, KeyValue keyValue, AbilityBase abilitySystem) : base(assetBundleName, keyValue, abilitySystem)
        {
            EffectAttachType = TargetResolver.ParseAttachMode(keyValue["EffectAttachType"].Value);
            ValueReader.ReadFloat(keyValue["Duration"], ref Duration);
            ValueReader.ReadFloat(keyValue["MaxRadius"], ref MaxRadius);
            // The prefab path is fixed in code; only placement, radius and duration come from the
            // data.
            string prefabPath = "ability/WaveCircle";
            WaveCirclePrefab = Rebellion.AssetBundles.AssetBundleManager.LoadAsset<GameObject>(prefabPath);

            if (TrashMan.recycleBinForGameObject(WaveCirclePrefab) == null)
            {
                TrashMan.manageRecycleBin(new TrashManRecycleBin(WaveCirclePrefab, prefabPath));
            }
        }

        public override void Execute(Unit2 Initiator = null)
        {
            var targets = Utils.ListPool<AbilityTarget>.Rent();
            TargetResolver.ResolveTargets(targets, targetData, owner, context, Initiator);
            for ( var i = 0 ; i < targets.Count ; i ++ )
            {
                var target = targets[i];
                GameObject effect = null;
                // Unlike SpawnEffectAbility, no offset or scaling is applied here and the rotation
                // is always identity.
                if (EffectAttachType == AttachMode.AttachOrigin)
                {
                    Vector2 position = target.GetPosition();
                    effect = TrashMan.spawn(WaveCirclePrefab, position, Quaternion.identity);
                }
                else if (EffectAttachType == AttachMode.FollowOrigin)
                {
                    var unitController = target.TargetUnit.GetController();
                    Vector3 unitPosition = unitController.transform.position;
                    effect = TrashMan.spawn(WaveCirclePrefab, unitPosition, Quaternion.identity);
                    ModelCmp modelCmp = unitController.GetComponent<ModelCmp>();
                    if (modelCmp)
                    {
                        modelCmp.AttachEffect(effect);
                    }
                    else
                    {
                        effect.transform.SetParent(unitController.transform);
                    }
                }

                // The wave's source is the context's caster, not the target it is centered on, and
                // its radius and duration come straight from the data.
                effect.GetComponent<WaveCircle>().BeginWave(context.GetCasterUnit(), TargetFilter.AllEnemies, MaxRadius, Duration);
            }

            Utils.ListPool<AbilityTarget>.Return(targets);
        }
    }
}
