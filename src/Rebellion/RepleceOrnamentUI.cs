/*
 * Shows the hero's ornament slots beside a newly picked ornament and lets the player discard one
 * ornament from the selected slot to make room for it. Init stores the picked item, rebuilds the
 * slot list from the hero's weapon component while reusing pooled slot objects, and then selects
 * the first occupied slot. OnReplece checks that a place exists, destroys one ornament in the
 * selected slot, and picks the new item up into a matching, emptied or free slot. It then plays an
 * effect whose promise leads to refreshing that slot and closing the window two seconds later.
 * _selectedIndex, set by SetSelected, is shared by OnReplece and the effect code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Rebellion.Item;
using Rebellion.AssetBundles;
using Utils;

namespace Rebellion
{
    /// <summary>
    /// 飾物替換UI
    /// </summary>
    public class RepleceOrnamentUI : WindowBase
    {
        // 飾物Gameobjects
        private List<GameObject> _ornaments = new List<GameObject>();

        /// <summary>
        /// Deactivated slot objects kept by RemoveOrnamentSlot; CreateSlot pops from here before it
        /// instantiates a new copy of _proto.
        /// </summary>
        private Stack<GameObject> _unused = new Stack<GameObject>();

        /// <summary>
        /// Shows the picked item's sprite; it is hidden once replacement starts and is the start
        /// point of the light and particle effects.
        /// </summary>
        [SerializeField]
        private Image _ornament;

        /// <summary>
        /// Asset keys passed to AssetBundleManager to get recycled effect objects in
        /// PlayPickUpEffect.
        /// </summary>
        [SerializeField]
        private string MapSelectItemAppearLight;

        [SerializeField]
        private string TarotParticleEffect;

        [SerializeField]
        private string MapSelectItemPickupEffect;

        // Ornamentslot prefab.
        [SerializeField]
        private GameObject _proto;

        // select frame. 
        [SerializeField]
        private GameObject _selectBg;

        /// <summary>
        /// 當前手上拾取的物品
        /// </summary>
        private Item.Item _pickedItem;

        /// <summary>
        /// 被選到要丟棄的飾物
        /// </summary>
        private int _selectedIndex;

        /// <summary>
        /// Set when a replacement begins and reset only by Init, so further OnReplece calls on the
        /// same window do nothing.
        /// </summary>
        private bool _replacing;

        /// <summary>
        /// Invoked at most once per replacement, because OnReplece clears all subscribers right
        /// after calling it.
        /// </summary>
        public event Action OnReplaced;

        public int SlotCount
        {
            get
            {
                return _ornaments.Count;
            }
        }

        private void Awake()
        {
            // Requests the recycle bin for the particle asset on wake, before PlayPickUpEffect
            // asks for instances of it.
            AssetBundleManager.GetRecycleBin(TarotParticleEffect);
        }

        public void Init(Item.Item item)
        {
            _pickedItem = item;
            // Clearing the guard lets the window be reused for a new item.
            _replacing = false;

            _ornament.sprite = AssetBundleManager.LoadAsset<Sprite>(item.ItemDataBase.Texture);

            var hero = GameController.Instance.HeroEntity;
            
            InitOrnaments(hero);
        }

        /// <summary>
        /// 選擇替換飾物
        /// </summary>
        public void OnReplece()
        {
            // Ignore presses while a replacement is running.
            if (_replacing)
            {
                return;
            }

            // An empty selected slot has nothing to discard.
            if (_ornaments[_selectedIndex].GetComponentInChildren<OrnamentInfoUI>().Ornament == null)
            {
                return;
            }

            var weapon = GameController.Instance.HeroEntity.GetSceneComponent<HeroWeaponCmp>();

            // A stack keeps its slot after one ornament is destroyed, so the picked item needs a
            // matching or empty slot elsewhere. Without one, nothing is changed.
            var selectedOrnament = weapon.GetOrnament(_selectedIndex);
            // Example: the selected slot holds a stack of 3 and no slot matches the picked item;
            // with no empty slot the method returns here, otherwise the item goes into that empty
            // slot below.
            if (selectedOrnament != null && selectedOrnament.Items.Count > 1
                && !_ornaments.Exists(slot =>
                {
                    var info = slot.GetComponentInChildren<OrnamentInfoUI>();
                    return info.Ornament != null
                        && info.Ornament.Id == _pickedItem.Id;
                })
                && weapon.GetFirstEmptyOrnamentSlot(false) == -1)
            {
                return;
            }

            // From here the replacement is committed, and the flag blocks repeated presses until
            // Init resets it.
            _replacing = true;
            _ornament.enabled = false;

            weapon.DestoryOrnament(_selectedIndex);
            // True when the destroyed ornament was the last of its stack, which leaves the slot
            // free.
            bool emptied = weapon.GetOrnament(_selectedIndex) == null;

            //get first pick target
            int slotIndex = _ornaments.FindIndex(
                slot =>
            {
                // Reads the slot UI state, which still shows the contents from before the destroy
                // until SetOrnament runs in finishReplace, so a slot whose ornament has the picked
                // item's Id counts as a match.
                var info = slot.GetComponentInChildren<OrnamentInfoUI>();
                return info.Ornament != null 
                    && info.Ornament.Id == _pickedItem.Id;
            }
            );

            //if hero has no such ornament,put into current ornament slot when it is emptied
            if (slotIndex == -1)
            {
                // Example: a single ornament is destroyed, so the slot is null and is reused; a
                // stack of 3 shrinks to 2, so the first empty slot is used, and the earlier check
                // made sure one exists.
                if (emptied)
                {
                    slotIndex = _selectedIndex;
                }
                else
                {
                    //else put into first empty pick ornaments slot
                    slotIndex = 
                        weapon.GetFirstEmptyOrnamentSlot(false);
                }
            }

            weapon.PickUpOrnament(_pickedItem, slotIndex);

            if(OnReplaced != null)
            {
                OnReplaced();
                OnReplaced = null;
            }

            // Runs after the effect promise resolves: it moves the frame to the destination slot,
            // shows the new item there with the weapon's stack count, and closes the window two
            // seconds later.
            Action finishReplace = () =>
            {
                this.SetSelected(slotIndex);
                // The count is read back from the weapon after PickUpOrnament, not assumed to be
                // 1.
                var count = weapon.GetOrnament(slotIndex).Items.Count;
                SetOrnament(this._pickedItem, slotIndex, count);
                StartCoroutine(CoroutineHelper.WaitSecondsThen(2f,
                    CloseAfterDelay
                ));
            };

            // finishReplace runs only when PlayPickUpEffect's promise resolves.
            PlayPickUpEffect(slotIndex).Then(
                finishReplace
            );
        }

        private void CloseAfterDelay()
        {
            CloseWindow();
        }

        /// <summary>
        /// 初始化飾物欄
        /// </summary>
        private void InitOrnaments(Unit2 hero)
        {
            // Clear only empties each slot's OrnamentInfoUI; the slot objects stay, and are then
            // added to or pooled to match the weapon's slot count.
            Clear();
            
            var weapon = hero.GetSceneComponent<HeroWeaponCmp>();
            
            var ornaments = weapon.GetOrnaments();
            // Example: the weapon has 4 ornament slots and 6 UI slots exist, so diff is -2 and the
            // last two slots go to the pool.
            int diff = ornaments.Length - _ornaments.Count;

            if (diff > 0)
            {
                for (int i = 0; i < diff; i++)
                {
                    AddOrnamentSlot(hero);
                }
            }
            else if (diff < 0)
            {
                for (int i = 0; i < -diff; i++)
                {
                    RemoveOrnamentSlot();
                }
            }

            // 飾物
            for (int i = 0; i < ornaments.Length; i++)
            {
                // Each occupied weapon slot shows its first item as the icon and its item count as
                // the stack size; null slots show empty with a count of 0.
                if (ornaments[i] != null)
                {
                    SetOrnament(ornaments[i].Items[0],
                    i, ornaments[i].Items.Count);
                }
                else
                {
                    SetOrnament(null, i, 0);
                }
            }

            // SetSelected hides the frame if this index falls outside the slot list.
            var firstIndex = weapon.GetFirstNotEmptyOrnamentSlot(false);

            // The selection is applied after a 0.1 second wait, and the frame moves to the slot's
            // position as it is at that time.
            StartCoroutine(CoroutineHelper.WaitSecondsThen(0.1f,
                () =>
                {
                    SetSelected(firstIndex);
                }
            )
            );
        }

        /// <summary>
        /// 清除所有
        /// </summary>
        public void Clear()
        {
            for(int i = 0; i < _ornaments.Count; i++)
            {
                RemoveOrnament(i);
            }
        }

        /// <summary>
        /// 增加飾物欄
        /// </summary>
        public void AddOrnamentSlot(Unit2 hero)
        {
            // The slot comes from the pool or is a new instance, and it is appended, so its index
            // is the next weapon slot index.
            var slot = CreateSlot();
            
            _ornaments.Add(slot);
        }

        /// <summary>
        /// 移除飾物數量
        /// </summary>
        public void RemoveOrnamentSlot()
        {
            // Removes from the end so the remaining slots keep their indices; at least one slot
            // must exist.
            var index = (_ornaments.Count - 1);
            var slot = _ornaments[index];
            // Deactivated and pooled rather than destroyed, so CreateSlot can reuse it.
            slot.SetActive(false);
            _unused.Push(slot);
            _ornaments.RemoveAt(index);
        }

        /// <summary>
        /// 設置飾物
        /// </summary>
        /// <param name="item">飾物資訊</param>
        /// <param name="index">飾物插槽編號</param>
        /// <param name="count">飾物數量</param>
        public void SetOrnament(Item.Item item, int index, int count)
        {
            // index must be a valid slot index; the slot's OrnamentInfoUI holds the item and count
            // that the slot displays.
            var slot = _ornaments[index];

            var info = slot.GetComponentInChildren<OrnamentInfoUI>();
            info.Ornament = item;
            info.Count = count;
        }

        /// <summary>
        /// 移除飾物
        /// </summary>
        public void RemoveOrnament(int index = 0)
        {
            var slot = _ornaments[index];
            var info = slot.GetComponentInChildren<OrnamentInfoUI>();
            // Only the item is cleared, and Count keeps its old value until SetOrnament sets it.
            info.Ornament = null;

        }

        /// <summary>
        /// 弄出物件
        /// </summary>
        private GameObject CreateSlot()
        {
            GameObject slot;

            if (_unused.Count > 0)
            {
                slot = _unused.Pop();
            }
            else
            {
                slot = Instantiate(_proto);
                // Parented under the prototype's parent with worldPositionStays false, so the copy
                // keeps the prototype's local layout values.
                slot.transform.SetParent(_proto.transform.parent, false);
            }
            // Activated whether pooled or new, since pooled slots were deactivated when removed.
            slot.SetActive(true);

            return slot;
        }

        public void SetSelected(GameObject slot)
        {
            // A slot not in the list gives -1, which hides the frame.
            int index = _ornaments.IndexOf(slot);
            SetSelected(index);
        }

        public void SetSelected(int index)
        {
            // Out-of-range indices, including -1, hide the frame and fall back to index 0.
            if (index < 0 || index >=
             _ornaments.Count)
            {
                _selectBg.SetActive(false);
                _selectedIndex = 0;
                return;
            }
            _selectedIndex = index;

            _selectBg.SetActive(true);

            _selectBg.transform.position = _ornaments[index].transform.position;
        }

        /// <summary>
        /// Returns a promise resolved 0.2 seconds after the first particle reaches the target slot;
        /// only an Arrived callback resolves it.
        /// </summary>
        private Promises.IPromise2 PlayPickUpEffect(int slotIndex)
        {
            var promise = new Promises.Promise();

            var target = _ornaments[slotIndex];

            int viewEffCount = 0;

            // One light appears at the picked icon and a pickup effect appears at the destination
            // slot.
            var lightObj = AssetBundleManager.GetRecycledGameObject(this.MapSelectItemAppearLight, true);
            lightObj.transform.SetParent(this.transform.parent, false);
            lightObj.transform.position = this._ornament.transform.position;

            var pickupEff = AssetBundleManager.GetRecycledGameObject(
                this.MapSelectItemPickupEffect, true);
            pickupEff.transform.SetParent(this.transform.parent, false);
            pickupEff.transform.position = target.transform.position;

            //PickUp Select Item.
            var selectObj = _ornaments[_selectedIndex];
            // A detached copy of the discarded slot's icon is animated: it grows to 2x over 0.1 s,
            // returns to 1x in the next 0.1 s, then rises 1.36 units and fades to transparent over
            // 0.5 s, and is despawned at 0.65 s.
            var icon = selectObj.GetComponentInChildren<Image>();
            var newObj = new GameObject();
            var newIcon = newObj.AddComponent<Image>();
            newObj.transform.SetParent(this.transform.parent, false);
            ComponentExtensions.GetOrAddComponent<RectTransform>(newObj).sizeDelta = 
            (icon.transform as RectTransform).sizeDelta;
            newIcon.sprite = icon.sprite;
            newObj.transform.position = selectObj.transform.position;
            newObj.transform.DOScale(2f, 0.1f);
            newObj.transform.DOScale(1f, 0.1f)
                .SetDelay(0.1f);
            newObj.transform.DOMoveY(
                newObj.transform.position.y + 1.36f, 0.5f)
                .SetDelay(0.2f);
                newIcon.DOColor(
                new Color(1,1,1,0)
                , 0.5f).SetDelay(0.2f);

            TrashMan.despawnAfterDelay(newObj, 0.65f);

            Singleton<SoundManager>.Instance.PlaySound(9026,false);

            var count = selectObj.GetComponentInChildren<OrnamentInfoUI>();
            // The discarded slot shows one fewer in its stack, or its icon is hidden when the last
            // item has left.
            if (count.Count > 1)
            {
                count.Count --;
            }
            else
            {
                icon.enabled = false;
            }
            // The frame stays hidden until finishReplace selects the destination slot.
            _selectBg.SetActive(false);

            // Four particles fly from the picked icon to the destination slot, each first
            // spreading in a random direction at angle x in [0, 2π); a null result from the pool
            // is skipped.
            for (int i = 0; i < 4; i++)
            {
                var effect = AssetBundleManager.GetRecycledGameObject(this.TarotParticleEffect, false);
                if(effect)
                {
                    effect.transform.SetParent(this.transform.parent, false);
                    effect.SetActive(true);
                    effect.transform.position = this._ornament.transform.position;
                    var effectControl = effect.GetComponent<TarotParticleEffect>();
                    effectControl.Target = target.transform;
                    var x = UnityEngine.Random.Range(0, 2 * Mathf.PI);
                    var spreadDir = new Vector3(Mathf.Cos(x), Mathf.Sin(x));
                    effectControl.SetSpreadDirect(spreadDir);
                    // Play runs for the spread and gather time plus 0.05 s.
                    effectControl.Play(false, effectControl.SpreadTime + effectControl.GatherDuration + 0.05f);
                    effectControl.Arrived += () =>
                    {
                        // Counts arrivals across all four particles and is shared by their
                        // callbacks; every arrival plays a sound, but only the first shows the
                        // light and schedules the resolve.
                        viewEffCount++;
                        // Unity's bool check on this is false once the window is destroyed, so
                        // later arrivals do nothing then.
                        if (this)
                        {
                            Singleton<SoundManager>.Instance.PlaySound(9025, false);
                            if (viewEffCount == 1)
                            {
                                var arriveLight = AssetBundleManager.GetRecycledGameObject(this.MapSelectItemAppearLight, true);
                                arriveLight.transform.SetParent(this.transform.parent, false);
                                arriveLight.transform.position = target.transform.position;
                                StartCoroutine(CoroutineHelper.WaitSecondsThen(0.2f,
                                    () =>
                                    {
                                        promise.Resolve();

                                    }
                                ));
                            }
                        }
                    };
                }
            }

            return promise;
        }


    }
}
