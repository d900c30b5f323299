/*
 * Holds player settings backed by PlayerPrefs: the constructor reads stored values once, and each
 * setter writes the new value back and then raises PropertyChanged so listeners can react. Setting
 * an unchanged value does nothing, so there is no save and no event. A static helper switches off
 * every Light component in a GameObject hierarchy.
 */
using DG.Tweening;
using System.ComponentModel;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace Rebellion
{
	public class GameSettings : GameModule, INotifyPropertyChanged
	{
		private const string JoystickModeKey = "JoystickMode";
		private const string MusicKey = "Music";
		private const string SfxKey = "Sfx";
		private const string LightingKey = "Lighting";
		private const string CustomShootDirKey = "CustomShootDir";
		private JoystickMode controlMode;
		private bool lightingEnabled = true;
		private bool musicOn;
		private bool sfxOn;
		private bool customShootDir;
		public JoystickMode ControlMode
		{
			get
			{
				return controlMode;
			}
			set
			{
				if (controlMode == value)
				{
					return;
				}
				controlMode = value;
				// Stored as the enum's integer value, which the constructor casts back.
				PlayerPrefs.SetInt(JoystickModeKey, (int) controlMode);
				OnPropertyChanged(JoystickModeKey);
			}
		}
		public bool MusicOn
		{
			get
			{
				return musicOn;
			}
			set
			{
				if (musicOn == value)
				{
					return;
				}
				musicOn = value;
				PlayerPrefs.SetInt(MusicKey, (musicOn ? 1 : 0));
				OnPropertyChanged("MusicOn");
			}
		}
		public bool SfxOn
		{
			get
			{
				return sfxOn;
			}
			set
			{
				if (sfxOn == value)
				{
					return;
				}
				sfxOn = value;
				PlayerPrefs.SetInt(SfxKey, (sfxOn ? 1 : 0));
				OnPropertyChanged("SfxOn");
			}
		}
		public bool LightingEnabled
		{
			get
			{
				return lightingEnabled;
			}
		}
		public bool CustomShootDir
		{
			get
			{
				return customShootDir;
			}
			set
			{
				if (customShootDir == value)
				{
					return;
				}
				customShootDir = value;
				PlayerPrefs.SetInt(CustomShootDirKey, (customShootDir ? 1 : 0));
				OnPropertyChanged(CustomShootDirKey);
			}
		}
		public GameSettings()
		{
			// With no stored key, GetInt returns 0, so control mode starts at the enum's zero
			// value. The other flags default to 1 (on), and any stored value other than 1 reads as
			// off.
			controlMode = (JoystickMode)PlayerPrefs.GetInt(JoystickModeKey);
			musicOn = (PlayerPrefs.GetInt(MusicKey, 1) == 1);
			sfxOn = (PlayerPrefs.GetInt(SfxKey, 1) == 1);
			customShootDir = (PlayerPrefs.GetInt(CustomShootDirKey, 1) == 1);
		}
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke((object)this, (new PropertyChangedEventArgs(propertyName)));
		}
		public static void DisableLights(GameObject root)
		{
			DisableLightsRecursive(root);
		}
		private static void DisableLightsRecursive(GameObject root)
		{
			if (root == null)
			{
				Debug.LogError("change go null");
				return;
			}
			// Depth-first walk: turns off this object's Light, then recurses into each child, so
			// the whole subtree ends with lights off while the GameObjects themselves stay active.
			Light component = root.GetComponent<Light>();
			if (component != null)
			{
				component.enabled = false;
			}
			if (root.transform.childCount > 0)
			{
				for (int i = 0; i < root.transform.childCount; i++)
				{
					DisableLightsRecursive(root.transform.GetChild(i).gameObject);
				}
			}
		}
	}
}
