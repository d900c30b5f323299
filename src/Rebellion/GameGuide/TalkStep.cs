/*
 * Plays the talk animation on a named guide target and pops a dialog with the configured text
 * above it. Closing the dialog completes the step, while its Hidden event returns the target to
 * idle and unsubscribes.
 */
using KVLib;
using UnityEngine;

namespace Rebellion.GameGuide
{
	public class TalkStep : GuideOperator
	{
		private string targetName;

		private string text;

		public TalkStep(KeyValue data)
			: base(data)
		{
			global::KVLib.KeyValue keyValue = data["TargetName"];
			targetName = keyValue.Value;
			keyValue = data["Text"];
			text = keyValue.Value;
		}

		public override void Execute()
		{
			Transform transform = GameGuide.Instance.GetTarget(targetName).transform;
			transform.GetComponent<ModelSpineCmp>().PlayAnimation("talk", true, true);
			GameDialogBoxUI gameDialogBoxUI = Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null);
			// Anchors the dialog 2 units above the target; a target at (3, 1) gives (3, 3).
			Vector2 vector = (Vector2)transform.position + new Vector2(0f, 2f);
			gameDialogBoxUI.PopDialog(text, vector, 0.85f).AndThen((System.Action)OnDialogClosed);
			gameDialogBoxUI.Hidden += OnDialogHidden;
		}

		private void OnDialogHidden(GameDialogBoxUI dialog)
		{
			dialog.Hidden -= OnDialogHidden;
			GameGuide.Instance.GetTarget(targetName).transform.GetComponent<ModelSpineCmp>().PlayAnimation("idle", true, true);
		}

		private void OnDialogClosed()
		{
			Complete();
		}
	}
}
