using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;

namespace ContentBuilder
{
    /// <summary>
    /// Placeholder models: flat-shaded shapes with positions and normals, one mesh part and one
    /// effect per mesh. Players and enemies are as wide as their collision spheres and point
    /// along +X, the direction they face; the arena is a disc of radius 1 with a rim (mesh 1) and
    /// a grid (mesh 2).
    /// </summary>
    static class Models
    {
        /// <summary>
        /// Triangles of one mesh, wound clockwise seen from the front, with face normals.
        /// </summary>
        class Mesh
        {
            public readonly List<Vector3> Positions = new List<Vector3>();
            public readonly List<Vector3> Normals = new List<Vector3>();
            public Vector3 Color = Vector3.One;

            /// <summary>
            /// Adds the triangle facing the side that outward points to.
            /// </summary>
            public void Triangle(Vector3 a, Vector3 b, Vector3 c, Vector3 outward)
            {
                Vector3 normal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
                if (Vector3.Dot(normal, outward) < 0)
                {
                    normal = -normal;
                    (b, c) = (c, b);
                }
                Positions.AddRange(new[] { a, c, b });
                Normals.AddRange(new[] { normal, normal, normal });
            }

            /// <summary>
            /// A convex solid around the origin: each face faces away from the centre.
            /// </summary>
            public void Convex(Vector3[] corners, int[] faces)
            {
                for (int i = 0; i < faces.Length; i += 3)
                {
                    Vector3 a = corners[faces[i]], b = corners[faces[i + 1]], c = corners[faces[i + 2]];
                    Triangle(a, b, c, (a + b + c) / 3);
                }
            }

            /// <summary>
            /// A flat rectangle at height y from (x0, z0) to (x1, z1), facing up.
            /// </summary>
            public void FlatQuad(float x0, float z0, float x1, float z1, float y)
            {
                Triangle(new Vector3(x0, y, z0), new Vector3(x1, y, z0), new Vector3(x1, y, z1), Vector3.UnitY);
                Triangle(new Vector3(x0, y, z0), new Vector3(x1, y, z1), new Vector3(x0, y, z1), Vector3.UnitY);
            }
        }

        static readonly int[] boxFaces =
        {
            0, 1, 3, 0, 3, 2, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4,
            2, 3, 7, 2, 7, 6, 0, 2, 6, 0, 6, 4, 1, 3, 7, 1, 7, 5
        };

        static readonly int[] octahedronFaces =
        {
            0, 2, 4, 2, 1, 4, 1, 3, 4, 3, 0, 4, 0, 2, 5, 2, 1, 5, 1, 3, 5, 3, 0, 5
        };

        /// <summary>
        /// The same colours as the game's table of player and enemy colours.
        /// </summary>
        static readonly Vector3[] colors =
        {
            new Vector3(0.25f, 0.88f, 0.82f), new Vector3(0.6f, 0.98f, 0.6f), new Vector3(1, 0, 0),
            new Vector3(0.93f, 0.51f, 0.93f), new Vector3(1f, 0.5f, 0f), new Vector3(0.5f, 1f, 0f),
            new Vector3(0f, 1f, 1f), new Vector3(0f, 1f, 1f), new Vector3(1f, 0f, 1f)
        };

        public static void WriteAll()
        {
            for (int p = 0; p < 4; p++)
            {
                Mesh ship = Ship(2f);
                ship.Color = colors[p];
                Write("Models/player" + (p + 1), null, ship);
            }

            Write("Models/enemy1", null, Octahedron(1f, colors[4]));
            Write("Models/enemy2", null, Box(2f, colors[5]));
            Write("Models/enemy3", null, Octahedron(2f, colors[6]));
            Write("Models/enemy4", null, Box(4f, colors[7]));
            Write("Models/enemy5", null, Ship(2f, colors[8]));

            Write("Models/arena", null, Floor(), Rim(), Grid());

            Mesh projectile = new Mesh();
            projectile.Convex(boxCorners(0.8f, 0.2f, 0.2f), boxFaces);
            Write("Models/projectileWhite", Effects.Instancing(), projectile);

            // What the game shows in place of a model it has not loaded: a plain grey box.
            Write("Models/errorModel", null, Box(1f, new Vector3(0.5f)));
        }

