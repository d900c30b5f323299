/*
 * Keeps arrows on screen that point at monsters and doors outside the view, and draws a minimap of
 * rooms with icons. DirectionGuideManager spawns guide objects from TrashMan recycle bins. Each
 * frame it drops guides whose target is gone and builds a notched boundary polygon inside the
 * camera's ground rect. It then has every guide put its arrow on that polygon, facing its target,
 * but if any target is already inside the view it scales all guides away instead. DoorGuide lets
 * go of its door when the door reports it is not visible, so the manager recycles it on the next
 * frame. MiniMap turns world rectangles into canvas units with a scale fixed in Start, colors
 * rooms by state, pans the map page by page around the current room, and pools its marks in used
 * and unused lists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Rebellion
{
    public class DirectionGuideManager : MonoBehaviour // 方向杖Manager
    {
        public static DirectionGuideManager Instance { get { return m_Instance; } }

        /// <summary>
        /// Recycle bins found or created on the first AddMonsterGuide or AddDoorGuide call, then
        /// kept for later spawns.
        /// </summary>
        private TrashManRecycleBin m_MonsterGuideSpawner;
        private TrashManRecycleBin m_DoorGuideSpawner;
        
        /// <summary>
        /// Every live guide, monster and door alike; RemoveGuide takes an index into this list, and
        /// later indices shift down after each removal.
        /// </summary>
        private readonly List<ADirectionGuide> m_DirectionGuide = new List<ADirectionGuide>();
        /// <summary>
        /// Current shown or hidden state of all guides; it starts true, and Update calls ShowGuides
        /// or HideGuides only when a frame's result differs from it, so the tweens are not
        /// restarted every frame.
        /// </summary>
        private bool m_bAnyGuideActived = true;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so Instance is null before this component wakes
        /// and after it is destroyed.
        /// </summary>
        private static DirectionGuideManager m_Instance;

        void Awake()
        {
            m_Instance = this;
        }

        void OnDestroy()
        {
            m_Instance = null;
        }

        private float m_RemainUpdateAliveTime = 0;
        void Update()
        {
            var deltaTime = Time.deltaTime;

            // 檢查自殺事件
            for (int i = m_DirectionGuide.Count - 1; i > -1; --i)
            {
                if (!m_DirectionGuide[i].Target)
                {
                    RemoveGuide(i);
                }
            }

            // With no guides nothing else runs, so the visibility flag keeps its last value.
            if (m_DirectionGuide.Count < 1)
                return;

            m_RemainUpdateAliveTime = 0;

            bool anyGuideActived = true;

            // 確認需不需要防呆
            Rect cameraGroundNotBeyondWindow = CameraController.Instance.GetCameraLookAtGroundRect(0.0f);
            // The guide area is the camera ground rect shrunk by 0.5 world units on each side and,
            // if it is wider than 16:9, narrowed to 16:9 around its center. Example: 20 by 9
            // becomes 19 by 8; 19/8 = 2.375 > 1.78, so the width becomes 8 * 16/9 ≈ 14.22 and x
            // moves right by (19 - 14.22) / 2 ≈ 2.39.
            Rect guideBoundary = cameraGroundNotBeyondWindow;
            guideBoundary.xMin += 0.5f;
            guideBoundary.yMin += 0.5f;
            guideBoundary.xMax -= 0.5f;
            guideBoundary.yMax -= 0.5f;
            if (guideBoundary.width / guideBoundary.height > (16f / 9f))
            {
                float newWidth = guideBoundary.height * (16f / 9f);
                guideBoundary.Set(guideBoundary.x + (guideBoundary.width - newWidth) / 2, guideBoundary.y, newWidth, guideBoundary.height);
            }
            // Rewrites the 12 segments in guideBoundaryConstains in place; the guide loop below
            // reads them, so this must come first.
            UpdateRectBoundary(guideBoundary);

            // 计算坐标
            foreach (var i in m_DirectionGuide)
            {
                // OnUpdate returns true only when a guide's target lies inside the unshrunk camera
                // rect; the first such guide sets the flag that hides every guide and ends the
                // loop, so guides after it are not repositioned this frame.
                if (i.OnUpdate(cameraGroundNotBeyondWindow, guideBoundaryConstains))
                {
                    anyGuideActived = false;
                    break;
                }
            }
            
            if (anyGuideActived != m_bAnyGuideActived)
            {
                m_bAnyGuideActived = anyGuideActived;
                if (m_bAnyGuideActived)
                {
                    ShowGuides();
                }
                else
                {
                    HideGuides();
                }
            }
        }

        #region API

        /// <summary>
        /// Despawns every guide through RemoveGuide, back to front.
        /// </summary>
        public void ClearGuides()
        {
            for (int i = m_DirectionGuide.Count - 1; i > -1; --i)
            {
                RemoveGuide(i);
            }
        }

        /// <summary>
        /// Tweens each guide to scale 1 over 0.2 s with an overshoot ease; DOKill first stops any
        /// hide tween still running, so its onComplete cannot deactivate the guide after it has
        /// been shown.
        /// </summary>
        public void ShowGuides()
        {
            var target = new Vector3(1, 1, 1);
            foreach (var DirectionGuide in m_DirectionGuide)
            {
                var component = DirectionGuide as MonoBehaviour;
                component.transform.DOKill();
                component.gameObject.SetActive(true);
                component.transform.DOScale(target, 0.2f).SetEase(Ease.OutBack);
            }
        }

        /// <summary>
        /// Shrinks each guide to zero over 0.2 s and deactivates it when the tween completes; if
        /// ShowGuides kills the tween first, the deactivation does not happen.
        /// </summary>
        public void HideGuides()
        {
            var target = new Vector3(0, 0, 0);
            foreach (var DirectionGuide in m_DirectionGuide)
            {
                var component = DirectionGuide as MonoBehaviour;
                component.transform.DOKill();
                component.transform.DOScale(target, 0.2f).SetEase(Ease.InBack).onComplete += () =>
                {
                    component.gameObject.SetActive(false);
                };
            }
        }

        /// <summary>
        /// On first use, reuses a TrashMan bin registered under the prefab name, or loads the
        /// prefab from the asset bundle and registers a new bin. Each spawned guide is parented
        /// under this manager without keeping its world position, reset to scale 1, and starts
        /// active only while guides are shown.
        /// </summary>
        public void AddMonsterGuide(UnitController heroController)
        {
            if (m_MonsterGuideSpawner == null)
            {
                var name = "minimap/MonsterGuide";
                m_MonsterGuideSpawner = TrashMan.recycleBinForGameObjectName(name);
                if (m_MonsterGuideSpawner == null)
                {
                    var prefab = AssetBundles.AssetBundleManager.LoadAsset<GameObject>(name);
                    m_MonsterGuideSpawner = new TrashManRecycleBin(prefab, name);
                    TrashMan.manageRecycleBin(m_MonsterGuideSpawner);
                }
            }

            var go = m_MonsterGuideSpawner.spawnInstance();
            go.SetActive(m_bAnyGuideActived);

            var instance = go.GetComponent<MonsterGuide>();
            instance.Manager = this;
            instance.Unit = heroController;
            instance.transform.SetParent(base.transform, false);
            instance.transform.localScale = Vector3.one;

            m_DirectionGuide.Add(instance);
        }

        
        /// <summary>
        /// Works like AddMonsterGuide for doors; assigning Door also subscribes the guide to that
        /// door's StateChanged event.
        /// </summary>
        public void AddDoorGuide(ExitPoint door)
        {
            if (m_DoorGuideSpawner == null)
            {
                var name = "minimap/DoorGuide";
                m_DoorGuideSpawner = TrashMan.recycleBinForGameObjectName(name);
                if (m_DoorGuideSpawner == null)
                {
                    var prefab = AssetBundles.AssetBundleManager.LoadAsset<GameObject>(name);
                    m_DoorGuideSpawner = new TrashManRecycleBin(prefab, name);
                    TrashMan.manageRecycleBin(m_DoorGuideSpawner);
                }
            }

            var go = m_DoorGuideSpawner.spawnInstance();
            go.SetActive(m_bAnyGuideActived);

            var instance = go.GetComponent<DoorGuide>();
            instance.Manager = this;
            instance.Door = door;
            instance.transform.SetParent(base.transform, false);
            instance.transform.localScale = Vector3.one;

            m_DirectionGuide.Add(instance);
        }

        /// <summary>
        /// Removes only the first door guide whose Door matches; the as cast gives null for monster
        /// guides, so they fail the check.
        /// </summary>
        public void RemoveDoorGuide(ExitPoint door)
        {
            for (int i = 0; i < m_DirectionGuide.Count; ++i)
            {
                var doorGuide = m_DirectionGuide[i] as DoorGuide;
                if (doorGuide && doorGuide.Door == door)
                {
                    RemoveGuide(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Stops the guide's tweens and restores scale 1 before giving it back to TrashMan, so a
        /// later spawn from the bin does not come back shrunk or mid-tween.
        /// </summary>
        public void RemoveGuide(int index)
        {
            var go = m_DirectionGuide[index] as MonoBehaviour;
            go.transform.DOKill();
            go.transform.localScale = Vector3.one;
            TrashMan.despawn(go.gameObject);
            m_DirectionGuide.RemoveAt(index);
        }

        #endregion API
        #region Tools

        // 繪製矩形邊界座標
        private void UpdateRectBoundary(Rect rect)
        {
            // Builds a closed 12-point outline: the rect with a square of side bendWidth cut from
            // each corner, where bendWidth is a third of the height. Example: rect (0,0)-(16,9)
            // gives bendWidth 3 and points p0 (3,0), p1 (3,3), p2 (0,3), p3 (0,6), and so on
            // around to p11 (13,0).
            float bendWidth = rect.height / 3.0f;

            containmentPoints[0].x = rect.xMin + bendWidth;
            containmentPoints[0].y = rect.yMin;

            containmentPoints[1].x = containmentPoints[0].x;
            containmentPoints[1].y = rect.yMin + bendWidth;

            containmentPoints[2].x = rect.xMin;
            containmentPoints[2].y = containmentPoints[1].y;

            containmentPoints[3].x = rect.xMin;
            containmentPoints[3].y = rect.yMax - bendWidth;

            containmentPoints[4].x = containmentPoints[0].x;
            containmentPoints[4].y = containmentPoints[3].y;

            containmentPoints[5].x = containmentPoints[0].x;
            containmentPoints[5].y = rect.yMax;

            containmentPoints[6].x = rect.xMax - bendWidth;
            containmentPoints[6].y = rect.yMax;

            containmentPoints[7].x = containmentPoints[6].x;
            containmentPoints[7].y = containmentPoints[3].y;

            containmentPoints[8].x = rect.xMax;
            containmentPoints[8].y = containmentPoints[3].y;

            containmentPoints[9].x = rect.xMax;
            containmentPoints[9].y = containmentPoints[1].y;

            containmentPoints[10].x = containmentPoints[6].x;
            containmentPoints[10].y = containmentPoints[1].y;

            containmentPoints[11].x = containmentPoints[6].x;
            containmentPoints[11].y = rect.yMin;

            // Segment 0 closes the loop from p0 to p11 along the bottom edge; each segment i joins
            // p(i-1) to p(i).
            guideBoundaryConstains[0].Start = containmentPoints[0];
            guideBoundaryConstains[0].End = containmentPoints[11];

            for (int i = 1; i < containmentPoints_Size; ++i)
            {
                guideBoundaryConstains[i].Start = containmentPoints[i - 1];
                guideBoundaryConstains[i].End = containmentPoints[i];
            }
        }

#endregion Tools
        #region 防呆狙擊Buffer

        /// <summary>
        /// Buffers allocated once and rewritten every frame by UpdateRectBoundary, sized by the
        /// constant below (a const can be used before the line that declares it).
        /// </summary>
        private Vector2[] containmentPoints = new Vector2[containmentPoints_Size];
        private Geometry.LineSegment[] guideBoundaryConstains= new Geometry.LineSegment[containmentPoints_Size];
        private  const  int  containmentPoints_Size = 12;
        #endregion 防呆狙擊Buffer
    }

    /// <summary>
    /// Base for an arrow that sits on the guide boundary and points at a target outside the view;
    /// the prefab must have children named Direct, Direct/Arrow and Image, which Awake looks up.
    /// </summary>
    public abstract class ADirectionGuide : MonoBehaviour
    {
        public abstract Transform Target { get; }

        public DirectionGuideManager Manager { set { GuideManager = value; } }

        /// <summary>
        /// Returns true, leaving the arrow where it is, when the target is inside boundary;
        /// otherwise it turns and places the arrow and returns false. A missing target also gives
        /// false.
        /// </summary>
        public bool OnUpdate(Rect boundary, Geometry.LineSegment[] guideBoundaryConstains)
        {
            if (!Target)
            {
                return false;
            }

            if (boundary.Contains(Target.position))
            {
                return true;
            }

            // The arrow faces the negated normal returned with the closest point. Rotation must
            // come before placement, because SetPosition measures the Arrow child's offset, and
            // that offset depends on the rotation of its parent Direct.
            var closestResult = Geometry.GeometryUtil.ClosestPoint(Target.position, guideBoundaryConstains);
            var direction = -closestResult.Normal;
            SetRotation(direction);

            var position = closestResult.Point;
            SetPosition(position);
            return false;
        }

        /// <summary>
        /// Placement without the polygon: the arrow goes 4 world units from pivotPoint along the
        /// normalized direction to the target. Example: pivot (0,0) and target (10,0) give
        /// direction (1,0) and position (4,0).
        /// </summary>
        public bool OnUpdate2(Rect boundary, Vector2 pivotPoint)
        {
            if (!Target)
            {
                return false;
            }

            if (boundary.Contains(Target.position))
            {
                return true;
            }

            var diff = ((Vector2)Target.position - pivotPoint).normalized;

            SetRotation(diff);

            var position = pivotPoint + diff * 4.0f;
            SetPosition(position);
            return false;
        }

        #region Protected

        /// <summary>
        /// Moves the root so that the Arrow child, not the root, lands on position: the root
        /// becomes position + (root - arrow). Example: root (1,1), arrow (1,0), position (5,5)
        /// gives root (5,6) and arrow (5,5); the arrow's z ends at 0.
        /// </summary>
        private void SetPosition(Vector2 position)
        {
            Vector3 delta = position;
            var more = base.transform.position - ArrowTransform.position;
            delta += more;
            base.transform.position = delta;
        }

        /// <summary>
        /// The arrow art points down by default: FromToRotation turns (0,-1) onto orientation, and
        /// Direct and Image both get that rotation.
        /// </summary>
        private void SetRotation(Vector2 orientation)
        {
            var rotation = Quaternion.FromToRotation(new Vector2(0f, -1f), orientation);
            DirectTransform.rotation = rotation;
            ImageTransform.rotation = rotation;
        }

        protected Transform DirectTransform;
        protected Transform ArrowTransform;
        protected  Transform ImageTransform;
        protected DirectionGuideManager GuideManager;
        public const float Radius = 0.5f;

        #endregion Protected
        #region MonoBehaviour

        /// <summary>
        /// Find returns null for a missing child, and the Arrow lookup would then throw.
        /// </summary>
        void Awake()
        {
            DirectTransform = transform.Find("Direct");
            ArrowTransform = DirectTransform.Find("Arrow");
            ImageTransform = transform.Find("Image");
        }

        #endregion MonoBehaviour
    }

    /// <summary>
    /// Guide for an ExitPoint; its Target is the transform of the exit's Door, or null when either
    /// one is unset.
    /// </summary>
    public class DoorGuide : ADirectionGuide
    {
        private ExitPoint m_pDoor;

        public override Transform Target
        {
            get
            {
                if (m_pDoor == null)
                    return null;
                if (m_pDoor.Door == null)
                    return null;
                return m_pDoor.Door.transform;
            }
        }

        public ExitPoint Door
        {
            get { return m_pDoor; }
            // Moves the StateChanged subscription from the old exit's Door to the new one, so only
            // one door can trigger LeaveMap at a time. Assigning null unsubscribes and makes
            // Target null, and the manager then despawns the guide on its next Update.
            set
            {
                if (m_pDoor != null)
                    m_pDoor.Door.StateChanged -= LeaveMap;

                if (value != null)
                    value.Door.StateChanged += LeaveMap;

                m_pDoor = value;
            }
        }

        /// <summary>
        /// Called through the door's StateChanged event; a false argument drops the door.
        /// </summary>
        private void LeaveMap(bool visibility)
        {
            if (!visibility)
                Door = null;
        }
    }

    /// <summary>
    /// Minimap overlay; Awake needs children MapImage (holding a MapGraphic) and UnUseRoot, and
    /// Start needs a parent Canvas and CameraController.Instance.
    /// </summary>
    public class MiniMap : MonoBehaviour
    {
        public static MiniMap Instance { get { return m_Instance; } }
        /// <summary>
        /// Colors UpdateMiniMap passes with each rect: one for the current room, one for rooms
        /// whose IsEntryAllowed returns true, and one for the rest.
        /// </summary>
        public Color CurrentMapColor = Color.white;

        public Color ActivedMapColor = Color.white;

        public Color InactiveMapColor = Color.white;


        private MapGraphic m_MapGraphic;

        private Transform m_UnUseRoot;
        /// <summary>
        /// Canvas units per world unit, set in Start; every conversion from world to map multiplies
        /// it by k_Scale.
        /// </summary>
        private float m_MapToUIScale;

        private float k_Scale = 0.025f;

        /// <summary>
        /// Marks in use are active under MapImage, and unused ones are inactive under UnUseRoot;
        /// the helpers below move marks between the two lists.
        /// </summary>
        private List<MiniMapMark> unUseMarkPool = new List<MiniMapMark>();
        private List<MiniMapMark> useMarkPool = new List<MiniMapMark>();

        private static MiniMap m_Instance;

        private Rect m_MapView = new Rect(0, 0, 0, 0);// the Map's position and size

        private MiniMapMark m_TheHero; // maker the Hero

        private Vector2 m_HalfScreenSize;

        void Awake()
        {
            m_Instance = this;

            m_MapGraphic = transform.Find("MapImage").GetComponent<MapGraphic>();
            m_UnUseRoot = transform.Find("UnUseRoot");
        }

        void Start()
        {
            var ui = GetComponentInParent<Canvas>().transform as RectTransform;
            var ui_size = ui.sizeDelta;

            var cam = CameraController.Instance.CameraComponent;

            // Canvas width divided by the camera's visible world width. Example: canvas 1920 wide,
            // aspect 16/9, orthographic size 5 gives a world width of about 17.78 and a scale of
            // 108; with k_Scale 0.025, one world unit is 2.7 canvas units.
            m_MapToUIScale = ui_size.x / (cam.aspect * (2f * cam.orthographicSize));

            // The minimap's own size turned back into world units: with the numbers above, a
            // minimap 270 units wide covers 100 world units. SetHeroMarkPosition uses this as the
            // page size.
            m_HalfScreenSize = (transform as RectTransform).sizeDelta / m_MapToUIScale / k_Scale;
        }

        // init the MiniMap
        public void InitMiniMap()
        {
            SpawnAllMarkToUnUseMarkPool();
        }

        /// 刷新标记为初始状态
        public void InitMapsMark(MapLayout mapModule)
        {
            // Places one mark at the center of each Start, Chest, Gamble, Shop or Boss room; other
            // kinds get none. It never frees marks itself, so without InitMiniMap first, marks
            // from an earlier layout stay on the map.
            foreach (Room singleMap in mapModule.RoomConfigs)
            {
                MiniMapMark mark = null;
                switch (singleMap.Kind)
                {
                    case MapCellType.Start:
                        mark = SpawnMarkToUseMarkPool(MarkKind.StartPosition);
                        break;
                    case MapCellType.Chest:
                        mark = SpawnMarkToUseMarkPool(MarkKind.ChestPosition);
                        break;
                    case MapCellType.Gamble:
                        mark = SpawnMarkToUseMarkPool(MarkKind.GamblePosition);
                        break;
                    case MapCellType.Shop:
                        mark = SpawnMarkToUseMarkPool(MarkKind.ShopPosition);
                        break;
                    case MapCellType.Boss:
                        mark = SpawnMarkToUseMarkPool(MarkKind.BossPosition);
                        break;
                    default:
                        break;
                }

                if (mark)
                {
                    mark.transform.localPosition = singleMap.WorldBounds.center * m_MapToUIScale * k_Scale;
                }
            }
        }

        /// <summary>
        /// Moves the map graphic by the negated, scaled point, so that world point sits at the
        /// graphic's parent origin; the animated move takes 1 second.
        /// </summary>
        private void MoveMap(Vector2 position, bool ani = true)
        {
            if(ani)
            {
                m_MapGraphic.transform.DOLocalMove(-position * m_MapToUIScale * k_Scale, 1);
            }
            else
            {
                m_MapGraphic.transform.localPosition = -position * m_MapToUIScale * k_Scale;
            }
        }
        // update the mark's varible
        public void UpdateMiniMap(MapLayout mapModule)
        {
            // Room rects fill the first RoomCount slots and room-object rects follow, with each
            // color at the same index as its rect.
            Rect[] rects = new Rect[mapModule.RoomCount + mapModule.RoomObjectCount];
            Color[] colors = new Color[mapModule.RoomCount + mapModule.RoomObjectCount];
            for (int i = 0; i < mapModule.RoomCount; ++i)
            {
                rects[i] = mapModule.GetRoom(i).WorldBounds;
                if (i == mapModule.CurrentRoomIndex)
                {
                    colors[i] = CurrentMapColor;
                }
                else if (mapModule.GetRoom(i).IsEntryAllowed())
                {
                    colors[i] = InactiveMapColor;
                }
                else
                {
                    colors[i] = ActivedMapColor;
                }
            }

            int rectCount = mapModule.RoomCount;
            for (int i = 0; i < mapModule.RoomObjectCount; ++i)
            {
                // A room object takes the inactive color only when the rooms at both PrimaryIndex
                // and OppositeIndex allow entry.
                var muteInfo = mapModule.GetRoomObject(i);
                rects[i + rectCount] = muteInfo.AreaRect;

                var origin = mapModule.GetRoom(muteInfo.PrimaryIndex);
                var destination = mapModule.GetRoom(muteInfo.OppositeIndex);

                if (origin.IsEntryAllowed() && destination.IsEntryAllowed())
                {
                    colors[i + rectCount] = InactiveMapColor;
                }
                else
                {
                    colors[i + rectCount] = ActivedMapColor;
                }
            }

            DrawRect(rects, colors);

            CellGrid other = mapModule.Grid;
            // GetUpperBound gives the last index, so a grid 10 cells wide with cell width 5 gives
            // a width of 45.
            Vector2 size = new Vector2(other.Cells.GetUpperBound(0) * other.CellSize.x, other.Cells.GetUpperBound(1) * other.CellSize.y);
            m_MapView.min = other.Origin;
            m_MapView.size = size;
            SetHeroMarkPosition(mapModule);
        }

        public void ClearMiniMap()
        {
            m_MapGraphic.ClearVert();
        }

        // set the hero mark's position
        private void SetHeroMarkPosition(MapLayout mapModule)
        {
            var leftBottom = mapModule.Grid.Origin;

            // Page size in world units; only its width and height are read below.
            Rect sizeRect = new Rect(-m_HalfScreenSize / 2, m_HalfScreenSize);

            Rect heroRoomRct = mapModule.CurrentRoom.WorldBounds;

            // Page indices of the current room's edges, counted from the grid origin in page-sized
            // steps. Example: page width 100, origin x 0, room x 90 to 120 gives start 0.9 (page
            // 0) and end 1.2 (page 1).
            float heroMapStartX = (heroRoomRct.x - leftBottom.x) / sizeRect.width;
            float heroMapStartY = (heroRoomRct.y - leftBottom.y) / sizeRect.height;

            float heroMapEndX = (heroRoomRct.xMax - leftBottom.x) / sizeRect.width;
            float heroMapEndY = (heroRoomRct.yMax - leftBottom.y) / sizeRect.height;



            // A room that crosses a vertical page line is framed so its right edge meets the right
            // edge of the view; in the example, center x = 120 - 50 = 70, and y is the center of
            // its page row. A room that crosses only a horizontal line is handled the same way on
            // y; otherwise the view centers on the page that holds the room's lower-left corner.
            if ((int)heroMapStartX != (int)heroMapEndX)
            {
                MoveMap(new Vector2(heroRoomRct.xMax - sizeRect.width / 2, leftBottom.y + (int)heroMapStartY * sizeRect.height + sizeRect.height / 2));
            }
            else if ((int)heroMapStartY != (int)heroMapEndY)
            {
                MoveMap(new Vector2(leftBottom.x + (int)heroMapStartX * sizeRect.width + sizeRect.width / 2, heroRoomRct.yMax - sizeRect.height / 2));
            }
            else
            {
                MoveMap(leftBottom + new Vector2((int)heroMapStartX * sizeRect.width + sizeRect.width / 2, (int)heroMapStartY * sizeRect.height + sizeRect.height / 2));
            }
        }
        // show MiniMap
        public void ShowMiniMap(float duration)
        {
            // Waits duration seconds, then fades the map and all used marks to full alpha over 0.5
            // s; HideMiniMap fades them out the same way. Each call starts its own coroutine, so
            // overlapping calls act in the order their waits end.
            StartCoroutine(WaitForTweenEnd(duration, Show));
        }
        // hide MiniMap
        public void HideMiniMap(float duration)
        {
            StartCoroutine(WaitForTweenEnd(duration, Hide));
        }

        private IEnumerator WaitForTweenEnd(float duration, System.Action fuc)
        {
            yield return new WaitForSeconds(duration);
            fuc();
        }
        // set the Marks's position per the parameters
        private void DrawRect(Rect[] rects, Color[] color)
        {
            for (int i = 0; i < rects.Length; ++i)
            {
                var rect = rects[i];
                var scale = m_MapToUIScale * k_Scale;
                rects[i].Set(rect.x * scale, rect.y * scale, rect.width * scale, rect.height * scale);
            }

            m_MapGraphic.SetVert(rects, color);
        }

        // spawn the mark from the unUseMarkPool
        private MiniMapMark SpawnMarkToUseMarkPool(MarkKind MarkType)
        {
            // Reuses the first unused mark of the asked-for kind, shows it again and resets its
            // alpha at once in case Hide had faded it. Only when none is left does it instantiate
            // the prefab named by MarkTypeToString from the minimap bundle, at half scale. None
            // gives null.
            if (MarkType == MarkKind.None)
            {
                return null;
            }

            MiniMapMark mark = null;
            for (int i = 0; i < unUseMarkPool.Count; ++i)
            {
                if (unUseMarkPool[i].MarkType == MarkType)
                {
                    mark = unUseMarkPool[i];
                    unUseMarkPool.RemoveAt(i);
                    useMarkPool.Add(mark);
                    mark.gameObject.SetActive(true);
                    mark.transform.SetParent(m_MapGraphic.transform, false);
                    mark.GetGraphic().CrossFadeAlpha(1.0f, 0f, false);
                    return mark;
                }
            }

            // if not find the mark
            mark = Instantiate(AssetBundles.AssetBundleManager.LoadAsset<GameObject>("minimap", MiniMapMark.MarkTypeToString(MarkType))).GetComponent<MiniMapMark>();
            // the Pivot Point must be (0.5f, 0.5f)
            mark.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            useMarkPool.Add(mark);
            mark.transform.SetParent(m_MapGraphic.transform, false);
            return mark;
        }
        // find all the used marks of the given type
        private List<MiniMapMark> FindUnUseMarkUseName(MarkKind MarkType)
        {
            // Searches useMarkPool; gives null for None and an empty list when no used mark
            // matches.
            if (MarkType == MarkKind.None)
            {
                return null;
            }

            return useMarkPool.FindAll((MiniMapMark) => { return MiniMapMark.MarkType == MarkType; });
        }

        // move all the used marks of the given type to the unUseMarkPool
        private void SpawnMarkToUnUseMarkPool(MarkKind MarkType)
        {
            if (MarkType == MarkKind.None)
            {
                return;
            }

            // Iterates backwards so that RemoveAt does not skip the next entry.
            for (int i = useMarkPool.Count - 1; i > -1; --i)
            {
                MiniMapMark mark = useMarkPool[i];
                if (mark.MarkType == MarkType)
                {
                    useMarkPool.RemoveAt(i);
                    unUseMarkPool.Add(mark);
                    mark.gameObject.SetActive(false);
                    mark.transform.SetParent(m_UnUseRoot, false);
                }
            }
        }
        // move all the used marks to the unUseMarKPool
        private void SpawnAllMarkToUnUseMarkPool()
        {
            // Does the same move for every used mark whatever its kind, leaving useMarkPool empty.
            int size = useMarkPool.Count;
            for (int i = size - 1; i > -1; --i)
            {
                MiniMapMark mark = useMarkPool[i];
                useMarkPool.RemoveAt(i);
                unUseMarkPool.Add(mark);
                mark.gameObject.SetActive(false);
                mark.transform.SetParent(m_UnUseRoot, false);
            }
        }
        // move the mark to the unUseMarKPool
        private void SpawnMarkToUnUseMarkPool(MiniMapMark mark)
        {
            if (mark.MarkType == MarkKind.None)
            {
                return;
            }

            // Remove returns false for a mark not in the used list, and then nothing changes.
            if (useMarkPool.Remove(mark))
            {
                unUseMarkPool.Add(mark);
                mark.gameObject.SetActive(false);
                mark.transform.SetParent(m_UnUseRoot, false);
            }
        }

        // show  and hide MiniMap
        private void Show()
        {
            // Only used marks are faded; unused ones are inactive in any case.
            m_MapGraphic.GetGraphic().CrossFadeAlpha(1.0f, 0.5f, false);
            foreach (MiniMapMark mark in useMarkPool)
            {
                mark.GetGraphic().CrossFadeAlpha(1.0f, 0.5f, false);
            }
        }

        private void Hide()
        {
            m_MapGraphic.GetGraphic().CrossFadeAlpha(0.0f, 0.5f, false);
            foreach (MiniMapMark mark in useMarkPool)
            {
                mark.GetGraphic().CrossFadeAlpha(0.0f, 0.5f, false);
            }
        }
    }

    /// <summary>
    /// ModifyMesh leaves the mesh unchanged; the component carries a MarkKind set in the inspector
    /// and exposes the base class's graphic, which MiniMap fades.
    /// </summary>
    [RequireComponent(typeof(Graphics))]
    public class MiniMapMark : BaseMeshEffect
    {
        [SerializeField, InspectorLabel("MarkType")]
        private MarkKind _markType;

        public MarkKind MarkType
        {
            get { return _markType; }
            private set { _markType = value; }
        }


        public Graphic GetGraphic()
        {
            return graphic;
        }

        /// <summary>
        /// Kinds not listed, None included, give an empty string.
        /// </summary>
        public static string MarkTypeToString(MarkKind MarkType)
        {
            switch (MarkType)
            {
                case MarkKind.HeroPosition:
                    return "HeroPosition";
                case MarkKind.ChestPosition:
                    return "ChestPosition";
                case MarkKind.StartPosition:
                    return "StartPosition";
                case MarkKind.GamblePosition:
                    return "GamblePosition";
                case MarkKind.ShopPosition:
                    return "ShopPosition";
                case MarkKind.CreepPosition:
                    return "CreepPosition";
                case MarkKind.BossPosition:
                    return "BossPosition";
                default:
                    return "";
            }
        }

        public override void ModifyMesh(UnityEngine.UI.VertexHelper helper)
        {
        }
    }
}
