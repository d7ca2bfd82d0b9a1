/*
 * Builds a two-submesh track mesh, rails in submesh 0 and supports in submesh 1, by sweeping a
 * circular section and copying cached tile meshes along a curve. Begin clears the buffers, points
 * submeshes at the two index lists, calls Open and InitRender, and fills S with the section ring.
 * BuildTrack then calls the virtual BuildString and BuildTiles, which subclasses override to
 * append vertices and indices. End writes V, N, UV0 and both index lists into the MeshFilter's
 * shared mesh.
 */
using System;
using System.Collections.Generic;
using Procedurals;
using UnityEngine;

[Serializable]
public struct ShapeTile
{
    public GameObject shapePrefab;
    public float step;

    [HideInInspector]
    public Vector3[] V;
    [HideInInspector]
    public Vector3[] N;
    [HideInInspector]
    public int[] I;

    /// <summary>
    /// Reads submesh 0 of the prefab's first child. Vertices are moved into world space and then
    /// made relative to the prefab root's position, so the child's rotation and scale are baked in.
    /// Mesh.vertices returns a copy, so the shared mesh itself is not changed.
    /// </summary>
    public void PrepareCache()
    {
        var go = shapePrefab.transform.GetChild(0).gameObject;
        MeshFilter mf = go.GetComponent<MeshFilter>();
        Mesh m = mf.sharedMesh;
        V = m.vertices;
        N = m.normals;
        I = m.GetTriangles(0);

        for (int i = 0, count = V.Length; i < count; i++)
        {
            V[i] = go.transform.TransformPoint(V[i]) - shapePrefab.transform.position;
            // TransformVector applies scale too, so normals are not renormalised here.
            N[i] = go.transform.TransformVector(N[i]);

        }
    }
}

public class PathGeneratorBase : Geometry
{
    //
    // CONSTRUCTOR
    public PathGeneratorBase() : base()
    { }


    // PUBLIC
    public float tubeRadius = 0.2f;
    public int tubeSides = 8;
    public float tubeSegLen = 0.5f;
    public float Offset;
    public GameObject tubesLayout;
    public List<int> indiciRotaia = new List<int>(0x10000);
    public List<int> indiciSupporto = new List<int>(0x10000);
    /// <summary>
    /// Slot order matches the material order set in InitRender: slot 0 uses materialeRotaia and
    /// slot 1 uses materialeSupporto.
    /// </summary>
    public List<int>[] submeshes = new List<int>[2];
    public ShapeTile[] tiles; 
    public Material materialeRotaia;
    public Material materialeSupporto;

    [HideInInspector]
    public Vector3[] S = new Vector3[0x100];
    [HideInInspector]
    public int Sn = 0;
    [HideInInspector]
    public MeshRenderer meshRenderer = null;

    public GameObject target;

    // PRIVATE
    private MeshFilter meshFilter = null;

    //
    // SETUP METHODS
    void Start()
    {
        InitRender();
    }

    /// <summary>
    /// Reuses existing MeshFilter and MeshRenderer components or adds them. It runs from Start,
    /// Begin and End, and re-caches every tile each time.
    /// </summary>
    public virtual void InitRender()
    {
        target = gameObject;

        meshFilter = target.GetComponent<MeshFilter>();
        if (meshFilter == null)
            meshFilter = target.AddComponent<MeshFilter>();

        meshRenderer = target.GetComponent<MeshRenderer>();
        if (meshRenderer == null)
            meshRenderer = target.AddComponent<MeshRenderer>();

        Material[] mrm = new Material[] {
            materialeRotaia,
            materialeSupporto
        };
        meshRenderer.materials = mrm;

        // Cache shape tiles
        for (int i = 0; i < tiles.Length; i++)
        {
            tiles[i].PrepareCache();
        }
    }

    public virtual void Begin(Material mat = null)
    {
        Reset();
        submeshes[0] = indiciRotaia;
        submeshes[1] = indiciSupporto;

        Open(null, mat);
        InitRender();
        // Evenly spaced ring of tubeRadius in the XY plane; with 8 sides the step is π/4, i.e.
        // 45°.
        BuildSection(tubeRadius, 0.0f, (2.0f * Mathf.PI) / tubeSides, tubeSides);
    }

    public virtual void End()
    {
        if (meshFilter == null)
            InitRender();
        // Reuses the existing shared mesh when one is present, marked dynamic because Begin/End
        // rebuilds it.
        Mesh m = meshFilter.sharedMesh;
        if (m == null)
            m = new Mesh();
        m.MarkDynamic();
        meshFilter.sharedMesh = m;

        BuildMesh(ref m);
    }

    // 
    // RENDER
    public void BuildMesh(ref Mesh m)
    {
        // Clearing first drops the old triangles, so a smaller vertex count doesn't leave indices
        // pointing past the new vertex array.
        m.Clear();
        m.subMeshCount = 2;

        m.SetVertices(V);
        m.SetNormals(N);
        m.SetUVs(0, UV0);

        m.SetTriangles(submeshes[0], 0);
        m.SetTriangles(submeshes[1], 1);

        // Passing false keeps a CPU-side copy, so the mesh stays readable.
        m.UploadMeshData(false);
    }

    public void ClearMesh()
    {
        meshFilter.mesh = null;
    }

    //
    // BUILD METHODS
    //

    public void Reset()
    {
        indiciRotaia.Clear();
        indiciSupporto.Clear();
        V.Clear();
        N.Clear();
    }

    public void BuildSection(float sec_radius, float sec_angle_start, float sec_angle_step, int sec_sides_num)
    {
        Sn = 0;
        float angle = sec_angle_start;
        for (int j = 0; j < sec_sides_num; j++)
        {
            float cosangle = Mathf.Cos(angle);
            float sinangle = Mathf.Sin(angle);
            S[Sn++] = new Vector3((cosangle * sec_radius), (sinangle * sec_radius), 0.0f);
            angle += sec_angle_step;
        }
    }


    /// <summary>
    /// Empty hooks: the base class emits no geometry until a subclass overrides them.
    /// </summary>
    public virtual void BuildTiles(object cv, ShapeTile s, float cv_step, int submeshIndex) {}
    public virtual void BuildString(object cv, Vector3 offset_from_cv_dir, float cv_step, int submeshIndex) { }


    public void BuildTrack(object cv, float len)
    {

        if (tubesLayout != null)
        {
            int n = tubesLayout.transform.childCount;
            
            // Every child of tubesLayout except the last becomes a string in submesh 0; the last
            // child goes to submesh 1. Offsets are world-space vectors from the layout root to
            // each child.
            for (int i = 0; i < n-1; i++)
            {
                Transform position = tubesLayout.transform.GetChild(i);
                Vector3 offset_from_cv_dir = position.position - tubesLayout.transform.position;

                BuildString(cv, offset_from_cv_dir, tubeSegLen, 0);
            }

            Transform lastPosition = tubesLayout.transform.GetChild(n - 1);
            Vector3 lastOffset_from_cv_dir = lastPosition.position - tubesLayout.transform.position;
            BuildString(cv, lastOffset_from_cv_dir, tubeSegLen, 1);
            
        }

        if(tiles.Length>0)
        {
            // We need at least one tile
            BuildTiles(cv, tiles[0], tiles[0].step, 0);
            for (int i = 1; i < tiles.Length; i++)
            {
                BuildTiles(cv, tiles[i], tiles[i].step, 1);

            }
        }
    }
}
