// Stand-in for Unity's UI package (UnityEngine.UI) plus Canvas and CanvasGroup: state only, no layout or rendering.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// Holds no render mode, sorting or scaling state, unlike Unity's Canvas.
    /// </summary>
    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        private float alphaValue = 1f;

        public float alpha
        {
            get { return alphaValue; }
            set { alphaValue = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        private float scale = 1f;

        public float scaleFactor
        {
            get { return scale; }
            set { scale = Mathf.Max(0.01f, value); }
        }
    }

    public abstract class Graphic : UIBehaviour
    {
        private Color colorValue = Color.white;

        public virtual Color color
        {
            get { return colorValue; }
            set { colorValue = value; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private float fill = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        public virtual bool IsInteractable()
        {
            if (!interactable)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    // A group that does not block raycasts also makes this false here; Unity's
                    // Selectable looks only at each enabled group's interactable flag.
                    if (!group.interactable || !group.blocksRaycasts)
                    {
                        return false;
                    }
                    if (group.ignoreParentGroups)
                    {
                        break;
                    }
                }
            }
            return true;
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent clicked = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return clicked; }
            set { clicked = value; }
        }

        /// <summary>
        /// Stands in for a click, which in Unity arrives through the EventSystem; it also sets
        /// Host.PointerOverUI, the value that EventSystem.IsPointerOverGameObject returns.
        /// </summary>
        public void Press()
        {
            if (!gameObject.activeInHierarchy || !enabled || !IsInteractable())
            {
                return;
            }
            Host.PointerOverUI = true;
            clicked.Invoke();
        }
    }

    /// <summary>
    /// Has no wholeNumbers option, direction or visuals, unlike Unity's Slider.
    /// </summary>
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float min;
        private float max = 1f;
        private float current;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue
        {
            get { return min; }
            set
            {
                min = value;
                Set(current, true);
            }
        }

        public float maxValue
        {
            get { return max; }
            set
            {
                max = value;
                Set(current, true);
            }
        }

        public virtual float value
        {
            get { return current; }
            set { Set(value, true); }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Mathf.Min(min, max), Mathf.Max(min, max));
            if (current == v)
            {
                return;
            }
            current = v;
            if (sendCallback)
            {
                onValueChanged.Invoke(v);
            }
        }
    }
}
