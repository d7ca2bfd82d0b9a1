/*
 * Turns a mouse drag into a rail curve. The base class snaps the cursor to the grid and handles
 * starting and stopping. NewPathBuilderBehaviour starts a path at the pressed point, rebuilds a
 * preview curve every frame, and on release either commits the curve as a new path or merges it
 * with an existing one. Calls go BeginDraw, then UpdateDraw once per frame, then EndDraw or
 * CancelDraw, and isDrawing gates each step. While dragging, the cursor is clamped by the budget
 * and pulled onto nearby merge points, and the feedback material's markers show why a curve is
 * invalid. EndDraw repeats the checks with events enabled, reshapes the point list and registers
 * the result with PathsManager and its generator.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rollercoaster
{
    public class BuilderBehaviour
    {
        protected Camera mainCamera;
        protected PathBuilder pathBuilder;
        protected GameObject currentCurveContainer;

        /// <summary>
        /// True from an accepted BeginDraw until StopDraw. A second BeginDraw during a drag is
        /// ignored, and UpdateDraw and EndDraw do nothing when no drag is active.
        /// </summary>
        protected bool isDrawing = false;

        /// <summary>
        /// Turns on when a merge point is found and stays on while the cursor is within 5 units of
        /// magnetPoint. The invalid branches of UpdateDraw clear it, and EndDraw snaps the endpoint
        /// to magnetPoint only while it is still on and no budget clamp happened.
        /// </summary>
        protected bool magnet = false;
        protected Vector3 magnetPoint;

        /// <summary>
        /// Preview curve, rebuilt from scratch on each UpdateDraw. It is only fed to
        /// TemporaryPathGenerator and is never registered with PathsManager.
        /// </summary>
        protected BezierRailPath tempPath;

        /// <summary>
        /// Created in BeginDraw holding just the start point. After a successful EndDraw it is
        /// either added to PathsManager or appended into another path.
        /// </summary>
        public BezierRailPath currentPath;

        /// <summary>
        /// An endpoint outside this rectangle is rejected. Points exactly on an edge pass, because
        /// the tests use strict comparisons.
        /// </summary>
        public Rect levelRect;

		/// <summary>
		/// noMoney is recomputed on each UpdateDraw and records whether this frame's cursor needed
		/// the budget clamp. lastValidPos holds the last clamped endpoint, starts at the start
		/// point, and is the fallback when no clamped candidate fits. budget is the largest allowed
		/// straight distance from the start.
		/// </summary>
		protected bool noMoney = false;
		protected Vector3 lastValidPos;
		protected float budget;

        public BuilderBehaviour(PathBuilder builder, float Budget)
        {
            mainCamera = Camera.main;
            pathBuilder = builder;
			budget = Budget;
        }

        public BezierRailPath TempPath
        {
            get
            {
                return tempPath;
            }
        }

        /// <summary>
        /// Clears any leftover preview points, then passes the snapped press position to the
        /// overridable BeginDraw(Vector3).
        /// </summary>
        public virtual void BeginDraw()
        {
            if (tempPath != null)
                tempPath.Reset();

            BeginDraw(MouseToSnappedPosition());
        }

        /// <summary>
        /// The base versions of the drawing steps do nothing, so plain BuilderBehaviour never
        /// starts a drag.
        /// </summary>
        public virtual void BeginDraw(Vector3 worldPos) { }

        public virtual void UpdateDraw() { }

        /// <summary>
        /// Not virtual. Subclasses change only EndDraw(Vector3), and the release point is snapped
        /// the same way as the press point.
        /// </summary>
        public void EndDraw()
        {
            Vector3 worldPos = MouseToSnappedPosition();
            EndDraw(worldPos);
        }

        public virtual void EndDraw(Vector3 worldPos) { }

        public virtual void CancelDraw()
        {
            StopDraw();
        }

        /// <summary>
        /// Shared exit for every drawing attempt, successful or not. It reverses the grid darkening
        /// started in BeginDraw, clears the preview mesh and ends the drag. It leaves the points of
        /// currentPath and tempPath as they are.
        /// </summary>
        protected void StopDraw()
        {
            pathBuilder.gridRender.BeginLightening();

            if (pathBuilder.TemporaryPathGenerator != null)
                pathBuilder.TemporaryPathGenerator.ClearMesh();

            isDrawing = false;
        }

        protected Vector3 MouseToSnappedPosition()
        {
            Vector3 mouse = INPUT.MousePosition();
            // For a camera at negative z looking along +z, this depth places the converted point
            // on the z = 0 plane.
            mouse.z = -Camera.main.transform.position.z;

            Vector3 worldPos = mainCamera.ScreenToWorldPoint(mouse);
            // Rounds to the nearest multiple of GridDelta, with halves rounding up. With GridDelta
            // 1, x = 2.6 gives floor(3.1) = 3, and x = 2.4 gives floor(2.9) = 2.
            worldPos.x = Mathf.FloorToInt((worldPos.x + 0.5f * pathBuilder.GridDelta) / pathBuilder.GridDelta) * pathBuilder.GridDelta;
            worldPos.y = Mathf.FloorToInt((worldPos.y + 0.5f * pathBuilder.GridDelta) / pathBuilder.GridDelta) * pathBuilder.GridDelta;

            return worldPos;
        }           
    }

    public class NewPathBuilderBehaviour : BuilderBehaviour
    {
        public NewPathBuilderBehaviour(PathBuilder builder, float Budget) : base(builder, Budget) { }

        public override void BeginDraw(Vector3 worldPos)
        {
            if (!isDrawing)
            {
                // A start point that PathsManager reports inside an existing bound is refused, and
                // isDrawing stays false.
                if (PathsManager.instance.CheckPointAgainstBounds(worldPos))
                {
                    Debug.Log("NON SI PUO' DISEGNARE QUI");
                    return;
                }

                pathBuilder.gridRender.BeginDarkening();

                // A new currentPath for each accepted drag, so points added during an earlier
                // failed attempt are dropped.
                currentPath = new BezierRailPath();
                currentCurveContainer = new GameObject("Path" + pathBuilder.Paths.Count);
                currentCurveContainer.transform.SetParent(pathBuilder.dotsContainer.transform);
                currentPath.Add(worldPos);
                lastValidPos = worldPos;

                tempPath = new BezierRailPath();
                tempPath.Add(worldPos);

                isDrawing = true;
            }
        }

        public override void UpdateDraw()
        {
            if (isDrawing)
            {
				// Cleared every frame; set again below only when the budget clamp runs.
				noMoney = false;

				Vector3 worldPos = MouseToSnappedPosition();

				// When the snapped cursor sits on the start point, the previous preview is kept.
				// Otherwise the direction below would be divided by a zero length.
				if (worldPos == tempPath.FirstPosition (0))
					return;

                MergeIntersection mergeInfo = new MergeIntersection();
                Vector3 mergePoint = new Vector3();

                // Merge test at the raw cursor. A hit turns the magnet on and moves magnetPoint to
                // the new merge point.
                bool merge = pathBuilder.CheckMergeIntersection(worldPos, ref mergeInfo, ref mergePoint);

                if(merge)
                {
                    magnet = true;
                    magnetPoint = mergePoint;
                }

                if(magnet)
                {
                    // Example: with magnetPoint (10,4), a cursor at (12,4) is 2 units away and
                    // snaps to (10,4); a cursor at (16,4) is 6 units away and releases the magnet.
                    // After snapping, the merge test runs again so that mergeInfo describes the
                    // magnet point rather than the raw cursor.
                    if((worldPos - magnetPoint).magnitude > 5f)
                    {
                        magnet = false;
                    }
                    else
                    {
                        worldPos = magnetPoint;
                        merge = pathBuilder.CheckMergeIntersection(worldPos, ref mergeInfo, ref mergePoint);
                    }
                }

                // The preview is rebuilt from the drawn path's start on every frame instead of
                // being edited in place.
                tempPath.Reset();
                tempPath.Add(currentPath.FirstPosition(0));

                // Actual start point in world space
				Vector3 Bezier0 = currentPath.GetPosition(0);

                // Direction of arrival of the current point, normalized
				Vector3 direction = worldPos - Bezier0;
				// magnitude is the straight distance from the start; direction becomes a unit
				// vector.
				float magnitude = direction.magnitude;
                direction /= magnitude;

                float CurvesMergeSmoothing = pathBuilder.CurvesMergeSmoothing;


				// Clamp range to avoid overbudget curves
				if (magnitude > budget) {

					// The endpoint is pulled back along the line to exactly budget units from the
					// start, then snapped to the grid. Example: start (0,0), cursor (10,0), budget
					// 6 gives (10,0) − (1,0)·4 = (6,0).
					noMoney = true;

					// Actual point before limited by money
					Vector3 newpoint = worldPos - direction * (magnitude - budget);

					// Approximate to dot
					newpoint.x = Mathf.FloorToInt ((newpoint.x + 0.5f * pathBuilder.GridDelta) / pathBuilder.GridDelta) * pathBuilder.GridDelta;
					newpoint.y = Mathf.FloorToInt ((newpoint.y + 0.5f * pathBuilder.GridDelta) / pathBuilder.GridDelta) * pathBuilder.GridDelta;

					// Distance between new clipped point
					float dist = (currentPath.FirstPosition (0) - newpoint).sqrMagnitude;

					// If distance smaller than budget keep the new point
					if (dist <= budget*budget) {
						worldPos = newpoint;
						lastValidPos = newpoint;
					}
					else{
						// The three candidates step the snapped point back toward the start by one
						// world unit in x, in y, and in both, independent of GridDelta. Example:
						// budget 5, 45° direction: (3.54,3.54) snaps to (4,4) at squared distance
						// 32 > 25. The candidates (3,4) and (4,3) are both at 25, which fails the
						// strict test, so (3,3) at 18 is chosen.
						Vector3 invDirection = -direction;
						Vector3[] offsets = new Vector3[3];
						offsets [0] = newpoint;
						offsets [0].x += Mathf.Sign (invDirection.x);

						offsets [1] = newpoint;
						offsets [1].y += Mathf.Sign (invDirection.y);

						offsets [2] = newpoint;
						offsets [2].x += Mathf.Sign (invDirection.x);
						offsets [2].y += Mathf.Sign (invDirection.y);

                        List<float> dists = new List<float>();
                        dists.Add((currentPath.FirstPosition(0) - offsets[0]).sqrMagnitude);
                        dists.Add((currentPath.FirstPosition(0) - offsets[1]).sqrMagnitude);
                        dists.Add((currentPath.FirstPosition(0) - offsets[2]).sqrMagnitude);

                        float maxDist = 0;
                        int maxIdx = -1;
                        for (int i = 0; i < 3; i++)
                        {
                            if ( dists[i] > maxDist && dists[i] < budget*budget)
                            {
                                maxDist = dists[i];
                                maxIdx = i;
                            }
                        }

                        // The farthest candidate strictly inside the budget wins. If none
                        // qualifies, the endpoint falls back to the last clamped position.
                        worldPos = maxIdx != -1 ? offsets[maxIdx] : lastValidPos;
                        lastValidPos = worldPos;
					}
				}

				// Check validity of the path, passing some constraint as budget, angle between curves so non perpendicular curve touch
				// absolute terrain
				direction = worldPos - Bezier0;
				// Recomputed because the clamp or the magnet may have moved worldPos since the
				// first computation.
				magnitude = direction.magnitude;
				direction /= magnitude;

                // The two inner handles lie on the straight line, CurvesMergeSmoothing·magnitude
                // in from each end. Example: smoothing 0.25 and length 8 put them 2 units from the
                // start and from the end.
                tempPath.Add(tempPath.FirstPosition(0) + direction * CurvesMergeSmoothing * magnitude);
                tempPath.Add(worldPos - direction * CurvesMergeSmoothing * magnitude);
                tempPath.Add(worldPos);

                // Regenerates the preview mesh from the four points just built.
                pathBuilder.TemporaryPathGenerator.Begin();
                pathBuilder.TemporaryPathGenerator.Add(tempPath);
                pathBuilder.TemporaryPathGenerator.End();

                // Set feedback dots to 0
                pathBuilder.feedbackMaterial.SetFloat("_Radius1", 0);
                pathBuilder.feedbackMaterial.SetFloat("_Radius2", 0);
                pathBuilder.feedbackMaterial.SetFloat("_Radius3", 0);

                // Too steep, or shorter than one grid step: one red marker is shown and the rest
                // of the checks are skipped.
                if (CheckInvalidVerticalAngle(direction) || magnitude < pathBuilder.GridDelta)
                {
                    // RED POINT
                    pathBuilder.feedbackMaterial.SetFloat("_Radius1", 1f);
                    pathBuilder.feedbackMaterial.SetFloat("_PosizionePunto1", 0.5f);
                    pathBuilder.feedbackMaterial.SetColor("_ColorePunto1", pathBuilder.invalidColor);

                    magnet = false;

                    return;
                }

                if(worldPos.y < levelRect.yMin || worldPos.y > levelRect.yMax ||
                    worldPos.x > levelRect.xMax || worldPos.x < levelRect.xMin)
                {
                    // RED POINT
                    pathBuilder.feedbackMaterial.SetFloat("_Radius1", 1f);
                    pathBuilder.feedbackMaterial.SetFloat("_PosizionePunto1", 0.5f);
                    pathBuilder.feedbackMaterial.SetColor("_ColorePunto1", pathBuilder.invalidColor);

                    magnet = false;

                    return;
                }

                // Check valid merge, if merge set red point in the opposite direction of the path of merge
                // Feedback on starting point that merge algorithm is checking the right part of the intersected curve
                if(merge)
                {
                    // Cleared so that the large marker shows only when the ray check below fails.
                    pathBuilder.feedbackMaterial.SetFloat("_Radius1", 0);

                    BezierRailPath merged = mergeInfo.mergeTo;

                    // The merged path's mesh uses two materials, and both get the same endpoint
                    // marker.
                    Material m1 = PathsManager.instance.Generator.generators[merged].meshRenderer.materials[0];
                    Material m2 = PathsManager.instance.Generator.generators[merged].meshRenderer.materials[1];

                    switch(mergeInfo.type)
                    {
                        // Joining at the other path's start lights that path's marker 1. The
                        // LASTPOINT case does the same with marker 2.
                        case MergeType.FIRSTPOINT:
                            pathBuilder.feedbackMaterial.SetFloat("_Radius2", 5f);
                            pathBuilder.feedbackMaterial.SetColor("_ColorePunto2", pathBuilder.joinColor);
                            pathBuilder.feedbackMaterial.SetFloat("_PosizionePunto2", 0.9f);

                            m1.SetColor("_ColorePunto1", pathBuilder.joinColor);
                            m2.SetColor("_ColorePunto1", pathBuilder.joinColor);

                            m1.SetFloat("_Radius1", 5f);
                            m2.SetFloat("_Radius1", 5f);

                            // Stays −1 unless the ray hit another bound. This tells an overlap
                            // failure apart from an angle or direction failure.
                            float intersect = -1f;

                            // If merging to curve check for angles and direction, also check if something is overlapping
                            if (!CheckMergeWithFirstPoint(tempPath, merged, Bezier0, direction, magnitude, ref intersect))
                            {
                                // Overlap: a large marker is shown at the hit distance along the
                                // new curve.
                                if (intersect != -1)
                                {
                                    pathBuilder.feedbackMaterial.SetFloat("_Radius1", 50f);
                                    pathBuilder.feedbackMaterial.SetFloat("_PosizionePunto1", intersect);

                                    magnet = false;
                                } 
                                else
                                {
                                    // Angle or direction failure: the join markers are recoloured
                                    // invalid instead.
                                    pathBuilder.feedbackMaterial.SetColor("_ColorePunto2", pathBuilder.invalidColor);
                                    
                                    m1.SetColor("_ColorePunto1", pathBuilder.invalidColor);
                                    m2.SetColor("_ColorePunto1", pathBuilder.invalidColor);

                                    magnet = false;
                                }
                            }
                            break;
                        case MergeType.LASTPOINT:
                            pathBuilder.feedbackMaterial.SetFloat("_Radius2", 5f);
                            pathBuilder.feedbackMaterial.SetColor("_ColorePunto2", pathBuilder.joinColor);
                            pathBuilder.feedbackMaterial.SetFloat("_PosizionePunto2", 0.9f);

                            m1.SetColor("_ColorePunto2", pathBuilder.joinColor);
                            m2.SetColor("_ColorePunto2", pathBuilder.joinColor);

                            m1.SetFloat("_Radius2", 5f);
                            m2.SetFloat("_Radius2", 5f);

                            float intersectLast = -1f;

                            // If merging to curve check for angles and direction, also check if something is overlapping
                            if (!CheckMergeWithLastPoint(tempPath, merged, Bezier0, direction, magnitude, ref intersectLast))
                            {
                                if (intersectLast != -1)
                                {
                                    pathBuilder.feedbackMaterial.SetFloat("_Radius1", 50f);
                                    pathBuilder.feedbackMaterial.SetFloat("_PosizionePunto1", intersectLast);

                                    magnet = false;
                                }
                                else
                                {
                                    pathBuilder.feedbackMaterial.SetColor("_ColorePunto2", pathBuilder.invalidColor);
                                    
                                    m1.SetColor("_ColorePunto2", pathBuilder.invalidColor);
                                    m2.SetColor("_ColorePunto2", pathBuilder.invalidColor);

                                    magnet = false;
                                }
                            }
                            break;
                    }
                } else
                {
                    // Without a merge, the straight segment from the start is cast against every
                    // bound. A hit shows the large marker at its distance, but the preview stays.
                    Ray ray = new Ray(Bezier0, direction);

                    bool intersect;
                    float distance = -1;

                    intersect = PathsManager.instance.CheckRayAgainstBounds(ray, magnitude, ref distance);

                    if(intersect)
                    {
                        pathBuilder.feedbackMaterial.SetFloat("_Radius1", 50f);
                        pathBuilder.feedbackMaterial.SetFloat("_PosizionePunto1", distance);
                    }
                }
            }
        }

        public override void EndDraw(Vector3 worldPos)
        {
            if (isDrawing)
            {
                // The magnet only applies when no budget clamp happened on the last UpdateDraw. A
                // clamped drag ends at lastValidPos, whatever the release point was.
                if (magnet && !noMoney)
                {
                    worldPos = magnetPoint;
                }
				else if (noMoney) {
					worldPos = lastValidPos;
				}

                MergeIntersection mergeInfo = new MergeIntersection();
                Vector3 mergePoint = new Vector3();

                // The merge test runs again at the final endpoint, so a release that differs from
                // the last preview still gets a current mergeInfo.
                bool merge = pathBuilder.CheckMergeIntersection(worldPos, ref mergeInfo, ref mergePoint);

                Vector3 Bezier0 = currentPath.GetPosition(0);

                Vector3 direction = worldPos - currentPath.FirstPosition(0);
                float magnitude = direction.magnitude;
                direction /= magnitude;

                // The same rejections as the preview, but each one now raises OnPathFail and ends
                // the drag.
                if (CheckInvalidVerticalAngle(direction) || magnitude < pathBuilder.GridDelta)
                {
                    DrawFailEventArgs eventArgs = new DrawFailEventArgs(DrawFailEventArgs.FailType.BINARIO_VERTICALE);
                    pathBuilder.OnPathFail(eventArgs);

                    StopDraw();

                    return;
                }

                if (worldPos.y < levelRect.yMin || worldPos.y > levelRect.yMax ||
                        worldPos.x > levelRect.xMax || worldPos.x < levelRect.xMin)
                {
                    DrawFailEventArgs eventArgs = new DrawFailEventArgs(DrawFailEventArgs.FailType.SOTTOTERRA);
                    pathBuilder.OnPathFail(eventArgs);

                    StopDraw();

                    return;
                }

                float CurvesMergeSmoothing = pathBuilder.CurvesMergeSmoothing;

                // Same four-point layout as the preview. The branches below replace it for lengths
                // of 2 and above.
                currentPath.Add(currentPath.FirstPosition(0) + direction * CurvesMergeSmoothing * magnitude);
                currentPath.Add(worldPos - direction * CurvesMergeSmoothing * magnitude);
                currentPath.Add(worldPos);

				// Curves shorter than 2 units keep the four points above.
				if (magnitude < 2f) {
				}
                else if (magnitude < 2.66667f)
                {
                    // For lengths in [2, 8/3), with start S, end E and unit d, the list becomes S,
                    // S+d/3, S+2d/3, S+d, S+d, S+4d/3, E−d/3, E. That is two runs of four sharing
                    // S+d: a straight unit segment, then the remainder.
                    currentPath.Set(1, currentPath.FirstPosition(0) + direction / 3);
                    currentPath.Set(2, currentPath.LastPosition(0) - direction / 3);

                    currentPath.Insert(2, currentPath.FirstPosition(0) + direction * 2 / 3);

                    // Set last segment as vertical
                    currentPath.Insert(3, currentPath.FirstPosition(0) + direction);
                    currentPath.Insert(4, currentPath.FirstPosition(0) + direction);

                    currentPath.Insert(5, currentPath.FirstPosition(0) + direction * 4 / 3);
                }
                // Do the same thing for the second part of the curve
                else
                {
                    // Get distance of corner points from spline start and end
                    float firstPoint = currentPath.GetPointForwardFrom(0f, 1f, 100);
                    float lastPoint = currentPath.GetPointForwardFrom(1f, -1f, 100);

                    // Get world position for said points
                    Vector3 FPoint = currentPath.InterpolatePositions(firstPoint);
                    Vector3 LPoint = currentPath.InterpolatePositions(lastPoint);

                    // Set first segment with a vertical inclination, knowing it is of magnitude two
                    currentPath.Set(1, currentPath.FirstPosition(0) + direction / 3);
                    currentPath.Set(2, currentPath.LastPosition(0) - direction / 3);

                    // Below 8/3, the inner points S+4d/3 and E−4d/3 of this branch would cross,
                    // because they coincide at exactly 8/3.
                    currentPath.Insert(2, currentPath.FirstPosition(0) + direction * 2 / 3);

                    // Set last segment as vertical
                    currentPath.Insert(3, currentPath.FirstPosition(0) + direction);
                    currentPath.Insert(4, currentPath.FirstPosition(0) + direction);

                    currentPath.Insert(5, currentPath.FirstPosition(0) + direction * 4 / 3);

                    // Insert mirrored segments towards current cursor
                    currentPath.Insert(6, currentPath.LastPosition(0) - direction * 4 / 3);

                    // The final list has twelve points: S, S+d/3, S+2d/3, S+d | S+d, S+4d/3,
                    // E−4d/3, E−d | E−d, E−2d/3, E−d/3, E. Each run of four shares its end point
                    // with the next, with a straight unit stretch at each end.
                    currentPath.Insert(7, currentPath.LastPosition(0) - direction);
                    currentPath.Insert(8, currentPath.LastPosition(0) - direction);

                    currentPath.Insert(9, currentPath.LastPosition(0) - direction * 2 / 3);
                }

                // Id of the path
                int pathId;

                // If it is a merge, move dots of the previous curve to the new one
                // Remove first and last control dot of old and new curve to keep continuity
                // Adjust the tangent on the intersection for the design of the new curve
                if (merge)
                {            
                    BezierRailPath mergeTo = mergeInfo.mergeTo;

                    // If the merge type matches neither case, nothing is registered and StopDraw
                    // still ends the drag.
                    switch (mergeInfo.type)
                    {
                        // Merge from first dot of the marked curve
                        case MergeType.FIRSTPOINT:
                            float intersectFirst = -1;

                            // With sendEvents set, the check raises its own failure event, so this
                            // branch only stops.
                            if (!CheckMergeWithFirstPoint(currentPath, mergeTo, Bezier0, direction, magnitude, ref intersectFirst, true))
                            {
                                StopDraw();

                                return;
                            }

                            // The id is taken only after all checks pass.
                            pathId = PathsManager.instance.IncrementIndex();
                            currentPath.SetID(pathId);

                            // Append previous curve from start to current
                            currentPath.Append(mergeTo, CurvesMergeSmoothing);

                            // NEEDED ONLY FOR IDS OF THE PATHS
                            pathBuilder.Paths.Remove(mergeTo);

                            PathsManager.instance.Generator.RemovePath(mergeTo);

                            PathsManager.instance.AddPath(currentPath);
                            PathsManager.instance.Generator.AddPath(currentPath);

                            pathBuilder.OnPathCreated(new PathBuildEventArgs(pathId, currentPath.FirstPosition(0), worldPos));
                            break;
                        // Merge from last dot of the marked curve
                        case MergeType.LASTPOINT:
                            float intersectLast = -1;

                            if (!CheckMergeWithLastPoint(currentPath, mergeTo, Bezier0, direction, magnitude, ref intersectLast, true))
                            {
                                StopDraw();

                                return;
                            }

                            pathId = PathsManager.instance.IncrementIndex();
                            currentPath.SetID(pathId);

                            // The existing path absorbs currentPath. In this branch currentPath
                            // gets an id and an OnPathCreated event, but it is not itself added to
                            // PathsManager or the generator.
                            mergeTo.Append(currentPath, CurvesMergeSmoothing, true);

                            pathBuilder.OnPathCreated(new PathBuildEventArgs(pathId, currentPath.FirstPosition(0), worldPos));
    
                            break;
                    }
                }
                // Else add it to the lists of curve, so it can be set dirty and regenerated with the general generator
                else
                {
                    // The straight segment from the start is cast against all bounds. Any hit
                    // cancels the path with an event.
                    Ray ray = new Ray(Bezier0, direction);

                    bool intersect;
                    float distance = -1;

                    intersect = PathsManager.instance.CheckRayAgainstBounds(ray, magnitude, ref distance);

                    if(intersect)
                    {
                        DrawFailEventArgs eventArgs = new DrawFailEventArgs(DrawFailEventArgs.FailType.INTERSEZIONE_CON_ALTRE_CURVE);
                        pathBuilder.OnPathFail(eventArgs);

                        StopDraw();

                        return;
                    }

                    pathId = PathsManager.instance.IncrementIndex();
                    currentPath.SetID(pathId);

                    PathsManager.instance.AddPath(currentPath);
                    PathsManager.instance.Generator.AddPath(currentPath);

                    pathBuilder.OnPathCreated(new PathBuildEventArgs(pathId, currentPath.FirstPosition(0), worldPos));
                }

                // Reached only after a successful commit. Each failure path above calls StopDraw
                // itself before returning.
                StopDraw();
            }
        }

        /// <summary>
        /// Returns true when the segment is steeper than MaxVerticalDegreeAngle, measured from the
        /// x axis.
        /// </summary>
        private bool CheckInvalidVerticalAngle(Vector3 direction)
        {
            // Check angle if it is nearly vertical
            float angleRelVertical = Mathf.Rad2Deg * Mathf.Abs(Mathf.Atan2(direction.y, direction.x));

            // Atan2 gives 0..180 degrees after Abs. Folding maps leftward directions onto the same
            // 0..90 range: direction (−1,1) gives 135, folded to 45.
            if (angleRelVertical > 90)
            {
                angleRelVertical = 180 - angleRelVertical;
            }

            return angleRelVertical > pathBuilder.MaxVerticalDegreeAngle;
        }

        /// <summary>
        /// Merge validity at the other curve's start, in three ordered tests: the minimum angle,
        /// opposite x travel, and a ray overlap test. Failures raise events only when sendEvents is
        /// set; UpdateDraw passes false and EndDraw passes true. intersectedT is written only on
        /// the ray failure.
        /// </summary>
        private bool CheckMergeWithFirstPoint(BezierRailPath path, BezierRailPath otherCurve, Vector3 o, Vector3 d, float l, ref float intersectedT, bool sendEvents = false)
        {
            // currentCurveDir points from the new curve's end back to its start. markedCurveDir
            // runs from the other curve's first point toward its fourth point.
            Vector3 currentCurveDir = (path.FirstPosition(0) - path.LastPosition(0)).normalized;
            Vector3 markedCurveDir = (otherCurve.FirstPosition(3) - otherCurve.FirstPosition(0)).normalized;

            // Example: currentCurveDir (−1,0) and markedCurveDir (1,0) give a dot of −1, which is
            // 180° and passes. Two equal directions give 0° and fail.
            float angle = Mathf.Acos(Vector3.Dot(currentCurveDir, markedCurveDir));

            if (angle * Mathf.Rad2Deg < pathBuilder.MinAngleBetweenCurves)
            {
                if (sendEvents)
                {
                    DrawFailEventArgs eventArgs = new DrawFailEventArgs(DrawFailEventArgs.FailType.ANGOLO_TRA_BINARI);
                    pathBuilder.OnPathFail(eventArgs);
                }

                return false;
            }

            // Exploit fact that Dot of normalized vector gives cosine and if it is positive
            // we know that the vector is pointing inside the curve
            if (currentCurveDir.x * markedCurveDir.x > 0)
            {
                // Reached when both directions have x components of the same sign, so the new
                // curve would continue the other one while travelling the same way in x.
                if (sendEvents)
                {
                    DrawFailEventArgs eventArgs = new DrawFailEventArgs(DrawFailEventArgs.FailType.CAMBIO_DI_DIREZIONE);
                    pathBuilder.OnPathFail(eventArgs);
                }

                return false;
            }

            // Check merge intersection with other curve
            Ray ray = new Ray(o, d);

            bool intersect;
            // The bound returned for the other curve's start is excluded from the ray test. The
            // cast runs from o along d for length l.
            OBB boundToSkip = PathsManager.instance.GetPathFirstBound(otherCurve);

            float distance = -1;

            intersect = PathsManager.instance.CheckRayAgainstBounds(ray, l, ref distance, boundToSkip);

            if (intersect)
            {
                if (sendEvents)
                {
                    DrawFailEventArgs eventArgs = new DrawFailEventArgs(DrawFailEventArgs.FailType.INTERSEZIONE_CON_ALTRE_CURVE);
                    pathBuilder.OnPathFail(eventArgs);
                }

                // Only this failure reports a distance, which the caller places the marker at.
                intersectedT = distance;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Same three tests as CheckMergeWithFirstPoint, taken at the other curve's end.
        /// </summary>
        private bool CheckMergeWithLastPoint(BezierRailPath path, BezierRailPath otherCurve, Vector3 o, Vector3 d, float l, ref float intersectedT, bool sendEvents = false)
        {
            Vector3 currentCurveDir = (path.FirstPosition(0) - path.LastPosition(0)).normalized;
            // Direction from the other curve's last point toward its fourth-from-last point.
            Vector3 markedCurveDir = (otherCurve.LastPosition(3) - otherCurve.LastPosition(0)).normalized;

            float angle = Mathf.Acos(Vector3.Dot(currentCurveDir, markedCurveDir));

            if (angle * Mathf.Rad2Deg < pathBuilder.MinAngleBetweenCurves)
            {
                if (sendEvents)
                {
                    DrawFailEventArgs eventArgs = new DrawFailEventArgs(DrawFailEventArgs.FailType.ANGOLO_TRA_BINARI);
                    pathBuilder.OnPathFail(eventArgs);
                }

                return false;
            }

            // Exploit fact that Dot of normalized vector gives cosine and if it is positive
            // we know that the vector is pointing inside the curve
            if (currentCurveDir.x * markedCurveDir.x > 0)
            {
                if (sendEvents)
                {
                    DrawFailEventArgs eventArgs = new DrawFailEventArgs(DrawFailEventArgs.FailType.CAMBIO_DI_DIREZIONE);
                    pathBuilder.OnPathFail(eventArgs);
                }

                return false;
            }

            // Check merge intersection with other curve
            Ray ray = new Ray(o, d);

            bool intersect;
            // Here the bound returned for the other curve's end is the one excluded.
            OBB boundToSkip = PathsManager.instance.GetPathLastBound(otherCurve);

            float distance = -1;

            intersect = PathsManager.instance.CheckRayAgainstBounds(ray, l, ref distance, boundToSkip);

            if (intersect)
            {
                if (sendEvents)
                {
                    DrawFailEventArgs eventArgs = new DrawFailEventArgs(DrawFailEventArgs.FailType.INTERSEZIONE_CON_ALTRE_CURVE);
                    pathBuilder.OnPathFail(eventArgs);
                }

                // As in the first-point check, the distance is reported only for an overlap
                // failure.
                intersectedT = distance;
                return false;
            }

            return true;
        }
    }
}
