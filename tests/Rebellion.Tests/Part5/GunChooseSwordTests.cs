using System.Linq;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// route_1's gun-choice room with a sword in hand: the weapon station wants another weapon of the sword's kind.
    /// </summary>
    [Collection("Engine")]
    public class GunChooseSwordTests : System.IDisposable
    {
        public void Dispose() => GameSceneSetup.End();

        /// <summary>The hero takes sword 12000 (level 3, one slot) from the floor, walks into the room to the weapon
        /// station, Action, OK: he holds the other sword at that level, quality and slot count, and the window is gone.</summary>
        [Fact]
        public void TheWeaponStationSwapsASwordForTheOtherSword()
        {
            MapGenerationScene.Fresh();
            Room room = MapGenerationScene.RouteRoom(1, MapCellType.GunChoose, Direction2.Bottom);
            var hero = GameController.Instance.HeroEntity.GetController();
            var weapons = hero.GetComponent<HeroWeaponCmp>();
            MapSystem.Instance2.DropItemManager.DropWeapon(12000, 3, 1, hero.transform.position + new Vector3(-3f, 0f));
            var drop = MapSystem.Instance2.DropItemManager.DropRoot.GetComponentsInChildren<Rebellion.DropItem.DropItemCmp>().Single(d => d.Item.Id == 12000);
            Assert.True(Engine.RunUntil(() => drop.GetComponentInChildren<Collider2D>().enabled, 120));
            ItemSlotTests.WalkTo(hero, drop.transform.position);
            ItemSlotTests.Action();
            var sword = weapons.GetWeapon(0);
            Assert.Equal(12000, sword.Id);

            ExitPoint door = new[] { room.LeftDoor, room.TopDoor, room.BottomDoor, room.RightDoor }.First(d => d.TargetMapId >= 0);
            hero.GetComponent<Rigidbody2D>().position = door.WorldRect.center - (room.WorldBounds.center - door.WorldRect.center).normalized * 2f;
            Engine.RunFrames(3);
            ItemSlotTests.WalkTo(hero, room.Tilemap.GetComponentsInChildren<GunChooseController>(true).Single(c => c.type == 0).transform.position);
            ItemSlotTests.Action();
            Object.FindObjectOfType<RepleceWeapon2UI>().transform.Find("OK").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Engine.Step();
            var swapped = weapons.GetWeapon(0);
            Assert.Equal((12001, 1, 3, sword.Quality, 1), (swapped.Id, swapped.WeaponData.Category, swapped.Level, swapped.Quality, swapped.SlotCount));
            Assert.Null(Object.FindObjectOfType<RepleceWeapon2UI>());
        }
    }
}
