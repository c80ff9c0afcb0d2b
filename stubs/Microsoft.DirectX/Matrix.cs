// Stand-in for Managed DirectX's Microsoft.DirectX.Matrix: real 4x4 math with Direct3D's
// conventions (row vectors, v' = v * M, left-handed view and projection). System.Numerics does the
// products, inverses and rotations, which share that layout.
using System.Numerics;

namespace Microsoft.DirectX
{
    /// <summary>
    /// Same sixteen public fields as Managed DirectX's Matrix but only a few of its methods:
    /// right-handed variants such as LookAtRH and PerspectiveFovRH, Transpose and the orthographic
    /// projections are absent.
    /// </summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity { get { return From(Matrix4x4.Identity); } }

        public static Matrix Translation(Vector3 v)
        {
            return Translation(v.X, v.Y, v.Z);
        }

        public static Matrix Translation(float x, float y, float z)
        {
            return From(Matrix4x4.CreateTranslation(x, y, z));
        }

        public static Matrix Scaling(float x, float y, float z)
        {
            return From(Matrix4x4.CreateScale(x, y, z));
        }

        public static Matrix RotationX(float angle)
        {
            return From(Matrix4x4.CreateRotationX(angle));
        }

        public static Matrix RotationY(float angle)
        {
            return From(Matrix4x4.CreateRotationY(angle));
        }

        public static Matrix RotationZ(float angle)
        {
            return From(Matrix4x4.CreateRotationZ(angle));
        }

        /// <summary>Roll about Z first, then pitch about X, then yaw about Y.</summary>
        public static Matrix RotationYawPitchRoll(float yaw, float pitch, float roll)
        {
            return RotationZ(roll) * RotationX(pitch) * RotationY(yaw);
        }

        /// <summary>A singular matrix gives NaNs, so no point tests inside it.</summary>
        public static Matrix Invert(Matrix m)
        {
            Matrix4x4 result;
            Matrix4x4.Invert(m.To(), out result);
            return From(result);
        }

        public void Multiply(Matrix m)
        {
            this = this * m;
        }

        public static Matrix LookAtLH(Vector3 eye, Vector3 at, Vector3 up)
        {
            Vector3 zaxis = Vector3.Normalize(at - eye);
            Vector3 xaxis = Vector3.Normalize(Vector3.Cross(up, zaxis));
            Vector3 yaxis = Vector3.Cross(zaxis, xaxis);
            Matrix m = Identity;
            m.M11 = xaxis.X; m.M12 = yaxis.X; m.M13 = zaxis.X;
            m.M21 = xaxis.Y; m.M22 = yaxis.Y; m.M23 = zaxis.Y;
            m.M31 = xaxis.Z; m.M32 = yaxis.Z; m.M33 = zaxis.Z;
            m.M41 = -Vector3.Dot(xaxis, eye);
            m.M42 = -Vector3.Dot(yaxis, eye);
            m.M43 = -Vector3.Dot(zaxis, eye);
            return m;
        }

        public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znearPlane, float zfarPlane)
        {
            float yScale = 1f / (float)System.Math.Tan(fieldOfViewY * 0.5f);
            Matrix m = new Matrix();
            m.M11 = yScale / aspectRatio;
            m.M22 = yScale;
            m.M33 = zfarPlane / (zfarPlane - znearPlane);
            m.M34 = 1f;
            m.M43 = -znearPlane * zfarPlane / (zfarPlane - znearPlane);
            return m;
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            return From(Matrix4x4.Multiply(a.To(), b.To()));
        }

        Matrix4x4 To()
        {
            return new Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
        }

        static Matrix From(Matrix4x4 n)
        {
            Matrix m;
            m.M11 = n.M11; m.M12 = n.M12; m.M13 = n.M13; m.M14 = n.M14;
            m.M21 = n.M21; m.M22 = n.M22; m.M23 = n.M23; m.M24 = n.M24;
            m.M31 = n.M31; m.M32 = n.M32; m.M33 = n.M33; m.M34 = n.M34;
            m.M41 = n.M41; m.M42 = n.M42; m.M43 = n.M43; m.M44 = n.M44;
            return m;
        }
    }
}
