using System.Linq;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>The gun-choice room's ability station (RepleceWeapon2Ability) on a roll that leaves a slot unrolled.</summary>
    [Collection("Engine")]
    public class AbilityStationRollTests : System.IDisposable
    {
        public void Dispose() => GameSceneSetup.End();

        /// <summary>With three abilities on the weapon, the roll of seed 8 leaves its middle row empty, and seed 6 rolls
        /// into slot 0 the ability slot 2 held: after OK each shown row's ability lands on its own slot and an unrolled
        /// slot keeps its ability.</summary>
        [Theory]
        [InlineData(8)]
        [InlineData(6)]
        public void AnUnrolledSlotKeepsItsAbilityAndTheRolledOnesLandOnTheirRows(int seed)
        {
            MapGenerationScene.Fresh();
            Room room = MapGenerationScene.RouteRoom(1, MapCellType.GunChoose, Direction2.Bottom);
            var hero = GameController.Instance.HeroEntity.GetController();
            ExitPoint door = new[] { room.LeftDoor, room.TopDoor, room.BottomDoor, room.RightDoor }.First(d => d.TargetMapId >= 0);
            hero.GetComponent<Rigidbody2D>().position = door.WorldRect.center - (room.WorldBounds.center - door.WorldRect.center).normalized * 2f;
            Engine.RunFrames(3);
            ItemSlotTests.WalkTo(hero, room.Tilemap.GetComponentsInChildren<GunChooseController>(true).Single(c => c.type == 1).transform.position);
            var weapons = hero.GetComponent<HeroWeaponCmp>();
            string[] old = { "fire", "damage_increase", "damage_increase_2" };
            for (int i = 0; i < 3; i++)
                weapons.AddWeaponAbility(old[i], 0, i);
            Random.InitState(seed);
            ItemSlotTests.Action();
            Transform window = Object.FindObjectOfType<RepleceWeapon2AbilityUI>().transform;
            window.Find("tip/btnOk").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            string[] rows = Enumerable.Range(0, 3).Select(i => window.Find("Items/AbilityItem" + i + "/AbilityName").GetComponent<UnityEngine.UI.Text>().text).ToArray();
            Engine.RunFrames(240);
            var abilities = weapons.GetWeapon(0).RandomAbilityDatas;
            Assert.Equal(Enumerable.Range(0, 3).Select(i => string.IsNullOrEmpty(rows[i]) ? old[i] : rows[i]),
                abilities.Select((a, i) => string.IsNullOrEmpty(rows[i]) ? a?.Key : LocalizationManager.Translate(a?.Key)));
        }
    }
}
