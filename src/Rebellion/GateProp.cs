/*
 * Moves a gate or prison prop through the Closed, Moving and Open states, playing a sound and an
 * animation for each transition. Open and Close record the latest wish in wantsOpen and return
 * early while the gate is moving. When an animation's promise resolves, the completion handler
 * checks that flag and starts the opposite move if the wish changed in the meantime. Start must
 * run first so that the animation controller and sound ids are set.
 */
using Rebellion.AssetBundles;
using UnityEngine;
using static Rebellion.GateState;
using Rebellion;
namespace Rebellion
{
    public sealed class GateProp : BasementProp
    {
        private GateState gateState = Closed;
        private AnimationController animationController;
        private Collider2D gateCollider;
        private bool wantsOpen;
        private int openSoundId;
        private int closeSoundId;
        void Start()
        {
            animationController=GetComponent<AnimationController>();
            // For other prop types, both sound ids stay at zero.
            if (Prop==PropType.Prison)
            {
                openSoundId=4003;
                closeSoundId=4004;
            }else if (Prop==PropType.Gate)
            {
                openSoundId=4001;
                closeSoundId=4002;
            }
        }
        public void Open()
        {
            // The flag is set before the state check, so a request made while the gate is moving
            // is still carried out by OnClosed.
            wantsOpen=true;
            if (gateState!=Closed)
            {
                return;
            }
            Singleton<SoundManager>.Instance.PlaySound(openSoundId,false);
            gateState=Moving;
            animationController.PlayAnimationWithPromise("1",false,1f).Then(OnOpened);
        }
        private void OnOpened(bool completed)
        {
            gateState=GateState.Open;
            if (!wantsOpen)
            {
                Close();
            }
        }
        public void Close()
        {
            wantsOpen=false;
            if (gateState!=GateState.Open)
            {
                return;
            }
            Singleton<SoundManager>.Instance.PlaySound(closeSoundId,false);
            gateState=Moving;
            animationController.PlayAnimationWithPromise("2",false,1f).Then(OnClosed);
        }
        private void OnClosed(bool completed)
        {
            gateState=Closed;
            if (wantsOpen)
            {
                Open();
            }
        }
    }
}
