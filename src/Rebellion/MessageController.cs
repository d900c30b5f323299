/*
 * A UI dialog that writes text into its Text component, optionally clearing it after a given time,
 * and builds debug readouts of the game state. While the map system reports IsEntering, Update
 * counts down and once per second rebuilds a compact comma-separated code string with
 * ShowGameInfoWithCode, shown with no timeout. ShowGameInfo builds a longer labelled readout,
 * either for the base level (level 1) or for the current room in later levels, with weapon damage
 * values and the room's monsters. Both read from the GameController, MapSystem and PlayerProfile
 * singletons.
 */
using Rebellion.Item;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    public class MessageController : GameDialogBase
    {
        /// <summary>
        /// Countdown in seconds, so the first refresh comes one second after entering begins.
        /// </summary>
        float delayTime = 1f;

        Text message;

        protected override void Awake()
        {
            base.Awake();
            // Requires a Text component on the same GameObject.
            message = GetComponent<Text>();
        }

        void Update()
        {
            if (MapSystem.Instance2.IsEntering)
            {
                delayTime -= Time.deltaTime;
                if (delayTime <= 0)
                {
                    ShowGameInfoWithCode();
                    // Resetting to 1 instead of adding drops any overshoot from a long frame: a
                    // value of -0.2 becomes 1, not 0.8.
                    delayTime = 1;
                }
            }
        }

        public void SetMessage(string str, float showDuration)
        {
            message.text = str;
            // A zero or negative duration leaves the text showing until the next SetMessage.
            if (showDuration > 0)
            {
                StartCoroutine(DisappearMessage(showDuration));
            }
        }

        IEnumerator DisappearMessage(float showDuration)
        {
            yield return new WaitForSeconds(showDuration);
            // Clears whatever text is showing when the wait ends, even if it was set later.
            message.text = "";
        }

        /// <summary>
        /// 显示游戏信息（调试使用）
        /// </summary>
        public void ShowGameInfo(float showDuration = 5f)
        {
            var gc = GameController.Instance;
            var mapSystem = MapSystem.Instance2;
            var hero = gc.HeroEntity;

            string str = "";
            // Level 1 is the base, so no room or spawn data is added.
            if (mapSystem.Maps.currentLevel == 1)
            {
                str += "当前关卡: 基地\n";

                str += "英雄信息: Id:" + hero.Rank + ",";
                WeaponItem weaponData = hero.GetSceneComponent<WeaponCmp>().GetWeapon(0);
                str += "武器id: " + weaponData.Id + "\n";

                // Damage values are listed with a trailing comma, for example 10 and 20 give
                // [10,20,].
                System.Text.StringBuilder builder = new System.Text.StringBuilder(100);
                builder.Append("[");
                foreach(int d in weaponData.WeaponData.Damage)
                {
                    builder.Append(d).Append(",");
                }
                builder.Append("]\n");
                str += "武器伤害 " + builder.ToString();

                HeroCmp _hCmp= hero.GetSceneComponent<HeroCmp>();
                str += "宠物信息: Id:" + _hCmp.HeroUnit.Rank +"\n";
            }
            else if (mapSystem.Maps.currentLevel >= 1)
            {
                // Level 1 is caught first, so this branch runs only for levels above 1. Level 0 or
                // below leaves str empty, and SetMessage then blanks the text.
                Room cfgRoom = mapSystem.Maps.CurrentRoom; 
                str += "当前关卡:" + mapSystem.ChapterIndex + "-" + mapSystem.RegionIndex + "\n";
                str += "当前房间:" + mapSystem.Maps.CurrentRoomIndex + ", 房间名：" + cfgRoom.Description + ", 房间类型:"+ cfgRoom.Kind + "\n";

                str += "英雄信息: Id:" + hero.Rank + ",";
                WeaponItem weaponData = hero.GetSceneComponent<WeaponCmp>().GetWeapon(0);
                str += "武器id: " + weaponData.Id + "\n";

                System.Text.StringBuilder builder = new System.Text.StringBuilder(100);
                builder.Append("[");
                foreach (int d in weaponData.WeaponData.Damage)
                {
                    builder.Append(d).Append(",");
                }
                builder.Append("]\n");
                str += "武器伤害 "+ builder.ToString() ;

                HeroCmp _hCmp = hero.GetSceneComponent<HeroCmp>();
                str += "宠物信息: Id:" + _hCmp.HeroUnit.Rank + "\n";

                if (cfgRoom.Names!=null)
                {
                    // UnitThreshold counts from 1: a value of 1 reads Names[0].
                    String cfgSql = cfgRoom.Names[cfgRoom.UnitThreshold - 1];
                    str += "怪物出生信息: 怪物出生配置编号: "+ cfgSql + "\n";
                }

                if (cfgRoom.UnitCount > 0)
                {
                    str += "怪物数量: " + cfgRoom.UnitCount + "\n";
                    // Monster names are appended with trailing commas and no final newline.
                    foreach (UnitController monster in cfgRoom.Units)
                    {
                        str += monster.name + ",";
                    }
                    
                }
            }

            SetMessage(str, showDuration);
        }

        /// <summary>
        /// 按照约定的显示格式显示游戏信息（调试使用）
        /// </summary>
        public void ShowGameInfoWithCode()
        {
            var hero = GameController.Instance.HeroEntity;
            // Returning here leaves the previous text on screen.
            if (hero == null || hero.IsActive) return;
            var mapSystem = MapSystem.Instance2;

            string str = "";
            // The fields come in this order: main weapon id, backpack weapon id, hero Rank, pet
            // item count, pet level, then either 00 or the room suffix and spawn name. Missing
            // weapons or pet data drop their fields instead of leaving blanks, so later positions
            // shift.
            HeroWeaponCmp cmp = hero.GetSceneComponent<HeroWeaponCmp>();
            AbilityCmp acmp = hero.GetSceneComponent<AbilityCmp>();
            acmp.GetAbilities();

            var weaponData = cmp.GetWeapon(0);
            if (weaponData != null)
            {
                str += weaponData.Id + ",";
            }

            var backpackWeapon = cmp.GetBackpackWeapon(0);
            if (backpackWeapon != null)
            {
                str += backpackWeapon.Id + ",";
            }

            str += hero.Rank + ",";

            // Save data is looked up by the hero's Rank.
            HeroSaveData petData = PlayerProfile.Instance.GetHero(hero.Rank);
            if (petData != null)
            {
                str += petData.ItemIds.Count + ",";
                str += petData.Level + ",";
            }

            if (mapSystem.Maps.currentLevel == 1)
            {
                str += "00";
            }
            else if(mapSystem.Maps.currentLevel > 1 && mapSystem.Maps.CurrentRoomIndex != -1)
            {
                // At levels above 1 with a room index of -1, nothing more is appended.
                Room configData = mapSystem.Maps.CurrentRoom;
                string type = configData.Description;
                string regionTypeCode = mapSystem.GetChapter_Region(mapSystem.ChapterIndex, GameController.Instance.GameMode).RegionType;
                // Drops the first regionTypeCode.Length characters of the description: with a
                // 2-character code, a 6-character description keeps its last 4.
                str += type.Substring(regionTypeCode.Length) + ",";
                if (configData.Names != null&& configData.Names.Length>0)
                {
                    // An empty or null Names array adds no spawn name, and UnitThreshold again
                    // counts from 1.
                    str += configData.Names[configData.UnitThreshold - 1];
                }
            }

            // -1 keeps the string up until the next once-per-second refresh replaces it.
            SetMessage(str, -1f);
        }
    }
}
