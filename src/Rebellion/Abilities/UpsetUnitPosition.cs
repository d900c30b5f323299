/*
 * Moves a target unit to a random free spot in the current room.
 */
using KVLib;
using UnityEngine;

namespace Rebellion.Abilities
{
    public class UpsetUnitPosition
    {
        public static void UpsetUnit(KeyValue data, AbilityBase e, Unit2 target)
        {
            var mapSys = MapSystem.Instance2;
            var area = mapSys.Maps.CurrentRoom.WorldBounds;
            var collisionSys = mapSys.Layout;
            // Each coordinate is drawn uniformly within the room's world bounds.
            Vector2 randomPos = new Vector2(Random.Range(area.xMin, area.xMax), 
                                           Random.Range(area.yMin, area.yMax));
            // A point whose cell is Space is used directly. Otherwise the nearest Space cell
            // within the bounds is searched for, and if none exists the unit stays where it was.
            if (collisionSys.GetState(randomPos) == CellGrid.CellState.Space)
            {
                target.GetController().transform.position = randomPos;
            }else
            {
                var emptyGrid = collisionSys.FindNearestSpaceFromWorld(randomPos, area, null, 0);
                if (emptyGrid != null)
                {
                    target.GetController().transform.position = emptyGrid.Value;
                }
            }
        }

    }

}
