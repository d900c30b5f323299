/*
 * Keeps one persistent audio module that plays background music through one AudioSource, and sound
 * effects through either one shared source or pooled sources spawned at world positions. Awake
 * registers it with ModuleLocator and destroys any later copy. Start then waits frame by frame
 * until GameSettings is registered, copies its music and effect switches and subscribes to their
 * changes. Until then both switches are false, so PlayMusic only stores the clip and effect calls
 * return early. Pooled sources come from TrashMan recycle bins created on first use and, unless
 * looping, are despawned after the clip length plus any delay.
 */
using Rebellion.AssetBundles;
using System.Collections;
using UnityEngine;
/*
 * 可以对整个游戏的 背景音乐 和 音效 进行设置开启，关闭
 * 在Audio类中开启协程初始化音乐播放设置开关
 */
namespace Rebellion
{
    public sealed class Audio : MonoBehaviour, GameModule
    {
       
        AudioSource music;          // 背景音乐
        AudioSource monoSfx;        // 单音效
        bool musicOn = false;
        bool sfxOn = false;
        public bool SfxEnabled { get {  return sfxOn; } }

        private void Awake()
        {
            // assume only one Audio object exists
            if(ModuleLocator.Get<Audio>()!=null)
            {
                // The whole duplicate object is destroyed, child sources included, and the early
                // return keeps the first instance as the one ModuleLocator hands out.
                Destroy(gameObject);
                return;
            }

            ModuleLocator.Register<Audio>(this);
            DontDestroyOnLoad(gameObject);

            // Awake needs child objects named Music and Effect, each carrying an AudioSource.
            music = transform.Find("Music").GetComponent<AudioSource>();
            music.volume = 0.3f;
            monoSfx = transform.Find("Effect").GetComponent<AudioSource> ();

        }

        //启动协程
        IEnumerator Start()
        {
            //音乐播放设置监听
            GameSettings meta = null;
            // Polls once per frame, since GameSettings may register after this module starts.
            while ((meta = ModuleLocator.Get<GameSettings>())==null)
            {
                yield return null;
            }

            meta.PropertyChanged += OnSettingsChanged;
            // Only the flags are copied here and Play is not called, so a clip stored earlier by
            // PlayMusic stays silent until MusicOn changes or PlayMusic runs again.
            musicOn = meta.MusicOn;
            sfxOn = meta.SfxOn;
        }


        void OnSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MusicOn")
            {
                var meta = ModuleLocator.Get<GameSettings>();
                musicOn = meta.MusicOn;
                if (musicOn)
                {
                    music.Play();
                }
                else
                {
                    // Pause rather than Stop, so switching music back on resumes from the same
                    // position.
                    music.Pause();
                }
            }
            else if (e.PropertyName == "SfxOn")
            {

                var meta = ModuleLocator.Get<GameSettings>();
                sfxOn = meta.SfxOn;
            }

        }
        public void PlayMusic(AudioClip clip)
        {
            if (clip == null)
            {
                UnityEngine.Debug.LogError("Invlaid clip");
                return;
            }

            music.clip = clip;
            // With music off the clip is still stored, so a later MusicOn change starts it through
            // Play.
            if (musicOn)
            {
                music.Play();
            }
        }

        public void StopMusic()
        {
            music.Stop();
        }

        public void PlayMonoSfx(AudioClip clip, float delay, bool isLooping)
        {
            if (!sfxOn) return;

            // The shared source plays one effect at a time, so any current one is cut off first.
            StopMonoSfx();
            PlayEffect(clip, monoSfx, delay, isLooping);
        }

        public void StopMonoSfx()
        {
            monoSfx.Stop();
        }

        public AudioSource PlaySfx(AudioClip clip, Vector3 worldPos, float delay, bool isLooping, bool isNear = false)
        {
            // Callers get null when effects are off and must handle it.
            if (!sfxOn) return null;

            AudioSource source = ReuseAudioSource(worldPos, isNear);
            PlayEffect(clip, source, delay, isLooping, true);
            return source;
        }

        private void PlayEffect(AudioClip clip, AudioSource source, float delay = -1f, bool isLooping = false, bool isRecycle = false)
        {
            // Zero or negative delays play at once, which covers the default of -1.
            if (delay <= 0)
            {
                source.loop = isLooping;
                source.clip = clip;
                source.Play();
            }
            else
            {
                source.loop = isLooping;
                source.clip = clip;
                source.PlayDelayed(delay);
            }

            // Looping pooled sources are never scheduled for despawn, so the caller must end them
            // through the returned source; for example, a 1.5 s clip with a 0.5 s delay is
            // despawned after 2 s.
            if (isRecycle && !isLooping)
            {
                float duration = clip.length;

                if (delay > 0)
                {
                    duration += delay;
                }

                TrashMan.despawnAfterDelay(source.gameObject, duration);
            }
        }

        private AudioSource ReuseAudioSource(Vector3 pos, bool isNear)
        {
            // isNear picks a separate pool built from a different prefab key.
            string binKey = "common/AudioSource";
            if (isNear)
            {
                binKey = "common/nearAudioSource";
            }
            TrashManRecycleBin recycleBin = TrashMan.recycleBinForGameObjectName(binKey);
            if (recycleBin == null)
            {
                // The bin is created lazily from the bundle prefab of the same key and registered,
                // so later calls find it.
                recycleBin = new TrashManRecycleBin(AssetBundleManager.LoadAsset<GameObject>(binKey), binKey);
                TrashMan.manageRecycleBin(recycleBin);
            }

            var obj = recycleBin.InvokeSpawn();
            obj.SetActive(true);
            obj.transform.position = pos;

            var source = obj.GetComponent<AudioSource>();
            // Stops whatever a reused object was still playing before PlayEffect assigns the new
            // clip.
            source.Stop();
            return source;
        }
    }

}
