// Stand-in for the UI Extensions' UIPolygon (UnityEngine.UI.Extensions): a UI graphic that keeps each
// vertex's distance from the centre of the regular polygon it draws (the first vertex repeated at the
// end to close it); there is no rendering.
namespace UnityEngine.UI.Extensions
{
    public class UIPolygon : MaskableGraphic
    {
        public float[] VerticesDistances = { 1f, 1f, 1f, 1f };

        public void DrawPolygon(int sides, float[] verticesDistances, float rotation)
        {
            VerticesDistances = verticesDistances;
        }

        /// Redraws the polygon after its colour or values changed; without rendering nothing is redrawn.
        public void UpdatePolygon() { }
    }
}
