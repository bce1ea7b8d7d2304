/*
 * Plays one randomly chosen clip from the attached legacy Animation component when the object
 * starts.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Effects/3DEffects/RandomLegacyAnimation")]
    [RequireComponent(typeof(Animation))]
    public class RandomLegacyAnimation : MonoBehaviour
    {
        protected virtual void Start()
        {
            Animation anim = GetComponent<Animation>();
            if (anim == null)
            {
                return;
            }

            int clipCount = anim.GetClipCount();
            if (clipCount == 0)
            {
                return;
            }

            //Select a random animation clip
            int randomClipIndex = (clipCount != 1) ? Random.Range(0, clipCount) : 0;
            // Animation exposes its states only by enumeration, so the loop counts states until it
            // reaches the chosen index. Random.Range's upper bound is exclusive, so every clip can
            // be picked.
            int clipIndex = 0;
            foreach (AnimationState state in anim)
            {
                if (clipIndex == randomClipIndex)
                {
                    anim.Play(state.clip.name);
                    break;
                }
                clipIndex++;
            }
        }
    }
}
