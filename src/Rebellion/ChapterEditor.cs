/*
 * Holds an inspector-editable array of chapter configurations and has no behaviour of its own.
 */
using UnityEngine;

namespace Rebellion
{
    public class ChapterEditor : MonoBehaviour
    {
        [Header("关卡配置")]
        public ChapterConfig[] ChapterConfigs;
    }
}
