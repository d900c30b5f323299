/*
 * Holds map helpers: a guide that follows a monster until it dies, an id-to-prefab loader backed
 * by pooled spawning, and editor gizmos for rectangles and points. It also has an anchor that
 * places a tilemap group beside a room's door and keeps its bounds relative to the group, and a
 * spawner that leaves one random statue per room. LoadItemIdMap must run before SpawnItem can
 * return anything, and an EdgeAnchor needs TargetGroup set before AreaSource or AreaRect is
 * assigned.
 */
using Rebellion.AssetBundles;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    public class MonsterGuide : ADirectionGuide
    {
        public override Transform Target
        {
            get
            {
                // Returns null both when no unit was assigned and after the tracked unit died,
                // because the death handler clears Unit.
                return Unit == null ? null : Unit.transform;
            }
        }

        UnitController monster;
        public UnitController Unit
        {
            // The setter unhooks the old unit's Died event before hooking the new one, so the
            // guide listens to at most one unit. Re-assigning the same unit removes and re-adds
            // the handler, leaving exactly one. Each assigned unit must carry a DeathComponent.
            get => monster; set
            {
                if (monster)
                    monster.GetComponent<DeathComponent>().Died -= OnTargetDied;
                if (value)
                    value.GetComponent<DeathComponent>().Died += OnTargetDied;
                monster = value;

            }
        }

        private void OnTargetDied(Unit2 obj)
        {
            // Clearing through the property, not the field, also unsubscribes from the dying unit.
            Unit = null;
        }
    }

}

namespace Rebellion
{


    /// <summary>
    /// 物体id列表管理器
    /// </summary>
    public class ItemPrefabLoader
    {
        /// <summary>
        /// 加载配置表并将id与map建立联系
        /// </summary>
        public void LoadItemIdMap()
        {
            TextAsset textAsset = Resources.Load<TextAsset>("item_id_map");
            // The text is parsed as KV1; each top-level child becomes one id entry.
            var root = KVLib.KVParser.KV1.Parse(textAsset.text);
            foreach (var item in root.Children)
            {
                // Every key must parse as an int, and Dictionary.Add throws on a repeated id. So
                // calling this method twice fails on the first id already loaded.
                int id = int.Parse(item.Key);
                string mapping = item.Value;
                IDToPrefabDic.Add(id, mapping);
            }
        }
        /// <summary>
        /// 通过id获得物体实体
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public GameObject SpawnItem(int ID)
        {
            // An id missing from the table yields null rather than an exception.
            bool isExist = IDToPrefabDic.TryGetValue(ID, out string prefabName);
            if (isExist)
            {
                // Pools are keyed by prefab name. The first request for a name loads the asset
                // from the asset bundle and registers a new bin, and later requests reuse it.
                TrashManRecycleBin pool = TrashMan.recycleBinForGameObjectName(prefabName);
                if (pool == null)
                {
                    pool = new TrashManRecycleBin(AssetBundleManager.LoadAsset<GameObject>(prefabName), prefabName);
                    TrashMan.manageRecycleBin(pool);
                }
                GameObject p = pool.spawn();
                // Activated explicitly so the caller always receives an active object.
                p.SetActive(true);
                return p;
            }
            else return null;

        }

        readonly Dictionary<int, string> IDToPrefabDic = new Dictionary<int, string>();
    }

}

namespace Rebellion
{
    /// <summary>
    /// 地图标记点
    /// </summary>
    public class MapItemMark : MonoBehaviour
    {
        /// <summary>
        /// Point is in this object's local space, because the gizmo matrix is set to
        /// localToWorldMatrix.
        /// </summary>
        public Rect Point;
        public MarkType Type;
        [System.Serializable]
        public enum MarkType
        {
            SupplyPoint,
            Area,
            MonsterBorn,
            TarotTable
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.green;
            Gizmos.matrix = transform.localToWorldMatrix;
            // The corners go round the rectangle: for Point (0,0,2,1) they are a(0,0), b(2,0),
            // c(2,1), d(0,1), and the sphere sits at the centre (1,0.5).
            Vector2 a = new Vector2(Point.xMin, Point.yMin);
            Vector2 b = new Vector2(Point.xMax, Point.yMin);
            Vector2 c = new Vector2(Point.xMax, Point.yMax);
            Vector2 d = new Vector2(Point.xMin, Point.yMax);
            Gizmos.DrawLine(a, b);
            Gizmos.DrawLine(b, c);
            Gizmos.DrawLine(c, d);
            Gizmos.DrawLine(a, d);
            Gizmos.DrawSphere(Point.center, 0.1f);
        }
    }
}

