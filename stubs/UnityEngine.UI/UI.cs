// Stands in for UnityEngine.UI's Graphic, Image, RawImage, Text and Outline: nothing is drawn; the values
// set are kept. A Graphic without its own material gets one of its own on first read.

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        private Material _material;

        public Color color { get; set; } = Color.white;

        public Material material
        {
            get { return _material ?? (_material = new Material(Shader.Find("UI/Default"))); }
            set { _material = value; }
        }
    }

    public class Image : Graphic
    {
        private Sprite _overrideSprite;

        public Sprite sprite { get; set; }

        /// <summary>The sprite shown: the override when one is set, else sprite.</summary>
        public Sprite overrideSprite
        {
            get { return _overrideSprite != null ? _overrideSprite : sprite; }
            set { _overrideSprite = value; }
        }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Outline : MonoBehaviour
    {
    }
}
