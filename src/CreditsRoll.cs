/*
 * Scrolls the credits container upward once StartRolling is called, five times faster while Escape
 * is held.
 */
using UnityEngine;

namespace LaserMan
{
    public class CreditsRoll : MonoBehaviour
    {
        private bool rolling;
        /// <summary>
        /// Counts as on screen until the container's anchored y reaches 1080.
        /// </summary>
        public bool IsOnScreen => container.anchoredPosition.y < 1080;
        public RectTransform container;
        public float rollSpeed;

        private void Update()
        {
            if(rolling)
            {
                container.anchoredPosition += Vector2.up * rollSpeed * Time.deltaTime * (Input.GetKey(KeyCode.Escape) ? 5 : 1);
            }
        }

        public void StartRolling()
        {
            rolling = true;
        }
    }
}
