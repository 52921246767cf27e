using UnityEngine;

namespace Assets.Scripts.Util
{
    public static class HierarchyUtil
    {
        /// <summary>First descendant of root (root included, depth first) with the given name, active or not; null when absent.</summary>
        public static GameObject FindByNameInHierarchy(GameObject root, string name)
        {
            if (root == null)
            {
                return null;
            }
            if (root.name == name)
            {
                return root;
            }
            foreach (Transform child in root.transform)
            {
                GameObject found = FindByNameInHierarchy(child.gameObject, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
