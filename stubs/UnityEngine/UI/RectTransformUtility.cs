// Stand-in for Unity's UnityEngine.RectTransformUtility: hit-tests a screen point against a RectTransform of a screen-space overlay canvas (world units are screen pixels).
namespace UnityEngine
{
    public sealed class RectTransformUtility
    {
        // As Unity with no camera: a ray from the screen point along +Z meets the rect's plane,
        // and the hit, taken into the rect's local space, must lie inside its rect.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            if (rect == null) return false;
            Ray ray = new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
            Plane plane = new Plane(rect.rotation * -Vector3.forward, rect.position);
            if (!plane.Raycast(ray, out float distance)) return false;
            Vector3 local = rect.worldToLocalMatrix.MultiplyPoint(ray.GetPoint(distance));
            return rect.rect.Contains(local);
        }
    }
}
