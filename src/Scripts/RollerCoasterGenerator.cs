/*
 * Builds roller-coaster track meshes and the scaffold of pillars and bars beneath them. The
 * binaries object carries a template PathGenerator: Add feeds it directly, while AddPath clones it
 * once per BezierRailPath into generators, which RemovePath, RebuildPath, ClearPaths and
 * ResetTrailColors then work on. The scaffold is a single mesh held in pillars_geom. Begin opens
 * it, GenerateStructure appends pillars and bars column by column along X by casting rays up
 * through the tracks known to PathsManager, and End closes it, so those three must run in that
 * order.
 */
using UnityEngine;
using System.Collections.Generic;
using Rollercoaster;

public class RollerCoasterGenerator : MonoBehaviour
{
    public GameObject binaries;
    public Material binaries_material;

    public GameObject pillars;
    public Material pillars_material;

    /// <summary>
    /// Template generator, taken from this object in Awake, or else from binaries on the first
    /// Begin or AddPath.
    /// </summary>
    private PathGenerator binaries_path;
    private Procedurals.Geometry pillars_geom;

    /// <summary>
    /// Holds one rendered clone per path, keyed by the path instance. AddPath rejects a key that is
    /// already present. RemovePath, RebuildPath and SpecialPiecePlacing.UpdateFeedback look clones
    /// up here.
    /// </summary>
    public System.Collections.Generic.Dictionary<BezierRailPath, PathGenerator> generators = new System.Collections.Generic.Dictionary<BezierRailPath, PathGenerator>();

    /// <summary>
    /// X range swept by GenerateStructure; scene_min is snapped to the pillar grid first.
    /// </summary>
    public int scene_min = -50;
    public int scene_max = 50;

    /// <summary>
    /// Spacing between pillar columns along X; zero makes GenerateStructure return at once.
    /// </summary>
    [Header("Parametri procedurali")]
    public float pillars_distance = 1.0f;

    public float ground_y = -5.0f;

    /// <summary>
    /// Vertical step between successive bar levels on a column, and the rise or drop of each
    /// diagonal brace.
    /// </summary>
    public float AltezzaSupporto = 5f;

    /// <summary>
    /// Z clearance: each pair of posts stands half this distance beyond the outermost track
    /// crossings.
    /// </summary>
    public float distanza_pali_profondità = 2.0f;

    public float spessore_barra = 0.07f;

    public float alezza_prima_barra_dal_terreno = 2.0f;

    public float base_pezzo1_alezza = 0.15f;
    public float base_pezzo1_diametro = 0.35f;

    public float base_pezzo2_altezza = 1.0f;
    public float base_pezzo2_diametro = 0.20f;

    public float palo_pezzo1_altezza = 11.0f;
    public float palo_pezzo1_diametro = 0.15f;

    public float palo_pezzo2_diametro = 0.1f;

    void Awake()
    {
        binaries_path = GetComponent<PathGenerator>();
    }

    /// <summary>
    /// Must run before GenerateStructure, which draws through pillars_geom. A Geometry component is
    /// added to pillars if it has none, and Open starts a fresh mesh with pillars_material.
    /// </summary>
    public void Begin()
    {
        if (binaries_path == null)
        {
            binaries_path = binaries.GetComponent<PathGenerator>();
        }
        if (pillars_geom == null)
        {
            pillars_geom = pillars.GetComponent<Procedurals.Geometry>();
            if (pillars_geom == null) pillars_geom = pillars.AddComponent<Procedurals.Geometry>();
        }

        pillars_geom.Open(pillars, pillars_material);
    }

    /// <summary>
    /// Feeds a path straight into the template generator rather than into a per-path clone.
    /// </summary>
    public void Add(BezierRailPath cv)
    {
        binaries_path.Add(cv);
    }

    /// <summary>
    /// Clones the template's GameObject, parents the clone under this object and initialises its
    /// renderer. It throws if the same path instance was already added, so a path never gets more
    /// than one clone.
    /// </summary>
    public void AddPath(BezierRailPath cv)
    {
        if (binaries_path == null)
        {
            binaries_path = binaries.GetComponent<PathGenerator>();
        }
        if (generators.ContainsKey(cv)) throw new System.Exception("Path già aggiunto");

        GameObject go = GameObject.Instantiate(binaries_path.gameObject);
        PathGenerator generator = go.GetComponent<PathGenerator>();

        generators.Add(cv, generator);

        go.transform.SetParent(this.gameObject.transform);

        generator.InitRender();
    }

    /// <summary>
    /// Removes every clone; the template itself is left in place.
    /// </summary>
    public void ClearPaths()
    {
        foreach (PathGenerator gen in generators.Values) Destroy(gen.gameObject);
        generators.Clear();
    }

