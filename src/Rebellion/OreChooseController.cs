/*
 * Runs a two-box reward room. When a hero walks into this object's trigger, the colliders of the
 * child shop tables are switched off, every box plays its open animation, and a 20-second
 * coroutine starts that will open the current map's doors. When the first box reports it has
 * opened, rewards are rolled and placed on the tables named Left and Right at zero price, and the
 * colliders come back on. Buying from a table clears all tables and closes the boxes. Then, one
 * second later, each box not named like the bought table either gives way to a gold-carrying creep
 * or opens its door.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using KVLib;
using Rebellion.Item;
using UnityEngine;


namespace Rebellion
{
    public class OreChooseController : MonoBehaviour
    {
       
        /// <summary>
        /// Filled in OnEnable; _colliders holds each table's Collider2D at the same index as its
        /// table here.
        /// </summary>
        private ShopTableController[] _shopTables;
        private OreChooseBoxCtrl2[] _boxCtrls;
        private Collider2D[] _colliders;

        /// <summary>
        /// Hero that last entered the trigger, cleared when it leaves; PlaceRewards falls back to
        /// the game's hero entity when this is null.
        /// </summary>
        private UnitController _unitCtrl;
        /// <summary>
        /// Reset on every enable and set only by PlaceRewards, so rewards are placed once per
        /// enable; until then each hero entry runs ClickMe's body again.
        /// </summary>
        private bool _hasClicked;
        private Transform _leftTrans;
        private Transform _rigthTrans;
        /// <summary>
        /// Handle of the CloseTimes coroutine, kept so OnDisable can stop it.
        /// </summary>
        private Coroutine _corClose;
        /// <summary>
        /// Gold attached to each creep spawned by SpawnOrOpenDoor.
        /// </summary>
        private int _value = 10;
        private void Awake()
        {
            // Looked up once; SetBoxReward repositions these two children.
            _leftTrans = transform.Find("Left");
            _rigthTrans = transform.Find("Right");
        }

        private void OnEnable()
        {
            // Rebuilt on every enable; OnDisable removes the same two handlers from each table.
            _shopTables = GetComponentsInChildren<ShopTableController>();
            _colliders = new Collider2D[_shopTables.Length];
            int i = 0;
            foreach (var item in _shopTables)
            {
                item.Purchased += OnBuy;
                item.PurchasedWithObject += OnBuy2;
                _colliders[i++] = item.GetComponent<Collider2D>();
                item.gameObject.SetActive(true);
            }

            _hasClicked = false;

            _boxCtrls = GetComponentsInChildren<OreChooseBoxCtrl2>();
            // Only the first box's Opened event drives SetReward, so rewards wait for that box's
            // animation; this needs at least one OreChooseBoxCtrl2 child.
            _boxCtrls[0].Opened += SetReward;
        }

        private void OnDisable()
        {
            // Passing true includes inactive tables, so handlers are removed even from tables
            // hidden since OnEnable.
            _shopTables = GetComponentsInChildren<ShopTableController>(true);
            foreach (var item in _shopTables)
            {
                item.Purchased -= OnBuy;
                item.PurchasedWithObject -= OnBuy2;
            }
            _boxCtrls[0].Opened -= SetReward;
            
            // Stops the pending door opening so it cannot fire after the room is disabled.
            if (_corClose != null)
            {
                StopCoroutine(_corClose);
                _corClose = null;
            }
        }

        private void ClickMe()
        {
            if (_hasClicked == false)
            {
                // Colliders stay off until SetReward turns them back on, so nothing can be bought
                // while the boxes are still opening.
                foreach (var item in _colliders)
                {
                    item.enabled = false;
                }

                foreach (var item in _boxCtrls)
                {
                    item.PlayOpen();
                }

                // Twenty seconds later the doors open whether or not anything was bought.
                _corClose = StartCoroutine(CloseTimes());
            }
        }
        
        IEnumerator CloseTimes()
        {
            yield return new WaitForSeconds(20f);
            // The minimap is shown only once the doors report they are open.
            MapSystem.Instance2.OpenCurrentMapDoors().OnOpened(() =>
            {
                GameController.Instance.MiniMapShown = true;
            });
        }

        private void SetReward()
        {
            // Items are placed before colliders are re-enabled, so a table can only be touched
            // once it holds its reward.
            PlaceRewards();
            foreach (var item in _colliders)
            {
                item.enabled = true;
            }
        }

        /// <summary>
        /// Any purchase empties every table, so only one reward can be taken, then all boxes close.
        /// </summary>
        public void OnBuy()
        {
            foreach (var item in _shopTables)
            {
                item.ClearItem();
            }

            foreach (var item in _boxCtrls)
            {
                item.PlayClose();
            }
        }

        /// <summary>
        /// Boxes are matched to tables by GameObject name; each box whose name differs from the
        /// bought table gets SpawnOrOpenDoor after one second.
        /// </summary>
        public void OnBuy2(GameObject shopTable)
        {
            string shopTableName = shopTable.gameObject.name;
            foreach (var item in _boxCtrls)
            {
                if(item.gameObject.name != shopTableName)
                {
                    var box = item;
                    // Each box gets its own coroutine, so the delays run side by side rather than
                    // one after another.
                    StartCoroutine(SetRewardTimer(1f, () => SpawnOrOpenDoor(box)));
                }
            }
        }

        private void SpawnOrOpenDoor(OreChooseBoxCtrl2 item)
        {
            // The roll falls below 0.5 about half the time, giving a creep; otherwise the box's
            // door opens.
            if (UnityEngine.Random.Range(0, 1f) < 0.5f)
            {
                item.gameObject.SetActive(false);
                // Creep level follows the current room index.
                int level = MapSystem.Instance2.Maps.CurrentRoomIndex;
                int[] Ids = new int[]
                {
                    10083, 10084
                };
                // Equal weights, so either creep id is equally likely.
                int randomIndex = global::Utils.RandomHelper.WeightedIndex(new float[]
                {
                    0.5f, 0.5f
                });

                
                var creatID = Ids[randomIndex];
                var pos = item.gameObject.transform.position;
                var unit = UnitSpawnMgr.Instance.SpawnCreep(creatID, pos, level, UnitKind.Creep, true);
                // The creep is pinned to the box's spot and its MovementCmp disabled so it stays
                // there.
                unit.transform.position = pos;
                unit.GetComponent<MovementCmp>().enabled = false;
                // Adds a GoldStat of _value (10 by default) and refreshes the Gold property so the
                // unit carries it.
                unit.Data.AddComponent(new GoldStat(_value));
                unit.UpdateProperty(StatType.Gold);
                return;
            }

            item.OpenTheDoor();
        }


        /// <summary>
        /// With isSwitch true, Left moves to x = 1.24 and Right to x = -1.43, swapping sides; false
        /// puts Left at -1.43 and Right at 1.24, both at y = -0.48.
        /// </summary>
        private void SetBoxReward(bool isSwitch)
        {
            Vector3 posLeft = new Vector3(-1.43f, -0.48f, 0);
            Vector3 posRight = new Vector3(1.24f, -0.48f, 0);
            if (isSwitch)
            {
                _leftTrans.transform.localPosition = posRight;
                _rigthTrans.transform.localPosition = posLeft;
            }
            else
            {
                _leftTrans.transform.localPosition = posLeft;
                _rigthTrans.transform.localPosition = posRight;
            }
        }

        /// <summary>
        /// Waits sec seconds of scaled game time, then runs action.
        /// </summary>
        IEnumerator SetRewardTimer(float sec, Action action)
        {
            yield return new WaitForSeconds(sec);
            action();
        }


        private void OnTriggerEnter2D(Collider2D collider)
        {
            // The hero is found through a UnitController on the collider or one of its parents.
            UnitController unitCtrl = collider.GetComponentInParent<UnitController>();
            if (unitCtrl && unitCtrl.Data.Kind == UnitKind2.Hero)
            {
                _unitCtrl = unitCtrl;
                ClickMe();
            }
        } 
        
        private void OnTriggerExit2D(Collider2D collider)
        {
            UnitController unitCtrl = collider.GetComponentInParent<UnitController>();
            if (unitCtrl && unitCtrl.Data.Kind == UnitKind2.Hero)
            {
                Debug.Log("出了collider2d");
                
                _unitCtrl = null;
            }
        }

        /// <summary>
        /// The _hasClicked guard makes placement happen once per enable even if Opened fires again.
        /// </summary>
        private void PlaceRewards()
        {
            if (_hasClicked)
                return;
            _hasClicked = true;
            // Chapter and region index, passed to GetChest for both sides.
            MapDef mapDef = new MapDef();
            mapDef.mapId = new int[]
            {
                MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex
            };
            // If the hero left the trigger before the box opened, the controller is taken from the
            // game's hero entity instead.
            if (_unitCtrl == null)
            {
                Unit2 heroData = GameController.Instance.HeroEntity;
                _unitCtrl = heroData.GetController().GetComponentInParent<UnitController>();
                
                Debug.Log("_unitCtrl 空");
              
            }

            var pWeapon = 0;
            HeroWeaponCmp weapon = _unitCtrl.GetComponent<HeroWeaponCmp>();

            _ = weapon.GetWeapon(pWeapon).RandomAbilityDatas;
            WeaponItem bpWeapon = weapon.GetBackpackWeapon(pWeapon);
            
            if (bpWeapon != null)
            {
                _ = bpWeapon.RandomAbilityDatas;
            }

            int count = 0;
            
            string[] abNames = GameController.Instance.GetSumAbilitys(2);
            Debug.Log("count:" + count);

            // Rerolls the two ability names up to 10 more times while any entry is null; the inner
            // loop stops at the first null. For example, [a, null] sets isAva and rerolls, while
            // [a, b] gives filled == 2 and ends the loop.
            bool isAva = true;
            while (isAva && count < 10)
            {
                isAva = false;
                int filled = 0;
                for (int i = 0; i < abNames.Length; i++)
                {
                    if (abNames[i] == null)
                    {
                        isAva = true;
                        break;
                    }

                    filled++;
                }

                if (filled == 2)
                    break;

                count++;
                abNames = GameController.Instance.GetSumAbilitys(2);
            }

            // If a null entry survives the retries, the doors are opened right away.
            if (isAva)
            {
                MapSystem.Instance2.OpenCurrentMapDoors().OnOpened(() =>
                {
                    GameController.Instance.MiniMapShown = true;
                });
            }
            
            Debug.Log("================OreChooseController===============");
            Debug.Log("abNames.length: " + abNames.Length);
            for (int i = 0; i < abNames.Length; i++)
            {
                Debug.Log(abNames[i]);
            }

            foreach (var item in _shopTables)
            {
                int side;
                // Table name picks the side: "Left" is 1, "Right" is 2, and any other name is 0,
                // which places no item but still sets the price.
                if (string.Equals(item.gameObject.name, "Left", StringComparison.Ordinal))
                    side = 1;
                else if (string.Equals(item.gameObject.name, "Right", StringComparison.Ordinal))
                    side = 2;
                else
                    side = 0;
                switch (side)
                {
                    case 1:
                        // Left table gets an ability chest for the current chapter, and its Id is
                        // replaced by a random item ability id for abNames[0].
                        ChestResult chest = ConfigManager.Instance.GetChest(mapDef, new[]
                        {
                            new ChestItemRequest()
                            {
                                ItemType = Item.ItemKind.Ability, Probability = 1f
                            }
                        }, false);
                        ChestReward leftChest =
                            ConfigManager.Instance.OpenChest(MapSystem.Instance2.ChapterIndex, chest, false);
                        var leftAb = abNames[0];
                        var rand1 = ConfigManager.Instance.GetRandomItemAbilityId(leftAb);
                        leftChest.Id = rand1;
                        item.PlaceItem(leftChest);
                        break;
                    case 2:
                    {
                        ChestResult chest2 = ConfigManager.Instance.GetChest(mapDef, new[]
                        {
                            new ChestItemRequest()
                            {
                                ItemType = Item.ItemKind.Ability, Probability = 1f
                            }
                        }, false);
                        ChestReward rightChest = ConfigManager.Instance.OpenChest(MapSystem.Instance2.ChapterIndex, chest2, false);

                        // Right table's ability id comes from the key of one entry drawn from
                        // RandomItemAbilityPool with the argument "fire".
                        List<KeyValue> LiDic = Singleton<RandomItemAbilityPool>.Instance.DrawAbilities(1, new[]
                        {
                            "fire"
                        });
                        
                        var rightAb = abNames[1];
                        int rand2 = ConfigManager.Instance.GetRandomItemAbilityId(LiDic[0].Key);
                        rightChest.Id = rand2;
                        item.PlaceItem(rightChest);
                        break;
                    }
                }

                // Every table's price is zeroed, so rewards are free.
                item.Price = 0;
            }
        }
        
    }
    
}
