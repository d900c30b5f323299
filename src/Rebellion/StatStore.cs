/*
 * Static key-value store that the stat classes use for encoded numbers. Each key gets a fixed
 * random offset on first use, which ToStoredValue adds and ToDisplayValue removes. Each save also
 * draws a fresh random salt and stores value plus salt, so callers can check a local copy by
 * comparing it plus GetSalt against GetTotal. All state is static and shared across every instance
 * and key.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    public class StatStore
    {
        /// <summary>
        /// Fixed per-key offset, created once by GetOrCreateOffset and never replaced.
        /// </summary>
        private static Dictionary<string, int> prefsOffsetDic = new Dictionary<string, int>();
        /// <summary>
        /// Per-key salt, redrawn on every SaveValue and read back by GetSalt. The int and float
        /// saves share this dictionary.
        /// </summary>
        private static Dictionary<string, int> prefsChangeValueDic = new Dictionary<string, int>();
        /// <summary>
        /// Per-key int total: the saved value plus its current salt.
        /// </summary>
        private static Dictionary<string, int> prefsValueDic = new Dictionary<string, int>();
        private static Dictionary<string, float> prefsFloatValueDic = new Dictionary<string, float>();

        /// <summary>
        /// 設定數值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SaveValue(string key, int value)
        {
            // A fresh salt on every save means the stored total changes even when the same value
            // is saved again. The indexer overwrites any earlier entry.
            int curr = global::Utils.GeometryUtils.RandomOffset();
            prefsChangeValueDic[key] = curr;
            prefsValueDic[key] = value + curr;
        }

        /// <summary>
        /// 設定數值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SaveValue(string key, float value)
        {
            int curr = global::Utils.GeometryUtils.RandomOffset();
            prefsChangeValueDic[key] = curr;
            prefsFloatValueDic[key] = value + curr;
        }

        /// <summary>
        /// 取值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static int GetTotal(string key)
        {
            int value = 0;
            // TryGetValue leaves 0 for an unknown key, so a key that was never saved reads as 0.
            // GetTotalFloat and GetSalt behave the same way.
            prefsValueDic.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// 取值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static float GetTotalFloat(string key)
        {
            float value = 0;
            prefsFloatValueDic.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// 讀取
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static int GetSalt(string key)
        {
            int value = 0;
            prefsChangeValueDic.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// 讀取
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static int GetOrCreateOffset(string key)
        {
            int ChangeValue = 0;
            // Only the first call for a key draws an offset; later calls return the same one. This
            // keeps ToStoredValue and ToDisplayValue inverse, so offset 7 turns 50 into 57 and
            // back to 50.
            if (!prefsOffsetDic.TryGetValue(key, out ChangeValue))
            {
                ChangeValue = global::Utils.GeometryUtils.RandomOffset();
                prefsOffsetDic.Add(key, ChangeValue);
            }

            return ChangeValue;
        }

        /// <summary>
        /// 轉碼值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int ToDisplayValue(string key, int value)
        {
            // Subtracts the key's offset, creating one first if the key has none yet.
            return value - GetOrCreateOffset(key);
        }


        /// <summary>
        /// 轉碼值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int ToStoredValue(string key, int value)
        {
            return value + GetOrCreateOffset(key);
        }

        /// <summary>
        /// 轉碼值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static float ToDisplayFloat(string key, float value)
        {
            return value - GetOrCreateOffset(key);
        }


        /// <summary>
        /// 轉碼值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static float ToStoredFloat(string key, float value)
        {
            // The int offset is added to a float, so the float round trip depends on float
            // arithmetic.
            return value + GetOrCreateOffset(key);
        }
    }
}
