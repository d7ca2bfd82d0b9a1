/*
 * Checks the Bezier rail path and the oriented box that the game uses. A path is built from points
 * four to a segment and sampled with one parameter from 0 to 1 over the whole path. A box is built
 * from a local size and a world-to-local matrix and tested against rays, points and other boxes.
 * The expected numbers are worked by hand in the comments below.
 */
using Rollercoaster;
using UnityEngine;
using Xunit;

namespace RollerCoaster.Tests
{
    // The Bezier rails and the oriented boxes that drawing and placing rest on
    public class PathGeometryTests
    {
        static BezierRailPath Path(params Vector3[] points)
        {
            BezierRailPath path = new BezierRailPath();
            foreach (Vector3 p in points)
                path.Add(p);
            return path;
        }

        static void Near(Vector3 expected, Vector3 actual)
        {
            // Vectors count as equal within a distance of 1e-4; the message shows both values when
            // they are not.
            Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + " got " + actual);
        }

        [Fact]
        public void BezierInterpolationWalksEachSegmentInTurn()
        {
            // Eight points make two cubic segments: the first arches up to y 3, and the second
            // runs straight along x from 3 to 6.
            BezierRailPath path = Path(
                new Vector3(0, 0, 0), new Vector3(0, 3, 0), new Vector3(3, 3, 0), new Vector3(3, 0, 0),
                new Vector3(3, 0, 0), new Vector3(4, 0, 0), new Vector3(5, 0, 0), new Vector3(6, 0, 0));

            Near(new Vector3(0, 0, 0), path.InterpolatePositions(0f));
            // At 0.25 the first segment is at its middle: 0.125·(0,0) + 0.375·(0,3) + 0.375·(3,3)
            // + 0.125·(3,0) = (1.5, 2.25).
            Near(new Vector3(1.5f, 2.25f, 0), path.InterpolatePositions(0.25f));
            Near(new Vector3(4.5f, 0, 0), path.InterpolatePositions(0.75f));
            Near(new Vector3(6, 0, 0), path.InterpolatePositions(1f));
            // A parameter past 1 stays on the last point.
            Near(new Vector3(6, 0, 0), path.InterpolatePositions(2f));
            Assert.Equal(2, path.NumSegments());
            // The derivative at the first segment's middle is 3·(0.25·(0,3) + 0.5·(3,0) +
            // 0.25·(0,−3)) = (4.5, 0).
            Near(new Vector3(4.5f, 0, 0), path.InterpolateTangent(0.25f));
            Assert.InRange(path.Length(), 8.9f, 9.1f);
        }

        static OBB Box(Vector3 center, Vector3 size, float angle)
        {
            Matrix4x4 localToWorld = Matrix4x4.TRS(center, Quaternion.Euler(0, 0, angle), Vector3.one);
            // The OBB takes the world-to-local matrix, so the TRS is inverted, and its size is
            // centred on the local origin.
            return new OBB(new Bounds(Vector3.zero, size), localToWorld.inverse);
        }

        [Fact]
        public void RayHitsARotatedBoxAtItsSurface()
        {
            OBB box = Box(new Vector3(5, 0, 0), new Vector3(2, 2, 2), 45);
            float distance;

            Assert.True(box.Intersect(new Ray(Vector3.zero, Vector3.right), out distance));
            // Turned 45°, the cube points a corner at the origin, half its diagonal (√2) before
            // its centre.
            Assert.InRange(distance, 5 - Mathf.Sqrt(2) - 0.01f, 5 - Mathf.Sqrt(2) + 0.01f);
            Assert.False(box.Intersect(new Ray(new Vector3(0, 2, 0), Vector3.right), out distance));
            Assert.True(box.Contains(new Vector3(5, 1.3f, 0)));
            // (6, 1) is inside the world AABB, but |dx|+|dy| = 2 is over √2, so it is outside the
            // turned square.
            Assert.False(box.Contains(new Vector3(6, 1, 0)));
        }

        [Fact]
        public void BoxesOverlapOnlyWhenNoAxisSeparatesThem()
        {
            OBB a = Box(Vector3.zero, new Vector3(2, 2, 2), 0);

            Assert.True(a.Intersect(Box(new Vector3(1.5f, 0, 0), new Vector3(2, 2, 2), 0)));
            Assert.False(a.Intersect(Box(new Vector3(2.5f, 0, 0), new Vector3(2, 2, 2), 0)));
            // the world AABBs of these two overlap, the boxes do not
            Assert.False(a.Intersect(Box(new Vector3(2.3f, 2.3f, 0), new Vector3(2, 2, 2), 45)));
            // Here a's corner (1, 1) is 0.6 + 0.6 = 1.2 from the centre in |dx|+|dy|, which is
            // under √2, so it lies inside; at (2.3, 2.3) the same sum is 2.6.
            Assert.True(a.Intersect(Box(new Vector3(1.6f, 1.6f, 0), new Vector3(2, 2, 2), 45)));
        }
    }
}
