/*
 * One-time healer. Setting Tier picks a price from the item price config for the current chapter
 * and region, plus a heal amount. Entering range shows either the offer or a notice that it was
 * already bought, and picking up charges the player's gold and heals once. Tier must be set before
 * a player interacts, because price and heal are computed only in its setter. IsPurchased reads
 * and writes the same flag that blocks repeat purchases.
 */
using BehaviorDesigner.Runtime;
using DG.Tweening;
using Rebellion;
using UnityEngine;

namespace Rebellion
{
    public class HealthNPC : MonoBehaviour
    {
        public bool IsPurchased
        {
            get
            {
                return hasTalked_;
            }
            set
            {
                hasTalked_ = value;
            }
        }
        public int Tier
        {
            get
            {
                return idx_;
            }
            set
            {
                idx_ = value;
                Chapter chapter = new Chapter(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex);

                // Tier 0 uses price slot 0 and heal 2, tier 1 uses slot 2 and heal 3, and any
                // other value uses slot 1 and heal 4, so slots are not in tier order.
                switch (idx_)
                {
                    case 0:
                        amount_ = ConfigManager.Instance.ItemPrices.GetIndexedPrice(chapter, 0);
                        heal_ = 2;
                        break;
                    case 1:
                        amount_ = ConfigManager.Instance.ItemPrices.GetIndexedPrice(chapter, 2);
                        heal_ = 3;
                        break;
                    default:
                        amount_ = ConfigManager.Instance.ItemPrices.GetIndexedPrice(chapter, 1);
                        heal_ = 4;
                        break;
                }
            }
        }
        bool hasTalked_;
        int idx_;
        int amount_;
        int heal_;
        void Awake()
        {
            // The Pickable may sit on a child object, not only on this one.
            Pickable pickable = GetComponentInChildren<Pickable>();
            pickable.PickedUpEvent += OnPickUp;
            pickable.EnterRangeEvent += OnEnterRange;
        }

        private void OnEnterRange(UnitController c)
        {
            if (hasTalked_)
            {
                Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("你已经买过了", transform.position + new Vector3(0, 1.36f), 0.85f);
            }
            else
            {
                Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide(string.Format("给{0}金币回{1}血", amount_, heal_), transform.position + new Vector3(0, 1.36f), 0.85f);

            }
        }

        public void OnPickUp(UnitController player)
        {
            if (hasTalked_) return;
            GoldCmp gold = player.GetComponent<GoldCmp>();
            // A player holding exactly the price can buy; when short, gold is unchanged and the
            // NPC stays available.
            if (gold.CurrentGold() < amount_)
            {
                Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("我不和穷鬼做交易", transform.position + new Vector3(0, 1.36f), 0.85f);
            }
            else
            {
                HealthCmp health = player.GetComponent<HealthCmp>();
                // Gold is taken before healing, and the purchased flag is set only after both
                // succeed.
                gold.ConsumeGold(amount_);
                health.Heal(heal_, true);
                hasTalked_ = true;
            }
        }
    }
}
