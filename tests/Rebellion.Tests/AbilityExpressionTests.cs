using KVLib;
using Rebellion.Abilities;
using Rebellion.Item;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// An item's ability reads its AbilitySpecial values: one holding "$ITEM_LEVEL" goes through
    /// the expression parser with the item's level, a plain one is parsed as it stands.
    /// </summary>
    [Collection("Engine")]
    public class AbilityExpressionTests
    {
        [Fact]
        public void AnItemAbilityComputesItsLevelExpressionAndReadsPlainValuesAsTheyAre()
        {
            BattleScene.Fresh();
            var creep = BattleScene.SpawnCreep(Vector3.zero);
            var data = KVParser.KV1.Parse(
                "\"orb\"\n{\n\t\"AbilityBehavior\"\t\"BEHAVIOR_PASSIVE\"\n\t\"AbilitySpecial\"\n\t{\n" +
                "\t\t\"damage\"\t\"$ITEM_LEVEL*10+5\"\n\t\t\"radius\"\t\"12\"\n\t}\n}\n");
            var item = new Item.Item(new OrnamentData { Id = 5, Type = (int)ItemKind.Ornament }, 3, ItemQuality.white);
            item.AddIntrinsicAbilityData(data);

            creep.GetComponent<AbilityCmp>().AddItemAbility(item, false);
            var orb = creep.GetComponent<AbilityCmp>().GetAbilityByName("orb");
            Assert.Same(item, orb.AbilityItem);

            // No spaces: a space splits a special value into one entry per chapter.
            int damage = 0;
            Assert.True(orb.TryGetSpecialInt("damage", ref damage));
            Assert.Equal(35, damage);
            float damageF = 0;
            Assert.True(orb.TryGetSpecialFloat("damage", ref damageF));
            Assert.Equal(35f, damageF);
            int radius = 0;
            Assert.True(orb.TryGetSpecialInt("radius", ref radius));
            Assert.Equal(12, radius);
        }
    }
}
