/*
 * Spawns a pooled visual effect prefab for each resolved target and sets its position, parent,
 * scale and lifetime. The constructor loads the prefab named by EffectName and registers a
 * TrashMan recycle bin for it if none exists. It then reads the attach mode, offsets, scaling and
 * play settings. Execute places each instance by EffectAttachType: at a point, following the
 * unit's origin, or at the model center. It then either drives the instance's BaseEffect playback
 * or, if it has none, schedules a timed despawn.
 */
using UnityEngine;
using KVLib;
using Utils;

namespace Rebellion.Abilities
{
    /// <summary>
    /// 显示技能效果
    /// </summary>
    public sealed class SpawnEffectAbility : AbilityAction2
    {
        string EffectName;
        GameObject EffectPrefab;
        AttachMode EffectAttachType;
        /// <summary>
        /// -1 by default; a positive value makes a BaseEffect play for that many seconds with
        /// AutoStop off, or despawns an object without BaseEffect after that delay.
        /// </summary>
        float Duration = -1;
        float X ;
        float Y ;
        /// <summary>
        /// 0 by default, which turns off the bounds-based scaling in FollowOrigin.
        /// </summary>
        float ScaleBase ;
        float Scale = 1;
        /// <summary>
        /// Only a positive radius is passed to an IFireEmitter effect; the -1 default leaves the
        /// emitter's radius alone.
        /// </summary>
        float EffectRadius = -1;
        bool Loop;
        public SpawnEffectAbility(string assetBundleName, KeyValue keyValue, AbilityBase abilitySystem) : base(assetBundleName, keyValue, abilitySystem)
        {
            EffectName = keyValue["EffectName"].Value;
            EffectPrefab = Rebellion.AssetBundles.AssetBundleManager.LoadAsset<GameObject>(EffectName);    
            EffectAttachType = TargetResolver.ParseAttachMode(keyValue["EffectAttachType"].Value);
            ValueReader.ReadFloat(keyValue["Duration"], ref Duration);
            ValueReader.ReadFloat(keyValue["EffectRadius"], ref EffectRadius);
            ValueReader.ReadFloat(keyValue["OffsetX"], ref X);
            ValueReader.ReadFloat(keyValue["OffsetY"], ref Y);
            ValueReader.ReadFloat(keyValue["ScaleBase"], ref ScaleBase);
            ValueReader.ReadFloat(keyValue["Scale"], ref Scale);
            ValueReader.ReadBool(keyValue["Loop"], ref Loop);
            
            
            // The bin is registered only when none exists yet for this prefab, so several
            // abilities using the same effect share one pool.
            if (TrashMan.recycleBinForGameObject(EffectPrefab) == null)
            {
                TrashMan.manageRecycleBin(new TrashManRecycleBin(EffectPrefab, EffectName));
            }
        }

        public override void Execute(Unit2 Initiator = null)
        {

            var targets = Utils.ListPool<AbilityTarget>.Rent();
            TargetResolver.ResolveTargets(targets, targetData, owner, context, Initiator);

            
            for ( var i = 0 ; i < targets.Count ; i ++ )
            {
                var target =targets[i];

                GameObject effect = null;
                Vector3 scale = Vector3.one;
                if (EffectAttachType == AttachMode.AttachOrigin)
                {
                    Vector2 location = target.GetPosition();
                    location.x += X;
                    location.y += Y;
                    // AttachOrigin spawns at the target's position plus the offset and leaves the
                    // effect unparented, so it stays where it was spawned.
                    effect = TrashMan.spawn(EffectPrefab, location, EffectPrefab.transform.rotation);
                }
                else if (EffectAttachType == AttachMode.FollowOrigin)
                {
                    var unitController = target.TargetUnit.GetController() ; //这个对象位置
                    Vector3 unitPosition = unitController.transform.position;
                    unitPosition.x += X;
                    unitPosition.y += Y;
                    effect = TrashMan.spawn(EffectPrefab, unitPosition, EffectPrefab.transform.rotation);
                    ModelCmp modelCmp = unitController.GetComponent<ModelCmp>();
                    if (modelCmp)
                    {
                        modelCmp.AttachEffect(effect); //添加到模型上
                        // The scale is the model's root bounds width divided by ScaleBase; for
                        // example a width of 3 with ScaleBase 1.5 gives a uniform 2, before Scale
                        // is applied.
                        if (ScaleBase != 0)
                        {
                            var bounds = modelCmp.RootBounds;
                            float s = bounds.size.x / ScaleBase;
                            scale = new Vector3(s, s, s);
                        }
                    }
                    else
                    {
                        effect.transform.SetParent(unitController.transform);//直接挂到上面去
                    }
                }
                else if (EffectAttachType == AttachMode.FollowModelCenter)
                {
                    var target2 = target.TargetUnit.GetController();

                    // The Vector2 converts to a Vector3 with z 0, so the offset never shifts the
                    // effect in depth.
                    Vector3 extraOffset = new Vector2(X, Y);

                    // The effect is spawned at the origin and moved right after, once the model
                    // center or the unit's transform is known.
                    effect = TrashMan.spawn(EffectPrefab, Vector2.zero, EffectPrefab.transform.rotation );
                    var modelCmp = target2.GetComponent<ModelCmp>();
                    if (modelCmp)
                    {
                        effect.transform.position = modelCmp.Center + extraOffset;
                        modelCmp.AttachEffect(effect);
                    }
                    else
                    {
                        effect.transform.position = target2.transform.position + extraOffset;
                        effect.transform.SetParent(target2.transform);
                    }

                }

                var baseEffect = effect.GetComponent<BaseEffect>();
                if ( baseEffect )
                {
                    if (EffectRadius > 0)
                    {
                        if (baseEffect is IFireEmitter)
                        {
                            // SetRadius's return value multiplies the running scale, combining
                            // with any bounds-based factor from FollowOrigin.
                            scale *= (baseEffect as IFireEmitter).SetRadius(EffectRadius);
                        }
                    }

                    baseEffect.Recycled = true;
                    if (EffectAttachType == AttachMode.FollowOrigin)
                    {
                        baseEffect.SetAttachedUnit(target.TargetUnit);
                    }
                    if (Duration > 0)
                    {
                        baseEffect.AutoStop = false;
                        baseEffect.Play(Loop, Duration);
                    }
                    else
                    {
                        // Without a positive Duration, playback has no time limit, and AutoStop is
                        // enabled only when Loop is off.
                        baseEffect.AutoStop = !Loop;
                        baseEffect.Play(Loop, -1); //无限局持续
                    }
                }
                else if (Duration > 0)
                {
                    // An object without BaseEffect and without a positive Duration is never
                    // despawned by this code.
                    TrashMan.despawnAfterDelay(effect, Duration);
                }

                // This is applied last, after parenting, so it is a local scale relative to the
                // new parent; for example s 0.5 with Scale 2 gives 1.
                effect.transform.localScale = scale * Scale;

            }

            Utils.ListPool<AbilityTarget>.Return(targets);
        }
    }
}
