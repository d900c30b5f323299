/*
 * Runs a reward room made of shop tables and choose boxes. When a hero enters the trigger, the
 * boxes play their open animation, the room doors open and the minimap is shown after that. The
 * first box's Opened event fills the "Left" and "Right" tables with free items and re-enables
 * their colliders. A plain purchase clears every table and closes every box. A purchase that
 * reports a GameObject instead spawns a random boss at each box not named like that object, and
 * the doors stay closed until a boss dies. isMake makes item generation happen once per component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rebellion;
using System;
using Utils;
using Rebellion.Item;

namespace Rebellion
{
    public class CommonChooseController : MonoBehaviour
    {
        private ShopTableController[] shopTables;
        private OreChooseBoxCtrl2[] boxes;
        private Collider2D[] colliders;
        private UnitController _player;

        /// <summary>
        /// Set only by MakeCommodity, so the opening sequence can replay until the items have
        /// actually been placed.
        /// </summary>
        private bool isMake = false;//是否货物已经生成
        /// <summary>
        /// Gold reward given to each boss spawned in OnBuy2.
        /// </summary>
        private int _blackDoctorPrice = 10;
        Transform Trans_left, Trans_right;

        private Coroutine _selectBossCol;

        void Awake()
        {
            Trans_left = transform.Find("Left");
            Trans_right = transform.Find("Right");
        }

        void OnEnable() //每次要重新确定引用的格子，因为创建了新的，销毁了老的
        {
            shopTables = GetComponentsInChildren<ShopTableController>();
            // colliders is parallel to shopTables by index and is rebuilt with it on every enable.
            colliders = new Collider2D[shopTables.Length];
            int i = 0;
            foreach (var item in shopTables)
            {
                item.Purchased += OnBuy;
                item.PurchasedWithObject += OnBuy2;
                colliders[i++] = item.GetComponent<Collider2D>();
                item.gameObject.SetActive(true);
            }
            boxes = GetComponentsInChildren<OreChooseBoxCtrl2>();
            // Only the first box's Opened event places items, so at least one box must exist under
            // this object.
            boxes[0].Opened += PlaceCommodity;
        }

        private void OnDisable()
        {
            // Tables are looked up again, inactive ones too (a room off camera is switched off with
            // its tables), so every handler comes off. Removing one never added does nothing.
            shopTables = GetComponentsInChildren<ShopTableController>(true);
            foreach (var item in shopTables)
            {
                item.Purchased -= OnBuy;
                item.PurchasedWithObject -= OnBuy2;
            }
            // boxes keeps the array from OnEnable, so the handler is removed from the same first
            // box it was added to.
            boxes[0].Opened -= PlaceCommodity;

            if (null != _selectBossCol)
            {
                StopCoroutine(_selectBossCol);
                _selectBossCol = null;
            }
        }

        /// <summary>
        /// 打开商店，显示商品。只执行一次的逻辑放这边
        /// </summary>
        private void OnShowCommodity()
        {
            // Re-entering after the items exist does nothing. Re-entering before the first box
            // finishes opening plays the opening again.
            if (isMake)
            {
                return;
            }
            foreach (var col in colliders)
            {
                // Table colliders stay off until PlaceCommodity turns them back on, so the tables
                // cannot be used during the opening animation.
                col.enabled = false;
            }
            foreach (var box in boxes)
            {
                box.PlayOpen();
            }
            // The minimap is shown only after the door-opening tween completes.
            MapSystem.Instance2.OpenCurrentMapDoors().OnComplete(() => GameController.Instance.MiniMapShown = true);
        }
        private void PlaceCommodity()
        {
            MakeCommodity();
            foreach (var col in colliders)
            {
                col.enabled = true;
            }
        }
        /// <summary>
        /// 关闭商店
        /// </summary>
        public void OnBuy()
        {
            // Ends the shop after a plain purchase by emptying all tables and closing all boxes.
            foreach (var item in shopTables)
            {
                item.ClearItem();
            }
            foreach (var box in boxes)
            {
                box.PlayClose();
            }
        }

        string opGoName;
        /// <summary>
        /// go's name is matched against box names: that box is skipped and every other box gets a
        /// boss. With boxes A, B and C and go named B, bosses appear at A and C.
        /// </summary>
        public void OnBuy2(GameObject go)
        {
            opGoName = go.gameObject.name;
            for (int i = 0; i < boxes.Length; i++)
            {
                var box = boxes[i];
                if (box.gameObject.name == opGoName)
                {
                    continue;
                }

                // Runs once for each box that gets a boss.
                MapSystem.Instance2.CloseCurrentMapDoors();

                // 开始召怪
                System.Action callback = () =>
                {
                    box.gameObject.SetActive(false);
                    var mapId = MapSystem.Instance2.Maps.CurrentRoomIndex;
                    int[] bossIds = {10083,10084};
                    int bossindex = RandomHelper.WeightedIndex(new float[] { 0.5f, 0.5f });
                    // The two ids have equal weights, so each has a half chance.
                    var monsterId = bossIds[bossindex];
                    var createPos = box.gameObject.transform.position;
                    var npc = UnitSpawnMgr.Instance.SpawnCreep(monsterId, createPos, mapId, UnitKind.Creep, true);
                    // The position is set again after SpawnCreep to place the boss exactly at the
                    // box.
                    npc.transform.position = createPos;
                    npc.GetComponent<MovementCmp>().enabled = false;//暂时关闭移动组件避免攻击player
                    npc.Data.AddComponent(new GoldStat(_blackDoctorPrice));
                    // The GoldStat component alone is not enough; UpdateProperty refreshes the
                    // Gold stat so the 10 gold takes effect.
                    npc.UpdateProperty(StatType.Gold);
                    npc.GetComponent<DeathComponent>().Died += OnBossDead;
                };
                // The spawn runs 0.1 seconds after the door-closing call.
                StartCoroutine(RunWaitForSeconds(0.1f, callback));
            }
        }

        /// <summary>
        /// 当boss死亡
        /// </summary>
        /// <param name="unit"></param>
        private void OnBossDead(Unit2 unit)
        {
            // The handler removes itself through the dead unit's own DeathComponent.
            unit.GetSceneComponent<DeathComponent>().Died -= OnBossDead;
            // Runs on each boss death. It closes every box except the purchased one and reopens
            // the doors.
            foreach (var box in boxes)
            {
                if (box.gameObject.name == opGoName)
                {
                    continue;
                }
                box.PlayClose();
            }
            MapSystem.Instance2.OpenCurrentMapDoors();
        }

        private IEnumerator RunWaitForSeconds(float time, System.Action callback)
        {
            yield return new WaitForSeconds(time);
            callback();    
        }

        //改变货物摆放格子左右
        private void PutLeftOrRight(bool isRight)
        {
            Vector3 Left_lp = new Vector3(-1.43f, -0.48f, 0);
            Vector3 Right_lp = new Vector3(1.24f, -0.48f, 0);
            if (isRight)
            {
                Trans_left.transform.localPosition = Right_lp;
                Trans_right.transform.localPosition = Left_lp;
            }
            else
            {
                Trans_left.transform.localPosition = Left_lp;
                Trans_right.transform.localPosition = Right_lp;
            }
        }
        private void OnTriggerEnter2D(Collider2D collision)
        {
            var eventOwner = collision.GetComponentInParent<UnitController>();
            if (eventOwner)
            {
                // Only hero units count. Other units crossing the trigger change nothing.
                if (eventOwner.Data.Kind == UnitKind2.Hero)
                {
                    _player = eventOwner;
                    OnShowCommodity();
                }
            }
        }
        private void OnTriggerExit2D(Collider2D collision)
        {
            var eventOwner = collision.GetComponentInParent<UnitController>();
            if (eventOwner)
            {
                if (eventOwner.Data.Kind == UnitKind2.Hero)
                {
                    Debug.Log("出了collider2d");
                    // Clears the stored hero but leaves the boxes and tables as they are.
                    this._player = null;
                }
            }
        }

        /// <summary>
        /// 生成商品
        /// </summary>
        private void MakeCommodity()
        {
            if (isMake)
            {
                return;
            }
            isMake = true;
            var mapDef = new MapDef();
            // The chest lookup is keyed by the current chapter and region.
            mapDef.mapId = new int[2] { MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex };
            var ani = new ItemKind[] { ItemKind.Weapon, ItemKind.LifeFlask, ItemKind.Ammo };
            // After the shuffle, the i-th table named Left or Right takes the i-th kind, so two
            // such tables get two different kinds out of weapon, life flask and ammo.
            RandomHelper.Shuffle(ani);
            int i = 0;
            foreach (var shop in shopTables)
            {
                // Names are compared exactly and case-sensitively. Any other name maps to 0, and
                // that table gets no item.
                int indexInt = shop.name.Equals("Left", StringComparison.Ordinal) ? 1 : shop.name.Equals("Right", StringComparison.Ordinal) ? 2 : 0;
                if (indexInt == 1 || indexInt == 2)
                {
                    if (ani[i] == ItemKind.Weapon)//生成武器，直接剔除生成功能用ConfigManager生成
                    {
                        var chest = ConfigManager.Instance.GetChest(mapDef, null, false);
                        // The chest is opened for the current chapter at the current hero's
                        // character level. If OpenChest returns null, the table stays empty.
                        var itemData = ConfigManager.Instance.OpenChest(MapSystem.Instance2.ChapterIndex, chest, MapSystem.Instance2.CurrentUnit.CharacterLevel);
                        if (itemData != null)
                        {
                            shop.PlaceItem(itemData);
                        }
                    }
                    else if (ani[i] == ItemKind.LifeFlask)//生成药水，直接剔除生成功能
                    {
                        ChestReward itemData = new ChestReward();
                        itemData.ItemType = ItemKind.LifeFlask;
                        itemData.Id = 0;
                        shop.PlaceItem(itemData);
                    }
                    else
                    {
                        ChestReward itemData = new ChestReward();
                        itemData.ItemType = ItemKind.Ammo;
                        // WeightedIndex over two equal weights gives 0 or 1, so the ammo Id is 1
                        // or 2 with equal odds.
                        itemData.Id = RandomHelper.WeightedIndex(new float[] { 1f, 1f }) + 1;
                        shop.PlaceItem(itemData);
                    }
                    i++;
                }
                // Every table, including ones that received no item, is set to price 0.
                shop.Price = 0;
            }
        }
    }
}
