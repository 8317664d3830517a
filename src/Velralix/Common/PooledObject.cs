/*
 * Hands a pooled GameObject back to its ParentPool when it is disabled, or once its particles die
 * or its audio stops, checked every half second by a coroutine. OnEnable starts that coroutine and
 * OnDisable stops it. Deactivate does nothing when ParentPool is null.
 */
using UnityEngine;
using System.Collections;


namespace Velralix.Common
{
	public class PooledObject: MonoBehaviour {

		public bool m_isPushWhenDisabled = true;
		public bool m_isPushWhenAudioPlayed = false;
		public bool m_isPushWhenParticleStopped = false;
		public bool m_isDestroyWhenDisable = false;

		public Component m_userComponent;
		
        private Pool m_pool;
        public Pool ParentPool { // The pool this object belongs to.
            get { return m_pool; }
            set { m_pool = value; }
        }

		private AudioSource m_audioSource;

		// Use this for initialization
		void Start()
		{
			m_audioSource = GetComponent<AudioSource>();
		}
		
		void OnEnable () {
			if (m_isPushWhenParticleStopped || m_isPushWhenAudioPlayed) {
				StartCoroutine ("Check");
			}
		}

		void OnDisable () {
			// Destroying here skips every later disable step, including the push and the particle
			// stop.
			if (m_isDestroyWhenDisable) {
				Destroy (this.gameObject);
				return;
			}
	        if (m_isPushWhenDisabled)
	            Deactivate();
			if (GetComponent<ParticleSystem>() != null)
				GetComponent<ParticleSystem>().Stop();

			if (m_isPushWhenParticleStopped || m_isPushWhenAudioPlayed) {
				StopCoroutine ("Check");
			}
		}

        void OnDestroy()
        {
			if (ParentPool != null)
				ParentPool.Remove(this);
        }

        public void Deactivate()
        {
			if (ParentPool != null)
                ParentPool.Push(this.gameObject, true);
        }

		/// <summary>
		/// With both flags set, particle death only ends the first loop, so Deactivate runs once,
		/// after the audio also stops.
		/// </summary>
		IEnumerator Check () {
			if (m_isPushWhenParticleStopped) {
				while (true) {
					yield return new WaitForSeconds(0.5f);
					if (!GetComponent <ParticleSystem>().IsAlive(true)) {
						if (!m_isPushWhenAudioPlayed) {
							Deactivate ();
						}
						break;
					}
				}
			}

			if (m_isPushWhenAudioPlayed) {
				while (true) {
					yield return new WaitForSeconds(0.5f);
					if (!m_audioSource.isPlaying) {
						Deactivate();
						break;
					}
				}
			}

			yield return null;

		}

		public void Unparent () {
			if (ParentPool == null)
				return;
			// Clears only a parent other than the pool's transform.
			if (transform.parent != null && !transform.parent.Equals (ParentPool.transform))
				transform.parent = null;
		}

		public void Unparent (float delay) {
			// Invoke calls the parameterless overload after delay seconds.
			Invoke ("Unparent", delay);
		}
	}
}
