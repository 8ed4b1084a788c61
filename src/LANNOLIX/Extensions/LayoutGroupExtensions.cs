using UnityEngine;
using UnityEngine.UI;

namespace LANNOLIX.Extensions
{
    public static class LayoutGroupExtensions
    {
        /// <summary>
        /// Rebuilds the alternate root when given, else the group's own transform.
        /// </summary>
        public static void ForceRebuild(this LayoutGroup layoutGroup, RectTransform alternateRoot)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(alternateRoot != null ? alternateRoot : (RectTransform)layoutGroup.transform);
        }
    }
}
