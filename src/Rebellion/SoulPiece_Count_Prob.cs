/*
 * Carries one count and its float probability as serializable data, with no logic of its own.
 */
using UnityEngine;
using KVLib;


namespace Rebellion
{
    /// <summary>
    /// 得到灵魂碎片的数量，和其对应的概率区块
    /// </summary>
    [System.Serializable]
    public class SoulPiece_Count_Prob
    {
        public int SoulPieceCount;
        public float SoulPieceProb;
    }
}
