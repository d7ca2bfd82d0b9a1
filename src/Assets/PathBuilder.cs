/*
 * Runs the interactive drawing of rail paths by delegating to a swappable builder behaviour that
 * owns the actual editing. StartDraw checks whether the pointer is near an end of an existing path
 * in PathsManager.instance. If so, it installs a post- or pre-append behaviour anchored at that
 * endpoint; otherwise it installs a new-path behaviour. Update forwards every frame to whichever
 * behaviour is current. StopDraw finishes it and rebuilds every path's bounding boxes. Behaviours
 * report results back through OnPathCreated and OnPathFail, which raise the PathCreated and
 * PathFail events.
 */
using System;
using System.Collections.Generic;
using Procedurals;
using UnityEngine;

namespace Rollercoaster
{
    public class DrawFailEventArgs : EventArgs
    {
        /// <summary>
        /// Reason the draw was rejected, handed to PathFail subscribers.
        /// </summary>
        public DrawFailEventArgs.FailType failType;
        public enum FailType : int
        {
            CAMBIO_DI_DIREZIONE,
            ANGOLO_TRA_BINARI,
            INTERSEZIONE_CON_ALTRE_CURVE,
            BINARIO_VERTICALE,
            SOTTOTERRA
        }

        public DrawFailEventArgs(DrawFailEventArgs.FailType Type)
            : base()
        {
            failType = Type;
        }
    }

    /// <summary>
    /// PathBuildEventArgs
    /// </summary>
    public class PathBuildEventArgs : System.EventArgs
    {
        public int pathID;
        public GameObject prefabPlaced;
        public bool reversed = false;
        public Vector3 startPoint;
        public Vector3 endPoint;

        /// <summary>
        /// Only the path id and the two endpoints are required; no prefab and no reversal are
        /// assumed unless given.
        /// </summary>
        public PathBuildEventArgs(int PathID, Vector3 StartPoint, Vector3 EndPoint, GameObject prefab = null, bool flip = false)
            : base()
        {
            pathID = PathID;
            prefabPlaced = prefab;
            reversed = flip;
            startPoint = StartPoint;
            endPoint = EndPoint;

        }
    }

    public class PathBuilder : MonoBehaviour
    {
        // Merge and snap global members
        public int GridDelta = 1;
        public float CurvesMergeSmoothing = 0.3f;
        public float MaxVerticalDegreeAngle = 75f;
        public float MinAngleBetweenCurves = 90f;
        public int Segments = 10;

        [Header("Drawing Settings")]
        public GameObject dotsContainer;
        public GameObject dotPrefab;

        [Header("Feedback Settings")]
        public Material feedbackMaterial;
        public Color joinColor;
        public Color invalidColor;

        [Header("Curve Render Settings")]
        public Material CurveMaterial;
        public PathGenerator TemporaryPathGenerator;

        [HideInInspector]
        public GridRender gridRender;

        /// <summary>
        /// Active drawing strategy, replaced on each StartDraw; Awake seeds it with a plain
        /// behaviour and an unlimited budget so Update, CurrentPath and TempPath have a target
        /// before any draw begins.
        /// </summary>
        private BuilderBehaviour currentBehaviour = null;

        public List<BezierRailPath> Paths
        {
            get { return PathsManager.instance.paths; }
        }

        public BezierRailPath CurrentPath
        {
            get { return currentBehaviour.currentPath; }
        }

        public BezierRailPath TempPath
        {
            get { return currentBehaviour.TempPath; }
        }


        public delegate void PathBuildEventHandler(object sender, PathBuildEventArgs e);
        public event PathBuildEventHandler PathCreated;

        public delegate void PathFailEventHandler(object sender, DrawFailEventArgs e);
        public event PathFailEventHandler PathFail;


        void Awake()
        {
            // Must run before the first Update, since Update dereferences currentBehaviour without
            // a null check.
            currentBehaviour = new BuilderBehaviour(this, float.MaxValue);
            gridRender = this.gameObject.GetComponent<GridRender>();
        }

        // Update is called once per frame
        void Update()
        {
            currentBehaviour.UpdateDraw();

        }



        public void StartDraw(Rect levelRect, float budget = float.MaxValue)
        {
            //Init
            Vector3 mousePos = INPUT.MousePosition();
            // Gives ScreenToWorldPoint a depth equal to the camera's distance from z = 0, e.g. a
            // camera at z = -10 projects at depth 10.
            mousePos.z = -Camera.main.transform.position.z;
            Vector3 worldPos = Camera.main.ScreenToWorldPoint(mousePos);


            // The append test runs first; if it takes over, no new-path behaviour is created.
            if (StartDrawAppend(worldPos, budget, levelRect)) return;       //Se il punto è attaccato ad un altra curva mi preparo a fare un append

            currentBehaviour = new NewPathBuilderBehaviour(this, budget);
            // levelRect is set before BeginDraw so the behaviour already has the level bounds when
            // drawing starts.
            currentBehaviour.levelRect = levelRect;
            currentBehaviour.BeginDraw();
        }



