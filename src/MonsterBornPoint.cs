/*
 * A serializable list of monster entries, each with an id, name and count, editable in the
 * Inspector.
 */
using UnityEngine;

public class MonsterBornPoint : MonoBehaviour
{
    [System.Serializable]
    public struct Monster {
        public int MonsterId;
        public string MonsterName;
        public int MonsterCount;
    }
    public Monster[] Monsters;
}
