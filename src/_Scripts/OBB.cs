using System;
using UnityEngine;

/// <summary>
/// A box in local space plus the matrices to and from world space. Overlap tests, corners and
/// drawing use only x and y. worldOBB stays null until SetAABB or Translate runs.
/// </summary>
public class OBB
{
    // Represents the local space disposition
    public Bounds localBounds = new Bounds();

    // Represents axes aligned bounding box
    public Bounds worldBounds = new Bounds();

    // OBB Representing worldbounds
    public OBB worldOBB;

    // Used to go from world space to local space
    public Matrix4x4 worldToLocal;

    // Used to go from local space to world space
    public Matrix4x4 localToWorld;

    // Center of the OBB in world space
    public Vector3 center;

    // Used for collision with other OBB only in 2D
    public Vector2[] worldPoints = new Vector2[4];

    // For debug drawing
    public Color color = new Color(0.3f, 0.3f, 1.0f, 0.5f);

    public OBB(Bounds LocalBounds, Matrix4x4 WorldToLocal)
    {
        localBounds = LocalBounds;
        worldToLocal = WorldToLocal;
        // worldToLocal must be invertible, because every world-space value below comes from this
        // inverse.
        localToWorld = worldToLocal.inverse;

        // Center change because of bound move, or a different offset on WorldToLocal 
        center = localToWorld.MultiplyPoint(localBounds.center);

        // We find world coordinates of the obb's vertices for drawing and 2D intersection
        Vector3[] vertices = new Vector3[4];

        // Corners go in local order min, +x, max, +y, round the rectangle in xy. Vertex 2 takes
        // max.z and the others min.z, so worldBounds also spans the z extent.
        vertices[0] = localBounds.min;

        vertices[1] = vertices[0];
        vertices[1].x += localBounds.size.x;

        vertices[2] = localBounds.max;

        vertices[3] = vertices[0];
        vertices[3].y += localBounds.size.y;
        
        vertices[0] = localToWorld.MultiplyPoint(vertices[0]);
        vertices[1] = localToWorld.MultiplyPoint(vertices[1]);
        vertices[2] = localToWorld.MultiplyPoint(vertices[2]);
        vertices[3] = localToWorld.MultiplyPoint(vertices[3]);

        // We set bounds to the first computed vertex
        worldBounds = new Bounds();
        // A new Bounds has zero size. Centring it on a corner before encapsulating keeps the world
        // origin out of the AABB.
        worldBounds.center = vertices[0];

        // Extra computing due to AABB that does not match the original OBB
        // We first calculate world coordinates of the four vertices,
        // then encapsulate them in AABB
        for (int i = 0; i < 4; i++)
        {
            // Encapsulate vertices on world space
            worldBounds.Encapsulate(vertices[i]);
        }

        // Initialize OBB with worldpoints of the 2D projection
        worldPoints[0] = new Vector2(vertices[0].x, vertices[0].y);
        worldPoints[1] = new Vector2(vertices[1].x, vertices[1].y);
        worldPoints[2] = new Vector2(vertices[2].x, vertices[2].y);
        worldPoints[3] = new Vector2(vertices[3].x, vertices[3].y);
    }

    // Reshape an OBB to an AABB
    public void SetAABB(Bounds b)
    {
        worldBounds = b;

        // Builds the AABB as an unrotated OBB: its local box is centred on zero and worldToLocal
        // subtracts b.center. This replaces worldBounds but leaves this box's own local box and
        // corners unchanged.
        Matrix4x4 worldOBBWorldToLocal = Matrix4x4.TRS(-b.center, Quaternion.identity, Vector3.one);

        Bounds tempb = b;
        tempb.center = Vector3.zero;

        worldOBB = new OBB(tempb, worldOBBWorldToLocal);
    }

