// STAND-IN for Managed DirectX 9 (Microsoft.DirectX), which is Windows-only: the vectors, matrices and
// stream that JalleZo and CLines use, with the real arithmetic of the members they call.
using System;
using System.IO;

namespace Microsoft.DirectX
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Subtract(Vector3 left, Vector3 right)
        {
            return new Vector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
        }

        public static Vector3 Cross(Vector3 left, Vector3 right)
        {
            return new Vector3(left.Y * right.Z - left.Z * right.Y, left.Z * right.X - left.X * right.Z,
                left.X * right.Y - left.Y * right.X);
        }

        public static float Dot(Vector3 left, Vector3 right)
        {
            return left.X * right.X + left.Y * right.Y + left.Z * right.Z;
        }

        public static Vector3 Normalize(Vector3 source)
        {
            float length = (float)Math.Sqrt(Dot(source, source));
            return new Vector3(source.X / length, source.Y / length, source.Z / length);
        }
    }

    public struct Vector4
    {
        public float X, Y, Z, W;
    }

    /// <summary>Row-major 4x4 matrix, row vectors, left-handed as in Direct3D</summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public static Matrix Translation(Vector3 v)
        {
            Matrix m = new Matrix();
            m.M11 = m.M22 = m.M33 = m.M44 = 1f;
            m.M41 = v.X;
            m.M42 = v.Y;
            m.M43 = v.Z;
            return m;
        }

        public static Matrix LookAtLH(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Vector3 z = Vector3.Normalize(Vector3.Subtract(cameraTarget, cameraPosition));
            Vector3 x = Vector3.Normalize(Vector3.Cross(cameraUpVector, z));
            Vector3 y = Vector3.Cross(z, x);
            Matrix m = new Matrix();
            m.M11 = x.X; m.M12 = y.X; m.M13 = z.X;
            m.M21 = x.Y; m.M22 = y.Y; m.M23 = z.Y;
            m.M31 = x.Z; m.M32 = y.Z; m.M33 = z.Z;
            m.M41 = -Vector3.Dot(x, cameraPosition);
            m.M42 = -Vector3.Dot(y, cameraPosition);
            m.M43 = -Vector3.Dot(z, cameraPosition);
            m.M44 = 1f;
            return m;
        }

        public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znearPlane, float zfarPlane)
        {
            Matrix m = new Matrix();
            m.M22 = 1f / (float)Math.Tan(fieldOfViewY / 2);
            m.M11 = m.M22 / aspectRatio;
            m.M33 = zfarPlane / (zfarPlane - znearPlane);
            m.M34 = 1f;
            m.M43 = -znearPlane * zfarPlane / (zfarPlane - znearPlane);
            return m;
        }
    }

    /// <summary>A stream over a part of a buffer's bytes; writes go into the buffer</summary>
    public class GraphicsStream : MemoryStream
    {
        /// <summary>
        /// This stub wraps a fixed-length, writable managed byte array, so writes change that array
        /// directly; the real Managed DirectX GraphicsStream wraps unmanaged memory, such as a
        /// locked vertex or index buffer.
        /// </summary>
        public GraphicsStream(byte[] buffer, int index, int count) : base(buffer, index, count, true)
        {
        }
    }
}
