using System;
using System.Collections.Generic;
using UnityEngine;

namespace Procedurals
{
    // A mesh built by code. Open starts it, the shapes (Cone) add vertices V, normals N, uvs UV0 and triangles
    // in the local space `space`, Close hands them to the MeshFilter and MeshRenderer of the target.
    public class Geometry : MonoBehaviour
    {
        [NonSerialized]
        public List<Vector3> V = new List<Vector3>();
        [NonSerialized]
        public List<Vector3> N = new List<Vector3>();
        [NonSerialized]
        public List<Vector2> UV0 = new List<Vector2>();

        // Space of the shapes being added
        [HideInInspector]
        public Matrix4x4 space = Matrix4x4.identity;

        List<int> triangles = new List<int>();
        GameObject renderTarget = null;
        Material renderMaterial = null;
        MeshFilter renderFilter = null;
        MeshRenderer renderRenderer = null;

        public Geometry()
        { }

        // Starts a new mesh for target (null: this GameObject)
        public void Open(GameObject target, Material mat)
        {
            renderTarget = target;
            renderMaterial = mat;
            space = Matrix4x4.identity;

            V.Clear();
            N.Clear();
            UV0.Clear();
            triangles.Clear();
        }

        // Hands the mesh built since Open to the target's MeshFilter (target null: the one given to Open)
        public void Close(GameObject target, Material mat, bool markDynamic, bool recalculateNormals)
        {
            if (target != null)
                renderTarget = target;
            if (mat != null)
                renderMaterial = mat;

            InitializeRender();

            Mesh m = renderFilter.sharedMesh;
            if (m == null)
                m = new Mesh();
            if (markDynamic)
                m.MarkDynamic();

            m.Clear();
            m.SetVertices(V);
            m.SetNormals(N);
            m.SetUVs(0, UV0);
            m.SetTriangles(triangles, 0);
            if (recalculateNormals)
                m.RecalculateNormals();

            renderFilter.sharedMesh = m;
            if (renderMaterial != null)
                renderRenderer.material = renderMaterial;
        }

        // Finds or adds the MeshFilter and MeshRenderer of the target
        protected void InitializeRender()
        {
            GameObject go = renderTarget != null ? renderTarget : gameObject;

            renderFilter = go.GetComponent<MeshFilter>();
            if (renderFilter == null)
                renderFilter = go.AddComponent<MeshFilter>();

            renderRenderer = go.GetComponent<MeshRenderer>();
            if (renderRenderer == null)
                renderRenderer = go.AddComponent<MeshRenderer>();
        }

        // A tube along local Y from radius r0 at 0 to radius r1 at height, closed at both ends
        public void Cone(float height, float r0, float r1, int sides, int segments)
        {
            if (sides < 3)
                sides = 3;
            if (segments < 1)
                segments = 1;

            int first = V.Count;
            int ring = sides + 1;   // the first vertex repeated at the end of each ring, for the uvs
            float slope = height != 0f ? (r0 - r1) / height : 0f;
            float angleStep = 2f * Mathf.PI / sides;

            for (int s = 0; s <= segments; s++)
            {
                float f = (float)s / segments;
                float y = height * f;
                float r = r0 + (r1 - r0) * f;
                for (int k = 0; k <= sides; k++)
                {
                    float cos = Mathf.Cos(k * angleStep);
                    float sin = Mathf.Sin(k * angleStep);
                    V.Add(space.MultiplyPoint(new Vector3(cos * r, y, sin * r)));
                    N.Add(space.MultiplyVector(new Vector3(cos, slope, sin)).normalized);
                    UV0.Add(new Vector2((float)k / sides, f));
                }
            }

            for (int s = 0; s < segments; s++)
            {
                for (int k = 0; k < sides; k++)
                {
                    int a = first + s * ring + k;
                    int b = a + ring;
                    triangles.Add(a);
                    triangles.Add(b);
                    triangles.Add(a + 1);
                    triangles.Add(a + 1);
                    triangles.Add(b);
                    triangles.Add(b + 1);
                }
            }

            if (r0 > 0f)
                Cap(0f, r0, sides, false);
            if (r1 > 0f)
                Cap(height, r1, sides, true);
        }

        // A disc at height y facing up (+Y) or down
        void Cap(float y, float r, int sides, bool up)
        {
            Vector3 normal = space.MultiplyVector(up ? Vector3.up : Vector3.down).normalized;
            float angleStep = 2f * Mathf.PI / sides;

            int center = V.Count;
            V.Add(space.MultiplyPoint(new Vector3(0f, y, 0f)));
            N.Add(normal);
            UV0.Add(new Vector2(0.5f, 0.5f));

            for (int k = 0; k < sides; k++)
            {
                float cos = Mathf.Cos(k * angleStep);
                float sin = Mathf.Sin(k * angleStep);
                V.Add(space.MultiplyPoint(new Vector3(cos * r, y, sin * r)));
                N.Add(normal);
                UV0.Add(new Vector2(0.5f + 0.5f * cos, 0.5f + 0.5f * sin));
            }

            for (int k = 0; k < sides; k++)
            {
                int a = center + 1 + k;
                int b = center + 1 + (k + 1) % sides;
                triangles.Add(center);
                triangles.Add(up ? b : a);
                triangles.Add(up ? a : b);
            }
        }
    }
}
