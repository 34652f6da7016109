/*
 * Holds a tetrahedron as four vertices and derives its circumsphere and centroid; equality and
 * hashing compare only those four fields.
 */
using System;

namespace Valvilio {
	public struct Tetra : IEquatable<Tetra> {
		public Vec3 a, b, c, d;

		public void CalculateCircumsphere(out Vec3 center, out double radius) {
			var ab = b - a;
			var ac = c - a;
			var ad = d - a;

			var lab = ab.Magnitude;
			var lac = ac.Magnitude;
			var lad = ad.Magnitude;

			// Each term is weighted by a squared edge length; dividing n by det gives the center's
			// offset from a, and its length gives the radius.
			var n = lad * lad * (ab ^ ac) + lac * lac * (ad ^ ab) + lab * lab * (ac ^ ad);
			var det = 2 * new Mat3(
				b.x - a.x, b.y - a.y, b.z - a.z,
				c.x - a.x, c.y - a.y, c.z - a.z,
				d.x - a.x, d.y - a.y, d.z - a.z
			).Determinant;

			radius = n.Magnitude / det;
			center = a + n / det;
		}

		public Vec3 Centroid {
			get { return (a + b + c + d) / 4; }
		}

		public override int GetHashCode() {
			// The sum ignores vertex order, so reordered tetras share a hash, while Equals still
			// compares vertex by vertex.
			return a.GetHashCode() + b.GetHashCode() + c.GetHashCode() + d.GetHashCode();
		}

		public override bool Equals(object obj) {
			return obj is Tetra && Equals((Tetra) obj);
		}

		public bool Equals(Tetra o) {
			return a == o.a && b == o.b && c == o.c && d == o.d;
		}

		public static bool operator ==(Tetra a, Tetra b) {
			return a.a == b.a && a.b == b.b && a.c == b.c && a.d == b.d;
		}

		public static bool operator !=(Tetra a, Tetra b) {
			return a.a != b.a || a.b != b.b || a.c != b.c || a.d != b.d;
		}
	}
}
