/*
 * Plays game sound effects and background music from clips in the "sound" asset bundle, driven by
 * a JSON table of Entry records. The constructor starts an asynchronous chain: the bundle manager
 * initializes, the sound bundle loads, and only then is the table parsed, because counting clip
 * variants queries the bundle. Until that finishes every dictionary lookup misses and play calls
 * return early. Parsing files each entry by Id, and per Type by ItemId into kind-specific
 * dictionaries, and records in m_SfxNumDic how many numbered variants exist for each base or
 * suffixed clip name. Play methods resolve an entry, pick a random variant from that count, load
 * the clip and hand it to the Audio module; music cues can cycle through fixed ID arrays on a
 * coroutine, and a tween-driven seed limits repeats of one sound within a short time slice.
 */
using System;
using DG.Tweening;
using Rebellion.AssetBundles;
using Rebellion.Item;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LitJson;

namespace Rebellion
{
    /// <summary>
    /// 音效系统
    /// </summary>
    public class SoundManager : Singleton<SoundManager>
    {
        /// <summary>
        /// 语音表Entry类型
        /// </summary>
        [Serializable]
        public class Entry
        {
            /// <summary>
            /// Key of m_ConfigDic; the kind-specific dictionaries are keyed by ItemId instead.
            /// </summary>
            public int Id;
            /// <summary>
            /// Base clip name in the "sound" bundle; suffixes such as "_loop" and variant digits
            /// are appended to it to form other clip names.
            /// </summary>
            public string Name;
            public float Delay;
            /// <summary>
            /// Chooses which kind dictionary the loader files the entry into: 2, 3, 10, 11, 12, 22
            /// and 23 are handled, and any other value leaves the entry only in m_ConfigDic.
            /// </summary>
            public int Type;
            /// <summary>
            /// Key used by every kind dictionary, so two entries of the same Type with one ItemId
            /// leave only the later one reachable there.
            /// </summary>
            public int ItemId;
            /// <summary>
            /// Read only by PlayEntrySimple and PlayEntryAttached; PlayEntry takes its loop flag
            /// from the caller.
            /// </summary>
            public bool Loop;
        }

        //==========================================================================

        /// <summary>
        /// 音频系统 (Mono)
        /// </summary>
        private Audio m_GameAudio;

        /// <summary>
        /// Identifies the current time slice for TryAcquirePlay; TickSeed replaces it with a random
        /// value in 1..9999 roughly every 0.05 seconds.
        /// </summary>
        private int m_Seed;
        /// <summary>
        /// Time accumulated since the last seed change; TickSeed subtracts 0.05 rather than zeroing
        /// it, so any leftover time carries into the next slice.
        /// </summary>
        private float m_AddSecond;
        /// <summary>
        /// Empty GameObject whose tweens act as the per-frame timer for TickSeed; non-null means
        /// the loop is already running.
        /// </summary>
        private GameObject m_TimerObj;
        /// <summary>
        /// 音乐播放协程
        /// </summary>
        private Coroutine m_MusicTask;

        /// <summary>
        /// Every entry keyed by Id, whatever its Type.
        /// </summary>
        private Dictionary<int, Entry> m_ConfigDic = new Dictionary<int, Entry>();
        private Dictionary<int, Entry> m_CharacterDic = new Dictionary<int, Entry>();
        private Dictionary<int, Entry> m_VoiceDic = new Dictionary<int, Entry>();
        private Dictionary<int, Entry> m_SfxForItemDic = new Dictionary<int, Entry>();
        private Dictionary<int, Entry> m_SfxForMonsterDic = new Dictionary<int, Entry>();
        private Dictionary<int, Entry> m_SfxForCharacterDic = new Dictionary<int, Entry>();
        private Dictionary<int, Entry> m_SfxForStateDic = new Dictionary<int, Entry>();
        /// <summary>
        /// Type 3 entries, used for projectile begin, loop, split, bounce, pierce and explode
        /// sounds.
        /// </summary>
        private Dictionary<int, Entry> m_SfxForSkillDic = new Dictionary<int, Entry>();
        /// <summary>
        /// EasyName -> Num
        /// </summary>
        private Dictionary<string, int> m_SfxNumDic = new Dictionary<string, int>();

