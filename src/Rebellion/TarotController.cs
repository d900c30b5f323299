/*
 * Implements a tarot card lying in the world that the hero can buy. Setting AbilityId looks up the
 * card's config and picks its sprite: the ability's own texture, a shared card back, or none. A
 * Pickable component drives the card. Entering range shows the card's name and description, and
 * leaving range hides them. Picking up checks the hero's tarot capacity and gold, charges Price,
 * grants the ability at once and raises OnTarotPurchased, then plays a timed chain of effects that
 * ends with the card despawned.
 */
using Promises;
using System.Collections;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using KVLib;
using Rebellion.AssetBundles;
using UnityEngine;

using Rebellion;
using Rebellion.Item;
using Rebellion.BuffSystem;
using System;

namespace Rebellion
{
    public class TarotController : MonoBehaviour
    {
        public string TarotEffect;
        public string TarotParticleEffect;
        public string TarotSpreadEffect;
        public bool back;

        private string _abilityId;
        /// <summary>
        /// The sprite is chosen when the id is set, so back must already hold its final value. An
        /// id with no config entry clears the sprite even on a face-down card, because that check
        /// runs first.
        /// </summary>
        public string AbilityId
        {
            get { return _abilityId; }
            set
            {
                _abilityId = value;
                var ability = Rebellion.ConfigManager.Instance.GetAbility("Tarot/tarot_abilities", _abilityId);
                if (ability == null) {
                    _spriteRenderer.sprite = null;
                    return;
                }
                if (back) {
                    var sprite = AssetBundleManager.LoadAsset<Sprite>("ability_icon/塔罗牌背面");
                    _spriteRenderer.sprite = sprite;
                    return;
                }
                // A face-up card uses the asset named by the ability's AbilityTexture entry, and
                // shows no sprite when the entry is absent.
                var texture = ability["AbilityTexture"];
                if (texture != null) {
                    var sprite = AssetBundleManager.LoadAsset<Sprite>(texture.Value);
                    _spriteRenderer.sprite = sprite;
                    return;
                }
                _spriteRenderer.sprite = null;
                return;
            }
        }

        private SpriteRenderer _spriteRenderer;

        public event Action<UnitController, TarotController> OnTarotPurchased;

        /// <summary>
        /// Caches the renderer and subscribes to the Pickable's pickup and range events, so the
        /// object must carry both components.
        /// </summary>
        private void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            var pickable = GetComponent<Pickable>();
            pickable.PickedUpEvent += HandleOnPickedUp;
            pickable.EnterRangeEvent += HandleOnBePicked;
            pickable.ExitRangeEvent += HandleOnUnPicked;

            AssetBundleManager.GetRecycleBin(TarotEffect);
            AssetBundleManager.GetRecycleBin(TarotSpreadEffect);
            AssetBundleManager.GetRecycleBin(TarotParticleEffect);
        }

        /// <summary>
        /// Restores the visibility that Hide's fade and the pickup sequence take away, so a card
        /// that is enabled again starts drawn and opaque.
        /// </summary>
        private void OnEnable()
        {
            _spriteRenderer.enabled = true;
            _spriteRenderer.color = Color.white;
        }

        /// <summary>
        /// Disables further picking right away, then tweens the sprite to transparent over duration
        /// seconds and resolves the returned promise in the tween's completion callback.
        /// </summary>
        public IPromise2 Hide(float duration)
        {
            Promise promise = new Promise();

            GetComponent<Pickable>().ActivePick(false);
            _spriteRenderer.DOColor(Color.clear, duration).onComplete += () => {
                promise.Resolve();
            };
            return promise;
        }

