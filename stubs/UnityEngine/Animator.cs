// Stands in for Unity's Animator and legacy Animation: parameters and state are held; nothing animates.
using System;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
    }

    public struct AnimatorStateInfo
    {
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
    }

    public class Animation : Behaviour
    {
    }

    public class AnimationClip : Object
    {
    }
}
