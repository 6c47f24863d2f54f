/*
 * Inspector-set loop flag and duration that Effect reads from a prefab root without a
 * ParticleSystem; Stop is an overridable hook, empty here.
 */
using UnityEngine;

namespace SelmeTix.Media
{
    public class EffectAnimator : MonoBehaviour
    {
        [SerializeField] private bool loop;
        [SerializeField] private float duration;

        public bool Loop
        {
            get { return loop; }
        }

        public float Duration
        {
            get { return duration; }
        }

        public virtual void Stop()
        {
        }
    }
}
