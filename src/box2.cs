/*
 * Axis-aligned rectangle stored as four Double edges, where a normal box has Left < Right and Top
 * < Bottom, as HasArea and the System.Drawing conversions assume. Boxes are built from edges, from
 * two corners, from System.Drawing rectangles, with At (upper-left plus size) or with Around
 * (center plus size). Several operations come in pairs: a void method that changes this struct in
 * place, and an "-ed" form that returns a changed copy. Vector math, transforms, polygons and
 * segment intersection are delegated to Vec2, Mat3, Poly2 and MathLib.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace Valvilio {
	
	public struct Box2 : IEquatable<Box2> {
		
		/// <summary>
		/// Public mutable fields; nothing keeps Left &lt;= Right or Top &lt;= Bottom, so call
		/// Normalize when edges may have been given in either order.
		/// </summary>
		public Double Left, Top, Right, Bottom;

		// ....
		// CONSTRUCTORS & FACTORIES
		// ....
		
		public Box2( Double _Left, Double _Top, Double _Right, Double _Bottom ) {
			Left = _Left;
			Top = _Top;
			Right = _Right;
			Bottom = _Bottom;
		}
		
		public Box2( Vec2 _Min, Vec2 _Max ) {
			Left = _Min.x;
			Top = _Min.y;
			Right = _Max.x;
			Bottom = _Max.y;
		}
		
		public Box2( System.Drawing.Rectangle rc ) {
			Left = rc.Left;
			Top = rc.Top;
			Right = rc.Right;
			Bottom = rc.Bottom;
		}
		
		public Box2( System.Drawing.RectangleF rc ) {
			Left = rc.Left;
			Top = rc.Top;
			Right = rc.Right;
			Bottom = rc.Bottom;
		}

		public static Box2 At( Vec2 ul, Vec2 sz ) {
			return new Box2( ul.x, ul.y, ul.x+sz.x, ul.y+sz.y );
		}
		
		public static Box2 At( Double x, Double y, Double width, Double height ) {
			return new Box2( x, y, x+width, y+height );
		}

		/// <summary>
		/// Splits the size evenly about the center, e.g. center (10,10) and size (4,6) give edges
		/// 8, 7, 12, 13.
		/// </summary>
		public static Box2 Around( Vec2 cent, Vec2 sz ) {
			return new Box2( cent.x - sz.x/2, cent.y - sz.y/2, cent.x + sz.x/2, cent.y + sz.y/2 );
		}
		
		public static Box2 Around( Double cx, Double cy, Double width, Double height ) {
			return new Box2( cx - width/2, cy - height/2, cx + width/2, cy + height/2 );
		}
		
		// ....
		// EQUIVALENCY COMPARE
		// ....

		public override int GetHashCode() {
			return Left.GetHashCode() + Top.GetHashCode() + Right.GetHashCode() + Bottom.GetHashCode();
		}
		
		public override bool Equals( object obj ) {
			return obj is Box2 && Equals((Box2)obj);
		}
		
		public bool Equals( Box2 o ) {
			// Each edge is matched through MathLib.CompareScalar, so equality follows that
			// function's rule rather than plain Double ==.
			return MathLib.CompareScalar( Left, o.Left ) == 0 &&
				   MathLib.CompareScalar( Top, o.Top ) == 0 &&
				   MathLib.CompareScalar( Right, o.Right ) == 0 &&
				   MathLib.CompareScalar( Bottom, o.Bottom ) == 0;
		}
		
		public static Boolean operator==( Box2 a, Box2 b ) {
			return MathLib.CompareScalar( a.Left, b.Left ) == 0 &&
				   MathLib.CompareScalar( a.Top, b.Top ) == 0 &&
				   MathLib.CompareScalar( a.Right, b.Right ) == 0 &&
				   MathLib.CompareScalar( a.Bottom, b.Bottom ) == 0;
		}
		
		public static Boolean operator!=( Box2 a, Box2 b ) {
			// Mirrors operator== edge by edge, so the two operators stay exact opposites.
			return MathLib.CompareScalar( a.Left, b.Left ) != 0 ||
				   MathLib.CompareScalar( a.Top, b.Top ) != 0 ||
				   MathLib.CompareScalar( a.Right, b.Right ) != 0 ||
				   MathLib.CompareScalar( a.Bottom, b.Bottom ) != 0;
		}

		// ....
		// GETTORS
		// ....

		public Vec2 Min {
			get { return new Vec2( Left, Top ); }
			set { Left = value.x; Top = value.y; }
		}
		
		public Vec2 Max {
			get { return new Vec2( Right, Bottom ); }
			set { Right = value.x; Bottom = value.y; }
		}
		
		public Vec2 UL {
			get { return new Vec2( Left, Top ); }
			set { Left = value.x; Top = value.y; }
		}
		
		public Vec2 UR {
			get { return new Vec2( Right, Top ); }
			set { Right = value.x; Top = value.y; }
		}
		
		public Vec2 LL {
			get { return new Vec2( Left, Bottom ); }
			set { Left = value.x; Bottom = value.y; }
		}
		
		public Vec2 LR {
			get { return new Vec2( Right, Bottom ); }
			set { Right = value.x; Bottom = value.y; }
		}
		
		public Vec2 Center {
			get { return new Vec2( (Left+Right)/2, (Top+Bottom)/2 ); }
			// Moves the whole box by the difference between the new and old center, keeping the
			// size.
			set { Offset( value - Center ); }
		}

		public Double Width {
			get { return Right-Left; }
			// Grows or shrinks both sides by half the change, keeping the center: Left 0, Right 10
			// set to Width 14 gives sz 2, so Left -2 and Right 12.
			set { Double sz = (value-Width)/2; Left -= sz; Right += sz; }
		}
		
		public Double Height {
			get { return Bottom-Top; }
			set { Double sz = (value-Height)/2; Top -= sz; Bottom += sz; }
		}
		
		public Vec2 Size {
			get { return new Vec2( Right-Left, Bottom-Top ); }
			// Rebuilds the box with Around so the center stays fixed; assigning to this works
			// because Box2 is a struct.
			set { this = Around( Center, value ); }
		}
		
		public Vec2 Point( Double x, Double y ) {
			// Treats x and y as fractions of the size measured from the upper-left corner.
			return UL + Size.MultComps( x, y );
		}

		public Vec2 Point( Vec2 v ) {
			return UL + Size.MultComps( v );
		}

		public Box2 PointBoxAt( Double x, Double y, Double sx, Double sy ) {
			return PointBoxAt( new Vec2(x,y), new Vec2(sx,sy) );
		}

		public Box2 PointBoxAt( Vec2 v, Double sx, Double sy ) {
			return PointBoxAt( v, new Vec2(sx,sy) );
		}

		public Box2 PointBoxAt( Vec2 ulPoint, Vec2 size ) {
			// Both the point and the size are taken as fractions of this box, so the result is a
			// sub-box in this box's coordinates.
			return Box2.At( Point( ulPoint ), size.MultComps( this.Size ) );
		}

		public Poly2 Polygon {
			get {
				// Corners run UL, UR, LR, LL, a closed loop around the edges.
				return new Poly2(
					(IEnumerable<Vec2>)new Vec2[] { UL, UR, LR, LL }
				);
			}
		}
		
		public Box2 MultComps( Double d ) {
			return new Box2( Left*d, Top*d, Right*d, Bottom*d );
		}
		
		public Box2 MultComps( Vec2 v ) {
			return new Box2( Left*v.x, Top*v.y, Right*v.x, Bottom*v.y );
		}

		public Box2 Portion( Double left, Double top, Double right, Double bottom ) {
			// Arguments are fractions of the width and height: box (10,20,110,70) with
			// Portion(0,0,0.5,1) gives (10,20,60,70).
			return new Box2( Left + left * Width, Top + top * Height, Left + right * Width, Top + bottom * Height );
		}

		public Box2 MultComps( Box2 o ) {
			return new Box2( Left * o.Left, Top * o.Top, Right * o.Right, Bottom * o.Bottom );
		}
		
		public Box2 DivComps( Double d ) {
			return new Box2( Left/d, Top/d, Right/d, Bottom/d );
		}
		
		public Box2 DivComps( Vec2 v ) {
			return new Box2( Left/v.x, Top/v.y, Right/v.x, Bottom/v.y );
		}
		
		public static explicit operator Rectangle( Box2 b ) {
			// Adding .5 before the cast rounds positive values to the nearest integer (2.6 becomes
			// 3); width and height are rounded on their own, not from the rounded edges.
			return new Rectangle( (Int32)(b.Left+.5), (Int32)(b.Top+.5), (Int32)(b.Width+.5), (Int32)(b.Height+.5) );
		}
		
		public static implicit operator RectangleF( Box2 b ) {
			return new RectangleF( (Single)b.Left, (Single)b.Top, (Single)b.Width, (Single)b.Height );
		}
		
		public static Box2 operator*( Box2 a, Double s ) {
			return new Box2( a.Min * s, a.Max * s );
		}
		
		public static Box2 operator/( Box2 a, Double s ) {
			return new Box2( a.Min / s, a.Max / s );
		}
		
		public Double Area {
			get { return Width * Height; }
		}
		
		public Boolean HasArea {
			// Strict comparisons, so Empty and any zero-width or zero-height box report false.
			get { return Left < Right && Top < Bottom; }
		}
		
		public override string ToString() {
			Vec2 sz = Size;
			return string.Concat( "(", Left.ToString( "#0.0000" ), ", ", Top.ToString( "#0.0000" ), ": ",
				"(", sz.x.ToString( "#0.0000" ), "x", sz.y.ToString( "#0.0000" ), ")" );
		}

		public void Offset( Vec2 o ) {
			Left += o.x;
			Top += o.y;
			Right += o.x;
			Bottom += o.y;
		}

		public void Offset( Double ox, Double oy ) {
			Left += ox;
			Top += oy;
			Right += ox;
			Bottom += oy;
		}

		public Box2 Offsetted( Vec2 o ) {
			return new Box2( Left + o.x, Top + o.y, Right + o.x, Bottom + o.y );
		}
		
		public Box2 Offsetted( Double ox, Double oy ) {
			return new Box2( Left + ox, Top + oy, Right + ox, Bottom + oy );
		}
		
		public Vec2 FromUL( Double ox, Double oy ) {
			return UL + Size.MultComps( ox, oy );
		}
		
		public Vec2 FromUL( Vec2 o ) {
			return UL + Size.MultComps( o );
		}
		
		public Box2 Normalized {
			get {
				Box2 r = new Box2();
				// A new Box2() starts at zero, but every field is assigned on both branches, so no
				// zero survives.
				if( Left <= Right ) {
					r.Left = Left;
					r.Right = Right;
				} else {
					r.Left = Right;
					r.Right = Left;
				}
				if( Top <= Bottom ) {
					r.Top = Top;
					r.Bottom = Bottom;
				} else {
					r.Top = Bottom;
					r.Bottom = Top;
				}
				return r;
			}
		}

		/// <summary>
		/// Pushes out only the edges the point lies beyond; a point already inside leaves the box
		/// unchanged.
		/// </summary>
		public void Expand( Vec2 p ) {
			if( Left > p.x )
				Left = p.x;
			if( Right < p.x )
				Right = p.x;
			if( Top > p.y )
				Top = p.y;
			if( Bottom < p.y )
				Bottom = p.y;
		}
		
		public void Inflate( Vec2 v ) {
			Left -= v.x/2;
			Top -= v.y/2;
			Right += v.x/2;
			Bottom += v.y/2;
		}

		public Box2 Inflated( Vec2 v ) {
			return new Box2( Left-v.x/2, Top-v.y/2, Right+v.x/2, Bottom+v.y/2 );
		}

		/// <summary>
		/// 25.4 millimetres per inch: at 96 dpi an edge at 96 pixels maps to 25.4 mm.
		/// </summary>
		public Box2 PixToMM( Vec2 dpi ) {
			return new Box2( Left / dpi.x * 25.4, Top / dpi.y * 25.4, Right / dpi.x * 25.4, Bottom / dpi.y * 25.4 );
		}
		
		public Box2 MMToPix( Vec2 dpi ) {
			return new Box2( Left / 25.4 * dpi.x, Top / 25.4 * dpi.y, Right / 25.4 * dpi.x, Bottom / 25.4 * dpi.y );
		}
		
		public void Transform( Mat3 m ) {
			// Only the Min and Max corners are transformed, so the result holds the two mapped
			// corners and its edges may come out swapped.
			Min &= m;
			Max &= m;
		}
		
		public Box2 Transformed( Mat3 m ) {
			return new Box2( Min & m, Max & m );
		}

		public void Normalize() {
			this = Normalized;
		}
		
		public void Expand( Box2 rc ) {
			// Growing to both corners of rc covers it even when rc has swapped edges.
			Expand( rc.Min );
			Expand( rc.Max );
		}

		public Box2 Expanded( Vec2 pt ) {
			// Struct assignment copies, so Expand changes r and leaves this untouched.
			Box2 r = this;
			r.Expand( pt );
			return r;
		}
		
		public Box2 Expanded( Box2 rc ) {
			Box2 r = this;
			r.Expand( rc );
			return r;
		}

		public void Union( Box2 rc ) {
			// Keeps the larger Left and Top and the smaller Right and Bottom, leaving the overlap
			// of the two boxes; with no overlap the edges cross and HasArea becomes false.
			if( Left < rc.Left )
				Left = rc.Left;
			if( Top < rc.Top )
				Top = rc.Top;
			if( Right > rc.Right )
				Right = rc.Right;
			if( Bottom > rc.Bottom )
				Bottom = rc.Bottom;
		}
		
		public Box2 Unioned( Box2 rc ) {
			Box2 r = new Box2();
			r.Left = Math.Max( Left, rc.Left );
			r.Top = Math.Max( Top, rc.Top );
			r.Right = Math.Min( Right, rc.Right );
			r.Bottom = Math.Min( Bottom, rc.Bottom );
			return r;
		}
		
		public static Box2 Empty {
			get { return new Box2( 0, 0, 0, 0 ); }
		}
		
		public static Box2 Expandable {
			// Inverted box: the first Expand sets every edge to that point, e.g. Expand((5,7))
			// gives Left = Right = 5 and Top = Bottom = 7. It only works for coordinates within
			// ±999999.
			get { return new Box2( 999999, 999999, -999999, -999999 ); }
		}
		
		public static Box2 Infinite {
			get { return new Box2( -999999, -999999, 999999, 999999 ); }
		}

		public Vec2[] Intersect( Vec2 lineStart, Vec2 lineEnd ) {
			List<Vec2> ret = new List<Vec2>();
			
			Vec2? p;
			// Edges are tested in the order top, right, bottom, left, so the returned points
			// follow that order; the array is empty when no edge is hit.
			p = MathLib.IntersectLineSegments( lineStart, lineEnd, UL, UR );
			if( p != null )
				ret.Add( p.Value );
			p = MathLib.IntersectLineSegments( lineStart, lineEnd, UR, LR );
			if( p != null )
				ret.Add( p.Value );
			p = MathLib.IntersectLineSegments( lineStart, lineEnd, LR, LL );
			if( p != null )
				ret.Add( p.Value );
			p = MathLib.IntersectLineSegments( lineStart, lineEnd, LL, UL );
			if( p != null )
				ret.Add( p.Value );
			
			return ret.ToArray();
		}

		public Boolean Intersect( Vec2 p ) {
			// Inclusive bounds, so points lying on an edge count as inside.
			return p.x >= Left && p.y >= Top && p.x <= Right && p.y <= Bottom;
		}
		
		public Boolean Intersect( Box2 b ) {
			// Boxes that only touch along an edge or at a corner still count as intersecting,
			// because the tests are strict.
			if( Bottom < b.Top || Top > b.Bottom || Right < b.Left || Left > b.Right )
				return false;
			return true;
		}
		
	}
}
