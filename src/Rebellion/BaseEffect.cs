/*
 * Shared lifecycle for pooled visual effects. Play records looping and duration, and for a
 * positive duration on an active object it starts a coroutine that calls Stop after that many
 * seconds. Stop raises Stopped, cancels the pending timer, and then, depending on the flags,
 * despawns through TrashMan, destroys the object, or leaves it alive. Subclasses override Play and
 * Stop. OnDisable drops all Stopped subscribers so a reused instance starts without old listeners.
 */
using UnityEngine;
using System.Collections;

namespace Rebellion
{
    public class BaseEffect : MonoBehaviour
    {
        public bool AutoPlay;
        public bool AutoStop = true;
        public bool Recycled = true;
        public bool Loopable = true;
        public bool DestroyOnComplete = true;

        protected bool looping;
        protected bool isPlaying;
        protected Coroutine playCoroutine;
        protected float duration = -1;

        public bool IsLooping { get { return looping; } }

        protected Unit2 attachedUnit;

        public event System.Action Stopped;

        protected virtual void OnEnable()
        {
            if (AutoPlay)
            {
                // AutoPlay reuses the last looping and duration values, so a recycled object
                // replays with its previous settings. On first enable the duration is -1, which
                // starts no timer.
                Play(looping, duration);
            }
        }

        public void SetAttachedUnit(Unit2 unit)
        {
            attachedUnit = unit;
        }

        protected virtual void OnDisable()
        {
            Stopped = null;
        }

        public virtual void Play(bool loop, float duration = -1)
        {
            if (!Loopable)
            {
                // When Loopable is false, looping is forced off whatever the caller passes.
                looping = false;
            }
            else
            {
                looping = loop;
            }
            isPlaying = true;
            this.duration = duration;
            // Replaying cancels the previous timer, so only one delayed Stop is ever pending.
            if (playCoroutine != null)
            {
                StopCoroutine(playCoroutine);
            }
            // A coroutine cannot start on an inactive object. A zero or negative duration plays
            // until Stop is called from outside.
            if (duration > 0 && gameObject.activeInHierarchy)
            {
                playCoroutine = StartCoroutine(PlayDuration(duration));
            }
        }

        public virtual void Resume()
        {
            Play(looping, duration);
        }

        IEnumerator PlayDuration(float delay)
        {
            yield return new WaitForSeconds(delay);
            // The handle is cleared before Stop so Stop does not try to stop the coroutine that is
            // calling it.
            playCoroutine = null;
            Stop();
        }

        public virtual void Stop()
        {
            isPlaying = false;
            if (Stopped != null)
            {
                Stopped();
            }
            if (playCoroutine != null)
            {
                StopCoroutine(playCoroutine);
            }
            // With DestroyOnComplete false, the object stays alive after Stop.
            if (DestroyOnComplete)
            {
                if (Recycled)
                {
                    TrashMan.despawn(gameObject);
                }
                else
                {
                    Destroy(gameObject);
                }
            }
        }

        public float Duration { get { return duration; } }
    }
}
