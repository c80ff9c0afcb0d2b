// Part of the stand-in for Managed DirectX's D3DX Mesh: the built-in shapes, centred on the
// origin with D3DX's sizes and axes (cylinder and sphere along Z, polygon and torus in the XY
// plane), as positions, normals and triangle indices. TextFromFont gives an empty mesh.
using System;
using System.Collections.Generic;

namespace Microsoft.DirectX.Direct3D
{
    public partial class Mesh
    {
        public static Mesh Box(Device device, float width, float height, float depth)
        {
            Shape shape = new Shape();
            float x = width / 2, y = height / 2, z = depth / 2;
            shape.Rectangle(new Vector3(x, 0, 0), new Vector3(0, y, 0), new Vector3(0, 0, z));
            shape.Rectangle(new Vector3(-x, 0, 0), new Vector3(0, y, 0), new Vector3(0, 0, z));
            shape.Rectangle(new Vector3(0, y, 0), new Vector3(x, 0, 0), new Vector3(0, 0, z));
            shape.Rectangle(new Vector3(0, -y, 0), new Vector3(x, 0, 0), new Vector3(0, 0, z));
            shape.Rectangle(new Vector3(0, 0, z), new Vector3(x, 0, 0), new Vector3(0, y, 0));
            shape.Rectangle(new Vector3(0, 0, -z), new Vector3(x, 0, 0), new Vector3(0, y, 0));
            return shape.ToMesh(device);
        }

        /// <summary>radius1 at z = -length/2, radius2 at z = +length/2, both ends capped.</summary>
        public static Mesh Cylinder(Device device, float radius1, float radius2, float length, int slices, int stacks)
        {
            Shape shape = new Shape();
            slices = Math.Max(3, slices);
            stacks = Math.Max(1, stacks);
            float bottom = -length / 2;
            float slope = length != 0 ? (radius1 - radius2) / length : 0;
            int side = shape.Count;
            for (int i = 0; i <= stacks; i++)
            {
                float t = i / (float)stacks;
                float r = radius1 + (radius2 - radius1) * t;
                for (int j = 0; j < slices; j++)
                {
                    Vector3 around = Around(j, slices);
                    shape.Add(around * r + new Vector3(0, 0, bottom + length * t), around + new Vector3(0, 0, slope));
                }
            }
            for (int i = 0; i < stacks; i++)
                for (int j = 0; j < slices; j++)
                {
                    int next = (j + 1) % slices;
                    shape.Quad(side + i * slices + j, side + i * slices + next,
                        side + (i + 1) * slices + next, side + (i + 1) * slices + j);
                }
            shape.Disc(new Vector3(0, 0, bottom), radius1, slices, new Vector3(0, 0, -1));
            shape.Disc(new Vector3(0, 0, -bottom), radius2, slices, new Vector3(0, 0, 1));
            return shape.ToMesh(device);
        }

        /// <summary>Poles on the Z axis.</summary>
        public static Mesh Sphere(Device device, float radius, int slices, int stacks)
        {
            Shape shape = new Shape();
            slices = Math.Max(3, slices);
            stacks = Math.Max(2, stacks);
            int top = shape.Add(new Vector3(0, 0, radius), new Vector3(0, 0, 1));
            int rings = shape.Count;
            for (int i = 1; i < stacks; i++)
            {
                double phi = Math.PI * i / stacks;
                for (int j = 0; j < slices; j++)
                {
                    Vector3 normal = Around(j, slices) * (float)Math.Sin(phi) + new Vector3(0, 0, (float)Math.Cos(phi));
                    shape.Add(normal * radius, normal);
                }
            }
            int bottom = shape.Add(new Vector3(0, 0, -radius), new Vector3(0, 0, -1));
            int last = rings + (stacks - 2) * slices;
            for (int j = 0; j < slices; j++)
            {
                int next = (j + 1) % slices;
                shape.Triangle(top, rings + j, rings + next);
                for (int i = 0; i < stacks - 2; i++)
                    shape.Quad(rings + i * slices + j, rings + i * slices + next,
                        rings + (i + 1) * slices + next, rings + (i + 1) * slices + j);
                shape.Triangle(bottom, last + j, last + next);
            }
            return shape.ToMesh(device);
        }

