// Stand-in for the Unity engine: RectTransform layout (anchors, pivot, size) and screen-to-rectangle mapping.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The rectangle's size is the parent rectangle's size times (anchorMax - anchorMin) plus
    /// sizeDelta; a parent that is not a RectTransform counts as size zero. anchoredPosition is the
    /// pivot's local position measured from the anchor reference point (the anchors placed in the
    /// parent rectangle, interpolated by the pivot when they are apart). It is kept in localPosition,
    /// and a change of this rectangle keeps every descendant's anchoredPosition, as the engine does.
    /// </summary>
    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        Vector2 sizeDeltaValue = new Vector2(100f, 100f);

        internal RectTransform()
        {
        }

        public Vector2 anchorMin
        {
            get { return anchorMinValue; }
            set { ChangeLayout(ref anchorMinValue, value); }
        }

        public Vector2 anchorMax
        {
            get { return anchorMaxValue; }
            set { ChangeLayout(ref anchorMaxValue, value); }
        }

        public Vector2 pivot
        {
            get { return pivotValue; }
            set { ChangeLayout(ref pivotValue, value); }
        }

        public Vector2 sizeDelta
        {
            get { return sizeDeltaValue; }
            set { ChangeLayout(ref sizeDeltaValue, value); }
        }

        public Vector2 anchoredPosition
        {
            get { return (Vector2)localPosition - AnchorReference(); }
            set
            {
                Vector2 point = AnchorReference() + value;
                localPosition = new Vector3(point.x, point.y, localPosition.z);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 parentSize = ParentSize();
                float width = parentSize.x * (anchorMaxValue.x - anchorMinValue.x) + sizeDeltaValue.x;
                float height = parentSize.y * (anchorMaxValue.y - anchorMinValue.y) + sizeDeltaValue.y;
                return new Rect(-pivotValue.x * width, -pivotValue.y * height, width, height);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 delta = sizeDeltaValue;
            float parentSize = i == 0 ? ParentSize().x : ParentSize().y;
            float anchorSpan = i == 0 ? anchorMaxValue.x - anchorMinValue.x : anchorMaxValue.y - anchorMinValue.y;
            float newDelta = size - parentSize * anchorSpan;
            if (i == 0)
            {
                delta.x = newDelta;
            }
            else
            {
                delta.y = newDelta;
            }
            sizeDelta = delta;
        }

        Vector2 ParentSize()
        {
            RectTransform parentRect = parent as RectTransform;
            if (parentRect == null)
            {
                return Vector2.zero;
            }
            Rect r = parentRect.rect;
            return new Vector2(r.width, r.height);
        }

        Vector2 AnchorReference()
        {
            RectTransform parentRect = parent as RectTransform;
            if (parentRect == null)
            {
                return Vector2.zero;
            }
            Rect r = parentRect.rect;
            float ax = anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x;
            float ay = anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y;
            return new Vector2(r.x + r.width * ax, r.y + r.height * ay);
        }

        // Sets one layout value, keeping the anchoredPosition of this rectangle and of every
        // descendant rectangle (parents first, so each is placed in its parent's new rectangle).
        void ChangeLayout(ref Vector2 field, Vector2 value)
        {
            List<RectTransform> rects = new List<RectTransform>();
            CollectRects(this, rects);
            Vector2[] kept = new Vector2[rects.Count];
            for (int i = 0; i < rects.Count; i++)
            {
                kept[i] = rects[i].anchoredPosition;
            }
            field = value;
            for (int i = 0; i < rects.Count; i++)
            {
                rects[i].anchoredPosition = kept[i];
            }
        }

        static void CollectRects(Transform t, List<RectTransform> rects)
        {
            RectTransform rectTransform = t as RectTransform;
            if (rectTransform != null)
            {
                rects.Add(rectTransform);
            }
            for (int i = 0; i < t.childCount; i++)
            {
                CollectRects(t.GetChild(i), rects);
            }
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Without a camera (an overlay canvas) screen pixels are world units on the rectangle's
        /// plane. With a camera the screen point is cast along the camera's forward direction from
        /// the camera's plane; the point where it meets the rectangle's plane is returned in the
        /// rectangle's local space. False when the ray misses the plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 origin;
            Vector3 direction;
            if (cam == null)
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
                direction = Vector3.forward;
            }
            else
            {
                origin = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
                direction = cam.transform.rotation * Vector3.forward;
            }
            Vector3 normal = rect.rotation * Vector3.forward;
            float along = Vector3.Dot(direction, normal);
            if (Mathf.Abs(along) < 1e-6f)
            {
                return false;
            }
            float distance = Vector3.Dot(rect.position - origin, normal) / along;
            if (cam != null && distance < 0f)
            {
                return false;
            }
            localPoint = rect.InverseTransformPoint(origin + direction * distance);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 localPoint;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out localPoint) && rect.rect.Contains(localPoint);
        }
    }
}
