// Stand-in for the Unity engine's RectTransform: a rectangle laid out from its anchors in the parent's rectangle.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f);

        internal RectTransform() { }

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set
            {
                m_AnchorMin = value;
                hasChanged = true;
            }
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set
            {
                m_AnchorMax = value;
                hasChanged = true;
            }
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set
            {
                m_Pivot = value;
                hasChanged = true;
            }
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set
            {
                m_SizeDelta = value;
                hasChanged = true;
            }
        }

        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        public Rect rect
        {
            get
            {
                Vector2 size = m_SizeDelta + Vector2.Scale(m_AnchorMax - m_AnchorMin, ParentRect.size);
                return new Rect(-Vector2.Scale(m_Pivot, size), size);
            }
        }

        // Where, in the parent's space, the anchors put the pivot when anchoredPosition is zero.
        Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                return pr.position + Vector2.Scale(pr.size, m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot));
            }
        }

        public Vector2 anchoredPosition
        {
            // The stored value here is localPosition, so changing the anchors, the pivot or the
            // parent's rect shifts anchoredPosition and leaves the local position alone; Unity
            // keeps anchoredPosition and moves the rectangle instead.
            get => (Vector2)localPosition - AnchorReference;
            set
            {
                Vector2 p = AnchorReference + value;
                localPosition = new Vector3(p.x, p.y, localPosition.z);
            }
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }
}
