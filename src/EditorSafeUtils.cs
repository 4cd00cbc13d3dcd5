using UnityEngine;

namespace TastyTools
{
    public static class EditorSafeUtils
    {
        /// <summary>
        /// Marks the object dirty so the editor saves it; a player build has no editor, so it does
        /// nothing there.
        /// </summary>
        public static void SetDirty(Object target)
        {
#if UNITY_EDITOR
            UnityEditor.EditorUtility.SetDirty(target);
#endif
        }
    }
}
