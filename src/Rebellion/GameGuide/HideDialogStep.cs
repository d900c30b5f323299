/*
 * Hides the guide dialog named by the optional DialogType setting, which defaults to Game.
 */
using Board;
using KVLib;
using UI;
using UnityEngine;
using TMPro;



namespace Rebellion.GameGuide
{
    public class HideDialogStep : GuideOperator
    {
        private string _dialogType = "Game";

        public HideDialogStep(KeyValue kv) : base(kv)
        {
            var ty = kv["DialogType"];
            if (ty != null)
            {
                _dialogType = ty.Value;
            }
        }

        public override void Execute()
        {
            // Game waits for the dialog box's hide to finish before completing, and UI hides the
            // guide's own text and completes at once. Any other value matches no case and never
            // calls Complete.
            switch (_dialogType)
            {
                case "Game":
                    Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).HideDialog().OnCompleted(OK);
                    break;
                case "UI":
                    GameGuide.Instance.Dialog.HideText();
                    Complete();
                    break;
            }
        }

        void OK()
        {
            Complete();
        }
    }
}
