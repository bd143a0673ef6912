/*
 * Searches a GameObject's hierarchy by name. The parent itself is never matched, and each child's
 * own name is checked before its descendants.
 */
using UnityEngine;

namespace MyClasses
{
    public static class MyUtilities
    {
        /// <summary>The first descendant with that name, depth first, or null.</summary>
        public static GameObject FindChildObject(GameObject parent, string name)
        {
            for (var i = 0; i < parent.transform.childCount; i++)
            {
                var child = parent.transform.GetChild(i).gameObject;
                var found = child.name == name ? child : FindChildObject(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