    public void RemovePath(BezierRailPath cv)
    {
        if (!generators.ContainsKey(cv)) throw new System.Exception("impossibile eliminare path");
        GameObject go = generators[cv].gameObject;

        generators.Remove(cv);
        GameObject.Destroy(go);
    }

    /// <summary>
    /// Regenerates the clone's mesh from the path's current points, for example after the path has
    /// been translated or appended to. It throws for a path that was never registered.
    /// </summary>
    public void RebuildPath(BezierRailPath cv)
    {
        if (!generators.ContainsKey(cv)) throw new System.Exception("path non trovato");
        PathGenerator gen = generators[cv];

        gen.Begin(null);
        gen.Add(cv);
        gen.End();
    }

    /// <summary>
    /// Undoes endpoint highlights: UpdateFeedback sets _Radius1 or _Radius2 to 5 on a clone's first
    /// two materials, and this zeroes both on every clone. Each clone's renderer needs at least two
    /// materials.
    /// </summary>
    public void ResetTrailColors()
    {
        foreach (PathGenerator gen in generators.Values)
        {
            Material mat = gen.meshRenderer.materials[0];
            Material mat2 = gen.meshRenderer.materials[1];

            mat.SetFloat("_Radius1", 0);
            mat2.SetFloat("_Radius1", 0);
            mat.SetFloat("_Radius2", 0);
            mat2.SetFloat("_Radius2", 0);
        }
    }

