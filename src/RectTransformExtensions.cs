using LANNOLIX.Coroutines;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public static class RectTransformExtensions
{
    public static void SetAnchorMinX(this RectTransform rt, float anchorMinX)
    {
        rt.anchorMin = new Vector2(anchorMinX, rt.anchorMin.y);
    }

    public static void SetAnchorMinY(this RectTransform rt, float anchorMinY)
    {
        rt.anchorMin = new Vector2(rt.anchorMin.x, anchorMinY);
    }

    public static void SetAnchorMaxX(this RectTransform rt, float anchorMaxX)
    {
        rt.anchorMax = new Vector2(anchorMaxX, rt.anchorMax.y);
    }

    public static void SetAnchorMaxY(this RectTransform rt, float anchorMaxY)
    {
        rt.anchorMax = new Vector2(rt.anchorMax.x, anchorMaxY);
    }

    /// <summary>
    /// Setting both anchors to one value collapses them on that axis, so sizeDelta becomes the
    /// actual width.
    /// </summary>
    public static void SetBothXAnchors(this RectTransform rt, float anchorX)
    {
        rt.SetAnchorMaxX(anchorX);
        rt.SetAnchorMinX(anchorX);
    }

    public static void SetBothYAnchors(this RectTransform rt, float anchorY)
    {
        rt.SetAnchorMaxY(anchorY);
        rt.SetAnchorMinY(anchorY);
    }

    public static void SetSizeDeltaX(this RectTransform rt, float sizeDeltaX)
    {
        rt.sizeDelta = new Vector2(sizeDeltaX, rt.sizeDelta.y);
    }

    public static void SetSizeDeltaY(this RectTransform rt, float sizeDeltaY)
    {
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, sizeDeltaY);
    }

    public static void SetAnchoredPosX(this RectTransform rt, float anchoredPosX)
    {
        rt.anchoredPosition = new Vector2(anchoredPosX, rt.anchoredPosition.y);
    }

    public static void SetAnchoredPosY(this RectTransform rt, float anchoredPosY)
    {
        rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, anchoredPosY);
    }

    public static void SetPivotX( this RectTransform rt , float pivotX )
    {
        rt.pivot = new Vector2( pivotX , rt.pivot.y );
    }

    public static void SetPivotY(this RectTransform rt, float pivotY)
    {
        rt.pivot = new Vector2(rt.pivot.x, pivotY);
    }

    // -------------------------------------------
    // 'rectangle' is calculated the same way as if it were a RectTransform.rect
    // x and y are the point we want to get in normalized space, from 0f to 1.0f.
    public static Vector2 PointToNormalizedUnclamped( this Rect rectangle , Vector2 point )
    {
        // Result is in rect units, unclamped. With x from 10 to 20 and point.x = 25 it gives 1.5;
        // with point.x = 5 it gives -0.5.
        return new Vector2(
            InverseLerpUnclamped( rectangle.x , rectangle.xMax , point.x ),
            InverseLerpUnclamped( rectangle.y , rectangle.yMax , point.y ) );
    }

    // Same as Mathf.InverseLerp but clamp is removed
    public static float InverseLerpUnclamped( float a , float b , float value )
    {
        // A zero-width span returns 0 rather than dividing by zero.
        if ( a != b )
            return ( value - a ) / ( b - a );
        else
            return 0.0f;
    }

    // Helper function to return the coords of the pivot in screenspace
    public static Vector2 GetPivotInScreenSpace( this RectTransform rt , Canvas parentCanvas )
    {
        // Look up the parent canvas if we don't have one
        if ( parentCanvas == null ) 
        {
            // Throws if no parent canvas exists, because renderMode is read next.
            parentCanvas = rt.GetComponentInParent<Canvas>();
        }

        // Cache the camera, nulled out if the canvas is overlay
        Camera cam = parentCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : parentCanvas.worldCamera;

        // Get the world space corners
        rt.GetWorldCorners( worldCorners );
        
        // Get the direction from the bottom left to the top left
        Vector3 fromBottomLeftToTopLeft = worldCorners[ 1 ] - worldCorners[ 0 ];

        // Get the direction from the bottom left to bottom right 
        Vector3 fromBottomLeftToBottomRight = worldCorners[ 3 ] - worldCorners[ 0 ];

        // Take the pivot as a normalized point, then multiply our directions by their respective point
        // i.e. if our point is {0.5, 0.5} we will have half of the directions for a total offset of {0.5, 0.5}
        // then offset the result by the bottom left corner, returning us the world space position of the pivot
        Vector3 pivotWorldSpace = worldCorners[ 0 ] + fromBottomLeftToBottomRight * rt.pivot.x + fromBottomLeftToTopLeft * rt.pivot.y;
        
        // Return the screen space point, cam being null is fine for a canvas in overlay mode
        return RectTransformUtility.WorldToScreenPoint( cam , pivotWorldSpace );
    }

    public static void SetAnchoredPositionInScreenSpaceCoordinates( this RectTransform rt, Vector2 screenSpacePos )
    {
        // Passes a null camera, so this is correct only for a parent in a screen-space overlay
        // canvas. A failed conversion still assigns the point it produced.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rt.parent as RectTransform, screenSpacePos, null, out Vector2 localRectPoint);
        rt.anchoredPosition = localRectPoint;
    }

    public static Coroutine CrossFadeAlpha(this CanvasGroup cg, float alpha, float duration, UnityEngine.Events.UnityAction onComplete = null)
    {
        // Runs on a shared runner, so the fade goes on even if the caller is disabled. The
        // returned handle is the way to stop it.
        return AnywhereCoroutine.Instance.unmanaged.StartCoroutine( CanvasGroupCrossFadeAlphaCoroutine( cg, alpha, duration, onComplete ) );
    }

    public static IEnumerator CanvasGroupCrossFadeAlphaCoroutine(CanvasGroup cg, float alpha, float duration, UnityEngine.Events.UnityAction onComplete)
    {
        float startalpha = cg.alpha;
        // The time step uses smoothDeltaTime, so the length is only close to duration.
        for (float t = 0.0f; t < duration; t += Time.smoothDeltaTime)
        {
            cg.alpha = Mathf.Lerp(startalpha, alpha, t / duration);
            yield return null;
        }

        // Sets the exact target before onComplete runs.
        cg.alpha = alpha;
        onComplete?.Invoke();
    }

	/// <summary>
	/// One shared buffer for all calls; it is reused rather than allocated each time.
	/// </summary>
	static Vector3[] worldCorners = new Vector3[ 4 ];	
}
