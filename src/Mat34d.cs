/*
 * Stores a transform as three basis columns, Right, Look and Up, with the translation held in
 * Scale. Build turns Euler angles in degrees plus a position into such a matrix. PostMultiplied
 * composes two matrices so that the argument is applied first, and the Post* mutators overwrite
 * this value with that result. InvertedOrtho undoes rotation plus translation.
 */
using System;

namespace Valvilio
{
    public struct Mat34D
    {
        public Vec3 Right;
        public Vec3 Look;
        public Vec3 Up;
        /// <summary>
        /// Holds the translation, not a scale factor: Build stores pos here, and PostMultiplied
        /// adds it after the linear part.
        /// </summary>
        public Vec3 Scale;

        public Mat4 Mat4 => new Mat4(Right, Look, Up, Scale);

        public static Mat34D Build(Vec3 rotDeg, Vec3 pos)
        {
            Mat34D result = new Mat34D();
            Vec3 rad = new Vec3(MathLib.ToRad(rotDeg.x), MathLib.ToRad(rotDeg.y), MathLib.ToRad(rotDeg.z));
            Vec3 sin = new Vec3(Math.Sin(rad.x), Math.Sin(rad.y), Math.Sin(rad.z));
            Vec3 cos = new Vec3(Math.Cos(rad.x), Math.Cos(rad.y), Math.Cos(rad.z));
            // Zero angles give Right (1,0,0), Look (0,1,0) and Up (0,0,1). With rotDeg (90,0,0),
            // sin.x is 1 and cos.x is 0, so Look becomes (0,0,1), Up becomes (0,-1,0) and Right
            // stays (1,0,0).
            result.Right = new Vec3(-(sin.z * sin.y) * sin.x + cos.z * cos.y, (sin.z * cos.y) * sin.x + cos.z * sin.y, -sin.z * cos.x);
            result.Look = new Vec3(-sin.y * cos.x, cos.y * cos.x, sin.x);
            result.Up = new Vec3(cos.z * sin.y * sin.x + sin.z * cos.y, (-sin.x * (cos.y * cos.z)) + (sin.y * sin.z), cos.z * cos.x);
            result.Scale = pos;
            return result;
        }

        public static Mat34D Rotate(Vec3 rot) => Build(rot, Vec3.Zero);

        /// <summary>
        /// Transposes the 3x3 part and negates the old translation's dot products with Right, Look
        /// and Up. This is the inverse only while the basis is orthonormal, so it no longer inverts
        /// after a non-unit PostScale.
        /// </summary>
        public Mat34D InvertedOrtho => new Mat34D
        {
            Right = new Vec3(Right.x, Look.x, Up.x),
            Up = new Vec3(Right.z, Look.z, Up.z),
            Look = new Vec3(Right.y, Look.y, Up.y),
            Scale = new Vec3(
                -(Right.y * Scale.y + Right.z * Scale.z + Right.x * Scale.x),
                -(Look.x * Scale.x + Look.z * Scale.z + Look.y * Scale.y),
                -(Up.y * Scale.y + Up.x * Scale.x + Up.z * Scale.z)
            )
        };

        /// <summary>
        /// Computes v.x*Right + v.y*Look + v.z*Up and ignores Scale, so directions are transformed
        /// but never translated.
        /// </summary>
        public Vec3 TransformVector(Vec3 v) => new Vec3(
            Up.x * v.z + Look.x * v.y + Right.x * v.x,
            Up.y * v.z + Look.y * v.y + Right.y * v.x,
            Up.z * v.z + Look.z * v.y + Right.z * v.x);

        public void PostRotate(Vec3 rotDeg) => PostMultiply(Rotate(rotDeg));

        public void PostScale(Vec3 s)
        {
            Mat34D m = default;
            m.Right = new Vec3(s.x, 0.0, 0.0);
            m.Look = new Vec3(0.0, s.y, 0.0);
            m.Up = new Vec3(0.0, 0.0, s.z);
            m.Scale = Vec3.Zero;
            PostMultiply(m);
        }

        /// <summary>
        /// Because Mat34D is a struct, this replaces the caller's variable in place; called on a
        /// copy, such as a property result, the change is lost.
        /// </summary>
        public void PostMultiply(Mat34D m) => this = PostMultiplied(m);

        public Mat34D PostMultiplied(Mat34D m) => new Mat34D
        {
            Right = new Vec3(
                Up.x * m.Right.z + m.Right.y * Look.x + m.Right.x * Right.x,
                Right.y * m.Right.x + Look.y * m.Right.y + Up.y * m.Right.z,
                Right.z * m.Right.x + Up.z * m.Right.z + Look.z * m.Right.y),
            Look = new Vec3(
                m.Look.x * Right.x + m.Look.z * Up.x + m.Look.y * Look.x,
                m.Look.z * Up.y + m.Look.y * Look.y + m.Look.x * Right.y,
                m.Look.z * Up.z + Look.z * m.Look.y + m.Look.x * Right.z),
            Up = new Vec3(
                m.Up.x * Right.x + m.Up.y * Look.x + m.Up.z * Up.x,
                m.Up.x * Right.y + m.Up.y * Look.y + m.Up.z * Up.y,
                m.Up.z * Up.z + m.Up.x * Right.z + m.Up.y * Look.z),
            Scale = new Vec3(
                m.Scale.x * Right.x + m.Scale.z * Up.x + m.Scale.y * Look.x + Scale.x,
                m.Scale.x * Right.y + m.Scale.y * Look.y + m.Scale.z * Up.y + Scale.y,
                m.Scale.y * Look.z + m.Scale.x * Right.z + m.Scale.z * Up.z + Scale.z)
        };
    }
}
