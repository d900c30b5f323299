/*
 * A window that overrides the routes of the current chapter. Start fills three dropdowns with
 * "None" followed by the translated titles of the chapter's routes, and records each route's
 * Chapter in _routeObjs, so option n maps to _routeObjs[n - 1]. SetRoute writes the chosen route
 * definitions into the first three children of CurrentHolder. SetRouteMark then rebuilds the route
 * marking on the destination room before the window closes.
 */
using System.Collections.Generic;
using Rebellion.AssetBundles;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    /// <summary>
    /// 手动设置地图路线窗口
    /// </summary>
    public class ManualSetRoute : WindowBase
    {
        [SerializeField]
        private DropdownG _route1;
        [SerializeField]
        private DropdownG _route2;
        [SerializeField]
        private DropdownG _route3;
        
        private List<RouteType> _routeObjs;

        // Start is called before the first frame update
        void Start()
        {
            var routeInfos = MapSystem.Instance2.GetChapterRoutes(MapSystem.Instance2.ChapterIndex, true);
            if (routeInfos != null && routeInfos.Count > 0)
            {
                _routeObjs = new List<RouteType>();
                List<Dropdown.OptionData> ops = new List<Dropdown.OptionData>();
                // Option 0, "None", leaves that child unchanged, which is why the other indices
                // are reduced by one.
                ops.Add(new Dropdown.OptionData("None"));
                foreach (MapDefinition info in routeInfos)
                {
                    _routeObjs.Add(info.Chapter);
                    ops.Add(new Dropdown.OptionData(LocalizationManager.Translate(info.Title)));
                }
                _route1.ClearOptions();
                _route1.AddOptions(ops);
                _route2.ClearOptions();
                _route2.AddOptions(ops);
                _route3.ClearOptions();
                _route3.AddOptions(ops);
            }
        }
        
        public void SetRoute()
        {
            var routes = MapSystem.Instance2.CurrentHolder;
            // With no holder, or a holder with no children, the window closes without changing
            // anything.
            if (routes == null || routes.ChildCount == 0)
            {
                CloseWindow();
                return;
            }
            var map = MapSystem.Instance2;
            int chapter = map.ChapterIndex;
            
            // Each dropdown applies only if the holder has that child. For example, with two
            // children, the third dropdown is ignored.
            if (_route1.value != 0 && routes.ChildCount > 0)
            {
                routes[0].Value = map.GetRoute(chapter, _routeObjs[_route1.value - 1]);
            }

            if (_route2.value != 0 && routes.ChildCount > 1)
            {
                routes[1].Value = map.GetRoute(chapter,_routeObjs[_route2.value-1]);
            }
            
            if (_route3.value != 0 && routes.ChildCount > 2)
            {
                routes[2].Value = map.GetRoute(chapter, _routeObjs[_route3.value - 1]);
            }
        
            SetRouteMark();
            
            CloseWindow();
        }

        private void SetRouteMark()
        {
            foreach (Room node in MapSystem.Instance2.Maps.RoomConfigs )
            {
                if (node.Kind == MapCellType.Destination)
                {
                    var routes = MapSystem.Instance2.CurrentHolder;
                    var map = MapSystem.Instance2.RouteLengths;
                    if (routes.ChildCount > 0)
                    {
                        
                        // The existing RouteMarking under MapParent is destroyed first, so only
                        // the newly built marking remains.
                        GameObject original = MapSystem.Instance2.MapParent.GetComponentInChildren<RouteMarking>().gameObject;
                        Object.Destroy(original);

                        var markObject = Object.Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/RouteMarking"));
                        // The new marking is parented to the destination's tilemap and placed at
                        // its local origin.
                        markObject.transform.parent = node.Tilemap.transform;
                        markObject.transform.localPosition = Vector2.zero;
                        var marking = markObject.GetComponent<RouteMarking>();
                        // The loop visits each direction from Left up to Max, exclusive.
                        // RouteLengths maps a door's SourceMapId to a child index in the holder,
                        // and that child's route is marked on that side. Doors whose id has no
                        // entry get no mark.
                        for (Direction2 i = Direction2.Left; i < Direction2.Max; i++)
                        {
                            
                            ExitPoint line = node.GetDoor(i);

                            if (map.TryGetValue(line.SourceMapId, out int index))
                            {
                                TreeNode<MapDefinition> route = routes[index];
                                marking.SetMark(i, route.Value);
                                
                                marking.GetMarkPosition(i);

                            }
                        }
                        

                    }
                }
            }
        }
        
    }
}