namespace Rebellion
{
    //地图邻里关系
    public class EdgeAnchor
    {
        /// <summary>
        /// Static, so these fields are shared by every anchor.
        /// </summary>
        public static GameObject PrimaryMarker;//地图出口
        public static GameObject SecondaryMarker;

        /// <summary>
        /// Orientation is cast to Direction2 to find the forward side, so its numeric values are
        /// read as Direction2 values.
        /// </summary>
        public Orientation Orientation;//与上一个的连接方向 
        public CreativeSpore.SuperTilemapEditor.TilemapGroup TargetGroup;
        private MapBounds mapBounds;//地图信息
        public const int DefaultSize = 16;
        public UnityEngine.Vector2 TopOffset;
        public Vector2 BottomOffset;
        public static int DefaultTopIndex = -1;//门口层级
        public static int DefaultBottomIndex = -1;
        public static int DefaultLeftIndex = -1;
        public static int DefaultRightIndex = -1;
        public int PrimaryIndex = -1;//此地图下一个出口索引
        public int OppositeIndex = -1;

        /// <summary>
        /// 返回地图出口索引
        /// </summary>
        public int GetSideIndex(Direction2 direction)
        {
            // The forward side gives PrimaryIndex, the opposite side OppositeIndex, and either
            // perpendicular side -1.
            Direction2 forward = (Direction2)this.Orientation;
            if (direction == forward)
            {
                return this.PrimaryIndex;
            }
            if (direction == ExitPoint.Opposite(forward))
            {
                return this.OppositeIndex;
            }
            return -1;
        }

        /// <summary>
        /// 返回地图出口位置
        /// </summary>
        public Vector2? GetSideOffset(Direction2 direction)
        {
            // Mirrors GetSideIndex: TopOffset for the forward side, BottomOffset for the opposite
            // side, null otherwise.
            Direction2 forward = (Direction2)this.Orientation;
            if (direction == forward)
            {
                return new Vector2?(this.TopOffset);
            }
            if (direction == ExitPoint.Opposite(forward))
            {
                return new Vector2?(this.BottomOffset);
            }
            return null;
        }

        public float SideSize
        {
            get
            {
                // Horizontal anchors measure along width and vertical ones along height; any other
                // value gives 0.
                switch (this.Orientation)
                {
                    case Orientation.horizontal:
                        return this.AreaRect.width;
                    case Orientation.vertical:
                        return this.AreaRect.height;
                    default:
                        return 0f;
                }
            }
        }

        public int SideGridSize
        {
            get
            {
                switch (this.Orientation)
                {
                    case Orientation.horizontal:
                        return this.GridInfo.Width;
                    case Orientation.vertical:
                        return this.GridInfo.Height;
                    default:
                        return 0;
                }
            }
        }

        public MapBounds AreaSource
        {
            set
            {
                this.mapBounds = value;
                // Stores the rectangle relative to the group. With the group at (10,5) and a world
                // centre of (12,6), the stored centre is (2,1), so AreaRect still reports the
                // right place after PlaceBeside or Nudge moves the group.
                this.mapBounds.WorldRect.center -= (Vector2)this.TargetGroup.transform.position;
            }
        }

        public Rect AreaRect
        {
            get
            {
                // Adds the group position back to get world space. Without a TargetGroup, the
                // stored relative rectangle is returned as is.
                Rect rect = this.mapBounds.WorldRect;
                if (this.TargetGroup != null)
                {
                    rect.center += (Vector2)this.TargetGroup.transform.position;
                }
                return rect;
            }
            set
            {
                // Converts the incoming world rectangle back to group-relative form, as AreaSource
                // does.
                this.mapBounds.WorldRect = value;
                this.mapBounds.WorldRect.center -= (Vector2)this.TargetGroup.transform.position;
            }
        }

