/*
 * Runs a one-time trader that sells a random weapon for a fixed gold price. It reacts to the
 * Pickable component's range and pickup events, which it subscribes to in Awake. On purchase it
 * charges gold, rolls a weapon quality using weights chosen by chapter, and drops the weapon at
 * its own position. After that it only says it is sold out.
 */
using Rebellion;
using Rebellion.AssetBundles;
using UnityEngine;
using Utils;

namespace Rebellion
{
    public class SmuggleTrader : MonoBehaviour
    {
        public int Price = 40;
        /// <summary>
        /// Set after the first sale; the trader never restocks.
        /// </summary>
        bool soldOut_ = false;
        private void Awake()
        {
            var pickable = GetComponent<Pickable>();
            pickable.EnterRangeEvent += OnTriggerEnterTrader;
            pickable.ExitRangeEvent += OnTriggerExitTrader;
            pickable.PickedUpEvent += OnPickUp;
        }

        void OnTriggerEnterTrader(UnitController unit)
        {
            Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialog(string.Format("{0}块金币买不了吃亏，买不了上当啊！", Price), transform.position + Vector3.up, 0.85f);
        }

        void OnTriggerExitTrader(UnitController unit)
        {
            Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).HideDialog();
        }

        void OnPickUp(UnitController unit)
        {
            if (soldOut_)
            {
                Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialog("我的装备卖光了！", transform.position + Vector3.up, 0.85f);
                return;
            }
            var goldCmp = unit.GetComponent<GoldCmp>();
            // Gold equal to the price is enough to buy.
            if (goldCmp.CurrentGold() < Price)
            {
                Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialog("穷光蛋走开！", transform.position + Vector3.up, 0.85f);
                return;
            }
            goldCmp.ConsumeGold(Price);
            Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).HideDialog();
            // Weights are relative and each row sums to 100; later chapters move weight toward the
            // third, highest tier.
            float[] weights;
            switch (MapSystem.Instance2.ChapterIndex)
            {
                case 1:
                    weights = new float[] { 55f, 40f, 5f };
                    break;
                case 2:
                    weights = new float[] { 50f, 40f, 10f };
                    break;
                case 3:
                    weights = new float[] { 40f, 40f, 20f };
                    break;
                default:
                    weights = new float[] { 30f, 35f, 35f };
                    break;
            }
            // The weighted index runs from 0 to 2, so adding 1 maps it onto quality values 1 to 3.
            // For example, in chapter 1 the result is quality 1 with a 55% chance.
            ItemQuality rare = (ItemQuality)(RandomHelper.WeightedIndex(weights) + 1);
            var itemId = Singleton<NpcChoicePool>.Instance.GetRandomWeaponId(1, rare);
            MapSystem.Instance2.DropItemManager.DropWeapon(itemId, 1, 3, transform.position);
            soldOut_ = true;
        }
    }
}
