/*
 * Models one room of a generated map built around a TilemapGroup. Its bounds are stored relative
 * to the tilemap's position, so moving the tilemap transform moves the room and its WorldBounds
 * together. The four ExitPoint door fields supply offsets that GetDoor, the Align methods and
 * IsPointFree use to place rooms next to each other and to keep door areas out of free-space
 * checks. The room also tracks its units, whose GameObjects follow UnitsActive, and spawn
 * positions grouped by id. Static helpers map a MapCellType to a code suffix and to a display
 * name.
 */
using System.Collections.Generic;
using Algorithms;

using UnityEngine;
using CreativeSpore.SuperTilemapEditor;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;
using DG.Tweening.Core.Enums;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
namespace Rebellion
{
    public class Room
	{
		public MapBounds Layout
		{
			set
			{
				this.layout = value;
				// The world rect is stored relative to the tilemap, so Tilemap must already be
				// set, and WorldBounds adds the position back on read. With the tilemap at (10,
				// 5), a rect centred at (12, 7) is kept centred at (2, 2).
				this.layout.WorldRect.center -= (Vector2)this.Tilemap.transform.position;
			}
		}

		public Rect WorldBounds
		{
			get
			{
				Rect result = this.layout.WorldRect;
				// Without a tilemap the stored relative rect is returned unchanged. If the tilemap
				// moves to (20, 5), a stored rect centred at (2, 2) reads back centred at (22, 7).
				if (this.Tilemap != null)
				{
					result.center += (Vector2)this.Tilemap.transform.position;
				}
				return result;
			}
			set
			{
				this.layout.WorldRect = value;
				// Unlike the getter, the setter does not check Tilemap for null.
				this.layout.WorldRect.center -= (Vector2)this.Tilemap.transform.position;
			}
		}

		public GridRect Style
		{
			get
			{
				// The cell rect is stored and returned as given, with no tilemap offset applied.
				return this.layout.CellRect;
			}
			set
			{
				this.layout.CellRect = value;
			}
		}

		public bool UnitsActive
		{
			get
			{
				return this.unitsActive;
			}
			set
			{
				// Setting the current value does nothing, so GameObjects switched on or off
				// elsewhere are not touched.
				if (value == this.unitsActive)
				{
					return;
				}
				this.unitsActive = value;
				foreach (UnitController unitController in this.units)
				{
					unitController.gameObject.SetActive(this.unitsActive);
				}
			}
		}

		public ExitPoint GetDoor(Direction2 direction)
		{
			switch (direction)
			{
			case Direction2.Top:
				return this.TopDoor;
			case Direction2.Bottom:
				return this.BottomDoor;
			case Direction2.Left:
				return this.LeftDoor;
			case Direction2.Right:
				return this.RightDoor;
			}
			// Any value other than the four sides gives null.
			return null;
		}

		public int GetDoorTarget(Direction2 direction)
		{
			// The door is dereferenced directly, so a direction for which GetDoor returns null, or
			// a null door field, throws NullReferenceException.
			return this.GetDoor(direction).SlotId;
		}

		/// <summary>
		/// A point is free only if it lies inside the world bounds and outside the Bounds rect
		/// of each door that has a Door object. Doors without one are skipped. Unity's
		/// Rect.Contains excludes the max edges, so a point on the room's right or top edge is not
		/// free.
		/// </summary>
		public bool IsPointFree(Vector2 point)
		{
			if (!this.WorldBounds.Contains(point))
			{
				return false;
			}
			if (this.TopDoor.Door)
			{
				if (this.TopDoor.Door.Bounds.Contains(point))
				{
					return false;
				}
			}
			if (this.BottomDoor.Door)
			{
				if (this.BottomDoor.Door.Bounds.Contains(point))
				{
					return false;
				}
			}
			if (this.LeftDoor.Door)
			{
				if (this.LeftDoor.Door.Bounds.Contains(point))
				{
					return false;
				}
			}
			if (this.RightDoor.Door)
			{
				if (this.RightDoor.Door.Bounds.Contains(point))
				{
					return false;
				}
			}
			return true;
		}

