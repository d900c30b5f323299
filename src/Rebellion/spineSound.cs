/*
 * Loops a Spine skeleton's "animation" clip and plays sounds with it. With aniEvent off it starts
 * soundId[0] once, attached at the object's position, and stops it on destroy. With aniEvent on,
 * each "ss" event plays an entry from soundId.
 */
using UnityEngine;
using Spine.Unity;

using DG.Tweening;
using TMPro;

namespace Rebellion
{
	public class spineSound : MonoBehaviour
	{
		public int[] soundId;

		public bool aniEvent = false;
		public bool random;

		private SkeletonAnimation skeletonAnimation;

		AudioSource ads;

		void Awake()
		{
			skeletonAnimation = transform.GetComponent<SkeletonAnimation>();
		}

		// Start is called before the first frame update
		void Start()
		{
			skeletonAnimation.state.SetAnimation(0, "animation", true);
			if (aniEvent == true)
				skeletonAnimation.AnimationState.Event += OnSpineEvent;
			else
			{
				ads = Singleton<SoundManager>.Instance.PlayEntryAttached(soundId[0], transform.position);
				ads.maxDistance = 10;

			}
		}

		void OnDestroy()
		{
			if (ads)
			{
				ads.Stop();
				ads = null;
			}
		}

		// Update is called once per frame
		void Update()
		{

		}

		/// <summary>
		/// Starts at -1 so the first sequential event plays index 0; after the last index it wraps
		/// back to 0.
		/// </summary>
		int soundIndex = -1;

		private void OnSpineEvent(Spine.TrackEntry trackEntry, Spine.SpineEventArgs e)
		{
			switch (e.Data.Name)
			{

				case "ss":
					if (random)
					{
						// Integer Range excludes its maximum, so the index stays inside soundId.
						soundIndex = UnityEngine.Random.Range(0, soundId.Length);
					}
					else
					{
						if (soundIndex == soundId.Length - 1)
						{
							soundIndex = 0;
						}
						else
						{
							soundIndex++;
						}
					}
					AudioSource ads = Singleton<SoundManager>.Instance.PlayEntryAttached(soundId[soundIndex], transform.position);
					ads.maxDistance = 10;
					break;
			}
		}
	}
}
