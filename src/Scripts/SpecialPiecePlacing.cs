/*
 * Places a prefab special piece as a new rail path, either dragged by the pointer or set down at
 * once. AddPieceToLevel copies the piece's points to a grid-snapped spot, mirroring them in x when
 * reversed. It then registers the path with PathsManager and the generator and creates its box,
 * any prefab instance and an outline. While isPlacing is set, Update moves all of these with the
 * snapped cursor and UpdateFeedback highlights possible joins. On release, CheckIntersection asks
 * CanPlace, then either rejects the piece with a fail event or merges its ends into the paths they
 * touch and raises a created event.
 */
using UnityEngine;
using System.Collections.Generic;
namespace Rollercoaster
{
    public class SpecialPiecePlacing : MonoBehaviour
    {//lo script per il posizionamento delle pezzi speciali
        /// <summary>
        /// Draws the outline of the piece being placed; its target transform moves with the cursor
        /// and is reset to the origin when placement ends.
        /// </summary>
        public PathGenerator feedbackGenerator;
        public Material feedbackMaterial;
        /// <summary>
        /// When set, spawned prefabs are parented under it, named after the piece and mirrored if
        /// reversed.
        /// </summary>
        [HideInInspector]
        public GameObject prefabContainer;
        /// <summary>
        /// When false, a rejected placement stays in the level; the fail event is raised either
        /// way.
        /// </summary>
        [HideInInspector]
        public bool enabledDestroyWrongPosition = true;
        /// <summary>
        /// Shifts the piece so that its snapped bounding-box center lands on the cursor's grid
        /// point.
        /// </summary>
        [HideInInspector]
        public bool enabledDeltaCenter;
        /// <summary>
        /// Places the piece relative to its first point instead of its own origin.
        /// </summary>
        [HideInInspector]
        public bool enabledOffsetFirstPoint;
        private bool isPlacing;
        private bool isReversed;
        private PathBuilder pathBuilder;
        private BezierRailPath currentPath;
        private GameObject currentPathGO;
        private OBB currentOBB;
        private int currentID;
        /// <summary>
        /// Last snapped cursor position the piece was moved to; movement deltas are measured from
        /// it.
        /// </summary>
        private Vector3 lastPosition;
        private Rect levelRect;
        /// <summary>
        /// Set by UpdateFeedback while an end is near a join; it holds the piece still against
        /// small cursor moves.
        /// </summary>
        private bool magnet;
        /// <summary>
        /// Grid-snapped offset added to every cursor position; it is cleared on each
        /// AddPieceToLevel.
        /// </summary>
        private Vector3 offsetDragPosition = Vector3.zero;
        void Awake()
        {
            this.pathBuilder = this.GetComponent<PathBuilder>();
        }
        // Update is called once per frame
        void Update()
        {
            // Runs every frame even when nothing is being placed. UpdateFeedback then re-applies
            // the highlights, so a join highlight lasts only while the join holds.
            PathsManager.instance.Generator.ResetTrailColors();//pulisco la trail prima di inserire una nuova curva

            if (isPlacing)
            {
                Vector3 worldMousePosition = MouseToGrid();
                if (worldMousePosition != lastPosition)
                {//TROVO DELTA POSIZIONE DEL MOUSE
                    Vector3 mouseDelta = worldMousePosition - lastPosition;//calcolo delta con l'ultima posizione del mouse

                    // lastPosition is not advanced while the magnet holds, so cursor motion
                    // accumulates. With a grid of 1, moving 3 cells leaves the piece where it is;
                    // reaching 5 cells moves it the full 5 and releases the magnet.
                    if (magnet)
                    {
                        if (mouseDelta.magnitude < 5)
                        {
                            mouseDelta = Vector3.zero;
                        }
                        else
                        {
                            worldMousePosition = MouseToGrid();
                            mouseDelta = worldMousePosition - lastPosition;
                            magnet = false;
                            lastPosition = worldMousePosition;
                        }
                    }
                    else
                    {//nessun magnete
                        lastPosition = worldMousePosition;
                    }

                    //muovo il pezzo attaccato al mouse
                    currentPath.Translate(mouseDelta);
                    if (currentPathGO != null) currentPathGO.transform.position += mouseDelta;
                    // The box must follow the path, because CanPlace tests its corners.
                    currentOBB.Translate(mouseDelta);

                    // Moving the outline's transform avoids rebuilding its mesh; the accumulated
                    // offset is undone on release.
                    feedbackGenerator.target.transform.Translate(mouseDelta);
                }
                UpdateFeedback();

                // isPlacing is cleared before CheckIntersection. BeginLightening pairs with the
                // BeginDarkening in AddPieceToLevel.
                if (INPUT.GetTouchUp())
                {//ALLA PRESSIONE, CONCLUDO IL PIAZZAMENTO
                    feedbackGenerator.ClearMesh();

                    isPlacing = false;
                    CheckIntersection();
                    pathBuilder.gridRender.BeginLightening();
                    feedbackGenerator.target.transform.position = Vector3.zero;
                }
            }
        }
        /// <summary>
        /// Tests both ends for a nearby join and shows the result. A rejected spot marks the middle
        /// of the outline with invalidColor and drops the magnet. An accepted join marks the
        /// outline near the matching end (0.1 for the first end, 0.9 for the last) and lights the
        /// touched end of the target path on both of its clone's materials.
        /// </summary>
        private void UpdateFeedback()
        {
            feedbackMaterial.SetFloat("_Radius1", 0f);
            feedbackMaterial.SetFloat("_Radius2", 0f);
            feedbackMaterial.SetFloat("_Radius3", 0f);

            Vector3 v1 = new Vector3();
            MergeIntersection merge1 = new MergeIntersection();
            // CheckMergeIntersection reports whether this end meets another path and, through
            // merge, which path and which of its ends.
            bool joined1 = pathBuilder.CheckMergeIntersection(currentPath.FirstPosition(0), ref merge1, ref v1, this.currentPath);

            Vector3 v2 = new Vector3();
            MergeIntersection merge2 = new MergeIntersection();
            bool joined2 = pathBuilder.CheckMergeIntersection(currentPath.LastPosition(0), ref merge2, ref v2, this.currentPath);

            magnet = joined1 || joined2;//magnete se sto per unirmi a qualcosa

            //CONTROLLO POSIZIONE CON IL CURRENT PATH
            if (!CanPlace(merge1, merge2, joined1, joined2))
            {
                feedbackMaterial.SetFloat("_Radius1", 1f);
                feedbackMaterial.SetFloat("_PosizionePunto1", 0.5f);
                feedbackMaterial.SetColor("_ColorePunto1", pathBuilder.invalidColor);
                magnet = false;
            }
            else
            {
                if (joined1)
                {//viene joinata con first point

                    this.pathBuilder.feedbackMaterial.SetFloat("_Radius2", 50f);
                    this.pathBuilder.feedbackMaterial.SetColor("_ColorePunto2", this.pathBuilder.joinColor);
                    this.pathBuilder.feedbackMaterial.SetFloat("_PosizionePunto2", 0.1f);

                    BezierRailPath targetPath = merge1.mergeTo;

                    // Throws if the target path has no clone in the generator map.
                    Material mat = PathsManager.instance.Generator.generators[targetPath].meshRenderer.materials[0];
                    Material mat2 = PathsManager.instance.Generator.generators[targetPath].meshRenderer.materials[1];

                    // FIRSTPOINT lights highlight slot 1 of the target and any other type lights
                    // slot 2; ResetTrailColors clears both on the next frame.
                    if (merge1.type == MergeType.FIRSTPOINT)
                    {
                        mat.SetColor("_ColorePunto1", this.pathBuilder.joinColor);
                        mat2.SetColor("_ColorePunto1", this.pathBuilder.joinColor);
                        mat.SetFloat("_Radius1", 5f);
                        mat2.SetFloat("_Radius1", 5f);
                    }
                    else
                    {
                        mat.SetColor("_ColorePunto2", this.pathBuilder.joinColor);
                        mat2.SetColor("_ColorePunto2", this.pathBuilder.joinColor);
                        mat.SetFloat("_Radius2", 5f);
                        mat2.SetFloat("_Radius2", 5f);
                    }
                }

                if (joined2)
                {//viene joinata con lastpoint

                    this.pathBuilder.feedbackMaterial.SetFloat("_Radius3", 50);
                    this.pathBuilder.feedbackMaterial.SetColor("_ColorePunto3", this.pathBuilder.joinColor);
                    this.pathBuilder.feedbackMaterial.SetFloat("_PosizionePunto3", 0.9f);

                    BezierRailPath targetPath = merge2.mergeTo;

                    Material mat = PathsManager.instance.Generator.generators[targetPath].meshRenderer.materials[0];
                    Material mat2 = PathsManager.instance.Generator.generators[targetPath].meshRenderer.materials[1];

                    if (merge2.type == MergeType.FIRSTPOINT)
                    {
                        mat.SetColor("_ColorePunto1", this.pathBuilder.joinColor);
                        mat2.SetColor("_ColorePunto1", this.pathBuilder.joinColor);
                        mat.SetFloat("_Radius1", 5f);
                        mat2.SetFloat("_Radius1", 5f);
                    }
                    else
                    {
                        mat.SetColor("_ColorePunto2", this.pathBuilder.joinColor);
                        mat2.SetColor("_ColorePunto2", this.pathBuilder.joinColor);
                        mat.SetFloat("_Radius2", 5f);
                        mat2.SetFloat("_Radius2", 5f);
                    }
                }
            }
        }
        /// <summary>
        /// Removes the piece from the manager, its clone and its prefab, then rebuilds every
        /// bounding box.
        /// </summary>
        public void DestroyCurrentPiece()
        {
            feedbackGenerator.ClearMesh();
            PathsManager.instance.paths.Remove(currentPath);
            PathsManager.instance.Generator.RemovePath(currentPath);
            if (currentPathGO != null) Destroy(currentPathGO);

            PathsManager.instance.CreateAllBoundingBoxes();
        }
        public void CreateFeedback()
        {
            this.UpdateFeedback();
        }
        public void ClearFeedback()
        {
            this.feedbackGenerator.ClearMesh();
        }
        /// <summary>
        /// Finalises a placement. The endpoints are recorded before any merge, because currentPath
        /// may be swapped for the path it joined, and these pre-merge endpoints go into the
        /// creation event.
        /// </summary>
        private void CheckIntersection()
        {//conclude pezzo azionando il magnete se ce n'è bisogno
            Vector3 firstPos = currentPath.FirstPosition(0);
            Vector3 lastPos = currentPath.LastPosition(0);

            Vector3 v1 = new Vector3();
            MergeIntersection merge1 = new MergeIntersection();
            bool joined1 = pathBuilder.CheckMergeIntersection(currentPath.FirstPosition(0), ref merge1, ref v1, this.currentPath);

            Vector3 v2 = new Vector3();
            MergeIntersection merge2 = new MergeIntersection();
            bool joined2 = pathBuilder.CheckMergeIntersection(currentPath.LastPosition(0), ref merge2, ref v2, this.currentPath);

            //CONTROLLO POSIZIONE CON IL CURRENT PATH
            if (!CanPlace(merge1, merge2, joined1, joined2))
            {
                // The fail event below is raised whether or not the piece is removed.
                if (enabledDestroyWrongPosition)
                {
                    PathsManager.instance.paths.Remove(currentPath);
                    PathsManager.instance.Generator.RemovePath(currentPath);
                    if (currentPathGO != null) Destroy(currentPathGO);

                    PathsManager.instance.CreateAllBoundingBoxes();
                }

                DrawFailEventArgs args = new DrawFailEventArgs(DrawFailEventArgs.FailType.INTERSEZIONE_CON_ALTRE_CURVE);
                this.pathBuilder.OnPathFail(args);

                return;
            }

            // Join at the first end. A path meeting at its own first point is pulled in front of
            // this one and dropped. A path meeting at its last point absorbs this one and becomes
            // currentPath, so the last-end join below applies to the merged path.
            if (joined1)
            {//magnete se aggancio un path al firstpoint

                float curveSmoothing = this.pathBuilder.CurvesMergeSmoothing;
                BezierRailPath opPath = merge1.mergeTo;

                switch (merge1.type)
                {
                    case MergeType.FIRSTPOINT:

                        currentPath.PreAppend(opPath, curveSmoothing);

                        this.pathBuilder.Paths.Remove(opPath);
                        PathsManager.instance.Generator.RemovePath(opPath);

                        break;
                    case MergeType.LASTPOINT:

                        opPath.Append(currentPath, curveSmoothing, false);

                        this.pathBuilder.Paths.Remove(currentPath);
                        PathsManager.instance.Generator.RemovePath(currentPath);

                        currentPath = opPath;

                        break;
                }
            }
            // Join at the last end. The joined path is appended and dropped, or, when it meets at
            // its own last point, it absorbs this path with Append's flag set to true.
            if (joined2)
            {//magnete se aggancio un path al lastpoint

                float curveSmoothing = this.pathBuilder.CurvesMergeSmoothing;
                BezierRailPath opPath = merge2.mergeTo;

                switch (merge2.type)
                {
                    case MergeType.FIRSTPOINT:

                        currentPath.Append(opPath, curveSmoothing, false);
                        this.pathBuilder.Paths.Remove(opPath);
                        PathsManager.instance.Generator.RemovePath(opPath);


                        break;
                    case MergeType.LASTPOINT:

                        opPath.Append(currentPath, curveSmoothing, true);

                        this.pathBuilder.Paths.Remove(currentPath);
                        PathsManager.instance.Generator.RemovePath(currentPath);

                        currentPath = opPath;

                        break;
                }
            }

            // While being dragged the piece used one box; once placed, it is bounded per segment.
            currentPath.boundsType = BoundsType.AllSegments;
            PathsManager.instance.CreateAllBoundingBoxes();



            this.pathBuilder.OnPathCreated(new PathBuildEventArgs(currentID, firstPos, lastPos, currentPathGO, isReversed));
        }
        /// <summary>
        /// Undoes an unfinished placement; passing false skips the bounding-box rebuild and leaves
        /// it to the caller.
        /// </summary>
        public void CancelPlacement(bool recreateAllBoundingBoxes = true)
        {
            isPlacing = false;
            feedbackGenerator.ClearMesh();
            PathsManager.instance.paths.Remove(currentPath);
            PathsManager.instance.Generator.RemovePath(currentPath);
            if (currentPathGO != null) Destroy(currentPathGO);

            if (recreateAllBoundingBoxes) PathsManager.instance.CreateAllBoundingBoxes();
            pathBuilder.gridRender.BeginLightening();
            feedbackGenerator.target.transform.position = Vector3.zero;
        }
        /// <summary>
        /// Depth is set to the camera's distance from z = 0, which ScreenToWorldPoint takes as the
        /// distance from the camera. Both axes then round to the nearest multiple of GridDelta,
        /// with halves rounding upward: with a grid of 2, an x of 3.2 becomes 4 and 2.9 becomes 2.
        /// </summary>
        private Vector3 MouseToGrid()
        {
            Vector3 mousePosition = INPUT.MousePosition();
            mousePosition.z = -Camera.main.transform.position.z;

            Vector3 worldMousePosition = Camera.main.ScreenToWorldPoint(mousePosition);

            int gridDelta = this.pathBuilder.GridDelta;

            worldMousePosition.x = Mathf.FloorToInt((worldMousePosition.x + 0.5f * gridDelta) / gridDelta) * gridDelta;
            worldMousePosition.y = Mathf.FloorToInt((worldMousePosition.y + 0.5f * gridDelta) / gridDelta) * gridDelta;

            // The offset is already snapped by SetOffsetDrag, so the sum stays on the grid.
            return worldMousePosition + offsetDragPosition;
        }
        /// <summary>
        /// Snapped the same way and flattened to z 0. AddPieceToLevel clears it, so it has to be
        /// set after that call.
        /// </summary>
        public void SetOffsetDrag(Vector3 offset)
        {
            int gridDelta = this.pathBuilder.GridDelta;
            offset.x = Mathf.FloorToInt((offset.x + 0.5f * gridDelta) / gridDelta) * gridDelta;
            offset.y = Mathf.FloorToInt((offset.y + 0.5f * gridDelta) / gridDelta) * gridDelta;
            offset.z = 0;
            offsetDragPosition = offset;
        }
        /// <summary>
        /// Both short overloads start an interactive drag by setting isPlacing and placing the
        /// piece at the snapped cursor.
        /// </summary>
        public void AddPieceToLevel(SerializableSpecialPiece piece, Rect LevelRect)
        {
            this.isPlacing = true;
            this.AddPieceToLevel(piece, MouseToGrid(), false, LevelRect);
        }
        public void AddPieceToLevel(SerializableSpecialPiece piece, bool reversed, Rect LevelRect)
        {
            this.isPlacing = true;
            this.AddPieceToLevel(piece, MouseToGrid(), reversed, LevelRect);
        }
        /// <summary>
        /// Builds a new path from the piece's points at the snapped position and registers it with
        /// PathsManager and the generator. It then boxes the path, spawns its prefab if there is
        /// one and draws the outline. When isPlacing is false the piece is finalised at once;
        /// otherwise Update moves it until release.
        /// </summary>
        public void AddPieceToLevel(SerializableSpecialPiece piece, Vector3 position, bool reversed, Rect LevelRect)
        {
            offsetDragPosition = Vector3.zero;
            this.pathBuilder.gridRender.BeginDarkening();

            this.isReversed = reversed;
            this.levelRect = LevelRect;

            BezierRailPath givenPath = piece.path;
            currentPath = new BezierRailPath();
            currentPath.boundsType = BoundsType.SingleBox;

            position.z = 0;
            Vector3 normalizedPosition = position;
            int gridDelta = this.pathBuilder.GridDelta;
            normalizedPosition.x = Mathf.FloorToInt((normalizedPosition.x + 0.5f * gridDelta) / gridDelta) * gridDelta;
            normalizedPosition.y = Mathf.FloorToInt((normalizedPosition.y + 0.5f * gridDelta) / gridDelta) * gridDelta;
            lastPosition = normalizedPosition;
            Vector3 offsetFromFirstPoint = enabledOffsetFirstPoint ? givenPath.GetPosition(0) : Vector3.zero;
            // Example: a point (3,1,0) whose first point is (1,0,0), with the offset on and the
            // piece reversed, becomes (-2,1,0); placed at (10,5,0), it lands at (8,6,0).
            for (int i = 0; i < givenPath.Count(); i++)
            {
                // Reversal mirrors both positions and normals across the vertical axis.
                float xValue = reversed ? -1 : 1;

                Vector3 pos = givenPath.GetPosition(i) - offsetFromFirstPoint;
                pos.x *= xValue;

                Vector3 normal = givenPath.GetNormal(i);
                normal.x *= xValue;

                Vector3 realPos = normalizedPosition + pos;

                currentPath.Add(realPos, normal, givenPath.GetData(i));//aggiungo curva tenendo in considerazione la tiratura dal GRID RENDER 0,5 a 0,5
            }

            currentID = PathsManager.instance.IncrementIndex();
            // IDs other than 0 and 1 are shifted by 10000, so 5 becomes 10005.
            if (currentID != 0 && currentID != 1) currentID += 10000;
            currentPath.SetID(currentID);

            //aggiungo paths
            PathsManager.instance.AddPath(currentPath);
            // Generator.AddPath gives the path its own rendered clone.
            PathsManager.instance.Generator.AddPath(currentPath);

            currentOBB = PathsManager.instance.CreateSingleBoundingBox(currentPath);

            Vector3 deltaCenterVector = Vector3.zero;
            if (enabledDeltaCenter)
            {
                // Example: a cursor at (10,5) and a snapped center at (12,6) shift the piece by
                // (-2,-1).
                Vector3 center = currentOBB.center;
                center.x = Mathf.FloorToInt((center.x + 0.5f * gridDelta) / gridDelta) * gridDelta;
                center.y = Mathf.FloorToInt((center.y + 0.5f * gridDelta) / gridDelta) * gridDelta;

                deltaCenterVector = normalizedPosition - center;//calcolo quanto spostare il pezzo per adattarlo al centro del grid
                currentPath.Translate(deltaCenterVector);
                currentOBB.Translate(deltaCenterVector);
            }

            currentPathGO = null;
            if (piece.ObjectToInstantiate != null)
            {
                if (reversed)
                {//DEL GRID SALVO IL CENTRO EFFETTIVO DELL'IMMAGINE PER OFFSETTARE IL CENTRO AL CLICK DEL MOUSE
                    // Negating x keeps the prefab origin in the path's frame. Path points then sit
                    // at the origin plus their given x, or minus it when reversed, which matches
                    // the x-mirroring FlipAllChild applies.
                    offsetFromFirstPoint.x *= -1;
                }
                currentPathGO = Instantiate(piece.ObjectToInstantiate, normalizedPosition + deltaCenterVector - offsetFromFirstPoint, Quaternion.identity);
            }
            // Mirroring and re-parenting happen only when a container is set.
            if (prefabContainer != null && currentPathGO != null)
            {//se è immagine di calibrazione, setto prefabcontainer
                if (reversed) FlipAllChild(currentPathGO.transform);
                currentPathGO.transform.parent = prefabContainer.transform;
                currentPathGO.name = piece.name;
            }

            // The outline is built once here in world coordinates; later moves shift only its
            // target transform.
            feedbackGenerator.Begin(null);
            feedbackGenerator.Add(currentPath);
            feedbackGenerator.End();

            if (!isPlacing)
            {//se l'oggetto è stato aggiunto al draw level chiamo checkintersection che normalizza l'oggetto e conclude la transazione, in caso contrario la chiamerò appena concluderò l'oggetto posizionandolo
                CheckIntersection();
                this.pathBuilder.gridRender.BeginLightening();
            }
        }
        /// <summary>
        /// Mirrors descendants across their parent's local x. Untagged objects with children are
        /// descended into without being changed themselves. Leaves and objects tagged ToFlip get
        /// their x position and x scale negated and their z rotation reversed, for example 30
        /// degrees to -30; a tagged object's children are not visited.
        /// </summary>
        private void FlipAllChild(Transform p)
        {
            foreach (Transform c in p)
            {
                if (c.childCount > 0 && c.gameObject.tag != "ToFlip")
                {
                    FlipAllChild(c);
                }
                else
                {
                    c.localPosition = new Vector3(c.localPosition.x * -1, c.localPosition.y, c.localPosition.z);
                    c.localScale = new Vector3(c.localScale.x * -1, c.localScale.y, c.localScale.z);
                    Vector3 rot = c.localRotation.eulerAngles;

                    rot.z *= -1;
                    c.localRotation = Quaternion.Euler(rot);
                }
            }
        }
        /// <summary>
        /// Placement fails when any box corner leaves levelRect, when a joined end meets at an
        /// angle below MinAngleBetweenCurves, or when both end directions point the same way in x.
        /// Otherwise the box is tested by CheckObbAgainstBounds, which also receives the ids of the
        /// touched end bounds (or -1), and a hit rejects the placement.
        /// </summary>
        private bool CanPlace(MergeIntersection mergeIntersectionFirst, MergeIntersection mergeIntersectionLast, bool joinedFirst, bool joinedLast)
        {
            for (int i = 0; i < 4; i++)
            {//WORLD
                if (currentOBB.worldPoints[i].y < levelRect.yMin || currentOBB.worldPoints[i].y > levelRect.yMax || currentOBB.worldPoints[i].x > levelRect.xMax || currentOBB.worldPoints[i].x < levelRect.xMin) return false;//FUORI LIVELLO
            }

            OBB firstBound;
            OBB lastBound;

            int firstID = -1;
            int lastID = -1;



            if (joinedFirst)
            {//CHECK ANGOLO FIRST POINT
                // Directions run from each end point toward FirstPosition(3) or LastPosition(3).
                // Opposite directions give 180 degrees and pass, while parallel ones give 0 and
                // fail. The x test also rejects pairs such as (1,0) and (0.5,0.87), which are 60
                // degrees apart, because both head right.
                if (mergeIntersectionFirst.type == MergeType.FIRSTPOINT)
                {
                    Vector3 dir1 = (currentPath.FirstPosition(3) - currentPath.FirstPosition(0)).normalized;
                    Vector3 dir2 = (mergeIntersectionFirst.mergeTo.FirstPosition(3) - mergeIntersectionFirst.mergeTo.FirstPosition(0)).normalized;
                    float angleToFirst = Mathf.Acos(Vector3.Dot(dir1, dir2));

                    if (angleToFirst * Mathf.Rad2Deg < pathBuilder.MinAngleBetweenCurves) return false;//angolo troppo acuto
                    if (dir1.x * dir2.x > 0) return false;

                    // Id of the touched end's bound on the target, handed to the overlap test.
                    firstBound = PathsManager.instance.GetPathFirstBound(mergeIntersectionFirst.mergeTo);
                    firstID = PathsManager.instance.boundsCollection[firstBound].id;
                }
                else
                {
                    Vector3 dir1 = (currentPath.FirstPosition(3) - currentPath.FirstPosition(0)).normalized;
                    Vector3 dir2 = (mergeIntersectionFirst.mergeTo.LastPosition(3) - mergeIntersectionFirst.mergeTo.LastPosition(0)).normalized;
                    float angleToFirst = Mathf.Acos(Vector3.Dot(dir1, dir2));

                    if (angleToFirst * Mathf.Rad2Deg < pathBuilder.MinAngleBetweenCurves) return false;//angolo troppo acuto
                    if (dir1.x * dir2.x > 0) return false;

                    firstBound = PathsManager.instance.GetPathLastBound(mergeIntersectionFirst.mergeTo);
                    firstID = PathsManager.instance.boundsCollection[firstBound].id;
                }
            }

            // Applies the same angle and direction checks to the last end.
            if (joinedLast)
            {//CHECK ANGOLO LAST POINT
                if (mergeIntersectionLast.type == MergeType.FIRSTPOINT)
                {
                    Vector3 dir1 = (currentPath.LastPosition(3) - currentPath.LastPosition(0)).normalized;
                    Vector3 dir2 = (mergeIntersectionLast.mergeTo.FirstPosition(3) - mergeIntersectionLast.mergeTo.FirstPosition(0)).normalized;
                    float angleToLast = Mathf.Acos(Vector3.Dot(dir1, dir2));

                    if (angleToLast * Mathf.Rad2Deg < pathBuilder.MinAngleBetweenCurves) return false;//angolo troppo acuto
                    if (dir1.x * dir2.x > 0) return false;

                    lastBound = PathsManager.instance.GetPathFirstBound(mergeIntersectionLast.mergeTo);
                    lastID = PathsManager.instance.boundsCollection[lastBound].id;
                }
                else
                {
                    Vector3 dir1 = (currentPath.LastPosition(3) - currentPath.LastPosition(0)).normalized;
                    Vector3 dir2 = (mergeIntersectionLast.mergeTo.LastPosition(3) - mergeIntersectionLast.mergeTo.LastPosition(0)).normalized;
                    float angleToLast = Mathf.Acos(Vector3.Dot(dir1, dir2));

                    if (angleToLast * Mathf.Rad2Deg < pathBuilder.MinAngleBetweenCurves) return false;//angolo troppo acuto
                    if (dir1.x * dir2.x > 0) return false;

                    lastBound = PathsManager.instance.GetPathLastBound(mergeIntersectionLast.mergeTo);
                    lastID = PathsManager.instance.boundsCollection[lastBound].id;
                }
            }



            // A true result means an overlap, so it is inverted.
            bool result = PathsManager.instance.CheckObbAgainstBounds(currentOBB, firstID, lastID, true);
            return !result;
        }
        public bool IsPlacing()
        {
            return isPlacing;
        }
    }
}