        /// <summary>
        /// Reused by PlayHitSound to build hit clip names without allocating a new builder per hit.
        /// </summary>
        private StringBuilder m_SfxNameBuilder = new StringBuilder();
        /// <summary>
        /// Per-sound throttle records for TryAcquirePlay, keyed by the sound Id passed in.
        /// </summary>
        private Dictionary<int, PlayRecord> m_LoopSoundDic = new Dictionary<int, PlayRecord>();
        /// <summary>
        /// Round-robin cursors for PlayMusicCue: index 0 serves the pooled boss array and indices 1
        /// to 4 serve the arrays chosen by token.
        /// </summary>
        private int[] m_LoopSoundCounts = new int[5];
        private int[] m_N92BasicSoundArray = new int[] { 1002, 1003, 1004 };
        private int[] m_N90_1SoundArray = new int[] { 1005 };
        private int[] m_N90_2SoundArray = new int[] { 1006 };
        private int[] m_AudioExceptionSoundArray = new int[] { 1007 };
        private int[] m_BossBGMSoundArray = new int[] { 1008, 1009, 1010, 1011, 1012 };
        /// <summary>
        /// 停止循环音乐任务的ID
        /// </summary>
        private int m_CurrentRoundSoundTag = -1;
        /// <summary>
        /// 正在循环播放的切换音效
        /// </summary>
        public Dictionary<int, AudioSource> loopingSources = new Dictionary<int, AudioSource>();

        /// <summary>
        /// Throttle state for one sound: which seed it was last counted under and how many plays
        /// that slice allowed.
        /// </summary>
        public class PlayRecord
        {
            private readonly int m_MaxPlays;

            public int Seed { get; set; }
            public int PlayCount { get; set; }
            public int MaxPlays { get { return m_MaxPlays; } }
            public int SoundId { get; set; }

            public PlayRecord(int seed, int playCount, int soundId)
            {
                Seed = seed;
                PlayCount = playCount;
                SoundId = soundId;
                // The cap is fixed here from the constructor's soundId.
                m_MaxPlays = GetMaxPlays(soundId);
            }

            /// <summary>
            /// Two specific sound Ids may play once per slice; every other Id may play five times.
            /// </summary>
            private int GetMaxPlays(int soundId)
            {
                if (soundId == 9056)
                    return 1;
                if (soundId == 9057)
                    return 1;
                return 5;
            }
        }

        public class SoundGroup
        {
            public int groupId;
            public List<int> clipIds;
        }

        public SoundManager()
        {
            // The Audio module is fetched before loading starts, so play methods can check
            // SfxEnabled even before the table is ready.
            m_GameAudio = ModuleLocator.Get<Audio>();
            LoadConfig();
        }

        private void LoadConfig()
        {
            AssetBundleManager.Initialize().WhenResolved(OnLoadConfig);
        }
        /// <summary>
        /// 开始加载语音，加载语音配置
        /// </summary>
        /// <param name="bundle"></param>
        void OnLoadConfig(AssetBundle bundle)
        {
            // Loads the "sound" bundle with its dependencies; CountVariants relies on it being
            // available when the table is parsed.
            AssetBundleManager.LoadBundleWithDependencies("sound", false).WhenResolved(OnLoadConfigLoaded);
        }

