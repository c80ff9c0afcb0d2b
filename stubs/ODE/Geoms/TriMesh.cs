// Stand-in for the ODE .NET binding, over libode: a triangle mesh geom. ODE keeps pointers to the
// vertex and index arrays, so they are pinned for as long as the geom lives.
using System;
using System.Runtime.InteropServices;
using Microsoft.DirectX;

namespace ODE.Geoms
{
    public class TriMesh : Geom
    {
        IntPtr data;
        GCHandle vertexHandle;
        GCHandle indexHandle;

        /// <summary>Vertices as x, y, z doubles; indices three per triangle, read as unsigned 16-bit.</summary>
        public TriMesh(Vector3[] vertices, short[] indices)
        {
            Native.Init();
            double[] v = new double[vertices.Length * 3];
            for (int i = 0; i < vertices.Length; i++)
            {
                v[i * 3] = vertices[i].X;
                v[i * 3 + 1] = vertices[i].Y;
                v[i * 3 + 2] = vertices[i].Z;
            }
            int[] t = new int[indices.Length - indices.Length % 3];
            for (int i = 0; i < t.Length; i++)
            {
                t[i] = (ushort)indices[i];
            }
            vertexHandle = GCHandle.Alloc(v, GCHandleType.Pinned);
            indexHandle = GCHandle.Alloc(t, GCHandleType.Pinned);
            data = Native.dGeomTriMeshDataCreate();
            Native.dGeomTriMeshDataBuildDouble(data, vertexHandle.AddrOfPinnedObject(), 3 * sizeof(double), vertices.Length,
                indexHandle.AddrOfPinnedObject(), t.Length, 3 * sizeof(int));
            Register(Native.dCreateTriMesh(IntPtr.Zero, data, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero), true);
        }

        internal override void Destroyed()
        {
            Native.dGeomTriMeshDataDestroy(data);
            data = IntPtr.Zero;
            vertexHandle.Free();
            indexHandle.Free();
        }
    }
}