        /// <summary>A regular polygon of the given side length in the XY plane, facing +Z.</summary>
        public static Mesh Polygon(Device device, float length, int sides)
        {
            Shape shape = new Shape();
            sides = Math.Max(3, sides);
            shape.Disc(Vector3.Empty, length / (2 * (float)Math.Sin(Math.PI / sides)), sides, new Vector3(0, 0, 1));
            return shape.ToMesh(device);
        }

        /// <summary>A ring around the Z axis: the tube's centre line at outerRadius from the
        /// origin, the tube's radius innerRadius.</summary>
        public static Mesh Torus(Device device, float innerRadius, float outerRadius, int sides, int rings)
        {
            Shape shape = new Shape();
            sides = Math.Max(3, sides);
            rings = Math.Max(3, rings);
            for (int i = 0; i < rings; i++)
            {
                Vector3 outward = Around(i, rings);
                for (int j = 0; j < sides; j++)
                {
                    double phi = 2 * Math.PI * j / sides;
                    Vector3 normal = outward * (float)Math.Cos(phi) + new Vector3(0, 0, (float)Math.Sin(phi));
                    shape.Add(outward * outerRadius + normal * innerRadius, normal);
                }
            }
            for (int i = 0; i < rings; i++)
                for (int j = 0; j < sides; j++)
                {
                    int nextRing = (i + 1) % rings, nextSide = (j + 1) % sides;
                    shape.Quad(i * sides + j, i * sides + nextSide, nextRing * sides + nextSide, nextRing * sides + j);
                }
            return shape.ToMesh(device);
        }

        /// <summary>No glyph outlines here: the mesh is empty.</summary>
        public static Mesh TextFromFont(Device device, System.Drawing.Font font, string text, float deviation,
            float extrusion)
        {
            return new Shape().ToMesh(device);
        }

        /// <summary>Unit vector number i of n around the Z axis.</summary>
        static Vector3 Around(int i, int n)
        {
            double theta = 2 * Math.PI * i / n;
            return new Vector3((float)Math.Cos(theta), (float)Math.Sin(theta), 0);
        }

        /// <summary>Collects vertices and triangles; each triangle is wound clockwise as seen from
        /// the side its vertices' normals point to, the front side for Direct3D.</summary>
        class Shape
        {
            readonly List<CustomVertex.PositionNormalTextured> vertices = new List<CustomVertex.PositionNormalTextured>();
            readonly List<short> indices = new List<short>();

            public int Count { get { return vertices.Count; } }

            public int Add(Vector3 position, Vector3 normal)
            {
                CustomVertex.PositionNormalTextured v = new CustomVertex.PositionNormalTextured();
                v.Position = position;
                v.Normal = Vector3.Normalize(normal);
                vertices.Add(v);
                return vertices.Count - 1;
            }

            public void Triangle(int a, int b, int c)
            {
                Vector3 pa = vertices[a].Position;
                Vector3 facing = Vector3.Cross(vertices[b].Position - pa, vertices[c].Position - pa);
                Vector3 outward = vertices[a].Normal + vertices[b].Normal + vertices[c].Normal;
                if (Vector3.Dot(facing, outward) < 0)
                {
                    int swap = b;
                    b = c;
                    c = swap;
                }
                indices.Add((short)a);
                indices.Add((short)b);
                indices.Add((short)c);
            }

            /// <summary>Four corners in order around the quad.</summary>
            public void Quad(int a, int b, int c, int d)
            {
                Triangle(a, b, c);
                Triangle(a, c, d);
            }

            /// <summary>The face centred at c (which is also its outward direction) spanning
            /// c ± u ± v.</summary>
            public void Rectangle(Vector3 c, Vector3 u, Vector3 v)
            {
                Quad(Add(c - u - v, c), Add(c + u - v, c), Add(c + u + v, c), Add(c - u + v, c));
            }

            /// <summary>A flat fan around the centre in the XY plane.</summary>
            public void Disc(Vector3 center, float radius, int slices, Vector3 normal)
            {
                int middle = Add(center, normal);
                for (int j = 0; j < slices; j++)
                    Add(center + Around(j, slices) * radius, normal);
                for (int j = 0; j < slices; j++)
                    Triangle(middle, middle + 1 + j, middle + 1 + (j + 1) % slices);
            }

            public Mesh ToMesh(Device device)
            {
                return new Mesh(vertices.ToArray(), indices.ToArray(), new int[indices.Count / 3],
                    VertexFormats.Position | VertexFormats.Normal, MeshFlags.Managed, device);
            }
        }
    }
}
