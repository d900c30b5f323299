/*
 * Holds an inspector-editable array of RegionDef entries in the Chapters field and has no
 * behaviour of its own.
 */
using UnityEngine;

namespace Rebellion
{
    public class Chapter_RegionEditor : MonoBehaviour
    {
        [Header("关卡地区映射")]
        public RegionDef[] Chapters;
    }
}
