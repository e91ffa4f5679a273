// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code. The components hold their
// settings as plain data; nothing is drawn.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        /// <summary>Asks for the graphic to be rebuilt; there is no renderer to rebuild it here.</summary>
        public void SetAllDirty()
        {
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; }
        public int fontSize { get; set; }
    }

    public class Button : MonoBehaviour
    {
        /// <summary>Invoked by a click; here a caller clicks by invoking it.</summary>
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor { get; set; }
        public Vector2 effectDistance { get; set; }
    }

    public class GraphicRaycaster : MonoBehaviour
    {
    }

    public class Slider : MonoBehaviour
    {
        public enum Direction
        {
            LeftToRight = 0,
            RightToLeft = 1,
            BottomToTop = 2,
            TopToBottom = 3,
        }

        public class SliderEvent : UnityEvent<float>
        {
        }
    }
}
