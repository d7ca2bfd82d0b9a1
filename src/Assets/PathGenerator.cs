/*
 * Turns a BezierRailPath into mesh data by stepping the curve parameter u from 0 to 1 and
 * appending vertices, normals, UVs and indices to the V, N, UV0 and submeshes buffers. BuildTiles
 * stamps copies of a ShapeTile at roughly even distances along the path, while BuildString sweeps
 * the cross-section S into a closed tube. Both orient each sample with a look rotation built from
 * the chord to the previous sample and the interpolated direction _dir. Both append to the buffers
 * without clearing them, so new indices are offset by the vertex count at the time of the call.
 */
using Procedurals;
using Rollercoaster;
using UnityEngine;

public class PathGenerator : PathGeneratorBase
{
    //
    // CONSTRUCTOR
    public PathGenerator() : base()
    { }
    //-------------------------------------------------------------------------
    // OVERRIDES
    public void Add(BezierRailPath cv)
    {
        // Passes the whole path and its length to the base BuildTrack.
        BuildTrack(cv, cv.Length());
    }

    public override void BuildTiles(object _cv, ShapeTile s, float cv_step, int submeshIndex)
    {
        
        bool addTriangles = true;

        // A zero step would add nothing to u, so the sampling loop could never reach 1.
        if(cv_step == 0) { return; }

        BezierRailPath cv = _cv as BezierRailPath;
        if (cv == null)  { return; }
        
        Vector3 last_point =  cv.InterpolatePositions(0);
        Vector3 next_point;
        
        // Spazio tra una tile e l'altra
        float u_delta;
        Matrix4x4 m;

        Vector3 point = Vector3.zero;
        Vector3 _dir = Vector3.zero;
        Vector4 point_up_t = Vector4.zero;
        Vector3 forward_norm = new Vector3();
        cv.Interpolate(0, ref last_point, ref _dir, ref point_up_t);

        float old_u = 0;
        float u = 0;

        while(u < 1)
        {
            // Up to 100 sub-steps approximate one cv_step of arc length per tile, each adding
            // cv_step*0.01 divided by tangent length times segment count; for example cv_step 2,
            // tangent length 4 and 5 segments give 0.02/20 = 0.001 in u.
            for(int k = 0; k < 100; k++)
            {
                next_point = cv.InterpolateTangent(u); //Forward = interpolateTangent
                u_delta = next_point.magnitude;
                u_delta *= cv.NumSegments();
                u += (cv_step * 0.01f) / (u_delta);
                if(u >= 1)
                {
                    u = 1;
                    break;
                }
            }

            cv.Interpolate(u, ref point, ref _dir, ref point_up_t);
            // Tiny parameter changes keep the previous forward direction, so the chord is not
            // normalised from a near-zero vector.
            if(Mathf.Abs(u - old_u) > 0.0001f)
            {
                forward_norm = (point - last_point).normalized;
            }

            // A zero chord cannot build a LookRotation, so the tile is skipped without updating
            // last_point, old_u or the alternation.
            if(forward_norm == Vector3.zero)
            {
                continue;
            }
            
            // Tile indices are local to the shape, so they are shifted by the vertex count held
            // before this tile is added.
            int point_vCount = V.Count;
            int points_vLen = s.V.Length;
            Vector3 p = cv.InterpolatePositions(cv.GetPointForwardFrom(u, Offset, 30));

            m = Matrix4x4.TRS(p, Quaternion.LookRotation(forward_norm, _dir.normalized), Vector3.one);

            // Submesh 0 receives every tile; other submeshes receive every other tile, because
            // addTriangles flips on each placed or skipped sample.
            if (submeshIndex == 0)
                addTriangles = true;

            if (addTriangles)
            {
                for (int v = 0; v < points_vLen; v++)
                {
                    V.Add(m.MultiplyPoint(s.V[v]));
                    N.Add(m.MultiplyVector(s.N[v]));
                    // The U coordinate is the previous parameter value and V is fixed at 0.
                    UV0.Add(new Vector2(old_u, (0)));
                }
                for (int f = 0, fLen = s.I.Length; f < fLen; f++)
                {
                    submeshes[submeshIndex].Add(s.I[f] + point_vCount);
                }
            }


            addTriangles = !addTriangles;

            last_point = point;
            old_u = u;
        }
    }