        /// <summary>
        /// Same flow as the mouse overload, but the caller supplies the world point, so no screen
        /// conversion happens.
        /// </summary>
        public void StartDraw(Vector3 worldPos, Rect levelRect, float budget = float.MaxValue)
        {
            if (StartDrawAppend(worldPos, budget, levelRect)) return;       //Se il punto è attaccato ad un altra curva mi preparo a fare un append

            currentBehaviour = new NewPathBuilderBehaviour(this, budget);
            currentBehaviour.levelRect = levelRect;
            currentBehaviour.BeginDraw(worldPos);
        }

        /// <summary>
        /// Se il punto è attaccato ad un altra curva mi preparo a fare un append
        /// </summary>
        /// <param name="worldPos"></param>
        /// <returns></returns>
        /// 
        public bool StartDrawAppend(Vector3 worldPos, float budget, Rect levelRect)
        {
            // Takes the first path in list order that matches; for each path its last point is
            // tested before its first. sqrMagnitude < 2 means a distance under about 1.41, e.g.
            // offset (1, 0.9) gives 1.81 and matches, while (1, 1) gives exactly 2 and does not.
            foreach (BezierRailPath path in PathsManager.instance.paths)
            {
                if ((path.LastPosition() - worldPos).sqrMagnitude < 2f)
                {
                    Debug.Log("POST APPEND");
                    currentBehaviour = new PostAppendBuilderBehaviour(this, path, budget);
                    currentBehaviour.levelRect = levelRect;
                    // Drawing starts from the path's exact endpoint rather than from worldPos, so
                    // the new piece joins without a gap.
                    currentBehaviour.BeginDraw(path.LastPosition());
                    return true;
                }
                else if ((path.FirstPosition() - worldPos).sqrMagnitude < 2f)
                {
                    Debug.Log("PRE APPEND");
                    currentBehaviour = new PreAppendBuilderBehaviour(this, path, budget);
                    currentBehaviour.levelRect = levelRect;
                    currentBehaviour.BeginDraw(path.FirstPosition());
                    return true;
                }
            }

            return false;
        }


        public void StopDraw(Vector3 worldPos)
        {
            currentBehaviour.EndDraw(worldPos);
            // Bounding boxes are rebuilt after the behaviour finishes, so they include whatever
            // the draw produced.
            PathsManager.instance.CreateAllBoundingBoxes();
        }



        public void StopDraw()
        {
            currentBehaviour.EndDraw();
            PathsManager.instance.CreateAllBoundingBoxes();
        }

        public bool isDrawLinked()
        {
            // True for any behaviour that is not a NewPathBuilderBehaviour, including the plain
            // one installed by Awake before any draw.
            return !(currentBehaviour is NewPathBuilderBehaviour);
        }

        public void CancelDraw()
        {
            currentBehaviour.CancelDraw();
        }

        /// <summary>
        /// Returns true if there is an intersection
        /// </summary>
        /// <param name="P"></param>
        /// <param name="esclude"></param>
        /// <returns></returns>
        /// 

        public bool CheckMergeIntersection(Vector3 P, ref MergeIntersection intersection, ref Vector3 intersectionPoint, BezierRailPath esclude = null)
        {
            bool intersectionResult = false;

            foreach (BezierRailPath path in PathsManager.instance.paths)
            {
                if (path == esclude) continue;
                if (path.FirstPosition() == P)
                {
                    intersectionResult = true;
                    intersection.type = MergeType.FIRSTPOINT;
                    intersection.mergeTo = path;
                    intersectionPoint = path.FirstPosition();
                    break;
                }

                if (path.LastPosition() == P)
                {
                    intersectionResult = true;
                    intersection.type = MergeType.LASTPOINT;
                    intersection.mergeTo = path;
                    intersectionPoint = path.LastPosition();
                    break;
                }
            }

            if (!intersectionResult)
            {
                intersection.type = MergeType.NONE;
                intersection.mergeTo = null;
            }

            return intersectionResult;
        }


        public void OnPathCreated(PathBuildEventArgs e)
        {
            // Skips raising when there are no subscribers.
            if (PathCreated != null)
                PathCreated(this, e);
        }

        public void OnPathFail(DrawFailEventArgs e)
        {
            if (PathFail != null)
                PathFail(this, e);
        }


        // -----------------------------
        // Other functions
        public Vector3 MouseToSnappedPosition(Camera camera)
        {
            Vector3 mousePos = INPUT.MousePosition();
            mousePos.z = -Camera.main.transform.position.z;
            Vector3 worldPos = camera.ScreenToWorldPoint(mousePos);

            // Rounds to the nearest multiple of GridDelta, with halves going up. With GridDelta 1,
            // 2.5 becomes floor(3) = 3 and -2.5 becomes floor(-2) = -2. With GridDelta 2, 2.9
            // gives floor(1.95) * 2 = 2. Only x and y are changed; z keeps the projected value.
            worldPos.x = Mathf.FloorToInt((worldPos.x + (0.5f * GridDelta)) / GridDelta) * GridDelta;
            worldPos.y = Mathf.FloorToInt((worldPos.y + (0.5f * GridDelta)) / GridDelta) * GridDelta;

            return worldPos;
        }

    }
}
