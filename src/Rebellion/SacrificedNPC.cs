/*
 * Sells a random summon or melee ability to whoever picks this object up, at a gold price set by
 * the current chapter, region and the ability's quality. Each pickup draws one ability, then
 * either charges the picker and drops the ability at this position, or pops a short auto-hiding
 * dialog above it when gold is short.
 */
using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// 祭祀用NPC
    /// </summary>
    [RequireComponent(typeof(Pickable))]
    public class SacrificedNPC : MonoBehaviour
    {
        int m_UseCount = 0;

        // Use this for initialization
        void Awake()
        {
            this.GetComponent<Pickable>().PickedUpEvent += this.OnPickedUp;
        }

        void OnPickedUp(UnitController picker)
        {
            // The counter grows on every pickup, paid or not, so only the first two pickups
            // (counts 0 and 1) do anything.
            if(m_UseCount > 1)
            {
                return;
            }

            
			var abilityPool = Singleton<RandomItemAbilityPool>.Instance;
            
			var abilities = abilityPool.DrawAbilities(1, new string[] { "summon", "melee" });

            if (null != abilities)
            {
                
				var mapSystem = MapSystem.Instance2;
                var chapter = new Chapter(mapSystem.ChapterIndex, mapSystem.RegionIndex);
                
				var tableId = ConfigManager.Instance.GetRandomItemAbilityId(abilities[0].Key);
                
				var abilityData = ConfigManager.Instance.GetRandomItemAbilityData(tableId);
				// The price depends on the ability's quality, read from its table data through the
				// table id of its key.
				var price = ConfigManager.Instance.ItemPrices.GetRandomQualityPrice(chapter, (ItemQuality)abilityData.Quality);
                var gold = picker.GetComponent<GoldCmp>();

                
				if (price <= gold.CurrentGold())
                {
                    gold.ConsumeGold(price);

                    
					var dropManager = MapSystem.Instance2.DropItemManager;
                    dropManager.DropAbility(this.transform.position, tableId);
                }
                else
                {
                    var dialogManager = Singleton<DialogManager>.Instance;
                    var dialogBox = dialogManager.Find<GameDialogBoxUI>();
                    dialogBox.PopDialogAutoHide("钱不够", this.transform.position + new Vector3(0, 1.36f), 0.85f);
                }
            }

            m_UseCount++;
        }
    }
}
