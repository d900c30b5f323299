/*
 * Shows one row of the daily leaderboard: rank, name, score, avatar and, for ranks 1 to 10, a
 * reward badge. The child widgets are found lazily by Init, which only succeeds while the object
 * is active. For that reason every entry point calls Init first and stops if it still failed.
 * ScrollCellIndex pulls the entry for DailyChallengeUI.lookingDay from ChallengeClient and falls
 * back to a blank row that shows just the rank.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebellion.AssetBundles;

namespace Rebellion
{
    public class DailyChallengeItem : MonoBehaviour
    {
        /// <summary>
        /// Reward amounts indexed by rank minus one: first place gets 50, second 40, third 30,
        /// fourth 20, fifth 10, and sixth to tenth 5 each.
        /// </summary>
        private static int[] AwardCounts = new int[]
        {
            50,
            40,
            30,
            20,
            10,
            5,
            5,
            5,
            5,
            5
        };

        private Text no;
        private Text pname;
        private Text score;
        private RawImage icon;
        private int cellIndex;
        private bool initialized;
        private Transform award;

        private void Awake()
        {
            Init();
        }

        private void ScrollCellIndex(int index)
        {

            // The index is zero-based; the displayed rank is index + 1.
            this.cellIndex = index;

            Init();
            if (!this.initialized) return;
            var data = ModuleLocator.Get<ChallengeClient>().GetEntry(DailyChallengeUI.lookingDay, index);
            if (data != null)
            {
                SetContent(data);
            }
            else
            {
                no.text = (index + 1).ToString();
                pname.text = "";
                score.text = "";
                if (icon != null)
                {
                    icon.texture = null;
                }

                // The named argument selects the int overload rather than SetAwardVisible(bool).
                SetAwardVisible(no: index + 1);

            }

        }

        private void Init()
        {
            // Finding the children is deferred until the object is active in the hierarchy. While
            // it is inactive, initialized stays false and callers return without touching the
            // fields.
            if (!this.initialized && gameObject.activeInHierarchy)
            {
                no = transform.Find("No/Text").GetComponent<Text>();
                pname = transform.Find("Name").GetComponent<Text>();
                score = transform.Find("Score").GetComponent<Text>();
                icon = transform.Find("Icon").GetComponent<RawImage>();

                award = transform.Find("award");
                this.initialized = true;
            }

        }

        public void SetContent(string no, string pname, string score, string iconUrl)
        {

            Init();
            if (!this.initialized) return;
            this.no.text = no;
            this.pname.text = pname;
            this.score.text = score;

            // The avatar is loaded through LoginManager and assigned in OnLoadAvatarFinish.
            ModuleLocator.Get<LoginManager>().LoadTexture(iconUrl, OnLoadAvatarFinish);

            int number;
            // Only a numeric rank string updates the reward badge; any other text leaves the badge
            // in its previous state.
            if (int.TryParse(no, out number))
            {
                if (award != null)
                {
                    SetAwardVisible(no: number);
                }
            }
        }

        private void SetAwardVisible(int no)
        {
            // Ranks above 10 hide the reward, and so does 0: the player's own row when the day's list lacks the player.
            if (no < 1 || no > 10)
            {
                award.gameObject.SetActive(false);
                return;
            }
            award.gameObject.SetActive(true);

            GameObject large = award.Find("bg1").gameObject;
            GameObject small = award.Find("bg2").gameObject;

            GameObject diamond = award.Find("Icon1").gameObject;
            GameObject copper = award.Find("Icon2").gameObject;
            GameObject medal = award.Find("Icon3").gameObject;

            award.Find("count").GetComponent<Text>().text = AwardCounts[no - 1].ToString();
            // Ranks 1 to 3 use the large background, with the diamond icon for rank 1 and the
            // copper icon for ranks 2 and 3. Ranks 4 to 10 use the small background and the medal
            // icon.
            if (no <= 3)
            {
                large.SetActive(true);
                small.SetActive(false);
                if (no == 1)
                {
                    diamond.SetActive(true);
                    copper.SetActive(false);
                    medal.SetActive(false);
                }
                else
                {
                    diamond.SetActive(false);
                    copper.SetActive(true);
                    medal.SetActive(false);
                }
            }
            else
            {
                large.SetActive(false);
                small.SetActive(true);
                diamond.SetActive(false);
                copper.SetActive(false);
                medal.SetActive(true);
            }
        }

        public void SetContent(UnitProfile data)
        {
            // UnitProfile fields map as follows: MaxCount to the rank, Description to the name,
            // Cost to the score and Title to the avatar URL.
            if (data != null) SetContent(data.MaxCount.ToString(), data.Description, data.Cost.ToString(), data.Title);
        }

        public void SetAwardVisible(bool visible)
        {
            if (!this.initialized) Init();
            if (this.initialized && award != null)
            {
                award.gameObject.SetActive(visible);
            }
        }

        /// <summary>
        /// Clears the name, score and avatar but leaves the rank text and reward badge as they
        /// were.
        /// </summary>
        public void First10Reset()
        {
            if (!this.initialized) Init();
            if (this.initialized)
            {
                pname.text = "";
                score.text = "";
                if (icon != null)
                {
                    icon.texture = null;
                }
            }
        }

        private void OnLoadAvatarFinish(Texture2D obj)
        {
            // The Unity null check also skips the assignment if the row was destroyed before the
            // texture arrived.
            if (this.icon != null)
            {
                this.icon.texture = obj;
            }
        }

    }
}
