/*
 * Rebroadcasts Unity's OnRectTransformDimensionsChange message as an Inspector-wirable UnityEvent
 * carrying the resized RectTransform. Methods taking a RectTransform, such as MatchSize, fit its
 * signature.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class RectResizeEvent : UnityEvent<RectTransform> { }

[RequireComponent(typeof(RectTransform))]
public class RectResizeEventTrigger : MonoBehaviour
{    
    public RectResizeEvent OnRectTransformSizeChanged = new RectResizeEvent();

    private void OnRectTransformDimensionsChange()
    {
        OnRectTransformSizeChanged?.Invoke(transform as RectTransform);
    }
}
