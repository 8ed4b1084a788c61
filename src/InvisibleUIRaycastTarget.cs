/*
 * A Graphic that renders nothing: its mesh is always emptied and material or vertex dirtying is
 * ignored, yet it can still act as a UI raycast target.
 */
using UnityEngine;
using UnityEngine.UI;

public class InvisibleUIRaycastTarget : Graphic
{
    #region Overriden Methods

    public override void SetMaterialDirty()
    {        
    }

    public override void SetVerticesDirty()
    {        
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }

    #endregion
}
