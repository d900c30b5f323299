/*
 * Shows a level as a row of child objects, with one child active per level.
 */
using UnityEngine;

namespace Rebellion
{
    public sealed class HeroLevelUI : MonoBehaviour
    {
        public int Level
        {
            get { return this.level; }
            set
            {
                if (level == value)
                {
                    return;
                }

                this.level = value;

                // Example: with GameConfig.ConfigInt02 at 5 and Level 3, children 0 to 2 are shown
                // and 3 to 4 hidden. Children at index ConfigInt02 or beyond are never touched.
                for (int i = 0; i < GameConfig.ConfigInt02; i++)
                {
                    if (i < transform.childCount)
                    {
                        if (i < level)
                        {
                            transform.GetChild(i).gameObject.SetActive(true);
                        }
                        else
                        {
                            transform.GetChild(i).gameObject.SetActive(false);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Starts at 0, so a first assignment of 0 leaves the children as they are.
        /// </summary>
        int level = 0;
    }
}
