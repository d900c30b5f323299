/*
 * Builds a door on one side of a room on the map grid and then plays its open, close and block
 * animations. CreateDoor works out which grid cells the door spans, spawns a row or column of door
 * prefabs with Spine animations, places edge pieces, resizes the two masks and records the door's
 * world bounds. It fills the door, shadow and block animation lists, and the three state methods
 * read them. Each state method plays a sound, starts the clips, updates isOpen, raises
 * StateChanged and returns a promise for the door clips. CreateDoor must run first, or the state
 * methods have nothing to animate.
 */
using System;
using System.Collections.Generic;
using Promises;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Rendering;

namespace Rebellion
{
	public class DoorController : MonoBehaviour
	{
		private const string OpenAnimationName = "animation";

		private const string CloseAnimationName = "animation2";

		private const string AnimationName3 = "animation3";

		private const string AnimationName4 = "animation4";

		public GameObject VertDoorPrefabs;

		public GameObject HoriDoorPrefabs;

		public GameObject Mask;

		public GameObject ShadowMask;

		/// <summary>
		/// Each spawned prefab adds one entry to each of the three lists in the same loop step, so
		/// the same index refers to the same prefab in all three.
		/// </summary>
		private List<SkeletonAnimation> doorAnimations = new List<SkeletonAnimation>();

		private List<SkeletonAnimation> shadowAnimations = new List<SkeletonAnimation>();

		private List<SkeletonAnimation> blockAnimations = new List<SkeletonAnimation>();

		private const int ReservedValue = 1;

		private Orientation orientation;

		private Direction2 doorSide;

		private bool isOpen;

		/// <summary>
		/// World-space rectangle from the bottom-left corner of the first door cell to the
		/// top-right corner of the last one.
		/// </summary>
		private Rect bounds;

		/// <summary>
		/// Raised after isOpen is updated: true from OpenTheDoor, false from CloseTheDoor and
		/// BlockTheDoor.
		/// </summary>
		public event Action<bool> StateChanged;

		public Orientation Orientation
		{
			get
			{
				return orientation;
			}
		}

		public Direction2 Side
		{
			get
			{
				return doorSide;
			}
		}

		public bool IsOpen
		{
			get
			{
				return isOpen;
			}
		}

		public Rect Bounds
		{
			get
			{
				return bounds;
			}
		}

		/// <summary>
		/// Mask and ShadowMask are kept because CreateDoor moves and rescales them rather than
		/// spawning new ones; every other child, from any earlier CreateDoor call, is destroyed.
		/// </summary>
		private void ClearDoor()
		{
			doorAnimations.Clear();
			shadowAnimations.Clear();
			blockAnimations.Clear();
			for (int childIndex = base.transform.childCount - 1; childIndex > -1; childIndex--)
			{
				GameObject child = base.transform.GetChild(childIndex).gameObject;
				if (!(child == Mask) && !(child == ShadowMask))
				{
					UnityEngine.Object.Destroy(child);
				}
			}
		}

