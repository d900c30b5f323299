/*
 * Runs a wanted-man NPC that, when picked up, offers a two-choice CheckBox: fight, or buy ammo.
 * Choosing to fight closes the room doors, hides the NPC and spawns a creep at its position. The
 * creep's death reopens the doors and drops the weapon given by DropItemId. After either choice
 * _fight is set, and later pickups only cycle through the NPC's dialog lines.
 */
using UnityEngine;
using UnityEngine.AI;
using Spine.Unity;
using Rebellion;
using Lanlezo.Util;

namespace Rebellion
{
    public class WantedManNPC : MonoBehaviour
    {
        /// <summary>
        /// Looked up on the Master child in Awake; stays null if that child is missing.
        /// </summary>
        private SkeletonAnimation skeletonAnimation;  

        private int _id;//江洋大盗編號
        /// <summary>
        /// Weapon id passed to DropWeapon when the spawned creep dies.
        /// </summary>
        public int DropItemId
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        private Pickable _pickable;
        private UnitController _currentPlayer;
        /// <summary>
        /// Set by either menu choice; once true, OnPickUp only shows dialog lines.
        /// </summary>
        private bool _fight = false;
        /// <summary>
        /// Index of the next line in THIEF_DIALOGS, wrapped to the array's length.
        /// </summary>
        private int _dialogQueue;
        static float[] PROP_WEIGHT = { 25f, 5f, 15f, 50f, 5f };

        private string[] THIEF_DIALOGS = {
            "此路是我开",
            "此树是我栽",
            "要打此处过",
            "留下买路财"
        };

        void Awake()
        {
            var masterTrs = transform.Find("Master");
            if (masterTrs)
            {
                skeletonAnimation = masterTrs.GetComponent<SkeletonAnimation>();
            }

            _pickable = GetComponent<Pickable>();
            _pickable.PickedUpEvent += OnPickUp;

            _fight = false;
            _dialogQueue = 0;
        }

        public void PopDialog(string content, Vector2 pos)
        {
            Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide(content, pos, 0.5f);
        }

        private void StartFight()
        {
            _fight = true;
            if (this._currentPlayer != null)
            {
                _currentPlayer = null;
            }
            // The doors close before the creep spawns, which locks the room until OnDie reopens
            // them.
            MapSystem.Instance2.CloseCurrentMapDoors();

            // 怪物出現
            gameObject.SetActive(false);
            var mapId = MapSystem.Instance2.Maps.CurrentRoomIndex;
            const int uid = 19902;
            var pos = this.transform.position;

            // Spawns unit 19902 in the current room at the NPC's position. It then gives the creep
            // a 10 gold stat and a 5 ammo stat, updating each property right after adding it.
            var obj = UnitSpawnMgr.Instance.SpawnCreep(uid, pos, mapId, UnitKind.Creep, true);
            obj.transform.position = pos; // 出怪位置
            obj.GetComponent<MovementCmp>().enabled = true;
            obj.Data.AddComponent(new GoldStat(10));
            obj.UpdateProperty(StatType.Gold);

            obj.Data.AddComponent(new AmmoStat(5));
            obj.UpdateProperty(StatType.Ammo);
            // OnDie is attached to the creep's DeathComponent and removes itself when called.
            obj.GetComponent<DeathComponent>().Died += OnDie;
        }

        //當怪物死亡，就重新開啟出口
        void OnDie(Unit2 data)
        {
            // Unsubscribes first so the handler runs once per creep.
            data.GetSceneComponent<DeathComponent>().Died -= OnDie;
            MapSystem.Instance2.OpenCurrentMapDoors();
            // Drops DropItemId at the dead creep's position, passing 1 and 3 to DropWeapon.
            MapSystem.Instance2.DropItemManager.DropWeapon(DropItemId, 1, 3, data.GetController().transform.position);
        }

        public void OnPickUp(UnitController player)
        {
            if (_fight)
            {
                // Shows the current line, then wraps the index. With four lines, index 3 shows the
                // last one and 4 % 4 resets it to 0.
                PopDialog(THIEF_DIALOGS[_dialogQueue++], transform.position + Vector3.up * 2);
                _dialogQueue = _dialogQueue % THIEF_DIALOGS.Length;
                return;
            }
            // Stored here and cleared again when the fight starts.
            _currentPlayer = player;
            PlayerChoose(player);
        }

        public void PlayerChoose(UnitController player)
        {
            var heroCmp = player.GetComponent<HeroCmp>();
            var goldCmp = player.GetComponent<GoldCmp>();

            var cbox = CheckBox.Create();

            var checkData = new CheckBox.CheckBoxEntry { Text = "嗯？你也是来抓我的吗？", Enabled = true, Callback = delegate(CheckBoxItem item) {
                Singleton<SoundManager>.Instance.PlaySound(9008, false);
                StartFight();
                _fight = true;
                cbox.CloseCheckBox();
            }};

            // The ammo price comes from the current chapter and region. Enabled is evaluated once
            // when the menu is built, so gold changes while the menu is open do not update it.
            var unitPrice = ConfigManager.Instance.ItemPrices.GetBasicPrice(new Chapter(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex), 2);
            var checkData2 = new CheckBox.CheckBoxEntry { Text = "我要买弹药。", Enabled = goldCmp.CurrentGold() >= unitPrice, Callback = delegate(CheckBoxItem item) {
                _fight = true;
                cbox.CloseCheckBox();
                // Closes the box, charges unitPrice, then calls GetAmmo on the hero.
                goldCmp.ConsumeGold(unitPrice);
                heroCmp.GetAmmo(1f);  // 射击武器取得子弹
            }};
            cbox.AddItem(checkData);
            cbox.AddItem(checkData2);
        }
    }
}
