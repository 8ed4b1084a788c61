// Stand-in for Unity's uGUI (UnityEngine.UI, EventSystems, Events) and TextMeshPro: the components keep
// their state; TMP_Text prints "[object name] text" when its text changes, as the stand-in's screen.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            calls.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            calls.Remove(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            calls.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray())
            {
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Start()
        {
        }
    }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public bool dragging { get; set; }
        public GameObject pointerEnter { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField]
        private bool m_Interactable = true;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        /// <summary>
        /// Empty in this stub. Unity's Selectable tracks the pointer here and runs its colour or
        /// sprite transition.
        /// </summary>
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : Events.UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Scrollbar : Selectable
    {
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        public RectTransform content;
        public bool horizontal = true;
        public bool vertical = true;
        public MovementType movementType = MovementType.Elastic;

        /// <summary>The stand-in runs no scroll inertia, so there is no movement to stop.</summary>
        public void StopMovement()
        {
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            // Each group here gets its horizontal then its vertical pass before the next group,
            // and no layout input is calculated. Unity runs the horizontal pass over the whole
            // tree before any vertical pass.
            foreach (LayoutGroup group in layoutRoot.gameObject.GetComponentsInChildren<LayoutGroup>(false))
            {
                group.SetLayoutHorizontal();
                group.SetLayoutVertical();
            }
        }
    }

    /// <summary>The vertices a graphic puts in its mesh.</summary>
    public class VertexHelper
    {
        internal readonly List<Vector3> vertices = new List<Vector3>();

        public int currentVertCount => vertices.Count;

        public void Clear()
        {
            vertices.Clear();
        }
    }

    /// <summary>
    /// Starts dirty, as when Unity enables it; at the end of a frame a dirty graphic rebuilds its
    /// mesh through OnPopulateMesh.
    /// </summary>
    public class Graphic : UIBehaviour
    {
        [SerializeField]
        private Color m_Color = new Color(1f, 1f, 1f, 1f);
        private bool verticesDirty = true;

        /// <summary>Stand-in: the vertex count of the last mesh rebuilt (the canvas renderer's).</summary>
        public int meshVertexCount { get; private set; }

        public virtual Color color
        {
            get => m_Color;
            set
            {
                if (!m_Color.Equals(value))
                {
                    m_Color = value;
                    SetVerticesDirty();
                }
            }
        }

        public virtual void SetMaterialDirty()
        {
        }

        public virtual void SetVerticesDirty()
        {
            verticesDirty = true;
        }

        /// <summary>A quad over the rect.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Vector3[] corners = new Vector3[4];
            (transform as RectTransform)?.GetWorldCorners(corners);
            vh.vertices.AddRange(corners);
        }

        internal void RebuildIfDirty()
        {
            if (verticesDirty && Player.IsLive(this))
            {
                verticesDirty = false;
                VertexHelper vh = new VertexHelper();
                OnPopulateMesh(vh);
                meshVertexCount = vh.currentVertCount;
            }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }
}

namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.Object
    {
    }

    /// <summary>
    /// TextMeshPro's TMP_Text is abstract; this stub's is concrete and can be added as a component.
    /// </summary>
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        [UnityEngine.SerializeField]
        private string m_text;

        public string text
        {
            get => m_text;
            set
            {
                if (m_text != value)
                {
                    m_text = value;
                    Console.WriteLine($"[{name}] {value}");
                }
            }
        }
    }
}
