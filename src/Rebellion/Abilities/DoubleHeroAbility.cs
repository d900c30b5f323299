/*
 * Creates a semi-transparent copy of the hero for a limited time, at the cost of some of the
 * hero's armor. Execute spawns the copy once, parents it under the hero's "Copy" child and stores
 * it in GameController.Instance.HeroController; later casts reactivate the same object. SetFacing
 * and UpdateCopyPosition place the copy beside the hero, and OnMoveRequested moves it again
 * whenever its input asks to move. A coroutine on the copy counts elapsed up to showTime and then
 * removes and hides the copy. SetProperty can raise showTime, up to maxShowTime, while that wait
 * is running.
 */
using System;
using System.Collections;
using UnityEngine;
using KVLib;
using Rebellion.Item;
using Spine.Unity;
using UnityEngine.Rendering;

namespace Rebellion.Abilities
{
    public class DoubleHeroAbility : AbilityAction2
    {
        //要扣除护甲的量
        private int armorCost;
        //多久后变成单HERO
        private float showTime = 0.3f;
        //复制HERO出现位置（对于HERO而言）
        private float offsetX = 0.5f;
        private float offsetY = 0.5f;

        /// <summary>
        /// Seconds counted so far by WaitShowTime; Execute sets it back to zero on each cast.
        /// </summary>
        private float elapsed;
        //最大持续时间
        private float maxShowTime = 2f;

        public DoubleHeroAbility(string name, KeyValue keyValue, AbilityBase ownerAbility):base(name ,keyValue, ownerAbility)
        {
            // The upper limit is read once here, while ShowTime and ArmorNeed are read again on
            // every Execute through LoadParams.
            owner.TryGetFloat(keyValue["ShowMaxTime"], ref maxShowTime);
        }

        void LoadParams()
        {
            owner.TryGetFloat(data["ShowTime"], ref showTime);
            owner.TryGetInt(data["ArmorNeed"], ref armorCost);
        }

        /// <summary>
        /// Clamps the result to maxShowTime, so with showTime 1.8, adding 0.5 gives 2.3, which is
        /// cut to 2.
        /// </summary>
        void AddShowTime(float amount)
        {
            showTime += amount;
            if (showTime>maxShowTime)
            {
                showTime=maxShowTime;
            }
        }

        public void SetProperty(string key, string value)
        {
            if (key== "ShowTime")
            {
                // float.Parse throws on text that is not a number; any other key is ignored.
                AddShowTime(float.Parse(value));
            }
        }

        public override void Execute(Unit2 target = null)
        {
            LoadParams();
            Ability3 paramReader = context.GetParamReader();
            context.GetCasterUnit();
            // On cooldown the cast stops here, before the armor is deducted or the copy is shown.
            if (paramReader.IsCoolingDown())
            {
                return;
            }

            Unit2 herodata = GameController.Instance.HeroEntity;
            herodata.GetController().GetComponent<ArmorCmp>().TakeDamage(armorCost, false, true);
            Transform heroTransform = herodata.GetController().transform;
            UnitController copy;
            // Only the first cast goes through the spawn branch, so the setup below (including the
            // event subscriptions) runs once per stored copy.
            if (GameController.Instance.HeroController!=null)
            {
                copy = GameController.Instance.HeroController;
                copy.gameObject.SetActive(true);
            }
            else
            {
                copy = UnitSpawnMgr.Instance.SpawnHero(herodata.Rank, new Vector3(0, 0), false);
                copy.transform.parent = heroTransform.Find("Copy");
                copy.transform.localPosition=new Vector3(0,0);
                // A trigger collider and disabled physics keep the copy from pushing or blocking
                // anything.
                copy.GetComponent<CircleCollider2D>().isTrigger = true;
                copy.GetComponent<Rigidbody2D>().simulated = false;
                copy.GetComponent<ModelSpineCmp>().Tint(new Color(1, 1, 1, 0.5f));
                //加载层级顺序
                copy.transform.Find("Model").GetComponent<SkeletonAnimation>().transform.GetComponent<SortingGroup>().sortingOrder = -1;
                // Puts the copy in the no-ammo-cost state.
                UnitState2 ammoState = UnitState2.NoCostAmmo;
                copy.UpdateState(ammoState, ammoState);
                string abilityName = "berserker_double_hero_add_show_time";
                KeyValue ability = ConfigManager.Instance.GetAbility("Hero/berserker_abilities", abilityName);
                // The extra ability is only added when the config contains it.
                if (ability != null)
                {
                    Ability3 addShowTimeAbility = new Ability3(abilityName, ability, copy.Data, -1);
                    copy.GetComponent<AbilityCmp>().AddAbility(addShowTimeAbility);
                }

                GameUI.Instance.SecondaryHeroInput = copy.GetComponent<HeroInputCmp>();
                copy.GetComponent<HeroInputCmp>().MoveRequested+=OnMoveRequested;
                // When the hero's weapon changes while the copy is active, the copy gets a new
                // matching weapon.
                herodata.GetSceneComponent<HeroWeaponCmp>().OnWeaponChanged += delegate(WeaponItem weapon)
                {
                    if (GameController.Instance.HeroController.gameObject.activeSelf)
                    {
                        CopyWeapon(herodata, copy);
                    }
                };
                GameController.Instance.HeroController = copy;
            }

            SetFacing(heroTransform, copy);
            // A weapon is copied on every cast, so the copy matches whatever the hero holds now.
            CopyWeapon(herodata, copy);
            elapsed = 0;
            copy.StartCoroutine(WaitShowTime(showTime, delegate
            {
                // Reads the stored controller at the moment the timer ends, not the copy captured
                // at cast time.
                UnitController currentCopy= GameController.Instance.HeroController;
                UnitSpawnMgr.Instance.RemoveHero(currentCopy);
                GameController.Instance.HeroController.gameObject.SetActive(false);
                Singleton<SoundManager>.Instance.StopAllLooping();
            }));
        }

