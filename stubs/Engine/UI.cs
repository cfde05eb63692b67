// Stand-in for Unity's uGUI (UnityEngine.UI): graphics with a colour, images, texts, input fields, buttons and the canvas scaler.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>
        /// uGUI's Button has no Click method. This stub invokes onClick only when the button is
        /// active, interactable and enabled.
        /// </summary>
        public bool Click()
        {
            if (!gameObject.activeInHierarchy || !interactable || !enabled)
            {
                return false;
            }
            onClick.Invoke();
            return true;
        }
    }

    public class CanvasScaler : Behaviour
    {
        public float matchWidthOrHeight;
    }
}
