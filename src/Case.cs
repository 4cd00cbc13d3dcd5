/*
 * On any trigger entry, swaps in the broken case, plays a smash, bursts its shards and hands the
 * statue over through Interactor.
 */
using UnityEngine;

namespace LaserMan
{
    public class Case : MonoBehaviour
    {
        public GameObject brokenCase;

        private void OnTriggerEnter(Collider other)
        {
            brokenCase.SetActive(true);
            SoundManager.i.PlaySound("CaseSmash", -1);

            // Children without an Explode method ignore the message.
            brokenCase.BroadcastMessage("Explode", SendMessageOptions.DontRequireReceiver);

            Interactor.i.GetStatue();
            gameObject.SetActive(false);
        }
    }
}