		/// <summary>
		/// Registers this controller on the room's exit for the given side and takes the door's
		/// length in cells from the current chapter region's link width or height.
		/// </summary>
		public void CreateDoor(Room room, Direction2 side, GameObject edgePrefab, float edgeScale)
		{
			doorSide = side;
			MapSystem mapSystem = MapSystem.Instance2;
			MapLayout maps = mapSystem.Maps;
			ExitPoint exitPoint = room.GetDoor(side);
			RegionDef region = mapSystem.GetChapter_Region(mapSystem.ChapterIndex, GameController.Instance.GameMode);
			int linkWidth = region.LinkWidth;
			int linkHeight = region.LinkHeight;
			ClearDoor();
			exitPoint.Door = this;
			GridRect exitRect = maps.Grid.ToCellRegion(exitPoint.WorldRect);
			GridRect doorRect;
			int center;
			switch (side)
			{
			case Direction2.Bottom:
				orientation = Orientation.horizontal;
				// Integer division centres the span on the exit. For example, MinX 10, MaxX 17 and
				// linkWidth 4 give center 13 and cells 12 to 15. An odd linkWidth of 5 gives the
				// same 12 to 15, so an odd width yields one cell fewer.
				center = (exitRect.MinX + exitRect.MaxX) / 2;
				doorRect.MinX = center - linkWidth / 2 + 1;
				doorRect.MaxX = center + linkWidth / 2;
				// A bottom door sits on the exit's lowest row, while the default case, reached by
				// every other side value, uses its highest row.
				doorRect.MaxY = (doorRect.MinY = exitRect.MinY);
				break;
			case Direction2.Left:
				orientation = Orientation.vertical;
				center = (exitRect.MinY + exitRect.MaxY) / 2;
				doorRect.MaxX = (doorRect.MinX = exitRect.MinX);
				doorRect.MinY = center - linkHeight / 2 + 1;
				doorRect.MaxY = center + linkHeight / 2;
				break;
			case Direction2.Right:
				orientation = Orientation.vertical;
				center = (exitRect.MinY + exitRect.MaxY) / 2;
				doorRect.MaxX = (doorRect.MinX = exitRect.MaxX);
				doorRect.MinY = center - linkHeight / 2 + 1;
				doorRect.MaxY = center + linkHeight / 2;
				break;
			default:
				orientation = Orientation.horizontal;
				center = (exitRect.MinX + exitRect.MaxX) / 2;
				doorRect.MinX = center - linkWidth / 2 + 1;
				doorRect.MaxX = center + linkWidth / 2;
				doorRect.MaxY = (doorRect.MinY = exitRect.MaxY);
				break;
			}
			// The fractional arguments pick a point inside each corner cell, so these four points
			// are the outer corners of the door's cell span.
			Vector2 bottomLeft = maps.Grid.ToWorldWithinCell(doorRect.MinX, doorRect.MinY, 0f, 0f);
			Vector2 bottomRight = maps.Grid.ToWorldWithinCell(doorRect.MaxX, doorRect.MinY, 1f, 0f);
			Vector2 topLeft = maps.Grid.ToWorldWithinCell(doorRect.MinX, doorRect.MaxY, 0f, 1f);
			Vector2 topRight = maps.Grid.ToWorldWithinCell(doorRect.MaxX, doorRect.MaxY, 1f, 1f);
			bounds = new Rect(bottomLeft, topRight - bottomLeft);
			switch (orientation)
			{
			case Orientation.horizontal:
				// One prefab covers two cells. With cells 12 to 15, i takes 12 and 14, each prefab
				// sits on the right edge of its first cell, and the single row MinY gives two
				// prefabs.
				for (int i = doorRect.MinX; i < doorRect.MaxX; i += 2)
				{
					for (int j = doorRect.MinY; j < doorRect.MaxY + 1; j++)
					{
						GameObject doorObject = UnityEngine.Object.Instantiate(HoriDoorPrefabs);
						doorObject.transform.position = maps.Grid.ToWorldWithinCell(i, j, 1f, 0f);
						doorObject.transform.parent = base.transform;
						Transform doorTransform = doorObject.transform.Find("Door");
						doorAnimations.Add(doorTransform.GetComponent<SkeletonAnimation>());
						shadowAnimations.Add(doorObject.transform.Find("Shadow").GetComponent<SkeletonAnimation>());
						// The side decides which block child is recorded, and BlockTheDoor later
						// animates that child.
						if (side == Direction2.Bottom)
						{
							blockAnimations.Add(doorObject.transform.Find("Block1").GetComponent<SkeletonAnimation>());
						}
						else
						{
							blockAnimations.Add(doorObject.transform.Find("Block2").GetComponent<SkeletonAnimation>());
						}
					}
				}
				// Both masks are centred on the midpoint of the door's bottom edge. The Mask is
				// 1.3 times the door width and three cells tall. The ShadowMask has the exact
				// width and a negative one-cell height, which flips it downward.
				ShadowMask.transform.position = (Mask.transform.position = (Vector3)((bottomLeft + bottomRight) / 2f));
				Mask.transform.localScale = new Vector2((bottomRight.x - bottomLeft.x) * 1.3f, maps.Grid.CellSize.y * 3f);
				ShadowMask.transform.localScale = new Vector2(bottomRight.x - bottomLeft.x, 0f - maps.Grid.CellSize.y);
				// An edge piece goes at each end of the span, one row above the door row for a
				// bottom door and one row below it otherwise.
				if (side == Direction2.Bottom)
				{
					GameObject startEdge = UnityEngine.Object.Instantiate(edgePrefab);
					startEdge.transform.localScale = new Vector2(edgeScale, edgeScale);
					startEdge.transform.position = maps.Grid.ToWorldWithinCell(doorRect.MinX, doorRect.MinY + 1, 0.5f, 0f);
					startEdge.transform.parent = base.transform;
					GameObject endEdge = UnityEngine.Object.Instantiate(edgePrefab);
					endEdge.transform.localScale = new Vector2(edgeScale, edgeScale);
					endEdge.transform.position = maps.Grid.ToWorldWithinCell(doorRect.MaxX, doorRect.MinY + 1, 0.5f, 0f);
					endEdge.transform.parent = base.transform;
				}
				else
				{
					GameObject startEdge = UnityEngine.Object.Instantiate(edgePrefab);
					startEdge.transform.localScale = new Vector2(edgeScale, edgeScale);
					startEdge.transform.position = maps.Grid.ToWorldWithinCell(doorRect.MinX, doorRect.MaxY - 1, 0.5f, 0f);
					startEdge.transform.parent = base.transform;
					GameObject endEdge = UnityEngine.Object.Instantiate(edgePrefab);
					endEdge.transform.localScale = new Vector2(edgeScale, edgeScale);
					endEdge.transform.position = maps.Grid.ToWorldWithinCell(doorRect.MaxX, doorRect.MaxY - 1, 0.5f, 0f);
					endEdge.transform.parent = base.transform;
				}
				break;
			case Orientation.vertical:
				// Steps two cells at a time up the column, with one prefab per step placed at the
				// horizontal middle of the bottom of cell k.
				for (int k = doorRect.MinY; k < doorRect.MaxY; k += 2)
				{
					for (int l = doorRect.MinX; l < doorRect.MaxX + 1; l++)
					{
						GameObject doorObject = UnityEngine.Object.Instantiate(VertDoorPrefabs);
						doorObject.transform.position = maps.Grid.ToWorldWithinCell(l, k, 0.5f, 0f);
						doorObject.transform.parent = base.transform;
						Transform doorTransform = doorObject.transform.Find("Door");
						doorAnimations.Add(doorTransform.GetComponent<SkeletonAnimation>());
						shadowAnimations.Add(doorObject.transform.Find("Shadow").GetComponent<SkeletonAnimation>());
						if (side == Direction2.Left)
						{
							blockAnimations.Add(doorObject.transform.Find("Block1").GetComponent<SkeletonAnimation>());
						}
						else
						{
							blockAnimations.Add(doorObject.transform.Find("Block2").GetComponent<SkeletonAnimation>());
						}
					}
				}
				ShadowMask.transform.position = (Mask.transform.position = (Vector3)((bottomLeft + bottomRight) / 2f));
				// Here bottomRight minus bottomLeft is one cell wide. The heights add the door's
				// vertical span to three cells for the Mask and to one cell for the flipped
				// ShadowMask.
				Mask.transform.localScale = new Vector2((bottomRight.x - bottomLeft.x) * 1.3f, topLeft.y - bottomLeft.y + maps.Grid.CellSize.y * 3f);
				ShadowMask.transform.localScale = new Vector2(bottomRight.x - bottomLeft.x, 0f - (topLeft.y - bottomLeft.y + maps.Grid.CellSize.y));
				// The edge pieces sit one column to the right of the door for a left door and one
				// column to the left for a right door, at its bottom and top rows.
				if (side == Direction2.Left)
				{
					GameObject startEdge = UnityEngine.Object.Instantiate(edgePrefab);
					startEdge.transform.localScale = new Vector2(edgeScale, edgeScale);
					startEdge.transform.position = maps.Grid.ToWorldWithinCell(doorRect.MinX + 1, doorRect.MinY, 0.5f, 0f);
					startEdge.transform.parent = base.transform;
					GameObject endEdge = UnityEngine.Object.Instantiate(edgePrefab);
					endEdge.transform.localScale = new Vector2(edgeScale, edgeScale);
					endEdge.transform.position = maps.Grid.ToWorldWithinCell(doorRect.MinX + 1, doorRect.MaxY, 0.5f, 0f);
					endEdge.transform.parent = base.transform;
				}
				else
				{
					GameObject startEdge = UnityEngine.Object.Instantiate(edgePrefab);
					startEdge.transform.localScale = new Vector2(edgeScale, edgeScale);
					startEdge.transform.position = maps.Grid.ToWorldWithinCell(doorRect.MaxX - 1, doorRect.MinY, 0.5f, 0f);
					startEdge.transform.parent = base.transform;
					GameObject endEdge = UnityEngine.Object.Instantiate(edgePrefab);
					endEdge.transform.localScale = new Vector2(edgeScale, edgeScale);
					endEdge.transform.position = maps.Grid.ToWorldWithinCell(doorRect.MaxX - 1, doorRect.MaxY, 0.5f, 0f);
					endEdge.transform.parent = base.transform;
				}
				break;
			}
			int groundLayer = SortingLayers.GroundLayerId;
			foreach (SkeletonAnimation item in doorAnimations)
			{
				// The handler fires for every completed entry and acts only on the open clip. Only
				// once opening finishes is the collider disabled, any BulletObject child hidden
				// and the piece dropped to the ground sorting layer.
				item.state.Complete += delegate(TrackEntry trackEntry)
				{
					if (trackEntry.Animation.Name == "animation")
					{
						item.GetComponent<BoxCollider2D>().enabled = false;
						Transform bulletObject = item.transform.Find("BulletObject");
						if ((bool)bulletObject)
						{
							bulletObject.gameObject.SetActive(false);
						}
						item.transform.GetComponent<SortingGroup>().sortingLayerID = groundLayer;
					}
				};
			}
			// The masks start on the ground layer. CloseTheDoor and BlockTheDoor move them to the
			// default layer.
			Mask.GetComponent<Renderer>().sortingLayerID = groundLayer;
			ShadowMask.GetComponent<Renderer>().sortingLayerID = groundLayer;
		}

