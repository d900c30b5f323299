/*
 * Serializable monster entry holding a name, an id and the minimum and maximum count for that
 * monster.
 */
using System;
using UnityEngine;

namespace Rebellion
{
    [Serializable]
    public class Monster
    {
        [InspectorText("怪物名字")]
        public string Name;
        [InspectorText("怪物id")]
        public int Id;
        [InspectorText("该怪物最少数量")]
        public int MinCount;
        [InspectorText("该怪物最多数量")]
        public int MaxCount;
    }
}
