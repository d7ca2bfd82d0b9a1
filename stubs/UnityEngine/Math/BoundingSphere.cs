// Stand-in for Unity's UnityEngine.BoundingSphere: a center position and a radius.
namespace UnityEngine
{
    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;
    }
}