        /// <summary>
        /// The loaded bundle parameter goes unused here; the table itself comes from a TextAsset
        /// under Resources.
        /// </summary>
        void OnLoadConfigLoaded(AssetBundle soundBundle)
        {
            // LitJson has no built-in float mapping, so floats are written as doubles and JSON
            // doubles are converted back to float, which lets Entry.Delay deserialize.
            JsonMapper.RegisterExporter<float>((value, writer) => writer.Write(System.Convert.ToDouble(value)));
            JsonMapper.RegisterImporter<double, float>(System.Convert.ToSingle);
            var textData = Resources.Load<TextAsset>("sound");
            var items = JsonMapper.ToObject<Entry[]>(textData.text);
            for (int i = 0; i < items.Length; ++i)
            {
                var target = items[i];
                this.m_ConfigDic[target.Id] = target;
                // Every entry first registers its bare Name, so types with no suffix list (11 and
                // 23) are still playable by base name.
                this.RegisterSfx(target);
                switch (target.Type)
                {
                    case 2:
                        this.m_VoiceDic[target.ItemId] = target;
                        // Switch entries get begin, loop and end clips for PlaySwitchBegin,
                        // StartLoopOrPlay and PlaySwitchEnd, plus a "_switch" name.
                        RegisterSfx(target, "_switch");
                        RegisterSfx(target, "_begin");
                        RegisterSfx(target, "_loop");
                        RegisterSfx(target, "_end");
                        break;
                    case 3:
                        this.m_SfxForSkillDic[target.ItemId] = target;
                        RegisterSfx(target, "_begin");
                        RegisterSfx(target, "_loop");
                        RegisterSfx(target, "_split");
                        RegisterSfx(target, "_bounce");
                        RegisterSfx(target, "_pierce");
                        RegisterSfx(target, "_explode");
                        break;
                    case 10:
                        this.m_SfxForMonsterDic[target.ItemId] = target;
                        RegisterSfx(target, "_wake");
                        // Indexed names such as Name + "_attack_0", "_attack_1" are registered
                        // until the first index with no clip, for PlayAttack and PlayEnemyDeath.
                        RegisterIndexedSfx(target, "_attack_");
                        RegisterIndexedSfx(target, "_death_");
                        RegisterSfx(target, "_attack");
                        RegisterSfx(target, "_death");
                        break;
                    case 11:
                        this.m_CharacterDic[target.ItemId] = target;
                        break;
                    case 12:
                        this.m_SfxForCharacterDic[target.ItemId] = target;
                        RegisterSfx(target, "_hurt_h");
                        RegisterSfx(target, "_hurt_a");
                        RegisterSfx(target, "_death");
                        RegisterSfx(target, "_ability");
                        RegisterSfx(target, "_reborn");
                        RegisterIndexedSfx(target, "_death_");
                        RegisterIndexedSfx(target, "_ability_");
                        break;
                    case 22:
                        this.m_SfxForStateDic[target.ItemId] = target;
                        RegisterSfx(target, "_nofull");
                        RegisterSfx(target, "_full");
                        break;
                    case 23:
                        this.m_SfxForItemDic[target.ItemId] = target;
                        break;
                }
            }
            // Only the raw text asset is released; the parsed entries stay in the dictionaries.
            Resources.UnloadAsset(textData);
        }

        /// <summary>
        /// Returns how many clips exist in the sequence name, name1, name2, and so on. For example,
        /// with "a", "a1" and "a2" present: the base sets count to 1, "a1" raises it to 2, "a2" to
        /// 3, "a3" is missing, so the result is 3 and TryPickVariant chooses among "a", "a1" and
        /// "a2".
        /// </summary>
        private int CountVariants(string easyName)
        {
            int count = 0;
            string path = "sound/" + easyName;
            if (AssetBundleManager.ContainsAsset(path))
                count = 1;
            while (AssetBundleManager.ContainsAsset(path + count))
            {
                count++;
            }
            return count;
        }

        private void RegisterIndexedSfx(Entry entry, string suffix)
        {
            // Stops at the first index whose name has no variants, so a gap such as "_death_0" and
            // "_death_2" without "_death_1" leaves index 2 unregistered.
            for (int i = 0; CountVariants(entry.Name + suffix + i) > 0; i++)
                RegisterSfx(entry, suffix + i);
        }

        private void RegisterSfx(Entry entry, string suffix = null)
        {
            string text = string.IsNullOrEmpty(suffix) ? entry.Name : (entry.Name + suffix);
            // Counts variants before the duplicate check, so a duplicate still queries the bundle
            // before it is dropped.
            int loopNum = CountVariants(text);
            // When a name repeats, the first registration wins and later ones are only logged.
            if (m_SfxNumDic.ContainsKey(text))
            {
                Debug.LogWarning("音效重名：" + text);
                return;
            }
            m_SfxNumDic.Add(text, loopNum);
        }

        /// <summary>
        /// 播放语音
        /// </summary>
        /// <param name="soundId">语音ID</param>
        /// <param name="loop">是否开启循环</param>
        public void PlaySound(int soundId, bool loop = false)
        {
            if (!m_GameAudio.SfxEnabled)
                return;

            Entry entry;
            if (!m_ConfigDic.TryGetValue(soundId, out entry))
            {
                Debug.Log("没有找到声音配置 " + soundId);
                return;
            }
            string easyName = entry.Name;
            int loopNum;
            // Names never registered, such as entries from types whose suffixes weren't added, are
            // skipped silently.
            if (!m_SfxNumDic.TryGetValue(easyName, out loopNum))
                return;

            if (loopNum == 0)
                return;
            // Same variant rule as TryPickVariant: index 0 is the bare name, index n appends the
            // digit n.
            int index = UnityEngine.Random.Range(0, loopNum);
            string finalName = index == 0 ? easyName : (easyName + index);
            AudioClip clip = LoadConfigData(finalName);
            m_GameAudio.PlayMonoSfx(clip, entry.Delay, loop);
        }

