// Stand-in for the Unity engine's value types (not the engine): vectors, rotations and rectangles,
// with only the members and arithmetic that the game calls.
using System;

namespace UnityEngine {
	public struct Vector2 {
		public float x;
		public float y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3 {
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>
		/// These are writable fields here; Unity's Vector3.zero and Vector3.up are read-only
		/// properties.
		/// </summary>
		public static Vector3 zero = new Vector3(0, 0, 0);
		public static Vector3 up = new Vector3(0, 1, 0);

		public float magnitude {
			get { return (float)Math.Sqrt(x*x + y*y + z*z); }
		}

		public void Normalize() {
			float m = magnitude;
			if(m > 1e-5f) this = this * (1/m);
			else this = zero;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) {
			return new Vector3(a.x+b.x, a.y+b.y, a.z+b.z);
		}
		public static Vector3 operator -(Vector3 a, Vector3 b) {
			return new Vector3(a.x-b.x, a.y-b.y, a.z-b.z);
		}
		public static Vector3 operator *(Vector3 a, float f) {
			return new Vector3(a.x*f, a.y*f, a.z*f);
		}
	}

	public struct Quaternion {
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w) {
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		/// <summary>
		/// Also a writable field, unlike Unity's read-only Quaternion.identity.
		/// </summary>
		public static Quaternion identity = new Quaternion(0, 0, 0, 1);

		public static Quaternion AngleAxis(float angle, Vector3 axis) {
			axis.Normalize();
			double h = angle * Math.PI / 360;
			float s = (float)Math.Sin(h);
			return new Quaternion(axis.x*s, axis.y*s, axis.z*s, (float)Math.Cos(h));
		}

		// degrees, turned about z, then x, then y
		public static Quaternion Euler(float x, float y, float z) {
			return AngleAxis(y, Vector3.up) * AngleAxis(x, new Vector3(1, 0, 0)) * AngleAxis(z, new Vector3(0, 0, 1));
		}

		// radians
		public static Quaternion EulerAngles(float x, float y, float z) {
			float d = (float)(180 / Math.PI);
			return Euler(x*d, y*d, z*d);
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) {
			return new Quaternion(a.w*b.x + a.x*b.w + a.y*b.z - a.z*b.y,
			                      a.w*b.y - a.x*b.z + a.y*b.w + a.z*b.x,
			                      a.w*b.z + a.x*b.y - a.y*b.x + a.z*b.w,
			                      a.w*b.w - a.x*b.x - a.y*b.y - a.z*b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v) {
			Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * new Quaternion(-q.x, -q.y, -q.z, q.w);
			return new Vector3(r.x, r.y, r.z);
		}
	}

	public struct Rect {
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height) {
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}
}
