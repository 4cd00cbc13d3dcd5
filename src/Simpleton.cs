using UnityEngine;

namespace CalreFen
{
    /// <summary>
    /// Base of the scene's single behaviours: i is the scene's one T, set when it wakes.
    /// </summary>
    public class Simpleton<T> : MonoBehaviour where T : Simpleton<T>
    {
        public static T i;

        protected virtual void Awake()
        {
            i = (T)this;
        }
    }
}
