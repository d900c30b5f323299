/*
 * Component that exposes a MapChainConfig instance in the inspector.
 */
using UnityEngine;

namespace Rebellion
{
    public class MapChainConfigEditor : MonoBehaviour
    {
        [Header("房间链配置")] public MapChainConfig MapChainConfig;
    }
}
