// Part of the stand-in for Managed DirectX's D3DX Mesh: Mesh.FromFile reads the text .x format's
// first Mesh object: vertex positions, faces (an n-sided face is fanned into n-2 triangles),
// MeshMaterialList (per-face material numbers and the Material objects, inline or named, with
// their TextureFilename) and MeshTextureCoords. Templates are skipped; MeshNormals only marks the
// mesh as having normals, which are then computed from the faces.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Microsoft.DirectX.Direct3D
{
    public partial class Mesh
    {
        public static Mesh FromFile(string filename, MeshFlags options, Device device, out GraphicsStream adjacency,
            out ExtendedMaterial[] materials)
        {
            string text = File.ReadAllText(FilePath.Local(filename));
            // Only the text form of .x is read in this stub, so binary and compressed .x files
            // throw InvalidDataException here, while D3DX loads those as well.
            if (text.Length < 16 || !text.StartsWith("xof ") || text.Substring(8, 3) != "txt")
                throw new InvalidDataException(filename + " is not a text .x file.");
            Mesh mesh;
            try
            {
                mesh = new XReader(text.Substring(16)).ReadFirstMesh(options, device, out materials);
            }
            catch (Exception e) when (!(e is InvalidDataException))
            {
                throw new InvalidDataException(filename + " has a malformed Mesh.", e);
            }
            // Three neighbour entries per face, none known (-1).
            byte[] neighbours = new byte[mesh.NumberFaces * 12];
            for (int i = 0; i < neighbours.Length; i++)
                neighbours[i] = 0xff;
            adjacency = new GraphicsStream(neighbours, 0, neighbours.Length);
            return mesh;
        }

        /// <summary>Reads the .x text as tokens: words and numbers, quoted strings (kept with their
        /// opening quote), and braces; ',' and ';' only separate, comments and GUIDs are dropped.</summary>
        class XReader
        {
            readonly List<string> tokens = new List<string>();
            readonly Dictionary<string, ExtendedMaterial> namedMaterials = new Dictionary<string, ExtendedMaterial>();
            int pos;

            public XReader(string text)
            {
                int i = 0;
                while (i < text.Length)
                {
                    char c = text[i];
                    if (char.IsWhiteSpace(c) || c == ',' || c == ';')
                        i++;
                    else if (c == '#' || (c == '/' && i + 1 < text.Length && text[i + 1] == '/'))
                        i = SkipTo(text, i, '\n');
                    else if (c == '<')
                        i = SkipTo(text, i, '>');
                    else if (c == '{' || c == '}')
                    {
                        tokens.Add(c.ToString());
                        i++;
                    }
                    else if (c == '"')
                    {
                        int end = SkipTo(text, i + 1, '"');
                        tokens.Add(text.Substring(i, Math.Max(1, end - i - 1)));
                        i = end;
                    }
                    else
                    {
                        int start = i;
                        while (i < text.Length && !char.IsWhiteSpace(text[i]) && ",;{}\"".IndexOf(text[i]) < 0)
                            i++;
                        tokens.Add(text.Substring(start, i - start));
                    }
                }
            }

            /// <summary>The index just past the next stop character (or the end).</summary>
            static int SkipTo(string text, int from, char stop)
            {
                int at = text.IndexOf(stop, from);
                return at < 0 ? text.Length : at + 1;
            }

            public Mesh ReadFirstMesh(MeshFlags options, Device device, out ExtendedMaterial[] materials)
            {
                while (pos < tokens.Count)
                {
                    string token = tokens[pos];
                    if (token == "template")
                    {
                        pos++;
                        OpenObject();
                        SkipObject();
                    }
                    else if (token == "Material" && StartsObject(pos + 1))
                    {
                        pos++;
                        string name = OpenObject();
                        ExtendedMaterial material = ReadMaterial();
                        if (name != null)
                            namedMaterials[name] = material;
                    }
                    else if (token == "Mesh" && StartsObject(pos + 1))
                    {
                        pos++;
                        OpenObject();
                        return ReadMesh(options, device, out materials);
                    }
                    else
                        pos++;
                }
                throw new InvalidDataException("The file has no Mesh.");
            }

            Mesh ReadMesh(MeshFlags options, Device device, out ExtendedMaterial[] materials)
            {
                CustomVertex.PositionNormalTextured[] vertices = new CustomVertex.PositionNormalTextured[ReadInt()];
                for (int i = 0; i < vertices.Length; i++)
                    vertices[i].Position = new Vector3(ReadFloat(), ReadFloat(), ReadFloat());

                int faceCount = ReadInt();
                List<short> indices = new List<short>();
                List<int> faceOfTriangle = new List<int>();
                for (int f = 0; f < faceCount; f++)
                {
                    int[] corners = new int[ReadInt()];
                    for (int k = 0; k < corners.Length; k++)
                        corners[k] = ReadInt();
                    for (int k = 1; k + 1 < corners.Length; k++)
                    {
                        indices.Add((short)corners[0]);
                        indices.Add((short)corners[k]);
                        indices.Add((short)corners[k + 1]);
                        faceOfTriangle.Add(f);
                    }
                }

                int[] faceMaterial = new int[faceCount];
                materials = new ExtendedMaterial[0];
                VertexFormats format = VertexFormats.Position;
                while (tokens[pos] != "}")
                {
                    if (tokens[pos] == "{")
                    {
                        pos++;
                        SkipObject();
                        continue;
                    }
                    string type = tokens[pos++];
                    OpenObject();
                    if (type == "MeshMaterialList")
                        materials = ReadMaterialList(faceMaterial);
                    else if (type == "MeshTextureCoords")
                    {
                        int count = ReadInt();
                        for (int i = 0; i < count; i++)
                        {
                            float u = ReadFloat(), v = ReadFloat();
                            if (i < vertices.Length)
                            {
                                vertices[i].Tu = u;
                                vertices[i].Tv = v;
                            }
                        }
                        format |= VertexFormats.Texture1;
                        SkipObject();
                    }
                    else
                    {
                        // The normals listed in MeshNormals are skipped in this stub; the flag
                        // only makes ComputeNormals derive them from the triangles (cross products
                        // summed per vertex, so larger triangles weigh more), whereas D3DX keeps
                        // the normals the file gives.
                        if (type == "MeshNormals")
                            format |= VertexFormats.Normal;
                        SkipObject();
                    }
                }
                pos++;

                int[] attributes = new int[faceOfTriangle.Count];
                for (int t = 0; t < attributes.Length; t++)
                    attributes[t] = faceMaterial[faceOfTriangle[t]];
                if ((format & VertexFormats.Normal) != 0)
                    ComputeNormals(vertices, indices);
                return new Mesh(vertices, indices.ToArray(), attributes, format, options, device);
            }

            /// <summary>Fills faceMaterial (a short list repeats its last entry) and returns the
            /// materials.</summary>
            ExtendedMaterial[] ReadMaterialList(int[] faceMaterial)
            {
                ReadInt();
                int listed = ReadInt();
                for (int i = 0; i < listed; i++)
                {
                    int material = ReadInt();
                    if (i < faceMaterial.Length)
                        faceMaterial[i] = material;
                }
                for (int i = Math.Max(listed, 1); i < faceMaterial.Length; i++)
                    faceMaterial[i] = faceMaterial[i - 1];

                List<ExtendedMaterial> materials = new List<ExtendedMaterial>();
                while (tokens[pos] != "}")
                {
                    if (tokens[pos] == "{")
                    {
                        // A reference to a named Material: { name }
                        string name = tokens[pos + 1];
                        pos++;
                        SkipObject();
                        ExtendedMaterial named;
                        namedMaterials.TryGetValue(name, out named);
                        materials.Add(named);
                        continue;
                    }
                    string type = tokens[pos++];
                    OpenObject();
                    if (type == "Material")
                        materials.Add(ReadMaterial());
                    else
                        SkipObject();
                }
                pos++;
                return materials.ToArray();
            }

            /// <summary>faceColor RGBA, power, specularColor RGB, emissiveColor RGB, then an optional
            /// TextureFilename { "file"; }.</summary>
            ExtendedMaterial ReadMaterial()
            {
                ExtendedMaterial result = new ExtendedMaterial();
                Material material = new Material();
                material.DiffuseColor = new ColorValue(ReadFloat(), ReadFloat(), ReadFloat(), ReadFloat());
                material.SpecularSharpness = ReadFloat();
                material.SpecularColor = new ColorValue(ReadFloat(), ReadFloat(), ReadFloat(), 1);
                material.EmissiveColor = new ColorValue(ReadFloat(), ReadFloat(), ReadFloat(), 1);
                while (tokens[pos] != "}")
                {
                    if (tokens[pos] == "{")
                    {
                        pos++;
                        SkipObject();
                        continue;
                    }
                    string type = tokens[pos++];
                    OpenObject();
                    if (string.Equals(type, "TextureFilename", StringComparison.OrdinalIgnoreCase)
                        && tokens[pos].StartsWith("\""))
                        result.TextureFilename = tokens[pos].Substring(1);
                    SkipObject();
                }
                pos++;
                result.Material3D = material;
                return result;
            }

            /// <summary>Per vertex, the normalized sum of its triangles' normals.</summary>
            static void ComputeNormals(CustomVertex.PositionNormalTextured[] vertices, List<short> indices)
            {
                for (int t = 0; t + 2 < indices.Count; t += 3)
                {
                    int a = (ushort)indices[t], b = (ushort)indices[t + 1], c = (ushort)indices[t + 2];
                    if (a >= vertices.Length || b >= vertices.Length || c >= vertices.Length)
                        continue;
                    Vector3 pa = vertices[a].Position;
                    Vector3 normal = Vector3.Cross(vertices[b].Position - pa, vertices[c].Position - pa);
                    vertices[a].Normal += normal;
                    vertices[b].Normal += normal;
                    vertices[c].Normal += normal;
                }
                for (int i = 0; i < vertices.Length; i++)
                    vertices[i].Normal = Vector3.Normalize(vertices[i].Normal);
            }

            /// <summary>Whether an object starts at index i: "{" or "name {".</summary>
            bool StartsObject(int i)
            {
                if (i >= tokens.Count)
                    return false;
                if (tokens[i] == "{")
                    return true;
                return tokens[i] != "}" && i + 1 < tokens.Count && tokens[i + 1] == "{";
            }

            /// <summary>Reads an optional name and the opening brace; returns the name or null.</summary>
            string OpenObject()
            {
                string name = null;
                if (tokens[pos] != "{")
                    name = tokens[pos++];
                if (tokens[pos] != "{")
                    throw new InvalidDataException("'{' expected after " + (name ?? "an object type") + ".");
                pos++;
                return name;
            }

            /// <summary>Skips to just past the brace that closes the object already opened.</summary>
            void SkipObject()
            {
                int depth = 1;
                while (depth > 0)
                {
                    string token = tokens[pos++];
                    if (token == "{")
                        depth++;
                    else if (token == "}")
                        depth--;
                }
            }

            int ReadInt()
            {
                return int.Parse(tokens[pos++], NumberStyles.Integer, CultureInfo.InvariantCulture);
            }

            float ReadFloat()
            {
                return float.Parse(tokens[pos++], NumberStyles.Float, CultureInfo.InvariantCulture);
            }
        }
    }
}