        /// <summary>
        /// Uses the hero's first slot, or the default gun if that slot is empty, and builds a new
        /// WeaponItem with the same data, level, quality and slot count, so the copy does not hold
        /// the hero's own instance.
        /// </summary>
        private void CopyWeapon(Unit2 hero, UnitController copy)
        {
            WeaponItem weapon = hero.GetSceneComponent<HeroWeaponCmp>().GetWeapon(0);
            if (weapon == null)
            {
                weapon = hero.GetSceneComponent<HeroWeaponCmp>().DefaultGun;
            }

            WeaponItem newWeapon = hero.GetSceneComponent<HeroWeaponCmp>().CreateWeapon(weapon.WeaponData, weapon.Level, weapon.Quality, weapon.SlotCount);
            copy.GetComponent<HeroWeaponCmp>().ExchangeCurrentWeapon(newWeapon);
        }

        void SetFacing(Transform heroTransform, UnitController copy)
        {
            Vector2 direction= Vector2.right;
            SkeletonAnimation skeletonAnimation=heroTransform.GetComponentInChildren<SkeletonAnimation>();
            // A flipped skeleton means the hero faces left, so the copy is turned to face left as
            // well.
            if (skeletonAnimation!=null &&skeletonAnimation.skeleton.FlipX)
            {
                direction*= -1;
            }

            copy.GetComponent<ModelSpineCmp>().Move(direction);
            UpdateCopyPosition(direction.x, direction.y);
        }

        /// <summary>
        /// sideSign is -1 when the hero is not flipped, so the copy sits behind the hero. For
        /// example, a hero facing right and moving up gives a local position of (-0.5, -0.5), and
        /// moving down gives (-0.5, 0.5).
        /// </summary>
        void UpdateCopyPosition(float dirX, float dirY)
        {
            Transform heroTransform = GameController.Instance.HeroEntity.GetController().transform;
            float sideSign = 1;
            SkeletonAnimation skeletonAnimation = heroTransform.GetComponentInChildren<SkeletonAnimation>();
            if (skeletonAnimation != null && !skeletonAnimation.skeleton.FlipX)
            {
                sideSign = -1;
            }

            UnitController copy = GameController.Instance.HeroController;
            var copyX = sideSign * offsetX;
            float copyY = offsetY;
            if (dirY > 0f)
            {
                copyY = 0f - offsetY;
            }

            copy.transform.localPosition = new Vector2(copyX, copyY);
        }

        void OnMoveRequested(Vector2 direction)
        {
            if (GameController.Instance.HeroController != null && GameController.Instance.HeroController.isActiveAndEnabled)
            {
                UpdateCopyPosition(direction.x, direction.y);
            }
        }

        private IEnumerator WaitShowTime(float duration, Action onComplete)
        {
            // The loop compares against the showTime field, not duration, so a SetProperty call
            // during the wait lengthens it.
            while (elapsed < showTime)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }

            onComplete();
        }
    }
}
