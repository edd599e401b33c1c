/*
 * Plays every particle system in its serialized list at once; an empty list plays nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Jackpot.UI
{
    public class FireworksController : MonoBehaviour
    {
        [SerializeField] private List<ParticleSystem> particleSystems = new List<ParticleSystem>();

        public void Play()
        {
            foreach (var particles in particleSystems)
            {
                particles.Play();
            }
        }
    }
}
