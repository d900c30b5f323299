/*
 * Turns a guide text resource into a queue of guide steps. LoadGuide reads the asset from the
 * Resources folder under Guides and parses it with the KV1 parser. It then passes each top-level
 * child to CreateOperator in file order, so the queue order is the order the steps run.
 * CreateOperator picks the step class from the child's key and hands it the whole KeyValue, from
 * which each step reads its own settings.
 */
using System.Collections;
using System.Collections.Generic;
using Board;
using KVLib;
using Rebellion;
using Rebellion.AssetBundles;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion.GameGuide
{
    public class GuideLoader
    {
        public static Queue<GuideOperator> LoadGuide(string filepath)
        {
            // The path is relative to Resources/Guides and given without a file extension, e.g.
            // LoadGuide("Intro") loads the text asset at Resources/Guides/Intro.
            var keyValue = Resources.Load<TextAsset>("Guides/" + filepath);
            var root = KVParser.KV1.Parse(keyValue.text);
            var queue = new Queue<GuideOperator>();
            // Only direct children of the root become steps; anything nested inside a child is
            // left for that step's constructor to read.
            foreach (var oper in root.Children)
            {
                queue.Enqueue(CreateOperator(oper));
            }

            return queue;
        }

        public static GuideOperator CreateOperator(KeyValue kv)
        {
            // Keys are matched exactly and case-sensitively. Several file keys differ from their
            // class names: PopDialog builds a ShowTextAction and TapHero builds a HeroSelectStep.
            // A key not listed here returns null.
            switch (kv.Key)
            {
                case "LoadTarget":
                    return new SpawnTargetAction(kv);
                case "HighLight":
                    return new HighLightStep(kv);
                case "HighLightUI":
                    return new HighLightUIStep(kv);
                case "HighLightPos":
                    return new HighLightPosStep(kv);
                case "PopDialog":
                    return new ShowTextAction(kv);
                case "TalkDialog":
                    return new TalkStep(kv);
                case "HideDialog":
                    return new HideDialogStep(kv);
                case "OpenMapDoor":
                    return new OpenMapDoorsAction(kv);
                case "CloseMapDoor":
                    return new CloseMapDoorStep(kv);
                case "WaitForTime":
                    return new DelayStep(kv);
                case "WaitForTrigger":
                    return new TriggerZoneStep(kv);
                case "WaitForEvent":
                    return new EventWaitStep(kv);
                case "LookAt":
                    return new CameraFollowAction(kv);
                case "LookAtPos":
                    return new CameraMoveAction(kv);
                case "MoveTarget":
                    return new MoveTargetAction(kv);
                case "MoveTargetCloseTo":
                    return new PlaceTargetNearAction(kv);
                case "PopReward":
                    return new RewardWindowAction(kv);
                case "ImmobilizeTarget":
                    return new ImmobilizeTargetStep(kv);
                case "ResumeTarget":
                    return new ResetUnitStateAction(kv);
                case "OpenChest":
                    return new OpenChestAction(kv);
                case "TapHero":
                    return new HeroSelectStep(kv);
                case "TeleportHero":
                    return new TeleportStep(kv);
                case "Mask":
                    return new MaskTouchAction(kv);
                case "IndicateUIPos":
                    return new IndicateUIPosStep(kv);
                case "IndicatePos":
                    return new IndicatePosStep(kv);
                case "IndicateUITarget":
                    return new HighlightArrowAction(kv);
                case "IndicateTarget":
                    return new IndicateTargetStep(kv);
                default:
                    return null;
            }
        }
    }
}