        /// <summary>
        /// 关闭语音
        /// </summary>
        public void StopSfx()
        {
            m_GameAudio.StopMonoSfx();
        }

        /// <summary>
        /// Restarts the throttle with an empty record table; calling it again while the timer
        /// object exists does nothing.
        /// </summary>
        public void StartTweenLoop()
        {
            if (m_TimerObj != null)
                return;
            m_TimerObj = new GameObject();
            m_LoopSoundDic = new Dictionary<int, PlayRecord>();
            TickSeed();
        }
        /// <summary>
        /// 这是一个Loop，每0.05秒生成一个随机种子用于判断同一帧的声音播放轮数
        /// </summary>
        private void TickSeed()
        {
            float aimSeconds = Time.deltaTime;
            m_AddSecond += aimSeconds;
            // The tween is scheduled before the 0.05 check so the loop continues on frames that do
            // not change the seed.
            m_TimerObj.transform.DOMoveZ(0, aimSeconds).OnComplete(TickSeed);

            if (m_AddSecond < 0.05f)
                return;
            m_AddSecond -= 0.05f;
            m_Seed = UnityEngine.Random.Range(1, 10000);
        }
        /// <summary>
        /// Allows a sound at most MaxPlays times within one seed slice. For example, with MaxPlays
        /// 5, plays 1 to 5 under seed 42 pass (the record moves from 1 to 5) and the sixth fails
        /// because 5 &lt;= 4 is false; once the seed changes the record restarts at 1 and the play
        /// passes. The position argument is not used.
        /// </summary>
        public bool TryAcquirePlay(int soundId, Vector3 position)
        {
            if (m_LoopSoundDic == null)
            {
                StartTweenLoop();
                return false;
            }
            PlayRecord config;
            if (!m_LoopSoundDic.TryGetValue(soundId, out config))
            {
                // A first sighting creates the record already counted as one play.
                m_LoopSoundDic.Add(soundId, new PlayRecord(m_Seed, 1, soundId));
                return true;
            }
            if (m_Seed == config.Seed)
            {
                if (config.PlayCount <= config.MaxPlays - 1)
                {
                    config.PlayCount += 1;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            // A new slice resets the count to this play and adopts the current seed.
            config.PlayCount = 1;
            config.Seed = m_Seed;
            return true;
        }

        /// <summary>
        /// 播放音效，同一时间片内限制播放次数
        /// </summary>
        /// <param name="soundId"></param>
        public UnityEngine.AudioSource PlayThrottled(int soundId, Vector3 position, bool flag = false)
        {
            if (!TryAcquirePlay(soundId, position))
            {
                // 短时间内跳过此声音播放;
                return null;
            }
            return PlayEntrySimple(soundId, null, m_ConfigDic, position);
        }
        /// <summary>
        /// 播放BGM
        /// </summary>
        public void PlayMusicCue(int soundId, int token = -1, bool loopMusic = false, bool fromPool = false)
        {
            int targetId = soundId;
            m_CurrentRoundSoundTag = token;
            // Left true for tokens 2 to 4 and direct Ids, which play once; the pooled and token 1
            // paths set it false to schedule a repeat.
            bool isQueue = true;
            if (fromPool)
            {
                // The pooled path takes priority over any token and uses cursor slot 0.
                targetId = m_BossBGMSoundArray[m_LoopSoundCounts[0]];
                m_LoopSoundCounts[0]++;
                if (m_LoopSoundCounts[0] == m_BossBGMSoundArray.Length)
                    m_LoopSoundCounts[0] = 0;
                isQueue = false;
            }
            else if (token > 0)
            {
                switch (token)
                {
                    case 1:
                        targetId = m_N92BasicSoundArray[m_LoopSoundCounts[token]];
                        m_LoopSoundCounts[token]++;
                        if (m_LoopSoundCounts[token] == m_N92BasicSoundArray.Length)
                            m_LoopSoundCounts[token] = 0;
                        isQueue = false;
                        break;
                    case 2:
                        targetId = m_N90_1SoundArray[m_LoopSoundCounts[token]];
                        m_LoopSoundCounts[token]++;
                        if (m_LoopSoundCounts[token] == m_N90_1SoundArray.Length)
                            m_LoopSoundCounts[token] = 0;
                        break;
                    case 3:
                        targetId = m_N90_2SoundArray[m_LoopSoundCounts[token]];
                        m_LoopSoundCounts[token]++;
                        if (m_LoopSoundCounts[token] == m_N90_2SoundArray.Length)
                            m_LoopSoundCounts[token] = 0;
                        break;
                    case 4:
                        targetId = m_AudioExceptionSoundArray[m_LoopSoundCounts[token]];
                        m_LoopSoundCounts[token]++;
                        if (m_LoopSoundCounts[token] == m_AudioExceptionSoundArray.Length)
                            m_LoopSoundCounts[token] = 0;
                        break;
                }
            }
            Entry entry;
            if (!m_ConfigDic.TryGetValue(targetId, out entry))
            {
                Debug.Log("没有找到声音配置 " + targetId);
                return;
            }
            if (string.IsNullOrEmpty(entry.Name))
                return;
            AudioClip clip = LoadConfigData(entry.Name);
            m_GameAudio.PlayMusic(clip);
            // The clip length sets when the next cue in the cycle starts.
            float clipLength = clip.length;
            if (!isQueue)
            {
                
                // Only one repeat chain is kept; starting a new one cancels the previous
                // coroutine.
                if (m_MusicTask != null)
                    GameManager.Instance.StopCoroutine(m_MusicTask);
                m_MusicTask = GameManager.Instance.StartCoroutine(DelayedCall(() => {
                    if (m_CurrentRoundSoundTag != token)
                        return;
                    // The repeat passes soundId 0, which is ignored because fromPool or token 1
                    // makes the next Id come from the array cursor.
                    PlayMusicCue(0, token, loopMusic, fromPool);
                }, clipLength));
                
            }
        }

        /// <summary>
        /// Runs on GameManager.Instance through StartCoroutine, since this class starts its
        /// coroutines there.
        /// </summary>
        IEnumerator DelayedCall(Action callback, float delaySeconds)
        {
            yield return new WaitForSeconds(delaySeconds);
            callback();
        }
        public void PlayMusicClip(AudioClip clip)
        {
            if (clip != null)
                m_GameAudio.PlayMusic(clip);
        }
        /// <summary>
        /// 播放物品拾取音效
        /// </summary>
        /// <param name="weaponItem"></param>
        public void PlayItemPickup(WeaponItem weaponItem, Vector3 position)
        {
            // Any looping switch sounds are stopped before a pickup sound plays.
            StopAllLooping();
            // When (int)weaponItem.WeaponKind is 0, the pickup sound depends on the category: 10
            // gives 11002, 2 gives 11004, and anything else gives 11001.
            if ((int)weaponItem.WeaponKind == 0)
            {
                int category = weaponItem.WeaponData.Category;
                if (category == 10)
                {
                    PlayThrottled(11002, position);
                    return;
                }
                if (category == 2)
                {
                    PlayThrottled(11004, position);
                    return;
                }
                PlayThrottled(11001, position);
                return;
            }
            if (weaponItem.Id == 20008)
                PlayThrottled(11005, position);
            PlayThrottled(11003, position);
        }

        /// <summary>
        /// Sfx(1): 播放对应的切换开始音频
        /// </summary>
        /// <param name="switchId">物品切换Id(语音表Id)</param>
        public UnityEngine.AudioSource PlaySwitchBegin(int switchId, Vector3 position)
        {
            // Looks up the voice entry by its ItemId and plays a random "_begin" variant once at
            // the position, with no delay.
            return PlayEntry(switchId, "_begin", m_VoiceDic, 0, false, position);
        }
        /// <summary>
        /// Sfx(2): 播放对应的切换循环音频
        /// </summary>
        /// <param name="switchId">物品切换Id(语音表Id)</param>
        public UnityEngine.AudioSource PlaySwitchLoop(int switchId, Vector3 position)
        {
            // Plays looped; the returned source must be stopped by the caller, and StartLoopOrPlay
            // stores it in loopingSources for that.
            return PlayEntry(switchId, "_loop", m_VoiceDic, 0, true, position);
        }
        /// <summary>
        /// Sfx(3): 播放对应的切换结束音频
        /// </summary>
        /// <param name="switchId">物品切换Id(语音表Id)</param>
        public UnityEngine.AudioSource PlaySwitchEnd(int switchId, Vector3 position)
        {
            // Ids present in the state dictionary end silently, leaving any tracked looping source
            // still playing.
            if (HasNoEndSound(switchId))
            {
                return null;
            }
           
            AudioSource source;
            // A tracked loop for this switch is stopped and forgotten before the end sound plays,
            // so loop and end don't overlap.
            if (loopingSources.TryGetValue(switchId, out source))
            {
                source.Stop();
                loopingSources.Remove(switchId);
            }
            return PlayEntry(switchId, "_end", m_VoiceDic, 0, false, position);
        }
        /// <summary>
        /// 属于状态音效时不需要播放end
        /// </summary>
        /// <param name="switchId"></param>
        /// <returns></returns>
        private bool HasNoEndSound(int switchId)
        {
            Entry entry;
            if (!m_SfxForStateDic.TryGetValue(switchId, out entry))
            {
                return false;
            }
            if (entry.Type == 22)
                return true;
            return false;
        }

        /// <summary>
        /// Sfx(4): 播放对应的物品音频
        /// </summary>
        /// <param name="itemId">物品Id(语音表Id)</param>
        public UnityEngine.AudioSource PlaySingle(int itemId, Vector3 position)
        {
            if (!m_GameAudio.SfxEnabled)
                return null;
            Entry entry;
            if (!m_SfxForItemDic.TryGetValue(itemId, out entry))
                return null;

            AudioClip clip = LoadConfigData(entry.Name);
            if (clip == null)
                return null;
            return m_GameAudio.PlaySfx(clip, position, 0f, false, false);
        }
        /// <summary>
        /// Sfx(5): 播放对应的情绪升级1段音频
        /// </summary>
        /// <param name="stateId">情绪槽状态Id，由情绪槽状态表对应音效(语音表Id)</param>
        /// <returns></returns>
        public UnityEngine.AudioSource PlayFill(int stateId, Vector3 position, float fillRate)
        {
            // Below 1 plays "_nofull" and 1 or more plays "_full"; for example 0.99 gives
            // "_nofull" and 1.0 gives "_full".
            if(fillRate<1)
                return PlayEntry(stateId, "_nofull", m_SfxForStateDic, 0, false, position);
            return PlayEntry(stateId, "_full", m_SfxForStateDic, 0, false, position);
        }

        /// <summary>
        /// Sfx(6): 播放对应的子弹开始发射音频
        /// </summary>
        /// <param name="bulletId">子弹发射Id，由子弹表Effect字段控制(角色表Id)</param>
        /// <returns></returns>
        public UnityEngine.AudioSource PlayProjectileBegin(int bulletId, Vector3 position)
        {
            return PlayEntry(bulletId, "_begin", m_SfxForSkillDic, 0, false, position);
        }
        /// <summary>
        /// Sfx(7): 播放对应的子弹循环发射音频
        /// </summary>
        /// <param name="bulletId">子弹发射Id，由子弹表Effect字段控制(角色表Id)</param>
        /// <returns></returns>
        public UnityEngine.AudioSource PlayProjectileLoop(int bulletId, Vector3 position)
        {
            return PlayEntry(bulletId, "_loop", m_SfxForSkillDic, 0, true, position);
        }
        /// <summary>
        /// Sfx(8): 播放对应的子弹发射音频
        /// </summary>
        /// <param name="bulletId">无伤子弹播放音效Id(角色表Id)</param>
        /// <returns></returns>
        public UnityEngine.AudioSource PlayProjectile(int bulletId, Vector3 position)
        {
            // A null suffix plays variants of the bare entry Name.
            return PlayEntry(bulletId, null, m_SfxForSkillDic, 0, false, position);
        }
        /// <summary>
        /// Sfx(9): 播放对应的子弹击中音频
        /// </summary>
        /// <param name="bullet">子弹，材质决定受击音效</param>
        /// <param name="creep">被击中的怪物，材质决定受击音效</param>
        /// <returns></returns>
        public UnityEngine.AudioSource PlayHit(BulletData bullet, CreepData creep, Vector3 position)
        {
            // Only the two materials matter; both objects are dereferenced, so neither may be
            // null.
            return PlayHitSound(bullet.Material, creep.Material, position);
        }
        /// <summary>
        /// Sfx(10): 播放对应的子弹分裂音频
        /// </summary>
        /// <param name="bulletId">角色技能分裂后播放子弹表Id</param>
        /// <returns></returns>
        public UnityEngine.AudioSource PlayProjectileSplit(int bulletId, Vector3 position)
        {
            return PlayEntry(bulletId, "_split", m_SfxForSkillDic, 0, false, position);
        }
        /// <summary>
        /// Sfx(11): 播放对应的子弹反弹音频
        /// </summary>
        /// <param name="bulletId">角色技能反弹后播放子弹表Id</param>
        /// <returns></returns>
        public UnityEngine.AudioSource PlayProjectileBounce(int bulletId, Vector3 position)
        {
            return PlayEntry(bulletId, "_bounce", m_SfxForSkillDic, 0, false, position);
        }
        /// <summary>
        /// Sfx(12): 播放对应的子弹穿透音频
        /// </summary>
        /// <param name="bulletId">角色技能穿透后播放子弹表Id</param>
        /// <returns></returns>
        public UnityEngine.AudioSource PlayProjectilePierce(int bulletId, Vector3 position)
        {
            return PlayEntry(bulletId, "_pierce", m_SfxForSkillDic, 0, false, position);
        }

        /// <summary>
        /// Shared path for suffix-based sounds: checks that sfx is enabled, finds the entry in the
        /// given dictionary, picks a variant of Name + suffix, and plays it with the caller's delay
        /// and loop. Each step that fails returns null.
        /// </summary>
        public UnityEngine.AudioSource PlayEntry(int soundId, string suffix, Dictionary<int, Entry> entries, float delay, bool loop, Vector3 position)
        {
            if (!m_GameAudio.SfxEnabled)
                return null;
            Entry entry;
            if (!entries.TryGetValue(soundId, out entry))
                return null;
            string clipName;
            if (!TryPickVariant(string.IsNullOrEmpty(suffix) ? entry.Name : entry.Name + suffix, out clipName))
                return null;
            return m_GameAudio.PlaySfx(LoadConfigData(clipName), position, delay, loop, false);
        }

        /// <summary>
        /// Same lookup and variant pick as PlayEntry, but delay and loop come from the entry
        /// itself.
        /// </summary>
        public UnityEngine.AudioSource PlayEntrySimple(int soundId, string suffix, Dictionary<int, Entry> entries, Vector3 position)
        {
            if (!m_GameAudio.SfxEnabled)
                return null;
            Entry entry;
            if (!entries.TryGetValue(soundId, out entry))
                return null;
            string clipName;
            if (!TryPickVariant(string.IsNullOrEmpty(suffix) ? entry.Name : entry.Name + suffix, out clipName))
                return null;
            return m_GameAudio.PlaySfx(LoadConfigData(clipName), position, entry.Delay, entry.Loop, false);
        }

        /// <summary>
        /// 按登记的变体数量随机选出一个音效名
        /// </summary>
        private bool TryPickVariant(string easyName, out string clipName)
        {
            clipName = null;
            int variantCount;
            if (!m_SfxNumDic.TryGetValue(easyName, out variantCount) || variantCount == 0)
                return false;
            int index = UnityEngine.Random.Range(0, variantCount);
            clipName = index == 0 ? easyName : easyName + index;
            return true;
        }

        /// <summary>
        /// Builds bullet material + "_hit_" + creep material, so materials "a" and "b" give
        /// "a_hit_b". The name is loaded directly without the variant table, and a missing clip
        /// returns null.
        /// </summary>
        public UnityEngine.AudioSource PlayHitSound(string bulletMaterial, string creepMaterial, Vector3 position)
        {
            if (!m_GameAudio.SfxEnabled)
                return null;
            // Setting Length to 0 clears the builder from the previous hit before reuse.
            m_SfxNameBuilder.Length = 0;
            m_SfxNameBuilder.Append(bulletMaterial);
            m_SfxNameBuilder.Append("_hit_");
            m_SfxNameBuilder.Append(creepMaterial);
            AudioClip clip = LoadConfigData(m_SfxNameBuilder.ToString());
            if (clip == null)
                return null;
            return m_GameAudio.PlaySfx(clip, position, 0f, false, false);
        }

        /// <summary>
        /// Like PlayEntrySimple on the Id table with no suffix, but passes true as the final
        /// PlaySfx argument.
        /// </summary>
        public UnityEngine.AudioSource PlayEntryAttached(int soundId, Vector3 position)
        {
            if (!m_GameAudio.SfxEnabled)
                return null;
            Entry entry;
            if (!m_ConfigDic.TryGetValue(soundId, out entry))
                return null;
            string clipName;
            if (!TryPickVariant(entry.Name, out clipName))
                return null;
            return m_GameAudio.PlaySfx(LoadConfigData(clipName), position, entry.Delay, entry.Loop, true);
        }

        /// <summary>
        /// 停止所有循环中的切换音效
        /// </summary>
        public void StopAllLooping()
        {
            // Each source is stopped before the table is cleared, so no tracked loop keeps playing
            // untracked.
            foreach (KeyValuePair<int, AudioSource> pair in loopingSources)
            {
                pair.Value.Stop();
            }
            loopingSources.Clear();
        }

        /// <summary>
        /// Does nothing if this switch already has a tracked loop. A registered "_loop" clip is
        /// started and tracked; otherwise the bare voice entry plays with its own Delay and Loop,
        /// and that source is not tracked.
        /// </summary>
        public UnityEngine.AudioSource StartLoopOrPlay(int switchId, Vector3 position)
        {
            if (loopingSources.ContainsKey(switchId))
                return null;
            AudioSource loopSource = PlaySwitchLoop(switchId, position);
            if (loopSource != null)
            {
                loopingSources.Add(switchId, loopSource);
                return loopSource;
            }
            return PlayEntrySimple(switchId, null, m_VoiceDic, position);
        }

        /// <summary>
        /// Sfx(13): 播放对应的子弹爆炸音频
        /// </summary>
        /// <param name="bulletId">角色技能爆炸后播放子弹表Id</param>
        /// <returns></returns>
        public UnityEngine.AudioSource PlayProjectileExplode(int bulletId, Vector3 position)
        {
            return PlayEntry(bulletId, "_explode", m_SfxForSkillDic, 0, false, position);
        }
        
        public UnityEngine.AudioSource PlayWake(int monsterId, Vector3 position)
        {
            return PlayEntry(monsterId, "_wake", m_SfxForMonsterDic, 0, false, position);
        }
        /// <summary>
        /// Plays the "_hurt_h" variant of the character entry, with the entry's Delay and Loop.
        /// </summary>
        public UnityEngine.AudioSource PlayHurtHero(int characterId, Vector3 position)
        {
            return PlayEntrySimple(characterId, "_hurt_h", m_SfxForCharacterDic, position);
        }

        public UnityEngine.AudioSource PlayHurtAlternate(int characterId, Vector3 position)
        {
            return PlayEntrySimple(characterId, "_hurt_a", m_SfxForCharacterDic, position);
        }

        /// <summary>
        /// Only indices registered by RegisterIndexedSfx are playable; any other index returns
        /// null.
        /// </summary>
        public UnityEngine.AudioSource PlayDeathIndexed(int characterId, Vector3 position,int deathIndex)
        {
            return PlayEntrySimple(characterId, "_death_"+ deathIndex, m_SfxForCharacterDic, position);
        }
        public UnityEngine.AudioSource PlayReborn(int characterId, Vector3 position)
        {
            return PlayEntrySimple(characterId, "_reborn", m_SfxForCharacterDic, position);
        }
        /// <summary>
        /// Index 0 means "_ability_0"; the bare "_ability" name registered by the loader is not
        /// reached through this method.
        /// </summary>
        public UnityEngine.AudioSource PlayAbility(int characterId, Vector3 position, int abilityIndex=0)
        {
            return PlayEntrySimple(characterId, "_ability_" + abilityIndex, m_SfxForCharacterDic, position);
        }
        /// <summary>
        /// //10009_attack_0
        /// </summary>
        /// <returns></returns>
        public UnityEngine.AudioSource PlayAttack(int monsterId, Vector3 position, int attackIndex = 0)
        {
            return PlayEntry(monsterId, "_attack_" + attackIndex, m_SfxForMonsterDic, 0, false, position);
        }
        public UnityEngine.AudioSource PlayEnemyDeath(int monsterId, Vector3 position,  int deathIndex=0)
        {
            return PlayEntry(monsterId, "_death_" + deathIndex, m_SfxForMonsterDic, 0, false, position);
        }

        /// <summary>
        /// Both overloads return null for an empty name and otherwise load the clip by name from
        /// the "sound" bundle.
        /// </summary>
        private AudioClip LoadConfigData(Entry entry)
        {
            if (string.IsNullOrEmpty(entry.Name))
                return null;
            return AssetBundleManager.LoadAsset<AudioClip>("sound", entry.Name);
        }

        private AudioClip LoadConfigData(string clipName)
        {
            if (string.IsNullOrEmpty(clipName))
                return null;
            return AssetBundleManager.LoadAsset<AudioClip>("sound", clipName);
        }
        /// <summary>
        /// Cancels any pending repeat before stopping playback, so a scheduled cue can't restart
        /// music afterwards.
        /// </summary>
        public void StopMusic()
        {
            if (m_MusicTask != null)
            {
                
                GameManager.Instance.StopCoroutine(m_MusicTask);
                m_MusicTask = null;
            }
            m_GameAudio.StopMusic();
        }
    }
}
