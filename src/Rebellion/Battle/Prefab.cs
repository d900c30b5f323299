/*
 * Loads a Unity resource by path and instantiates it as a GameObject.
 */
using System;
using UnityEngine;

namespace Rebellion.Battle
{
	public class Prefab : MonoBehaviour
	{
		public static GameObject Create(string path, Entity entity, GameObject parent = null)
		{
			return null;
		}

		private static GameObject LoadAndInstantiate(string path)
		{
			UnityEngine.Object resource = Resources.Load(path);
			// A missing resource is logged and yields null instead of throwing.
			if (resource == null)
			{
				Logger.LogError("no exist res path:" + path);
				return null;
			}

			return UnityEngine.Object.Instantiate(resource) as GameObject;
		}
	}
}