		/// <summary>
		/// isOpen and StateChanged change right away, not when the clips finish. The returned
		/// promise waits only on the door clips, not on the shadow clips or the cleared blocks.
		/// </summary>
		public IPromise2 OpenTheDoor()
		{
			Singleton<SoundManager>.Instance.PlayThrottled(9039, base.transform.position, false);
			Promise[] promises = new Promise[doorAnimations.Count];
			for (int i = 0; i < doorAnimations.Count; i++)
			{
				SkeletonAnimation skeletonAnimation = doorAnimations[i];
				Promise promise = (promises[i] = new Promise());
				// This per-entry handler only resolves this piece's promise. The state-level
				// handler added in CreateDoor does the collider and layer changes when the same
				// clip completes.
				skeletonAnimation.state.SetAnimation(0, "animation", false).Complete += delegate(TrackEntry trackEntry)
				{
					promise.Resolve();
				};
			}
			for (int j = 0; j < shadowAnimations.Count; j++)
			{
				shadowAnimations[j].state.SetAnimation(0, "animation", false);
			}
			for (int k = 0; k < blockAnimations.Count; k++)
			{
				// A zero mix duration removes any block animation at once, so blocks shown by
				// BlockTheDoor vanish when the door opens.
				blockAnimations[k].state.SetEmptyAnimation(0, 0f);
			}
			isOpen = true;
			if (this.StateChanged != null)
			{
				this.StateChanged(true);
			}
			return Promise.All(promises);
		}

