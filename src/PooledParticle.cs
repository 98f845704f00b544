/*
 * Plays the effect's particle systems when taken from the pool and, while AutoRelease is set,
 * checks every LateUpdate whether any system still has live particles. Once none do, it returns
 * the object to its pool, or destroys it if it is not pooled. Stop halts emission so the effect
 * winds down and then releases itself the same way.
 */
using UnityEngine;

namespace com.torvinex.utils
{
    /// <summary>
    /// Pooled particle effect that releases itself once all of its
    /// particle systems have finished.
    /// </summary>
    public class PooledParticle : MonoBehaviour, IPoolableGameObject
    {
        public static bool StopAllForDebug = false;

        public bool AutoRelease = true;
        /// <summary>
        /// Collected once in Awake, including systems on child objects, and kept for every later
        /// reuse of this instance.
        /// </summary>
        private ParticleSystem[] particles;

        protected virtual void Awake()
        {
            particles = GetComponentsInChildren<ParticleSystem>();
        }

        public virtual void Stop()
        {
            AutoRelease = true;

            if (particles != null)
            {
                // Child systems are already in the array, so each is stopped on its own with
                // withChildren false.
                for (var i = particles.Length - 1; i >= 0; i--)
                {
                    var p = particles[i];
                    if (p && p.isPlaying)
                    {
                        p.Stop(false);
                    }
                }
            }
            else
            {
                // With no collected systems there is nothing to wait for, so the object is
                // released at once.
                Destroy();
            }
        }

        public virtual void OnPoolAwake()
        {
            if (particles != null)
            {
                for (var i = particles.Length - 1; i >= 0; i--)
                {
                    var p = particles[i];
                    if (p && !p.isPlaying)
                    {
                        p.Play(false);
                    }
                }
            }
        }

        public virtual void OnPoolSleep()
        {
            // Resets the flag so the next reuse releases itself automatically again.
            AutoRelease = true;
        }

        protected virtual void LateUpdate()
        {
            if (!AutoRelease) return;

            // Stays true only when no system has live particles, which is when the effect is
            // released.
            bool allFinished = true;
            // An empty array skips the loop and leaves allFinished true, so an effect without
            // systems is released on its first LateUpdate.
            for (var i = particles == null ? 0 : particles.Length - 1; i >= 0; i--)
            {
                if (particles[i].IsAlive(false))
                {
                    allFinished = false;
                    break;
                }
            }

            if (allFinished)
            {
                Destroy();
            }
        }

        public virtual void Destroy()
        {
            var pooled = GetComponent<PooledGameObject>();
            if (pooled)
            {
                pooled.Release();
            }
            else
            {
                Destroy(gameObject);
            }
        }

        GameObject IPoolableGameObject.gameObject { get { return this.gameObject; } }
    }
}
