/*
 * Lets a designer look up, from the inspector, each chapter whose monster list contains a given
 * monster id. For every match it logs the chapter number, the monster's name and id, and its count
 * range.
 */
using UnityEngine;

namespace Rebellion
{
    public class Chapter_MonstersEditor : MonoBehaviour
    {
        /// <summary>
        /// 属性
        /// </summary>
        [Header("查找怪物")]
        [InspectorLabel("FindMonsterById")]
        [SerializeField]
        private int _monsterId;

        public int MonsterId
        {
            // Setting the id runs the search at once; there is no getter, so the stored value is
            // read only by OperatorFindMonster.
            set
            {
                _monsterId = value;
                OperatorFindMonster();
            }
        }

        // 剧情怪物映射
        [Header("关卡怪物映射")]
        public Chapter_Monsters[] Chapter_Monsters;

        public void OperatorFindMonster()
        {
            foreach (var chapter_Monster in Chapter_Monsters)
            {
                foreach (var monster in chapter_Monster.Monsters)
                {
                    // Every chapter is scanned without stopping at the first hit, so a monster
                    // listed in several chapters, or twice in one, is logged once per entry; when
                    // nothing matches, nothing is logged.
                    if (monster.Id == _monsterId)
                    {
                        Debug.Log("出现关卡：" + chapter_Monster.Chapter.Upper + "-" + chapter_Monster.Chapter.Lower +
                            ", 名字：" + monster.Name + "Id：" + monster.Id
                            + ", 最小数量：" + monster.MinCount + ", 最大数量：" + monster.MaxCount);
                    }
                }
            }
        }

    }
}
