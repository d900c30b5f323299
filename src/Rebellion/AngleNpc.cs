/*
 * Shows the first PropTalk line above this NPC the first time its Pickable is picked up;
 * isFirstTalk makes every later pick-up do nothing.
 */
using UI;
using UnityEngine;
using UnityEngine.Serialization;

namespace Rebellion
{
	public class AngleNpc : MonoBehaviour
	{
		public AngleNpcController controller;
		public PropTalk[] talk;
		public int firstTalkIndex;
		private Pickable pickable;
		private bool isFirstTalk;

		void Start()
	    {
	        pickable = GetComponent<Pickable>();
	        pickable.PickedUpEvent += OnPick;
	    }

	    private void OnPick(UnitController ctrl)
	    {
	        if (isFirstTalk)
	        {
	            return;
	        }

	        isFirstTalk = true;
	        // Only talk[0] is used, so talk needs at least one entry.
	        PopText(talk[0].talk, transform.position + Vector3.up * 2);
	    }

	    void PopText(string content, Vector2 pos)
	    {
		    Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide(content, pos, 0.5f);
	    }
	}
}
