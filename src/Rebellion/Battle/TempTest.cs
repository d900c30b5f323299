/*
 * MonoBehaviour with small experiments whose results are logged. Update polls the Space key and
 * calls Fly, which moves Target to the other side of x = 0 and activates it. The other methods log
 * results from binary parsing, float-to-fixed-point rounding, byte-level views of a float, decimal
 * construction, JSON output from two libraries and a sorted-key MD5 request signature.
 */
using LitJson;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Rebellion.Battle
{
    public class TempTest : MonoBehaviour
    {
        public GameObject obj; 
        public GameObject Target;
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                Fly();
            }
        }

        // Convert 二进制 to sbyte
        void Test()
        {

            // Parsing eight ones in base 2 into a signed byte reads them as two's complement, so
            // the value logged is -1.
            Debug.Log(Convert.ToSByte("11111111", 2));
        }

        void test()
        {
            int Q = 16;
            float f1 = 0.5f;
            // With Q = 16, 0.5 * 65536 = 32768 is stored in L.
            long L = (long)(f1 * (1 << Q));
            f1 = L * (1 >> Q);
            Debug.Log($"{L},{f1}");
        }

        void Test1()
        {
            Byte[] B = BitConverter.GetBytes(1234.5f);

            Debug.Log(GetBinary(B));

        }

        void Test2()
        {
            float f = Mathf.PI;
            long L = 4096;
            // PI * 4096 ≈ 12867.96 is truncated to 12867, and dividing back gives about 3.141357.
            // The difference shows rounding error below 1/4096, which is the 2^-12 logged next.
            long L1 = (long)(f * L);
            float f1 = (float)(L1) / (float)(L);
            Debug.Log(f);
            Debug.Log(f1);
            Debug.Log(L1);
            Debug.Log(Mathf.Pow(2, -12));
            Debug.Log(0);

            var A = Fixed.Create(1);

            Debug.Log(A);
        }

        /// <summary>
        /// Writes the bytes most significant first. On little-endian machines it walks the array
        /// backwards, and each byte is padded to eight digits and followed by a comma, including a
        /// trailing one. Example: byte 5 becomes "101", then "00000101,".
        /// </summary>
        string GetBinary(Byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                int index = i;
                if (BitConverter.IsLittleEndian)
                {
                    index = bytes.Length - 1 - i;
                }

                string strResult = Convert.ToString(bytes[index], 2);
                strResult = strResult.Insert(0, new string('0', 8 - strResult.Length));

                sb.Append(strResult + ",");


            }

            return sb.ToString();
        }

        void TestBigint()
        {
            // The decimal is built from three 32-bit parts of a 96-bit integer, with the sign flag
            // and a scale of 28, so its value is that integer divided by 10^28.
            FixedDecimal value = FixedDecimal.FromValue(new decimal(1102470953, 185874565, 1703060790, false, 28));

            Debug.Log($"{value.ToString()},{FixedDecimal.DefaultValue}");
            Debug.Log(FixedDecimal.DefaultText);
        }

        void TestJson()
        {
            List<int> li = new List<int>();
            li.Add(1);
            li.Add(2);
            li.Add(3);
            Debug.Log(JsonMapper.ToJson(li));

            Dictionary<string, int> dic = new Dictionary<string, int>();

            // The key is the string "1", so the same dictionary can be serialized by both
            // Newtonsoft and LitJson for comparison.
            dic.Add((1).ToString(), 1);

            Debug.Log(JsonConvert.SerializeObject(dic));
            Debug.Log(JsonMapper.ToJson(dic));

            Debug.Log(JsonMapper.ToJson(new DailyChallengeEndUI.DailyChallengeResult()));
        }

        void TestSign()
        {
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("uuid", "00000000-0000-0000-0000-000000000000");
            para.Add("version", GameConfig.Version);
            para.Add("session", "SESSION_PLACEHOLDER");
            string clientSecret = "CLIENT_SECRET_PLACEHOLDER";
            ulong _time = 1569500193;
            para.Add("_time", _time.ToString());
            List<string> keys = new List<string>();
            foreach (var item in para)
            {
                keys.Add(item.Key);
            }
            // Parameters are joined in sorted key order, so the signature doesn't depend on the
            // order they were added.
            keys.Sort();
            foreach (var item in keys)
            {
                Debug.Log("Sort:" + item);
            }
            StringBuilder concatStr = new StringBuilder();
            // The secret is placed in front of the "key=value&key=value" string before hashing,
            // and is not part of the parameters.
            concatStr.Append(clientSecret);
            for (int i = 0, count = keys.Count; i < count; i++)
            {
                string key = keys[i];
                concatStr.Append(key);
                concatStr.Append("=");
                concatStr.Append(para[key]);
                if (i != count - 1)
                {
                    concatStr.Append("&");
                }
            }
            // ToString(start, length) skips the secret prefix, so the log shows only the parameter
            // string.
            Debug.Log("concatStr:" + concatStr.ToString(clientSecret.Length, concatStr.Length - clientSecret.Length));
            string sign = global::Utils.GeometryUtils.Md5Hex(concatStr.ToString());
            Debug.Log("sign:" + sign);
            // The signature is added only when absent, so an existing _sign value is kept.
            if (!para.ContainsKey("_sign"))
            {
                para.Add("_sign", sign);
            }

            Debug.Log("md5:" + global::Utils.GeometryUtils.Md5Hex(""));
        }



        void Fly()
        {
            var pos = Target.transform.position;
            // Any x above 0 moves Target to -5, and 0 or below moves it to 5, so each Space press
            // swaps sides.
            pos.x = pos.x > 0 ? -5 : 5;
            Target.transform.position = pos;
            Target.SetActive(true);
        }
    }
}
