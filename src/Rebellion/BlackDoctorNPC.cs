/*
 * Offers the hero a one-time trade between current health and maximum health. Awake hooks the
 * child Pickable: entering range plays a Spine animation and a warning bubble, and picking up
 * opens a check box with two options. Each option adds a MaxHealth modifier to the hero, changes
 * current health, and subscribes a handler to UnitSpawnMgr.HeroSpawned so the same modifier is
 * added again whenever a hero spawns. Once either option runs, m_isPickOver makes later pick-ups
 * show only a refusal bubble.
 */
using Rebellion.Abilities;
using Rebellion.Item;
using Spine;
using Spine.Unity;
using UnityEngine;


namespace Rebellion
{
    public class BlackDoctorNPC : MonoBehaviour
    {
        [SerializeField] int _loseMaxHealth = 1;
        /// <summary>
        /// When -1, option 1 heals the gap between maximum and current health rather than a fixed
        /// amount, and its text shows "所有" instead of a number.
        /// </summary>
        [SerializeField] int _getHealth = -1;//-1代表之前的生命值赋值上去
        [SerializeField] int _loseHealth = 2;
        [SerializeField] int _getMaxHealth = 1;

        private Pickable m_pickable;
        private bool m_isPickOver = false;
        private SkeletonAnimation m_skeletonAnimation;
        private void Awake()
        {
            m_pickable = GetComponentInChildren<Pickable>();
            // Both handlers receive the UnitController of the unit that triggered the Pickable,
            // and OnPickUp reads the hero's components from it.
            m_pickable.PickedUpEvent += OnPickUp;
            m_pickable.EnterRangeEvent += OnHover;
            m_skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
        }

        /// <summary>
        /// 进入范围
        /// </summary>
        private void OnHover(UnitController unitCtrl)
        {
            m_skeletonAnimation.state.SetAnimation(0, "idle2", false);
            // idle2 plays once on track 0, then the looping idle is queued with no delay, so the
            // NPC returns to idle after the reaction.
            m_skeletonAnimation.state.AddAnimation(0, "idle", true, 0f);
            Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("改造身体可是很危险的", transform.position + new Vector3(0, 1.36f), 0.85f);
        }

        /// <summary>
        /// 拾取
        /// </summary>
        private void OnPickUp(UnitController unitCtrl)
        {
            if (m_isPickOver)
            {
                Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("不要打扰我！该干什么干什么去！", transform.position + new Vector3(0, 1.36f), 0.85f);
                return;
            }
            var unit = unitCtrl.GetComponent<HeroCmp>();
            var healthCmp = unitCtrl.GetComponent<HealthCmp>();
            var modifierCmp = unitCtrl.GetComponent<UnitModifierCmp>();
            // Each condition disables one option. With the defaults (lose 1 max, lose 2 health), a
            // hero at Max 1 and Current 2 fails both checks and only gets the refusal. If only one
            // check fails, that option is shown disabled.
            var conditionA = healthCmp.UnitData.Max <= _loseMaxHealth;//判断生命上限够不够
            var conditionB = healthCmp.UnitData.Current <= _loseHealth;//判断生命够不够
            // Returning here does not set m_isPickOver, so the hero can come back later once
            // either option becomes affordable.
            if (conditionA && conditionB)
            {
                Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("不要打扰我！该干什么干什么去！", transform.position + new Vector3(0, 1.36f), 0.85f);
                return;
            }
            var yesItem1 = new CheckBox.CheckBoxEntry
            {
                Text = string.Format("1.献出{0}点生命最大值, 回复{1}生命。", _loseMaxHealth, _getHealth == -1 ? "所有" : _getHealth + "点"),
                Enabled = !conditionA,
                Callback = item =>
                {
                    Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("一切后果我概不负责！", transform.position + new Vector3(0, 1.36f), 0.85f);
                    var a = new Ability2(unitCtrl.Data, unitCtrl.Data, "decrease_maxhealth");
                    // The bonus is passed as a string, so the loss becomes a negative value such
                    // as "-1".
                    a.SetProperty(StatType.MaxHealth, AbilityOperation.Bonus, "-" + _loseMaxHealth);
                    modifierCmp.AddModifier(a);
                    // The values are read after the modifier is added. If they read Max 6 and
                    // Current 3, the hero heals 3.
                    var healAmount = _getHealth == -1 ? healthCmp.UnitData.Max - healthCmp.UnitData.Current : _getHealth;
                    healthCmp.Heal(healAmount, true);
                    // This handler stays subscribed after the choice, so each later hero spawn
                    // gets the reduced maximum again.
                    UnitSpawnMgr.Instance.HeroSpawned += DecreaseMaxHealthHandler;
                    m_isPickOver = true;
                }
            };

            var yesItem2 = new CheckBox.CheckBoxEntry
            {
                Text = string.Format("2.献出{0}点生命, 获得{1}点生命上限", _loseHealth, _getMaxHealth),
                Enabled = !conditionB,
                Callback = item =>
                {
                    Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("一切后果我概不负责！", transform.position + new Vector3(0, 1.36f), 0.85f);
                    var a = new Ability2(unitCtrl.Data, unitCtrl.Data, "increase_maxhealth");
                    a.SetProperty(StatType.MaxHealth, AbilityOperation.Bonus, _getMaxHealth.ToString());
                    modifierCmp.AddModifier(a);
                    float damage = 0f;
                    // TakeDamage takes its amount out by ref, and the local exists only to fill
                    // that parameter.
                    healthCmp.TakeDamage(_loseHealth, false, ref damage);
                    UnitSpawnMgr.Instance.HeroSpawned += IncreaseMaxHealthHandler;
                    m_isPickOver = true;
                }
            };
            CheckBox.Create(new[] { yesItem1, yesItem2});
            
        }

        /// <summary>
        /// Runs on each hero spawn after option 1. It adds the reduced-maximum modifier to the new
        /// hero, then heals by the full Max value.
        /// </summary>
        private void DecreaseMaxHealthHandler(Unit2 hero)
        {
            var a = new Ability2(hero, hero, "decrease_maxhealth");
            a.SetProperty(StatType.MaxHealth, AbilityOperation.Bonus, "-" + _loseMaxHealth);
            hero.GetSceneComponent<UnitModifierCmp>().AddModifier(a);
            var healthCmp = hero.GetSceneComponent<HealthCmp>();
            healthCmp.Heal(healthCmp.UnitData.Max, true);
        }

        /// <summary>
        /// Runs on each hero spawn after option 2. It only adds the raised maximum and leaves
        /// current health as it is.
        /// </summary>
        private void IncreaseMaxHealthHandler(Unit2 hero)
        {
            var a = new Ability2(hero, hero, "increase_maxhealth");
            a.SetProperty(StatType.MaxHealth, AbilityOperation.Bonus, _getMaxHealth.ToString());
            hero.GetSceneComponent<UnitModifierCmp>().AddModifier(a);
        }
    }
}
