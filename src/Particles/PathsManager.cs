/*
 * Keeps the list of Bezier rail paths and a dictionary of oriented boxes built around their
 * segments, then answers collision, ray, point and selection queries against those boxes. Paths
 * are stored as runs of four control points per cubic segment, and the w component of each point's
 * data tags the sub-path it belongs to. Queries first collect candidate boxes into the shared
 * pathToTest buffer. They then solve the segment's cubic exactly, using the local solve2P and
 * solve3P root finders. CreateAllBoundingBoxes must be run after paths change so that the boxes
 * match them, as DeletePath does at its end.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Rollercoaster
{
	[ExecuteInEditMode]
	public class PathsManager : MonoBehaviour
	{
		/// <summary>
		/// Fetched in Awake from the same GameObject; GenerateTrails, GenerateAll and DeletePath
		/// call through it, so it must be present there.
		/// </summary>
		private RollerCoasterGenerator generator;
		public RollerCoasterGenerator Generator {
			get
			{
				return generator;
			}
		}
		/// <summary>
		/// Counter for new sub-path IDs: SetNextID and UpdateCurrentID set it, and IncrementIndex
		/// hands values out.
		/// </summary>
		private int currentID;
		/// <summary>
		/// Set by the first Awake; any later instance throws in its own Awake.
		/// </summary>
		public static PathsManager instance = null;

		public List<BezierRailPath> paths = new List<BezierRailPath>();
		/// <summary>
		/// Each box is the key, and its value records which path, segment and sub-path ID it
		/// covers. Every query scans all keys linearly.
		/// </summary>
		public Dictionary<OBB, BoundInfo> boundsCollection = new Dictionary<OBB, BoundInfo>();

		public struct BoundInfo
		{
			/// <summary>
			/// For SingleBox paths segmentIndex is 0 and the box spans the whole path; id is the w
			/// data of the segment's first control point.
			/// </summary>
			public BezierRailPath path;
			public int segmentIndex;
			public OBB obb;
			public int id;

			public BoundInfo(BezierRailPath Path, int SegmentIndex, OBB Obb, int ID)
			{
				path = Path;
				segmentIndex = SegmentIndex;
				obb = Obb;
				id = ID;
			}
		}

		public void Awake()
		{
			if (instance == null)
			{
				instance = this;
			}
			else
			{
				throw new Exception("Una sola istanza del paths manager consentita");
			}
			
			generator = GetComponent<RollerCoasterGenerator>();
		}

		public void BuildBVH()
		{
			
		}

		/// <summary>
		/// Shared scratch buffer filled by GetBoxesToTestFromBVH, RaycastBoxesFromBVH and
		/// GetAllIntersectionsWithRay. Its contents stay valid only until the next of these calls.
		/// It grows to boundsCollection.Count, so the found counter can never overrun it because
		/// each key is visited once.
		/// </summary>
		BoundInfo[] pathToTest = new BoundInfo[150];
		/// <summary>
		/// Copies into pathToTest every box whose AABBTest passes against the collider's world
		/// bounds, and returns how many were copied.
		/// </summary>
		private int GetBoxesToTestFromBVH(BoxCollider coll)
		{
			int found = 0;

			if (pathToTest.Length < boundsCollection.Count) pathToTest = new BoundInfo[boundsCollection.Count];
			foreach (OBB bc in boundsCollection.Keys)
			{
				if (bc.AABBTest(coll.bounds))
				{
					pathToTest[found] = boundsCollection[bc];
					found++;
				}
			}

			return found;
		}

		/// <summary>
		/// Same as the collider version, but keeps the boxes that contain the given world point.
		/// </summary>
		private int RaycastBoxesFromBVH(Vector3 worldSpacePoint)
		{
			int found = 0;

			if (pathToTest.Length < boundsCollection.Count) pathToTest = new BoundInfo[boundsCollection.Count];
			foreach (OBB bc in boundsCollection.Keys)
			{
				if (bc.Contains(worldSpacePoint))
				{
					pathToTest[found] = boundsCollection[bc];
					found++;
				}
			}

			return found;
		}

		/// <summary>
		/// Returns the first candidate segment that crosses the collider's bottom face or its +x
		/// face inside the face's extent. tCollision is set to the matching whole-path parameter;
		/// when nothing is found it is -1 and the result is null. Both tests work in the collider's
		/// local space.
		/// </summary>
		public BezierRailPath CheckIntersections(BoxCollider coll, out float tCollision)
		{
			int found = GetBoxesToTestFromBVH(coll);

			Matrix4x4 Minv = coll.transform.worldToLocalMatrix;
			// A 90 degree turn about z maps (x, y) to (-y, x), so after this rotation the local y
			// holds the former x. The scale comes from Vector2.one, so z is scaled to zero, but
			// only y is read.
			Matrix4x4 Mr = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(90, Vector3.forward), Vector2.one);
			
			// Local y of the collider's bottom face; subtracting it makes the curve's root set the
			// points where it crosses that plane.
			float start = coll.center.y - coll.size.y * 0.5f;

			for (int j = 0; j < found; j++)
			{
				BoundInfo bInfo = pathToTest[j];
				BezierRailPath path = bInfo.path;
				int segment = bInfo.segmentIndex;

				int k = segment * 4;

				double y0 = Minv.MultiplyPoint3x4(path.GetPosition(k + 0)).y - start;
				double y1 = Minv.MultiplyPoint3x4(path.GetPosition(k + 1)).y - start;
				double y2 = Minv.MultiplyPoint3x4(path.GetPosition(k + 2)).y - start;
				double y3 = Minv.MultiplyPoint3x4(path.GetPosition(k + 3)).y - start;

				// Expanding the cubic Bezier (1-t)^3 y0 + 3(1-t)^2 t y1 + 3(1-t) t^2 y2 + t^3 y3
				// gives these power coefficients. Dividing by the t^3 coefficient A gives the
				// monic form that solve3P expects.
				double A = -y0 + 3 * y1 - 3 * y2 + y3;
				double B = (3 * y0 - 6 * y1 + 3 * y2) / A;
				double C = (-3 * y0 + 3 * y1) / A;
				double D = (y0) / A;

				double[] res;

				// solve3P fills res with num real roots; only roots in [0,1] lie on this segment.
				int num = solve3P(out res, B, C, D);

				//trova i punti in cui la curva cambia dalla funzione esterna all'interna
				if (num != 0)
				{
					for (int l = 0; l < num; l++)
					{
						if (res[l] >= 0 && res[l] <= 1.0)
						{
							// Maps the local root to the whole-path parameter, for example root
							// 0.5 on segment 2 of 5 gives (0.5 + 2) / 5 = 0.5.
							float t = ((float)res[l] + segment) / path.NumSegments();
							float x = Minv.MultiplyPoint3x4(path.InterpolatePositions(t)).x;

							if (Mathf.Abs(x - coll.center.x) < coll.size.x * 0.5f)
							{
								//controllo se la x della curva è dentro la collider (quindi è una soluzione valida)
								tCollision = t;
								return path;
							}
						}
					}
				}

				// Second pass: shifting by the centre and by half the width puts the +x face at x
				// = 0, and the rotation moves that x into y. The same root search then finds where
				// the curve crosses that face.
				Vector3 p = Minv.MultiplyPoint3x4(path.GetPosition(k + 0)) - coll.center;
				p.x -= coll.size.x * 0.5f;
				p = Mr.MultiplyPoint3x4(p);
				y0 = p.y;

				p = Minv.MultiplyPoint3x4(path.GetPosition(k + 1)) - coll.center;
				p.x -= coll.size.x * 0.5f;
				p = Mr.MultiplyPoint3x4(p);
				y1 = p.y;

				p = Minv.MultiplyPoint3x4(path.GetPosition(k + 2)) - coll.center;
				p.x -= coll.size.x * 0.5f;
				p = Mr.MultiplyPoint3x4(p);
				y2 = p.y;

				p = Minv.MultiplyPoint3x4(path.GetPosition(k + 3)) - coll.center;
				p.x -= coll.size.x * 0.5f;
				p = Mr.MultiplyPoint3x4(p);
				y3 = p.y;

				A = -y0 + 3 * y1 - 3 * y2 + y3;
				B = (3 * y0 - 6 * y1 + 3 * y2) / A;
				C = (-3 * y0 + 3 * y1) / A;
				D = (y0) / A;

				num = solve3P(out res, B, C, D);

				//trova i punti in cui la curva cambia dalla funzione esterna all'interna
				if (num != 0)
				{
					for (int l = 0; l < num; l++)
					{
						if (res[l] >= 0 && res[l] <= 1.0)
						{
							float t = ((float)res[l] + segment) / path.NumSegments();
							float y = Minv.MultiplyPoint3x4(path.InterpolatePositions(t)).y;

							if (Mathf.Abs(y - coll.center.y) < coll.size.y * 0.5f)
							{
								//controllo se la y della curva è dentro la collider (quindi è una soluzione valida)
								tCollision = t;
								return path;
							}
						}
					}
				}
			}

			tCollision = -1f;
			return null;
		}


		/// <summary>
		/// Collects every point where a segment inside a box hit by the ray crosses the line
		/// carrying the ray in the xy plane. It also collects the unit normal there, which is the
		/// tangent turned 90 degrees about z. Both lists are new on each call and may be empty.
		/// </summary>
		public void GetAllIntersectionsWithRay(Ray ray, out List<Vector3> allIntersections, out List<Vector3> allIntersectionsNormals)
		{
			allIntersections = new List<Vector3>();
			allIntersectionsNormals = new List<Vector3>();

			Vector3 ro = ray.direction;
			// Forward cross (dx, dy, dz) is (-dy, dx, 0), the direction turned 90 degrees in the
			// xy plane. The local y built from it is the signed offset from the ray's line.
			Vector3 ru = Vector3.Cross(Vector3.forward, ro);

			Matrix4x4 Minv;
			Minv = new Matrix4x4();
			float rowMinvX = Vector3.Dot(ro, -ray.origin);
			float rowMinvY = Vector3.Dot(ru, -ray.origin);

			// The rows project onto the direction and its perpendicular and subtract the origin's
			// projection, so the ray origin maps to the local origin.
			Minv.SetRow(0, new Vector4(ro.x, ro.y, ro.z, rowMinvX));
			Minv.SetRow(1, new Vector4(ru.x, ru.y, ru.z, rowMinvY));
			Minv.SetRow(2, new Vector4(0, 0, 1, -ray.origin.z));
			Minv.SetRow(3, new Vector4(0, 0, 0, 1));

			//checking intersection with some AABB
			//the array pathToTest is actually used to store local informations
			float t;
			int found = 0;
			if (pathToTest.Length < boundsCollection.Count) pathToTest = new BoundInfo[boundsCollection.Count];
			foreach (OBB bc in boundsCollection.Keys)
			{
				if (bc.Intersect(ray, out t))
				{
					pathToTest[found] = boundsCollection[bc];
					found++;
				}
			}

			for (int nPath = 0; nPath < found; nPath++)
			{
				BoundInfo bInfo = pathToTest[nPath];
				BezierRailPath path = bInfo.path;
				int segment = bInfo.segmentIndex;

				int k = segment * 4;

				double y0 = Minv.MultiplyPoint3x4(path.GetPosition(k + 0)).y;
				double y1 = Minv.MultiplyPoint3x4(path.GetPosition(k + 1)).y;
				double y2 = Minv.MultiplyPoint3x4(path.GetPosition(k + 2)).y;
				double y3 = Minv.MultiplyPoint3x4(path.GetPosition(k + 3)).y;

				double A = -y0 + 3 * y1 - 3 * y2 + y3;
				double B = (3 * y0 - 6 * y1 + 3 * y2) / A;
				double C = (-3 * y0 + 3 * y1) / A;
				double D = y0 / A;

				double[] res;

				int num = solve3P(out res, B, C, D);

				if (num != 0)
				{
					for (int l = 0; l < num; l++)
					{
						if (res[l] >= 0 && res[l] <= 1.0)
						{
							float tt = ((float)res[l] + segment) / path.NumSegments();

							allIntersections.Add(path.InterpolatePositions(tt));
							Vector3 tan = path.InterpolateTangent(tt);
							
							allIntersectionsNormals.Add(Vector3.Cross(Vector3.forward, tan).normalized);
						}
					}
				}
			}
		}

		public bool CheckPointAgainstBounds(Vector3 point)
		{
			bool result = false;
			foreach (OBB bc in boundsCollection.Keys)
			{
				if (bc.Contains(point))
				{
					result = true;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Reports whether a ray of length l hits any path box (other than the two ignored ones) or
		/// any level box at a distance t with 0 &lt; t &lt; l - 0.01. outT is t / l, for example l
		/// = 10 and t = 4 give 0.4. A hit at t = 9.995 is rejected by the margin.
		/// </summary>
		public bool CheckRayAgainstBounds(Ray ray, float l, ref float outT, OBB ignore = null, OBB otherIgnore = null)
		{
			bool result = false;
			outT = -1;

			foreach (OBB bc in boundsCollection.Keys)
			{
				if (bc == ignore || bc == otherIgnore)
					continue;

				float t;
				if (bc.Intersect(ray, out t))
				{
					// Infinite distances from Intersect are rejected here, along with hits behind
					// the origin and at the far end of the ray.
					if (!float.IsInfinity(t) && t > 0 && t < l-0.01f)
					{
						result = true;
						outT = t / l;
						break;
					}
				}
			}

			//check also against level bounds
			foreach(OBB obb in levelBounds)
			{
				float t;
				if (obb.Intersect(ray, out t))
				{
					if (!float.IsInfinity(t) && t > 0 && t < l - 0.01f)
					{
						result = true;
						outT = t / l;
						break;
					}
				}
			}

			// The level loop runs even after a path hit, so a level hit overwrites outT. The
			// ignore arguments apply only to path boxes.
			return result;
		}

		public bool CheckSphereAgainstBounds(BoundingSphere sphere)
		{
			bool result = false;
			foreach (OBB bc in boundsCollection.Keys)
			{
				if (bc.Intersect(sphere))
				{
					result = true;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Skips o itself and the two given boxes by reference. When CheckAlsoAABB is set, a hit
		/// counts only if bc also intersects o.worldOBB; otherwise the scan moves on. Level boxes
		/// are not checked by this overload.
		/// </summary>
		public bool CheckObbAgainstBounds(OBB o, OBB ignore = null, OBB altroIgnore = null, bool CheckAlsoAABB = false)
		{
			bool result = false;
			foreach (OBB bc in boundsCollection.Keys)
			{
				if (bc == o || bc == ignore || bc == altroIgnore)
				{
					continue;
				}

				if (bc.Intersect(o))
				{
					if (CheckAlsoAABB && !bc.Intersect(o.worldOBB))
						continue;
				
					result = true; 
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Unlike the reference overload, this one skips boxes by sub-path ID, so all boxes of an
		/// ignored sub-path are passed over, and it also tests levelBounds. The default -1 matches
		/// no ID unless a point's w is -1.
		/// </summary>
		public bool CheckObbAgainstBounds(OBB o, int ignoreID = -1, int altroIgnoreID = -1, bool CheckAlsoAABB = false)
		{
			bool result = false;
			foreach (OBB bc in boundsCollection.Keys)
			{
				int id = boundsCollection[bc].id;

				if (bc == o || id == ignoreID || id == altroIgnoreID)
				{
					continue;
				}

				if (bc.Intersect(o))
				{
					if (CheckAlsoAABB && !bc.Intersect(o.worldOBB))
						continue;
					
					result = true; 
					break;
				}
			}

			//check also against level bounds
			foreach (OBB obb in levelBounds)
			{
				if (obb.Intersect(o))
				{
					if (CheckAlsoAABB && !obb.Intersect(o.worldOBB))
						continue;

					result = true;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Axis-separation test between two axis-aligned boxes; touching counts as apart because of
		/// &gt;=. For example, centres 0 and 2 with extents 1 each give 2 &gt;= 2, so the result is
		/// false.
		/// </summary>
		bool TestBoundsBounds(Bounds a, Bounds b)
		{
			if (Mathf.Abs(a.center.x - b.center.x) >= (a.extents.x + b.extents.x))
			{
				return false;			
			}
			if (Mathf.Abs(a.center.y - b.center.y) >= (a.extents.y + b.extents.y))
			{
				return false;
			}
			if (Mathf.Abs(a.center.z - b.center.z) >= (a.extents.z + b.extents.z))
			{
				return false;
			}
 
			return true;
		}

		/// <summary>
		/// Rebuilds every box from scratch. Points past the last full group of four are ignored by
		/// amount = Count / 4.
		/// </summary>
		public void CreateAllBoundingBoxes()
		{
			boundsCollection.Clear();
			foreach (var b in paths)
			{
				int amount = b.Count() / 4;
				
				if (b.boundsType == BoundsType.AllSegments)
				{
					for (int i = 0; i < amount; i++)
					{
						int k = i * 4;

						OBB obb = CreateTightBoundingBox(b, k, i);

						// The ID comes from the w data of the segment's first control point, so
						// boxes can share an ID when segments belong to the same sub-path.
						BoundInfo bInfo = new BoundInfo(b, i, obb, (int)b.GetData(k).w);
					
						boundsCollection.Add(obb, bInfo);
					}
				}
				else if (b.boundsType == BoundsType.SingleBox)
				{
					List<Bounds> boundsList = new List<Bounds>();
					for (int i = 0; i < amount; i++)
					{
						int k = i * 4;


						Vector3 p0 = b.GetPosition(k + 0);
						Vector3 p1 = b.GetPosition(k + 1);
						Vector3 p2 = b.GetPosition(k + 2);
						Vector3 p3 = b.GetPosition(k + 3);

						boundsList.Add(CreateBoundingBox(p0, p1, p2, p3));
					}

					
					// Joins the per-segment world-axis boxes by encapsulating each one's corners.
					// A SingleBox path with fewer than four points leaves boundsList empty and
					// this index throws.
					Bounds bounds = boundsList[0];
					for (int i = 1; i < boundsList.Count; i++)
					{
						bounds.Encapsulate(boundsList[i].min);
						bounds.Encapsulate(boundsList[i].max);
					}

					// The identity matrix is passed because these bounds are already in world
					// axes. Elsewhere the matrix maps world points into the frame the bounds were
					// measured in.
					OBB obb = new OBB(bounds, Matrix4x4.identity);

					BoundInfo bInfo = new BoundInfo(b, 0, obb, (int)b.GetData(0).w);

					boundsCollection.Add(obb, bInfo);
				}
			}
		}

		/// <summary>
		/// Builds one box for a SingleBox path in a frame aligned with its first-to-last chord,
		/// stores world-axis bounds through SetAABB, and adds the box as a new entry. Entries
		/// already present for the path stay in the dictionary.
		/// </summary>
		public OBB CreateSingleBoundingBox(BezierRailPath path)
		{
			if (path.boundsType != BoundsType.SingleBox)
				throw new Exception("Il metodo CreateSingleBoundingBox funziona solo per curve con boundsType SingleBox");

			int amount = path.Count() / 4;
				
			Vector3 dir1 = path.LastPosition() - path.FirstPosition();
			dir1.z = 0;
			dir1 = dir1.normalized;

			Vector3 constrainedRotation = Vector3.Cross(Vector3.forward, dir1);

			Matrix4x4 Minv;
			Minv = new Matrix4x4();
			float rowMinvX = Vector3.Dot(dir1, -path.FirstPosition());
			float rowMinvY = Vector3.Dot(constrainedRotation, -path.FirstPosition());

			Minv.SetRow(0, new Vector4(dir1.x, dir1.y, dir1.z, rowMinvX));
			Minv.SetRow(1, new Vector4(constrainedRotation.x, constrainedRotation.y, constrainedRotation.z, rowMinvY));
			Minv.SetRow(2, new Vector4(0, 0, 1, -path.FirstPosition().z));
			Minv.SetRow(3, new Vector4(0, 0, 0, 1));

			List<Bounds> boundsList = new List<Bounds>();
			List<Bounds> boundsList2 = new List<Bounds>();
			for (int i = 0; i < amount; i++)
			{
				int j = i * 4;


				Vector3 p0 = path.GetPosition(j + 0);
				Vector3 p1 = path.GetPosition(j + 1);
				Vector3 p2 = path.GetPosition(j + 2);
				Vector3 p3 = path.GetPosition(j + 3);

				boundsList2.Add(CreateBoundingBox(p0, p1, p2, p3));

				p0 = Minv.MultiplyPoint(p0);
				p1 = Minv.MultiplyPoint(p1);
				p2 = Minv.MultiplyPoint(p2);
				p3 = Minv.MultiplyPoint(p3);

				boundsList.Add(CreateBoundingBox(p0, p1, p2, p3));
			}

			Bounds b = boundsList[0];
			Bounds b2 = boundsList2[0];
			for (int i = 1; i < boundsList.Count; i++)
			{
				b2.Encapsulate(boundsList2[i].min);
				b2.Encapsulate(boundsList2[i].max);

				b.Encapsulate(boundsList[i].min);
				b.Encapsulate(boundsList[i].max);
			}

			OBB obb = new OBB(b, Minv);
			obb.SetAABB(b2);

			BoundInfo bInfo = new BoundInfo(path, 0, obb, (int)path.GetData(0).w);

			boundsCollection.Add(obb, bInfo);


			return obb;
		}

		/// <summary>
		/// Builds a box for one segment in a frame whose x runs along the segment's p0-to-p3 chord
		/// in the xy plane. For example, p0 = (2,0,0) and p3 = (2,4,0) give dir1 = (0,1,0),
		/// perpendicular (-1,0,0), translations 0 and 2, so p0 maps to the origin and p3 to
		/// (4,0,0).
		/// </summary>
		private OBB CreateTightBoundingBox(BezierRailPath path, int k, int i)
		{
			Vector3 p0 = path.GetPosition(k + 0);
			Vector3 p1 = path.GetPosition(k + 1);
			Vector3 p2 = path.GetPosition(k + 2);
			Vector3 p3 = path.GetPosition(k + 3);

			Vector3 dir1 = p3 - p0;

			// z is dropped so the frame only turns about the z axis. If p0 and p3 share x and y,
			// dir1 normalizes to zero.
			dir1.z = 0;
			dir1 = dir1.normalized;

			Vector3 constrainedRotation = Vector3.Cross(Vector3.forward, dir1);

			Matrix4x4 Minv;
			Minv = new Matrix4x4();
			float rowMinvX = Vector3.Dot(dir1, -p0);
			float rowMinvY = Vector3.Dot(constrainedRotation, -p0);

			Minv.SetRow(0, new Vector4(dir1.x, dir1.y, dir1.z, rowMinvX));
			Minv.SetRow(1, new Vector4(constrainedRotation.x, constrainedRotation.y, constrainedRotation.z, rowMinvY));
			Minv.SetRow(2, new Vector4(0, 0, 1, -p0.z));
			Minv.SetRow(3, new Vector4(0, 0, 0, 1));

			p0 = Minv.MultiplyPoint(p0);
			p1 = Minv.MultiplyPoint(p1);
			p2 = Minv.MultiplyPoint(p2);
			p3 = Minv.MultiplyPoint(p3);

			Bounds b = CreateBoundingBox(p0, p1, p2, p3);

			return new OBB(b, Minv);
		}

		/// <summary>
		/// Computes the tight box of one cubic segment in x and y. The extremes lie at the
		/// endpoints or where the derivative is zero. A, B and C are the derivative's t^2, t and
		/// constant coefficients.
		/// </summary>
		private Bounds CreateBoundingBox(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
		{
			Vector3 A = (-3 * p0 + 9 * p1 - 9 * p2 + 3 * p3); //3 * A prima
			Vector3 B = (6 * p0 + 6 * p2 - 12 * p1);
			Vector3 C = (-3 * p0 + 3 * p1);

			Vector3 max = Vector3.zero;
			Vector3 min = Vector3.zero;

			
			double[] res;
			int num;
			
			float[] vals = new float[4];
			
			// Starts with both endpoints, twice; slots 2 and 3 are replaced by the curve value at
			// each derivative root inside [0,1]. After sorting, the first and last slots are the
			// minimum and maximum.
			vals[0] = vals[2] = p0.x;
			vals[1] = vals[3] = p3.x;
			
			num = solve2P(out res, A.x, B.x, C.x);
			
			//massimo e minimo in x
			if (num != 0)
			{
				if (res[0] >= 0 && res[0] <= 1.0)
					vals[2] = BezierRailPath.InterpolateSegmentBezier3(p0, p1, p2, p3, (float)res[0]).x;
				if (res[1] >= 0 && res[1] <= 1.0)
					vals[3] = BezierRailPath.InterpolateSegmentBezier3(p0, p1, p2, p3, (float)res[1]).x;
			}
			
			Array.Sort(vals);	
			
			min.x = vals[0];
			max.x = vals[3];

			vals[0] = vals[2] = p0.y;
			vals[1] = vals[3] = p3.y;

			num = solve2P(out res, A.y, B.y, C.y);

			//massimo e minimo in y
			if (num != 0)
			{
				if (res[0] >= 0 && res[0] <= 1.0)
					vals[2] = BezierRailPath.InterpolateSegmentBezier3(p0, p1, p2, p3, (float)res[0]).y;
				if (res[1] >= 0 && res[1] <= 1.0)
					vals[3] = BezierRailPath.InterpolateSegmentBezier3(p0, p1, p2, p3, (float)res[1]).y;
			}
			
			Array.Sort(vals);

			min.y = vals[0];
			max.y = vals[3];

			// Depth is fixed at 20 either side of z = 0 rather than taken from the curve.
			min.z = -20;
			max.z = 20;

			// Pads any side shorter than 1 evenly to width 1, for example a y range of 0.4 grows
			// by 0.3 on each side.
			float y = max.y - min.y;
			if (y < 1)
			{
				y = 1 - y;
				min.y -= y * 0.5f;
				max.y += y * 0.5f;
			}

			float x = max.x - min.x;
			if (x < 1)
			{
				x = 1 - x;
				min.x -= x * 0.5f;
				max.x += x * 0.5f;
			}

			Bounds b = new Bounds();
			b.SetMinMax(min, max);

			return b;
		}

		/// <summary>
		/// Recomputes a SingleBox path's world-axis extent and passes it to obb.UpdateBounds,
		/// keeping the same key object. A box that is not a key makes the lookup throw.
		/// </summary>
		public void UpdateBoundingBox(OBB obb)
		{
			BezierRailPath b = boundsCollection[obb].path;
			if (b.boundsType != BoundsType.SingleBox)
				throw new Exception("Il metodo UpdateBoundingBox funziona solo per curve con boundsType SingleBox");

			int amount = b.Count() / 4;

			List<Bounds> boundsList = new List<Bounds>();
			for (int i = 0; i < amount; i++)
			{
				int k = i * 4;

				Vector3 p0 = b.GetPosition(k + 0);
				Vector3 p1 = b.GetPosition(k + 1);
				Vector3 p2 = b.GetPosition(k + 2);
				Vector3 p3 = b.GetPosition(k + 3);

				boundsList.Add(CreateBoundingBox(p0, p1, p2, p3));
			}

			Bounds bounds = boundsList[0];
			for (int i = 1; i < boundsList.Count; i++)
			{
				bounds.Encapsulate(boundsList[i].min);
				bounds.Encapsulate(boundsList[i].max);
			}

			obb.UpdateBounds(bounds);
		}



		/// <summary>
		/// Boxes from level colliders, checked by CheckRayAgainstBounds and the ID overload of
		/// CheckObbAgainstBounds but not by CreateAllBoundingBoxes.
		/// </summary>
		public List<OBB> levelBounds = new List<OBB>();
		public void ResetLevelBounds()
		{
			levelBounds.Clear();
		}
		/// <summary>
		/// Uses the collider's local centre and size with its world-to-local matrix, the same
		/// local-bounds-plus-matrix form that CreateTightBoundingBox uses.
		/// </summary>
		public void AddLevelBound(BoxCollider collider)
		{
			var b = new Bounds();
			b.center = collider.center;
			b.size = collider.size;

			levelBounds.Add(new OBB(b, collider.transform.worldToLocalMatrix));
		}

		public OBB GetPathFirstBound(BezierRailPath path)
		{
			OBB result = null;
			foreach (BoundInfo p in boundsCollection.Values)
			{
				if (p.path == path)
				{
					if (p.segmentIndex == 0)
						result = p.obb;
				}
			}
			return result;
		}

		/// <summary>
		/// A SingleBox entry carries segment 0, so it is found here only when the path has a single
		/// segment; otherwise the result is null.
		/// </summary>
		public OBB GetPathLastBound(BezierRailPath path)
		{
			OBB result = null;
			var last = path.NumSegments() - 1;

			foreach (BoundInfo p in boundsCollection.Values)
			{
				if (p.path == path)
				{
					if (p.segmentIndex == last)
						result = p.obb;
				}
			}
			return result;
		}

		/// <summary>
		/// Rebuilds every path between generator.Begin and generator.End; GenerateAll also calls
		/// GenerateStructure before End.
		/// </summary>
		public void GenerateTrails()
		{
			generator.Begin();

			foreach (var path in paths)
			{
				generator.RebuildPath(path);
			}

			generator.End();
		}

		public void GenerateAll()
		{
			generator.Begin();

			foreach (var path in paths)
			{
				generator.RebuildPath(path);
			}
			generator.GenerateStructure();

			generator.End();
		}

		public void AddPath(BezierRailPath path)
		{
			paths.Add(path);
		}

		public void SetNextID(int id)
		{
			currentID = id;
		}

		public int IncrementIndex()
		{
			// Returns the current value, then advances it: with currentID 7 the call returns 7 and
			// the next returns 8.
			return currentID++;
		}

		/// <summary>
		/// Sets the counter one past the largest w over all points. With no points, or only
		/// negative IDs, it becomes 1.
		/// </summary>
		public void UpdateCurrentID()
		{
			float maxID = 0;
			foreach (var p in paths)
			{
				for (int i = 0; i < p.Count(); i++)
				{
					if (p.GetData(i).w > maxID)
						maxID = p.GetData(i).w;
				}
			}

			currentID = (int)maxID + 1;
		}

		/// <summary>
		/// Returns the first point tagged with the ID, in list order. Vector3.zero is returned when
		/// none is, the same as a real point at the origin.
		/// </summary>
		public Vector3 GetFirstPointSubPath(int subPathID)
		{
			foreach (var p in paths)
			{
				for (int i = 0; i < p.Count(); i++)
				{
					var data = p.GetData(i);

					if (data.w == subPathID)
						return p.GetPosition(i);
				}
			}

			return Vector3.zero;
		}

		/// <summary>
		/// Returns the last point of the first contiguous run tagged with the ID; the scan stops at
		/// the first untagged point after the run.
		/// </summary>
		public Vector3 GetLastPointSubPath(int subPathID)
		{
			bool found = false;
			Vector3 result = Vector3.zero;

			foreach (var p in paths)
			{
				for (int i = 0; i < p.Count(); i++)
				{
					var data = p.GetData(i);

					if (data.w == subPathID)
					{
						found = true;
						result = p.GetPosition(i);
					}
					else if(found)
					{
						return result;
					}
				}
			}

			return result;
		}

		public BezierRailPath GetPath(int subPathID)
		{
			foreach (var p in paths)
			{
				for (int i = 0; i < p.Count(); i++)
				{
					var data = p.GetData(i);

					if (data.w == subPathID)
						return p;
				}
			}

			return null;
		}

		/// <summary>
		/// Copies every point tagged with the ID, across all paths, into a new path; the result is
		/// empty when none match.
		/// </summary>
		public BezierRailPath GetSubPath(int subPathID)
		{
			BezierRailPath path = new BezierRailPath();
			foreach (var p in paths)
			{
				for (int i = 0; i < p.Count(); i++)
				{
					var data = p.GetData(i);

					if (data.w == subPathID)
						path.Add(p.GetPosition(i), p.GetNormal(i), p.GetData(i));
				}
			}

			return path;
		}

		/// <summary>
		/// Returns the index in paths of the first path holding the ID, or -1.
		/// </summary>
		public int GetPathID(int subPathID)
		{
			int ID = 0;
			foreach (var p in paths)
			{
				for (int i = 0; i < p.Count(); i++)
				{
					var data = p.GetData(i);

					if (data.w == subPathID)
						return ID;
				}
				ID++;
			}

			return -1;
		}

		/// <summary>
		/// Copies positions only before measuring, so the length covers every tagged point across
		/// all paths.
		/// </summary>
		public float GetPathLength(int subPathID)
		{
			BezierRailPath path = new BezierRailPath();
			foreach (var p in paths)
			{
				for (int i = 0; i < p.Count(); i++)
				{
					var data = p.GetData(i);

					if (data.w == subPathID)
						path.Add(p.GetPosition(i));
				}
			}
			
			return path.Length();
		}

		/// <summary>
		/// Picks the box containing the cursor's world point whose centre is nearest. It returns
		/// that box's index in paths and the sub-path ID from the segment's first point; both are
		/// -1 when no box contains the point.
		/// </summary>
		public int SelectPath(Vector3 cursor, out int id)
		{
			int nSelected = -1;
			id = -1;

			// ScreenToWorldPoint takes z as distance from the camera, so this lands the point on z
			// = 0 when the main camera looks along +z.
			cursor.z = -Camera.main.transform.position.z;
 
			Vector3 wp = Camera.main.ScreenToWorldPoint(cursor);

			int found = RaycastBoxesFromBVH(wp);

			float minSqrMagn = float.MaxValue;
			for (int i = 0; i < found; i++)
			{
				float dist = (pathToTest[i].obb.center - wp).sqrMagnitude;
				if (dist < minSqrMagn)						//il più vicino è quello selezionato
				{
					minSqrMagn = dist;
					nSelected = paths.IndexOf(pathToTest[i].path);
					id = (int)pathToTest[i].path.GetData(pathToTest[i].segmentIndex*4).w;
				}
			}

			return nSelected;
		}

		/// <summary>
		/// Removes the first contiguous run of points tagged with id. start is the first index in
		/// that run and end is one past its last. A run at either end is trimmed, and a path left
		/// empty is dropped from both the list and the generator. A run in the middle splits off
		/// the tail into a new path. The boxes are then rebuilt.
		/// </summary>
		public void DeletePath(int pathIndex, int id)
		{
			BezierRailPath path = paths[pathIndex];

			int start = -1;
			int end = -1;

			for (int i = 0; i < path.Count(); i++)
			{
				var data = path.GetData(i);
				if (data.w == id)
				{
					start = i;
					end = i;
					while (end < path.Count() && path.GetData(end).w == id)
						end++;

					break;
				}
			}

			//ho selezionato correttamente la parte da eliminare?
			if (start != -1)
			{
				//inizio
				if (start == 0)
				{
					//se è solo l'unica presente
					if (path.Count() == 4)
					{
						generator.RemovePath(paths[pathIndex]);
						paths.RemoveAt(pathIndex);
					}
					else
					{
						for (int i = 0; i < (end - start); i++)
						{
							path.Remove(0);
						}

						if (path.Count() == 0)
						{
							generator.RemovePath(paths[pathIndex]);
							paths.RemoveAt(pathIndex);
						}
					}
				}
				//fine
				else if (end == path.Count())
				{
					//se è solo l'unica presente
					if (path.Count() == 4)
					{
						generator.RemovePath(paths[pathIndex]);
						paths.RemoveAt(pathIndex);
					}
					else
					{
						for (int i = 0; i < (end - start); i++)
						{
							path.Remove(path.Count() - 1);
						}

						if (path.Count() == 0)
						{
							generator.RemovePath(paths[pathIndex]);
							paths.RemoveAt(pathIndex);
						}
					}
				}
				else //in mezzo: sposto la coda della curva in una nuova
				{
					//fai la coda
					BezierRailPath newCurve = new BezierRailPath();

					// Each Remove(i) shifts the next point into index i, so i stays at end. The
					// loop stops once the path is cut back to end points. For example, Count 12
					// with the run at 4..7 moves points 8..11 to the new curve.
					for (int i = end; i < path.Count(); i--, i++)
					{
						newCurve.Add(path.GetPosition(i), path.GetNormal(i), path.GetData(i));
						path.Remove(i);
					}

					paths.Add(newCurve);
					generator.AddPath(newCurve);

					//cancella pezzo in mezzo
					for (int i = start; i < end; i++)
					{
						// Removing at start end - start times deletes the run: in the example
						// above, four removals leave points 0..3.
						path.Remove(start);
					}
				}

				CreateAllBoundingBoxes();
			}
		}
		
		#region UTILITIES

		/// <summary>
		/// Real roots of a x^2 + b x + c by the quadratic formula. A double root is also copied
		/// into x[1], so callers may read both slots whenever the count is nonzero. For example a =
		/// 1, b = -3, c = 2 gives 2 and 1.
		/// </summary>
		int solve2P(out double[] x, double a, double b, double c)
		{
			x = new double[2];//solutions array

			double delta = b * b - 4 * a * c;

			if (delta < 0) return 0;
			if (delta == 0)
			{
				x[0] = -b / (2 * a);
				x[1] = x[0];
				return 1;
			}
			x[0] = (-b + Math.Sqrt(delta)) / (2 * a);
			x[1] = (-b - Math.Sqrt(delta)) / (2 * a);

			return 2; //return number of solutions
		}

		/// <summary>
		/// Real roots of the monic cubic x^3 + a x^2 + b x + c, written into x with their count
		/// returned. For example a = -6, b = 11, c = -6 give q = 1/3 and r = 0, which take the
		/// three-root branch and yield 1, 3 and 2.
		/// </summary>
		int solve3P(out double[] x, double a, double b, double c)
		{
			x = new double[3];
			double p, q, r;
			double u, v;

			p = a * a;
			q = (p - 3 * b) / 9;
			r = (a * (2 * p - 9 * b) + 27 * c) / 54;
			var r2 = r * r;
			var q3 = q * q * q;

			if (r2 < q3)
			{
				var t = r / Math.Sqrt(q3);
				// Rounding can push the ratio just outside [-1,1], where Acos would return NaN.
				if (t < -1) t = -1;
				if (t > 1) t = 1;
				t = Math.Acos(t);
				a /= 3; q = -2 * Math.Sqrt(q);
				x[0] = q * Math.Cos(t / 3) - a;
				x[1] = q * Math.Cos((t + Mathf.PI * 2) / 3) - a;
				x[2] = q * Math.Cos((t - Mathf.PI * 2) / 3) - a;

				return 3; //return number of solutions
			}

			// Single-real-root branch: u is the cube root of |r| + sqrt(r^2 - q^3), with its sign
			// set opposite to r.
			u = -Math.Pow((Math.Abs(r) + Math.Sqrt(r2 - q3)), (1.0 / 3.0));

			if (r < 0)
			{
				u = -u;
			}

			if (u == 0f)
			{
				v = 0;
			}
			else
			{
				v = q / u;
			}

			a /= 3;

			x[0] = (u + v) - a;
			// x[1] is the real part of the remaining complex pair and x[2] its imaginary
			// magnitude. Only when that magnitude is below 1e-14 does the pair count as a real
			// double root.
			x[1] = -0.5 * (u + v) - a;
			x[2] = 0.5 * Math.Sqrt(3) * (u - v);

			if (Math.Abs(x[2]) < 1e-14)
			{
				x[2] = x[1];
				return 2;
			}

			return 1;
		}

		void OnDrawGizmos()
		{
		}

		public void DrawBounds()
		{
		}
		#endregion

		
	}
}
