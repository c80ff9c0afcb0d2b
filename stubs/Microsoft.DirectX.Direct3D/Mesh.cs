// Stand-in for Managed DirectX's D3DX Mesh: vertices (kept as PositionNormalTextured, laid out by
// VertexFormat when read through VertexBuffer), 16-bit triangle indices and one attribute
// (material number) per face. Drawing, welding and optimizing do nothing. Loading from a .x file
// is in MeshFile.cs, the built-in shapes in MeshShapes.cs.
using System;
using System.IO;

namespace Microsoft.DirectX.Direct3D
{
    public partial class Mesh : IDisposable
    {
        readonly CustomVertex.PositionNormalTextured[] vertices;
        readonly short[] indices;
        readonly int[] attributes;
        readonly VertexFormats vertexFormat;
        readonly MeshOptions options;
        readonly Device device;
        bool disposed;

        internal Mesh(CustomVertex.PositionNormalTextured[] vertices, short[] indices, int[] attributes,
            VertexFormats vertexFormat, MeshFlags options, Device device)
        {
            this.vertices = vertices;
            this.indices = indices;
            this.attributes = attributes;
            this.vertexFormat = vertexFormat;
            this.options = new MeshOptions(options);
            this.device = device;
        }

        public MeshOptions Options { get { return options; } }
        public VertexFormats VertexFormat { get { return vertexFormat; } }
        public int NumberVertices { get { return vertices.Length; } }
        public int NumberFaces { get { return attributes.Length; } }
        public Device Device { get { return device; } }
        public bool Disposed { get { return disposed; } }

        /// <summary>A copy with the given options and vertex format; data the source format lacks
        /// stays zero.</summary>
        public Mesh Clone(MeshFlags options, VertexFormats vertexFormat, Device device)
        {
            return new Mesh((CustomVertex.PositionNormalTextured[])vertices.Clone(), (short[])indices.Clone(),
                (int[])attributes.Clone(), vertexFormat, options, device);
        }

        /// <summary>A copy of count vertices; typeVertex must be CustomVertex.PositionNormalTextured.</summary>
        public Array LockVertexBuffer(Type typeVertex, LockFlags flags, int count)
        {
            if (typeVertex != typeof(CustomVertex.PositionNormalTextured))
                throw new ArgumentException("Vertices are read as CustomVertex.PositionNormalTextured.", "typeVertex");
            CustomVertex.PositionNormalTextured[] result = new CustomVertex.PositionNormalTextured[count];
            Array.Copy(vertices, result, Math.Min(count, vertices.Length));
            return result;
        }

        public void UnlockVertexBuffer()
        {
        }

        public IndexBuffer IndexBuffer { get { return new IndexBuffer(indices); } }

        /// <summary>A new buffer each time, holding the vertices laid out by VertexFormat
        /// (floats; a diffuse colour reads as opaque white).</summary>
        public VertexBuffer VertexBuffer
        {
            get
            {
                byte[] data = new byte[Geometry.VertexSize(vertexFormat) * vertices.Length];
                using (BinaryWriter writer = new BinaryWriter(new MemoryStream(data)))
                {
                    foreach (CustomVertex.PositionNormalTextured v in vertices)
                    {
                        if ((vertexFormat & VertexFormats.Position) != 0)
                            Write(writer, v.Position);
                        if ((vertexFormat & VertexFormats.Normal) != 0)
                            Write(writer, v.Normal);
                        if ((vertexFormat & VertexFormats.Diffuse) != 0)
                            writer.Write(-1);
                        if ((vertexFormat & VertexFormats.Texture1) != 0)
                        {
                            writer.Write(v.Tu);
                            writer.Write(v.Tv);
                        }
                    }
                }
                return new VertexBuffer(data);
            }
        }

        public void WeldVertices(int flags, WeldEpsilons epsilons, GraphicsStream adjacencyIn)
        {
        }

        public void OptimizeInPlace(MeshFlags flags, GraphicsStream adjacencyIn)
        {
        }

        public void DrawSubset(int attributeId)
        {
        }

        public void Dispose()
        {
            disposed = true;
        }

        static void Write(BinaryWriter writer, Vector3 v)
        {
            writer.Write(v.X);
            writer.Write(v.Y);
            writer.Write(v.Z);
        }
    }

    public class MeshOptions
    {
        readonly MeshFlags value;

        internal MeshOptions(MeshFlags value)
        {
            this.value = value;
        }

        public MeshFlags Value { get { return value; } }
    }

    public struct WeldEpsilons
    {
    }
}
