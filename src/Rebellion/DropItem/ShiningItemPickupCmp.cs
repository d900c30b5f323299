/*
 * Drives the look of a pickup item that appears with a flash and then waits to be collected or
 * removed. Show enables pickup, moves the icon to the HarmonicMove origin, spawns a pooled appear
 * light, plays a sound, fades the icon's _Alpha from 1 to 0 and wobbles it. When the appear
 * light's BaseEffect stops, two pooled glow objects are spawned at the same point. Pickup,
 * Disappear and OnDisable each release those glows, and the first two also leave a short-lived
 * sprite copy at the icon's position.
 */
using DG.Tweening;
using Rebellion.AssetBundles;
using System.Collections;
using UnityEngine;

namespace Rebellion.DropItem
{
    public class ShiningItemPickupCmp : ManualPickupCmp
    {
        /// <summary>
        /// Child "Icon" renderer that all effects work on; its position is also where the disappear
        /// and pickup copies and effects are placed.
        /// </summary>
        private SpriteRenderer sp_item;
        /// <summary>
        /// Glow objects taken from the pool once the appear light stops; each path that ends the
        /// item despawns them and sets the field back to null.
        /// </summary>
        private GameObject _light1, _light2;
        /// <summary>
        /// Reused block that carries the _Alpha value to the icon renderer through
        /// SetPropertyBlock, so the material asset is not edited.
        /// </summary>
        private MaterialPropertyBlock _HitFlashPropBlock;
        private int _HitFlashAmountId;

        protected override void Awake()
        {
            base.Awake();
            // Awake needs a child named "Icon" with a SpriteRenderer, or later calls on sp_item
            // fail.
            sp_item = transform.Find("Icon").GetComponent<SpriteRenderer>();
            _HitFlashPropBlock = new MaterialPropertyBlock();
            _HitFlashAmountId = Shader.PropertyToID("_Alpha");
        }

        /// <summary>
        /// id is only passed to PlayThrottled as the sound to play.
        /// </summary>
        public void Show(int id = 9053)
        {
            gameObject.SetActive(true);
            // effectPosition is read once and reused for the icon, the appear light and, later,
            // both glows.
            Vector3 effectPosition = GetComponentInChildren<HarmonicMove>().Origin;
            pickable.ActivePick(true);
            sp_item.transform.position = effectPosition;

            GameObject go = AssetBundleManager.GetRecycledGameObject("item/MapSelectItemAppearLight", true);
            go.transform.position = effectPosition;
            BaseEffect baseEffect = go.GetComponent<BaseEffect>();

            // Starts the icon fully opaque before the delayed fade below lowers the value.
            _HitFlashPropBlock.SetFloat(_HitFlashAmountId, 1);
            sp_item.SetPropertyBlock(_HitFlashPropBlock);

            sp_item.gameObject.SetActive(false);
            sp_item.gameObject.SetActive(true);

            Singleton<SoundManager>.Instance.PlayThrottled(id, transform.position, false);
            // Fade timeline: _Alpha stays 1 for 0.5 s, then goes linearly to 0 over the next 0.5
            // s, so at 0.75 s it is 0.5. Each tween step writes the block and toggles the icon off
            // and on, as the first write above does.
            StartCoroutine(CallTime(0.5f, 
                ()=>
                {
                    float alpha = 1f;
                    DOTween.To(() => alpha, ce =>
                    {
                        alpha = ce;
                        _HitFlashPropBlock.SetFloat(_HitFlashAmountId, alpha);
                        sp_item.SetPropertyBlock(_HitFlashPropBlock);
                        sp_item.gameObject.SetActive(false);
                        sp_item.gameObject.SetActive(true);
                    }, 0f, 0.5f).SetEase(Ease.Linear);
                }));

            // Wobble: four 0.05 s z-rotations to -30, 0, +30 and 0 degrees. With two loops this
            // lasts 0.4 s. The sequence carries this component's instance id.
            float duration = 0.05f;
            int rotateRange = 30;
            Sequence sequence = DOTween.Sequence();
            sequence.SetId(GetInstanceID());
            sequence.Append(sp_item.transform.DOLocalRotate(new Vector3(0, 0, -rotateRange), duration).SetEase(Ease.InOutSine));
            sequence.Append(sp_item.transform.DOLocalRotate(new Vector3(0, 0, 0), duration).SetEase(Ease.InOutSine));
            sequence.Append(sp_item.transform.DOLocalRotate(new Vector3(0, 0, rotateRange), duration).SetEase(Ease.InOutSine));
            sequence.Append(sp_item.transform.DOLocalRotate(new Vector3(0, 0, 0), duration).SetEase(Ease.InOutSine));
            sequence.SetLoops(2);

            // HarmonicMove on the icon stays off while the appear light plays. The Stopped handler
            // turns it back on and spawns the glows at effectPosition.
            sp_item.GetComponent<HarmonicMove>().enabled = false;
            baseEffect.Stopped += () => SpawnPickupLights(effectPosition);
        }

