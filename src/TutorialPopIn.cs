using UnityEngine;

namespace LaserMan
{
    public class TutorialPopIn : MonoBehaviour
    {
        public void Appear()
        {
            gameObject.SetActive(true);
        }
    }
}