        /// <summary>
        /// A face-down card shows no tooltip. A face-up card shows its translated name and
        /// description one unit above the card.
        /// </summary>
        private void HandleOnBePicked(UnitController uc)
        {
            if (!back) {
                Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).ShowItemMessage(
                    LocalizationManager.Translate(_abilityId) + ": " +
                    LocalizationManager.Translate(_abilityId + GameConfig.DescriptionSuffix),
                    transform.position + Vector3.up);
            }
        }

        private void HandleOnUnPicked(UnitController uc)
        {
            Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).Hide();
        }

        /// <summary>
        /// The purchase is refused with a message when the hero can hold no more tarots or has less
        /// gold than Price. With the default Price of 15, a hero holding exactly 15 gold passes the
        /// check.
        /// </summary>
        private void HandleOnPickedUp(UnitController uc)
        {
            var heroCmp = uc.GetComponent<HeroCmp>();
            if (heroCmp == null) {
                Debug.LogError("heroCmp == null");
            }
            if (!heroCmp.CanAddTarot()) {
                Singleton<DialogManager>.Instance.Find<GameMessageUI>(null).Show("已经达到持有数量上限", 3);
                return;
            }
            var gold = uc.GetComponent<GoldCmp>();
            if (gold.CurrentGold() < Price) {
                Singleton<DialogManager>.Instance.Find<GameMessageUI>(null).Show("金币不足" + Price, 3);
                return;
            }
                // Timeline after payment: the burst effect spawns now, the sprite disappears at
                // 0.9 s, and at 1.6 s the spread effect and particles play before the card is
                // cleared and despawned. WaitForSeconds uses scaled time, so a paused game delays
                // both steps.
                gold.ConsumeGold(Price);
            Singleton<SoundManager>.Instance.PlayThrottled(9027, transform.position, false);
            AssetBundleManager.GetRecycledGameObject(TarotEffect, true).transform.position = transform.position;
            StartCoroutine(WaitForSeconds(0.9f, delegate () {
                _spriteRenderer.enabled = false;
            }));
            StartCoroutine(WaitForSeconds(1.6f, delegate () {
                var target = heroCmp.CameraLookAt;
                AssetBundleManager.GetRecycledGameObject(TarotSpreadEffect, true).transform.position = transform.position;
                var spreadCount = 0;
                // Four particles start at the card. Each flies out along a random direction on the
                // unit circle in the XY plane, then gathers to the hero's CameraLookAt, and plays
                // for its spread time plus its gather duration plus 0.05 s.
                for (int i = 0; i < 4; i++) {
                    var obj = AssetBundleManager.GetRecycledGameObject(TarotParticleEffect, true);
                    if (!obj) continue;
                    obj.transform.position = transform.position;
                    var eff = obj.GetComponent<TarotParticleEffect>();
                    eff.Target = target;
                    float angle = UnityEngine.Random.Range(0, Mathf.PI * 2);
                    Vector3 dir = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle));
                    eff.SetSpreadDirect(dir);
                    eff.Play(false, eff.SpreadTime + eff.GatherDuration + 0.05f);
                    // The four closures share spreadCount. Each arrival flashes the hero's model
                    // white and plays a sound, and the arrival that brings the count to four also
                    // plays the closing sound.
                    eff.Arrived += delegate () {
                        spreadCount += 1;
                        uc.GetComponent<ModelSpineCmp>().ChangeColor(Color.white, 0.07f);
                        Singleton<SoundManager>.Instance.PlayThrottled(9025, uc.transform.position, false);
                        if (spreadCount == 4) {
                            Singleton<SoundManager>.Instance.PlayThrottled(9026, uc.transform.position, false);
                        }
                    };
                }

                // The card is cleared and handed to TrashMan only after the particles have
                // launched, because they read its position.
                AbilityId = "";
                TrashMan.despawn(gameObject);
            }));

            // Runs synchronously, before either coroutine fires, so the ability is granted while
            // AbilityId still holds the purchased id.
            heroCmp.AddTarot(AbilityId);
            OnTarotPurchased?.Invoke(uc, this);
        }

        /// <summary>
        /// Invokes the callback after duration seconds. The coroutine belongs to this component, so
        /// it stops if the object is deactivated before the wait ends.
        /// </summary>
        IEnumerator WaitForSeconds(float duration, System.Action callback)
        {
            yield return new WaitForSeconds(duration);
            callback();
        }

        /// <summary>
        /// Cost in gold, compared with the hero's current gold before any gold is consumed.
        /// </summary>
        public int Price = 15;
    }
}
