/*
 * Plays successive display poses across spawns, using one counter shared by all instances.
 */
using UnityEngine;

namespace Bulma
{
    class DisplayModelBehaviour : MonoBehaviour
    {
        /// <summary>
        /// The first Start, and the first one after each wrap, plays no pose. Poses 0 through 18
        /// then play in turn, and the counter returns to -2 after 18.
        /// </summary>
        public static int poseIndex = -2;

        public Animator animator;
        private void Start()
        {
            poseIndex++;
            if (poseIndex >= 0)
            {
                animator.Play("DisplayPose" + poseIndex, 0);
                var childLocator = animator.GetComponent<ChildLocator>();
                childLocator.FindChild("smg").gameObject.SetActive(false);
                childLocator.FindChild("smgOutline").gameObject.SetActive(false);
            }
            if (poseIndex >= 18)
                poseIndex = -2;

            AkSoundEngine.PostEvent(Sounds.Play_Bulma_Select, gameObject);
        }
    }
}
