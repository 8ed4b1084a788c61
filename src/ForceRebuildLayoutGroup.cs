/*
 * Exposes a parameterless public method, usable as a UnityEvent target, that forwards the assigned
 * layout group and the optional alternate root to a ForceRebuild extension.
 */
using LANNOLIX.Attributes;
using LANNOLIX.Extensions;
using UnityEngine;
using UnityEngine.UI;

public class ForceRebuildLayoutGroup : MonoBehaviour
{
    [SerializeField]
    [RequiredDecorator( "Required layout group target to rebuild.")]
    private LayoutGroup layoutGroup;

    [Tooltip("Optional: Alternate layout transform to be rebuilt. The Layout Group transform is used if not specified.")]
    [SerializeField]
    private RectTransform alternateLayoutRoot;


    public void ForceRebuild()
    {
        layoutGroup.ForceRebuild(alternateLayoutRoot);
    }
}