		public bool IsAreaFree(Rect area)
		{
			// Only the four corners are tested, so a door rect lying wholly inside the area
			// without covering a corner does not make it non-free. The max corner also goes
			// through Rect.Contains, which excludes the max edges. With room bounds (0,0)-(10,10),
			// an area at (8,8) of size 2 has max (10,10) and is therefore not free.
			if (!this.IsPointFree(area.min))
			{
				return false;
			}
			if (!this.IsPointFree(area.max))
			{
				return false;
			}
			// Top-left and bottom-right are rebuilt from the centre and half size, giving (xMin,
			// yMax) and (xMax, yMin).
			Vector2 topLeft = area.center;
			Vector2 halfSize = area.size / 2f;
			topLeft.x -= halfSize.x;
			topLeft.y += halfSize.y;
			if (!this.IsPointFree(topLeft))
			{
				return false;
			}
			Vector2 bottomRight = area.center;
			bottomRight.x += halfSize.x;
			bottomRight.y -= halfSize.y;
			return this.IsPointFree(bottomRight);
		}

		public void AlignToRoom(Room other, Direction2 direction)
		{
			// Places this room so its door facing back toward other lands on other's door in the
			// given direction. Example: other is at (0,0) with a Right door offset of (10,3), and
			// this room's Left door offset is (0,3). This tilemap then moves to (10,0), and z is
			// taken from other.
			this.Tilemap.transform.position = other.Tilemap.transform.position + (Vector3)(other.GetDoor(direction).Offset - this.GetDoor(ExitPoint.Opposite(direction)).Offset);
		}

		public void AlignHorizontally(Room other, Direction2 direction)
		{
			Vector3 position = this.Tilemap.transform.position;
			// Only x changes, so this room keeps its own y and z.
			position.x = other.Tilemap.transform.position.x + other.GetDoor(direction).Offset.x - this.GetDoor(ExitPoint.Opposite(direction)).Offset.x;
			this.Tilemap.transform.position = position;
		}

		public void AlignVertically(Room other, Direction2 direction)
		{
			Vector3 position = this.Tilemap.transform.position;
			// Works like AlignHorizontally but on y; x and z are kept.
			position.y = other.Tilemap.transform.position.y + other.GetDoor(direction).Offset.y - this.GetDoor(ExitPoint.Opposite(direction)).Offset.y;
			this.Tilemap.transform.position = position;
		}

		public void AlignToExit(EdgeAnchor anchor, Direction2 direction)
		{
			// Top and Right add the anchor's BottomOffset, while Bottom and Left add its
			// TopOffset. In each case this room's opposite door offset is subtracted so that door
			// lands on the anchored point. Other directions leave the position unchanged.
			switch (direction)
			{
			case Direction2.Top:
				this.Tilemap.transform.position = anchor.TargetGroup.transform.position + (Vector3)(anchor.BottomOffset - this.GetDoor(ExitPoint.Opposite(direction)).Offset);
				break;
			case Direction2.Bottom:
				this.Tilemap.transform.position = anchor.TargetGroup.transform.position + (Vector3)(anchor.TopOffset - this.GetDoor(ExitPoint.Opposite(direction)).Offset);
				break;
			case Direction2.Left:
				this.Tilemap.transform.position = anchor.TargetGroup.transform.position + (Vector3)(anchor.TopOffset - this.GetDoor(ExitPoint.Opposite(direction)).Offset);
				break;
			case Direction2.Right:
				this.Tilemap.transform.position = anchor.TargetGroup.transform.position + (Vector3)(anchor.BottomOffset - this.GetDoor(ExitPoint.Opposite(direction)).Offset);
				break;
			}
		}

		public void MoveBottomLeftTo(Vector2 point)
		{
			// Moves the tilemap by the gap between point and the current bounds minimum. Because
			// the bounds are stored relative to the tilemap, WorldBounds.min equals point
			// afterwards. A minimum at (3,4) moved to (0,0) shifts the tilemap by (-3,-4), and z
			// is unchanged.
			this.Tilemap.transform.position += (Vector3)(point - this.WorldBounds.min);
		}

		public void SetLeftEdge(float left)
		{
			Vector3 position = this.Tilemap.transform.position;
			// Only x moves, using the same difference as MoveBottomLeftTo, so WorldBounds.xMin
			// becomes left.
			position.x += left - this.WorldBounds.min.x;
			this.Tilemap.transform.position = position;
		}

