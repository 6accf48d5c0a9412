// Stand-in for Unity's renderers (UnityEngine): Renderer, MeshRenderer, SpriteRenderer. Nothing is
// drawn; they keep their values. A renderer counts as visible when it is enabled and active and its
// position lies in the view of an active camera that renders its layer.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material sharedMaterial = new Material();
        [NonSerialized] bool ownMaterial;

        public bool enabled = true;

        /// The renderer's own material: a copy is made on first use, so a copied renderer does not
        /// share its original's.
        public Material material
        {
            get
            {
                if (!ownMaterial) { sharedMaterial = new Material(sharedMaterial); ownMaterial = true; }
                return sharedMaterial;
            }
            set { sharedMaterial = value; ownMaterial = true; }
        }

        public bool isVisible
        {
            get
            {
                if (!enabled || gameObject == null || !gameObject.activeInHierarchy) return false;
                foreach (Camera camera in Camera.allCameras)
                {
                    if ((camera.cullingMask & (1 << gameObject.layer)) == 0) continue;
                    Vector3 v = camera.WorldToViewportPoint(transform.position);
                    if (v.z > 0f && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f) return true;
                }
                return false;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
    }
}