		/// <summary>
		/// Unlike opening, the collider, the BulletObject child and the default sorting layer come
		/// back at the start of the close clip, so the door blocks before its animation ends.
		/// </summary>
		public IPromise2 CloseTheDoor()
		{
			Singleton<SoundManager>.Instance.PlayThrottled(9038, base.transform.position, false);
			int defaultLayer = SortingLayers.DefaultLayerId;
			Promise[] promises = new Promise[doorAnimations.Count];
			for (int i = 0; i < doorAnimations.Count; i++)
			{
				SkeletonAnimation skeletonAnimation = doorAnimations[i];
				Promise promise = (promises[i] = new Promise());
				skeletonAnimation.state.SetAnimation(0, "animation2", false).Complete += delegate(TrackEntry trackEntry)
				{
					Debug.Log("animation2");
					promise.Resolve();
				};
				skeletonAnimation.GetComponent<BoxCollider2D>().enabled = true;
				Transform transform = skeletonAnimation.transform.Find("BulletObject");
				if ((bool)transform)
				{
					transform.gameObject.SetActive(true);
				}
				skeletonAnimation.transform.GetComponent<SortingGroup>().sortingLayerID = defaultLayer;
			}
			for (int j = 0; j < shadowAnimations.Count; j++)
			{
				shadowAnimations[j].state.SetAnimation(0, "animation2", false);
			}
			Mask.GetComponent<Renderer>().sortingLayerID = defaultLayer;
			ShadowMask.GetComponent<Renderer>().sortingLayerID = defaultLayer;
			isOpen = false;
			if (this.StateChanged != null)
			{
				this.StateChanged(false);
			}
			return Promise.All(promises);
		}

