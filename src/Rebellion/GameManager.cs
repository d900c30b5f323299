/*
 * Boots the game as a persistent singleton that registers services with ModuleLocator in stages
 * and manages the local save database. Awake defers DelayInit by one frame to create the database
 * and register base modules. ResUpdateFinish then registers session modules and waits for config
 * loading, after which InitSystem runs and GAME_INIT_FINISH is raised. A DataChanged handler sets
 * _newSaveVersion, and upload or download clears it; DownloadSave overwrites the database file and
 * rebuilds dependent modules through ReloadGame.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using Promises;
using LitJson;
using Rebellion;
using SQLite4Unity3d;
using UnityEngine;
using Debug = UnityEngine.Debug;
using File = System.IO.File;

namespace Rebellion
{
	public class GameManager : MonoBehaviour
	{
		[HideInInspector]
		public GameMode Mode;
		
		private object _lock = new object();
		
		/// <summary>
		/// Tracks whether the database's EncodedValue4 setting is 1. It is set when database data
		/// changes and cleared after a save upload or download.
		/// </summary>
		private bool _newSaveVersion = false;

		private static GameManager _instance;

		private GameSave _gameSave;

		private Stopwatch _stopwatch;

		private bool _isInitFinish = false;
        
		/// <summary>
		/// On first access with no instance, creates a GameObject carrying GameManager and Loom;
		/// AddComponent runs Awake at once, marking it DontDestroyOnLoad.
		/// </summary>
		public static GameManager Instance
		{
			get
			{
				if (_instance == null)
				{
					var go = new GameObject("GameManager");
					_instance = go.AddComponent<GameManager>();
					go.AddComponent<Loom>();
				}

				return _instance;
			}
		}

		public Stopwatch Timer => _stopwatch;

		public bool IsInitFinished => _isInitFinish;
		
		private void Awake()
		{
			DontDestroyOnLoad(gameObject);
			Debug.unityLogger.logEnabled = GameConfig.DebugMode;
			HttpClient.openLog = GameConfig.DebugMode;
			_stopwatch = new Stopwatch();
			StartCoroutine(DelayInit());
		}

		private IEnumerator DelayInit()
		{
			// Waiting one frame defers database creation and module registration until after Awake
			// has returned.
			yield return null;
			
			Debug.Log("DelayInit()");

			InitData();
			
			ModuleLocator.Register(new GameSettings());
			ModuleLocator.Register(new ResourceManager());
			ModuleLocator.Register(new AnalyticsInitializer());
		}

		public void ResUpdateFinish()
		{
			Debug.Log("UPDATE_FINISH");
			EventBus.Raise("UPDATE_FINISH");
			BeginInit();
		}

		private void BeginInit()
		{
			Debug.Log("BeginInit()");
			ModuleLocator.Register(new LoginManager());
			ModuleLocator.Register(new ChallengeClient());
			ModuleLocator.Register(new GameSessionManager());
			ModuleLocator.Register(new PlayerData());
			ModuleLocator.Register(new ShopManager2());
			// A missing setting reads as -1, so only a stored value of 1 sets the flag.
			_newSaveVersion = ModuleLocator.Get<LocalDatabase>().GetIntSetting(GameConfig.EncodedValue4, -1) == 1;
			// If the config is already loaded, initialization finishes at once; otherwise it waits
			// for LOAD_CONFIG_FINISH.
			if (ConfigManager.Instance != null)
			{
				Debug.Log("BeginInit() 1");
				if (ConfigManager.Instance.IsLoaded)
				{
					Debug.Log("BeginInit() 2");
					OnConfigLoadFinish();
				}
				else
				{
					EventBus.AddListener("LOAD_CONFIG_FINISH", OnConfigLoadFinish);
				}
			}
			else
			{
				Debug.Log("BeginInit() 9");
				EventBus.AddListener("LOAD_CONFIG_FINISH", OnConfigLoadFinish);
			}
		}

		private void OnConfigLoadFinish()
		{
			Debug.Log("OnConfigLoadFinish()");
			// Removing the listener stops a later LOAD_CONFIG_FINISH from registering the system
			// modules a second time.
			EventBus.RemoveListener("LOAD_CONFIG_FINISH", OnConfigLoadFinish);
			InitSystem();
			_isInitFinish = true;
			EventBus.Raise("GAME_INIT_FINISH");
		}

		private void InitSystem()
		{
			ModuleLocator.Register(new GameStatistics());
			ModuleLocator.Register(new CollectionManager());
			ModuleLocator.Register(new ProgressStore());
		}

		private void InitData()
		{
			var db = new LocalDatabase("data");
			db.CreateTable<PlayerProfile>();
			db.CreateTable<GameSave>();
			// Only the first change after a reset writes the setting, so repeated changes cost one
			// database write.
			db.DataChanged += () =>
			{
				lock (_lock)
				{
					if (!_newSaveVersion)
					{
						Debug.Log("new save version");
						_newSaveVersion = true;
						db.SetIntSetting(GameConfig.EncodedValue4, 1, false);
					}
				}
			};
			ModuleLocator.Register(db);
		}

		public GameSave GetGameSave()
		{
			// Cached after the first call until ReloadGame clears it. An empty table yields a
			// fresh GameSave with IsLoaded false.
			if (_gameSave == null)
			{
				var table = ModuleLocator.Get<LocalDatabase>().GetTable<GameSave>();
				if (table.Count() == 0)
				{
					_gameSave = new GameSave();
					_gameSave.IsLoaded = false;
				}
				else
				{
					_gameSave = table.First();
					_gameSave.IsLoaded = true;
					_gameSave.Load();
				}
			}

			return _gameSave;
		}

		public void DownloadSave(string saveKey, int slot, Action<bool> onComplete=null)
		{
			HttpClient.Download("download", saveKey).Then((bytes) =>
			{
				Debug.Log("download save successfully " + bytes.Length);

				var filepath = $"{Application.persistentDataPath}/{"data"}"; 
				try{
					// The open database is disposed before its file is overwritten. The finally
					// block reloads even if the write throws, so a database is registered again,
					// and the exception still reaches the catch below.
					ModuleLocator.Get<LocalDatabase>().Dispose();
					try
					{
						File.WriteAllBytes(filepath, bytes);
					}
					finally
					{
						ReloadGame();
					}
					if (PlayerProfile.Instance.DeviceId != saveKey)
					{
						PlayerProfile.Instance.DeviceId = saveKey;
						PlayerProfile.Instance.Save();
					}

					// After a download, the slot is stored under EncodedValue3 and the change flag
					// is reset to 0.
					_newSaveVersion = false;
					ModuleLocator.Get<LocalDatabase>().SetIntSetting(GameConfig.EncodedValue3, slot, false);
					ModuleLocator.Get<LocalDatabase>().SetIntSetting(GameConfig.EncodedValue4, 0, false);

					onComplete?.Invoke(true);
				}
				catch(Exception e)
				{
					Debug.Log("Write save failed " + e.Message);
					onComplete?.Invoke(false);
				}
			}, (err) =>
            {
	            Debug.Log(err.Message);
				onComplete?.Invoke(false);
			});
		}

		public void ReloadGame()
		{
			// Re-creates the database registration, clears the cached save, reloads the profile,
			// and replaces the three InitSystem modules with fresh instances.
			ModuleLocator.Unregister<LocalDatabase>();
			InitData();
			_gameSave = null;
			PlayerProfile.Instance.ClearCollections();
			PlayerProfile.Instance.Load();
			ModuleLocator.Unregister<GameStatistics>();
			ModuleLocator.Register(new GameStatistics());
			ModuleLocator.Unregister<CollectionManager>();
			ModuleLocator.Register(new CollectionManager());
			ModuleLocator.Unregister<ProgressStore>();
			ModuleLocator.Register(new ProgressStore());
		}

		public void UploadSave(string saveKey, int slot, Action<bool> onComplete=null)
		{
			if (PlayerProfile.Instance.DeviceId != saveKey)
			{
				PlayerProfile.Instance.DeviceId = saveKey;
				PlayerProfile.Instance.Save();
			}
			string filePath = $"{Application.persistentDataPath}/{"data"}";
			HttpClient.Upload("upload", saveKey, filePath, slot).Then<JsonData>(text => HttpClient.ParseJsonData(text)).Then(jsonData =>
			{
				// The slot and flag are written after a successful upload only when changes were
				// recorded.
				if(_newSaveVersion)
				{
					ModuleLocator.Get<LocalDatabase>().SetIntSetting(GameConfig.EncodedValue3, slot, false);
					ModuleLocator.Get<LocalDatabase>().SetIntSetting(GameConfig.EncodedValue4, 0, false);
					_newSaveVersion = false;
				}

				onComplete?.Invoke(true);
			}, (err) =>
			{
				Debug.Log(err.Message);
				onComplete?.Invoke(false);
			});
		}
	}
}
