/*
 * NPC that offers a popup with heal and combine actions the first time a player picks it up.
 * Choosing heal plays a sound and restores 4 health to that player. After that, each further
 * pickup only shows the next line of a fixed message list, cycling. Awake wires the Pickable
 * events and finds the optional "Master" Spine skeleton, whose idle loop restarts on enable.
 * unitController holds the player only between the pickup and the chosen action.
 */
using BehaviorDesigner.Runtime;
using DG.Tweening;
using Rebellion.DropItem;
using Spine;
using Spine.Unity;
using System;
using TMPro;
using UnityEngine;
using DOTweenSequence = DG.Tweening.Sequence;
using Random = UnityEngine.Random;

namespace Rebellion
{
    public class HealOrCombineNPC : MonoBehaviour
    {
        /// <summary>
        /// Shown in order by OnPickUp once hasTalked is set, wrapping back to the first after the
        /// last.
        /// </summary>
        private string[] messages = { "此路是我开", "此树是我栽", "要打此处过", "留下买路财" };
        private SkeletonAnimation painting;
        private Pickable pickable;
        private UnitController unitController;
        private bool hasTalked;
        private int messageInd;
        private void Awake()
        {
            Transform master = transform.Find("Master");
            // A missing child leaves painting null, and every use of it checks for that.
            if (master)
            {
                painting = master.GetComponent<SkeletonAnimation>();
            }
            pickable = GetComponent<Pickable>();
            // A Pickable on the same object is required, since subscribing through a null
            // reference throws.
            pickable.OutlineEvent += EnableOutLine;
            pickable.PickedUpEvent += OnPickUp;
            pickable.ExitRangeEvent += OnExitRange;
            hasTalked = false;
            messageInd = 0;
        }
        private void OnEnable()
        {
            if (painting && painting.state != null)
            {
                painting.state.SetAnimation(0, "idle", true);
            }
        }
        public void PopDialog(string text, Vector2 position)
        {
            Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide(text, position, 0.5f);
        }
        void Heal()
        {
            // Set before the null check, so choosing heal switches the NPC to message mode even
            // without a stored player.
            hasTalked = true;
            if (unitController != null)
            {
                HealthCmp health = unitController.GetComponent<HealthCmp>();
                if (health)
                {
                    health.Heal(4, true);
                }
                // Cleared so the chosen player is not kept past this choice.
                unitController = null;
            }
        }
        private static float[] ProMatrix = { 25f, 5f, 15f, 50f, 5f };
        void DropItem()
        {
            float sita = Random.Range(0, 2 * Mathf.PI);
            Vector2 dir = new Vector2(Mathf.Cos(sita), Mathf.Sin(sita));
            switch (global::Utils.RandomHelper.WeightedIndex(new float[] { 0.5f, 0.4f, 0.1f }))
            {
                case 0:
                    break;
                case 1:
                    break;
                case 2:
                    break;
            }
            if (painting && painting.state != null)
            {
                painting.state.SetAnimation(0, "idle", true);
            }
        }

        private Vector3 GetDir()
        {
            float sito = Random.Range(0, 2 * Mathf.PI);
            float r = Random.Range(1f, 2f);
            return new Vector3(-r, -r, -10f);
        }

        public void OnPickUp(UnitController player)
        {
            if (hasTalked)
            {
                // The index advances and then wraps with modulo: with 4 lines, showing index 3
                // moves it to 4, which becomes 0.
                PopDialog(messages[messageInd++], transform.position + Vector3.up * 2);
                messageInd %= messages.Length;
                return;
            }
            unitController = player;
            PlayerChoose();
        }

        public void PlayerChoose()
        {
            // The popup is not kept; its actions call back into OnHealChosen or Combine.
            Popup popup = Popup.Create("", null, Popup.PopupType.Bomb);
            popup.AddAction(LocalizationManager.Translate("button_heal"), OnHealChosen);
            popup.AddAction(LocalizationManager.Translate("button_combine"), Combine);
        }
        void OnHealChosen()
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            Heal();
        }
        void Combine()
        {
            // Combine only drops the stored player and leaves hasTalked false, so the next pickup
            // shows the popup again.
            unitController = null;
        }
        void OnExitRange(UnitController player)
        {

        }
        public void EnableOutLine(bool hint)
        {
        }
    }
}
