using System.Linq;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>The gun tables' tips say what the table's refusal means (languages/chs.json).</summary>
    [Collection("Engine")]
    public class GunTableTipTests : System.IDisposable
    {
        public void Dispose() => GameSceneSetup.End();

        /// <summary>The hero walks in to route_1's combining table with nothing in his backpack and asks with Action: the
        /// table refuses and its tip says two weapons are wanted.</summary>
        [Fact]
        public void TheCombineTableWithAnEmptyBackpackAsksForTwoWeapons()
        {
            MapGenerationScene.Fresh();
            Room room = MapGenerationScene.RouteRoom(1, MapCellType.GunCombine, Direction2.Bottom);
            var hero = GameController.Instance.HeroEntity.GetController();
            ExitPoint door = new[] { room.LeftDoor, room.TopDoor, room.BottomDoor, room.RightDoor }.First(d => d.TargetMapId >= 0);
            hero.GetComponent<Rigidbody2D>().position = door.WorldRect.center - (room.WorldBounds.center - door.WorldRect.center).normalized * 2f;
            Engine.RunFrames(3);
            ItemSlotTests.WalkTo(hero, room.Tilemap.GetComponentInChildren<GunCombineController>(true).transform.position);
            ItemSlotTests.Action();
            Assert.Null(Object.FindObjectOfType<Popup>());
            var tip = Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).transform.Find("Panel/Text");
            Assert.Equal("合成需要两把武器", tip.GetComponent<UnityEngine.UI.Text>().text);
        }
    }
}
