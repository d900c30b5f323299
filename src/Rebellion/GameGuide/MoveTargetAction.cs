/*
 * Two placement steps that move a named guide target and then complete at once. MoveTargetAction
 * puts the target at an offset measured from a map room's tilemap origin. PlaceTargetNearAction
 * asks the map layout for the nearest free space around a second named target. All keys are read
 * without null checks, so every key is required.
 */
using System.Globalization;
using UnityEngine;
using KVLib;

namespace Rebellion.GameGuide
{
    public class MoveTargetAction : GuideOperator
    {
        string mTargetName;
        int mMapIndex;
        Vector2 mPosition;

        public MoveTargetAction(KeyValue keyValue) : base(keyValue)
        {
            KeyValue kv = keyValue["TargetName"];
            mTargetName = kv.Value;

            kv = keyValue["MapIndex"];
            mMapIndex = kv.GetInt();

            kv = keyValue["Position"];
            string[] pos = kv.Value.Split(',');
            // Parsed as "x,y" with the invariant culture, so decimals use a dot on every locale.
            mPosition = new Vector2(float.Parse(pos[0], CultureInfo.InvariantCulture), float.Parse(pos[1], CultureInfo.InvariantCulture));
        }

        public override void Execute()
        {
            Vector2 position = (Vector2)MapSystem.Instance2.Maps.GetRoom(mMapIndex).Tilemap.transform.position + mPosition;
            GameGuide.Instance.GetTarget(mTargetName).transform.position = position;
            Complete();
        }
    }

    public class PlaceTargetNearAction : GuideOperator
    {
        string mTargetName;
        string mCloseTargetName;
        float mDistance;

        public PlaceTargetNearAction(KeyValue keyValue) : base(keyValue)
        {
            KeyValue kv = keyValue["TargetName"];
            mTargetName = kv.Value;

            kv = keyValue["CloseTarget"];
            mCloseTargetName = kv.Value;

            kv = keyValue["Distance"];
            // Read as an integer and stored as a float in world units.
            mDistance = kv.GetInt();
        }

        public override void Execute()
        {
            GameGuide gameGuide = GameGuide.Instance;
            GameObject target = gameGuide.GetTarget(mTargetName);
            GameObject closeTarget = gameGuide.GetTarget(mCloseTargetName);
            
            CellGrid layout = MapSystem.Instance2.Layout;
            // The search radius is given in whole cells, truncated: a distance of 3 with a cell
            // width of 0.5 gives 6 cells, and a distance of 1 with a width of 0.4 gives 2.
            Vector2? pos = layout.FindNearestSpaceFromWorld(closeTarget.transform.position, (int)(mDistance / layout.CellSize.x), 1);
            target.transform.position = pos.Value;

            Complete();
        }
    }
}
