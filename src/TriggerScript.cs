/*
 * Recolors particles that cross the particle system's trigger volumes, in edit mode as well as
 * play mode. Entering particles turn red and exiting ones turn green.
 */
using System.Collections.Generic;
using UnityEngine;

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
		// GetTriggerParticles fills each list and returns how many particles had that event.
		int enterCount = this.system.GetTriggerParticles(ParticleSystemTriggerEventType.Enter, enterParticles);
		int exitCount = this.system.GetTriggerParticles(ParticleSystemTriggerEventType.Exit, exitParticles);
		for (int i = 0; i < enterCount; i++)
		{
			// Particle is a struct, so the modified copy must be written back into the list.
			ParticleSystem.Particle enterParticle = enterParticles[i];
			enterParticle.startColor = new Color32(byte.MaxValue, 0, 0, byte.MaxValue);
			enterParticles[i] = enterParticle;
		}
		for (int j = 0; j < exitCount; j++)
		{
			ParticleSystem.Particle exitParticle = exitParticles[j];
			exitParticle.startColor = new Color32(0, byte.MaxValue, 0, byte.MaxValue);
			exitParticles[j] = exitParticle;
		}
		// Writing the lists back to the system is what applies the new colors to the live
		// particles.
		this.system.SetTriggerParticles(ParticleSystemTriggerEventType.Enter, enterParticles);
		this.system.SetTriggerParticles(ParticleSystemTriggerEventType.Exit, exitParticles);
	}
}
