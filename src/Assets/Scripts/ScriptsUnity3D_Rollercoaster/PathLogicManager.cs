/*
 * Keeps a record of each rail segment the player places while editing. It charges the level budget
 * for each one, refunds it on removal, and supports selecting, deleting, undoing, flipping and
 * moving pieces. Two inputs feed it: the path builder's PathCreated event and the static
 * RCElementBehaviourCreated hook. A behaviour created for a special piece is held in
 * lastBehaviourCreated and attached to the next recorded path; a path with no behaviour is a basic
 * rail priced by its length. Nothing is recorded until StartEditing is called. Vehicle speed
 * events are routed to the behaviour of the sub-path being ridden and raise the static lose and
 * too-fast delegates.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Rollercoaster
{
    public class PathLogicManager
    {
        /// <summary>
        /// One placed segment: its sub-path id and the endpoints A and B taken from the build
        /// event, plus its cost. Special pieces also carry their behaviour, prefab, orientation and
        /// world bounds, which are used for picking.
        /// </summary>
        public class PathInfo
        {
            /// <summary>
            /// Stays null for a basic rail; it is set only when a special piece behaviour was
            /// created before the path event.
            /// </summary>
            public RCElementBehaviour behaviour = null;
            public GameObject prefab = null;

            public bool reversed = false;

            /// <summary>
            /// First point of the sub-path, filled by UpdateWorldBounds; Flip uses its horizontal
            /// distance from the bounds centre to compute the flip shift.
            /// </summary>
            public Vector3 point0;
            public Bounds worldBounds;


            /// <summary>
            /// Charged through SpendBudget when the piece is recorded and refunded by
            /// DeletePathInfo.
            /// </summary>
            public int cost;

            /// <summary>
            /// Lookup key for every search in this class; it stays -1 until PathCreated copies the
            /// event's pathID.
            /// </summary>
            public int subPathID = -1;

            public Vector3 A;
            public Vector3 B;

            /// <summary>
            /// Builds an axis-aligned box around every point of the sub-path. It is seeded with z
            /// from -1 to 1, so the box always has depth and a pointer projected at z 0 can fall
            /// inside it. Only special pieces call this; basic rails keep the default zero-size
            /// Bounds.
            /// </summary>
            public void UpdateWorldBounds()
            {
                BezierRailPath sub = PathsManager.instance.GetSubPath(subPathID);
                point0 = sub.GetPosition(0);

                Vector3 min = point0;
                min.z = -1f;

                Vector3 max = point0;
                max.z = 1f;


                // Starts at 1 because point0 already seeds min and max.
                for (int i = 1; i < sub.Count(); ++i)
                {
                    Vector3 pos = sub.GetPosition(i);
                    min = Vector3.Min(min, pos);
                    max = Vector3.Max(max, pos);
                }

                // Flat pieces get extra height so they stay pickable: a run with y from 2 to 2.3
                // becomes 1.5 to 2.8.
                if (max.y - min.y < 1f)
                {
                    min.y -= 0.5f;
                    max.y += 0.5f;
                }

                worldBounds.SetMinMax(min, max);
            }

            /// <summary>
            /// Returns the smallest squared distance from p to A, to B or to the bounds centre.
            /// Squared values are enough because only the ordering matters: with A (0,0), B (4,0),
            /// centre (2,1) and p (3,0), a=9, b=1, c=2, so the result is 1.
            /// </summary>
            public float DistanceForSelect(Vector3 p)
            {
                float a = (A - p).sqrMagnitude;
                float b = (B - p).sqrMagnitude;
                float c = (worldBounds.center - p).sqrMagnitude;
                float pre = (a < b ? a : b);
                return (pre < c ? pre : c);
            }

            /// <summary>
            /// Snaps r to whichever endpoint is nearer; a tie returns B. RecalculateBezier uses
            /// this to reattach a cut path to the removed piece's end.
            /// </summary>
            public Vector3 GridPoint(Vector3 r)
            {
                float aR = (r - A).sqrMagnitude;
                float bR = (r - B).sqrMagnitude;
                if (aR < bR)
                    return A;
                else
                    return B;
            }
        }

        private Level currentLevel;

        private VehicleController vehicleController;
        /// <summary>
        /// Set by CreateBehaviour and consumed, then cleared, by the next PathCreated, which pairs
        /// a special piece with the path it produced.
        /// </summary>
        private RCElementBehaviour lastBehaviourCreated;

        /// <summary>
        /// Kept in placement order, so Undo removes the last element.
        /// </summary>
        private List<PathInfo> pathsPlaced = new List<PathInfo>();

        private bool startEditing = false;

        /// <summary>
        /// The static hook is assigned with = rather than +=, so the most recently constructed
        /// manager receives every behaviour creation.
        /// </summary>
        public PathLogicManager(VehicleController vehicle, Level level, PathBuilder pathBuilder)
        {
            vehicleController = vehicle;
            currentLevel = level;


            vehicleController.SpeedIsTooLow += SpeedTooLow;
            vehicleController.SpeedIsTooHigh += SpeedTooHigh;
            vehicleController.GoingBackward += GoingBackward;
            pathBuilder.PathCreated += PathCreated;

            RCElementBehaviour.RCElementBehaviourCreated = CreateBehaviour;

        }

        //delegate che passa vero solo per special piece
        public delegate void RCRailPieceBuiltDelegate(bool special_piece);
        /// <summary>
        /// Invoked after each recorded piece, with true only for special pieces.
        /// </summary>
        public static RCRailPieceBuiltDelegate RCRailPieceBuilt = null;


        /// <summary>
        /// Forgets the records and stops recording until StartEditing is called again; the budget
        /// and scene objects are left as they are.
        /// </summary>
        public void Reset()
        {
            pathsPlaced.Clear();
            lastBehaviourCreated = null;
            startEditing = false;
        }

        public void StartEditing()
        {
            startEditing = true;
        }


        /// <summary>
        /// Ignored until StartEditing is called. Trails are regenerated before the record is built.
        /// </summary>
        void PathCreated(object sender, PathBuildEventArgs e)
        {
            if (startEditing)
            {
                PathsManager.instance.GenerateTrails();

                PathInfo info = new PathInfo();

                info.behaviour = lastBehaviourCreated;
                info.subPathID = e.pathID;

                info.A = e.startPoint;
                info.B = e.endPoint;

                // Defaults to true; only the basic-rail branch sets it to false.
                bool special_piece = true;

                if (lastBehaviourCreated != null)
                {
                    info.prefab = e.prefabPlaced;
                    info.reversed = e.reversed;

                    info.cost = lastBehaviourCreated.cost;

                    // For a special piece, the behaviour caps the speed on the new bezier and then
                    // the pick bounds are computed.
                    lastBehaviourCreated.ApplyLimitSpeedToBezier(e.pathID);
                    info.UpdateWorldBounds();

                    if (StateGame.instance)
                        WrapperSpil.TrackEventSpecialPiece(lastBehaviourCreated.pieceName, StateGame.instance.levelName);
                }
                else
                {
                    Vector3 first = PathsManager.instance.GetFirstPointSubPath(e.pathID);
                    Vector3 last = PathsManager.instance.GetLastPointSubPath(e.pathID);

                    // Straight-line length between the first and last points times costBasicRail,
                    // rounded up: 3.25 units at 10 per unit is 32.5, which becomes 33.
                    info.cost = Mathf.CeilToInt((last - first).magnitude * currentLevel.costBasicRail);
                    special_piece = false;
                }


                pathsPlaced.Add(info);

                // Cost is passed as a positive value here; DeletePathInfo passes the negated cost
                // to refund it.
                currentLevel.SpendBudget(info.cost);

                if (RCRailPieceBuilt != null)
                    RCRailPieceBuilt.Invoke(special_piece);

                // Clearing both fields means the next path counts as a basic rail unless a new
                // behaviour arrives. It also makes IsFlipCommand return false, because a
                // successful placement ends the pending flip restore.
                lastBehaviourCreated = null;
                restoreFlippedSpecialPiece = null;
            }

        }


        void CreateBehaviour(RCElementBehaviour behaviour)
        {
            if (startEditing)
            {
                lastBehaviourCreated = behaviour;
            }
        }

        /// <summary>
        /// Returns the behaviour of the first record matching the id, or null for basic rails and
        /// unknown ids.
        /// </summary>
        RCElementBehaviour GetBehavioutByPathId(int subPathID)
        {

            foreach (PathInfo info in pathsPlaced)
            {
                if (info.subPathID == subPathID)
                    return info.behaviour;
            }
            return null;

        }

        public PathInfo GetPiece(int subPathID)
        {

            foreach (PathInfo info in pathsPlaced)
            {
                if (info.subPathID == subPathID)
                    return info;
            }
            return null;

        }

        /// <summary>
        /// pathID indexes PathsManager.paths, while subPathID finds the record. Returns the removed
        /// record, or null when no record matches, in which case nothing is changed.
        /// </summary>
        public PathInfo DeletePiece(int pathID, int subPathID)
        {
            foreach (PathInfo info in pathsPlaced)
            {
                if (info.subPathID == subPathID)
                {
                    DeletePathInfo(pathID, info);
                    return info;
                }
            }

            return null;
        }

        /// <summary>
        /// Order of steps: reshape the geometry, refund the cost, drop the record, destroy the
        /// special piece's parent object, then rebuild the trails.
        /// </summary>
        void DeletePathInfo(int pathID, PathInfo info)
        {
            DeletePath(pathID, info);

            currentLevel.SpendBudget(-info.cost);
            pathsPlaced.Remove(info);

            if (info.behaviour != null)
                UnityEngine.Object.Destroy(info.behaviour.transform.parent.gameObject);

            PathsManager.instance.GenerateTrails();
        }




        /// <summary>
        /// pathStart is read before the deletion so that RecalculateBezier can tell which end of
        /// the path survived.
        /// </summary>
        void DeletePath(int pathID, PathInfo info)
        {
            BezierRailPath prev = PathsManager.instance.paths[pathID];

            int count = PathsManager.instance.paths.Count;

            Vector3 pathStart = prev.FirstPosition(0);

            PathsManager.instance.DeletePath(pathID, info.subPathID); // distrugge la prima mesh da cancellare

            //la mesh pathCurrent e' stata cancellata, ricordare di cancellare le mesh di object a quest'ID (behaviour.DeleteMesh())
            int validPositions = prev.Count();
            // Nothing remains of the path, so there is nothing to reshape.
            if (validPositions == 0)
            {
                return;
            }

            // controllo se è stato generato un path di rientro
            if (PathsManager.instance.paths.Count > count)
            {
                //aggiorniamo path secondo punto info
                RecalculateBezier(info, prev, pathStart);

                //aggiorniamo path rientro
                BezierRailPath rientrance = PathsManager.instance.paths[count];
                // The path count grew, meaning the deletion split the path. The tail was appended
                // at index count, and both parts are reattached to the removed piece's endpoints.
                RecalculateBezier(info, rientrance, pathStart);
            }
            else
            {
                RecalculateBezier(info, prev, pathStart);
            }


        }

        // funzione di aiuto alla correzione delle bezier dopo una cancellazione di path
		void RecalculateBezier(PathInfo info, BezierRailPath brp, Vector3 pathStart)
		{
			// If the path still begins at its old start, the cut is at its end and the last
			// segment is rebuilt toward the nearer endpoint of the removed piece. Otherwise the
			// first segment is rebuilt.
			Vector3 first = brp.FirstPosition(0);
			Vector3 last = brp.LastPosition(0);

            // recalculate through the same last point
			if (first == pathStart)
			{
				brp.RecalculateLastSegment(info.GridPoint(last));
			}
            else // recalculate through the same first point
			{
				brp.RecalculateFirstSegment(info.GridPoint(first));
			}
		}

        /// <summary>
        /// Removes the most recently placed piece and returns its sub-path id, or -1 when nothing
        /// has been placed.
        /// </summary>
        public int Undo()
        {
            if (pathsPlaced.Count == 0)
                return -1;

            PathInfo info = pathsPlaced[pathsPlaced.Count - 1];
            int pathID = PathsManager.instance.GetPathID(info.subPathID);

            DeletePathInfo(pathID, info);
            return info.subPathID;
        }





        public void Deselect()
        {
            specialPieceSelected = null;
        }


        PathInfo specialPieceSelected = null;
        /// <summary>
        /// Projects the pointer to a depth of |camera z|, which lands on the z 0 plane for a camera
        /// looking along z. Among the pieces whose bounds contain that point, it keeps the one with
        /// the smallest DistanceForSelect; the earlier piece wins a tie. When nothing is hit, the
        /// previous selection stays and false is returned.
        /// </summary>
        public bool SelectPiece(Camera camera)
        {
            PathInfo toSelect = null;

            Vector2 screenplace = INPUT.MousePositionWithoutOffset();
            Vector3 wpos = camera.ScreenToWorldPoint(new Vector3(screenplace.x, screenplace.y, Mathf.Abs(camera.transform.position.z)));

            foreach (PathInfo info in pathsPlaced)
            {
                if (info.worldBounds.Contains(wpos))
                {
                    if (toSelect == null)
                    {
                        toSelect = info;
                        continue;
                    }

                    float dis = info.DistanceForSelect(wpos);
                    float cur = toSelect.DistanceForSelect(wpos);

                    if (dis < cur)
                    {
                        toSelect = info;
                    }
                }
            }


            if (toSelect != null)
            {
                specialPieceSelected = toSelect;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Passing false keeps specialPieceSelected, so Flip and Move can still read the removed
        /// record's prefab, bounds and orientation.
        /// </summary>
        public void DeleteSelected(bool alsoDeselect = true)
        {
            if (specialPieceSelected == null)
                return;

            int pathID = PathsManager.instance.GetPathID(specialPieceSelected.subPathID);
            DeletePiece(pathID, specialPieceSelected.subPathID);

            if (alsoDeselect)
                specialPieceSelected = null;
        }

        /// <summary>
        /// Enough to re-place a piece as it was before a flip: its world position, resource name
        /// and original orientation.
        /// </summary>
        public class FlippedData
        {
            public Vector3 wpos;
            public string name;
            public bool flip;
        }

        FlippedData restoreFlippedSpecialPiece = null;

        /// <summary>
        /// Removes the selected piece and places the same prefab again with the opposite
        /// orientation.
        /// </summary>
        public void Flip(Rollercoaster.SpecialPiecePlacing piecePlacing)
        {
            if (specialPieceSelected == null)
                return;


            Vector3 toFlipCurrentWorldPosition = specialPieceSelected.prefab.transform.position;
            string name = specialPieceSelected.prefab.name;
            bool reverse = !specialPieceSelected.reversed;

            // Saves the pre-flip state so RestoreFlippedSpecialPiece can put the piece back.
            restoreFlippedSpecialPiece = new FlippedData();
            restoreFlippedSpecialPiece.wpos = toFlipCurrentWorldPosition;
            restoreFlippedSpecialPiece.name = name;
            restoreFlippedSpecialPiece.flip = specialPieceSelected.reversed;

            DeleteSelected(false);

            // Placement adjustments are switched off so the piece lands exactly at the computed
            // position, then switched on again afterwards.
            piecePlacing.enabledDeltaCenter = false;
            piecePlacing.enabledOffsetFirstPoint = false;
            piecePlacing.enabledDestroyWrongPosition = false;

            Rollercoaster.SerializableSpecialPiece ssp = (Rollercoaster.SerializableSpecialPiece)Resources.Load("SpecialPieces/" + name, typeof(Rollercoaster.SerializableSpecialPiece));


            // The shift is twice the centre-to-first-point distance plus twice the prefab's first
            // path x, with the second term negated when reverse is false. For example, with a
            // distance of 1.5 and a first x of 0.5, the shift is 3+1=4 when reversing and 3-1=2
            // when reversing back.
            float localCenterDistance = (specialPieceSelected.worldBounds.center.x - specialPieceSelected.point0.x) * 2f;
            float inversePosition = ssp.path.GetPosition(0).x * 2f;

            if (!reverse)
                inversePosition *= -1f; //inversamente popolato

            Vector3 deltaPos = Vector3.right * (localCenterDistance + inversePosition);

            piecePlacing.AddPieceToLevel(ssp, toFlipCurrentWorldPosition + deltaPos, reverse, StateGame.validDrawArea);


            piecePlacing.enabledDeltaCenter = true;
            piecePlacing.enabledOffsetFirstPoint = true;
            piecePlacing.enabledDestroyWrongPosition = true;

            specialPieceSelected = null;
        }


        /// <summary>
        /// True while a flip is pending, from Flip until the next recorded path or a restore.
        /// </summary>
        public bool IsFlipCommand()
        {
            return restoreFlippedSpecialPiece != null;
        }

        // Ripristina il pezzo flippato
        public void RestoreFlippedSpecialPiece(Rollercoaster.SpecialPiecePlacing piecePlacing)
        {
            if (restoreFlippedSpecialPiece == null)
                return;

            //era disegnato un indicatore di posizionamento di un path, va distrutto
            //perche non deve piu' eseguire il disegnato. puo' Succedere solo dopo
            //aver aggiunto e flippato uno special piece in uno step rapidissimo
            piecePlacing.DestroyCurrentPiece();

            // The pending state is cleared before placing, and the piece returns to its saved
            // position and orientation. Only two of the three placement adjustments are disabled
            // here.
            Vector3 toFlipCurrentWorldPosition = restoreFlippedSpecialPiece.wpos;
            string name = restoreFlippedSpecialPiece.name;
            bool reverse = restoreFlippedSpecialPiece.flip;
            restoreFlippedSpecialPiece = null;

            piecePlacing.enabledDeltaCenter = false;
            piecePlacing.enabledOffsetFirstPoint = false;

            Rollercoaster.SerializableSpecialPiece ssp = (Rollercoaster.SerializableSpecialPiece)Resources.Load("SpecialPieces/" + name, typeof(Rollercoaster.SerializableSpecialPiece));

            piecePlacing.AddPieceToLevel(ssp, toFlipCurrentWorldPosition, reverse, StateGame.validDrawArea);

            piecePlacing.enabledDeltaCenter = true;
            piecePlacing.enabledOffsetFirstPoint = true;

            //clear invalid feedback..duplicati
            piecePlacing.ClearFeedback();

        }


        /// <summary>
        /// Removes the selected piece and starts placing the same prefab again with its orientation
        /// unchanged, so the player can drag it.
        /// </summary>
        public void Move(Rollercoaster.SpecialPiecePlacing piecePlacing, Camera camera, bool useOffset = true)
        {
            if (specialPieceSelected == null)
                return;


            string name = specialPieceSelected.prefab.name;
            bool reverse = specialPieceSelected.reversed;

            DeleteSelected(false);

            Vector3 wpos = Vector3.zero;

            // With useOffset, the drag offset is the bounds centre minus the pointer's world
            // point, so the piece keeps its position relative to the finger. The offset is set
            // both before and after AddPieceToLevel. Without useOffset, wpos stays at zero and no
            // offset is set.
            if (useOffset)
            {
                wpos = camera.ScreenToWorldPoint(new Vector3(INPUT.MousePosition().x, INPUT.MousePosition().y, Mathf.Abs(camera.transform.position.z)));
                piecePlacing.SetOffsetDrag(specialPieceSelected.worldBounds.center - wpos);
            }

            Rollercoaster.SerializableSpecialPiece ssp = (Rollercoaster.SerializableSpecialPiece)Resources.Load("SpecialPieces/" + name, typeof(Rollercoaster.SerializableSpecialPiece));
            piecePlacing.AddPieceToLevel(ssp, reverse, StateGame.validDrawArea);

            if (useOffset)
            {
                piecePlacing.SetOffsetDrag(specialPieceSelected.worldBounds.center - wpos);
            }

            specialPieceSelected = null;
        }



        /// <summary>
        /// Both callers in this class pass true.
        /// </summary>
        public delegate void RCLoseConditionDelegate(bool insufficientSpeed);
        public static RCLoseConditionDelegate RCLoseConditionVerified;
        public static RCTooFastDelegate RCTooFast;
        public delegate void RCTooFastDelegate();

        /// <summary>
        /// Only paths that have a behaviour react; RCTooFast fires when that behaviour reports the
        /// speed as too high.
        /// </summary>
        void SpeedTooHigh(object sender, VehicleSpeedEventArgs e)
        {
            BezierRailPath brp = PathsManager.instance.GetPath(e.pathID);
            RCElementBehaviour behaviour = GetBehavioutByPathId(e.pathID);
            if (behaviour != null)
            {
                if (behaviour.RollercoasterSpeedTooHigh(vehicleController, brp))
                    RCTooFast();
            }
        }

        /// <summary>
        /// Basic rails ignore low speed. For a special piece, the behaviour is told first. Then, if
        /// a lose listener exists, the riders are ragdolled when the vehicle's z rotation exceeds
        /// 85 degrees and the loss is raised.
        /// </summary>
        void SpeedTooLow(object sender, VehicleSpeedEventArgs e)
        {
            // set loss level //
            BezierRailPath brp = PathsManager.instance.GetPath(e.pathID);
            RCElementBehaviour behaviour = GetBehavioutByPathId(e.pathID);
            if (behaviour != null)
            {
                // converged back, losing...
                behaviour.RollercoasterSpeedTooLow(vehicleController, brp);
                if (RCLoseConditionVerified != null)
                {
                    if (vehicleController.transform.eulerAngles.z > 85f)
                        vehicleController.RagdollMen(0f);
                    RCLoseConditionVerified(true);
                }
            }
        }

        /// <summary>
        /// Stops the vehicle on any piece type; the ragdoll and the loss happen only when a
        /// listener is attached.
        /// </summary>
        void GoingBackward(object sender, VehicleSpeedEventArgs e)
        {
            vehicleController.Stop();
            if (RCLoseConditionVerified != null)
            {
                if (vehicleController.transform.eulerAngles.z > 85f)
                    vehicleController.RagdollMen(0f);
                RCLoseConditionVerified(true);
            }
        }

        /// <summary>
        /// Resets only the behaviours of special pieces; basic rails have none.
        /// </summary>
        public void ResetBehaviours()
        {
            foreach (var p in pathsPlaced)
            {
                if (p.behaviour != null)
                    p.behaviour.Reset();
            }
        }
    }
}