        static Vector3[] boxCorners(float x, float y, float z)
        {
            Vector3[] corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                corners[i] = new Vector3((i & 1) == 0 ? -x / 2 : x / 2, (i & 2) == 0 ? -y / 2 : y / 2, (i & 4) == 0 ? -z / 2 : z / 2);
            }
            return corners;
        }

        static Mesh Box(float size, Vector3 color)
        {
            Mesh mesh = new Mesh { Color = color };
            mesh.Convex(boxCorners(size * 0.7f, size * 0.7f, size * 0.7f), boxFaces);
            return mesh;
        }

        static Mesh Octahedron(float size, Vector3 color)
        {
            float r = size / 2;
            Mesh mesh = new Mesh { Color = color };
            mesh.Convex(new[]
            {
                new Vector3(r, 0, 0), new Vector3(-r, 0, 0), new Vector3(0, 0, r),
                new Vector3(0, 0, -r), new Vector3(0, r, 0), new Vector3(0, -r, 0)
            }, octahedronFaces);
            return mesh;
        }

        /// <summary>
        /// An arrowhead pointing along +X.
        /// </summary>
        static Mesh Ship(float size, Vector3 color = default)
        {
            float r = size / 2;
            Mesh mesh = new Mesh { Color = color };
            mesh.Convex(new[]
            {
                new Vector3(r, 0, 0), new Vector3(-r * 0.6f, 0, 0), new Vector3(-r * 0.8f, 0, r * 0.8f),
                new Vector3(-r * 0.8f, 0, -r * 0.8f), new Vector3(-r * 0.3f, r * 0.4f, 0), new Vector3(-r * 0.3f, -r * 0.3f, 0)
            }, new[] { 0, 2, 4, 0, 4, 3, 0, 5, 2, 0, 3, 5, 1, 4, 2, 1, 3, 4, 1, 2, 5, 1, 5, 3 });
            return mesh;
        }

        const int segments = 48;

        static Vector3 onCircle(int i, float radius, float y)
        {
            double angle = i * 2 * Math.PI / segments;
            return new Vector3((float)Math.Cos(angle) * radius, y, (float)Math.Sin(angle) * radius);
        }

        static Mesh Floor()
        {
            Mesh mesh = new Mesh { Color = new Vector3(0.03f, 0.03f, 0.05f) };
            for (int i = 0; i < segments; i++)
            {
                mesh.Triangle(Vector3.Zero, onCircle(i, 1, 0), onCircle(i + 1, 1, 0), Vector3.UnitY);
            }
            return mesh;
        }

        /// <summary>
        /// A low band around the edge, seen from inside and outside.
        /// </summary>
        static Mesh Rim()
        {
            Mesh mesh = new Mesh { Color = new Vector3(0.6f, 0.6f, 0.7f) };
            for (int i = 0; i < segments; i++)
            {
                Vector3 a = onCircle(i, 1, 0), b = onCircle(i + 1, 1, 0);
                Vector3 c = onCircle(i, 1, 0.03f), d = onCircle(i + 1, 1, 0.03f);
                foreach (Vector3 side in new[] { a, -a })
                {
                    mesh.Triangle(a, b, d, side);
                    mesh.Triangle(a, d, c, side);
                }
            }
            return mesh;
        }

        /// <summary>
        /// Thin strips a tenth of the radius apart, across the disc both ways.
        /// </summary>
        static Mesh Grid()
        {
            Mesh mesh = new Mesh { Color = new Vector3(1, 0, 0) };
            const float halfWidth = 0.004f;
            for (int i = -9; i <= 9; i++)
            {
                float at = i * 0.1f;
                float reach = (float)Math.Sqrt(1 - at * at);
                mesh.FlatQuad(at - halfWidth, -reach, at + halfWidth, reach, 0.002f);
                mesh.FlatQuad(-reach, at - halfWidth, reach, at + halfWidth, 0.002f);
            }
            return mesh;
        }