		public void SetBottomEdge(float bottom)
		{
			Vector3 position = this.Tilemap.transform.position;
			// Only y moves, so WorldBounds.yMin becomes bottom.
			position.y += bottom - this.WorldBounds.min.y;
			this.Tilemap.transform.position = position;
		}

		public void ShiftBy(Direction2 direction, float distance)
		{
			Vector3 position = this.Tilemap.transform.position;
			// Top and Right move along positive y and x. A negative distance moves the other way,
			// and any other direction leaves the position as it was.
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
			this.Tilemap.transform.position = position;
		}

		public MapCellType Kind = MapCellType.Normal;
		public string Label;

		public bool IsMapVisible = true;

		public ExitPoint TopDoor;

		public ExitPoint BottomDoor;

		public ExitPoint LeftDoor;

		public ExitPoint RightDoor;

		public TilemapGroup Tilemap;

		public bool IsLocked;

		/// <summary>
		/// Starts true, so units added before UnitsActive is ever set are active. AddUnit reads it,
		/// and only the UnitsActive setter changes it.
		/// </summary>
		private bool unitsActive = true;

		public string Description = "";

		public int UnitThreshold;

		public int EnemyCount = 2;

		public bool IsBlocked;

		public Point2D GridPosition;

		public float Weight;

		public bool IsRevealed;

		public bool IsHidden;

		public bool IsActivated;

		public int Depth;

		public BossController Boss;

		public string[] Names;

		private MapBounds layout;

		public SpacingRule Timer = SpacingRule.CreateOverlap(0f);

		/// <summary>
		/// Within this class the list changes only in AddUnit and RemoveUnit; Units hands out this
		/// same list typed as IEnumerable.
		/// </summary>
		private readonly List<UnitController> units = new List<UnitController>();

		/// <summary>
		/// Maps a spawn id to the positions added for it. A list is created on the first AddSpawn
		/// for each id.
		/// </summary>
		private readonly Dictionary<int, List<GridPosition>> spawns = new Dictionary<int, List<GridPosition>>();

		public IEnumerable<UnitController> Units
		{
			get
			{
				return this.units;
			}
		}


		public int UnitCount
		{
			get
			{
				return this.units.Count;
			}
		}

		public bool IsEntryAllowed()
		{
			return !this.IsBlocked;
		}

		public bool IsCleared()
		{
			// Cleared means the enemy count does not exceed the threshold and no units remain. A
			// list count is never negative, so <= 0 acts as == 0.
			return this.EnemyCount <= this.UnitThreshold && this.units.Count <= 0;
		}

		public bool CanUnlock()
		{
			// The count comparison is the reverse of IsCleared, so with no units exactly one of
			// the two is true. EnemyCount 2 with UnitThreshold 0 gives CanUnlock true and
			// IsCleared false, and while any unit remains both are false.
			return this.EnemyCount > this.UnitThreshold && this.units.Count == 0;
		}

		public void AddUnit(UnitController unit)
		{
			// The unit's GameObject is set to the room's current flag first, so units added while
			// the room is inactive start hidden.
			unit.gameObject.SetActive(this.unitsActive);
			this.units.Add(unit);
		}

		public bool RemoveUnit(UnitController unit)
		{
			// Returns false when the unit is not in the list, and leaves the unit's GameObject
			// active state as it is.
			return this.units.Remove(unit);
		}

        public List<GridPosition> GetSpawnList(int id)
        {
            List<GridPosition> list;
            // For an unknown id TryGetValue leaves list null, so callers get null rather than an
            // empty list. A found list is the room's own instance, so changes to it change the
            // room's spawns.
            this.spawns.TryGetValue(id, out list);
            return list;
        }

        public void AddSpawn(int id, GridPosition position)
		{
			List<GridPosition> list;
			// Repeated positions for an id are kept; nothing checks for duplicates.
			if (this.spawns.TryGetValue(id, out list))
			{
				list.Add(position);
				return;
			}
			list = new List<GridPosition>();
			list.Add(position);
			this.spawns.Add(id, list);
		}

