using UnityEngine;

namespace Rebellion.Battle
{
	public class SaveData
	{
		public static string GetString(string key)
		{
			return "";
		}

		public static void SetString(string key, string value)
		{
		}

		public static void SetFloat(float value)
		{
		}
	}
}
