/*
 * Static effect functions for daily-challenge elements. Each applies its effect at once and
 * returns an ActionCallback that reverses it, or null when nothing is to be undone. Most of them
 * toggle a flag on GameController.Instance.DailyChallenge or shift a static limit on hero
 * components. The rest show a weather overlay, rebuild the hero's weapons, swap the hero, add a
 * life, or scale armor now and on every later hero spawn. The randomized effects use shared random
 * sources: the seeded DailyChallengeRandom and a sampling helper.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace Rebellion{
    public static class DailyChallengeElementFuncStock
    {
        /// <summary>
        /// Shows a recycled overlay under the parent of the game UI and fades its alpha from 0 to
        /// 0.8 over one second.
        /// </summary>
        public static DailyChallengeElement.ActionCallback BadWeather(){
            Debug.Log("坏天气");

            GameObject obj = AssetBundles.AssetBundleManager.GetRecycledGameObject("ui/BadWeather", true);
            RectTransform rt = obj.transform as RectTransform;
            rt.SetParent(GameUI.Instance.transform.parent, false);
            rt.localPosition = Vector3.zero;
            Vector2 v = rt.sizeDelta;
            // Setting the height to the rect's width makes the overlay square.
            v.y = rt.rect.width;
            rt.sizeDelta = v;
            // As the first sibling it draws behind the other children of the same parent.
            rt.SetSiblingIndex(0);
            Image img = obj.GetComponent<Image>();
            img.color = new Color(1, 1, 1, 0);
            img.DOColor(new Color(1,1,1, 0.8f), 1f);

            // The undo fades out over the same second and despawns the object only after that
            // delay, so the fade can play.
            return ()=>{
                Debug.Log("移除坏天气");
                img.DOColor(new Color(1,1,1,0), 1f);
                TrashMan.despawnAfterDelay(obj, 1f);
            
            };
        }
        /// <summary>
        /// This function and the next four share a pattern: each sets one DailyChallenge flag and
        /// returns a callback that sets it to false, not back to its earlier value.
        /// </summary>
        public static DailyChallengeElement.ActionCallback Wolf(){
            Debug.Log("全是狼人");

            GameController.Instance.DailyChallenge.WolfMode
            = true;
            return ()=>{
                Debug.Log("移除全是狼人");
                GameController.Instance.DailyChallenge.WolfMode
                = false;
            };
        }
        public static DailyChallengeElement.ActionCallback Badass(){
            Debug.Log("全是精英");

            GameController.Instance.DailyChallenge.EliteMode
            = true;
            return ()=>{
                Debug.Log("移除全是精英");
                GameController.Instance.DailyChallenge.EliteMode
                = false;
            };
        }
        public static DailyChallengeElement.ActionCallback MoreMonster(){
            Debug.Log("更多怪物");

            GameController.Instance.DailyChallenge.MoreMonsters
            = true;
            return ()=>{
                Debug.Log("移除更多怪物");
                GameController.Instance.DailyChallenge.MoreMonsters
                = false;
            };
        }
        public static DailyChallengeElement.ActionCallback AllBigMap(){
            Debug.Log("海景大房");
            GameController.Instance.DailyChallenge.BigMap
            = true;
            return ()=>{
                Debug.Log("移除海景大房");
                GameController.Instance.DailyChallenge.BigMap
                = false;
            };
        }
        public static DailyChallengeElement.ActionCallback DarkTarot(){
            Debug.Log("命运坎坷");
            GameController.Instance.DailyChallenge.DarkTarot
            = true;
            return ()=>{
                Debug.Log("移除命运坎坷");
                GameController.Instance.DailyChallenge.DarkTarot
                = false;
            };
        }
        
        /// <summary>
        /// Adds one life and returns null, so nothing is taken back on release.
        /// </summary>
        public static DailyChallengeElement.ActionCallback ExtraLife(){
            Debug.Log("多一条生命");

            GameController ins = GameController.Instance;
            ins.RemainingLife++;
            return null;
        }
        /// <summary>
        /// Replaces all of the hero's weapons with random picks from the NPC choice pool while
        /// keeping their number: one for the held slot plus one per backpack weapon.
        /// </summary>
        public static DailyChallengeElement.ActionCallback ChangeWeapon(){
            Unit2 hr = GameController.Instance.HeroEntity;
            HeroCmp hc = hr.GetSceneComponent<HeroCmp>();
            HeroWeaponCmp hwc = hr.GetSceneComponent<HeroWeaponCmp>();
            List<int> weapons = Singleton<NpcChoicePool>.Instance.WeaponIds;
            // Clears any pickup lock and ends any charge in progress before the weapons are
            // removed.
            if(hc.IsPickupLocked){
                hc.IsPickupLocked = false;
            }
            
            if(GameUI.Instance.Charger.IsCharging){
                GameUI.Instance.Charger.End();
            }
            // Slot 0 is removed once, and each backpack removal takes index 0, so the loop empties
            // the list while it shrinks.
            hwc.RemoveWeapon(0);

            int backpackNum = hwc.BackpackWeapons.Count;
            for(int i = 0; i < backpackNum; i++){
                hwc.RemoveBackpackWeapon(0);
            }

            // The +1 counts the removed held weapon; e.g. two backpack weapons mean three ids are
            // sampled.
            ++backpackNum;
            int[] weaponsPicked = global::Utils.RandomHelper.SampleList<int>(weapons, backpackNum);

            for(int i = 0; i < backpackNum; i++){
                WeaponData wd = ConfigManager.Instance.GetWeaponData(weaponsPicked[i]);
                Item.WeaponItem item;
                // WeaponType 0 builds a GunItem and any other value a SwordItem; intrinsic
                // abilities are loaded before the pickup.
                if(wd.WeaponType == 0){
                    item = new Item.GunItem(wd as GunData, 1, (ItemQuality)wd.Quality, 3);
                }else{
                    item = new Item.SwordItem(wd as SwordData, 1, (ItemQuality)wd.Quality, 3);
                }
                item.LoadIntrinsicAbilities();
                hwc.PickupWeapon(item, 0);
            }
            
            return null;
        }
        /// <summary>
        /// Swaps the hero for a random other owned hero at the same position, carrying over the
        /// saved data bundle.
        /// </summary>
        public static DailyChallengeElement.ActionCallback ChangeHero(){
            Debug.Log("替换英雄");

            if(GameUI.Instance.Charger.IsCharging){
                GameUI.Instance.Charger.End();
            }
            List<int> heroes = PlayerProfile.Instance.GetHeroIds();

            Unit2 hr = GameController.Instance.HeroEntity;
            // hr.Rank is removed from the id list so it cannot be picked again; if no other id
            // remains, the hero is left as it is.
            heroes.Remove(hr.Rank);
            if(heroes.Count == 0){
                return null;
            }

            HeroCmp hc = hr.GetSceneComponent<HeroCmp>();
            DataBundle hpd = hc.GetSave();
            
            // Draws from the seeded DailyChallengeRandom, so the pick follows the challenge's
            // random stream.
            hpd.HeroId = heroes[GameController.Instance.DailyChallengeRandom.Next(0, heroes.Count)];
            // Kept so the new HeroCmp gets the same HeroUnit after the old object is destroyed.
            Unit2 hr1 = hc.HeroUnit;

            Vector3 pos = hc.transform.position;

            // The old object is destroyed before the spawn, and the camera is then pointed at the
            // new object's CameraLookAt.
            GameObject.Destroy(hc.gameObject);
            hc = UnitSpawnMgr.Instance.SpawnHero(hpd, pos, true).GetComponent<HeroCmp>();
            hc.HeroUnit = hr1;
            CameraController.Instance.FollowTarget = hc.CameraLookAt;
            return null;
        }

        /// <summary>
        /// Shifts the static tarot cap by a fixed amount, so the undo reverses exactly this change
        /// even if other effects moved the cap meanwhile.
        /// </summary>
        public static DailyChallengeElement.ActionCallback ExtraTarot(){
            Debug.Log("额外两个塔罗牌上限");
            HeroCmp.MaxTarotNum += 2;

            return ()=>{
                HeroCmp.MaxTarotNum -= 2;
            };
        }
        public static DailyChallengeElement.ActionCallback LessTarot(){
            Debug.Log("减少三个塔罗牌上限");
            HeroCmp.MaxTarotNum -= 3;
            return ()=>{
                HeroCmp.MaxTarotNum += 3;
            };
        }
        /// <summary>
        /// Unlike the tarot effects, this stores the old capacity and writes it back on undo, which
        /// overwrites any change made while active.
        /// </summary>
        public static DailyChallengeElement.ActionCallback OneWeapon(){
            Debug.Log("只能拿一把武器");
            int oldValue = HeroWeaponCmp.BACKPACK_CAPACITY;
            HeroWeaponCmp.BACKPACK_CAPACITY = 1;
            return ()=>{
                HeroWeaponCmp.BACKPACK_CAPACITY = oldValue;
            };
        }

        /// <summary>
        /// Halves Armor on the current hero if one exists and is not active, and on every hero
        /// spawned later, then recomputes MaxHealth; integer division rounds down, so Armor 7
        /// becomes 3.
        /// </summary>
        public static DailyChallengeElement.ActionCallback HalveHealthOnSpawn(){
            Unit2 hr = GameController.Instance.HeroEntity;
            Health2 hc;
            int lossHeath = 0;
            if(hr != null && !hr.IsActive){
                hc = hr.FindComponent<Health2>();
                int oldValue = hc.Armor;
                hc.Armor /= 2;
                lossHeath = oldValue - hc.Armor;
                hr.GetController().UpdateProperty(StatType.MaxHealth);
                
            }

            // This handler stays on HeroSpawned, and the returned callback stops it from acting.
            bool halveActive = true;
            UnitSpawnMgr.Instance.HeroSpawned += (Unit2 hr6)=>{
                if(!halveActive){
                    return;
                }
                Health2 hc4;
                hc4 = hr6.FindComponent<Health2>();
                int oldValue = hc4.Armor;
                hc4.Armor /= 2;
                lossHeath = oldValue - hc4.Armor;
                hr6.GetController().UpdateProperty(StatType.MaxHealth);
            };

            // Undo only stops later halving; armor already halved stays halved.
            return ()=>{
                halveActive = false;
            };
        }
        /// <summary>
        /// Follows the halving pattern but doubles Armor and heals by the amount added, so the new
        /// capacity starts filled; e.g. Armor 5 becomes 10 and heals 5.
        /// </summary>
        public static DailyChallengeElement.ActionCallback DoubleHealthOnSpawn(){
            Health2 hc;
            Unit2 hr = GameController.Instance.HeroEntity;
            int healthAdded = 0;
            if(hr != null  && !hr.IsActive){
                hc = hr.FindComponent<Health2>();
                int oldValue = hc.Armor;
                hc.Armor *= 2;
                healthAdded = hc.Armor - oldValue;
                hr.GetController().UpdateProperty(StatType.MaxHealth);
                hr.GetSceneComponent<HealthCmp>().Heal(healthAdded, false);
            }

            bool doubleActive = true;
            UnitSpawnMgr.Instance.HeroSpawned += (Unit2 hr2)=>{
                if(!doubleActive){
                    return;
                }
                Health2 hc2;
                hc2 = hr2.FindComponent<Health2>();
                int oldValue = hc2.Armor;
                hc2.Armor *= 2;
                healthAdded = hc2.Armor - oldValue;
                hr2.GetController().UpdateProperty(StatType.MaxHealth);
                hr2.GetSceneComponent<HealthCmp>().Heal(healthAdded, false);
            };
            
            // Undo only stops later doubling; heroes already doubled keep it.
            return ()=>{
                doubleActive = false;
            };
        }
    }
}