        public Protal[] GetPortals(bool includeInactive = false)
        {
            // Searches the tilemap's GameObject and its children, skipping inactive ones unless
            // includeInactive is true.
            return this.Tilemap.GetComponentsInChildren<Protal>(includeInactive);
        }

        public Protal2[] GetSecondaryPortals(bool includeInactive = false)
        {
            return this.Tilemap.GetComponentsInChildren<Protal2>(includeInactive);
        }

		public Vector2 GetDoorPosition(Direction2 direction)
		{
			switch (direction)
			{
			case Direction2.Top:
				return (Vector2)this.Tilemap.transform.position + this.TopDoor.Offset;
			case Direction2.Bottom:
				return (Vector2)this.Tilemap.transform.position + this.BottomDoor.Offset;
			case Direction2.Left:
				return (Vector2)this.Tilemap.transform.position + this.LeftDoor.Offset;
			case Direction2.Right:
				return (Vector2)this.Tilemap.transform.position + this.RightDoor.Offset;
			}
			// Other directions fall back to the tilemap position itself, with z dropped by the
			// conversion to Vector2.
			return this.Tilemap.transform.position;
		}

		public static string AppendKindCode(string prefix, MapCellType kind)
		{
			// Builds a code by concatenating prefix with a number chosen per kind, so prefix A
			// with Trap gives A98. Normal and any kind not listed give null. A null prefix
			// concatenates as empty, giving just the number.
			switch (kind)
			{
			case MapCellType.Normal:
				return null;
			case MapCellType.Branch:
                return prefix + 90;
            case MapCellType.Destination:
				return prefix + 91;
			case MapCellType.Boss:
				// Boss rooms take their number from the current chapter's BossConfig entry at the
				// current stage index.
				ChapterConfig curChapterConfig = MapSystem.Instance2.GetCurChapterConfig(GameController.Instance.GameMode);
                return prefix + curChapterConfig.BossConfig[MapSystem.Instance2.StageIndex].RoomNo;
			case MapCellType.Chest:
                return prefix + 94;
			case MapCellType.Start:
                return prefix + 93;
			case MapCellType.Shop:
                return prefix + 93;
			case MapCellType.Gamble:
                return prefix + 93;
            case MapCellType.Upgrade:
                return prefix + 93;
            case MapCellType.Supply:
                return prefix + 93;
			case MapCellType.RepleceAbility:
                return prefix + 93;
            case MapCellType.SuperMarket:
                return prefix + 97;
            case MapCellType.Vault:
                return prefix + 93;
            case MapCellType.Hori_Pass:
                return prefix + 95;
            case MapCellType.Vert_Pass:
                return prefix + 96;
            case MapCellType.Health_Shop:
                return prefix + 93;
            case MapCellType.Mining:
                return prefix + 90;
            case MapCellType.OreChoose:
                return prefix + 93;
			case MapCellType.GunChoose:
                return prefix + 93;
            case MapCellType.GunUpgrade:
                return prefix + 93;
            case MapCellType.GunOrname:
                return prefix + 93;
			case MapCellType.GunNpc:
                return prefix + 93;
			case MapCellType.Sacrifices:
                return prefix + 93;
			case MapCellType.SacrificesNPC:
                return prefix + 93;
			case MapCellType.NormalNpc:
                return prefix + 93;
			case MapCellType.Coin:
                return prefix + 93;
			case MapCellType.Empty:
                return prefix + 93;
			case MapCellType.HitCoin:
                return prefix + 90;
			case MapCellType.GunCombine:
                return prefix + 93;
			case MapCellType.AngleNpc:
                return prefix + 93;
			case MapCellType.DevilNpc:
                return prefix + 93;
			case MapCellType.SumAbilityShop:
                return prefix + 93;
			case MapCellType.AlchemistNpc:
                return prefix + 93;
			case MapCellType.Death:
                return prefix + 93;
			case MapCellType.Trap:
                return prefix + 98;
            case MapCellType.Tarot:
                return prefix + 100;
			case MapCellType.Ability:
                return prefix + 101;
			case MapCellType.CommonChoose:
                return prefix + 93;
			case MapCellType.HealOrCombineNPC:
                return prefix + 93;
			case MapCellType.WantedMan:
                return prefix + 94;
			case MapCellType.Ornaments:
                return prefix + 101;
			case MapCellType.Tarot2:
                return prefix + 100;
			case MapCellType.OABandit:
                return prefix + 93;
			case MapCellType.NewShop:
                return prefix + 93;
			case MapCellType.SmuggleTrader:
                return prefix + 93;
			case MapCellType.RecycleMan:
                return prefix + 93;
			case MapCellType.BlackDoctor:
                return prefix + 93;
			case MapCellType.GambleManNPC:
                return prefix + 93;
			case MapCellType.RepleceOrnamentNPC:
                return prefix + 93;
			}
			return null;
		}

