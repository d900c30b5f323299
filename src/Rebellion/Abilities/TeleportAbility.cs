/*
 * Moves the ability's caster next to each resolved target, using a free spot to the target's left
 * or right inside the caster's birth room. Execute calls Teleport once per target. Teleport picks
 * the destination, spawns an optional pooled effect there, disables the caster's body collider,
 * stuns it and queues the start animation. When that animation calls back, a coroutine waits Delay
 * seconds, moves the caster and flips it toward the target. AfterAction then queues the end
 * animation, whose callback restores the collider, removes Stun and runs the OnComplete actions.
 * Initialize forwards to those nested actions.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using KVLib;
using UnityEngine;
using Utils;

namespace Rebellion.Abilities
{
    /// <summary>
    /// 传送技能
    /// </summary>
    public sealed class TeleportAbility : AbilityAction2
    {
        string Effect;
        float ShowDelay;
        string ShowAnim;
        string HideAnim;
        float Delay;
        GameObject EffectPrefab;
        /// <summary>
        /// Nested actions loaded from the OnComplete block; null when the block is absent, which
        /// both Initialize and AfterAction check.
        /// </summary>
        List<AbilityAction2> onComplete;

        public TeleportAbility(string assetBundleName, KeyValue keyValue, AbilityBase abilitySystem) : base(assetBundleName, keyValue, abilitySystem)
        {
            KeyValue startAnim = keyValue["StartAnimation"];
            KeyValue endAnim = keyValue["EndAnimation"];

            if (startAnim != null)
            {
                ShowAnim = startAnim.Value;
            }
            if (endAnim != null)
            {
                HideAnim = endAnim.Value;
            }

            KeyValue effect = keyValue["Effect"];
            if (effect != null)
            {
                Effect = effect.Value;
            }
            // Wait in seconds between the start animation's callback and the actual move.
            ValueReader.ReadFloat(keyValue["Delay"], ref Delay);

            effect = keyValue["OnComplete"];
            if (effect != null)
            {
                onComplete = new List<AbilityAction2>();
                TargetResolver.LoadComponents(effect, onComplete, context);
            }
            if (!string.IsNullOrEmpty(Effect))
            {
                EffectPrefab = Rebellion.AssetBundles.AssetBundleManager.LoadAsset<GameObject>(Effect);
                if (TrashMan.recycleBinForGameObject(EffectPrefab) == null)
                {
                    TrashMan.manageRecycleBin(new TrashManRecycleBin(EffectPrefab, Effect));
                }
            }
        }

        /// <summary>
        /// 执行
        /// </summary>
        public override void Execute(Unit2 Initiator = null)
        {
            var targets = Utils.ListPool<AbilityTarget>.Rent();
            var sender = owner.GetCaster();
            TargetResolver.ResolveTargets(targets, targetData, owner, context, Initiator);
            foreach (var target in targets)
            {
                if (target.TargetUnit == null)
                {
                    continue;
                }
                Teleport(sender, target.TargetUnit);
            }
            Utils.ListPool<AbilityTarget>.Return(targets);
        }

        void Teleport(Unit2 src, Unit2 target)
        {
            // R is the value of the caster's FloatStat2, used as the gap kept between the target's
            // edge and the destination.
            float R = src.FindComponent<FloatStat2>().Value;
            MapSystem mapSystem = MapSystem.Instance2;
            CellGrid mapRuler = mapSystem.Layout;
            var mapIndex = mapSystem.Maps.GetRoom(src.GetController().BornMapIndex);
            //room
            Rect roomRect = mapIndex.WorldBounds;
            var targetModelCmp22 = target.GetSceneComponent<ModelCmp>();
            //target model range
            float targetRange = target.GetSceneComponent<ModelCmp>().RootBounds.size.x / 2;
            //right forward possible location
            Vector2 forward = (Vector2)targetModelCmp22.WorldPosition + new Vector2(R + targetRange, 0);
            //left forward possible location
            Vector2 backward = (Vector2)targetModelCmp22.WorldPosition + new Vector2(-R - targetRange, 0);
            // A candidate counts only when its grid cell is Space and it lies inside the caster's
            // birth room; for example with R 1 and a target half-width of 0.5, the candidates are
            // 1.5 units either side of the target's model position.
            bool f = mapRuler.GetState(forward) == CellGrid.CellState.Space;
            bool b = mapRuler.GetState(backward) == CellGrid.CellState.Space;
            bool insideF = roomRect.Contains(forward);
            bool insideB = roomRect.Contains(backward);

            // If neither side qualifies, the destination stays the caster's current position (code
            // 0), so the caster does not move.
            Vector2 targetLocation = (Vector2)src.GetController().transform.position;
            int code = 0;
            if (!f || !insideF || !b || !insideB)
            {
                if (f && insideF)
                {
                    targetLocation = forward;
                    code = 1;
                }
                else if (b && insideB)
                {
                    targetLocation = backward;
                    code = 2;
                }
            }
            else
            {
                // Range with integer bounds returns 0 or 1, giving an even pick when both sides
                // qualify; code only feeds the error log below.
                targetLocation = UnityEngine.Random.Range(0, 2) > 0 ? forward : backward;
                code = 3;
            }
            // This check only logs; the move still goes ahead to the chosen location.
            if (!MapSystem.Instance2.Maps.CurrentRoom.WorldBounds.Contains(targetLocation))
            {
                Debug.LogError("不在当前房间！");
                Debug.LogErrorFormat("不在当前房间！{0},{1},{2},{3},{4},{5},{6}", code, f, insideF, b, insideB, mapIndex.Label, MapSystem.Instance2.Maps.CurrentRoom.Label);
            }
            if (EffectPrefab)
            {
                TrashMan.spawn(EffectPrefab, targetLocation, EffectPrefab.transform.rotation);
            }

            var casterModelCmp = src.GetSceneComponent<ModelCmp>();
            // The collider is turned off and Stun added before any animation plays; both are
            // undone only in the end-animation callback in AfterAction.
            casterModelCmp.EnableBodyCollider(false);
            src.AddStatus(UnitState2.Stun);

            //add order
            src.GetSceneComponent<StateMachineCmp>().HandleEvent(StateEvent2.AbilityAction,
                new AnimationEventData(ShowAnim, -1, (bool finished) =>
                {
                    var targetModelCmp = target.GetSceneComponent<ModelCmp>();
                    // The coroutine runs on the caster's controller, so the delayed move needs
                    // that object to stay active for Delay seconds.
                    src.GetController().StartCoroutine(WaitThenRun(() =>
                    {
                        casterModelCmp.WorldPosition = targetLocation;//TP
                        // Flip receives the vector from the caster's new position to the target,
                        // so the caster faces the target after landing.
                        casterModelCmp.Flip((Vector2)(targetModelCmp.WorldPosition - casterModelCmp.WorldPosition));//Flip
                        AfterAction(src, target);
                    }));
                }, null, false));
        }

        IEnumerator WaitThenRun(Action action)
        {
            yield return new WaitForSeconds(Delay);
            action();
        }

        void AfterAction(Unit2 src, Unit2 target)
        {
            src.GetSceneComponent<StateMachineCmp>().HandleEvent(StateEvent2.AbilityAction,
                new AnimationEventData(HideAnim, -1, (bool b) =>
                {
                    src.GetSceneComponent<ModelCmp>().EnableBodyCollider(true);
                    src.RemoveStatus(UnitState2.Stun);
                    if (onComplete != null)
                    {
                        foreach (var a in onComplete)
                        {
                            // Each nested action receives the target of this teleport as its
                            // initiator.
                            a.Execute(target);
                        }
                    }
                }, null, false));
        }

        public override void Initialize()
        {
            if (onComplete != null)
            {
                foreach (var a in onComplete)
                {
                    a.Initialize();
                }
            }
        }
    }
}
