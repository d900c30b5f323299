/*
 * Keeps a row of ornament slot views in step with the spawned hero. When a hero spawns, Init sizes
 * the row to the integer part of the hero's MultiplierStat. It adds slots from a pool of hidden
 * clones of the OrnamentSlot template, or returns slots to that pool. Every slot is refilled from
 * HeroWeaponCmp whenever an ornament is equipped or unequipped. A selected slot index is also
 * tracked and moved to an empty slot after each assignment.
 */
using Rebellion.Item;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Rebellion
{
    public class OrnamentsPanel : MonoBehaviour
    {
        /// <summary>
        /// Hidden template child, cloned for new slots.
        /// </summary>
        GameObject _ornamenetSlot;
        /// <summary>
        /// Active slots in display order; an index into this list is a slot index.
        /// </summary>
        List<GameObject> _ornamentPanels = new List<GameObject>();
        /// <summary>
        /// Removed slots, deactivated and kept for reuse by AquireOrnament.
        /// </summary>
        Stack<GameObject> _unusedPanels = new Stack<GameObject>();
        int _selectedIndex = 0;
        /// <summary>
        /// 装饰栏数量
        /// </summary>
        public int SlotCount { get { return _ornamentPanels.Count; } }
        /// <summary>
        /// 已选对象
        /// </summary>
        public int SelectedIndex { get { return _selectedIndex; } }

        /// <summary>
        /// The HeroSpawned subscription makes Init run for every spawned hero.
        /// </summary>
        void Awake()
        {
            _ornamenetSlot = this.transform.Find("OrnamentSlot").gameObject;
            _ornamenetSlot.SetActive(false);
            UnitSpawnMgr.Instance.HeroSpawned += OnPlayerCreated;
        }

        void Start()
        {

        }
        public void Init(Unit2 Actor)
        {
            var info = Actor.GetSceneComponent<HeroWeaponCmp>();

            // Both events rebuild all slots from scratch rather than updating one.
            info.OnOrnamentEquipped += (item, count) => { AddOrnament(Actor); };
            info.OnOrnamentUnequipped += (item, count) => { AddOrnament(Actor); };
            var o = Actor.FindComponent<MultiplierStat>();

            // Brings the slot count to (int)Value. Example: Value 3.0 with 1 slot gives cnt 2, so
            // two slots are added; Value 1.0 with 3 slots gives cnt -2, so the last two are
            // removed.
            var act = new Action<StatBase>((e) =>
            {
                var mInfo = e as MultiplierStat;
                var cnt = (int)mInfo.Value - this.SlotCount;
                if (cnt > 0)
                {
                    for (int i = 0; i < cnt; i++)
                    {
                        this.AddOrnamentSlot(Actor);
                    }
                }
                else if (cnt < 0)
                {
                    for (int i = 0; i < -cnt; i++)
                    {
                        this.RemoveOrnamentSlot();
                    }
                }

            });
            // Runs once now so the slots exist before AddOrnament fills them, then again on every
            // change.
            act(o);
            o.Changed += act;

            AddOrnament(Actor);
        }

        /// <summary>
        /// 设置装饰
        /// </summary>
        /// <param name="actor"></param>
        private void AddOrnament(Unit2 actor)
        {
            // Every slot is cleared first, then each index of the hero's ornament array is
            // written, so the array must not be longer than SlotCount.
            Clear();
            var list = actor.GetSceneComponent<HeroWeaponCmp>().GetOrnaments();
            for (int j = 0; j < list.Length; j++)
            {

                var panel = list[j];
                // A null or empty stack shows an empty slot with count 0; otherwise the first item
                // is shown with the stack size as its count.
                if (panel == null || panel.Items.Count == 0)
                {
                    SetOrnament(null, j);
                    continue;
                }
                SetOrnament(panel.Items[0], j, panel.Items.Count);
            }
        }

        public void Clear()
        {
            // Only the Ornament of each slot is cleared; Count keeps its last value.
            for (int i = 0; i < _ornamentPanels.Count; i++)
            {
                RemoveOrnament(i);
            }
        }
        public void AddOrnamentSlot(Unit2 actor)
        {

            GameObject go = this.AquireOrnament();
            this._ornamentPanels.Add(go);
            // Selects slot 0 if the hero's first ornament is empty, otherwise slot 1; with a
            // single slot, 1 is out of range and SetSelected resets to 0.
            if (actor.GetSceneComponent<HeroWeaponCmp>().GetOrnament(0) == null)
            {
                SetSelected(0);
            }
            else
            {
                SetSelected(1);
            }
        }
        /// <summary>
        /// Needs at least one slot. The last slot is removed first and is emptied before it is
        /// pooled.
        /// </summary>
        public void RemoveOrnamentSlot()
        {
            var index = _ornamentPanels.Count - 1;
            var p = _ornamentPanels[index];
            RemoveOrnament(index);
            p.SetActive(false);
            this._unusedPanels.Push(p);
            _ornamentPanels.RemoveAt(index);
        }
        /// <summary>
        /// After index is filled, selection moves to the first empty slot after it, then wraps to
        /// the slots before it, and stays on index if none is empty. Example: with four slots where
        /// 1 and 3 are empty, filling 1 checks 2, then 3, and selects 3.
        /// </summary>
        public void SetOrnament(Item.Item ornament, int index = 0, int count = 0)
        {
            // index must lie in 0..SlotCount-1; the lookup includes inactive children.
            var panel = _ornamentPanels[index].GetComponentInChildren<OrnamentInfoUI>(true);
            panel.Ornament = ornament;
            panel.Count = count;
            var emptySlotFound = false;
            for (int i = index + 1; i < this.SlotCount; i++)
            {
                var p = _ornamentPanels[i].GetComponentInChildren<OrnamentInfoUI>(true);
                if (p.Ornament == null)
                {
                    this.SetSelected(i);
                    emptySlotFound = true;
                    break;
                }
            }
            if (emptySlotFound == false)
            {
                for (int i = 0; i < index; i++)
                {
                    var p = _ornamentPanels[i].GetComponentInChildren<OrnamentInfoUI>(true);
                    if (p.Ornament == null)
                    {
                        this.SetSelected(i);
                        emptySlotFound = true;
                        break;
                    }
                }
            }
            if (emptySlotFound == false)
            {
                this.SetSelected(index);
            }
        }

        public void RemoveOrnament(int index = 0)
        {
            var panel = _ornamentPanels[index].GetComponentInChildren<OrnamentInfoUI>(true);
            panel.Ornament = null;
        }
        /// <summary>
        /// Pooled slots already have Panel set, so only fresh clones need it; both need
        /// SetActive(true) because the template and pooled slots are inactive.
        /// </summary>
        private GameObject AquireOrnament()
        {
            GameObject go;
            if (_unusedPanels.Count > 0)
            {
                go = _unusedPanels.Pop();
            }
            else
            {
                go = GameObject.Instantiate(_ornamenetSlot);
                // Placed beside the template under the same parent, keeping its local layout
                // values.
                go.transform.SetParent(_ornamenetSlot.transform.parent, false);
                go.GetComponentInChildren<OrnamentInfoUI>(true).Panel = this;
            }

            go.SetActive(true);
            return go;
        }
        public void SetSelected(GameObject go)
        {

            // go must be a slot root in _ornamentPanels; any other object yields -1, and selection
            // falls back to 0.
            var index = this._ornamentPanels.IndexOf(go);

            this.SetSelected(index);

        }
        public void SetSelected(int index)
        {
            // Out-of-range values, including any index when there are no slots, reset selection to
            // 0 rather than clamping it.
            if (index < 0 || index >= SlotCount)
            {
                this._selectedIndex = 0;
                return;
            }
            this._selectedIndex = index;


        }

        private void OnPlayerCreated(Unit2 target)
        {
            this.Init(target);
        }
    }
}
