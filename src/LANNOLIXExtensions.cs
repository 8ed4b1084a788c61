/*
 * Static extension helpers for GameObject layers and delayed destruction, DateTime time-of-day,
 * the clipboard, Graphic alpha, sprite creation and snapping a ScrollRect to an element. KillSelf
 * and the scroll snap depend on coroutines. The snap uses a caller-supplied MonoBehaviour to
 * restore the scroll view's movement type one frame later.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public static class LannoLixExtensions
{
    // sets layer for all child nodes of transform
    public static void SetLayerRecursively( this GameObject obj , int layer )
    {
        // Enumerating a Transform includes inactive children, and the recursion goes as deep as
        // the hierarchy.
        obj.layer = layer;

        foreach ( Transform child in obj.transform )
        {
            SetLayerRecursively( child.gameObject , layer );
        }
    }

    /// <summary>
    /// Waits specified amount of seconds before destroying the gamepobject.
    /// </summary>
    /// <param name="seconds">Seconds.</param>
    public static IEnumerator KillSelf( this GameObject obj, float seconds )
    {
        // Does nothing unless started with StartCoroutine; WaitForSeconds counts scaled time.
        yield return new WaitForSeconds( seconds );

        UnityEngine.Object.Destroy( obj );
    }

    public static void SetLayerOnAll(this GameObject obj, int layer )
    {
        // Passing true includes inactive objects and obj itself, giving the same result as
        // SetLayerRecursively without recursion.
        Transform[] arrTransforms = obj.GetComponentsInChildren< Transform >( true );
        foreach( Transform transform in arrTransforms )
        {
            transform.gameObject.layer = layer;
        }
    }

    // Returns a datetime on the same day with the given time of day, keeping the original DateTimeKind
    public static DateTime ChangeTime( this DateTime dateTime , int hours , int minutes , int seconds , int milliseconds )
    {
        // Throws ArgumentOutOfRangeException for out-of-range parts. For example, hours 24 fails,
        // while (0, 0, 0, 0) gives midnight of the same day.
        return new DateTime( dateTime.Year, dateTime.Month, dateTime.Day, hours, minutes, seconds, milliseconds, dateTime.Kind );
    }

    public static void CopyToClipboard( this string s )
    {
        // The TextEditor exists only as a bridge to the system clipboard: selecting all of the
        // text and copying places the whole string on it.
        TextEditor textEditor = new TextEditor()
        {
            text = s
        };
        textEditor.SelectAll();
        textEditor.Copy();
    }

	public static void SetAlpha( this Graphic graphic, float alpha )
	{
		// Color is a struct, so the alpha is changed on a copy and the copy is assigned back.
		Color color = graphic.color;
		color.a = alpha;
		graphic.color = color;
	}

	public static void CreateSprite( this SpriteRenderer spriteR, Texture2D tex, int pixelsPerWidth = -1 )
	{
		// With no positive value given, pixels-per-unit equals the texture width, so the sprite is
		// one unit wide (256 px gives 1 unit), pivoted at its center.
		spriteR.sprite = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2( 0.5f, 0.5f ), pixelsPerWidth > 0 ? pixelsPerWidth : tex.width );
	}


    public static void SnapScrollToElement(this ScrollRect scroller, Transform targetElement, float distanceFromEdge, MonoBehaviour coroutineRunner)
    {
        scroller.StopMovement();

        Transform scrollRectTransform = scroller.transform;
        // The content's position minus the target's, both in the scroll view's local space;
        // applied as the content's anchoredPosition, it moves the target toward the view's origin.
        Vector2 centerOffset = scrollRectTransform.InverseTransformPoint(scroller.content.position) - scrollRectTransform.InverseTransformPoint(targetElement.position);

        // Scroll a little bit more if pivot isn't center
        float additionalOffsetX = 0.0f;
        float additionalOffsetY = 0.0f;

        RectTransform rect = targetElement as RectTransform;
        if (rect)
        {
            // Compensates for a non-centered pivot. For example, width 200 with pivot.x 0.5 adds
            // 100.
            additionalOffsetX = rect.rect.width * rect.pivot.x;
            additionalOffsetY = rect.rect.height * rect.pivot.y;
        }

        // On a single-axis scroller the other axis is zeroed; when both axes scroll, both offsets
        // are kept.
        if (scroller.horizontal)
        {
            centerOffset.x += additionalOffsetX + distanceFromEdge;

            if (!scroller.vertical)
            {
                centerOffset.y = 0.0f;
            }
        }

        if (scroller.vertical)
        {
            if (!scroller.horizontal)
            {
                centerOffset.x = 0.0f;
            }
            centerOffset.y -= additionalOffsetY + distanceFromEdge;
        }

        ScrollRect.MovementType previousMovementType = scroller.movementType;
        // Unrestricted stops the ScrollRect from clamping the position set next; the saved type is
        // restored a frame later, so coroutineRunner must be active.
        scroller.movementType = ScrollRect.MovementType.Unrestricted;
        scroller.content.anchoredPosition = centerOffset;
        coroutineRunner.StartCoroutine( WaitFrameAndResetScrollMovementType( scroller, previousMovementType ) );
    }

    private static IEnumerator WaitFrameAndResetScrollMovementType( ScrollRect scroller , ScrollRect.MovementType movementType )
    {
        yield return null;

        scroller.movementType = movementType;
    }

}
