/*
 * Holds search criteria for sectors, surfaces and things. Each criterion pairs a comparison action
 * with a typed operand: int, string, unsigned flags or double. Every field is created by its
 * initializer, so none is null on a new instance. Each act starts as None, the first enum member.
 */
using System;

namespace Valvilio.NED
{
	public static class FindUtils
    {
		public enum CompAction
		{
			None,
			Equal,
			NotEqual,
			Above,
			Below,
			In,
			NotIn
		}

		/// <summary>
		/// Shared part of every criterion; subclasses add the operand v that act compares against.
		/// </summary>
		public class QBase
		{
			public CompAction act;
		}

		public class QInt : QBase
		{
			public int v;
		}

		public class QString : QBase
		{
			public string v;
		}

		public class QFlags : QBase
		{
			/// <summary>
			/// Unlike QInt, the flags operand is an unsigned 32-bit value.
			/// </summary>
			public UInt32 v;
		}
		public class QDouble : QBase
		{
			public double v;
		}

		/// <summary>
		/// Sector criteria include a colormap, an RGB tint split into three doubles, an ambient
		/// sound with its volume, and a layer name.
		/// </summary>
		public class SectorFindInfo
		{
			public QInt num = new QInt();
			public QInt nsurfs = new QInt();
			public QFlags flags = new QFlags();
			public QDouble extra_l = new QDouble();

			public QString colormap = new QString();

			public QDouble tint_r = new QDouble();
			public QDouble tint_g = new QDouble();
			public QDouble tint_b = new QDouble();

			public QString sound = new QString();
			public QDouble sound_vol = new QDouble();

			public QString layer = new QString();
		}

		/// <summary>
		/// Surface criteria cover the adjoin target given as two ints, three separate flag words,
		/// and integer geo, light and tex modes.
		/// </summary>
		public class SurfFindInfo
		{
			public QInt num = new QInt();
			public QString material = new QString();
			public QInt adjoinSC = new QInt();
			public QInt adjoinSF = new QInt();
			public QFlags adjoinFlags = new QFlags();
			public QFlags surfFlags = new QFlags();
			public QFlags faceFlags = new QFlags();
			public QInt geo = new QInt();
			public QInt light = new QInt();
			public QInt tex = new QInt();
			public QDouble extra_l = new QDouble();

			public QString layer = new QString();
		}

		public class ThingFindInfo
		{
			public QInt num = new QInt();
			public QString name = new QString();
			public QInt sec = new QInt();
			public QDouble x = new QDouble();
			public QDouble y = new QDouble();
			public QDouble z = new QDouble();

			public QDouble pch = new QDouble();
			public QDouble yaw = new QDouble();
			public QDouble rol = new QDouble();

			public QString layer = new QString();
		}
	}
}
