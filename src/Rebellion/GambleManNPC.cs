/*
 * Runs a capped coin-gambling encounter with an NPC, driven by two events from a child Pickable.
 * Entering range plays a Spine animation and shows a greeting picked from how many rounds have
 * been played and how they ended. Picking up opens a two-option CheckBox menu. Each option's
 * callback rolls Random.value, pays or charges the hero's GoldCmp, and bumps one of two counters.
 * Those counters and the gold recorded at the first round are the shared state: together they cap
 * play at _maxCount rounds and pick the closing line once the cap is hit.
 */
using UnityEngine;
using Spine.Unity;

namespace Rebellion
{
    public class GambleManNPC : MonoBehaviour
    {
        //输金币数1
        [SerializeField] private int _loseCoin1 = 30;
        //概率1
        [SerializeField] private float _prob1 = 0.7f;
        //赢金币数1
        [SerializeField] private int _getCoin1 = 60;
        //输金币数2
        [SerializeField] private int _loseCoin2 = 30;
        //概率2
        [SerializeField] private float _prob2 = 0.3f;
        //赢金币数2
        [SerializeField] private int _getCoin2 = 120;
        //最大赌博次数
        [SerializeField] private int _maxCount = 3;

        /// <summary>
        /// Indexed by PopDialog: 0 before any round, 3 between rounds, and 1, 2 or 4 once the cap
        /// is reached, depending on how the rounds split.
        /// </summary>
        private string[] _normalDialog = new string[]
        {
                "风尘仆仆的朋友，愿意选择一次自己的命运吗？",
                "为了我的生命安全，你还是先行离开吧！",
                "你走吧，不要让我再看见你！",
                "朋友你还要再赌一次吗?",
                "今天有点累了，下次再来吧！"
        };

        private Pickable _pick;
        private SkeletonAnimation _spineAnim;
        /// <summary>
        /// Incremented when a roll succeeds for the hero, in both bet callbacks.
        /// </summary>
        private int _loseCount;
        /// <summary>
        /// Incremented when a roll fails and the stake is taken.
        /// </summary>
        private int _getCount;
        /// <summary>
        /// Hero's gold when the first round's menu opened; compared after the cap to choose a
        /// closing line.
        /// </summary>
        private int _startGold;
        private void Awake()
        {
            // Handlers are attached once here and never removed; if no Pickable exists among the
            // children, the lookup returns null and this line throws.
            this._pick = GetComponentInChildren<Pickable>();
            this._pick.PickedUpEvent += this.Test;
            this._pick.EnterRangeEvent += this.PopDialog;
            this._spineAnim = GetComponentInChildren<SkeletonAnimation>();
        }

        private void PopDialog(UnitController hero)
        {
            // Plays clip "2" once, then queues clip "1" to loop right after it with no delay.
            this._spineAnim.state.SetAnimation(0, "2", false);
            this._spineAnim.state.AddAnimation(0, "1", true, 0);
            var totalCount = this._loseCount + this._getCount;
            int index = 0;
            if (totalCount == 0)
            {
                index = 0;
            }
            else if (totalCount == this._maxCount)
            {
                // Example with _maxCount 3: three hero wins give _loseCount 3 and index 2, three
                // losses give index 1, and a 2/1 split gives index 4.
                if (this._loseCount == this._maxCount)
                {
                    index = 2;
                }
                else if (this._getCount == this._maxCount)
                {
                    index = 1;
                }
                else
                {
                    index = 4;
                }
            }
            else
            {
                index = 3;
            }
            Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide(this._normalDialog[index],
                     this.transform.position + new Vector3(0, 1.36f), 0.85f);
        }