        public GridRect GridInfo
        {
            get
            {
                return this.mapBounds.CellRect;
            }
            set
            {
                this.mapBounds.CellRect = value;
            }
        }

        //设置坐标
        public void PlaceBeside(Room room, Direction2 direction)
        {
            // Moves the group so that its own offset point lands on the room's door: position =
            // room position + door offset − own offset. Top and Right use TopOffset, Bottom and
            // Left use BottomOffset. With the room at (0,0), a door at (8,16) and TopOffset (8,0),
            // Top places the group at (0,16). Any other direction leaves it unmoved.
            switch (direction)
            {
                case Direction2.Top:
                    this.TargetGroup.transform.position = room.Tilemap.transform.position + (Vector3)(room.GetDoor(direction).Offset - this.TopOffset);


                    break;
                case Direction2.Bottom:

                    this.TargetGroup.transform.position = room.Tilemap.transform.position + (Vector3)(room.GetDoor(direction).Offset - this.BottomOffset);

                    break;
                case Direction2.Left:

                    this.TargetGroup.transform.position = room.Tilemap.transform.position + (Vector3)(room.GetDoor(direction).Offset - this.BottomOffset);

                    break;
                case Direction2.Right:
                    this.TargetGroup.transform.position = room.Tilemap.transform.position + (Vector3)(room.GetDoor(direction).Offset - this.TopOffset);

                    break;
            }
        }

        //设置坐标
        public void Nudge(Direction2 direction, float distance)
        {

            // Transform.position returns a copy, so the vector is edited and then written back as
            // a whole.
            Vector3 position = this.TargetGroup.transform.position;
            switch (direction)
            {
                case Direction2.Top:

                    position.y += distance;
                    break;
                case Direction2.Bottom:
                    position.y -= distance;
                    break;
                case Direction2.Left:
                    position.x -= distance;
                    break;
                case Direction2.Right:

                    position.x += distance;
                    break;
            }
            this.TargetGroup.transform.position = position;
        }
    }
}

namespace Rebellion
{
    /// <summary>
    /// 地图生成器，随机在地图中生成物体
    /// </summary>
    public sealed class MapOjbectsSpawner : MonoBehaviour
    {

        private MapSystem MapSystem;
        private void Start()
        {
            // MapSystem must sit on the same GameObject. RoomConfigs is read here and its value
            // discarded.
            MapSystem = GetComponent<MapSystem>();
            _ = MapSystem.Maps.RoomConfigs;
        }

        public void SpawnObjects()
        {
            // Any exception stops the remaining rooms, and only its message is logged. Rooms
            // handled before the failure keep their spawned objects.
            try
            {
                RandomSpawn();
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.Log("SpawnObjects Exception " + ex.Message);
            }
        }

        void RandomSpawn()
        {
            foreach (var map in MapSystem.Maps.RoomConfigs)
            {
                // Only a direct child named "Statue" under each room's tilemap is searched.
                Transform bornPoints = map.Tilemap.transform.Find("Statue");
                if (bornPoints)
                {
                    int statueCount = bornPoints.childCount;
                    if (statueCount != 0)
                    {
                        // Random.Range with int bounds excludes the maximum, so the index runs
                        // from 0 to count−1.
                        ObjectSpawner choosed = bornPoints.GetChild(Random.Range(0, statueCount)).GetComponent<ObjectSpawner>();
                        choosed.Spawn();
                        // Every child with an ObjectSpawner is destroyed, the chosen one included,
                        // after it has spawned. With three statues, one spawns and all three are
                        // removed. Unity defers Destroy to the end of the frame, so iterating the
                        // children here still works.
                        foreach (Transform child in bornPoints)
                        {
                            choosed = child.GetComponent<ObjectSpawner>();
                            if (choosed)
                                Destroy(choosed.gameObject);
                        }
                    }

                }
            }
       
        }
    }
}


namespace Rebellion
{
    /// <summary>
    /// 地图生成点，地图中点定义
    /// </summary>
    public class MapPointDef : MonoBehaviour
    {
        /// <summary>
        /// A local-space point, drawn as a green sphere of radius 0.34 while the object is
        /// selected.
        /// </summary>
        public Vector2 Point;
        private void OnDrawGizmosSelected()
        {
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(Point, 0.34f);

        }


    }
}
