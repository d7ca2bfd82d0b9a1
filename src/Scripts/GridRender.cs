/*
 * Draws a world-space background quad and grid lines in the camera's post-render pass using
 * immediate-mode GL. Awake measures the visible area on the z = 0 plane, Start reads the cell size
 * from PathBuilder and calls SetupGrid, which snaps line positions to multiples of that size. Each
 * frame every fourth line is overdrawn as a thicker quad scaled by camera distance, line alpha
 * drops as the camera zooms out, and BeginLightening or BeginDarkening start a gradual fade of the
 * background alpha.
 */
using UnityEngine;
namespace Rollercoaster
{
    public class GridRender : MonoBehaviour
    {
        public Material linesMaterial;
        public Color coloreLineaSottile;
        public Color backgroundColor;
        public Color coloreLineaSpessa;
        public float minZoomAlpha;
        public float maxZoomAlpha;

        private Camera mainCam;
        private CameraController camController;

        private float maxX;
        private float minX;
        private float maxY;
        private float minY;
        private float z;
        private int delta;
        private int xCount;
        private int yCount;
        private int snappedMinX;
        private int snappedMinY;
        private Vector3 backgroundCenter;
        private Vector2 backgroundSize;
        /// <summary>
        /// Thick-line half width per unit of camera distance, derived from Spessore in SetupGrid.
        /// </summary>
        private float spessore;

        public float Spessore = 1.5f;
        public float attenuazioneLineaPerZoom = 0.2f;

        private bool colorChanged;
        private float targetAlpha;
        private float alpha;

        /// <summary>
        /// Projects the bottom-left, top-left and bottom-right viewport corners onto the z = 0
        /// plane, at a depth equal to the camera's distance from it, to get the initial grid
        /// bounds.
        /// </summary>
        void Awake()
        {
            mainCam = GetComponent<Camera>();
            camController = GetComponent<CameraController>();

            Vector3 bounds1 = mainCam.ViewportToWorldPoint(new Vector3(0, 0, -Camera.main.transform.position.z));
            Vector3 bounds2 = mainCam.ViewportToWorldPoint(new Vector3(0, 1, -Camera.main.transform.position.z));
            Vector3 bounds3 = mainCam.ViewportToWorldPoint(new Vector3(1, 0, -Camera.main.transform.position.z));
            maxX = bounds3.x;
            minX = bounds1.x;
            maxY = bounds2.y;
            minY = bounds3.y;
            z = 0.0f;
            alpha = backgroundColor.a;
        }

        void Start()
        {
            // Cell size comes from the sibling PathBuilder and must be nonzero, as SetupGrid
            // divides by it.
            delta = GetComponent<PathBuilder>().GridDelta;
            SetupGrid(maxX, minX, maxY, minY);
        }

        public void SetupGrid(float xMax, float xMin, float yMax, float yMin)
        {
            maxX = xMax;
            minX = xMin;
            maxY = yMax;
            minY = yMin;

            // Rounds to the nearest multiple of delta. Example: delta 2 and minX -7.3 give
            // floor(-3.15) = -4, so -8; maxX 7.3 gives floor(4.15) = 4, so 8.
            snappedMinX = Mathf.FloorToInt((minX + 0.5f * delta) / delta) * delta;
            snappedMinY = Mathf.FloorToInt((minY + 0.5f * delta) / delta) * delta;
            int snappedMaxX = Mathf.FloorToInt((maxX + 0.5f * delta) / delta) * delta;
            int snappedMaxY = Mathf.FloorToInt((maxY + 0.5f * delta) / delta) * delta;

            // Lines from the snapped minimum to the snapped maximum inclusive: with the example
            // above, (8 - -8) / 2 + 1 = 9 vertical lines.
            xCount = ((snappedMaxX - snappedMinX) / delta) + 1;
            yCount = ((snappedMaxY - snappedMinY) / delta) + 1;

            float halfRangeX = (maxX - minX) * 0.5f;
            float halfRangeY = (maxY - minY) * 0.5f;
            backgroundCenter = new Vector3(minX + halfRangeX, minY + halfRangeY, 0.0f);
            // Half extents, as DrawQuad expects half sides.
            backgroundSize = new Vector2(halfRangeX, halfRangeY);
            spessore = Spessore / 1000F;
        }