        private void SpawnPickupLights(Vector3 position)
        {
            // If the item was disabled or despawned before the appear light stopped, this returns
            // early. No glows are spawned and HarmonicMove stays off.
            if (!isActiveAndEnabled)
                return;
            sp_item.GetComponent<HarmonicMove>().enabled = true;
            _light1 = AssetBundleManager.GetRecycledGameObject("item/MapSelectItemLight1", true);
            _light2 = AssetBundleManager.GetRecycledGameObject("item/MapSelectItemLight2", true);
            _light1.transform.position = position;
            _light2.transform.position = position;
        }

        private IEnumerator CallTime(float delaySeconds, System.Action callback)
        {
            yield return new WaitForSeconds(delaySeconds);
            callback();
        }

        /// <summary>
        /// Removes the item without a pickup: blocks picking, releases glows, plays the disappear
        /// effect, clears events and returns this object to the pool.
        /// </summary>
        public void Disappear()
        {
            pickable.ActivePick(false);
            // The fields are nulled so that OnDisable, which runs when this object is despawned,
            // has nothing left to release.
            if (_light1)
            {
                TrashMan.despawn(_light1);
                _light1 = null;
            }
            if (_light2)
            {
                TrashMan.despawn(_light2);
                _light2 = null;
            }

            Disappear_Effect();
            ClearEvent();
            TrashMan.despawn(gameObject);
        }

        private void OnDisable()
        {
            if (_light1)
            {
                TrashMan.despawn(_light1);
                _light1 = null;
            }
            if (_light2)
            {
                TrashMan.despawn(_light2);
                _light2 = null;
            }
        }

        private void Disappear_Effect()
        {
            // Copy of the icon sprite, drawn at sortingOrder 1, that fades to opaque black over
            // 0.5 s and then to transparent over another 0.5 s.
            GameObject go = new GameObject();
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            sr.sortingOrder = 1;
            sr.sprite = sp_item.sprite;
            go.transform.position = sp_item.transform.position;
            Sequence sequence = DOTween.Sequence();
            sequence.Append(sr.DOColor(new Color(0, 0, 0, 1), 0.5f));
            sequence.Append(sr.DOColor(new Color(0, 0, 0, 0), 0.5f));
            // The 1 s delay equals the two 0.5 s colour steps.
            TrashMan.despawnAfterDelay(go, 1f);
            AssetBundleManager.GetRecycledGameObject("item/MapSelectItemDisappear", true).transform.position = sp_item.transform.position;
        }

        private void Pickup_Effect()
        {
            AssetBundleManager.GetRecycledGameObject("item/MapSelectItemPickup", true).transform.position = sp_item.transform.position;
            GameObject go = new GameObject();
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            sr.sortingOrder = 1;
            sr.sprite = sp_item.sprite;
            go.transform.position = sp_item.transform.position;
            Transform tran = go.transform;
            // Timeline: 0 to 0.1 s scale to 2, 0.1 to 0.2 s back to 1, then from 0.2 s it rises
            // 1.36 units and fades over 0.5 s. Despawn is scheduled at 0.65 s.
            float delay = 0;
            float time = 0.1f;
            tran.DOScale(2, time);
            tran.DOScale(1, time).SetDelay(time);
            delay += 0.2f;
            tran.DOMoveY(tran.position.y + 1.36f, 0.5f).SetDelay(delay);
            sr.DOColor(new Color(1, 1, 1, 0), 0.5f).SetDelay(delay);
            TrashMan.despawnAfterDelay(go, 0.65f);
        }

        protected override void OnPickedUp(UnitController unit)
        {
            pickable.ActivePick(false);
            if (_light1)
            {
                TrashMan.despawn(_light1);
                _light1 = null;
            }
            if (_light2)
            {
                TrashMan.despawn(_light2);
                _light2 = null;
            }

            Pickup_Effect();

            // The base handler runs after the glows are released and the effect has read the
            // icon's sprite and position.
            base.OnPickedUp(unit);
        }

    }

}
