/*
 * Hides scene objects by direction when play starts. Each of the four flags controls one array of
 * objects, and when a flag is set, every object in that array is deactivated once, in Start.
 */
using UnityEngine;

namespace ProDun
{
    public class ProDunSRAttach : MonoBehaviour
    {
        public bool up;
        public bool right;
        public bool down;
        public bool left;
        public GameObject[] upDeactivate;
        public GameObject[] rightDeactivate;
        public GameObject[] leftDeactivate;
        public GameObject[] downDeactivate;
        /// <summary>
        /// This runs once before the first frame. A false flag leaves its objects in whatever state
        /// they already have rather than activating them, and an empty array does nothing.
        /// </summary>
        private void Start()
        {
            foreach (GameObject i in upDeactivate)
            {
                if (up)
                {
                    i.SetActive(false);
                }
            }
            foreach (GameObject i in rightDeactivate)
            {
                if (right)
                {
                    i.SetActive(false);
                }
            }
            foreach (GameObject i in leftDeactivate)
            {
                if (left)
                {
                    i.SetActive(false);
                }
            }
            foreach (GameObject i in downDeactivate)
            {
                if (down)
                {
                    i.SetActive(false);
                }
            }
        }
    }
}
