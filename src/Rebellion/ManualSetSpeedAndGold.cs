/*
 * A window for changing the hero's movement speed and gold, and for adding soul currency. Start
 * finds the input fields. If there is no hero, it shows Tip and clears _active, so that every edit
 * method returns early; otherwise it fills the fields from the hero's Speed2 and GoldStat values
 * and subscribes to their end-edit events. Speed is applied through a "speedup" modifier that the
 * hero casts on itself. Gold is written directly to GoldStat, and soul is added to
 * PlayerProfile.Currency and saved.
 */
using Rebellion.Abilities;
using Rebellion.Item;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    public class ManualSetSpeedAndGold : WindowBase
    {
        private InputField _speedInput;
        private InputField _soulInput;
        private InputField _goldInput;
        private GameObject _tip;
        /// <summary>
        /// The default of 2 remains only when there is no hero; otherwise Start overwrites it with
        /// the hero's speed.
        /// </summary>
        private float _speed = 2;
        private int _gold;

        private bool _active = true;
        
        
        void Start()
        {
            _speedInput = transform.Find("Speed/InputField").GetComponent<InputField>();
            _soulInput = transform.Find("Soul/InputField").GetComponent<InputField>();
            // The soul listener is attached before the hero check, but AddSoul still returns early
            // when _active is false.
            _soulInput.onEndEdit.AddListener(OnAddSoul);
            _tip = this.transform.Find("Tip").gameObject;
            Unit2 hero = GameController.Instance.HeroEntity;
            if (hero == null)
            {
                _tip.SetActive(true);
                _active = false;
                return;
            }
            float speed = hero.FindComponent<Speed2>().Value;
            _speedInput.text = speed.ToString();
            _speed = speed;
            _speedInput.onEndEdit.AddListener(OnEndSpeedEdit);

            _goldInput = transform.Find("Gold/InputField").GetComponent<InputField>();
            int g = hero.FindComponent<GoldStat>().Value;
            _goldInput.text = g.ToString();
            _gold = g;
            _goldInput.onEndEdit.AddListener(OnEndGoldEdit);
        }

        public void OnAddSpeed()
        {
            AddSpeed(0.1f);
        }

        public void OnSubSpeed()
        {
            AddSpeed(-0.1f);
        }

        void AddSpeed(float ofs)
        {
            if (!_active)
            {
                return;
            }
            
            // Speed is clamped at zero. For example, 0.05 minus 0.1 gives 0.
            _speed +=  ofs;
            if (_speed < 0)
            {
                _speed = 0;
            }

            _speedInput.text = _speed.ToString();
            
            var hero = GameController.Instance.HeroEntity;
            UnitModifierCmp cmp = hero.GetSceneComponent<UnitModifierCmp>();
            Ability2 modifiers = cmp.GetModifierByNameAndCaster("speedup", hero);
            // The first change creates and adds the modifier. Later changes update its value and
            // ask the controller to recompute MovementSpeed.
            if (modifiers == null)
            {
                //自动新建
                modifiers = new Ability2(hero, hero, "speedup");
                modifiers.SetProperty(StatType.MovementSpeed, AbilityOperation.Constant, _speed.ToString());
                cmp.AddModifier(modifiers);
               
            }
            else
            {
                modifiers.SetProperty(StatType.MovementSpeed, AbilityOperation.Constant, _speed.ToString());
                hero.GetController().UpdateProperty(StatType.MovementSpeed);
            }
        }


        void AddGold()
        {
            if (!_active)
            {
                return;
            }
            // Negative gold is clamped to 0 before the field and stat are updated.
            if (_gold < 0)
            {
                _gold = 0;
            }

            _goldInput.text = _gold.ToString();
            GoldStat cmp = GameController.Instance.HeroEntity.FindComponent<GoldStat>();
            cmp.Value = _gold;
        }

        void AddSoul()
        {
            if (!_active)
            {
                return;
            }
            
            var hero = GameController.Instance.HeroEntity.FindComponent<NotifyingStat2>();
            // An empty field adds 500.
            int add = int.Parse(_soulInput.text==""?"500":_soulInput.text);
            PlayerProfile.Instance.Currency += add;
            PlayerProfile.Instance.Save();
        }

        private void OnEndSpeedEdit(string key)
        {
            string s = _speedInput.text;
            _speed = float.Parse(s);
            // AddSpeed(0) applies the typed value with the same clamp, and writes the result back
            // to the field.
            AddSpeed(0);
        }

        private void OnEndGoldEdit(string key)
        {
            string s = _goldInput.text;
            _gold = int.Parse(s);
            AddGold();
        }

        public void OnAddSoul(string key)
        {
            AddSoul();
        }
    }
}