		public static bool IsRandomKind(MapCellType kind)
		{
			// Every kind except these six counts as random.
			return kind != MapCellType.Normal && kind != MapCellType.Branch && kind != MapCellType.Destination && kind != MapCellType.Boss && kind != MapCellType.Hori_Pass && kind != MapCellType.Vert_Pass;
		}

		public static string GetKindDisplayName(MapCellType kind)
		{
			switch (kind)
			{
			case MapCellType.Normal:
				return "普通打怪房";
			case MapCellType.Branch:
				return "岔路";
			case MapCellType.Destination:
				return "终点选择房";
			case MapCellType.Boss:
				return "boss房";
			case MapCellType.Chest:
				return "宝箱房";
			case MapCellType.Start:
				return "起始房";
			case MapCellType.Shop:
				return "商店";
			case MapCellType.Gamble:
				return "赌博房";
			case MapCellType.Upgrade:
				return "升枪房";
			case MapCellType.Supply:
				return "补给房";
			case MapCellType.RepleceAbility:
				return "换技能房";
			case MapCellType.SuperMarket:
				return "大商店房";
			case MapCellType.Vault:
				return "宝藏房";
			case MapCellType.Hori_Pass:
				return "水平初始房";
			case MapCellType.Vert_Pass:
				return "竖直初始房";
			case MapCellType.Health_Shop:
				return "卖血和弹药房";
			case MapCellType.Mining:
				return "挖矿房";
			case MapCellType.Sacrifices:
				return "献祭房";
			case MapCellType.SacrificesNPC:
				return "献祭npc房";
			case MapCellType.OreChoose:
				return "挖矿路选择房";
			case MapCellType.GunChoose:
				return "换枪路换枪房";
			case MapCellType.GunUpgrade:
				return "升枪打孔房";
			case MapCellType.GunOrname:
				return "换装饰物房";
			case MapCellType.GunNpc:
				return "换枪NPC房间";
			case MapCellType.NormalNpc:
				return "主路npc房";
			case MapCellType.Coin:
				return "金币房";
			case MapCellType.Empty:
				return "空房间";
			case MapCellType.HitCoin:
				return "打钱房";
			case MapCellType.GunCombine:
				return "合枪房";
			case MapCellType.AngleNpc:
				return "天使房";
			case MapCellType.DevilNpc:
				return "恶魔房";
			case MapCellType.SumAbilityShop:
				return "召唤路技能商店";
			case MapCellType.Death:
				return "死神房";
			case MapCellType.AlchemistNpc:
				return "老头房";
			case MapCellType.Trap:
				return "陷阱房";
			case MapCellType.Tarot:
				return "塔罗牌房";
			case MapCellType.Ability:
				return "零件房";
			case MapCellType.CommonChoose:
				return "二选一选择房";
			case MapCellType.HealOrCombineNPC:
				return "回血或合成零件npc房";
			case MapCellType.WantedMan:
				return "通缉房";
			case MapCellType.Ornaments:
				return "装饰品三选一房";
			case MapCellType.Tarot2:
				return "塔罗牌二选一房";
			case MapCellType.OABandit:
				return "老虎机房";
			case MapCellType.NewShop:
				return "新商店房";
			case MapCellType.SmuggleTrader:
				return "走私商人房";
			case MapCellType.RecycleMan:
				return "回收商人房";
			case MapCellType.BlackDoctor:
				return "黑医房";
			case MapCellType.GambleManNPC:
				return "小丑房";
			case MapCellType.RepleceOrnamentNPC:
				return "洗练npc房";
			// Kinds without a listed name fall back to the enum member name.
			default:
				return kind.ToString();
			}
		}
	}
}
