// Stand-in for UnityEngine.UI.ScrollRect: moves its content inside the view by drags and by its
// velocity (inertia, elastic or clamped edges), with the normalized scroll positions.
// Screen points are taken as the view's units divided by its scale (an overlay canvas).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public float elasticity = 0.1f;
        public bool inertia = true;
        public float decelerationRate = 0.135f;
        public Vector2 velocity;

        bool dragging;
        Vector2 pointerStart, contentStart, prevPosition;

        RectTransform viewRect { get { return viewport != null ? viewport : (RectTransform)transform; } }

        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(value, 0); } }

        // The content's place: the point of the view where the content object sits.
        Vector2 ContentPosition
        {
            get { return viewRect.InverseTransformPoint(content.position); }
            set
            {
                Vector3 local = viewRect.InverseTransformPoint(content.position);
                content.position = viewRect.TransformPoint(new Vector3(value.x, value.y, local.z));
            }
        }

        // The view's and the content's bounds in the view's space; a content smaller than the view
        // counts as the view's size around its pivot.
        void GetBounds(out Vector2 viewMin, out Vector2 viewSize, out Vector2 contentMin, out Vector2 contentSize)
        {
            Rect view = viewRect.rect;
            viewMin = view.min; viewSize = view.size;
            Rect c = content.rect;
            Vector2 a = viewRect.InverseTransformPoint(content.TransformPoint(c.min));
            Vector2 b = viewRect.InverseTransformPoint(content.TransformPoint(c.max));
            contentMin = new Vector2(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y));
            contentSize = new Vector2(Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
            for (int axis = 0; axis < 2; axis++)
            {
                if (contentSize[axis] >= viewSize[axis]) continue;
                contentMin[axis] -= (viewSize[axis] - contentSize[axis]) * content.pivot[axis];
                contentSize[axis] = viewSize[axis];
            }
        }

        float GetNormalized(int axis)
        {
            GetBounds(out Vector2 viewMin, out Vector2 viewSize, out Vector2 contentMin, out Vector2 contentSize);
            float hidden = contentSize[axis] - viewSize[axis];
            if (hidden <= 0f) return viewMin[axis] > contentMin[axis] ? 1f : 0f;
            return (viewMin[axis] - contentMin[axis]) / hidden;
        }

        void SetNormalized(float value, int axis)
        {
            GetBounds(out Vector2 viewMin, out Vector2 viewSize, out Vector2 contentMin, out Vector2 contentSize);
            float hidden = contentSize[axis] - viewSize[axis];
            float move = viewMin[axis] - value * hidden - contentMin[axis];
            if (Mathf.Abs(move) <= 0.01f) return;
            Vector2 position = ContentPosition;
            position[axis] += move;
            ContentPosition = position;
            velocity[axis] = 0f;
        }

        // How far the content must move, after moving it by delta, to cover the view again.
        Vector2 CalculateOffset(Vector2 delta)
        {
            Vector2 offset = Vector2.zero;
            if (movementType == MovementType.Unrestricted) return offset;
            GetBounds(out Vector2 viewMin, out Vector2 viewSize, out Vector2 contentMin, out Vector2 contentSize);
            for (int axis = 0; axis < 2; axis++)
            {
                if (axis == 0 ? !horizontal : !vertical) continue;
                float min = contentMin[axis] + delta[axis], max = min + contentSize[axis];
                if (min > viewMin[axis]) offset[axis] = viewMin[axis] - min;
                else if (max < viewMin[axis] + viewSize[axis]) offset[axis] = viewMin[axis] + viewSize[axis] - max;
            }
            return offset;
        }

        void SetContentPosition(Vector2 position)
        {
            Vector2 current = ContentPosition;
            if (!horizontal) position.x = current.x;
            if (!vertical) position.y = current.y;
            if (position != current) ContentPosition = position;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!IsActive() || content == null) return;
            pointerStart = ToView(eventData.position);
            contentStart = ContentPosition;
            dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || !IsActive() || content == null) return;
            Vector2 position = contentStart + ToView(eventData.position) - pointerStart;
            Vector2 offset = CalculateOffset(position - ContentPosition);
            position += offset;
            if (movementType == MovementType.Elastic)
            {
                Vector2 viewSize = viewRect.rect.size;
                for (int axis = 0; axis < 2; axis++)
                    if (offset[axis] != 0f) position[axis] -= RubberDelta(offset[axis], viewSize[axis]);
            }
            SetContentPosition(position);
        }

        public virtual void OnEndDrag(PointerEventData eventData) { dragging = false; }

        Vector2 ToView(Vector2 screen)
        {
            Vector3 s = viewRect.lossyScale;
            return new Vector2(s.x == 0f ? screen.x : screen.x / s.x, s.y == 0f ? screen.y : screen.y / s.y);
        }

        static float RubberDelta(float overStretching, float viewSize)
        {
            return (1f - 1f / (Mathf.Abs(overStretching) * 0.55f / viewSize + 1f)) * viewSize * Mathf.Sign(overStretching);
        }

        /// <summary>
        /// Unity's LateUpdate also rebuilds layout first, updates the scrollbars and reports each
        /// move through onValueChanged; this stub only moves the content and tracks its velocity.
        /// </summary>
        void LateUpdate()
        {
            if (content == null) return;
            float dt = Time.unscaledDeltaTime;
            if (dt <= 0f) return;
            Vector2 offset = CalculateOffset(Vector2.zero);
            if (!dragging && (offset != Vector2.zero || velocity != Vector2.zero))
            {
                Vector2 position = ContentPosition;
                for (int axis = 0; axis < 2; axis++)
                {
                    if (movementType == MovementType.Elastic && offset[axis] != 0f)
                    {
                        float speed = velocity[axis];
                        position[axis] = SmoothDamp(position[axis], position[axis] + offset[axis], ref speed, Mathf.Max(elasticity, 0.0001f), dt);
                        if (Mathf.Abs(speed) < 1f) speed = 0f;
                        velocity[axis] = speed;
                    }
                    else if (inertia)
                    {
                        velocity[axis] *= Mathf.Pow(decelerationRate, dt);
                        if (Mathf.Abs(velocity[axis]) < 1f) velocity[axis] = 0f;
                        position[axis] += velocity[axis] * dt;
                    }
                    else velocity[axis] = 0f;
                }
                if (movementType == MovementType.Clamped) position += CalculateOffset(position - ContentPosition);
                SetContentPosition(position);
            }
            if (dragging && inertia)
            {
                Vector2 newVelocity = (ContentPosition - prevPosition) / dt;
                velocity = Vector2.Lerp(velocity, newVelocity, dt * 10f);
            }
            prevPosition = ContentPosition;
        }

        // Critically damped spring towards the target, as Unity's Mathf.SmoothDamp.
        static float SmoothDamp(float current, float target, ref float speed, float smoothTime, float dt)
        {
            float omega = 2f / smoothTime, x = omega * dt;
            float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            float change = current - target;
            float temp = (speed + omega * change) * dt;
            speed = (speed - omega * temp) * exp;
            float result = target + (change + temp) * exp;
            if (target - current > 0f == result > target) { result = target; speed = (result - target) / dt; }
            return result;
        }
    }
}
