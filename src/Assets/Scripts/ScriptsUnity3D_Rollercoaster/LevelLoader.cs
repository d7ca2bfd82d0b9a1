using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Replays a level's recorded solution one step per frame, then builds the hint mesh. It disables
/// itself just before calling endGeneration.
/// </summary>
public class LevelLoader : MonoBehaviour
{

    //per ogni submesh oltre al material mi serve la lista degli indici
    class SubMeshInfo
    {
        /// <summary>
        /// Index of this material's submesh in hintMesh and its slot in the materials array. Ids
        /// follow insertion order, so the two path materials always get 0 and 1.
        /// </summary>
        public int id; //all'inizio cè un errore se metto all'inizio della tabella material solo quello del path per cui devo aggiungerli uno alla volta ed indicizzare in seguito con il loro associato ID
        public Material m;
        public List<int> indices = new List<int>();
    }

    public HintSystem hintSystem;
    public GameObject pathGenerators;

    //variabili di appoggio per creare Mesh dinamicamente
    Hashtable subMeshTable = new Hashtable();
    int currentId;
    Mesh hintMesh;

    public delegate void EndGenerationHint();

    Material[] materials;
    float progress;

    void Update()
    {
        // The bar only fills to three quarters here: progress 1.0 shows as 0.75.
        LoadingScreenController.UpdateProgressBar(progress * 0.75f);
    }

    IEnumerator CreateHint(Rollercoaster.Level level, EndGenerationHint endGeneration)
    {
        // Step 3 - ogni elemento e' stato aggiunto posiziono progress a 0.80f
        progress = 0.8f;
        // Each WaitForEndOfFrame lets the progress bar redraw before the next heavy step.
        yield return new WaitForEndOfFrame();

        //creo singola mesh per hint dove ogni submesh è un materiale usato dal gioco per path e elementi
        BuildHintMesh(level.prefabContainer);
        progress = 0.9f;
        yield return new WaitForEndOfFrame();


        //inizializza hint cambia stato e ended
        hintSystem.Init(hintMesh, materials);
        progress = 1.0f;
        yield return new WaitForEndOfFrame();

        //disable LevelLoader
        this.enabled = false;
        // Runs after enabled = false, so Update no longer pushes progress once the callback fires.
        endGeneration();
    }

    public void LoadLevel(Rollercoaster.Level level, Rollercoaster.PathBuilder pathBuilder, Rollercoaster.SpecialPiecePlacing piecePlacing, EndGenerationHint endGeneration)
    {
        // Update only runs while enabled, so the progress bar tracks loading from here on.
        this.enabled = true;
        StartCoroutine(LoadStepLevel(level, pathBuilder, piecePlacing, endGeneration));
    }

    // Step by step level loading (smooth process but longer to avoid frame drops)
    IEnumerator LoadStepLevel(Rollercoaster.Level level, Rollercoaster.PathBuilder pathBuilder, Rollercoaster.SpecialPiecePlacing piecePlacing, EndGenerationHint endGeneration)
    {
        // Step 1 inizio generazione di level con spike / special piece e veicolo
        progress = 0.1f;
        yield return new WaitForEndOfFrame();

        // Pause piece placing sfx
        AudioManager.PauseSfx(true);

        //simuliamo path tracciati
        Rollercoaster.LevelEditingSerialized.StepSolution[] solution = level.editingSerialized.solution;
        for (int i = 0; i < solution.Length; i++)
        {
            Rollercoaster.LevelEditingSerialized.StepSolution step = solution[i];
            // Called before each step is built, with the path ID stored in that step.
            Rollercoaster.PathsManager.instance.SetNextID(step.pathID);
            if (step.namePrefab == null || step.namePrefab.Length == 0)
            {
                //nessun special piece
                pathBuilder.StartDraw(step.startPosition, new Rect(-1000f, -1000f, 2000f, 2000f), float.MaxValue);
                pathBuilder.StopDraw(step.endPosition);
            }
            else
            {
                //è stato creato uno special piece
                Rollercoaster.SerializableSpecialPiece ssp = (Rollercoaster.SerializableSpecialPiece)Resources.Load("SpecialPieces/" + step.namePrefab, typeof(Rollercoaster.SerializableSpecialPiece));
                piecePlacing.AddPieceToLevel(ssp, step.startPosition, step.reverse, new Rect(-1000f, -1000f, 2000f, 2000f));
            }

            // incrementiamo progress con risoluzione percentuale = 0.7f su len - 1 step on level solution
            progress = 0.1f + (float)i / Mathf.Max(solution.Length - 1, 1) * 0.7f;
            yield return new WaitForEndOfFrame();
        }

        // Sfx stay paused for the whole replay and are resumed only once every step is placed.
        AudioManager.PauseSfx(false);

        //generiamo le mesh definitive di path
        Rollercoaster.PathsManager.instance.GenerateTrails();
        Rollercoaster.PathsManager.instance.UpdateCurrentID();

        yield return new WaitForEndOfFrame();

        //creo singola mesh per hint dove ogni submesh è un materiale usato dal gioco per path e elementi
        StartCoroutine(CreateHint(level, endGeneration));
    }

