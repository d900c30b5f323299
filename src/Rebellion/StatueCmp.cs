/*
 * Runs a capturable statue. Its health depends on the chapter, and it holds one ability drawn at
 * random from a creep list or a hero list, depending on _statueType. While the statue is inactive,
 * a unit entering its trigger starts a timer and a progress bar, and leaving stops them. When the
 * timer finishes, the statue kills itself. OnDead then shows a sparkle effect, turns on the light
 * and displays the translated ability description.
 */
using Rebellion.UIElements;
using UnityEngine;

namespace Rebellion
{
    public sealed class StatueCmp : SimpleUnitCmp, IBulletEvents
    {
        [SerializeField] private GameObject _sparklePrefab;
        [SerializeField] private GameObject _lightObj;
        [SerializeField] private StatueType _statueType;
        GameTimerCmp _timer;
        AudioSource _statueSoundSource;

        /// <summary>
        /// Indexed by chapter minus one and clamped, so chapter 1 gives 300, while chapter 6 and
        /// above gives 600.
        /// </summary>
        private static readonly int[] Healths = new int[] { 300, 400, 500, 600 };
        private static readonly string[] CreepSkillIds = new string[] { "statue_creep_stun", "statue_creep_slow_down", "statue_creep_increase_damage", "statue_creep_hurt", "statue_creep_heal", "statue_creep_increase_bodysize" };
        private static readonly string[] HeroSkillIds = new string[] { "statue_hero_increase_damage", "statue_hero_nocost_ammo" };

        protected override void Start()
        {
            base.Start();

            var trigger = GetComponent<Triggable>();
            trigger.ActiveTrigge(true);
            trigger.UnitEntered += OnEntered;
            trigger.UnitExited += OnExited;

            // set timer
            _timer = GetComponent<GameTimerCmp>();
            _timer.Ticked += OnChange;
            _timer.Finished += OnFinish;
        }

        public override void SetUnit(int id, UnitKind kind)
        {
            var data = new Unit2(id, Type, kind);

            {
                // get health
                int index = MapSystem.Instance2.ChapterIndex - 1;
                // Chapter 0 or lower clamps to index 0.
                index = Mathf.Clamp(index, 0, Healths.Length - 1);
                Health2 health = new Health2(Healths[index]);
                data.AddComponent(health);
                controller.Init(data);

                {
                    // get ability Store reference of skill
                    GetAbility();

                    // add ability
                    AddAbilities();
                }

                // Every health change, including the first hit, remaps the idle and hurt
                // animations to their second variants.
                health.Changed += OnInitSkill;
            }

            _lightObj.SetActive(false);
        }
        private void GetAbility()
        {
            switch (_statueType)
            {
                case StatueType.ToCreep: // to Creep
                    // The integer Range excludes its upper bound, so every id can be drawn. A
                    // StatueType other than these two leaves Abilities unchanged.
                    this.Abilities = new string[] { CreepSkillIds[UnityEngine.Random.Range(0, CreepSkillIds.Length)] };
                    break;
                case StatueType.ToHero: // to Hero
                    this.Abilities = new string[] { HeroSkillIds[UnityEngine.Random.Range(0, HeroSkillIds.Length)] };
                    break;
            }
        }
        
        public void OnDead(Unit2 me, Unit2 killer)
        {
            var pt = transform.position;

            Singleton<SoundManager>.Instance.PlayThrottled(9017, pt, false);
            var obj = Instantiate(_sparklePrefab);
            obj.transform.position = transform.position + new Vector3(0f, 3f, 0f);
            GetComponent<ModelSpineCmp>().AttachEffect(obj);
            _lightObj.SetActive(true);

            // The description key is the chosen ability id followed by
            // GameConfig.DescriptionSuffix.
            var name = LocalizationManager.Translate(this.Abilities[0] + GameConfig.DescriptionSuffix);
            Singleton<DialogManager>.Instance.Find<GameMessageUI>().Show(name, 3);
        }

        public void HideLight()
        {
            _lightObj.SetActive(false);
        }
        void OnEntered(UnitController who)
        {
            // An active statue ignores entering units, so the timer does not restart.
            if (controller.Data.IsActive)
            {
                return;
            }
            _timer.StartTimer();
            Singleton<DialogManager>.Instance.Find<ProgressBarUI>().Show(transform.position + new Vector3(0, 2));

            // Play S_stautes_unlock
            if (_statueSoundSource && _statueSoundSource.isPlaying)
            {
                _statueSoundSource.Stop();
            }
            _statueSoundSource = Singleton<SoundManager>.Instance.PlayThrottled(9016, transform.position, false);
        }

        void OnExited(UnitController who)
        {
            // Any unit leaving stops the timer, even if another unit is still inside. The sound
            // stops in every case.
            if (!controller.Data.IsActive)
            {
                _timer.StopTimer();
                Singleton<DialogManager>.Instance.Find<ProgressBarUI>().Hide();
            }

            if (_statueSoundSource && _statueSoundSource.isPlaying)
            {
                _statueSoundSource.Stop();
            }
        }


        // UI to change progress of skill or pick skill
        void OnChange()
        {
            // Fraction of the timer completed: 1.5 s elapsed of 3 s gives 0.5.
            Singleton<DialogManager>.Instance.Find<ProgressBarUI>().Progress = _timer.Elapsed / _timer.Duration;
        }
        // Time Out
        void OnFinish()
        {
            // This death has no killer, so OnDead receives a null killer.
            GetComponent<DeathComponent>().Die(null, null); // kill self
            Singleton<DialogManager>.Instance.Find<ProgressBarUI>().Hide();
        }

        void OnInitSkill(StatBase args)
        {
            AnimNameMapperCmp animChange = GetComponentInChildren<AnimNameMapperCmp>();
            animChange.SetMappedName("idle", "idle2");
            animChange.SetMappedName("hurt", "hurt2");
        }
    }
}
