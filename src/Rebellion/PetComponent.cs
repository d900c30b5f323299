/*
 * Builds a pet from its config and keeps it alive across deaths by respawning it. SetUnit fills a
 * Unit2 with stat components, starts the controller, and adds the base abilities plus the level
 * abilities for the pet's current level. Consumable pets (PetType 1) stop at that point. Other
 * pets also subscribe to level changes, equip their configured weapons and apply the talent
 * bonuses bought for them. Death does not destroy the object. OnDead turns the AI off and waits
 * the configured respawn time, then Respawn calls SetUnit again with the same Rank and Team.
 * GetArchive and SetSave move the slot 0 weapon level and the current health.
 */
using Rebellion.Abilities;
using Rebellion.Item;
using UnityEngine;

namespace Rebellion {
    [RequireComponent(typeof(UnitModifierCmp))]
    [RequireComponent(typeof(MovementCmp))]
    [RequireComponent(typeof(StateMachineCmp))]
    [RequireComponent(typeof(DeathComponent))]
    [RequireComponent(typeof(AimTargetCmp))]
    [RequireComponent(typeof(ModelSpineCmp))]
    [RequireComponent(typeof(UnitController))]
    [RequireComponent(typeof(AbilityCmp))]
    [RequireComponent(typeof(InputCmp))]
    public sealed class PetComponent : UnitComponent, IBulletTarget, IBulletEvents, IDestroyListener {
        public string AttackAnimation = "attack";

        private ModelSpineCmp _mdlCmp;
        private WeaponCmp _wpnCmp;
        private PetData _pet;

        protected override void Awake() {
            base.Awake();
            _mdlCmp = GetComponent<ModelSpineCmp>();
            _wpnCmp = GetComponent<WeaponCmp>();
            // The object survives death so that the respawn coroutine started in OnDead can run.
            GetComponent<DeathComponent>().DestoryOnDeath = false; // prevent native dest method from being called
        }
        

        void OnDestroy() {
            // Rank stands for the pet id here, as it does in Respawn and GetArchive. The handler
            // added in SetUnit is removed from that pet's data.
            var ownerData = ModuleLocator.Get<PlayerData>().FindPetById(controller.Data.Rank);
            ownerData.OnLevelChanged -= OnLevelup;
        }

        public void SetUnit(int id, UnitKind owner) {
            var conf = ConfigManager.Instance.GetPetData(id);
            if (conf == null) {
                Debug.LogError("No pet data " + id);
                return;
            }
            _pet = conf;

            // create property
            var data = new Unit2(id, UnitKind2.Pet, owner);

            var petData = ModuleLocator.Get<PlayerData>().FindPetById(id);
            if (!conf.Hittable) {
                _mdlCmp.EnableBodyCollider(false);
            }
            data.AddComponent(new Speed2(conf.MovementSpeed));
            // The respawn delay is stored as a plain FloatStat, and OnDead reads it back.
            data.AddComponent(new FloatStat(conf.RespawnTime));

            // The consumable branch adds no combat stats, weapons or level subscription. Because
            // it returns early, it also skips the rigidbody mass setting at the end.
            if (conf.PetType == 1) { // consumable
                controller.Init(data);
                AddAbilities();

                // set temporary
                if (petData.Level > 0) {
                    // The upper bound is exclusive. Level 3 adds LevelAbilities[0] and [1], and
                    // level 1 adds nothing.
                    Levelup(0, petData.Level - 1);
                }
                return;
            } else {
                data.AddComponent(new FloatStat2(conf.AttackRange));
                data.AddComponent(new FloatModifier(conf.ScareRange));
                data.AddComponent(new Damage2(0));
                data.AddComponent(new ModeHolder(ActionMode.Low)); // prefer low
                data.AddComponent(new AttackSpeedStat(1));
                data.AddComponent(new CritStats(0, 200));
                data.AddComponent(new PrimaryStats(0));
                data.AddComponent(new SecondaryStats(0));
                data.AddComponent(new ExtendedStats(0));
                data.AddComponent(new ReserveStats(0));
                data.AddComponent(new StunStats(0));
                data.AddComponent(new Health2(conf.Health));

                // listen to owner level
                petData.OnLevelChanged -= OnLevelup;
                petData.OnLevelChanged += OnLevelup;

                controller.Init(data);
                // MaxHealth is recomputed after Init so the new Health2 takes the configured
                // value.
                controller.UpdateProperty(StatType.MaxHealth);

                AddAbilities();

                // set temporary
                if (petData.Level > 0) {
                    Levelup(0, petData.Level - 1);
                }

                // Config weapon i is paired with the i-th WeaponController found under the pet.
                // There must be at least as many of these as conf.Weapon entries.
                var weapons = GetComponentsInChildren<WeaponController>();
                for (int i = 0; i < conf.Weapon.Length; i++) {
                    var weaponData = ConfigManager.Instance.GetCreepWeaponData(conf.Weapon[i]);

                    var wpn = _wpnCmp.CreateWeapon(weaponData, 1, ItemQuality.white, 0);
                    if (wpn != null) {
                        wpn.WeaponData.AttackAnimation = AttackAnimation;

                        weapons[i].Init(wpn, data);
                        _wpnCmp.EquipWeapon(wpn, i);
                        wpn.ContinuousFireCount = 1;

                        if (wpn.WeaponKind == WeaponKind.Gun) {
                            (wpn as GunItem).Ammo = -1;
                            var fireCmp = weapons[i].GetComponent<FireCmp>();
                            if (fireCmp) {
                                // For each gun with a FireCmp, the model aims from its fire point.
                                // With several guns, the last one wins.
                                _mdlCmp.AimTransform = fireCmp.Firepoint;
                            }
                        }
                        _wpnCmp.AddWeaponAbility(wpn);
                    }
                }

                controller.UpdateProperty(StatType.Damage);
                controller.UpdateProperty(StatType.AttackSpeed);

                // The life and attack levels bought in the basement; an upgrade window buying one
                // refreshes the pet that follows.
                PlayerProfile.Instance.GetPet(id).OnPetRefreshed = ApplyTalent;
                ApplyTalent();
            }
            var rigidbody = GetComponent<Rigidbody2D>();
            if (rigidbody) {
                // Only non-consumable pets reach this line.
                rigidbody.mass = _pet.Mass;
            }
        }

