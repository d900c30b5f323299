// Stands in for Unity's audio: AudioSource holds its clip and settings and counts play time; nothing is heard.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private bool playing;
        private float startTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public float maxDistance { get; set; } = 500f;

        /// <summary>From Play until Stop or Pause, or until a clip that does not loop has run out.</summary>
        public bool isPlaying =>
            playing && Time.time >= startTime && (loop || Time.time - startTime < (clip != null ? clip.length : 0f));

        public void Play() => PlayDelayed(0f);

        public void PlayDelayed(float delay)
        {
            playing = true;
            startTime = Time.time + delay;
        }

        public void Pause() => playing = false;
        public void Stop() => playing = false;
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }
}