    void AddMaterial(Material m)
    {
        // Keyed by material name. Two materials with the same name share one submesh, and the
        // first Material instance added is kept.
        if (!subMeshTable.Contains(m.name))
        {
            SubMeshInfo sm = new SubMeshInfo();
            sm.m = m;
            sm.id = currentId++;
            subMeshTable.Add(m.name, sm);
        }
    }

    void AddIndice(Material m, int indice)
    {
        // Needs AddMaterial first for a material of the same name. Otherwise sm is null and Add
        // throws.
        SubMeshInfo sm = subMeshTable[m.name] as SubMeshInfo;
        sm.indices.Add(indice);
    }

    void AddMeshRenderer(Transform t, List<MeshRenderer> listMesh)
    {
        MeshRenderer mr = t.GetComponent<MeshRenderer>();
        if (mr != null)
        {
            listMesh.Add(mr);
        }

        foreach (Transform child in t)
        {
            AddMeshRenderer(child, listMesh);
        }
    }

    /// <summary>
    /// Crea Mesh per rappresentazione dei path nel device.
    /// </summary>
    /// <param name="container"></param>
    void BuildHintMesh(GameObject container)
    {
        hintMesh = new Mesh();
        currentId = 0;
        subMeshTable.Clear();
        int offsetIndice;

        List<Vector3> vert = new List<Vector3>();
        List<Vector2> uv = new List<Vector2>();

        //crea path mesh
        PathGenerator[] pathParts = pathGenerators.GetComponentsInChildren<PathGenerator>();
        // Every path part is indexed with the materials of the first part. This needs at least one
        // PathGenerator and at least two materials on it.
        MeshRenderer meshRendererPath = pathParts[0].GetComponent<MeshRenderer>();
        AddMaterial(meshRendererPath.materials[0]);
        AddMaterial(meshRendererPath.materials[1]);

        foreach (var pathPart in pathParts)
        {
            Mesh m = pathPart.GetComponent<MeshFilter>().sharedMesh;
            if (m != null)
            {
                // Vertices of each mesh are appended, so its indices shift by the count already
                // stored. If the first mesh has 100 vertices, index 0 of the second becomes 100.
                offsetIndice = vert.Count;

                Vector3[] vertices = m.vertices;
                Vector2[] uvmap = m.uv;
                for (int i = 0; i < vertices.Length; i++)
                {
                    vert.Add(vertices[i]);
                    // Needs uv to be as long as vertices for every mesh.
                    uv.Add(uvmap[i]);
                }

                for (int subIdx = 0; subIdx < m.subMeshCount; subIdx++)
                {
                    int[] indices = m.GetTriangles(subIdx);
                    for (int i = 0; i < indices.Length; i += 3)
                    {
                        AddIndice(meshRendererPath.materials[subIdx], indices[i + 0] + offsetIndice);
                        AddIndice(meshRendererPath.materials[subIdx], indices[i + 1] + offsetIndice);
                        AddIndice(meshRendererPath.materials[subIdx], indices[i + 2] + offsetIndice);
                    }
                }
            }
        }

        //crea mesh per special piece
        List<MeshRenderer> listMeshRendere = new List<MeshRenderer>();
        AddMeshRenderer(container.transform, listMeshRendere);

        foreach (var mr in listMeshRendere)
        {
            offsetIndice = vert.Count;
            AddMaterial(mr.material);

            // Special-piece vertices are moved into world space. Path vertices are copied as they
            // are.
            Matrix4x4 localToWorld = mr.gameObject.transform.localToWorldMatrix;
            Mesh m = mr.gameObject.GetComponent<MeshFilter>().sharedMesh;



            Vector3[] vertices = m.vertices;
            Vector2[] uvmap = m.uv;
            for (int i = 0; i < vertices.Length; i++)
            {
                vert.Add(localToWorld.MultiplyPoint3x4(vertices[i]));
                uv.Add(uvmap[i]);
            }

            // Only submesh 0 of each special piece is used, all with mr.material.
            int[] indices = m.GetTriangles(0);
            for (int i = 0; i < indices.Length; i += 3)
            {
                AddIndice(mr.material, indices[i + 0] + offsetIndice);
                AddIndice(mr.material, indices[i + 1] + offsetIndice);
                AddIndice(mr.material, indices[i + 2] + offsetIndice);
            }
        }

        //assigned vertices and uv
        hintMesh.SetVertices(vert);
        hintMesh.SetUVs(0, uv);

        // Has to be set before SetTriangles is called with ids up to Count - 1.
        hintMesh.subMeshCount = subMeshTable.Count;

        materials = new Material[subMeshTable.Count];

        //quì creo la mesh che darò in pasto ad hintSystem...
        foreach (DictionaryEntry entry in subMeshTable)
        {
            SubMeshInfo sm = entry.Value as SubMeshInfo;
            // The slot comes from sm.id, so Hashtable enumeration order does not matter.
            materials[sm.id] = sm.m;
            hintMesh.SetTriangles(sm.indices.ToArray(), sm.id);
        }

        hintMesh.RecalculateNormals();
        // false keeps the CPU-side copy of the mesh readable after upload.
        hintMesh.UploadMeshData(false);
    }

}
