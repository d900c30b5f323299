/*
 * Sits on an Animator state and relays that state's enter and exit callbacks to C# event
 * subscribers. It passes on the state info and layer index but not the Animator.
 */
using System;
using UnityEngine;

public class AnimatorStateChange : StateMachineBehaviour
{
	/// <summary>
	/// The explicit add and remove accessors route subscriptions into the private delegate fields
	/// below, which the overrides invoke.
	/// </summary>
	public event Action<AnimatorStateInfo, int> StateEntered
	{
		add { StateEnterEvent += value; }
		remove { StateEnterEvent -= value; }
	}

	private Action<AnimatorStateInfo, int> StateEnterEvent;

	public event Action<AnimatorStateInfo, int> StateExited
	{
		add { StateExitEvent += value; }
		remove { StateExitEvent -= value; }
	}

	private Action<AnimatorStateInfo, int> StateExitEvent;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (StateEnterEvent != null)
		{
			StateEnterEvent(stateInfo, layerIndex);
		}
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (StateExitEvent != null)
		{
			StateExitEvent(stateInfo, layerIndex);
		}
	}
}
