/*
 * Resizes its own RectTransform to the width and/or height of a given RectTransform by writing
 * sizeDelta. The result equals the driving size only when its own anchors coincide on that axis.
 */
using LANNOLIX.Attributes;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class CenterPivotDimensionMatch : MonoBehaviour
{
    [SerializeField]
    private RectTransform editorDrivingRect;

    [SerializeField]
    private bool MatchWidth = true;

    [SerializeField]
    private bool MatchHeight = true;

    public void MatchSize( RectTransform drivingRect )
    {
        Rect drivingSize = drivingRect.rect;

        if( MatchWidth )
        {
            ( ( RectTransform )transform ).SetSizeDeltaX( drivingSize.width );
        }
        if( MatchHeight )
        {
            ( ( RectTransform )transform ).SetSizeDeltaY( drivingSize.height );
        }
    }
}
