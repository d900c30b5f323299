using System.Collections.Generic;
using UnityEngine;

namespace Rebellion {
public partial class MapSystem : MonoBehaviour {
    private sealed partial class ChapterLoadContext {
        /// <summary>
        /// Builds the rooms of a normal chapter once the old maps are cleared, in the steps the daily
        /// loader (DailyMapLoadState.LoadRandomMap) takes: a room chain of the current route node's
        /// scene, entered from any side but ExcludedDirection and Bottom, then links, routes (ends
        /// become Destination, exits toward the node's children), doors, prefabs, cells and items.
        /// Room enemy counts stay as ToRoom draws them (the daily loader sets 2).
        /// </summary>
        internal void LoadMaps() {
            Owner.isClearing = false;
            Owner.ChapterIndex = ChapterIndex;
            Owner.RegionIndex = NodeIndex;
            Owner.Maps.ClearAll();

            MapDefinition node = Owner.CurrentRouteNode.Value;
            List<Direction2> exits = new List<Direction2>(1);
            for (Direction2 line = Direction2.Left; line < Direction2.End; ++line) {
                if (line != ExcludedDirection && line != Direction2.Bottom
                    && (node.Exits == null || System.Array.Exists(node.Exits, exit => exit == line))) {
                    exits.Add(line);
                }
            }

            int chainLength = node.UnlockIds[Random.Range(0, node.UnlockIds.Length)];
            string key = string.IsNullOrEmpty(node.Scene) ? "normal_map" : node.Scene;
            List<MapConfigStructSerializable> configs = Owner.RandomGetMapChain(key, exits[Random.Range(0, exits.Count)], chainLength);
            MapLayout maps = Owner.Maps;
            maps.RoomConfigs = new List<Room>(configs.Count);
            for (int i = 0; i < configs.Count; ++i) {
                maps.RoomConfigs.Add(MapConfigStructSerializable.ToRoom(configs[i]));
            }

            Owner.LinkAdjacentCells();
            if (ChapterIndex != 1) {
                Owner.CreateExitNode(0, ExcludedDirection, false);
            }

            Owner.BuildRoutes();
            Owner.MarkBossNodes();
            Owner.AssignRouteDoors();

            Owner.AssignNodeKinds();
            var mapbundlepath = $"{MAPBUNDLEFILENAME}{ChapterIndex}";
            Owner.LoadLinkPrefabs(mapbundlepath);
            Owner.AssignMapNames();
            Owner.InstantiateMaps(mapbundlepath);
            Owner.ProcessCells();
            Owner.SpawnLinkedItems();
            Owner.SpawnMapItems();
            Owner.GetComponent<MapOjbectsSpawner>().SpawnObjects();
        }
    }
}
}
