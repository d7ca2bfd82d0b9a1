// Stand-in for Unity's UnityEngine.Rect: a 2D rectangle kept as x, y, width, height; Contains excludes the max edges.
namespace UnityEngine
{
    /// <summary>
    /// No ToString override, so it gives the type name; Unity's Rect prints x, y, width and height.
    /// </summary>
    public struct Rect
    {
        float m_XMin, m_YMin, m_Width, m_Height;

        public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }
        public Rect(Vector2 position, Vector2 size) { m_XMin = position.x; m_YMin = position.y; m_Width = size.x; m_Height = size.y; }

        public float width => m_Width;
        public float height => m_Height;
        public Vector2 size => new Vector2(m_Width, m_Height);

        public float xMin => m_XMin;
        public float yMin => m_YMin;
        public float xMax => m_Width + m_XMin;
        public float yMax => m_Height + m_YMin;

        public Vector2 min { get => new Vector2(xMin, yMin); set { m_Width = xMax - value.x; m_Height = yMax - value.y; m_XMin = value.x; m_YMin = value.y; } }
        public Vector2 max { get => new Vector2(xMax, yMax); set { m_Width = value.x - m_XMin; m_Height = value.y - m_YMin; } }
        public Vector2 center => new Vector2(m_XMin + m_Width / 2f, m_YMin + m_Height / 2f);

        public bool Contains(Vector3 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
    }
}