        private void Test(UnitController hero)
        {
            var goldCmp = hero.GetComponent<GoldCmp>();
            var playerGold = goldCmp.CurrentGold();
            // Both flags are evaluated once when the menu opens, so the Enabled states do not
            // change while it is shown.
            var lose = goldCmp.CurrentGold() <= this._loseCoin1;
            var lose2 = goldCmp.CurrentGold() <= this._loseCoin2;
            // Only the first call of an encounter records the baseline gold.
            if (this._getCount + this._loseCount == 0)
            {
                this._startGold = playerGold;
            }
            // After the cap, a mixed result picks a line by comparing current gold to _startGold;
            // when they are equal, no line is shown.
            if (this._getCount + this._loseCount == this._maxCount)
            {
                if (this._getCount == this._maxCount)
                {
                    Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null)
                    .PopDialogAutoHide("为了我的生命安全，你还是先行离开吧！",
                        this.transform.position + new Vector3(0, 1.36f), 0.85f);
                }
                else if (this._loseCount == this._maxCount)
                {
                    Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null)
                    .PopDialogAutoHide("你走吧，不要让我再看见你！",
                        this.transform.position + new Vector3(0, 1.36f), 0.85f);
                }
                else if (playerGold < this._startGold)
                {
                    Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null)
                    .PopDialogAutoHide("很遗憾，小伙子，我这要关门了，你只能下次再来了！",
                        this.transform.position + new Vector3(0, 1.36f), 0.85f);
                }
                else if (playerGold > this._startGold)
                {
                    Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null)
                    .PopDialogAutoHide("小鬼，我的金币可不是那么好拿的，接下来小心点！",
                        this.transform.position + new Vector3(0, 1.36f), 0.85f);
                }
                return;
            }
            // Too poor for both options: show a refusal and open no menu.
            if (lose && lose2)
            {
                Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null)
                        .PopDialogAutoHide("不要打扰我！该干什么干什么去！", this.transform.position + new Vector3(0, 1.36f), 0.85f);
                return;
            }
            var bet1Entry = new CheckBox.CheckBoxEntry
            {
                Text = string.Format("1.赌{0}金币，百分之{1}概率获得{2}金币。",
                this._loseCoin1,
                Mathf.RoundToInt(this._prob1 * 100), this._getCoin1),
                Enabled = !lose,
                Callback = (item) =>
                {
                    // With _prob1 0.7, a roll of 0.65 wins and a roll of 0.75 loses.
                    if (Random.value < this._prob1)
                    {
                        Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null)
                        .PopDialogAutoHide("你的运气真好！我的朋友",
                            this.transform.position + new Vector3(0, 1.36f), 0.85f);
                        // Adds only the net gain, since the stake was not deducted before the
                        // roll.
                        goldCmp.GetGold(this._getCoin1 - this._loseCoin1);
                        this._loseCount++;
                    }
                    else
                    {
                        Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null)
                        .PopDialogAutoHide("我喜欢你的赌品，我想我们还会再见面的！",
                            this.transform.position + new Vector3(0, 1.36f), 0.85f);
                        // A loss takes exactly the stake.
                        goldCmp.ConsumeGold(this._loseCoin1);
                        this._getCount++;
                    }
                }
            };
            var bet2Entry = new CheckBox.CheckBoxEntry
            {
                Text = string.Format("2.赌{0}金币，百分之{1}概率获得{2}金币",
                this._loseCoin2,
                Mathf.RoundToInt(this._prob2 * 100), this._getCoin2),
                Enabled = !lose2,
                Callback = (item) =>
                {
                    // Same flow as option 1, using the second stake, chance and payout; by default
                    // a win nets 120 - 30 = 90.
                    if (Random.value < this._prob2)
                    {
                        Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null)
                        .PopDialogAutoHide("你的运气真好！我的朋友",
                            this.transform.position + new Vector3(0, 1.36f), 0.85f);
                        goldCmp.GetGold(this._getCoin2 - this._loseCoin2);
                        this._loseCount++;
                    }
                    else
                    {
                        Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null)
                        .PopDialogAutoHide("我喜欢你的赌品，我想我们还会再见面的！",
                            this.transform.position + new Vector3(0, 1.36f), 0.85f);
                        goldCmp.ConsumeGold(this._loseCoin2);
                        this._getCount++;
                    }
                }
            };

            var settings = new CheckBox.CheckBoxEntry[] {
                    bet1Entry, bet2Entry,
            };
            // The chosen entry's Callback performs the roll, so gold and counters change only
            // after the player picks an option.
            CheckBox.Create(settings);
        }
    }
}
