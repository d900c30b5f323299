/*
 * Re-raises Unity's particle collision callback as a C# event that carries the other GameObject.
 */
using System;
using UnityEngine;

public class ParticleCollisionDetector : MonoBehaviour
{
	public event Action<GameObject> ParticleCollided;

	void OnParticleCollision(GameObject other)
	{
		if (ParticleCollided != null)
		{
			ParticleCollided(other);
		}
	}
}
