/*
 * Controls an NPC who, when picked up, offers the picking unit a choice between losing _health1
 * health for a dropped weapon and losing _health2 health for _coin gold. Each option is disabled
 * when the unit's current health is at or below its cost. Choosing either option marks the NPC
 * free, and after that pickups only show a random line picked by which option was taken. Entering
 * range before then plays a short animation, and Init supplies the weapon id used for the drop.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Rebellion
{

    public class LittleRedHatGirlNPC : MonoBehaviour
    {
        [SerializeField]
        private int _health1 = 3;
        [SerializeField]
        private int _health2 = 3;
        [SerializeField]
        private int _coin = 90;
        private bool isFree;
        /// <summary>
        /// Stays -1 unless the weapon option is taken, which sets it to 0; once the NPC is free, 0
        /// selects the weapon lines and any other value selects the gold lines.
        /// </summary>
        private int CheckNo = -1;
        private SkeletonAnimation skeletonAnimation;
        private int dropItemId;

        void Awake()
        {
            var pickable = GetComponentInChildren<Pickable>();
            pickable.PickedUpEvent += Magic;
            pickable.EnterRangeEvent += LittleRedHatGirlNPC_OnFree;
            skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
        }

        public void Init(int id)
        {
            dropItemId = id;
        }

        private void LittleRedHatGirlNPC_OnFree(UnitController obj)
        {
            if (isFree)
            {
                return;
            }
            skeletonAnimation.state.SetAnimation(0, "idle4", false);
            // Queued with zero delay, the looping idle resumes once the one-shot animation
            // finishes.
            skeletonAnimation.state.AddAnimation(0, "idle", true, 0);
        }

        private void Magic(UnitController unit)
        {
            if (isFree)
            {
                string text = CheckNo == 0 ? new string[] { "我的枪还满意不？", "谢谢你救命" }[Random.Range(0, 2)] 
                    : new string[] { "钱都给你！", "我被传说中的剑士打败，他的飞剑躲不开。", "其实，我也是个勇….算了，现在只想回家。" }[Random.Range(0, 3)];
                Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide(text, transform.position + Vector3.up, 0.85f);
                return;
            }
            var health = unit.GetComponent<HealthCmp>();
            var hp = health.UnitData.Current;
            // With the unit at 3 health and both costs at 3, both flags are true, so the warning
            // below shows and both options are disabled.
            var hp_h1 = hp <= _health1;
            var hp_h2 = hp <= _health2;
            // The warning appears only when neither option is affordable; the CheckBox is still
            // created, with both entries disabled.
            if(hp_h1 && hp_h2)
            {
                Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("你走吧，不用管我！", transform.position + Vector3.up, 0.85f);
            }
            var mapsys = MapSystem.Instance2;
            CheckBox.Create(new CheckBox.CheckBoxEntry[] { new CheckBox.CheckBoxEntry()
            {
                Text = string.Format("得到1把武器，失去{0}点生命", _health1),
                Enabled = !hp_h1,
                Callback = n =>
                {
                    CheckNo = 0;
                    health.UnitData.Current -= _health1;
                    // Random.Range with int arguments excludes the maximum, so each offset is an
                    // integer from -3 to 2.
                    var point = new Vector3(Random.Range(-3, 3), Random.Range(-3, 3), -10);
                    mapsys.DropItemManager.DropWeapon(dropItemId, 1, 3, transform.position, point);
                    Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("虽然有点虚弱，我已经好不少了。", transform.position+Vector3.up, 0.85f);
                    skeletonAnimation.state.SetAnimation(0, "idle2", false);
                    skeletonAnimation.state.AddAnimation(0, "idle3", true, 0);
                    isFree = true;
                }
            }, new CheckBox.CheckBoxEntry()
            {
                Text = string.Format("获得{0}金币，失去{1}点生命", _coin, _health2),
                Enabled = !hp_h2,
                Callback = n =>
                {
                    health.UnitData.Current -= _health2;
                    unit.GetComponent<GoldCmp>().GetGold(_coin);
                    Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("感谢感谢，我已经复活了，前路有点危险，你小心。", transform.position + Vector3.up, 0.85f);
                    skeletonAnimation.state.SetAnimation(0, "idle2", false);
                    skeletonAnimation.state.AddAnimation(0, "idle3", true, 0);
                    isFree = true;
                }
            } });
        }
    }
}
