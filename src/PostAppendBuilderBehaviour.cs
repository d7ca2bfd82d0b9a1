/*
 * Extends an existing rail path from its last point while the player drags: BeginDraw takes the
 * path to extend as the current path, UpdateDraw rebuilds a four-point preview curve each frame
 * and sets shader markers to show whether the end is valid, and EndDraw validates again, reports
 * failures through OnPathFail and commits. The endpoint is pulled to a magnet point near mergeable
 * path ends and clamped so the new length stays within the budget. lastValidPos and noMoney carry
 * that clamp from UpdateDraw to EndDraw. Committing appends straight cubic segments through
 * CompleteCurve. When the end meets another path's first or last point, the two paths are joined
 * and the absorbed one is removed from the builder and the generator. Both phases share the same
 * checks for vertical angle, level bounds, joint angle and ray hits against path bounds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rollercoaster
{
    public class PostAppendBuilderBehaviour : BuilderBehaviour
    {
        /// <summary>
        /// Path being extended; BeginDraw makes it currentPath, so every appended segment and merge
        /// in this behaviour starts from its last point.
        /// </summary>
        private BezierRailPath appendTo;
        private int otherCurveLastPointIndex;

        /// <summary>
        /// Stores the path to extend and passes the budget, the maximum length of the new segment,
        /// to the base behaviour.
        /// </summary>
        public PostAppendBuilderBehaviour(PathBuilder builder, BezierRailPath AppendTo, float Budget):base(builder, Budget)
        {
            appendTo = AppendTo;
        }

        /// <summary>
        /// Runs its setup only once per drag because of the isDrawing guard; a second call while
        /// drawing does nothing.
        /// </summary>
        public override void BeginDraw(Vector3 worldPos)
        {
            if (isDrawing == false)
            {
                pathBuilder.gridRender.BeginDarkening();
                currentPath = appendTo;
                currentCurveContainer = new GameObject("Curve" + pathBuilder.Paths.Count.ToString());
                currentCurveContainer.transform.SetParent(pathBuilder.dotsContainer.transform);
                otherCurveLastPointIndex = appendTo.Count() - 1;
                tempPath = new BezierRailPath();
                // The preview path starts with the pressed position only; UpdateDraw resets it and
                // rebuilds it from the appended path's end on each frame.
                tempPath.Add(worldPos);
                // Seeds the fallback endpoint so the budget clamp in UpdateDraw has a position to
                // return to even on the first frame.
                lastValidPos = worldPos;
                isDrawing = true;
                // Called after the local state is set, so the base sees the drawing already
                // configured.
                base.BeginDraw(worldPos);
            }
        }

        public override void UpdateDraw()
        {
            if (isDrawing)
            {
                // Cleared every frame and set again only if this frame's target is out of budget,
                // so EndDraw sees the state of the last update.
                noMoney = false;

                Vector3 worldPos = MouseToSnappedPosition();
                // After the first rebuild, tempPath's first point is the appended path's last
                // position, so this skips frames where the snapped cursor sits on the tail and the
                // segment would have zero length.
                if (worldPos == tempPath.FirstPosition(0))
                {
                    return;
                }

                MergeIntersection intersection = new MergeIntersection();
                Vector3 magnetPoint = new Vector3();
                // Looks for a mergeable end of some path near the cursor; on a hit the builder
                // returns the path, the kind of end and a snap point.
                bool merging = pathBuilder.CheckMergeIntersection(worldPos, ref intersection, ref magnetPoint);
                if (merging == true)
                {
                      magnet = true;
                      this.magnetPoint = magnetPoint;
                }

                // The magnet is sticky: once set, the cursor stays locked to the snap point until
                // it moves more than 5 units away from it, and the merge test is repeated at the
                // snapped point so the merge feedback matches where the segment will actually end.
                if (magnet)
                {
                    if ((worldPos - this.magnetPoint).magnitude > 5f)
                    {
                        magnet = false;
                    }
                    else
                    {
                        worldPos = this.magnetPoint;
                        merging = pathBuilder.CheckMergeIntersection(worldPos, ref intersection, ref magnetPoint);
                    }
                }

                tempPath.Reset();
                tempPath.Add(currentPath.LastPosition(0));
            
                Vector3 from = currentPath.LastPosition(0);
                // Unit direction and length from the appended path's end to the target; they are
                // recomputed further down because the budget clamp may move the target.
                Vector3 to = worldPos - from;
                float totalDistance = to.magnitude;
                to /= totalDistance;
                float smoothCurve = pathBuilder.CurvesMergeSmoothing;

                // Clamps the endpoint to the budget. reachablePoint is the point at exactly budget
                // distance along the drag line, then rounded to the nearest grid node on x and y.
                // Example: GridDelta 1, from (0,0), target (10,0), budget 5 gives (5,0), whose
                // squared distance 25 is within 25, so it is kept.
                if (totalDistance > budget)
                {
                    noMoney = true;
                    Vector3 reachablePoint = worldPos - to * (totalDistance - budget);
                    reachablePoint.x = Mathf.FloorToInt((reachablePoint.x + 0.5f * pathBuilder.GridDelta) / pathBuilder.GridDelta) * pathBuilder.GridDelta;
                    reachablePoint.y = Mathf.FloorToInt((reachablePoint.y + 0.5f * pathBuilder.GridDelta) / pathBuilder.GridDelta) * pathBuilder.GridDelta;
                    float dist_sq = (currentPath.LastPosition(0) - reachablePoint).sqrMagnitude;
                    if (dist_sq <= budget * budget)
                    {
                        worldPos = reachablePoint;
                        lastValidPos = reachablePoint;
                    }
                    else
                    {
                        Vector3 budgetDirection = -to;
                        Vector3[] pos = new Vector3[3];
                        pos[0] = reachablePoint;
                        pos[0].x += Mathf.Sign(budgetDirection.x);
                        pos[1] = reachablePoint;
                        pos[1].y += Mathf.Sign(budgetDirection.y);
                        pos[2] = reachablePoint;
                        pos[2].x += Mathf.Sign(budgetDirection.x);
                        pos[2].y += Mathf.Sign(budgetDirection.y);
                        List<float> dists = new List<float>();
                        dists.Add((currentPath.LastPosition(0) - pos[0]).sqrMagnitude);
                        dists.Add((currentPath.LastPosition(0) - pos[1]).sqrMagnitude);
                        dists.Add((currentPath.LastPosition(0) - pos[2]).sqrMagnitude);
                        float max = 0;
                        int maxindex = -1;
                        for (int i = 0; i < 3; i++)
                        {
                            if (dists[i] > max && dists[i] < budget * budget)
                            {
                                max = dists[i];
                                maxindex = i;
                            }
                        }
                        worldPos = maxindex != -1 ? pos[maxindex] : lastValidPos;
                        lastValidPos = worldPos;
                    }
                }

                to = worldPos - from;
                totalDistance = to.magnitude;
                to /= totalDistance;
                
                //first curve in global
                tempPath.Add(tempPath.FirstPosition(0) + to * smoothCurve * totalDistance);
                tempPath.Add(worldPos - to * smoothCurve * totalDistance);
            
                tempPath.Add(worldPos);

                pathBuilder.TemporaryPathGenerator.Begin();
                pathBuilder.TemporaryPathGenerator.Add(tempPath);
                pathBuilder.TemporaryPathGenerator.End();

            
                // All three feedback markers on the preview are switched off first, so only the
                // markers this frame's checks turn on remain visible.
                pathBuilder.feedbackMaterial.SetFloat("_Radius1", 0.0f);
                pathBuilder.feedbackMaterial.SetFloat("_Radius2", 0.0f);
                pathBuilder.feedbackMaterial.SetFloat("_Radius3", 0.0f);

                // The appended path's mesh has two materials; both get the same marker so the
                // highlight shows on each.
                Material otherMat1 = PathsManager.instance.Generator.generators[currentPath].meshRenderer.materials[0];
                Material otherMat2 = PathsManager.instance.Generator.generators[currentPath].meshRenderer.materials[1];

                // Checks run in priority order. A too steep or shorter-than-one-grid-step segment
                // and an out-of-level endpoint both return early, so no merge feedback is shown
                // for them. A bad joint angle only marks the joint invalid and continues.
                if (CheckInvalidVerticalAngle(to) || totalDistance < pathBuilder.GridDelta)
                {
                    pathBuilder.feedbackMaterial.SetFloat("_Radius1", 1.0f);
                    pathBuilder.feedbackMaterial.SetFloat("_PosizionePunto1", 0.5f);
                    pathBuilder.feedbackMaterial.SetColor("_ColorePunto1", pathBuilder.invalidColor);
                    otherMat1.SetColor("_ColorePunto2", pathBuilder.invalidColor);
                    otherMat2.SetColor("_ColorePunto2", pathBuilder.invalidColor);
                    otherMat1.SetFloat("_Radius2", 5f);
                    otherMat2.SetFloat("_Radius2", 5f);
                    magnet = false;
                    return;
                }
                else if (worldPos.y < levelRect.yMin || worldPos.y > levelRect.yMax ||
                         worldPos.x > levelRect.xMax || worldPos.x < levelRect.xMin)
                {
                    pathBuilder.feedbackMaterial.SetFloat("_Radius1", 1.0f);
                    pathBuilder.feedbackMaterial.SetFloat("_PosizionePunto1", 0.5f);
                    pathBuilder.feedbackMaterial.SetColor("_ColorePunto1", pathBuilder.invalidColor);
                    magnet = false;
                    return;
                }
                else if (!CheckAngleForComplete(worldPos)) 
                {
                    pathBuilder.feedbackMaterial.SetFloat("_Radius2", 5.0f);
                    pathBuilder.feedbackMaterial.SetColor("_ColorePunto2", pathBuilder.invalidColor);
                    pathBuilder.feedbackMaterial.SetFloat("_PosizionePunto2", 0.1f);
                    otherMat1.SetColor("_ColorePunto2", pathBuilder.invalidColor);
                    otherMat2.SetColor("_ColorePunto2", pathBuilder.invalidColor);
                    otherMat1.SetFloat("_Radius2", 5);
                    otherMat2.SetFloat("_Radius2", 5);
                    magnet = false;
                }
                else
                {
                    // Valid joint: the appended path's slot 2 marker, the slot the merge code
                    // pairs with a path's last point, is shown in the join colour on both its
                    // materials.
                    pathBuilder.feedbackMaterial.SetFloat("_Radius2", 5.0f);
                    pathBuilder.feedbackMaterial.SetColor("_ColorePunto2", pathBuilder.joinColor);
                    pathBuilder.feedbackMaterial.SetFloat("_PosizionePunto2", 0.1f);
                    otherMat1.SetColor("_ColorePunto2", pathBuilder.joinColor);
                    otherMat2.SetColor("_ColorePunto2", pathBuilder.joinColor);
                    otherMat1.SetFloat("_Radius2", 5f);
                    otherMat2.SetFloat("_Radius2", 5f);
                }



                // Marker 3 near the far end of the preview shows the merge target. The target
                // path's own marker uses slot 1 when joining its first point and slot 2 when
                // joining its last point.
                if (merging == true)
                 {
                    pathBuilder.feedbackMaterial.SetFloat("_Radius3", 5f);
                    pathBuilder.feedbackMaterial.SetColor("_ColorePunto3", pathBuilder.joinColor);
                    pathBuilder.feedbackMaterial.SetFloat("_PosizionePunto3", 0.9f);

                    BezierRailPath intersectedPath = intersection.mergeTo;
                    Material intersectedMat1 = PathsManager.instance.Generator.generators[intersectedPath].meshRenderer.materials[0];
                    Material intersectedMat2 = PathsManager.instance.Generator.generators[intersectedPath].meshRenderer.materials[1];
                    switch (intersection.type)
                    {
                        case MergeType.FIRSTPOINT:                            
                            intersectedMat1.SetColor("_ColorePunto1", pathBuilder.joinColor);
                            intersectedMat2.SetColor("_ColorePunto1", pathBuilder.joinColor);
                            intersectedMat1.SetFloat("_Radius1", 5);
                            intersectedMat2.SetFloat("_Radius1", 5);
                            float openIntersectionT = -1;
                            // A false result with openIntersectionT changed means the segment
                            // crosses a bound; a large marker is then placed at that hit parameter
                            // on the preview. A false result with openIntersectionT still -1 means
                            // the angle or direction test failed, so the join markers turn invalid
                            // instead.
                            if (!CheckMergeWithFirstPoint(worldPos, intersectedPath, from, to, totalDistance, ref openIntersectionT))
                            {
                                if (openIntersectionT != -1)
                                {
                                    pathBuilder.feedbackMaterial.SetFloat("_Radius1", 50);
                                    pathBuilder.feedbackMaterial.SetFloat("_PosizionePunto1", openIntersectionT);
                                    magnet = false;

                                }
                                else
                                {
                                    pathBuilder.feedbackMaterial.SetColor("_ColorePunto3", pathBuilder.invalidColor);
                                    magnet = false;
                                    intersectedMat1.SetColor("_ColorePunto1", pathBuilder.invalidColor);
                                    intersectedMat2.SetColor("_ColorePunto1", pathBuilder.invalidColor);
                                }
                            }
                            break;
                        case MergeType.LASTPOINT:                            
                            intersectedMat1.SetColor("_ColorePunto2", pathBuilder.joinColor);
                            intersectedMat2.SetColor("_ColorePunto2", pathBuilder.joinColor);
                            intersectedMat1.SetFloat("_Radius2", 5);
                            intersectedMat2.SetFloat("_Radius2", 5);
                            openIntersectionT = -1;
                            if (!CheckMergeWithLastPoint(worldPos, intersectedPath, from, to, totalDistance, ref openIntersectionT))
                            {
                                if (openIntersectionT != -1)
                                {
                                    pathBuilder.feedbackMaterial.SetFloat("_Radius1", 50);
                                    pathBuilder.feedbackMaterial.SetFloat("_PosizionePunto1", openIntersectionT);
                                    magnet = false;
                                }
                                else
                                {
                                    pathBuilder.feedbackMaterial.SetColor("_ColorePunto3", pathBuilder.invalidColor);
                                    magnet = false;
                                    intersectedMat1.SetColor("_ColorePunto2", pathBuilder.invalidColor);
                                    intersectedMat2.SetColor("_ColorePunto2", pathBuilder.invalidColor);
                                }
                            }
                            break;
                    }
                }
                else
                {
                    // Without a merge, the segment is still cast as a ray over its own length
                    // against path bounds, with the appended path's last bound passed in, and any
                    // hit is marked at its parameter.
                    Ray ray = new Ray(from, to);
                    OBB lastBound = PathsManager.instance.GetPathLastBound(currentPath);
                    float intersected = -1;
                    if (PathsManager.instance.CheckRayAgainstBounds(ray, totalDistance, ref intersected, lastBound))
                    {
                        pathBuilder.feedbackMaterial.SetFloat("_Radius1", 50);
                        pathBuilder.feedbackMaterial.SetFloat("_PosizionePunto1", intersected);
                    }
                }
            }
        }

        /// <summary>
        /// Commits the drag. The endpoint is taken from the magnet point if snapped and within
        /// budget, else from lastValidPos if the last update clamped it, else from the given
        /// position. Every failing check raises OnPathFail with its type and ends the drag through
        /// StopDraw.
        /// </summary>
        public override void EndDraw(Vector3 worldPos)
        {
            if (isDrawing)
            {
                if (magnet && !noMoney)
                {
                    worldPos = this.magnetPoint;
                }
                else if(noMoney)
                {
                    worldPos = lastValidPos;
                }
                MergeIntersection intersection = new MergeIntersection();
                Vector3 magnetPoint = new Vector3();
                // The merge test is repeated at the final endpoint, since the magnet or clamp may
                // have moved it.
                bool merging = pathBuilder.CheckMergeIntersection(worldPos, ref intersection, ref magnetPoint);
                Vector3 from = currentPath.LastPosition(0);
                Vector3 to = worldPos - from;
                float totalDistance = to.magnitude;
                to /= totalDistance;

                if (CheckInvalidVerticalAngle(to) || totalDistance < pathBuilder.GridDelta)
                {
                    var data = new DrawFailEventArgs(DrawFailEventArgs.FailType.BINARIO_VERTICALE);
                    pathBuilder.OnPathFail(data);
                    StopDraw();
                    return;
                }
                else if (worldPos.y < levelRect.yMin || worldPos.y > levelRect.yMax ||
                         worldPos.x > levelRect.xMax || worldPos.x < levelRect.xMin)
                {
                    var data = new DrawFailEventArgs(DrawFailEventArgs.FailType.SOTTOTERRA);
                    pathBuilder.OnPathFail(data);
                    StopDraw();
                    return;
                }


                float smoothCurve = pathBuilder.CurvesMergeSmoothing;

                if (merging)
                {
                    BezierRailPath intersectedPath = intersection.mergeTo;
                    switch (intersection.type)
                    {
                        case MergeType.FIRSTPOINT:
                            float openIntersectionT = -1;
                            // Validation runs with events on, so a rejected joint reports its
                            // reason before the drag stops. The connecting segment is appended by
                            // CompleteCurve only after this passes.
                            if (CheckMergeWithFirstPoint(worldPos, intersectedPath, from, to, totalDistance, ref openIntersectionT, true) == false)
                            {
                                StopDraw();
                                return;
                            }
                            if (CompleteCurve(worldPos, smoothCurve) == false)
                            {
                                StopDraw();
                                return;
                            }
                            // After the new segment is added, the other path is joined onto the
                            // current path's end. When it is a different path it is then dropped
                            // from the builder list and the generator, and the current path is
                            // rebuilt.
                            currentPath.Append(intersectedPath, smoothCurve, false);
                            if (intersectedPath != currentPath)
                            {
                                pathBuilder.Paths.Remove(intersectedPath);
                                PathsManager.instance.Generator.RemovePath(intersectedPath);
                            }
                            PathsManager.instance.Generator.RebuildPath(currentPath);
                            break;
                        case MergeType.LASTPOINT:
                            openIntersectionT = -1;
                            if (CheckMergeWithLastPoint(worldPos, intersectedPath, from, to, totalDistance, ref openIntersectionT, true) == false)
                            {
                                StopDraw();
                                return;
                            }
                            if (CompleteCurve(worldPos, smoothCurve) == false)
                            {
                                StopDraw();
                                return;
                            }
                            // The w component of the other path's first data entry, cast to int,
                            // decides which path survives: when it is 0 the current path is
                            // appended into the other path and the current path is removed,
                            // otherwise the other path is appended into the current one. The
                            // rebuild only happens when the two paths differ.
                            int intersectedPathIsRuned = (int)intersectedPath.GetData(0).w;
                            if (intersectedPathIsRuned == 0)
                            {
                                intersectedPath.Append(currentPath, smoothCurve, true);
                                if (intersectedPath != currentPath)
                                {
                                    pathBuilder.Paths.Remove(currentPath);
                                    PathsManager.instance.Generator.RemovePath(currentPath);
                                    PathsManager.instance.Generator.RebuildPath(intersectedPath);
                                }
                            }
                            else
                            {
                                currentPath.Append(intersectedPath, smoothCurve, true);
                                if (intersectedPath != currentPath)
                                {
                                    pathBuilder.Paths.Remove(intersectedPath);
                                    PathsManager.instance.Generator.RemovePath(intersectedPath);
                                    PathsManager.instance.Generator.RebuildPath(currentPath);
                                }
                            }
                            break;
                    }
                }
                else
                {
                    // A free-standing extension is rejected with INTERSEZIONE_CON_ALTRE_CURVE when
                    // its ray hits a path bound, before any point is added.
                    Ray ray = new Ray(from, to);
                    bool intersected;
                    OBB lastBound = PathsManager.instance.GetPathLastBound(currentPath);
                    float iT = -1;
                    intersected = PathsManager.instance.CheckRayAgainstBounds(ray, totalDistance, ref iT, lastBound);
                    if (intersected) 
                    {
                        DrawFailEventArgs data = new DrawFailEventArgs(DrawFailEventArgs.FailType.INTERSEZIONE_CON_ALTRE_CURVE);
                        pathBuilder.OnPathFail(data);
                        StopDraw();
                        return;
                    }

                    if (CompleteCurve(worldPos, smoothCurve) == false)
                    {
                        StopDraw();
                        return;
                    }
                    // Set only after a successful append without a merge; the merge branches leave
                    // boundsType unchanged.
                    currentPath.boundsType = BoundsType.AllSegments;
                }


                StopDraw();
            }
        }

        /// <summary>
        /// Returns false, with events sent, when the joint angle test fails; nothing is appended
        /// then. Otherwise it builds straight cubic segments from the path's end to worldPos and
        /// appends them. Under 2 units it uses a single 4-point segment whose handles are K along
        /// the line. From 2 to 2.66667 units it uses a one-unit lead segment followed by a segment
        /// to the end, 8 points. Longer runs add a one-unit segment at each end around a middle
        /// one, 12 points. Example for 12 with start S and end W: [S, S+d/3, S+2d/3, S+d], [S+d,
        /// S+4d/3, W-4d/3, W-d], [W-d, W-2d/3, W-d/3, W].
        /// </summary>
        private bool CompleteCurve(Vector3 worldPos, float K)//calcola punti da appendere all'ultima curva per rendere la giunzione continua
        {

            if (CheckAngleForComplete(worldPos, true) == false)
            {
                return false;
            }


            Vector3 direction = (worldPos - currentPath.LastPosition(0));
            Vector3 from = currentPath.LastPosition(0);
            float totalDistance = direction.magnitude;
            direction /= totalDistance;

            BezierRailPath curvePath = new BezierRailPath();

            curvePath.Add(currentPath.LastPosition(0));
            curvePath.Add(currentPath.LastPosition(0) + direction * K);
            curvePath.Add(worldPos - direction * K);
            curvePath.Add(worldPos);


            int addedIndexes;

            if(totalDistance < 2f)
            {
                addedIndexes = 4;
            }
            else if (totalDistance < 2.66667f)
            {
                // Each Insert shifts the later points right, so the insert positions are chosen so
                // that points end up in the order of consecutive 4-point segments; the duplicated
                // S+d is shared by the end of one segment and the start of the next.
                curvePath.Set(1, curvePath.FirstPosition(0) + direction / 3f);
                curvePath.Set(2, curvePath.LastPosition(0) - direction / 3f);
                curvePath.Insert(2, curvePath.FirstPosition(0) + direction * 2f / 3f);
                curvePath.Insert(3, curvePath.FirstPosition(0) + direction);
                curvePath.Insert(4, curvePath.FirstPosition(0) + direction);
                curvePath.Insert(5, curvePath.FirstPosition(0) + direction * 4f / 3f);
                addedIndexes = 8;
            }
            else
            {
                    curvePath.Set(1, curvePath.FirstPosition(0) + direction / 3f);
                    curvePath.Set(2, curvePath.LastPosition(0) - direction / 3f);
                    curvePath.Insert(2, curvePath.FirstPosition(0) + direction * 2 / 3f);
                    curvePath.Insert(3, curvePath.FirstPosition(0) + direction);
                    curvePath.Insert(4, curvePath.FirstPosition(0) + direction);
                    curvePath.Insert(5, curvePath.FirstPosition(0) + direction * 4 / 3f);
                    curvePath.Insert(6, curvePath.LastPosition(0) - direction * 4 / 3f);
                    curvePath.Insert(7, curvePath.LastPosition(0) - direction);
                    curvePath.Insert(8, curvePath.LastPosition(0) - direction);
                    curvePath.Insert(9, curvePath.LastPosition(0) - direction * 2 / 3f);
                addedIndexes = 12;
            }

            // The new points receive a fresh id from the manager: the loop tags the last
            // addedIndexes points of the current path, counting back from its end, and
            // OnPathCreated reports that id with the segment's start and end.
            currentPath.Append(curvePath, K);
            int pathId = PathsManager.instance.IncrementIndex();
            for (int i = 0; i < addedIndexes; i++)
            {
                currentPath.SetID(pathId, currentPath.Count() - 1 - i);
            }
            pathBuilder.OnPathCreated(new PathBuildEventArgs(pathId, from, worldPos));
            return true;
        }

        /// <summary>
        /// Measures how far the direction is from horizontal, folding the atan2 result into 0 to 90
        /// degrees so left and right count alike. Example: direction (-1,1) gives 135, folded to
        /// 45. The direction is rejected when that angle exceeds MaxVerticalDegreeAngle.
        /// </summary>
        private bool CheckInvalidVerticalAngle(Vector3 direction)
        {
            float angle = Mathf.Rad2Deg * (Mathf.Abs(Mathf.Atan2(direction.y , direction.x)));
            if (angle > 90f)
            {
                angle = 180f - angle;
            }
            return (angle > pathBuilder.MaxVerticalDegreeAngle);
        }

        /// <summary>
        /// refDirection points from the path's end back into the path, and newPathDirection from
        /// the end towards worldPos. An angle under MinAngleBetweenCurves means the new segment
        /// folds back along the path, and gives ANGOLO_TRA_BINARI. x components of the same sign
        /// mean it reverses horizontally, and give CAMBIO_DI_DIREZIONE. A product of exactly 0
        /// passes. Events are raised only when sendEvents is set, so UpdateDraw can test silently.
        /// </summary>
        private bool CheckAngleForComplete(Vector3 worldPos, bool sendEvents = false)
        {
            Vector3 refDirection = (currentPath.LastPosition(3) - currentPath.LastPosition(0)).normalized;
            Vector3 newPathDirection = (worldPos - currentPath.LastPosition(0)).normalized;
            float angleBetweenCurves = Mathf.Acos(Vector3.Dot(refDirection, newPathDirection));

            if (angleBetweenCurves * Mathf.Rad2Deg < pathBuilder.MinAngleBetweenCurves)
            {
                if (sendEvents)
                {
                    DrawFailEventArgs data = new DrawFailEventArgs(DrawFailEventArgs.FailType.ANGOLO_TRA_BINARI);
                    pathBuilder.OnPathFail(data);
                }
                return false;
            }
            if (refDirection.x * newPathDirection.x > 0)
            {
                if (sendEvents)
                {
                    DrawFailEventArgs data = new DrawFailEventArgs(DrawFailEventArgs.FailType.CAMBIO_DI_DIREZIONE);
                    pathBuilder.OnPathFail(data);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Joint test at the other path's first point. refDirection runs from worldPos back along
        /// the new segment, and newPathDirection from that first point into the other path. The
        /// angle and direction rules are the same as in CheckAngleForComplete. intersectedT is
        /// written only when the ray test hits, so callers that pass -1 can tell a bound hit from
        /// an angle rejection.
        /// </summary>
        private bool CheckMergeWithFirstPoint(Vector3 worldPos, BezierRailPath otherCurve, Vector3 from, Vector3 to, float totaldistance, ref float intersectedT, bool sendEvents = false)
        {
            Vector3 refDirection = (currentPath.LastPosition(0) - worldPos).normalized;
            Vector3 newPathDirection = (otherCurve.FirstPosition(3) - otherCurve.FirstPosition(0)).normalized;
            float angleBetweenCurves = Mathf.Acos(Vector3.Dot(refDirection, newPathDirection));

            if (angleBetweenCurves * Mathf.Rad2Deg < pathBuilder.MinAngleBetweenCurves)
            {
                if (sendEvents)
                {
                    DrawFailEventArgs data = new DrawFailEventArgs(DrawFailEventArgs.FailType.ANGOLO_TRA_BINARI);
                    pathBuilder.OnPathFail(data);
                }
                return false;
            }
            if (refDirection.x * newPathDirection.x > 0)
            {
                if (sendEvents)
                {
                    DrawFailEventArgs data = new DrawFailEventArgs(DrawFailEventArgs.FailType.CAMBIO_DI_DIREZIONE);
                    pathBuilder.OnPathFail(data);
                }
                return false;
            }


            Ray ray = new Ray(from, to);

            bool intersected;
            OBB firstOtherBound = PathsManager.instance.GetPathFirstBound(otherCurve);
            OBB lastMyBound = PathsManager.instance.GetPathLastBound(currentPath);
            float iT = -1;
            // The ray covers the whole new segment and is tested together with the other path's
            // first bound and the current path's last bound, the two bounds beside the segment's
            // ends; on a hit, iT is the hit parameter used for the marker.
            intersected = PathsManager.instance.CheckRayAgainstBounds(ray, totaldistance, ref iT, firstOtherBound, lastMyBound);
            if (intersected) 
            {
                if (sendEvents)
                {
                    DrawFailEventArgs data = new DrawFailEventArgs(DrawFailEventArgs.FailType.INTERSEZIONE_CON_ALTRE_CURVE);
                    pathBuilder.OnPathFail(data);
                }
                intersectedT = iT;
                return false;
            }


            return true;
        }

        /// <summary>
        /// Same as CheckMergeWithFirstPoint, but the reference runs from the other path's last
        /// point back into it, and the ray test uses that path's last bound with the current path's
        /// last bound.
        /// </summary>
        private bool CheckMergeWithLastPoint(Vector3 worldPos, BezierRailPath otherCurve, Vector3 from, Vector3 to, float totaldistance, ref float intersectedT, bool sendEvents = false)
        {
            Vector3 refDirection = (currentPath.LastPosition(0) - worldPos).normalized;
            Vector3 newPathDirection = (otherCurve.LastPosition(3) - otherCurve.LastPosition(0)).normalized;
            float angleBetweenCurves = Mathf.Acos(Vector3.Dot(refDirection, newPathDirection));

            if (angleBetweenCurves * Mathf.Rad2Deg < pathBuilder.MinAngleBetweenCurves)
            {
                if (sendEvents)
                {
                    DrawFailEventArgs data = new DrawFailEventArgs(DrawFailEventArgs.FailType.ANGOLO_TRA_BINARI);
                    pathBuilder.OnPathFail(data);
                }
                return false;
            }
            if (refDirection.x * newPathDirection.x > 0)
            {
                if (sendEvents)
                {
                    DrawFailEventArgs data = new DrawFailEventArgs(DrawFailEventArgs.FailType.CAMBIO_DI_DIREZIONE);
                    pathBuilder.OnPathFail(data);
                }
                return false;
            }

            Ray ray = new Ray(from, to);

            bool intersected;
            OBB lastOtherBound = PathsManager.instance.GetPathLastBound(otherCurve);
            OBB lastMyBound = PathsManager.instance.GetPathLastBound(currentPath);
            float iT = -1;
            intersected = PathsManager.instance.CheckRayAgainstBounds(ray, totaldistance, ref iT, lastOtherBound, lastMyBound);
            if (intersected)
            {
                if (sendEvents)
                {
                    DrawFailEventArgs data = new DrawFailEventArgs(DrawFailEventArgs.FailType.INTERSEZIONE_CON_ALTRE_CURVE);
                    pathBuilder.OnPathFail(data);
                }
                intersectedT = iT;
                return false;
            }


            return true;
        }
    }

}
