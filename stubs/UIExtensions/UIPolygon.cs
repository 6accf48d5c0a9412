// Stand-in for the UI Extensions' UIPolygon (UnityEngine.UI.Extensions): a UI graphic that keeps the
// regular polygon it draws (sides, rotation and each vertex's distance from the centre, the first
// vertex repeated at the end to close it); there is no rendering.
namespace UnityEngine.UI.Extensions
{
    public class UIPolygon : MaskableGraphic
    {
        public int sides = 3;
        public float rotation;
        public float[] VerticesDistances = { 1f, 1f, 1f, 1f };

        public void DrawPolygon(int sides, float[] verticesDistances, float rotation)
        {
            this.sides = sides;
            VerticesDistances = verticesDistances;
            this.rotation = rotation;
        }

        /// Redraws the polygon after its colour or values changed; without rendering nothing is redrawn.
        public void UpdatePolygon() { }
    }
}
