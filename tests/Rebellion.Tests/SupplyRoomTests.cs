using Rebellion.DropItem;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>route_1's supply room with its item table (SpawnRoomReward's other half lays three healers).</summary>
    [Collection("Engine")]
    public class SupplyRoomTests : System.IDisposable
    {
        public void Dispose() => GameSceneSetup.End();

        /// <summary>The hero, his pistol short of ammo, clears the room before the supply room, walks in and onto the
        /// table's ammo: it is taken and his ammo rises.</summary>
        [Fact]
        public void TheSupplyTablesAmmoIsTakenByWalkingOntoIt()
        {
            MapGenerationScene.Fresh();
            Room room = MapGenerationScene.RouteRoom(1, MapCellType.Supply, Direction2.Bottom, r => r.Tilemap.GetComponentInChildren<ItemTableController>(true) != null);
            var hero = MapGenerationScene.WalkToStart();
            var pistol = (Item.GunItem)hero.GetComponent<HeroWeaponCmp>().GetWeapon(0);
            pistol.Ammo = 5;
            var rooms = MapSystem.Instance2.Maps.RoomConfigs;
            MetaWindowTests.Clear(rooms[rooms.IndexOf(room) - 1]);

            var table = room.Tilemap.GetComponentInChildren<ItemTableController>(true);
            Assert.Equal(Item.ItemKind.Ammo, table.PlacedItem.GetComponent<DropItemCmp>().Item.ItemType);
            ItemSlotTests.WalkTo(hero, table.transform.position + new Vector3(-3f, 0f));
            int ammo = pistol.Ammo;
            ItemSlotTests.WalkTo(hero, table.PlacedItem.transform.position);
            Assert.True(Engine.RunUntil(() => pistol.Ammo > ammo && !table.PlacedItem.activeInHierarchy, 120));
        }
    }
}
