/*
 * Stores a rail as parallel lists of positions, normals and four-component data, grouped in runs
 * of four points per cubic Bezier segment, and samples them by a global parameter t in 0..1 that
 * is split across the segments. Each segment owns its four control points, so neighbouring
 * segments repeat the joint point rather than sharing it. Add, Insert, Remove, Set and Reset write
 * all three lists together so an index means the same point in each. Append and PreAppend join
 * another path onto either end: they first move this path's joint and handle points and the other
 * path's, then copy the other path's points in.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Rollercoaster
{
	[System.Serializable]
	public class BezierRailPath
	{
		// x: roll
		// y: external roll percentage
		// z: max speed
		// w: id
		static readonly Vector4 DEFAULT_PARAMETERS = new Vector4(.1f, 0, float.MaxValue, -1);
		/// <summary>
		/// Starting capacity for each of the three lists, so short rails do not resize them while
		/// points are added.
		/// </summary>
		private const int DEFAULT_CAPACITY = 32;
		
		/// <summary>
		/// Positions, normals and parameters are parallel: the i-th entry of each describes the
		/// same control point, and every structural edit touches all three to keep their counts
		/// equal.
		/// </summary>
		[SerializeField]
		private List<Vector3> worldPositions = new List<Vector3>(DEFAULT_CAPACITY);
		
		[SerializeField]
		private List<Vector3> worldNormals = new List<Vector3>(DEFAULT_CAPACITY);
		
		[SerializeField]
		private List<Vector4> parameters = new List<Vector4>(DEFAULT_CAPACITY);

        [SerializeField]
        public BoundsType boundsType = BoundsType.AllSegments;
		
		/// <summary>
		/// Picks the segment from t and evaluates its cubic. Example: 12 points give 3 segments; t
		/// = 0.5 gives t*3 = 1.5, so segment 1 (points 4..7) at local s = 0.5. An empty or null
		/// list throws.
		/// </summary>
		private Vector3 InterpolateBezier3(List<Vector3> points, float t)
		{
			if (points == null || points.Count == 0)
				throw new System.Exception();
			// Clamping keeps the segment index between 0 and numSegments, so values outside 0..1
			// return the end points.
			t = Mathf.Max(Mathf.Min(t, 1), 0);
			// At t = 1 the segment index would equal numSegments and read past the list, so the
			// last stored point is returned directly; points beyond a multiple of four are reached
			// only here.
			if (t == 1)
				return points[points.Count - 1];
			
			int numSegments = points.Count / 4;
            int segment = (int)(t * numSegments);
            int pi = segment * 4;
            Vector3 p0 = points[pi];
			Vector3 p1 = points[pi + 1];
			Vector3 p2 = points[pi + 2];
			Vector3 p3 = points[pi + 3];
            // Local parameter within the chosen segment, from 0 up to just under 1.
            float s = t * numSegments - segment;
            return InterpolateSegmentBezier3(p0, p1, p2, p3, s);
		}
		
		/// <summary>
		/// Cubic Bernstein form: weights (1-s)^3, 3s(1-s)^2, 3s^2(1-s) and s^3 sum to 1, so s = 0
		/// gives p0 and s = 1 gives p3.
		/// </summary>
		public static Vector3 InterpolateSegmentBezier3(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float s)
		{
			float invT = 1 - s;
			float invTsquare = invT * invT;
			float invTcube = invTsquare * invT;
			
			float tSquare = s * s;
			float tCube = tSquare * s;
			return invTcube * p0 + 3 * s * invTsquare * p1 + 3 * tSquare * invT * p2 + tCube * p3;
		}
		
		/// <summary>
		/// Same segment lookup as InterpolateBezier3 but blends all four data components, including
		/// w, with the cubic weights.
		/// </summary>
		private Vector4 InterpolateBezier4(List<Vector4> points, float t)
		{
			if (points == null || points.Count == 0)
				throw new System.Exception();
			t = Mathf.Max(Mathf.Min(t, 1), 0);
			if (t == 1)
				return points[points.Count - 1];
			
			int numSegments = points.Count / 4;
            int segment = (int)(t * numSegments);
            int pi = segment * 4;


            Vector4 p0 = points[pi];
            Vector4 p1 = points[pi + 1];
            Vector4 p2 = points[pi + 2];
            Vector4 p3 = points[pi + 3];
            float s = t * numSegments - segment;


            float invT = 1 - s;
			float invTsquare = invT * invT;
			float invTcube = invTsquare * invT;
			
			float tSquare = s * s;
			float tCube = tSquare * s;
			return invTcube * p0 + 3 * s * invTsquare * p1 + 3 * tSquare * invT * p2 + tCube * p3;
		}
		
		/// <summary>
		/// Uses the same segment lookup but returns the first data entry of the segment unblended,
		/// so the result changes in steps at segment borders.
		/// </summary>
		private Vector4 InterpolateData(List<Vector4> data, float t)
		{
			if (data == null || data.Count == 0)
				throw new System.Exception();
			t = Mathf.Max(Mathf.Min(t, 1), 0);
			if (t == 1)
				return data[data.Count - 1];
			
			int numSegments = data.Count / 4;
            int segment = (int)(t * numSegments);
            int pi = segment * 4;
			return data[pi];
		}
		
		/// <summary>
		/// Position and normal are smooth blends; the normal is the raw blend, so its length can
		/// differ from 1. Data here is blended, unlike InterpolateDatas, which steps.
		/// </summary>
		public void Interpolate(float t, ref Vector3 pos, ref Vector3 norm, ref Vector4 data)
		{
			pos = InterpolateBezier3(worldPositions, t);
			norm = InterpolateBezier3(worldNormals, t);
			data = InterpolateBezier4(parameters, t);
		}

		public Vector3 InterpolatePositions(float t)
		{
			return InterpolateBezier3(worldPositions, t);
		}
		public Vector3 InterpolateNormals(float t)
		{
			return InterpolateBezier3(worldNormals, t);
		}
		public Vector4 InterpolateDatas(float t)
		{
			return InterpolateData(parameters, t);
		}
		
		/// <summary>
		/// Takes a segment index and a local parameter directly, with no clamping, so the segment
		/// must exist and t should lie in 0..1.
		/// </summary>
		public Vector3 InterpolateSegmentPositions(int segment, float t)
		{
			int pi = segment * 4;
			Vector3 p0 = GetPosition(pi);
			Vector3 p1 = GetPosition(pi + 1);
			Vector3 p2 = GetPosition(pi + 2);
			Vector3 p3 = GetPosition(pi + 3);
			return InterpolateSegmentBezier3(p0, p1, p2, p3, t);
		}
		
		/* Derivative of the interpolation function */
		public Vector3 InterpolateTangent(float t)
		{
			// Derivative of the cubic with respect to the local parameter s; multiply by
			// NumSegments to get the rate against the global t.
			if(worldPositions == null || worldPositions.Count == 0)
				throw new System.Exception();
			t = Mathf.Max(Mathf.Min(t, 1), 0);
			// At t = 1 the segment index would run past the list, so the tangent is read just
			// before the end instead.
			if(t == 1)
				return InterpolateTangent(0.99f);
			
			int numSegments = worldPositions.Count / 4;
            int segment = (int)(t * numSegments);
            int pi = segment * 4;
            Vector3 p0 = worldPositions[pi];
			Vector3 p1 = worldPositions[pi + 1];
			Vector3 p2 = worldPositions[pi + 2];
			Vector3 p3 = worldPositions[pi + 3];
            float s = t * numSegments - segment;
            float invT = 1 - s;
			float invTsquare = invT * invT;
			float tSquare = s * s;
			// Expanded derivative: -3(1-s)^2 p0 + 3(1-s)^2 p1 - 6s(1-s) p1 + 6s(1-s) p2 - 3s^2 p2
			// + 3s^2 p3.
			return -3 * invTsquare *p0 + 3 * invTsquare * p1 - 6 * s * invT * p1 - 3 * tSquare * p2 + 6 * s * invT * p2 + 3 * tSquare * p3;
		}
		
		public int Count()
		{
			return worldPositions.Count;
		}

        /// <summary>
        /// Integer division: 10 points give 2 segments, and the last two points are not part of any
        /// segment.
        /// </summary>
        public int NumSegments()
        {
            return Count() / 4;
        }

        public void Add(Vector3 p, Vector3 n, Vector4 data)
		{
			worldPositions.Add(p);
			worldNormals.Add(n);
			parameters.Add(data);
		}

        public void Insert(int index, Vector3 p, Vector3 n, Vector4 data)
        {
            worldPositions.Insert(index, p);
            worldNormals.Insert(index, n);
            parameters.Insert(index, data);
        }

        public void Insert(int index, Vector3 p)
        {
            // Points added without normal or data get an up normal and DEFAULT_PARAMETERS.
            Insert(index, p, Vector3.up, DEFAULT_PARAMETERS);
        }

        public void Add(Vector3 p)
		{
			Add(p, Vector3.up, DEFAULT_PARAMETERS);
		}

		public void Remove(int index)
		{
			worldPositions.RemoveAt(index);
			worldNormals.RemoveAt(index);
			parameters.RemoveAt(index);
		}
		
		public Vector3 GetPosition(int index)
		{
			return worldPositions[index];
		}
		
		public Vector3 GetNormal(int index)
		{
			return worldNormals[index];
		}

        public Vector4 GetData(int index)
        {
            return parameters[index];
        }

        public void SetData(int index, Vector4 data)
        {
            parameters[index] = data;
        }

        public void Set(int index, Vector3 p, Vector3 n, Vector4 data)
		{
			worldPositions[index] = p;
			worldNormals[index] = n;
			parameters[index] = data;
		}

		public void Set(int index, Vector3 p)
		{
			worldPositions[index] = p;
		}

		/// <summary>
		/// Writes the id into w of every point's parameters, keeping the other three components.
		/// </summary>
		public void SetID(int id)
		{
			for (int i = 0; i < Count(); ++i)
			{
				Vector4 v = parameters[i];
				v.w = id;
				parameters[i] = v;
			}
        }
		
		public void SetNormal(int id, Vector3 normal)
		{
			worldNormals[id]  = normal;
		}
		
		public void SetID(int id, int pointIndex)
		{
			Vector4 v = parameters[pointIndex];
			v.w = id;
			parameters[pointIndex] = v;
		}
		
		public Vector3 FirstPosition(int offset = 0)
		{
			return worldPositions[offset]; 
		}
		
		/// <summary>
		/// Offset counts back from the end: LastPosition(3) is the first point of the last
		/// four-point segment.
		/// </summary>
		public Vector3 LastPosition(int offset = 0)
		{
			return worldPositions[Count() - 1 - offset];
		}
		
		/// <summary>
		/// Approximates arc length by summing straight distances between samples spaced step apart
		/// in t; the default gives about a thousand samples, and a smaller step costs more
		/// evaluations.
		/// </summary>
		public float Length(float step = 0.001f)
		{
			float ls = 0;
			Vector3 a = InterpolateBezier3(worldPositions, 0);
			for (float t = step; t <= 1; t += step)
			{
				Vector3 b = InterpolateBezier3(worldPositions, t);
                ls += Vector3.Distance(b, a);
				a = b;
			}
			return ls;
		}
		
		/// <summary>
		/// Only positions move; normals are directions and stay as they are.
		/// </summary>
		public void Translate(Vector3 delta)
		{
			int c = Count();
			for (int i = 0; i < c; ++i)
			{
				worldPositions[i] += delta;
			}
		}
		
		/// <summary>
		/// Advances t by about distance in world units over numIteration steps. Each step divides
		/// its share of the distance by the speed |dP/dt|, the segment tangent length times the
		/// segment count. The loop stops early once t passes 1, so the returned value can exceed 1.
		/// </summary>
		public float GetPointForwardFrom(float from, float distance, int numIteration = 15)
		{
			float newPosition = from;
			float interval = 1.0f / numIteration;
			int ns = NumSegments();
			for(int i = 0; i < numIteration; i++)
			{
				Vector3 forward = InterpolateTangent(newPosition);
				float forwardLength = forward.magnitude;
				forwardLength *= ns;
				newPosition += (distance * interval) / forwardLength;
				if(newPosition > 1.0f) break;
			}
			return newPosition;
		}
		
		public void Reset()
		{
			worldPositions.Clear();
			worldNormals.Clear();
			parameters.Clear();
		}
		
		/// <summary>
		/// Needs at least four points: sets the first point and places both handles at one and two
		/// thirds of the way to point 3, so the first segment becomes a straight line.
		/// </summary>
		public void RecalculateFirstSegment(Vector3 firstPoint)
		{
			worldPositions[0] = firstPoint;
			
			Vector3 dir = worldPositions[3] - firstPoint;
			worldPositions[1] = firstPoint + dir / 3;
			worldPositions[2] = firstPoint + dir * 2 / 3;
		}
		
		/// <summary>
		/// Mirror of RecalculateFirstSegment at the end: the handles sit at thirds of the line from
		/// the new last point back to the start of the last segment.
		/// </summary>
		public void RecalculateLastSegment(Vector3 lastPoint)
		{
			int count = Count () - 1;
			worldPositions[count] = lastPoint;
			
			Vector3 dir = worldPositions[count - 3] - lastPoint;
			worldPositions[count - 2] = lastPoint + dir * 2 / 3;
			worldPositions[count - 1] = lastPoint + dir / 3;
		}
		
		/// <summary>
		/// The path argument is changed too: its joint and handle are moved before its points are
		/// copied. Reversed joins via path's last segment and copies it back to front.
		/// </summary>
		public void Append(BezierRailPath path, float K, bool reversed = false)
		{
			// Index of the end of the other path's segment next to the joint: point 3 of its first
			// segment, or the start point of its last segment when reversed.
			int id = (!reversed) ? 3 : path.Count() - 4;
			Vector3 forward =  LastPosition(3) - path.GetPosition(id);
			// t becomes the offset from this path's last point to the midpoint between the start
			// of this path's last segment and that other end point.
			Vector3 t = LastPosition(3) - forward * 0.5f;
			t -= LastPosition(0);
			float d = forward.magnitude; 
			// Unit direction from the other path toward this one; the two points must differ,
			// since the vector is divided by its length.
			forward = forward / d;
			id = (!reversed) ? 1 : path.Count() - 2;
			int id2 = (!reversed) ? 0 : path.Count() - 1;
			// The shared joint is moved halfway toward that midpoint.
			Set(Count() - 1, LastPosition(0) + t * 0.5f);
			path.Set(id2, LastPosition(0));
			// Both handles lie on one line through the joint, K units either side, so the rail's
			// direction carries across the join without a kink.
			path.Set(id, LastPosition(0) - forward * K);
			Set(Count() - 2, LastPosition(0) + forward * K);
			if (!reversed)
			{
				// Every point of the other path is appended, including its joint, which repeats
				// this path's last point as each segment keeps four points of its own.
				int count = path.Count();
				for (int i = 0; i < count; ++i)
				{
					Add(path.GetPosition(i), path.GetNormal(i), path.GetData(i));
				}
			}
			else
			{
				int count = path.Count();
				for (int i = count - 1; i >= 0; --i)
				{
					Add(path.GetPosition(i), path.GetNormal(i), path.GetData(i));
				}
			}
		}
		
		/// <summary>
		/// Joins path in front of this one. Both paths' point 0 become the joint, with handles K
		/// units to either side along the direction between their point 3s. Path is changed as
		/// well.
		/// </summary>
		public void PreAppend(BezierRailPath path, float K)
		{
			int id = 3;
			Vector3 backward =  GetPosition(3) - path.GetPosition(id);
			Vector3 t = GetPosition(3) - backward * 0.5f;
			t -= FirstPosition(0);
			float d = backward.magnitude;
			backward = backward / d;
			Set(0, FirstPosition(0) + t * 0.5f);
			path.Set(0, FirstPosition(0));
			Set(1, FirstPosition(0) + backward * K);
			path.Set(1, FirstPosition(0) - backward * K);
			int count = path.Count();
			// Inserting each point at index 0 reverses path, so its point 0 lands next to this
			// path's first point and its first segment becomes the segment just before this one.
			for (int i = 0; i < count; ++i)
			{
				Insert(0, path.GetPosition(i), path.GetNormal(i), path.GetData(i));
			}
		}
	}
}
