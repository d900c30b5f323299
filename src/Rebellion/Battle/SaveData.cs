/*
 * Thin wrapper over PlayerPrefs for string values; a missing key returns the default given to
 * GetString.
 */
using UnityEngine;

namespace Rebellion.Battle
{
	public class SaveData
	{
		public static string GetString(string key)
		{
			return PlayerPrefs.GetString(key, "");
		}

		public static void SetString(string key, string value)
		{
			PlayerPrefs.SetString(key, value);
		}

		public static void SetFloat(float value)
		{
		}
	}
}
