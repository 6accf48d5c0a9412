// Stand-in for TextMeshPro's UI text (TMPro): a graphic of the engine stand-in's UI that keeps its
// text (and, as a Graphic, its color); there is no rendering.
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : MaskableGraphic
    {
        string content = "";

        public string text { get { return content; } set { content = value ?? ""; } }
    }
}
