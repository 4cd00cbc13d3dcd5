/*
 * Shows only those children of parent whose tick angle, ten degrees per child index, falls inside
 * the given arc widened by ten degrees on each side.
 */
using UnityEngine;

namespace LaserMan
{
    public class AngleIndicatorSegmented : MonoBehaviour
    {
        public Transform parent;

        public void SetArc(float minAngle, float maxAngle, bool flipped)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                float tickOffset = flipped ? 90 : -90;
                // Unflipped, child 0 gives 0 - 180 - 90 = -270, which wraps to 90; flipped, child
                // 9 gives 0.
                float tickAngle = ((i * 10) - 180) + tickOffset;
                if(tickAngle < -180)
                {
                    tickAngle += 360;
                }
                if(tickAngle > 180)
                {
                    tickAngle -= 360;
                }
                parent.GetChild(i).gameObject.SetActive(tickAngle >= minAngle - 10 && tickAngle < maxAngle + 10);
            }
        }
    }
}
