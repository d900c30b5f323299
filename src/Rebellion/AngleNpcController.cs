/*
 * Runs a one-time offering NPC. Picking up the child Pickable opens a single-choice CheckBox, and
 * choosing it drops a random item ability and an ornament as shining pickups. Init must supply
 * both ids before the choice is made. ispayed turns later pick-ups into a fixed dialog line.
 */
using Rebellion;
using Rebellion.Item;
using Rebellion.Util;
using UI;
using UnityEngine;
using Utils;

namespace Rebellion
{
	public class AngleNpcController : MonoBehaviour
	{
	    [SerializeField]
	    private Transform _dialogPos;

	    private Pickable pickable;

	    [SerializeField]
	    private Transform[] _places;
	    
	    void Awake()
	    {
	        pickable = GetComponentInChildren<Pickable>();
	        pickable.PickedUpEvent += PayText;
	    }
	    
	    private bool ispayed;
	    private int _itemAbilityId;
	    private int _ornamentId;

	    public void Init(int itemAbilityId, int ornamentId)
	    {
	        _itemAbilityId = itemAbilityId;
	        _ornamentId = ornamentId;
	    }

	    private void PayText(UnitController ctrl)
	    {
	        var healthCmp = ctrl.GetComponent<HealthCmp>();
	        int hp = healthCmp.UnitData.Current;
	        
	        if (ispayed)
	        {
	            Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("神说欲望乃原罪。撒旦说欲望乃原动力。", _dialogPos.position, 0.85f);
	            return;
	        }
	        
	        CheckBox.Create(new CheckBox.CheckBoxEntry[] { new CheckBox.CheckBoxEntry
	        {
	            Text = "你们祷告，无论求什么，只要信，就必得着。",
	            Enabled = true,
	            Callback = OnPickUp
	        } });
	    }
	    
	    /// <summary>
	    /// Both drops spawn at _places[0], so the array must not be empty.
	    /// </summary>
	    private void OnPickUp(CheckBoxItem checkBoxItem)
	    {
	        Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("神说欲望乃原罪。撒旦说欲望乃原动力。", _dialogPos.position, 0.85f);
	        var dropItem = ConfigManager.Instance.GetRandomItemAbilityData(_itemAbilityId);
	        MapSystem.Instance2.DropItemManager
	            .SpawnShiningPickup(_places[0].position, new ItemBase(dropItem, 1, ItemQuality.white), true).Show(9053);
	        var data = ConfigManager.Instance.GetOrnamentData(_ornamentId);

	        // The ornament spawns at the same spot as the item ability but stays hidden until the
	        // coroutine shows it 0.2 seconds later, staggering the two reveals.
	        var item = MapSystem.Instance2.DropItemManager.SpawnShiningPickup(_places[0].position, new ItemBase(data, 1, ItemQuality.white), true);
	        item.gameObject.SetActive(false);
	        StartCoroutine(CoroutineHelper.WaitSecondsThen(0.2f, () =>
	        {
	            // Unity's null check skips the show if the pickup was destroyed during the wait.
	            if (item)
	                item.Show(9053);
	        }));
	        ispayed = true;
	    }
	}
}
