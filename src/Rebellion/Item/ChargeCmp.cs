/*
 * Drives a weapon's charge-up. Begin starts a timer, Update raises the charge percent linearly
 * from BasePercent to 1 over the given duration and scales the storage effect to match, and End
 * hides the effect, stops the charge sounds and plays a fill sound for the percent reached. Init
 * must run before Begin, because the start sound reads the weapon id and unit position that Init
 * stores. After the owner dies the component refuses new charges. Listeners follow each stage
 * through the begin, progress, end and interrupt events.
 */
using Spine.Unity;
using System;
using System.Collections;
using UnityEngine;

namespace Rebellion.Item
{
    [RequireComponent(typeof(WeaponController))]
    public class ChargeCmp : MonoBehaviour, IChargeable, IOwnerDeathListener
    {
        /// <summary>
        /// Starting charge fraction, the floor of the ramp in Update and the value ResetPercent
        /// restores.
        /// </summary>
        public float BasePercent = 0.2f;

        public Action ChargeBeginEvent;
        public Action<float> ChargeProgressEvent;
        public Action ChargeEndEvent;
        public Action InterruptChargeEvent;
        public GameObject StorageEffect;
        public GameObject ChargeFullEffect;

        private float _duration;
        /// <summary>
        /// Seconds elapsed in the current charge, clamped to _duration once full so the percent
        /// holds at 1.
        /// </summary>
        private float _timeCount;

        private bool _isOn;
        /// <summary>
        /// Makes the full-charge animations play once per charge; Begin clears it.
        /// </summary>
        private bool _hasPlaySfx;
        /// <summary>
        /// Set by OnOwnerDie and cleared only in Awake, so after the owner dies every Begin on this
        /// instance returns false.
        /// </summary>
        private bool _isInterrupt;
        /// <summary>
        /// Read through ChargePercent; End leaves it at its last value until Begin or ResetPercent
        /// changes it.
        /// </summary>
        protected float CurrentPercent;

        private WeaponItem _weaponSection;
        private UnitController _unitController;

        private AudioSource audioSource;
        private AudioSource audioSourceEnd;

        private Coroutine coroutine;

        public bool IsCharging
        {
            get { return _isOn; }
        }

        public float ChargePercent
        {
            get { return CurrentPercent; }
        }

        protected virtual void Awake()
        {
            StorageEffect.SetActive(false);
            _isInterrupt = false;
        }

        // 初始化武器的信息
        public void Init(WeaponItem weaponSection, Unit2 weapon)
        {
            _weaponSection = weaponSection;
            _unitController = weapon.GetController();
        }

        /// <summary>
        /// Returns false without touching any state once interrupted; otherwise restarts timer and
        /// percent, shows the effect at base scale, queues a looping animation on track 0 and plays
        /// the start sound.
        /// </summary>
        public virtual bool Begin(float duration)
        {
            if (_isInterrupt)
            {
                return false;
            }
            _duration = duration;
            _timeCount = 0.0f;
            _isOn = true;
            _hasPlaySfx = false;
            CurrentPercent = BasePercent;
            StorageEffect.transform.localScale = new Vector3(CurrentPercent, CurrentPercent, CurrentPercent);
            StorageEffect.SetActive(true);
            StorageEffect.GetComponent<SkeletonAnimation>().state.AddAnimation(0, "1", true, 0f);
            StorageEffect.transform.Find("xuli").gameObject.SetActive(true);
            // Uses _weaponSection and _unitController, which are only set by Init.
            BeginFire();
            if (ChargeBeginEvent != null)
            {
                ChargeBeginEvent();
            }
            return true;
        }

        public void ResetPercent()
        {
            CurrentPercent = BasePercent;
        }

        private void BeginFire()
        {
            Debug.Log("Begin Fire");
            // Keeps the returned source so EndFire can cut it off when the charge ends early.
            audioSource = SoundManager.Instance.PlaySingle(_weaponSection.Id, _unitController.transform.position);
        }

        // 蓄力增加音效
        private IEnumerator AddOnFire(float delay)
        {
            yield return new WaitForSeconds(delay);
            audioSourceEnd = SoundManager.Instance.PlaySwitchLoop(_weaponSection.Id, _unitController.transform.position);
        }


        /// <summary>
        /// A start sound is stopped only if the charge never reached 1; at full charge it is left
        /// to finish. The loop source is stopped and handed back through TrashMan, and the fill
        /// sound always plays with the final percent.
        /// </summary>
        private void EndFire()
        {
            Debug.Log("End fire sfx");
            if (audioSource != null)
            {
                // 未蓄满，取消音效
                if (CurrentPercent < 1)
                {
                    audioSource.Stop();
                }
                audioSource = null;
            }
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
            if (audioSourceEnd != null)
            {
                audioSourceEnd.Stop();
                TrashMan.despawn(audioSourceEnd.gameObject);
                audioSourceEnd = null;
            }
          
            SoundManager.Instance.PlayFill(_weaponSection.Id, _unitController.transform.position, CurrentPercent);
        }

        /// <summary>
        /// Does not check IsCharging, so a second call replays the fill sound and end event; it
        /// always returns true.
        /// </summary>
        public bool End()
        {
            _isOn = false;
            StorageEffect.SetActive(false);
            EndFire();
            if (ChargeEndEvent != null)
            {
                ChargeEndEvent();
            }
            return true;
        }

        protected virtual void Update()
        {
            if (!_isOn)
            {
                return;
            }
            _timeCount += Time.deltaTime;
            // Once the timer passes the duration it is pinned there, and the full-charge
            // animations switch over a single time.
            if (_timeCount >= _duration)
            {
                _timeCount = _duration;
                // 主动蓄力满特效
                if (!_hasPlaySfx)
                {
                    _hasPlaySfx = true;
                    StorageEffect.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "3", true);
                    ChargeFullEffect.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "2", false);
                    StorageEffect.transform.Find("xuli").gameObject.SetActive(false);
                }
            }
            // With BasePercent 0.2 and a 2 s duration, after 1 s the percent is 0.2 + 0.5 * 0.8 =
            // 0.6.
            CurrentPercent = BasePercent + _timeCount / _duration * (1 - BasePercent);
            CurrentPercent = Mathf.Min(CurrentPercent, 1.0f);
            if (ChargeProgressEvent != null)
            {
                ChargeProgressEvent(CurrentPercent);
            }
            StorageEffect.transform.localScale = new Vector3(CurrentPercent, CurrentPercent, CurrentPercent);
        }

        /// <summary>
        /// Only blocks later Begin calls and raises the interrupt event; a charge already running
        /// keeps updating until End.
        /// </summary>
        public void OnOwnerDie(Unit2 owner)
        {
            _isInterrupt = true;
            if (InterruptChargeEvent != null)
            {
                InterruptChargeEvent();
            }
        }
    }
}