        /// <summary>
        /// One bone; per mesh a vertex buffer, an index buffer and an effect as shared resources:
        /// a BasicEffect in the mesh's colour, or the given effect.
        /// </summary>
        static void Write(string assetName, byte[] effect, params Mesh[] meshes)
        {
            string[] readers = { "ModelReader", "VertexDeclarationReader", "VertexBufferReader", "IndexBufferReader",
                effect == null ? "BasicEffectReader" : "EffectReader" };

            Program.WriteXnb(assetName, readers, meshes.Length * 3, w =>
            {
                Program.Write7BitEncodedInt(w, 1);
                w.Write(1u);
                w.Write((byte)0);               // no bone name
                writeMatrix(w, Matrix4x4.Identity);
                w.Write((byte)0);               // no parent
                w.Write(0u);                    // no children

                w.Write(meshes.Length);
                for (int m = 0; m < meshes.Length; m++)
                {
                    Mesh mesh = meshes[m];
                    w.Write((byte)0);           // no mesh name
                    w.Write((byte)1);           // parent bone 0
                    float radius = 0;
                    foreach (Vector3 p in mesh.Positions)
                    {
                        radius = Math.Max(radius, p.Length());
                    }
                    writeVector(w, Vector3.Zero);
                    w.Write(radius);
                    w.Write((byte)0);           // no tag
                    w.Write(1);
                    w.Write(0);                 // vertex offset
                    w.Write(mesh.Positions.Count);
                    w.Write(0);                 // start index
                    w.Write(mesh.Positions.Count / 3);
                    w.Write((byte)0);           // no tag
                    Program.Write7BitEncodedInt(w, m * 3 + 1);
                    Program.Write7BitEncodedInt(w, m * 3 + 2);
                    Program.Write7BitEncodedInt(w, m * 3 + 3);
                }
                w.Write((byte)1);               // root bone 0
                w.Write((byte)0);               // no tag

                foreach (Mesh mesh in meshes)
                {
                    Program.Write7BitEncodedInt(w, 3);
                    w.Write(24);                // Position and Normal, 12 bytes each
                    w.Write(2);
                    foreach (int[] element in new[] { new[] { 0, 2, 0, 0 }, new[] { 12, 2, 3, 0 } })
                    {
                        foreach (int value in element)
                        {
                            w.Write(value);
                        }
                    }
                    w.Write((uint)mesh.Positions.Count);
                    for (int i = 0; i < mesh.Positions.Count; i++)
                    {
                        writeVector(w, mesh.Positions[i]);
                        writeVector(w, mesh.Normals[i]);
                    }

                    Program.Write7BitEncodedInt(w, 4);
                    w.Write(true);              // 16-bit indices
                    w.Write(mesh.Positions.Count * 2);
                    for (int i = 0; i < mesh.Positions.Count; i++)
                    {
                        w.Write((ushort)i);
                    }

                    Program.Write7BitEncodedInt(w, 5);
                    if (effect == null)
                    {
                        w.Write("");            // no texture
                        writeVector(w, mesh.Color);
                        writeVector(w, Vector3.Zero);
                        writeVector(w, new Vector3(0.1f));
                        w.Write(16f);
                        w.Write(1f);
                        w.Write(false);
                    }
                    else
                    {
                        w.Write(effect.Length);
                        w.Write(effect);
                    }
                }
            });
        }

        static void writeVector(BinaryWriter w, Vector3 v)
        {
            w.Write(v.X);
            w.Write(v.Y);
            w.Write(v.Z);
        }

        static void writeMatrix(BinaryWriter w, Matrix4x4 m)
        {
            foreach (float value in new[] { m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
                m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44 })
            {
                w.Write(value);
            }
        }
    }
}
