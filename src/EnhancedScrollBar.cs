/*
 * A Scrollbar whose sliding area widens while hovered and narrows again afterward. The area's
 * anchorMin.x is animated between idleSize and 0, and transitionCoroutine tracks the one running
 * transition so each handler can stop it before starting another. A drag keeps the area open after
 * the pointer leaves, and the pointer-up handler closes it later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EnhancedScrollBar : Scrollbar
{
    [SerializeField]
    private InvisibleUIRaycastTarget raycastTarget;

    [SerializeField]
    private RectTransform slidingArea;

    /// <summary>
    /// anchorMin.x used when idle. At 0.5 the area starts halfway across its parent; at 0 it spans
    /// the full width.
    /// </summary>
    [SerializeField, Range(0f, 1f)]
    private float idleSize = 0.5f;

    private bool shrinkOnRelease = false;
    private Coroutine transitionCoroutine;

    protected override void Start()
    {
        base.Start();

        if (IsReferenceMissing())
        {
            return;
        }

        // Starts in the narrowed, idle state.
        slidingArea.SetAnchorMinX(idleSize);
    }

    /// <summary>
    /// Checks and logs both references rather than stopping at the first missing one.
    /// </summary>
    private bool IsReferenceMissing()
    {
        bool isMissing = false;

        if (raycastTarget == null)
        {
            Debug.LogErrorFormat("The raycast target for {0} is unassigned", name);
            isMissing = true;
        }

        if (slidingArea == null)
        {
            Debug.LogErrorFormat("The rect transform sliding area for {0} is unassigned", name);
            isMissing = true;
        }

        return isMissing;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);

        if (IsReferenceMissing())
        {
            return;
        }

        if (transitionCoroutine != null)
        {
            StopCoroutine(transitionCoroutine);
        }

        // Opening takes 0.5 s; closing takes 0.05 s.
        transitionCoroutine = StartCoroutine(AnimateSlidingArea(true, 0.5f));
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);

        if (IsReferenceMissing())
        {
            return;
        }

        shrinkOnRelease = true;
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);

        if (IsReferenceMissing())
        {
            return;
        }

        shrinkOnRelease = false;

        if (transitionCoroutine != null)
        {
            StopCoroutine(transitionCoroutine);
        }

        // While dragging, the area stays open, and OnPointerUp decides whether to shrink it.
        if (!eventData.dragging)
        {
            transitionCoroutine = StartCoroutine(AnimateSlidingArea(false, 0.05f));
        }
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);

        if (IsReferenceMissing())
        {
            return;
        }

        // Shrinks after a press that was not followed by an exit, or when the release happens off
        // the raycast target, such as a drag that ends outside the bar.
        if (shrinkOnRelease || eventData.pointerEnter != raycastTarget.gameObject)
        {
            if (transitionCoroutine != null)
            {
                StopCoroutine(transitionCoroutine);
            }

            transitionCoroutine = StartCoroutine(AnimateSlidingArea(false, 0.05f));
        }
    }

    private IEnumerator AnimateSlidingArea(bool isOpening, float duration)
    {
        // Starting from the current anchor lets an interrupted transition continue from where it
        // stopped, without a jump.
        float startSizeMinX = slidingArea.anchorMin.x;
        float endSizeMinX = isOpening ? 0.0f : idleSize;

        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            slidingArea.SetAnchorMinX(Mathf.Lerp(startSizeMinX, endSizeMinX, t / duration));
            yield return null;
        }

        // t rarely lands exactly on duration. At 60 fps a 0.05 s close lerps at t ≈ 0, 0.017 and
        // 0.033, then snaps here to the endpoint.
        slidingArea.SetAnchorMinX(endSizeMinX);
        transitionCoroutine = null;
    }
}
