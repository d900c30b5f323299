/*
 * Steers an AI unit straight toward its owner through InputCmp instead of a path search. On each
 * Execute it measures the distance to the owner. Within range it reports finished; beyond maxRange
 * it snaps the unit onto the owner and reports finished. In between, it issues another move along
 * the offset without finishing, so it keeps steering on later calls. The owner check here returns
 * silently, with no OnFinished call.
 */
using Geometry;
using LitJson;
using System;
using System.Collections.Generic;
using Algorithms;
using UnityEngine;

namespace Rebellion
{
    public class FollowOwnerNonAStarAction : AiAction
    {
        private float range, maxRange;
        private List<Vector2> points = new List<Vector2>();
        private PathFinder aStar = PathFinder2.Create();
        
        public override void Execute(AiAgent info, float deltaTime)
        {
            Unit2 owner = info.Target.Owner;
            if (owner == null || owner.IsActive)
            {
                return;
            }

            var unit = info.Target.GetController();
            var mover = unit.GetComponent<MovementCmp>();
            var targetUnit = owner.GetController();
            // 直线追击
            var distance = targetUnit.transform.position - unit.transform.position;
            var rangeSqr = distance.magnitude;
            // Despite its name, rangeSqr holds the plain distance. With range 2 and maxRange 10,
            // at 12 units the unit is teleported, at 5 it moves, and at 1.5 the action finishes.
            if (rangeSqr > range)
            {
                if (rangeSqr > maxRange)
                {
                    unit.transform.position = targetUnit.transform.position;
                    if (info.Memory.OnFinished != null)
                        info.Memory.OnFinished(info);
                }
                else
                {
                    // The full, unnormalised offset vector is handed to InputCmp.Move.
                    info.Target.GetSceneComponent<InputCmp>().Move(distance);
                }
            }
            else if (info.Memory.OnFinished != null)
            {
                info.Memory.OnFinished(info);
            }
        }

        public override void SetActive(AiAgent info, bool interrupt)
        {
            base.SetActive(info, interrupt);
            if (!interrupt) info.Target.GetSceneComponent<MovementCmp>().StopMove();
        }

        public override void OnExit(AiAgent info)
        {
            points.Clear();
            if (IsActive) info.Target.GetSceneComponent<MovementCmp>().StopMove();
        }

        public override void LoadParameters(JsonData data)
        {
            base.LoadParameters(data);
            JsonData jsonData;
            data.TryGetValue("range", out jsonData);
            range = jsonData.ToFloat();
            data.TryGetValue("maxrange", out jsonData);
            // Both thresholds are compared against unsquared distance, so they are in world units;
            // maxRange comes from the lowercase "maxrange" key.
            maxRange = jsonData.ToFloat();
        }
    }
}
