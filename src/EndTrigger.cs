/*
 * Ends the game when a collider under a Man holding the statue enters, unless the end has already
 * been triggered.
 */
using UnityEngine;

namespace LaserMan
{
    public class EndTrigger : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other)
        {
            var man = other.GetComponentInParent<Man>();

            if(man != null && man.hasStatue && !Interactor.i.endTriggered)
            {
                Interactor.i.EndGame();
            }
        }
    }
}