    public void Translate(Vector3 delta)
    {
        // translateLocal acts first on a world point, shifting it by -delta before worldToLocal,
        // so the box moves by +delta in world space. Example: with delta (2,0), the world point at
        // old min + (2,0) maps to local min.
        Matrix4x4 translateLocal = Matrix4x4.TRS(-delta, Quaternion.identity, Vector3.one);

        // Apply delta translation only on worldToLocal (first transformation applied)
        worldToLocal = worldToLocal * translateLocal;

        // Change dependancies from changing worldToLocal
        localToWorld = worldToLocal.inverse;
        center = localToWorld.MultiplyPoint(localBounds.center);

        Vector3[] vertices = new Vector3[4];

        vertices[0] = localBounds.min;

        vertices[1] = vertices[0];
        vertices[1].x += localBounds.size.x;

        vertices[2] = localBounds.max;

        vertices[3] = vertices[0];
        vertices[3].y += localBounds.size.y;

        vertices[0] = localToWorld.MultiplyPoint(vertices[0]);
        vertices[1] = localToWorld.MultiplyPoint(vertices[1]);
        vertices[2] = localToWorld.MultiplyPoint(vertices[2]);
        vertices[3] = localToWorld.MultiplyPoint(vertices[3]);

        // We set bounds to the first computed vertex
        worldBounds = new Bounds();
        worldBounds.center = vertices[0];

        // Extra computing due to AABB that does not match the original OBB
        // We first calculate world coordinates of the four vertices,
        // then encapsulate them in AABB
        for (int i = 0; i < 4; i++)
        {
            // Encapsulate vertices on world space
            worldBounds.Encapsulate(vertices[i]);
        }

        // Initialize OBB with worldpoints of the 2D projection
        worldPoints[0] = new Vector2(vertices[0].x, vertices[0].y);
        worldPoints[1] = new Vector2(vertices[1].x, vertices[1].y);
        worldPoints[2] = new Vector2(vertices[2].x, vertices[2].y);
        worldPoints[3] = new Vector2(vertices[3].x, vertices[3].y);

        Matrix4x4 worldOBBWorldToLocal = Matrix4x4.TRS(-worldBounds.center, Quaternion.identity, Vector3.one);

        Bounds tempb = worldBounds;
        tempb.center = Vector3.zero;

        worldOBB = new OBB(tempb, worldOBBWorldToLocal);
    }

    // Change local bounds preserving offset and rotation
    public void UpdateBounds(Bounds newBounds)
    {
        // Keeps worldToLocal, so the offset and rotation stay. worldOBB is not rebuilt here; only
        // SetAABB and Translate rebuild it.
        localBounds = newBounds;

        Vector3[] vertices = new Vector3[4];

        vertices[0] = localBounds.min;

        vertices[1] = vertices[0];
        vertices[1].x += localBounds.size.x;

        vertices[2] = localBounds.max;

        vertices[3] = vertices[0];
        vertices[3].y += localBounds.size.y;

        vertices[0] = localToWorld.MultiplyPoint(vertices[0]);
        vertices[1] = localToWorld.MultiplyPoint(vertices[1]);
        vertices[2] = localToWorld.MultiplyPoint(vertices[2]);
        vertices[3] = localToWorld.MultiplyPoint(vertices[3]);

        // We set bounds to the first computed vertex
        worldBounds = new Bounds();
        worldBounds.center = vertices[0];

        // Extra computing due to AABB that does not match the original OBB
        // We first calculate world coordinates of the four vertices,
        // then encapsulate them in AABB
        for (int i = 0; i < 4; i++)
        {
            // Encapsulate vertices on world space
            worldBounds.Encapsulate(vertices[i]);
        }

        // Initialize OBB with worldpoints of the 2D projection
        worldPoints[0] = new Vector2(vertices[0].x, vertices[0].y);
        worldPoints[1] = new Vector2(vertices[1].x, vertices[1].y);
        worldPoints[2] = new Vector2(vertices[2].x, vertices[2].y);
        worldPoints[3] = new Vector2(vertices[3].x, vertices[3].y);

        center = localToWorld.MultiplyPoint(localBounds.center);
    }

    public bool Contains(Vector3 P)
    {
        // Find point in local box space, and check if it is inside localbounds
        Vector3 Plocal = worldToLocal.MultiplyPoint(P);

        // The test is in 3D, so a point outside the box's z range is outside even if its xy lies
        // inside.
        return localBounds.Contains(Plocal);
    }

    public bool Intersect(Ray ray, out float distance)
    {
        distance = 0;

        // Mapping two points, rather than the direction alone, carries rotation and scale. The
        // local hit distance is in local units and is converted back below. Example: if
        // worldToLocal halves lengths, a local distance of 3 becomes 6 world units.
        Vector3 p0 = worldToLocal.MultiplyPoint(ray.origin);
        Vector3 p1 = worldToLocal.MultiplyPoint(ray.origin + ray.direction);

        Vector3 localRayDir = (p1 - p0).normalized;

        Ray localRay = new Ray(p0, localRayDir);

        bool intersect = localBounds.IntersectRay(localRay, out distance);

        if(intersect)
        {
            // Intersection point in local space
            Vector3 localIp = p0 + distance * localRayDir;

            // Transformation from local to World space
            Vector3 ip = localToWorld.MultiplyPoint3x4(localIp);

            // Transformation from world space to ray displacement
            distance = (ip - ray.origin).magnitude;
        }

        // On a miss, distance is 0.
        return intersect;
    }

