/*
 * Shows up to four route markers, one per direction, and shows a RouteMessage dialog for a route
 * when a unit comes within range of its marker. Init subscribes to each marker's Pickable enter
 * and exit events and turns picking off. SetMark then stores a route for one direction, loads that
 * marker's sprite and turns its picking on. Init must run before SetMark, because Init turns
 * picking off again for every marker.
 */
using UnityEngine;
using Rebellion.AssetBundles;

namespace Rebellion
{
  public class RouteMarking : MonoBehaviour
  {
    [SerializeField]
    SpriteRenderer LeftMark;
    /// <summary>
    /// Each per-direction route stays null until SetMark assigns it. The enter handlers treat null
    /// as a reason to show nothing.
    /// </summary>
    MapDefinition leftRoute;
    [SerializeField]
    SpriteRenderer RightMark;
    MapDefinition rightRoute;
    [SerializeField]
    SpriteRenderer BottomMark;
    MapDefinition bottomRoute;
    [SerializeField]
    SpriteRenderer TopMark;
    MapDefinition topRoute;

    /// <summary>
    /// Meant to run once, because += subscriptions accumulate and a second call would attach each
    /// handler a second time.
    /// </summary>
    public void Init()
    {
      var leftPickable = LeftMark.GetComponent<Pickable>();
      leftPickable.EnterRangeEvent += OnEnterLeftMark;
      leftPickable.ExitRangeEvent += OnExitMark;
      leftPickable.ActivePick(false);
      var rightPickable = RightMark.GetComponent<Pickable>();
      rightPickable.EnterRangeEvent += OnEnterRightMark;
      rightPickable.ExitRangeEvent += OnExitMark;
      rightPickable.ActivePick(false);
      var topPickable = TopMark.GetComponent<Pickable>();
      topPickable.EnterRangeEvent += OnEnterTopMark;
      topPickable.ExitRangeEvent += OnExitMark;
      topPickable.ActivePick(false);
      var bottomPickable = BottomMark.GetComponent<Pickable>();
      bottomPickable.EnterRangeEvent += OnEnterBottomMark;
      bottomPickable.ExitRangeEvent += OnExitMark;
      bottomPickable.ActivePick(false);
    }

    /// <summary>
    /// route must be non-null, because its Description is read to build the sprite path "map/" +
    /// Description. ParseRoutes fills Description from the RouteMark key. A direction without a
    /// case is ignored and leaves every marker unchanged.
    /// </summary>
    public void SetMark(Direction2 direction, MapDefinition route)
    {
      switch (direction)
      {
        case Direction2.Left:
          leftRoute = route;
          LeftMark.sprite = AssetBundleManager.LoadAsset<Sprite>("map/" + route.Description);
          LeftMark.GetComponent<Pickable>().ActivePick(true);
          return;
        case Direction2.Right:
          rightRoute = route;
          RightMark.sprite = AssetBundleManager.LoadAsset<Sprite>("map/" + route.Description);
          RightMark.GetComponent<Pickable>().ActivePick(true);
          return;
        case Direction2.Bottom:
          bottomRoute = route;
          BottomMark.sprite = AssetBundleManager.LoadAsset<Sprite>("map/" + route.Description);
          BottomMark.GetComponent<Pickable>().ActivePick(true);
          return;
        case Direction2.Top:
          topRoute = route;
          TopMark.sprite = AssetBundleManager.LoadAsset<Sprite>("map/" + route.Description);
          TopMark.GetComponent<Pickable>().ActivePick(true);
          return;
      }
    }

    /// <summary>
    /// A direction without a case falls back to the bottom marker's position. The transform's
    /// Vector3 position converts to Vector2 by dropping z.
    /// </summary>
    public Vector2 GetMarkPosition(Direction2 direction)
    {
      switch (direction)
      {
        case Direction2.Left:
          return LeftMark.transform.position;
        case Direction2.Right:
          return RightMark.transform.position;
        case Direction2.Bottom:
          return BottomMark.transform.position;
        case Direction2.Top:
          return TopMark.transform.position;
        default:
          return BottomMark.transform.position;
      }
    }

    /// <summary>
    /// The four enter handlers differ only in which stored route they show. Each looks up the
    /// RouteMessage dialog through DialogManager every time a unit enters.
    /// </summary>
    void OnEnterLeftMark(UnitController unit)
    {
      if (leftRoute != null)
      {
        Singleton<DialogManager>.Instance.Find<RouteMessage>(null).ShowRouteMessage(leftRoute);
      }
    }

    void OnEnterRightMark(UnitController unit)
    {
      if (rightRoute != null)
      {
        Singleton<DialogManager>.Instance.Find<RouteMessage>(null).ShowRouteMessage(rightRoute);
      }
    }

    void OnEnterTopMark(UnitController unit)
    {
      if (topRoute != null)
      {
        Singleton<DialogManager>.Instance.Find<RouteMessage>(null).ShowRouteMessage(topRoute);
      }
    }

    void OnEnterBottomMark(UnitController unit)
    {
      if (bottomRoute != null)
      {
        Singleton<DialogManager>.Instance.Find<RouteMessage>(null).ShowRouteMessage(bottomRoute);
      }
    }

    /// <summary>
    /// All four markers share this handler, so leaving any marker hides the dialog, whichever route
    /// it was showing.
    /// </summary>
    void OnExitMark(UnitController unit)
    {
      Singleton<DialogManager>.Instance.Find<RouteMessage>(null).Hide();
    }
  }
}
