/*
 * Shows the end-of-run screen for a daily challenge and lets the player retry or leave.
 * GetHeroData snapshots a live hero's weapons, ornaments, random abilities and tarots into a
 * DailyChallengeResult. Init stores that snapshot, reports the run through
 * ChallengeClient.EndChallenge and lays out one icon row per group. The server's reply comes back
 * through UpdataResult, which fills in the score, time and box rewards. IsBusy is cleared at the
 * end of Init and set by either button, so only one retry or exit can start. A retry respawns the
 * hero from the stored Result in StartGameCallBack and reloads the challenge before the window
 * closes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rebellion.Item;
using Rebellion.AssetBundles;
using LitJson;

namespace Rebellion
{
    public class DailyChallengeEndUI : WindowBase
    {
        /// <summary>
        /// Snapshot of the hero at the end of a run, filled by GetHeroData. The texture lists hold
        /// asset paths used for icons, while Weapon, BackpackWeapon, Ornaments and TarotList keep
        /// the underlying data.
        /// </summary>
        public struct DailyChallengeResult
        {
            /// <summary>
            /// Copied from the hero's Rank and passed back to SpawnHero when the player retries.
            /// </summary>
            public int HeroId;
            public Unit2 HeroData;
            public List<string> ItemTextures;
            public List<string> OrnamentTextures;
            public List<string> WeaponAbilityTextures;
            public List<string> BackpackAbilityTextures;
            public List<string> TarotTextures;
            public bool IsSuccess;
            public WeaponItem Weapon;
            public WeaponItem BackpackWeapon;
            /// <summary>
            /// Has the same length as the hero's ornament slots; empty slots stay null so each
            /// index matches its slot position.
            /// </summary>
            public Inventory[] Ornaments;
            public int HeroLevel;
            /// <summary>
            /// Tarot ids as returned by GetTarotList; TarotTextures holds one icon path per id in
            /// the same order.
            /// </summary>
            public List<string> TarotList;
        }

        private DailyChallengeResult mHeroData;
        public DailyChallengeResult Result { get { return mHeroData; } private set { mHeroData = value; } }

        /// <summary>
        /// Guards both buttons: it is cleared at the end of Init and set as soon as a retry or exit
        /// begins.
        /// </summary>
        private bool mIsBusy;
        public bool IsBusy { get { return mIsBusy; } set { mIsBusy = value; } }

        private RawImage avatar;
        private Transform suceess;
        private Transform failure;

        private Text score;
        private Text time;
        private Transform weaponList;
        private Transform skillList;
        private Transform passiveList;
        private Transform tarotList;
        private Transform reward;

        /// <summary>
        /// The prefab must contain each of these child paths, because every lookup result is used
        /// directly.
        /// </summary>
        private void Awake()
        {
            avatar = transform.Find("AvatarBG/Avatar").GetComponent<RawImage>();
            suceess = transform.Find("Success");
            failure = transform.Find("Failure");

            score = transform.Find("Score").GetComponent<Text>();
            time = transform.Find("Time").GetComponent<Text>();
            weaponList = transform.Find("Panel1/Body/Weapon");
            skillList = transform.Find("Panel1/Body/Ornament");
            passiveList = transform.Find("Panel1/Body/Ability");
            tarotList = transform.Find("Panel2/Body/Tarot");
            reward = transform.Find("Panel2/Body/Reward");
        }

        /// <summary>
        /// Stores the snapshot, submits the run and builds the icon rows; the score, time and
        /// reward counts are left for UpdataResult to fill.
        /// </summary>
        public void Init(DailyChallengeResult heroData, HeroLoadout SelfDailyData)
        {
            Result = heroData;

            var gameController = GameController.Instance;
            string isAbnormal;
            string correctCounts;
            // With no recorded clears, both arrays are sent as the empty JSON array "[]" and the
            // lists are not serialized.
            if (gameController.DailyClearTimes.Count == 0)
            {
                isAbnormal = "[]";
                correctCounts = "[]";
            }
            else
            {
                isAbnormal = JsonMapper.ToJson(gameController.DailyClearTimes);
                correctCounts = JsonMapper.ToJson(gameController.DailyEnterTimes);

                // Lists of different lengths are only logged; the run is still submitted with both
                // arrays as they are.
                if (gameController.DailyEnterTimes.Count != gameController.DailyClearTimes.Count)
                {
                    Debug.LogError("daily no == " + isAbnormal + "," + correctCounts);
                }
            }
            var map = JsonMapper.ToJson(SelfDailyData);

            // The elapsed time sent is DailyFinishTime minus LastFightEndTime, and UpdataResult
            // receives the server's reply.
            ModuleLocator.Get<ChallengeClient>().EndChallenge(isAbnormal, correctCounts, gameController.DailyFinishTime - gameController.LastFightEndTime, map, UpdataResult);

            if(heroData.IsSuccess ==true)
            {
                suceess.gameObject.SetActive(true);
                failure.gameObject.SetActive(false);
            }
            else
            {
                suceess.gameObject.SetActive(false);
                failure.gameObject.SetActive(true);
            }

            //武器
            foreach (var hs in heroData.ItemTextures)
            {
                // Primary and backpack weapon icons fit within a 140 by 65 box, ornament and
                // ability icons within 65 by 65, and tarot icons within 90 by 132.
                var icon = GetItemIcon(hs,new Vector2(140,65));
                icon.transform.SetParent(weaponList,false);
            }

            //器械
            foreach (var hs in heroData.OrnamentTextures)
            {
                var icon = GetItemIcon(hs, new Vector2(65, 65));
                icon.transform.SetParent(skillList, false);
            }

            //被动
            foreach (var hs in heroData.WeaponAbilityTextures)
            {
                var icon = GetItemIcon(hs, new Vector2(65, 65));
                // Weapon abilities and backpack abilities share the passiveList row, with weapon
                // abilities placed first.
                icon.transform.SetParent(passiveList, false);
            }

            //被动1
            foreach (var hs in heroData.BackpackAbilityTextures)
            {
                var icon = GetItemIcon(hs, new Vector2(65, 65));
                icon.transform.SetParent(passiveList, false);
            }

            //tarot
            foreach (var hs in heroData.TarotTextures)
            {
                var icon = GetItemIcon(hs, new Vector2(90, 132));
                icon.transform.SetParent(tarotList, false);
            }

            //avatar
            var playerMgr = ModuleLocator.Get<LoginManager>();
            // The avatar texture is assigned later, in OnLoadAvatarFinish, once LoadTexture
            // delivers it.
            playerMgr.LoadTexture(playerMgr.Avatar, OnLoadAvatarFinish);

            IsBusy = false;
        }

        /// <summary>
        /// Loads the sprite and creates an unparented Image sized to fit inside resolution while
        /// keeping the sprite's aspect ratio. For example, a 100 by 50 sprite (ratio 0.5) in a 140
        /// by 65 box (ratio 0.464) is relatively taller than the box, so it gets height 65 and
        /// width 130. A 200 by 50 sprite (ratio 0.25) gets width 140 and height 35.
        /// </summary>
        private Image GetItemIcon(string path, Vector2 resolution)
        {
            //icon
            Sprite sprite = AssetBundleManager.LoadAsset<Sprite>(path);

            Vector2 size = sprite.textureRect.size;
            float ratio = size.y / size.x;
            float targetPercent = resolution.y / resolution.x;

            GameObject go = new GameObject();
            var img = go.AddComponent<Image>();
            img.sprite = sprite;
            // Icons are for display only and do not intercept clicks.
            img.raycastTarget = false;

            if (ratio > targetPercent)
            {
                float newHeight = resolution.y;
                float newWidth = newHeight / ratio;
                img.rectTransform.sizeDelta = new Vector2(newWidth, newHeight);
            }
            else
            {
                float newWidth = resolution.x;
                float newHeight = newWidth * ratio;
                img.rectTransform.sizeDelta = new Vector2(newWidth, newHeight);
            }

            return img;
        }

        public void OnTryAgainClick()
        {
            // IsBusy stays true after a retry starts; only the next Init clears it.
            if (IsBusy)
                return;
            // Removes the current creeps before calling StartGame; the hero itself is respawned in
            // StartGameCallBack.
            GameController.Instance.ClearAllCreep();
            ModuleLocator.Get<ChallengeClient>().StartGame(StartGameCallBack);
            IsBusy = true;
        }

        public void OnExitClick()
        {
            if (IsBusy)
                return;

            Singleton<SoundManager>.Instance.PlaySound(9008, false);

            CloseWindow();
            // Restores normal time before the scene load so the "Game" scene does not start paused
            // or at a changed speed.
            Time.timeScale = 1;
            UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
            IsBusy = true;
        }

        /// <summary>
        /// Builds a DailyChallengeResult from a live hero. Every texture list is created empty, so
        /// Init can iterate over them even when the hero has nothing in a slot.
        /// </summary>
        public static DailyChallengeResult GetHeroData(Unit2 hero, bool success)
        {
            var data = new DailyChallengeResult();
            data.HeroId = hero.Rank;
            data.IsSuccess = success;
            data.ItemTextures = new List<string>();
            data.OrnamentTextures = new List<string>();
            data.WeaponAbilityTextures = new List<string>();
            data.BackpackAbilityTextures = new List<string>();
            data.TarotTextures = new List<string>();

            var heroCmp = hero.GetSceneComponent<HeroCmp>();
            var heroWeaponCmp = hero.GetSceneComponent<HeroWeaponCmp>();

            data.HeroData = heroCmp.HeroUnit;
            var levelStat = hero.FindComponent<SingleStat>();
            data.HeroLevel = levelStat.Value;

            WeaponItem weapon = null;
            WeaponItem backpackWeapon = null;
            // Slot 0 is the primary weapon. Its texture goes first in ItemTextures, followed by
            // backpack weapon 0 if there is one.
            weapon = heroWeaponCmp.GetWeapon(0);
            data.Weapon = weapon;

            if (weapon != null)
            {
                data.ItemTextures.Add(weapon.WeaponData.Texture);
            }

            if (heroWeaponCmp.BackpackWeapons.Count > 0)
            {
                backpackWeapon = heroWeaponCmp.GetBackpackWeapon(0);
                data.BackpackWeapon = backpackWeapon;
                data.ItemTextures.Add(backpackWeapon.WeaponData.Texture);
            }

            var ornaments = heroWeaponCmp.GetOrnaments();
            data.Ornaments = new Inventory[ornaments.Length];
            for (int i = 0; i < ornaments.Length; i++)
            {
                var ornament = ornaments[i];
                // Empty ornament slots add no texture, so OrnamentTextures can be shorter than
                // Ornaments.
                if (ornament != null && ornament.Items.Count > 0)
                {
                    data.OrnamentTextures.Add(ornament.Items[0].ItemDataBase.Texture);
                    // Stores a Clone of the inventory rather than the hero's own instance.
                    data.Ornaments[i] = ornament.Clone();
                }
            }
            if (weapon != null)
            {
                // Null ability entries are skipped; each remaining entry contributes its
                // AbilityTexture string.
                var randomDatas = weapon.RandomAbilityDatas;
                if (randomDatas != null)
                {
                    foreach (var ra in randomDatas)
                    {
                        if (ra != null)
                        {
                            data.WeaponAbilityTextures.Add(ra["AbilityTexture"].GetString());
                        }
                    }
                }
            }
            if (backpackWeapon != null)
            {
                var randomDatas = backpackWeapon.RandomAbilityDatas;
                if (randomDatas != null)
                {
                    foreach (var ra in randomDatas)
                    {
                        if (ra != null)
                        {
                            data.BackpackAbilityTextures.Add(ra["AbilityTexture"].GetString());
                        }
                    }
                }
            }

            var tarots = heroCmp.GetTarotList();
            data.TarotList = tarots;

            foreach (var t in tarots)
            {
                // Each tarot id is looked up in the "Tarot/tarot_abilities" config to get its icon
                // path.
                var temp = ConfigManager.Instance.GetAbility("Tarot/tarot_abilities", t);
                data.TarotTextures.Add(temp["AbilityTexture"].GetString());
            }

            return data;
        }

        /// <summary>
        /// Unity's overloaded null check also treats a destroyed RawImage as null, so a texture
        /// that arrives after the window is gone is dropped.
        /// </summary>
        private void OnLoadAvatarFinish(Texture2D obj)
        {
            if (this.avatar != null)
            {
                this.avatar.texture = obj;
            }
        }

        /// <summary>
        /// Runs when StartGame completes. It spawns a new hero at the centre of room 0, gives it
        /// the saved HeroData, and resets daily-mode state: 2 lives, 0 deaths, challenges
        /// deactivated and normal time.
        /// </summary>
        private void StartGameCallBack()
        {
            var r = UnitSpawnMgr.Instance.SpawnHero(Result.HeroId, MapSystem.Instance2.Maps.GetRoom(0).WorldBounds.center, true);
            var heroCmp = r.GetComponent<HeroCmp>();
            heroCmp.HeroUnit = Result.HeroData;
            GameController.Instance.GameMode = GameMode.Daily;
            GameController.Instance.RemainingLife = 2;
            GameController.Instance.DeathCount = 0;
            GameController.Instance.DailyChallenge.DeactivateChallenges();
            Time.timeScale = 1;
            // The window closes and the camera moves to the hero only after the challenge has
            // finished loading.
            GameController.Instance
                .LoadDailyChallenge(1, 1, Direction2.Bottom, -1, true)
                .Then(loaded =>
                {
                    CloseWindow();
                    CameraController.Instance.LookAt(heroCmp.CameraLookAt.position);
                    CameraController.Instance.FollowTarget = heroCmp.CameraLookAt;
                });
        }

        /// <summary>
        /// Fills the result panel from the server's reply to EndChallenge.
        /// </summary>
        private void UpdataResult(int normalBoxCoin, int goldBoxCoin, int points, double seconds, bool newRecord)
        {
            score.text = points.ToString();
            System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(seconds);
            string strTime = timeSpan.ToString();
            int index = strTime.IndexOf('.');
            // TimeSpan.ToString prints a nonzero fraction as seven digits, so cutting at the dot
            // plus three keeps two of them. For example, 75.5 seconds gives "00:01:15.5000000";
            // the dot is at index 8, so the text becomes "00:01:15.50". Whole seconds have no dot
            // and are shown unchanged.
            time.text = index >= 0 ? strTime.Substring(0, index + 3) : strTime;

            // Box counts are shown with an "X" prefix, so 3 becomes "X3".
            reward.Find("Num").GetComponent<Text>().text = "X" + normalBoxCoin;
            reward.Find("Num2").GetComponent<Text>().text = "X" + goldBoxCoin;

        }
    }
}
