// Stand-in for Unity's UnityEngine.UI and canvas types, written for these scripts; not Unity's code.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public Material material { get; set; }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Text : Graphic
    {
        string value = "";
        public Font font;
        public int fontSize = 14;

        public string text { get { return value; } set { this.value = value ?? ""; } }
    }

    public class Image : Graphic
    {
        float fill = 1f;
        public Sprite sprite;

        public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }

        public void SetNativeSize()
        {
            if (sprite != null)
            {
                rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
            }
        }
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Button : UIBehaviour, IPointerClickHandler
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();

        /// <summary>
        /// Fires for any pointer button as long as the button is active and enabled, unlike Unity's
        /// Button, which also requires the left button and an interactable button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled)
            {
                onClick.Invoke();
            }
        }
    }

    public class InputField : UIBehaviour
    {
        string value = "";

        public string text { get { return value; } set { this.value = value ?? ""; } }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        public RectTransform content;
        public bool horizontal = true;
        public bool vertical = true;
        public MovementType movementType = MovementType.Elastic;

        /// <summary>
        /// Empty here, so no inertia or elastic snap-back runs, unlike Unity's ScrollRect.
        /// </summary>
        protected virtual void LateUpdate() { }

        public virtual void OnBeginDrag(PointerEventData eventData) { }

        /// <summary>
        /// Moves content by the raw delta with no bounds and ignores movementType, unlike Unity.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            Vector3 p = content.localPosition;
            if (horizontal)
            {
                p.x += eventData.delta.x;
            }
            if (vertical)
            {
                p.y += eventData.delta.y;
            }
            content.localPosition = p;
        }

        public virtual void OnEndDrag(PointerEventData eventData) { }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
    }

    public class HorizontalLayoutGroup : LayoutGroup { }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
    }
}