    /// <summary>
    /// Walks columns along X, one every pillars_distance. For each column, a ray from ground_y
    /// straight up collects every track crossing. Two posts rise past the highest crossing, and
    /// bars and braces are stacked between them and linked back to the previous column. Between
    /// columns it carries zCentroPrecedentePalo (the far post's z) and maxAltezzaCurva (the
    /// previous top bar height, or float.MinValue when that column had no track).
    /// </summary>
    public void GenerateStructure()
    {
        // A zero step would never advance x.
        if (pillars_distance == 0) return;

        // The first column sits one step past the snapped start, and the last is the first x not
        // below scene_max. With the defaults and a step of 1, columns run from -49 to 50, 100 in
        // all.
        float x = Snap(scene_min);
        float maxAltezzaCurva = float.MinValue;

        float zCentroPrecedentePalo = 0;

        // Flips on each column, so the first upward brace is drawn on every other column.
        bool supportoCurvaPari = false;
        bool disegnaSupportoCurva;

        while (x < scene_max)
        {
            x += pillars_distance;

            supportoCurvaPari = !supportoCurvaPari;
            disegnaSupportoCurva = supportoCurvaPari;

            Ray ray = new Ray(new Vector3(x, ground_y, 0), Vector3.up);

            List<Vector3> intersections;
            List<Vector3> normals;

            PathsManager.instance.GetAllIntersectionsWithRay(ray, out intersections, out normals);

            if (intersections.Count == 0)
            {
                // Resetting makes every v.y < maxAltezzaCurva test fail in the next column, so
                // nothing links back across a column without track.
                maxAltezzaCurva = float.MinValue;
                continue;//non ci sono intersezioni, non inizio nulla
            }
            float maxHeight = float.MinValue;
            float maxDepth = float.MinValue;
            float minDepth = float.MaxValue;
            Vector3 maxNormal = Vector3.zero;

            // Finds the topmost crossing together with its normal, and the z extent of all
            // crossings.
            for (int i = 0; i < intersections.Count; i++)
            {
                Vector3 inter = intersections[i];

                if (inter.y > maxHeight)
                {
                    maxHeight = inter.y;
                    maxNormal = normals[i];
                }
                if (inter.z > maxDepth) maxDepth = inter.z;
                if (inter.z < minDepth) minDepth = inter.z;
            }

            // Steeper track lowers the top bar further below it. A normal.y of 1 gives about 0.49,
            // a normal.y of 0.25 gives about 1.94, and anything steeper is clamped at 2.
            float newDifference = Mathf.Min(0.487f / (maxNormal.y + 0.001f), 2.0f);//se c'è un picco, allungo l'altezza del pilone

            float yLine = maxHeight - newDifference;

            Vector3 v = new Vector3(x, yLine + 0.1f, 0f);

            // Posts stand outside all crossings in z: crossings spanning z 0 to 0 with a spacing
            // of 2 put posts at -1 and 1. v.z is left at the far post, which the bars below start
            // from.
            v.z = minDepth - distanza_pali_profondità * .5f;
            CreatePillar(v);
            v.z = maxDepth + distanza_pali_profondità * .5f;
            CreatePillar(v);

            // Signed yaw toward the previous column's far post: a z offset of 1 with a step of 1
            // gives 45 degrees, and no offset gives 0.
            float delta_zPalo = zCentroPrecedentePalo - v.z;
            float angleFromPrecedentePiger = Mathf.Atan2(Mathf.Abs(delta_zPalo), pillars_distance);
            angleFromPrecedentePiger = (180f / Mathf.PI) * angleFromPrecedentePiger * Mathf.Sign(delta_zPalo);

            //altezza barra principale
            v.y = yLine;
            // Cone grows along local +Y, as the upward stacking in CreatePillar shows. Rotating
            // -90 degrees about X turns it to -Z, so a bar as long as the span plus the spacing
            // runs from the far post exactly to the near one.
            pillars_geom.space.SetTRS(v, Quaternion.AngleAxis(-90f, Vector3.right), Vector3.one);
            pillars_geom.Cone((maxDepth - minDepth + distanza_pali_profondità), spessore_barra, spessore_barra, 6, 1);

            //altezza barra secondaria
            v.y = ground_y + alezza_prima_barra_dal_terreno;
            pillars_geom.space.SetTRS(v, Quaternion.AngleAxis(-90f, Vector3.right), Vector3.one);
            pillars_geom.Cone((maxDepth - minDepth + distanza_pali_profondità), spessore_barra, spessore_barra, 6, 1);

            // Horizontal link to the previous column at this height. The 90-degree roll turns it
            // to face -X, and the signed yaw makes it reach that column's z. It is drawn only
            // while the previous column's top bar is above this height.
            float diagonalZLength = Mathf.Sqrt(pillars_distance * pillars_distance + delta_zPalo * delta_zPalo);
            if (v.y < maxAltezzaCurva)
            {
                pillars_geom.space.SetTRS(v, Quaternion.AngleAxis(angleFromPrecedentePiger, Vector3.up) * Quaternion.AngleAxis(90f, Vector3.forward), Vector3.one);
                pillars_geom.Cone(diagonalZLength, spessore_barra, spessore_barra, 6, 1);
            }
            // Frame for a brace rising AltezzaSupporto toward the previous column. The brace
            // direction becomes the local Y axis, along which Cone builds, and cross products make
            // the other two axes perpendicular to it.
            Vector3 directionSupp = new Vector3(-pillars_distance, AltezzaSupporto, zCentroPrecedentePalo - v.z).normalized;
            Vector3 sideDirection = Vector3.Cross(directionSupp, Vector3.forward).normalized;
            Vector3 upDirection = Vector3.Cross(sideDirection, directionSupp);

            // A matrix is composed of the three axis (normalized) and the position
            Matrix4x4 m = new Matrix4x4();
            m.SetColumn(0, new Vector4(sideDirection.x, sideDirection.y, sideDirection.z, 0));
            m.SetColumn(1, new Vector4(directionSupp.x, directionSupp.y, directionSupp.z, 0));
            m.SetColumn(2, new Vector4(upDirection.x, upDirection.y, upDirection.z, 0));
            m.SetColumn(3, new Vector4(v.x, v.y, v.z, 1));

            // Exact length of that brace: a step of 1, an AltezzaSupporto of 5 and no z offset
            // give sqrt(26), about 5.10.
            float diagonaleLungezza = Mathf.Sqrt(pillars_distance * pillars_distance + AltezzaSupporto * AltezzaSupporto + delta_zPalo * delta_zPalo);

            //Disegno supporto sopra (fermandomi se arrivo alla linea)
            if (disegnaSupportoCurva && v.y + AltezzaSupporto < maxAltezzaCurva)
            {
                // Drawn only on alternating columns, and only if the brace's top stays under the
                // previous column's top bar.
                pillars_geom.space = m;
                pillars_geom.Cone(diagonaleLungezza, spessore_barra, spessore_barra, 6, 1);
            }
            // From here, levels rise by AltezzaSupporto while below yLine. With the defaults the
            // lower bar is at -3, so the levels are 2, 7, 12 and onward.
            v.y += AltezzaSupporto;

            int ciclini = 0;
            // The cap of 15 passes bounds the loop even when AltezzaSupporto does not raise v.y;
            // skipped levels count toward it.
            while (v.y < yLine && ciclini < 15)
            {
                ciclini++;
                // Alternates so that up and down braces appear on every other level.
                disegnaSupportoCurva = !disegnaSupportoCurva;

                //barra diagonale
                if (v.y < maxAltezzaCurva)
                {
                    pillars_geom.space.SetTRS(v, Quaternion.AngleAxis(angleFromPrecedentePiger, Vector3.up) * Quaternion.AngleAxis(90f, Vector3.forward), Vector3.one);
                    pillars_geom.Cone(diagonalZLength, spessore_barra, spessore_barra, 6, 1);
                }

                if (disegnaSupportoCurva)
                {
                    if (v.y + AltezzaSupporto < maxAltezzaCurva)
                    {//supporto
                        directionSupp = new Vector3(-pillars_distance, AltezzaSupporto, zCentroPrecedentePalo - v.z).normalized;
                        m[0, 0] = directionSupp.y;
                        m.SetColumn(1, new Vector4(directionSupp.x, directionSupp.y, directionSupp.z, 0));
                        m.SetColumn(3, new Vector4(v.x, v.y, v.z, 1));
                        pillars_geom.space = m;
                        pillars_geom.Cone(diagonaleLungezza, spessore_barra, spessore_barra, 6, 1);
                    }
                    // This brace slopes down by AltezzaSupporto toward the previous column instead
                    // of up.
                    if (v.y - AltezzaSupporto < maxAltezzaCurva)
                    {//supporto 2
                        directionSupp = new Vector3(-pillars_distance, -AltezzaSupporto, zCentroPrecedentePalo - v.z).normalized;
                        m[0, 0] = directionSupp.y;
                        m.SetColumn(1, new Vector4(directionSupp.x, directionSupp.y, directionSupp.z, 0));
                        m.SetColumn(3, new Vector4(v.x, v.y, v.z, 1));
                        pillars_geom.space = m;
                        pillars_geom.Cone(diagonaleLungezza, spessore_barra, spessore_barra, 6, 1);
                    }
                }

                bool hoToccatoDellaCose = false;

                // A level within 2 units vertically of any crossing gets no crossbar, so bars do
                // not cut through the track. v.y is already raised before the continue, so the
                // increment at the bottom is not applied twice.
                for (int i = 0; i < intersections.Count; i++)
                {
                    if (Mathf.Abs(v.y - intersections[i].y) < 2f)
                    {//incontrato una curva, mi sposto
                        v.y += AltezzaSupporto;
                        hoToccatoDellaCose = true;
                        break;
                    }
                }
                if (hoToccatoDellaCose) continue;//incontrato una curva, mi sposto

                //barra principale
                pillars_geom.space.SetTRS(v, Quaternion.AngleAxis(-90f, Vector3.right), Vector3.one);
                pillars_geom.Cone((maxDepth - minDepth + distanza_pali_profondità), spessore_barra, spessore_barra, 6, 1);

                v.y += AltezzaSupporto;
            }

            // Hands the far post's z and this column's top bar height to the next column.
            zCentroPrecedentePalo = v.z;
            maxAltezzaCurva = yLine;
        }
    }

