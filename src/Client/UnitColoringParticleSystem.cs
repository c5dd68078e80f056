/*
 * Tints the start color of the ParticleSystem on this object, keeping its alpha; without one it
 * does nothing.
 */
using UnityEngine;

namespace Seltalia.Client
{
    public class UnitColoringParticleSystem : EvilBehaviour
    {
        public void SetColor(Color color)
        {
            ParticleSystem sys = this.GetComponent<ParticleSystem>();
            if (sys == null) return;
            color.a = sys.startColor.a;
            sys.startColor = color;
        }
    }
}