		/// <summary>
		/// Does everything CloseTheDoor does and also plays the block clips. Its promise still
		/// covers only the door clips.
		/// </summary>
		public IPromise2 BlockTheDoor()
		{
			Singleton<SoundManager>.Instance.PlayThrottled(9038, base.transform.position, false);
			int defaultLayer = SortingLayers.DefaultLayerId;
			Promise[] promises = new Promise[doorAnimations.Count];
			for (int i = 0; i < doorAnimations.Count; i++)
			{
				SkeletonAnimation skeletonAnimation = doorAnimations[i];
				Promise promise = (promises[i] = new Promise());
				skeletonAnimation.state.SetAnimation(0, "animation2", false).Complete += delegate(TrackEntry trackEntry)
				{
					promise.Resolve();
				};
				skeletonAnimation.GetComponent<BoxCollider2D>().enabled = true;
				Transform transform = skeletonAnimation.transform.Find("BulletObject");
				if ((bool)transform)
				{
					transform.gameObject.SetActive(true);
				}
				skeletonAnimation.transform.GetComponent<SortingGroup>().sortingLayerID = defaultLayer;
			}
			for (int j = 0; j < shadowAnimations.Count; j++)
			{
				shadowAnimations[j].state.SetAnimation(0, "animation2", false);
			}
			// A vertical door skips its last block entry, which belongs to the topmost prefab
			// because the spawn loop runs upward. With three vertical prefabs, blocks 0 and 1
			// animate and block 2 does not. An empty list gives -1, and the loop does not run.
			int animatedBlockCount = ((orientation == Orientation.horizontal) ? blockAnimations.Count : (blockAnimations.Count - 1));
			for (int k = 0; k < animatedBlockCount; k++)
			{
				blockAnimations[k].state.SetAnimation(0, "animation", false);
			}
			Mask.GetComponent<Renderer>().sortingLayerID = defaultLayer;
			ShadowMask.GetComponent<Renderer>().sortingLayerID = defaultLayer;
			isOpen = false;
			if (this.StateChanged != null)
			{
				this.StateChanged(false);
			}
			// Promise.All joins the one promise made for each door piece.
			return Promise.All(promises);
		}
	}
}
