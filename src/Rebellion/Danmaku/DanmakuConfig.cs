using System;
using UnityEngine;

namespace Rebellion.Danmaku
{
    /// <summary>
    /// One danmaku of a DanmakuCmp: the name of its danmaku config and the transform it fires around.
    /// </summary>
    [Serializable]
    public class DanmakuConfig
    {
        public string DanmakuName;

        public Transform Center;
    }
}
