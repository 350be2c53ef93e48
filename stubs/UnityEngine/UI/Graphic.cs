// Stand-in for UnityEngine.UI: the components keep their values; nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;

        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";

        public Font font { get; set; }

        public FontStyle fontStyle { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        public Graphic targetGraphic { get; set; }

        public ColorBlock colors { get; set; }

        /// <summary>
        /// Both always give null in this stub, whereas Unity looks for a neighbouring Selectable
        /// from the navigation settings.
        /// </summary>
        public Selectable FindSelectableOnUp() => null;

        public Selectable FindSelectableOnDown() => null;
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }
    }
}