    public override void BuildString(object _cv, Vector3 offset_from_cv_dir, float cv_step, int submeshIndex)
    {

        if (cv_step == 0) { return; }

        BezierRailPath cv = _cv as BezierRailPath;
        if (cv == null) { return; }

        Vector3 lastP = cv.InterpolatePositions(0);
        Vector3 nextP;
        Vector3 currentP = Vector3.zero;

        // Spazio tra una tile e l'altra
        float u_delta;
        Matrix4x4 m;
        // j counts emitted rings, Sn1 starts as the cross-section size and old_Vn marks the first
        // vertex of this tube.
        int j = 0, Sn1 = Sn, old_Vn = V.Count;
        
        Vector3 _dir = Vector3.zero;

        Vector4 point_up_t = Vector4.zero;
        Vector3 forward_norm = new Vector3();

        cv.Interpolate(0, ref lastP, ref _dir, ref point_up_t);

        float old_u = 0;
        float u = 0;

        while(u < 1)
        {
            // Depending on the w component filled in by Interpolate, u advances by arc length as
            // in BuildTiles or by a fixed 0.5/(NumSegments+1), which is 0.125 for 3 segments.
            if (point_up_t.w > 10001)
            {
                for(int i = 0; i < 100; i++)
                {
                    nextP = cv.InterpolateTangent(u);
                    u_delta = nextP.magnitude;
                    u_delta *= cv.NumSegments();
                    u += (cv_step * 0.01f) / (u_delta);
                    if(u >= 1)
                    {
                        u = 1;
                        break;
                    }
                }
            }
            else
            {
                u += 0.5f / (cv.NumSegments() + 1);
            }

            if(u > 1)
            {
                u = 1;
            }

            cv.Interpolate(u, ref currentP, ref _dir, ref point_up_t);

            if (Mathf.Abs(u-old_u) > 0.0001f)
                forward_norm = (currentP - lastP).normalized;

            if(forward_norm == Vector3.zero)
            {
                continue;
            }



            
            // Each ring is placed at the previous sample lastP, facing along the chord to the
            // current one; the ring at the final point is added after the loop.
            m = Matrix4x4.TRS(lastP, Quaternion.LookRotation(forward_norm, _dir.normalized), Vector3.one);

            for (int k = 0; k < Sn1; k++)
            {
                V.Add(m.MultiplyPoint(S[k] + offset_from_cv_dir));
                N.Add(m.MultiplyVector(S[k].normalized));
                UV0.Add(new Vector2(old_u, (k * 0.25f)));
            }

            // Return to initial point
            V.Add(m.MultiplyPoint(S[0] + offset_from_cv_dir));
            N.Add(m.MultiplyVector(S[0].normalized));
            // The duplicated first vertex carries V = 1 so the texture wraps across its own seam
            // vertex.
            UV0.Add(new Vector2(old_u, 1));


            lastP = currentP;
            old_u = u;

            j++;
        }


        // Adds the closing ring at the last sampled point, reusing the final forward direction.
        if (forward_norm != Vector3.zero)
        {
            m = Matrix4x4.TRS(lastP, Quaternion.LookRotation(forward_norm, _dir.normalized), Vector3.one);

            for (int k = 0; k < Sn1; k++)
            {
                V.Add(m.MultiplyPoint(S[k] + offset_from_cv_dir));
                N.Add(m.MultiplyVector(S[k].normalized));
                UV0.Add(new Vector2(old_u, (k * 0.25f)));
            }

            // Return to initial point
            V.Add(m.MultiplyPoint(S[0] + offset_from_cv_dir));
            N.Add(m.MultiplyVector(S[0].normalized));
            UV0.Add(new Vector2(old_u, 1));
        }

        j++;
        // Each ring holds Sn+1 vertices once the duplicated seam vertex is counted.
        Sn1++;


        // Consecutive rings are joined by strips of two triangles per quad; with Sn 4 each ring
        // has 5 vertices, so each strip adds 4 quads plus the wrap quad, 30 indices.
        for (int b = 0; b < j - 1; b++)
        {
            int n1 = old_Vn;
            int n2 = old_Vn + Sn1;


            for (int i = 0; i < Sn1 - 1; i++)
            {
                submeshes[submeshIndex].Add(n1 + i);
                submeshes[submeshIndex].Add(n1 + i + 1);
                submeshes[submeshIndex].Add(n2 + i);
                submeshes[submeshIndex].Add(n1 + i + 1);
                submeshes[submeshIndex].Add(n2 + i + 1);
                submeshes[submeshIndex].Add(n2 + i);
            }

            // The wrap quad joins the seam vertex back to vertex 0 of both rings.
            int fin = Sn1 - 1;

            submeshes[submeshIndex].Add(n1 + fin);
            submeshes[submeshIndex].Add(n1 + 0);
            submeshes[submeshIndex].Add(n2 + fin);
            submeshes[submeshIndex].Add(n1 + 0);
            submeshes[submeshIndex].Add(n2 + 0);
            submeshes[submeshIndex].Add(n2 + fin);

            // Shifts to the next pair of rings.
            old_Vn += Sn1;
        }
    }
}
