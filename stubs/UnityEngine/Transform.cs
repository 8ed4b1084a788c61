// Stand-in for the Unity engine: Transform and RectTransform layout maths, without rotation or scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        /// <summary>
        /// World position of the pivot. A plain Transform sits at its parent's position.
        /// </summary>
        public virtual Vector3 position => parent != null ? parent.position : new Vector3();

        /// <summary>
        /// Keeps the local values (anchors, anchored position), as Unity does with
        /// worldPositionStays false.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            Player.Awaken(gameObject);
            Player.StopInactiveRoutines();
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return point - position;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }

    public sealed class RectTransform : Transform
    {
        [SerializeField]
        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField]
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField]
        private Vector2 m_AnchoredPosition;
        [SerializeField]
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField]
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => m_AnchorMin; set => SetSizeInput(ref m_AnchorMin, value); }
        public Vector2 anchorMax { get => m_AnchorMax; set => SetSizeInput(ref m_AnchorMax, value); }
        public Vector2 sizeDelta { get => m_SizeDelta; set => SetSizeInput(ref m_SizeDelta, value); }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }

        /// <summary>
        /// In local space around the pivot: the parent's rect between the anchors plus sizeDelta; a
        /// root's rect is its sizeDelta.
        /// </summary>
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                if (parent is RectTransform parentRect)
                {
                    Rect outer = parentRect.rect;
                    size.x += outer.width * (anchorMax.x - anchorMin.x);
                    size.y += outer.height * (anchorMax.y - anchorMin.y);
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>
        /// The pivot sits at anchoredPosition from the anchor reference point in the parent's rect;
        /// a root's pivot sits at its anchoredPosition.
        /// </summary>
        public override Vector3 position
        {
            get
            {
                if (!(parent is RectTransform parentRect))
                {
                    return base.position + anchoredPosition;
                }
                Rect outer = parentRect.rect;
                float x = outer.x + outer.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x);
                float y = outer.y + outer.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y);
                return parentRect.position + new Vector3(x + anchoredPosition.x, y + anchoredPosition.y, 0f);
            }
        }

        /// <summary>Bottom left, top left, top right, bottom right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect local = rect;
            Vector3 origin = position;
            fourCornersArray[0] = origin + new Vector3(local.x, local.y, 0f);
            fourCornersArray[1] = origin + new Vector3(local.x, local.yMax, 0f);
            fourCornersArray[2] = origin + new Vector3(local.xMax, local.yMax, 0f);
            fourCornersArray[3] = origin + new Vector3(local.xMax, local.y, 0f);
        }

        private void SetSizeInput(ref Vector2 field, Vector2 value)
        {
            if (field.x == value.x && field.y == value.y)
            {
                return;
            }
            field = value;
            Player.SendToAwoken(gameObject, "OnRectTransformDimensionsChange");
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>With a null camera (an overlay canvas) world x, y are screen x, y.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return worldPoint;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = (Vector3)screenPoint - rect.position;
            return true;
        }
    }
}
