using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ixmezo.Utilities {

	public static class MathUtilities {

		/// <summary>
		/// Solves |o + t*d - c|^2 = r^2 for t. The direction must be normalized, because the
		/// quadratic term is taken as 1. The returned x and y are the near and far t values, and
		/// either can be negative when the hit lies behind the origin.
		/// </summary>
		public static bool RaySphereIntersection(Ray ray, Vector3 sphereCenter, float sphereRadius, out Vector2 intersection) {
			Vector3 whereIam = ray.origin - sphereCenter;
			float dot = Vector3.Dot(whereIam, ray.direction);
			float opHalfDelta = Vector3.Dot(whereIam, whereIam) - sphereRadius * sphereRadius;
			// This is a quarter of the discriminant. For example, an origin 5 units in front of a
			// sphere of radius 1 gives dot -5 and 25 - 1 = 24, so delta is 1 and t is 4 and 6.
			float delta = dot * dot - opHalfDelta;

			if (delta < 0) {
				intersection = Vector2.zero;
				return false;
			}

			delta = Mathf.Sqrt(delta);
			intersection = new Vector2(-dot - delta, -dot + delta);
			return true;
		}

		/// <summary>
		/// True only if the point projects forward along the segment and lies closer to the origin
		/// than the destination does. Collinearity is not checked, and both endpoints are excluded.
		/// </summary>
		public static bool IsPointContainedInVector(Vector3 segmentOrigin, Vector3 segmentDestination, Vector3 point) {
			bool vectorResult = false;
			Vector3 vectorAB = segmentDestination - segmentOrigin;
			Vector3 vectorAC = point - segmentOrigin;
			if (Vector3.Dot(vectorAB, vectorAC) > 0 && (vectorAC).sqrMagnitude < (vectorAB).sqrMagnitude) {
				vectorResult = true;
			}
			return vectorResult;
		}

		public static bool IsPointContainedInVector(Tuple<Vector3, Vector3> segment, Vector3 point) {
			return IsPointContainedInVector(segment.Item1, segment.Item2, point);
		}


		/// <summary>
		/// Returns false when the planes are close to parallel. Otherwise the line point is found
		/// by moving from plane2's position within plane2 until it reaches plane1.
		/// </summary>
		public static bool PlanePlaneIntersection(out Vector3 linePoint, out Vector3 lineVector,
			Vector3 plane1Normal, Vector3 plane1Position, Vector3 plane2Normal, Vector3 plane2Position) {

			linePoint = Vector3.zero;
			lineVector = Vector3.zero;

			//We can get the direction of the line of intersection of the two planes by calculating the 
			//cross product of the normals of the two planes. Note that this is just a direction and the line
			//is not fixed in space yet. We need a point for that to go with the line vector.
			lineVector = Vector3.Cross(plane1Normal, plane2Normal);

			//Next is to calculate a point on the line to fix it's position in space. This is done by finding a vector from
			//the plane2 location, moving parallel to it's plane, and intersecting plane1. To prevent rounding
			//errors, this vector also has to be perpendicular to lineDirection. To get this vector, calculate
			//the cross product of the normal of plane2 and the lineDirection.		
			Vector3 ldir = Vector3.Cross(plane2Normal, lineVector);

			float denominator = Vector3.Dot(plane1Normal, ldir);

			//Prevent divide by zero and rounding errors by requiring about 5? degrees angle between the planes.
			if (Mathf.Abs(denominator) > 0.006f) {

				// The numerator measures plane1's offset along its own normal, so t is the step
				// along ldir needed to reach plane1.
				Vector3 plane1ToPlane2 = plane1Position - plane2Position;
				float t = Vector3.Dot(plane1Normal, plane1ToPlane2) / denominator;
				linePoint = plane2Position + t * ldir;
				return true;
			} else return false;
		}

		/// <summary>
		/// The lines are infinite through the given point pairs. They count as intersecting only if
		/// they are nearly coplanar and not near parallel; s is the parameter along line1.
		/// </summary>
		public static bool LineLineIntersection(out Vector3 intersection, Tuple<Vector3, Vector3> line1, Tuple<Vector3, Vector3> line2) {

			Vector3 deltaLine1 = line1.Item2 - line1.Item1;
			Vector3 deltaLine2 = line2.Item2 - line2.Item1;
			Vector3 deltaLine2Line1 = line2.Item1 - line1.Item1;

			Vector3 c1 = Vector3.Cross(deltaLine1, deltaLine2);
			Vector3 c2 = Vector3.Cross(deltaLine2Line1, deltaLine2);

			float dot = Vector3.Dot(deltaLine2Line1, c1);

			// Both thresholds are absolute, so they behave differently for long and short segment
			// vectors.
			if (Mathf.Abs(dot) < 1e-4f && c1.sqrMagnitude > 1e-4f) {
				float s = Vector3.Dot(c2, c1) / c1.sqrMagnitude;
				intersection = line1.Item1 + deltaLine1 * s;
				return true;
			}

			intersection = Vector3.zero;
			return false;
		}

		/// <summary>
		/// Finds s and t on infinite lines that minimise the distance between the two points. For
		/// parallel lines or a zero-length input, d is 0 and false is returned.
		/// </summary>
		public static bool ClosestPointsOnTwoLines(out Vector3 closestPointLine1, out Vector3 closestPointLine2,
			Vector3 line1Origin, Vector3 line1Destination, Vector3 line2Origin, Vector3 line2Destination) {

			Vector3 deltaLine1 = line1Destination - line1Origin;
			Vector3 deltaLine2 = line2Destination - line2Origin;

			closestPointLine1 = Vector3.zero;
			closestPointLine2 = Vector3.zero;

			float a = Vector3.Dot(deltaLine1, deltaLine1);
			float b = Vector3.Dot(deltaLine1, deltaLine2);
			float e = Vector3.Dot(deltaLine2, deltaLine2);

			float d = a * e - b * b;


			//lines are not parallel
			if (d != 0) {
				Vector3 r = line1Origin - line2Origin;
				float c = Vector3.Dot(deltaLine1, r);
				float f = Vector3.Dot(deltaLine2, r);

				float s = (b * f - c * e) / d;
				float t = (a * f - c * b) / d;

				closestPointLine1 = line1Origin + deltaLine1 * s;
				closestPointLine2 = line2Origin + deltaLine2 * t;

				return true;
			} else {
				return false;
			}
		}

		public static bool ClosestPointsOnTwoLines(out Vector3 closestPointLine1, out Vector3 closestPointLine2,
			Tuple<Vector3, Vector3> line1, Tuple<Vector3, Vector3> line2) {
			return ClosestPointsOnTwoLines(out closestPointLine1, out closestPointLine2, line1.Item1, line1.Item2, line2.Item1, line2.Item2);
		}

		/// <summary>
		/// Projects onto the infinite line, not the segment, so the result can fall outside the two
		/// points.
		/// </summary>
		public static Vector3 ClosestPointsOnLine(Vector3 point, Tuple<Vector3, Vector3> line) {
			return line.Item1 + Vector3.Project(point - line.Item1, line.Item2 - line.Item1);
		}

		/// <summary>
		/// Spreads points over the unit sphere with golden-angle steps. Index 0 sits at z = 1, and
		/// the cosine falls by 2/pointCount per step. A count of 0 or less returns an empty list.
		/// </summary>
		public static List<Vector3> GetFibonacciSpherePoints(int pointCount) {
			List<Vector3> points = new List<Vector3>();

			float phi = (Mathf.Sqrt(5) + 1) / 2;
			// The golden angle is 2π/φ, about 3.88 radians or 222.5°.
			float ga = (2 * Mathf.PI) / phi;

			for (int i = 0; i < pointCount; i++) {
				float theta = i * ga;
				// For example, with 4 points the cosines are 1, 0.5, 0 and -0.5, so the pole z =
				// -1 is never reached.
				float phi2 = Mathf.Acos(1 - i / (pointCount / 2.0f));

				float x = Mathf.Cos(theta) * Mathf.Sin(phi2);
				float y = Mathf.Sin(theta) * Mathf.Sin(phi2);
				float z = Mathf.Cos(phi2);

				points.Add(new Vector3(x, y, z));
			}
			return points;
		}

	}
}
