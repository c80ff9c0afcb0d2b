// Stand-in for Managed DirectX's Direct3D buffers and vertex types: a VertexBuffer is a byte array
// that Lock hands out as a GraphicsStream, an IndexBuffer holds a mesh's 16-bit indices, and
// Geometry computes bounds from vertex data laid out by its VertexFormats.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX.Direct3D
{
    public static class CustomVertex
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct PositionColored
        {
            public Vector3 Position;
            public int Color;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PositionNormalTextured
        {
            public Vector3 Position;
            public Vector3 Normal;
            public float Tu;
            public float Tv;
        }
    }

    public class VertexBuffer : IDisposable
    {
        readonly byte[] data;
        bool disposed;

        public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage,
            VertexFormats vertexFormat, Pool pool)
        {
            data = new byte[Marshal.SizeOf(typeVertexType) * numVerts];
        }

        internal VertexBuffer(byte[] data)
        {
            this.data = data;
        }

        public bool Disposed { get { return disposed; } }

        /// <summary>Offset and size in bytes; a size of 0 locks to the end.</summary>
        public GraphicsStream Lock(int offsetToLock, int sizeToLock, LockFlags flags)
        {
            int size = sizeToLock > 0 ? sizeToLock : data.Length - offsetToLock;
            return new GraphicsStream(data, offsetToLock, size);
        }

        public void Unlock()
        {
        }

        public void Dispose()
        {
            disposed = true;
        }
    }

    public class IndexBuffer
    {
        readonly short[] indices;

        internal IndexBuffer(short[] indices)
        {
            this.indices = indices;
        }

        /// <summary>A copy of count 16-bit indices from the byte offset; typeIndex must be short.</summary>
        public Array Lock(int offsetToLock, Type typeIndex, LockFlags flags, int count)
        {
            if (typeIndex != typeof(short))
                throw new ArgumentException("The indices are 16-bit (short).", "typeIndex");
            short[] result = new short[count];
            int first = offsetToLock / 2;
            Array.Copy(indices, first, result, 0, Math.Max(0, Math.Min(count, indices.Length - first)));
            return result;
        }

        public void Unlock()
        {
        }
    }

    public static class Geometry
    {
        public static void ComputeBoundingBox(GraphicsStream pointsFvf, int numVertices, VertexFormats vertexFormat,
            out Vector3 min, out Vector3 max)
        {
            min = max = Vector3.Empty;
            for (int i = 0; i < numVertices; i++)
            {
                Vector3 p = Position(pointsFvf, i, vertexFormat);
                if (i == 0)
                {
                    min = max = p;
                    continue;
                }
                min = new Vector3(Math.Min(min.X, p.X), Math.Min(min.Y, p.Y), Math.Min(min.Z, p.Z));
                max = new Vector3(Math.Max(max.X, p.X), Math.Max(max.Y, p.Y), Math.Max(max.Z, p.Z));
            }
        }

        /// <summary>The centre is the average of the positions; returns the largest distance from
        /// it.</summary>
        public static float ComputeBoundingSphere(GraphicsStream pointsFvf, int numVertices, VertexFormats vertexFormat,
            out Vector3 center)
        {
            center = Vector3.Empty;
            if (numVertices <= 0)
                return 0;
            for (int i = 0; i < numVertices; i++)
                center += Position(pointsFvf, i, vertexFormat);
            center = center * (1f / numVertices);
            float radius = 0;
            for (int i = 0; i < numVertices; i++)
                radius = Math.Max(radius, (Position(pointsFvf, i, vertexFormat) - center).Length());
            return radius;
        }

        /// <summary>Bytes per vertex: position 12, normal 12, diffuse colour 4, texture pair 8.</summary>
        internal static int VertexSize(VertexFormats format)
        {
            int size = 0;
            if ((format & VertexFormats.Position) != 0) size += 12;
            if ((format & VertexFormats.Normal) != 0) size += 12;
            if ((format & VertexFormats.Diffuse) != 0) size += 4;
            if ((format & VertexFormats.Texture1) != 0) size += 8;
            return size;
        }

        static Vector3 Position(GraphicsStream data, int index, VertexFormats format)
        {
            if ((format & VertexFormats.Position) == 0)
                return Vector3.Empty;
            int at = data.Offset + index * VertexSize(format);
            return new Vector3(BitConverter.ToSingle(data.Data, at), BitConverter.ToSingle(data.Data, at + 4),
                BitConverter.ToSingle(data.Data, at + 8));
        }
    }
}
