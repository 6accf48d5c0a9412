// Stand-in for Unity's UI graphics (UnityEngine.UI): Graphic, MaskableGraphic, Image and Text keep
// their values (color, material, sprite, fill, text, font settings); there is no rendering.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum HorizontalWrapMode { Wrap, Overflow }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Material defaultMaterial;

        Color graphicColor = Color.white;
        Material graphicMaterial;

        public virtual Color color { get { return graphicColor; } set { graphicColor = value; } }

        /// The material set on this graphic, else the one default UI material all graphics share.
        public virtual Material material
        {
            get { return graphicMaterial ?? (defaultMaterial ?? (defaultMaterial = new Material { name = "Default UI Material" })); }
            set { graphicMaterial = value; }
        }

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        float fill = 1f;

        public Sprite sprite;
        public FillMethod fillMethod = FillMethod.Radial360;
        public bool fillClockwise = true;

        public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
    }

    public class Text : MaskableGraphic
    {
        string content = "";

        public int fontSize = 14;
        public TextAnchor alignment;
        public bool resizeTextForBestFit;
        public HorizontalWrapMode horizontalOverflow;

        public virtual string text { get { return content; } set { content = value ?? ""; } }
    }
}
