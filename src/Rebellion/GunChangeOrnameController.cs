/*
 * Offers a single ornament swap through a pickable object. A pickup opens a confirm popup with
 * game time paused. Confirming raises Completed, then drops one of four ornament ids at random in
 * the current room. Once an ornament has been taken, each later pickup only shows a tip.
 */
using UnityEngine;
using Rebellion.Item;

namespace Rebellion {
public class GunChangeOrnameController : MonoBehaviour {

    static string[] seconds = new string[] { "呔", "此路是我开", "此树是我栽", "要打此处过", "留下买路财" };
    static string[] messages = new string[] { "换一个装饰物？" };
    Pickable item;
    UnitController fromUnit;
    public event System.Action Completed;
    bool hasTaken;
    int secondCount = 0;
    // Use this for initialization
    void Awake()
    {
        item = GetComponent<Pickable>();
        item.OutlineEvent += EnableOutLine;
        item.PickedUpEvent += OnPickUp;
        item.ExitRangeEvent += _OnPutDown;
        hasTaken = false;
        secondCount = 0;
    }
    private void OnEnable()
    {
    }
    public void PopDialog(string text, Vector2 pos)
    {
        Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide(text, pos, 0.5f);
    }

    void TakeItem()
    {
        hasTaken = true;
        // Completed is raised before the drop, and fromUnit is cleared only afterwards, because
        // _DropRandomWeapon reads fromUnit to find the weapon component.
        Completed?.Invoke();
        DropItem();

        if (fromUnit != null)
        {
            fromUnit = null;
        }
    }
    void DropItem()
    {
        _DropRandomWeapon();
    }
    void _DropRandomWeapon()
    {
        HeroWeaponCmp cmp = fromUnit.GetComponent<HeroWeaponCmp>();
        cmp.GetOrnament(0);
        int[] itemIndexes = { 5, 10, 11, 8 };
        // Four equal weights make each id in itemIndexes equally likely. The returned index picks
        // the id, so for example index 2 yields id 11.
        int index = global::Utils.RandomHelper.WeightedIndex(new float[] { 0.25f, 0.25f, 0.25f, 0.25f });
        int itemId = itemIndexes[index];
        // The ornament lands at the centre of the current room's world bounds, not at this
        // object's position, and is thrown with the fixed velocity below.
        var dropPos = MapSystem.Instance2.Maps.CurrentRoom.WorldBounds.center;
        var velocity = new Vector3(-0, 6, -10);
        MapSystem.Instance2.DropItemManager.DropOrnament(dropPos, itemId, velocity);
    }
    public void Disappear()
    {
        PopDialog("再见", (Vector2)transform.position + Vector2.up * 2f);
        gameObject.SetActive(false);
    }
    public void OnPickUp(UnitController unit)
    {
        if (hasTaken)
        {
            PopDialog(LocalizationManager.Translate("cannot_help_tip"), (Vector2)transform.position + Vector2.up * 2f);
            secondCount %= seconds.Length;
            return;
        }
        fromUnit = unit;
        PlayerChoose();
    }
    public void PlayerChoose()
    {
        // Time stops while the popup is open. Both buttons set timeScale back to 1, and cancel
        // also clears fromUnit, leaving the object usable.
        Time.timeScale = 0;
        Popup popup = Popup.Create(LocalizationManager.Translate("change_gun_orname_tip1"), null, Popup.PopupType.Bomb);
        popup.AddAction(LocalizationManager.Translate("button_ok"), () =>
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            Time.timeScale = 1;
            TakeItem();
        });
        popup.AddAction(LocalizationManager.Translate("button_cancel"), () =>
        {
            Time.timeScale = 1;
            fromUnit = null;
        });
    }
    void _OnPutDown(UnitController unit) { }

    public void EnableOutLine(bool hightLight)
    {
    }
}
}