    /// <summary>
    /// Stacks a post from ground_y up to endPoint.y: a cap, a base, a first shaft at most
    /// palo_pezzo1_altezza tall, and a thinner second shaft for any remainder. With the defaults
    /// and an endPoint.y of 10, the shafts start at -3.85; the first is 11 tall and reaches 7.15,
    /// and the second is 2.85 tall and reaches 10.
    /// </summary>
    private void CreatePillar(Vector3 endPoint)
    {
        Vector3 v = endPoint;

        v.y = ground_y;
        pillars_geom.space.SetTRS(v, Quaternion.identity, Vector3.one);
        pillars_geom.Cone(base_pezzo1_alezza, base_pezzo1_diametro, base_pezzo1_diametro, 6, 1);//base a tappo

        v.y += base_pezzo1_alezza;
        pillars_geom.space.SetTRS(v, Quaternion.identity, Vector3.one);
        pillars_geom.Cone(base_pezzo2_altezza, base_pezzo2_diametro, base_pezzo2_diametro, 6, 1);//palo base

        v.y += base_pezzo2_altezza;

        float y_differenceTotal = endPoint.y - v.y;
        float y_difference2 = y_differenceTotal - palo_pezzo1_altezza;
        y_differenceTotal = Mathf.Min(y_differenceTotal, palo_pezzo1_altezza);//se sono circa alla fine, non oltrepassare per non uccedere la linea seguente

        pillars_geom.space.SetTRS(v, Quaternion.identity, Vector3.one);
        pillars_geom.Cone(y_differenceTotal, palo_pezzo1_diametro, palo_pezzo1_diametro, 6, 1);//palo 1

        if (y_difference2 > 0)
        {
            v.y += palo_pezzo1_altezza;
            y_differenceTotal = endPoint.y - v.y;

            pillars_geom.space.SetTRS(v, Quaternion.identity, Vector3.one);
            pillars_geom.Cone(y_differenceTotal, palo_pezzo2_diametro, palo_pezzo2_diametro, 6, 1);//palo 2
        }
    }

    /// <summary>
    /// Rounds to the nearest multiple of pillars_distance, with halves rounding upward: a step of 2
    /// maps 3 to 4 and -49 to -48.
    /// </summary>
    private float Snap(float pos)
    {
        return Mathf.FloorToInt((pos + 0.5f * pillars_distance) / pillars_distance) * pillars_distance;
    }

    /// <summary>
    /// Finishes the scaffold mesh opened by Begin.
    /// </summary>
    public void End()
    {
        pillars_geom.Close(null, pillars_material, true, false);
    }
}
