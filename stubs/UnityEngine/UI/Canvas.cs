// Stand-in for Unity's canvas components: Canvas and CanvasGroup (UnityEngine), CanvasScaler,
// GraphicRaycaster, Shadow and Outline (UnityEngine.UI). They keep their values; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera;

        /// The canvas covers the screen.
        public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float groupAlpha = 1f;

        public bool interactable = true;
        public bool ignoreParentGroups;

        public float alpha { get { return groupAlpha; } set { groupAlpha = Mathf.Clamp01(value); } }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800f, 600f);
    }

    public class GraphicRaycaster : UIBehaviour { }

    public class Shadow : UIBehaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
    }

    public class Outline : Shadow { }
}
