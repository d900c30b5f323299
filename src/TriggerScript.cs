using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs in edit mode too, so trigger tinting shows without entering Play.
/// </summary>
[ExecuteInEditMode]
public class TriggerScript : MonoBehaviour
{
	private ParticleSystem system;

	private List<ParticleSystem.Particle> enterParticles = new List<ParticleSystem.Particle>();

	private List<ParticleSystem.Particle> exitParticles = new List<ParticleSystem.Particle>();

	private void OnEnable()
	{
		this.system = GetComponent<ParticleSystem>();
	}

	private void OnParticleTrigger()
	{
		// The returned counts bound the loops; the lists are reused between callbacks.
		int num = this.system.GetTriggerParticles(ParticleSystemTriggerEventType.Enter, enterParticles);
		int num2 = this.system.GetTriggerParticles(ParticleSystemTriggerEventType.Exit, exitParticles);
		for (int i = 0; i < num; i++)
		{
			// Particle is a struct: change a copy, then store it back into the list. Entering
			// particles turn red, exiting ones green.
			ParticleSystem.Particle value = enterParticles[i];
			value.startColor = new Color32(byte.MaxValue, 0, 0, byte.MaxValue);
			enterParticles[i] = value;
		}
		for (int j = 0; j < num2; j++)
		{
			ParticleSystem.Particle value2 = exitParticles[j];
			value2.startColor = new Color32(0, byte.MaxValue, 0, byte.MaxValue);
			exitParticles[j] = value2;
		}
		// Write-back is required, or the colour changes never reach the system.
		this.system.SetTriggerParticles(ParticleSystemTriggerEventType.Enter, enterParticles);
		this.system.SetTriggerParticles(ParticleSystemTriggerEventType.Exit, exitParticles);
	}
}