        public bool IsInsideGrid(Vector3 pos)
        {
            return true;
        }

        void OnPostRender()
        {
            // 0 at the zoom-in limit rising to attenuazioneLineaPerZoom at the zoom-out limit; it
            // is subtracted from both line colours' alpha.
            float attenuation = Mathf.Lerp(0, attenuazioneLineaPerZoom, Mathf.InverseLerp(camController.limitZoomIN, camController.limitZoomOUT, transform.position.z));

            if (colorChanged)
            {
                // Lerp by a fraction each frame approaches the target gradually; within 0.01 it
                // snaps and stops, so the fade ends.
                alpha = Mathf.Lerp(alpha, targetAlpha, Time.deltaTime * 2.5f);
                if (Mathf.Abs(alpha - targetAlpha) < 0.01f)
                {
                    alpha = targetAlpha;
                    colorChanged = false;
                }

                // The faded alpha is written back into backgroundColor, so it persists between
                // frames.
                Color newColor = backgroundColor;
                newColor.a = alpha;
                backgroundColor = newColor;
            }

            // The colour must be set before SetPass for the pass to draw with it; vertices are
            // given in world space and use the current camera matrices.
            GL.PushMatrix();
            linesMaterial.SetColor("_MainCol", backgroundColor);
            linesMaterial.SetPass(0);

            GL.Begin(GL.QUADS);
            DrawQuad(backgroundCenter, backgroundSize);
            GL.End();

            // Thin lines run across the full unsnapped bounds at every snapped multiple of delta.
            Color col = coloreLineaSottile;
            col.a = col.a - attenuation;
            linesMaterial.SetColor("_MainCol", col);
            linesMaterial.SetPass(0);
            GL.Begin(GL.LINES);
            for (int i = 0; i < xCount; i++)
            {
                GL.Vertex3(snappedMinX + i * delta, minY, z);
                GL.Vertex3(snappedMinX + i * delta, maxY, z);
            }
            for (int i = 0; i < yCount; i++)
            {
                GL.Vertex3(minX, snappedMinY + i * delta, z);
                GL.Vertex3(maxX, snappedMinY + i * delta, z);
            }
            GL.End();

            col = coloreLineaSpessa;
            col.a = col.a - attenuation;
            linesMaterial.SetColor("_MainCol", col);
            linesMaterial.SetPass(0);
            GL.Begin(GL.QUADS);
            // Every fourth line, counted from the snapped minimum, is redrawn as a quad.
            for (int i = 0; i < xCount; i += 4)
            {
                // Half width grows with the camera's distance, so thick lines keep a similar
                // on-screen width while zooming.
                DrawQuad(new Vector3(snappedMinX + i * delta, backgroundCenter.y, 0), new Vector2(spessore * Mathf.Abs(mainCam.transform.position.z), backgroundSize.y));
            }
            for (int i = 0; i < yCount; i += 4)
            {
                DrawQuad(new Vector3(backgroundCenter.x, snappedMinY + i * delta, 0), new Vector2(backgroundSize.x, spessore * Mathf.Abs(mainCam.transform.position.z)));
            }
            GL.End();
            GL.PopMatrix();
        }

        /// <summary>
        /// Corners are emitted clockwise from top-left as one GL.QUADS quad; must be called between
        /// GL.Begin(GL.QUADS) and GL.End.
        /// </summary>
        private void DrawQuad(Vector3 position, Vector2 halfSide)
        {
            GL.Vertex3(position.x - halfSide.x, position.y + halfSide.y, z);
            GL.Vertex3(position.x + halfSide.x, position.y + halfSide.y, z);
            GL.Vertex3(position.x + halfSide.x, position.y - halfSide.y, z);
            GL.Vertex3(position.x - halfSide.x, position.y - halfSide.y, z);
        }

        public void BeginLightening()
        {
            // minZoomAlpha at the zoom-out limit up to maxZoomAlpha at the zoom-in limit, from the
            // camera's current z.
            targetAlpha = Mathf.Lerp(minZoomAlpha, maxZoomAlpha, Mathf.InverseLerp(camController.limitZoomOUT, camController.limitZoomIN, transform.position.z));
            colorChanged = true;
        }
        public void BeginDarkening()
        {
            targetAlpha = 0.6f;
            colorChanged = true;
        }
    }
}