    // Uses Separating Axis Theorem to calculate intersection
    public bool Intersect(OBB obb)
    {
        // Only the two rectangles' edge directions are tested. The axes are not normalized, which
        // does not change whether projected ranges overlap. An axis whose xy projection is zero
        // never separates.
        bool intersect = true;

        // Axes that need to be tested
        // Each axis is given by the direction of the normal of segments, composing
        // a convex polygon
        // SAT(Separating Axis Theorem) is true only with polygon convex
        Vector2[] axes = new Vector2[4];

        // calculate world axes projected on xy
        Vector3 axisTempY = localToWorld.MultiplyVector(Vector3.up);
        Vector3 axisTempX = localToWorld.MultiplyVector(Vector3.right);

        // calculate world axes projected on xy for the other OBB
        Vector3 axisTempOBBY = obb.localToWorld.MultiplyVector(Vector3.up);
        Vector3 axisTempOBBX = obb.localToWorld.MultiplyVector(Vector3.right);

        // create vector2 from vector3
        axes[0] = new Vector2(axisTempY.x, axisTempY.y);
        axes[1] = new Vector2(axisTempX.x, axisTempX.y);

        axes[2] = new Vector2(axisTempOBBY.x, axisTempOBBY.y);
        axes[3] = new Vector2(axisTempOBBX.x, axisTempOBBX.y);

        // Test SAT for each axis
        for (int i = 0; i < 4; i++)
        {
            // Represent the min range covered by the first BOX onto axis "i"
            float min1 = float.MaxValue;

            // Represent the min range covered by the second BOX onto axis "i"
            float min2 = float.MaxValue;

            // Represent the max range covered by the first BOX onto axis "i"
            float max1 = float.MinValue;

            // Represent the max range covered by the second BOX onto axis "i"
            float max2 = float.MinValue;

            // Test for each segment of the first obb if the range on said axis
            // is less or greater than the already calculated
            for (int j = 0; j < 4; j++)
            {
                float dot = Vector2.Dot(axes[i], worldPoints[j]);

                if (dot > max1)
                {
                    max1 = dot;
                }

                if (dot < min1)
                {
                    min1 = dot;
                }
            }

            // Test for each segment of the second obb if the range on said axis
            // is less or greater than the already calculated
            for (int j = 0; j < 4; j++)
            {
                float dot = Vector2.Dot(axes[i], obb.worldPoints[j]);

                if (dot > max2)
                {
                    max2 = dot;
                }

                if (dot < min2)
                {
                    min2 = dot;
                }
            }

            // Order name of range to avoid if/else hell
            if(max1 > max2)
            {
                // no intersection if the second range ends before the first begins
                if(max2 < min1)
                {
                    // Ranges that only touch count as overlapping. Example: [0,2] and [2,3] give
                    // max1 2 ≤ max2 3, and max1 < min2 is false, so there is no separation.
                    intersect = false;
                    break;
                }
            }
            else
            {
                // no intersection if the first range ends before the second begins
                if (max1 < min2)
                {
                    intersect = false;
                    break;
                }
            }
        }

        return intersect;
    }

    // Closest point of the box to the sphere's centre, within its radius
    public bool Intersect(BoundingSphere sphere)
    {
        Vector3 c = worldToLocal.MultiplyPoint(sphere.position);
        // Clamping the sphere centre into the local box gives the nearest point in local space.
        // The distance to it is then measured in world units against the radius.
        Vector3 closest = Vector3.Max(localBounds.min, Vector3.Min(localBounds.max, c));

        return (localToWorld.MultiplyPoint(closest) - sphere.position).sqrMagnitude <= sphere.radius * sphere.radius;
    }

    public bool AABBTest(Bounds bounds)
    {
        // Coarse test on the world AABB only; a rotated box can pass it without actually
        // overlapping.
        return worldBounds.Intersects(bounds);
    }

    public void Draw(Material mat)
    {
        // Draws an immediate-mode quad at z = 0 with pass 0 of the material, which must expose
        // _MainCol. PushMatrix and PopMatrix leave the GL matrices unchanged for later drawing.
        GL.PushMatrix();

        Vector3[] points = new Vector3[4];

        points[0] = localBounds.min;
        points[1] = points[0];
        points[1].x += localBounds.size.x;

        points[2] = localBounds.max;

        points[3] = points[0];
        points[3].y += localBounds.size.y;

        points[0] = localToWorld.MultiplyPoint(points[0]);
        points[1] = localToWorld.MultiplyPoint(points[1]);
        points[2] = localToWorld.MultiplyPoint(points[2]);
        points[3] = localToWorld.MultiplyPoint(points[3]);

        mat.SetColor("_MainCol", color);

        mat.SetPass(0);

        GL.Begin(GL.QUADS);
        GL.Vertex3(points[0].x, points[0].y, 0f);
        GL.Vertex3(points[1].x, points[1].y, 0f);
        GL.Vertex3(points[2].x, points[2].y, 0f);
        GL.Vertex3(points[3].x, points[3].y, 0f);
        GL.End();

        GL.PopMatrix();
    }
}