        void AddAbilities() {
            if (string.IsNullOrEmpty(_pet.AbilityFile))
                return;

            var abilityCmp = GetComponent<AbilityCmp>();
            abilityCmp.Clear();

            // add base abilitiy
            var kvs = ConfigManager.Instance.GetAbilities(_pet.AbilityFile);
            foreach (var key in _pet.Abilities) {
                // Each listed key must exist in the ability file, or the dictionary lookup throws.
                var ab = new Ability3(key, kvs[key], controller.Data);
                abilityCmp.AddAbility(ab);
            }

        }
        void Levelup(int lv, int targetlv) {
            if (string.IsNullOrEmpty(_pet.AbilityFile))
                return;
            // add abilitiy
            var kvs = ConfigManager.Instance.GetAbilities(_pet.AbilityFile);
            if (_pet.LevelAbilities != null) {
                var abilityCmp = GetComponent<AbilityCmp>();
                int maxLv = _pet.LevelAbilities.Length;
                for (int index = lv; index < targetlv; index++) {
                    // Levels beyond the configured list are logged and skipped instead of indexing
                    // out of range.
                    if (index >= maxLv) {
                        Debug.LogWarning("Invalid passive index " + index);
                        continue;
                    }
                    var key = _pet.LevelAbilities[index];
                    var ab = new Ability3(key, kvs[key], controller.Data);
                    // Level abilities are scoped to the unit, while base abilities keep their
                    // default owner.
                    ab.Owner = AbilityScope.Unit;
                    abilityCmp.AddAbility(ab);
                }
            }
        }

        /// <summary>
        /// Health's base (Armor) and each weapon's damage scale from the pet's bought levels; the
        /// health is filled to the new maximum.
        /// </summary>
        void ApplyTalent() {
            var talent = PlayerProfile.Instance.GetPet(_pet.Id);
            var health = controller.Data.FindComponent<Health2>();
            health.Armor = talent.ApplyLifeBonus(_pet.Health);
            // Max is recomputed before Current is set, so the fill uses the new maximum.
            controller.UpdateProperty(StatType.MaxHealth);
            health.Current = health.Max;
            foreach (var damage in GetComponentsInChildren<WeaponDamageCmp>()) {
                damage.DamageScale = talent.GetAttackMultiplier();
            }
        }

        /// <summary>
        /// Restores the slot 0 weapon level and the current health; GetArchive writes the same fields.
        /// </summary>
        public void SetSave(PetArchive archivedata) {
            // set weapon and health
            var unit = controller.Data;
            if (_wpnCmp) {
                var wpn = _wpnCmp.GetWeapon(0);
                // This assumes slot 0 holds a weapon whenever the component exists.
                wpn.Level = archivedata.Level;
                // Damage depends on weapon level, so it is refreshed right after the level is
                // restored.
                controller.UpdateProperty(StatType.Damage);
            }
            var health = unit.FindComponent<Health2>();
            if (health != null) {
                health.Current = archivedata.Health;
            }
        }

        public PetArchive GetArchive() {
            var unit = controller.Data;
            PetArchive save = new PetArchive();
            save.PetId = unit.Rank;
            if (_wpnCmp) {
                var wpn = _wpnCmp.GetWeapon(0);
                save.Level = wpn.Level;
            }
            var health = unit.FindComponent<Health2>();
            if (health != null) {
                save.Health = health.Current;
            }
            return save;
        }

        void OnLevelup(int level) {
            // One level at a time: reaching level 4 adds LevelAbilities[2], the same index that
            // Levelup(0, 3) would have covered last.
            if (level > 1) {
                Levelup(level - 2, level - 1);
            }
        }
        public void Upgrade(int level) {
            if (_wpnCmp) {
                var wpn = _wpnCmp.GetWeapon(0);
                if (wpn != null) {
                    wpn.Level = level;
                    controller.UpdateProperty(StatType.Damage);
                }
            }
        }

        public void OnDead(Unit2 me, Unit2 other) {
            var ai = GetComponent<AiBrain>();
            // The AI stays off through the delay. Respawn turns it back on only after the spawn
            // animation finishes.
            ai.enabled = false;
            var resp = me.FindComponent<FloatStat>();
            StartCoroutine(RespawnAfter(resp.Value));
        }
        public void OnDestroyed(Unit2 me, bool destory) { }

        System.Collections.IEnumerator RespawnAfter(float respawnDelay) {
            yield return new WaitForSeconds(respawnDelay);
            Respawn();
        }

        void Respawn() {
            // SetUnit builds a fresh Unit2, so stats, abilities and weapons start over from
            // config, with full health.
            SetUnit(controller.Data.Rank, controller.Data.Team);
            GetComponent<StateMachineCmp>().HandleEvent(StateEvent2.Empty, new EventData());
            _mdlCmp.Tint(Color.white);

            var ai = GetComponent<AiBrain>();
            ai.enabled = false;
            _mdlCmp.PlaySpawnAnimation().AndThen(_ => ai.enabled = true);
        }
    }
}
