namespace Ixtarex.Engine
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Ixtarex.Imaging;

    /// <summary>
    /// Provides a set of methods to createa 3D MeshComponent geometry instances.
    /// </summary>
    public static class GeometryFactory
    {
        /// <summary>
        /// Single-precision copies of π so the angle maths stays in float without a cast at every
        /// use.
        /// </summary>
        private const float PI = (float)Math.PI;
        private const float TWO_PI = PI * 2f;
        private const float HALF_PI = PI / 2f;

        #region GeometryVertex

        /// <summary>
        /// Describes geometry vertex structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct GeometryVertex
        {
            /// <summary>
            /// Vertex local position.
            /// </summary>
            [VertexPositionAttribute]
            public Vector3 Position;

            /// <summary>
            /// Vertex normal.
            /// </summary>
            [VertexNormalAttribute]
            public Vector3 Normal;

            /// <summary>
            /// Vertex color.
            /// </summary>
            [VertexColorAttribute(0)]
            public Color32 Color;
        }

        #endregion GeometryVertex

        #region SimpleVertex

        /// <summary>
        /// Describes simple vertex structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SimpleVertex
        {
            /// <summary>
            /// Vertex local position.
            /// </summary>
            [VertexPositionAttribute]
            public Vector3 Position;
        }

        #endregion SimpleVertex

        /// <summary>
        /// Creates a point cloud.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="points">Points of the point cloud.</param>
        /// <param name="color">Points color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreatePoints(this MeshComponent meshComponent, Vector3[] points, Color32 color, Material material = null)
        {
            // Each point becomes one vertex, and the vertex and index counts passed to AddPart are
            // both the point count.
            MeshPart<GeometryVertex> part = null;
            if (material == null)
            {
                // The default material is disposed as soon as AddPart returns, so nothing below
                // touches it again.
                using (Material defaultMaterial = Material.CreateDefault(DefaultMaterialType.Color))
                {
                    part = meshComponent.AddPart<GeometryVertex>(PrimitiveType.PointList, points.Length, points.Length, defaultMaterial);
                }
            }
            else
            {
                part = meshComponent.AddPart<GeometryVertex>(PrimitiveType.PointList, points.Length, points.Length, material);
            }

            // Points have no surface, so every normal is set to Up only to give the attribute a
            // value.
            GeometryVertex[] data = points.Select(x =>
            {
                return new GeometryVertex
                {
                    Position = x,
                    Color = color,
                    Normal = Vector3.Up,
                };
            }).ToArray();

            // Setup vertices and indices
            part.SetVertices(data);
            // In a point list each vertex is one primitive, so the count equals the number of
            // points.
            part.PrimitiveCount = points.Length;

            // Update mesh
            meshComponent.UpdateBoundingBox();
            return part;
        }

        /// <summary>
        /// Creates a 3D circle.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="plane">Circle plane.</param>
        /// <param name="radius">Circle radius.</param>
        /// <param name="segmentCount">Number of segments to create circle with.</param>
        /// <param name="color">Circle color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateCircle(this MeshComponent meshComponent, Plane plane, float radius, int segmentCount, Color32 color, Material material = null)
        {
            // A closed loop has one vertex per segment and two indices per segment. The last pair
            // is overwritten below to join the end back to the start.
            GeometryVertex[] vertices = new GeometryVertex[segmentCount];
            int[] indices = new int[segmentCount * 2];

            int vertIndex = 0;

            float circ = TWO_PI;
            // Angle step for one segment. For example, 16 segments give a step of about 0.3927
            // radians (22.5°).
            float tstep = circ / (float)segmentCount;
            float t = 0.0f;
            while (t < circ)
            {
                // The ring is first laid out flat in the XZ plane around the origin, then turned
                // from Up onto the plane normal and moved to the plane point.
                Vector3 v = new Vector3(
                    (radius * (float)Math.Cos(t)),
                    0,
                    (radius * (float)Math.Sin(t))
                );

                // This rotation depends only on the plane normal, so it is the same on every pass
                // of the loop.
                Quaternion rot = Quaternion.FromToRotation(Vector3.Up, plane.Normal);

                vertices[vertIndex].Position = plane.Point + rot * v;
                vertices[vertIndex].Color = color;
                // Each segment joins vertex k to vertex k+1. The closing pair written after the
                // loop replaces the last of these.
                indices[vertIndex * 2] = vertIndex;
                indices[vertIndex * 2 + 1] = vertIndex + 1;
                vertIndex++;
                t += tstep;
            }
            // The final pair joins the last written vertex back to vertex 0, so the outline forms
            // a closed loop.
            indices[(indices.Length - 2)] = vertIndex - 1;
            indices[(indices.Length - 1)] = 0;

            return CreateLinePart(meshComponent, vertices, indices, material);
        }

        /// <summary>
        /// Creates a wireframe cube.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="center">Cube center.</param>
        /// <param name="size">Cube size.</param>
        /// <param name="color">Cube color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateWireCube(this MeshComponent meshComponent, Vector3 center, Vector3 size, Color32 color, Material material = null)
        {
            // Half the size on each side of the centre. For example, a centre of 0 and a size of 2
            // give a span from -1 to 1.
            var minX = size.X * -0.5f + center.X;
            var maxX = size.X * 0.5f + center.X;
            var minY = size.Y * -0.5f + center.Y;
            var maxY = size.Y * 0.5f + center.Y;
            var minZ = size.Z * -0.5f + center.Z;
            var maxZ = size.Z * 0.5f + center.Z;

            // Corner index = x*4 + y*2 + z, where each bit is 0 for min and 1 for max. Corner 5 is
            // therefore (maxX, minY, maxZ).
            GeometryVertex[] vertices = new GeometryVertex[]
            {
                new GeometryVertex { Position = new Vector3(minX, minY, minZ), Color = color },
                new GeometryVertex { Position = new Vector3(minX, minY, maxZ), Color = color },
                new GeometryVertex { Position = new Vector3(minX, maxY, minZ), Color = color },
                new GeometryVertex { Position = new Vector3(minX, maxY, maxZ), Color = color },
                new GeometryVertex { Position = new Vector3(maxX, minY, minZ), Color = color },
                new GeometryVertex { Position = new Vector3(maxX, minY, maxZ), Color = color },
                new GeometryVertex { Position = new Vector3(maxX, maxY, minZ), Color = color },
                new GeometryVertex { Position = new Vector3(maxX, maxY, maxZ), Color = color },
            };
            // Twelve edges as index pairs. The first row varies Z, the second Y and the third X,
            // so each pair differs in exactly one bit of the corner index.
            int[] indices = new int[]
            {
                // edges
                0, 1, 2, 3, 4, 5, 6, 7,
                0, 2, 1, 3, 4, 6, 5, 7,
                0, 4, 1, 5, 2, 6, 3, 7,
            };

            return CreateLinePart(meshComponent, vertices, indices, material);
        }

        /// <summary>
        /// Creates a cube.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="center">Cube center.</param>
        /// <param name="size">Cube uniform size.</param>
        /// <param name="color">Cube color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateCube(this MeshComponent meshComponent, Vector3 center, float size, Color32 color, Material material = null)
        {
            // Uniform overload: it builds an equal-sided size vector and delegates to the per-axis
            // version.
            return CreateCube(meshComponent, center, new Vector3(size, size, size), color, material);
        }
        
        /// <summary>
        /// Creates a cube.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="center">Cube center.</param>
        /// <param name="size">Cube size.</param>
        /// <param name="color">Cube color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateCube(this MeshComponent meshComponent, Vector3 center, Vector3 size, Color32 color, Material material = null)
        {
            // Each face has its own four vertices (24 in total), so every face gets a flat normal
            // instead of one shared across corners. That gives 36 indices and 12 triangles.
            int[] indices =
            {
                0, 1, 2, 0, 2, 3,           // front face
                4, 5, 6, 4, 6, 7,           // back face
                8, 9, 10, 8, 10, 11,        // right face
                12, 13, 14, 12, 14, 15,     // left face
                16, 17, 18, 16, 18, 19,     // upper face
                20, 21, 22, 20, 22, 23,     // bottom face
            };

            var minX = size.X * -0.5f + center.X;
            var maxX = size.X * 0.5f + center.X;
            var minY = size.Y * -0.5f + center.Y;
            var maxY = size.Y * 0.5f + center.Y;
            var minZ = size.Z * -0.5f + center.Z;
            var maxZ = size.Z * 0.5f + center.Z;

            // Vertices come in groups of four per face, in the same face order as the index table,
            // and the four vertices in a group share one axis-aligned normal.
            GeometryVertex[] vertices =
            {
                new GeometryVertex { Position = new Vector3(minX, minY, minZ), Normal = new Vector3(0, 0, -1), Color = color },
                new GeometryVertex { Position = new Vector3(minX, maxY, minZ), Normal = new Vector3(0, 0, -1), Color = color },
                new GeometryVertex { Position = new Vector3(maxX, maxY, minZ), Normal = new Vector3(0, 0, -1), Color = color },
                new GeometryVertex { Position = new Vector3(maxX, minY, minZ), Normal = new Vector3(0, 0, -1), Color = color },
                new GeometryVertex { Position = new Vector3(maxX, minY, minZ), Normal = new Vector3(1, 0, 0), Color = color },
                new GeometryVertex { Position = new Vector3(maxX, maxY, minZ), Normal = new Vector3(1, 0, 0), Color = color },
                new GeometryVertex { Position = new Vector3(maxX, maxY, maxZ), Normal = new Vector3(1, 0, 0), Color = color },
                new GeometryVertex { Position = new Vector3(maxX, minY, maxZ), Normal = new Vector3(1, 0, 0), Color = color },
                new GeometryVertex { Position = new Vector3(maxX, minY, maxZ), Normal = new Vector3(0, 0, 1), Color = color },
                new GeometryVertex { Position = new Vector3(maxX, maxY, maxZ), Normal = new Vector3(0, 0, 1), Color = color },
                new GeometryVertex { Position = new Vector3(minX, maxY, maxZ), Normal = new Vector3(0, 0, 1), Color = color },
                new GeometryVertex { Position = new Vector3(minX, minY, maxZ), Normal = new Vector3(0, 0, 1), Color = color },
                new GeometryVertex { Position = new Vector3(minX, minY, maxZ), Normal = new Vector3(-1, 0, 0), Color = color },
                new GeometryVertex { Position = new Vector3(minX, maxY, maxZ), Normal = new Vector3(-1, 0, 0), Color = color },
                new GeometryVertex { Position = new Vector3(minX, maxY, minZ), Normal = new Vector3(-1, 0, 0), Color = color },
                new GeometryVertex { Position = new Vector3(minX, minY, minZ), Normal = new Vector3(-1, 0, 0), Color = color },
                new GeometryVertex { Position = new Vector3(maxX, maxY, maxZ), Normal = new Vector3(0, 1, 0), Color = color },
                new GeometryVertex { Position = new Vector3(maxX, maxY, minZ), Normal = new Vector3(0, 1, 0), Color = color },
                new GeometryVertex { Position = new Vector3(minX, maxY, minZ), Normal = new Vector3(0, 1, 0), Color = color },
                new GeometryVertex { Position = new Vector3(minX, maxY, maxZ), Normal = new Vector3(0, 1, 0), Color = color },
                new GeometryVertex { Position = new Vector3(minX, minY, minZ), Normal = new Vector3(0, -1, 0), Color = color },
                new GeometryVertex { Position = new Vector3(maxX, minY, minZ), Normal = new Vector3(0, -1, 0), Color = color },
                new GeometryVertex { Position = new Vector3(maxX, minY, maxZ), Normal = new Vector3(0, -1, 0), Color = color },
                new GeometryVertex { Position = new Vector3(minX, minY, maxZ), Normal = new Vector3(0, -1, 0), Color = color },
            };

            int verticesCount = vertices.Length;
            int indicesCount = indices.Length;

            // Create a cube part
            MeshPart<GeometryVertex> part = null;
            if (material == null)
            {
                using (Material defaultMaterial = Material.CreateDefault(DefaultMaterialType.Color))
                {
                    // This part is indexed, so the index count passed here must match the 36
                    // indices set below.
                    part = meshComponent.AddPart<GeometryVertex>(PrimitiveType.IndexedTriangleList, verticesCount, indicesCount, defaultMaterial);
                }
            }
            else
            {
                part = meshComponent.AddPart<GeometryVertex>(PrimitiveType.IndexedTriangleList, verticesCount, indicesCount, material);
            }

            // Setup vertices and indices
            part.SetVertices(vertices);
            part.SetIndices(indices, MeshIndexOptions.Translate);
            // Three indices per triangle: 36 / 3 = 12 primitives.
            part.PrimitiveCount = indicesCount / 3;

            // Update mesh
            meshComponent.UpdateBoundingBox();
            return part;
        }

        /// <summary>
        /// Creates a sphere.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="center">Sphere center.</param>
        /// <param name="radius">Sphere radius.</param>
        /// <param name="color">Sphere color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <param name="thetaSegments">Number of segments to create sphere theta coordinate with.</param>
        /// <param name="phiSegments">Number of segments to create sphere phi coordinate with.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateSphere(this MeshComponent meshComponent, Vector3 center, float radius, Color32 color, Material material = null, int thetaSegments = 64, int phiSegments = 32)
        {
            // Wraps the constant colour in a function, so both overloads share the per-normal
            // colour path.
            return CreateSphere(meshComponent, center, radius, (v) => color, material, thetaSegments, phiSegments);
        }

        /// <summary>
        /// Creates a sphere.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="center">Sphere center.</param>
        /// <param name="radius">Sphere radius.</param>
        /// <param name="color">Function to calculate color for the vector normal.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <param name="thetaSegments">Number of segments to create sphere theta coordinate with.</param>
        /// <param name="phiSegments">Number of segments to create sphere phi coordinate with.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateSphere(this MeshComponent meshComponent, Vector3 center, float radius, Func<Vector3, Color32> color, Material material = null, int thetaSegments = 64, int phiSegments = 32)
        {
            var countTheta = thetaSegments;
            var countPhi = phiSegments;

            // Create the arrays and store the grid
            var vertices = new GeometryVertex[(countTheta + 1) * (countPhi + 1)];
            // Two triangles (six indices) per grid cell. For example, 64 × 32 cells give 12288
            // indices.
            var indices = new int[countTheta * countPhi * 6];

            for (int theta = 0; theta <= countTheta; ++theta)
            {
                var thetaAngle = theta * TWO_PI / countTheta;
                for (int phi = 0; phi <= countPhi; ++phi)
                {
                    // φ runs from -π/2 at the bottom pole to +π/2 at the top pole.
                    var phiAngle = (-HALF_PI) + phi * PI / countPhi;
                    // Vertices are stored column by column, with countPhi + 1 entries per θ
                    // column.
                    var idx = theta * (countPhi + 1) + phi;

                    float x = (float)Math.Cos(thetaAngle) * (float)Math.Cos(phiAngle); // x
                    float y = (float)Math.Sin(phiAngle); // y
                    float z = -(float)Math.Sin(thetaAngle) * (float)Math.Cos(phiAngle); // z

                    // On a unit sphere the direction from the centre is already unit length, so it
                    // serves directly as the normal.
                    var normal = new Vector3(x, y, z);

                    // Set the position and other attributes of the vertex
                    vertices[idx].Position = center + new Vector3(x, y, z) * radius;
                    vertices[idx].Normal = normal;
                    // The colour function is called exactly once per vertex, in storage order.
                    // This is what makes stateful functions such as RandomTriangleColorFunction
                    // behave predictably.
                    vertices[idx].Color = color(normal);
                }
            }

            // Connect the vertices into  triangles
            for (int theta = 0; theta < countTheta; ++theta)
            {
                for (int phi = 0; phi < countPhi; ++phi)
                {
                    // Each cell (theta, phi) becomes two triangles: (a, b, c) and (c, d, a), where
                    // a is the lower-left corner and b the next column. The extra seam column
                    // means no modulo is needed.
                    indices[(theta * countPhi + phi) * 6] = theta * (countPhi + 1) + phi;
                    indices[(theta * countPhi + phi) * 6 + 1] = ((theta + 1) * (countPhi + 1)) + phi;
                    indices[(theta * countPhi + phi) * 6 + 2] = ((theta + 1) * (countPhi + 1)) + (phi + 1);
                    indices[(theta * countPhi + phi) * 6 + 3] = ((theta + 1) * (countPhi + 1)) + (phi + 1);
                    indices[(theta * countPhi + phi) * 6 + 4] = (theta * (countPhi + 1)) + (phi + 1);
                    indices[(theta * countPhi + phi) * 6 + 5] = theta * (countPhi + 1) + phi;
                }
            }

            return CreateTrianglePart(meshComponent, vertices, indices, material);
        }

        /// <summary>
        /// Creates a wireframe sphere.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="center">Sphere center.</param>
        /// <param name="radius">Sphere radius.</param>
        /// <param name="color">Sphere color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <param name="gimbalSegments">Number of ganimbals to create wireframe from.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateWireSphere(this MeshComponent meshComponent, Vector3 center, float radius, Color32 color, Material material = null, int gimbalSegments = 32)
        {
            // Three great circles, in the YZ, XZ and XY planes. Each segment adds one line (two
            // points) per circle, so 6 points per segment. For example, 32 segments give 192
            // points and 96 lines.
            Vector3[] gimbals = new Vector3[gimbalSegments * 6];
            int index = 0;
            float ratio = TWO_PI / gimbalSegments;
            for (int i = 0; i < gimbalSegments; i++)
            {
                var angle = (float)i * ratio;
                // Each line runs from one sample to the next. On the last pass angle1 reaches 2π,
                // which closes each circle.
                var angle1 = angle + ratio;

                gimbals[index++] = center + new Vector3(0, (float)Math.Cos(angle), (float)Math.Sin(angle)) * radius;
                gimbals[index++] = center + new Vector3(0, (float)Math.Cos(angle1), (float)Math.Sin(angle1)) * radius;

                gimbals[index++] = center + new Vector3((float)Math.Cos(angle), 0, (float)Math.Sin(angle)) * radius;
                gimbals[index++] = center + new Vector3((float)Math.Cos(angle1), 0, (float)Math.Sin(angle1)) * radius;

                gimbals[index++] = center + new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0) * radius;
                gimbals[index++] = center + new Vector3((float)Math.Cos(angle1), (float)Math.Sin(angle1), 0) * radius;
            }

            // Uses an unindexed list because every line was written as its own pair of points.
            return CreateLinesList(meshComponent, gimbals, color, material);
        }

        /// <summary>
        /// Creates a capsule.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="start">Cone axis start point.</param>
        /// <param name="end">Cone axis end point.</param>
        /// <param name="radius">Capsule radius.</param>
        /// <param name="color">Capsule color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <param name="thetaSegments">Number of segments to create capsule theta coordinate with.</param>
        /// <param name="lengthSegments">Number of segments to create capsule length with.</param>
        /// <param name="phiSegments">Number of segments to create capsule phi coordinate with.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateCapsule(this MeshComponent meshComponent, Vector3 start, Vector3 end, float radius, Color32 color, Material material = null, int thetaSegments = 64, int lengthSegments = 16, int phiSegments = 32)
        {
            // A capsule is a cone with equal radii and hemispherical caps at both ends.
            return CreateCone(meshComponent, start, end, radius, radius, true, color, material, thetaSegments, lengthSegments, true, phiSegments);
        }

        /// <summary>
        /// Creates a cylinder.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="start">Cylinder axis start point.</param>
        /// <param name="end">Cylinder axis end point.</param>
        /// <param name="radius">Cylinder radius.</param>
        /// <param name="capped">Determines whether bottom and top of the cylinder are capped.</param>
        /// <param name="color">Cylinder color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <param name="thetaSegments">Number of segments to create cylinder theta coordinate with.</param>
        /// <param name="lengthSegments">Number of segments to create cylinder length with.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateCylinder(this MeshComponent meshComponent, Vector3 start, Vector3 end, float radius, bool capped, Color32 color, Material material = null, int thetaSegments = 32, int lengthSegments = 16)
        {
            // A cylinder is a cone with equal radii and flat caps, or no caps, depending on
            // capped.
            return CreateCone(meshComponent, start, end, radius, radius, capped, color, material, thetaSegments, lengthSegments);
        }

        /// <summary>
        /// Creates a cone.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="start">Cone axis start point.</param>
        /// <param name="end">Cone axis end point.</param>
        /// <param name="startRadius">Cone start radius. If value is <b>0</b>, start of the cone would be pointed.</param>
        /// <param name="endRadius">Cone end radius. If value is <b>0</b>, end of the cone would be pointed.</param>
        /// <param name="capped">Determines whether bottom and top of the cylinder are capped.</param>
        /// <param name="color">Cone color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <param name="thetaSegments">Number of segments to create cone theta coordinate with.</param>
        /// <param name="lengthSegments">Number of segments to create cone length with.</param>
        /// <param name="roundCap">Determines whether cap of the cone is rounded or pointed.</param>
        /// <param name="phiSegments">Number of segments to create cone phi coordinate with.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateCone(this MeshComponent meshComponent, Vector3 start, Vector3 end, float startRadius, float endRadius, bool capped, Color32 color, Material material = null, int thetaSegments = 32, int lengthSegments = 6, bool roundCap = false, int phiSegments = 32)
        {
            // At least three sides are needed for a closed ring.
            if (thetaSegments < 3)
            {
                thetaSegments = 3;
            }

            var countTheta = thetaSegments;
            // Each rounded cap is a hemisphere, so it needs half of phiSegments, rounded up. For
            // example, 32 gives 16 and 33 gives 17.
            var countPhi = phiSegments / 2 + phiSegments % 2;
            // Number of vertex rings along the axis. There is one more ring than there are length
            // segments.
            var countLength = lengthSegments + 1;

            // The side has no duplicated seam column; the index loop closes the seam with a
            // modulo. For example, 32 sides with 6 length segments give 32 × 7 = 224 vertices and
            // 32 × 6 × 6 = 1152 indices.
            var verticesLength = countTheta * countLength; // number of vertices for unclosed cylinders
            var indicesLength = countTheta * (countLength - 1) * 6; // number of indices for unclosed cylinders

            // A value of 0 here means "no such cap", and the later blocks test these offsets for
            // that. This works only while the side section before them is non-empty.
            var bottomOffset = 0;
            var bottomIndicesOffset = 0;
            var topOffset = 0;
            var topIndicesOffset = 0;

            // A pointed end (radius 0) gets no cap even when capping is requested.
            if (capped && startRadius != 0)
            {
                bottomOffset = verticesLength;
                bottomIndicesOffset = indicesLength;

                if (roundCap)
                {
                    // A hemisphere grid with a duplicated seam column: (θ + 1) × (φ + 1) vertices.
                    verticesLength += (thetaSegments + 1) * (countPhi + 1);
                    indicesLength += thetaSegments * countPhi * 6;
                }
                else
                {
                    // A flat cap is a ring of thetaSegments vertices plus one centre vertex,
                    // stored last at index thetaSegments. That gives one triangle per side.
                    verticesLength += thetaSegments + 1;
                    indicesLength += thetaSegments * 3;
                }
            }

            if (capped && endRadius != 0)
            {
                // The top cap is placed after the side and after any bottom cap, so its offset
                // already includes the bottom cap's size.
                topOffset = verticesLength;
                topIndicesOffset = indicesLength;

                if (roundCap)
                {
                    verticesLength += (thetaSegments + 1) * (countPhi + 1);
                    indicesLength += thetaSegments * countPhi * 6;
                }
                else
                {
                    verticesLength += thetaSegments + 1;
                    indicesLength += thetaSegments * 3;
                }
            }

            var vertices = new GeometryVertex[verticesLength];
            var indices = new int[indicesLength];

            // The unit axis direction becomes the local Y axis of the shape.
            var direction = (end - start).GetNormalized();
            var mainDelta = new Vector2(direction.X, direction.Z);
            var mainAxis = new Vector2(1, 0);

            // mainAxis is horizontal and at right angles to the axis direction's XZ part. For a
            // vertical axis that part is zero, so mainAxis stays at X.
            if (!mainDelta.IsZero)
            {
                // If Y is zero, the XZ part of a unit vector is already unit length, so
                // normalising is needed only when the axis tilts.
                if (direction.Y != 0)
                {
                    mainDelta.Normalize();
                }

                mainAxis = new Vector2(-mainDelta.Y, mainDelta.X);
            }

            var xBasis = new Vector3(mainAxis.X, 0, mainAxis.Y);
            // Third basis vector, at right angles to both the axis and xBasis.
            var zBasis = direction.Cross(xBasis);

            // xb, yb and zb are the rows of the matrix whose columns are xBasis, direction and
            // zBasis. Dotting with them (see Transform) sends local X, Y and Z onto those three
            // vectors.
            var xb = new Vector3(xBasis.X, direction.X, zBasis.X);
            var yb = new Vector3(xBasis.Y, direction.Y, zBasis.Y);
            var zb = new Vector3(xBasis.Z, direction.Z, zBasis.Z);

            // The side is built in local space with Y running from 0 to height, then rotated and
            // moved to start.
            var height = (end - start).Length;
            for (var i = 0; i < countTheta; i++)
            {
                float theta = i * TWO_PI / countTheta; // [0, TWO_PI]

                for (var j = 0; j < countLength; j++)
                {
                    // Fraction along the axis, from 0 at the first ring to 1 at the last. The
                    // radius is interpolated between the two end radii.
                    var length = (float)j / (countLength - 1); // [0, 1]
                    var radius = GameMath.Lerp(startRadius, endRadius, length);

                    var idx = i * countLength + j;
                    var localPos = new Vector3((float)Math.Cos(theta) * radius, ((float)j / (countLength - 1) * height), (float)Math.Sin(theta) * radius);
                    // Rotates the local ring point onto the axis basis. Adding start afterwards
                    // places it in the world.
                    localPos = Transform(localPos, xb, yb, zb);

                    // Calculate normal, for cone.
                    var normalDelta = new Vector2(height, endRadius - startRadius);
                    normalDelta = normalDelta.GetNormalized();
                    normalDelta = normalDelta.Perpendicular;
                    var normal = new Vector3((float)Math.Cos(theta) * normalDelta.Y, (normalDelta.X), (float)Math.Sin(theta) * normalDelta.Y);
                    normal = Transform(normal, xb, yb, zb);

                    // Set the position and other attributes
                    vertices[idx].Position = start + localPos;
                    vertices[idx].Normal = normal;
                    vertices[idx].Color = color;
                }
            }

            if (bottomOffset > 0)
            {
                if (roundCap)
                {
                    // Like the side, the cap grid includes an extra θ column so its triangles need
                    // no seam wrap.
                    for (int i = 0; i <= countTheta; ++i)
                    {
                        var theta = i * TWO_PI / countTheta; // [0, TWO_PI]
                        // The bottom hemisphere uses startRadius and is centred on start.
                        var radius = startRadius;

                        for (int j = 0; j <= countPhi; ++j)
                        {
                            // At j = 0, φ is -π/2 (the pole); at j = countPhi it is 0 (the equator
                            // ring).
                            var phi = (float)(countPhi - j) / countPhi * -HALF_PI;
                            var idx = bottomOffset + (i * (countPhi + 1) + j);

                            float x = (float)Math.Cos(theta) * (float)Math.Cos(phi); // x
                            float y = (float)(Math.Sin(phi)); // y
                            float z = -(float)Math.Sin(theta) * (float)Math.Cos(phi); // z

                            var normal = new Vector3(x, y, z);

                            // Hemisphere points are offset from start directly and are not passed
                            // through Transform, so they follow world Y regardless of the axis
                            // direction.
                            vertices[idx].Position = start + new Vector3(x, y, z) * radius;
                            vertices[idx].Normal = normal;
                            vertices[idx].Color = color;
                        }
                    }
                }
                else
                {
                    // A flat bottom cap faces opposite to the axis direction: local -Y, rotated
                    // into the basis.
                    var normal = new Vector3(0, -1, 0);
                    normal = Transform(normal, xb, yb, zb);
                    // Position                
                    for (var i = 0; i < countTheta; i++)
                    {
                        float theta = i * TWO_PI / countTheta; // [0, TWO_PI]
                        var radius = startRadius;

                        var idx = bottomOffset + i;
                        // The ring lies at local height 0, matching the first ring of the side.
                        var localPos = new Vector3((float)Math.Cos(theta) * radius, 0, (float)Math.Sin(theta) * radius);
                        localPos = Transform(localPos, xb, yb, zb);

                        vertices[idx].Position = start + localPos;
                        vertices[idx].Normal = normal;
                        vertices[idx].Color = color;
                        
                    }

                    // The centre vertex goes right after the ring, at the index the fan triangles
                    // expect.
                    var capCenter = start;
                    vertices[bottomOffset + thetaSegments].Position = capCenter;
                    vertices[bottomOffset + thetaSegments].Normal = normal;
                    vertices[bottomOffset + thetaSegments].Color = color;
                }
            }

            if (topOffset > 0)
            {
                if (roundCap)
                {
                    // The top hemisphere mirrors the bottom one, using endRadius and centred on
                    // end.
                    for (int i = 0; i <= countTheta; ++i)
                    {
                        var theta = i * TWO_PI / countTheta; // [0, TWO_PI]
                        var radius = endRadius;

                        for (int j = 0; j <= countPhi; ++j)
                        {
                            // At j = 0, φ is 0 (the equator); at j = countPhi it is +π/2 (the
                            // top pole).
                            var phi = (float)j / countPhi * HALF_PI;
                            var idx = topOffset + (i * (countPhi + 1) + j);

                            float x = (float)Math.Cos(theta) * (float)Math.Cos(phi); // x
                            float y = (float)(Math.Sin(phi)); // y
                            float z = -(float)Math.Sin(theta) * (float)Math.Cos(phi); // z

                            var normal = new Vector3(x, y, z);

                            vertices[idx].Position = end + new Vector3(x, y, z) * radius;
                            vertices[idx].Normal = normal;
                            vertices[idx].Color = color;
                        }
                    }
                }
                else
                {
                    // A flat top cap faces along the axis direction (local +Y).
                    var normal = new Vector3(0, 1, 0);
                    normal = Transform(normal, xb, yb, zb);
                    // Position                
                    for (var i = 0; i < countTheta; i++)
                    {
                        // The ring is walked in reverse so that the same index pattern as the
                        // bottom cap gives triangles wound the opposite way, facing outward.
                        float theta = TWO_PI - i * TWO_PI / countTheta; // [0, TWO_PI], clockwise
                        var radius = endRadius;
                        var idx = topOffset + i;

                        // Local height equals height, so this ring matches the last ring of the
                        // side.
                        var localPos = new Vector3((float)Math.Cos(theta) * radius, height, (float)Math.Sin(theta) * radius);
                        localPos = Transform(localPos, xb, yb, zb);

                        vertices[idx].Position = start + localPos;
                        vertices[idx].Normal = normal;
                        vertices[idx].Color = color;
                    }

                    // The centre vertex is stored after the ring, at index thetaSegments within
                    // the cap.
                    var capCenter = end;
                    vertices[topOffset + thetaSegments].Position = capCenter;
                    vertices[topOffset + thetaSegments].Normal = normal;
                    vertices[topOffset + thetaSegments].Color = color;
                }
            }

            // Connect the vertices into  triangles
            for (int i = 0; i < countTheta; ++i)
            {
                for (int j = 0; j < countLength - 1; ++j)
                {
                    // Two triangles per side cell. Indices are written at i * (countLength - 1) +
                    // j, because there are only countLength - 1 cells per column.
                    indices[(i * (countLength - 1) + j) * 6] = (short)(i * countLength + j);
                    // (i + 1) % countTheta wraps the last column back to column 0, which closes
                    // the seam without duplicated vertices.
                    indices[(i * (countLength - 1) + j) * 6 + 1] = (short)(((i + 1) % countTheta) * countLength + j);
                    // j + 1 never reaches countLength here, so the modulo on it never changes the
                    // value.
                    indices[(i * (countLength - 1) + j) * 6 + 2] = (short)(((i + 1) % countTheta) * countLength + (j + 1) % countLength);
                    indices[(i * (countLength - 1) + j) * 6 + 3] = (short)(((i + 1) % countTheta) * countLength + (j + 1) % countLength);
                    indices[(i * (countLength - 1) + j) * 6 + 4] = (short)(i * countLength + (j + 1) % countLength);
                    indices[(i * (countLength - 1) + j) * 6 + 5] = (short)(i * countLength + j);
                }
            }

            if (roundCap)
            {
                // The cap grids use the same two-triangle cell pattern as the sphere. Their vertex
                // indices are shifted by the cap's vertex offset, and their index positions by the
                // cap's index offset.
                if (bottomOffset > 0)
                {
                    for (int i = 0; i < countTheta; ++i)
                    {
                        for (int j = 0; j < countPhi; ++j)
                        {
                            indices[bottomIndicesOffset + (i * countPhi + j) * 6] = bottomOffset + (i * (countPhi + 1) + j);
                            indices[bottomIndicesOffset + (i * countPhi + j) * 6 + 1] = bottomOffset + ((i + 1) * (countPhi + 1) + j);
                            indices[bottomIndicesOffset + (i * countPhi + j) * 6 + 2] = bottomOffset + ((i + 1) * (countPhi + 1) + (j + 1));
                            indices[bottomIndicesOffset + (i * countPhi + j) * 6 + 3] = bottomOffset + ((i + 1) * (countPhi + 1) + (j + 1));
                            indices[bottomIndicesOffset + (i * countPhi + j) * 6 + 4] = bottomOffset + (i * (countPhi + 1) + (j + 1));
                            indices[bottomIndicesOffset + (i * countPhi + j) * 6 + 5] = bottomOffset + (i * (countPhi + 1) + j);
                        }
                    }
                }
                if (topOffset > 0)
                {
                    for (int i = 0; i < countTheta; ++i)
                    {
                        for (int j = 0; j < countPhi; ++j)
                        {
                            indices[topIndicesOffset + (i * countPhi + j) * 6] = topOffset + (i * (countPhi + 1) + j);
                            indices[topIndicesOffset + (i * countPhi + j) * 6 + 1] = topOffset + ((i + 1) * (countPhi + 1) + j);
                            indices[topIndicesOffset + (i * countPhi + j) * 6 + 2] = topOffset + ((i + 1) * (countPhi + 1) + (j + 1));
                            indices[topIndicesOffset + (i * countPhi + j) * 6 + 3] = topOffset + ((i + 1) * (countPhi + 1) + (j + 1));
                            indices[topIndicesOffset + (i * countPhi + j) * 6 + 4] = topOffset + (i * (countPhi + 1) + (j + 1));
                            indices[topIndicesOffset + (i * countPhi + j) * 6 + 5] = topOffset + (i * (countPhi + 1) + j);
                        }
                    }
                }
            }
            else
            {
                // In a flat cap the centre vertex sits after the thetaSegments ring vertices.
                var capCenterOffset = thetaSegments;
                for (int i = 0; i < countTheta; ++i)
                {
                    // Each cap triangle joins ring vertex i, the centre, and the next ring vertex
                    // (wrapping to 0).
                    if (bottomIndicesOffset > 0)
                    {
                        indices[bottomIndicesOffset + i * 3] = bottomOffset + i;
                        indices[bottomIndicesOffset + i * 3 + 1] = bottomOffset + capCenterOffset;
                        indices[bottomIndicesOffset + i * 3 + 2] = bottomOffset + ((i + 1) % countTheta);
                    }

                    if (topIndicesOffset > 0)
                    {
                        indices[topIndicesOffset + i * 3] = topOffset + i;
                        indices[topIndicesOffset + i * 3 + 1] = topOffset + capCenterOffset;
                        indices[topIndicesOffset + i * 3 + 2] = topOffset + ((i + 1) % countTheta);
                    }
                }
            }

            return CreateTrianglePart(meshComponent, vertices, indices, material);
        }

        /// <summary>
        /// Creates a torus.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="center">Torus center.</param>
        /// <param name="axis">Torus rotation axis.</param>
        /// <param name="torusRadius">Torus radius.</param>
        /// <param name="tubeRadius">Tube radius.</param>
        /// <param name="color">Torus color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <param name="torusSegments">Number of segments to create torus with.</param>
        /// <param name="tubeSegments">Number of segments to create torus tube with.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateTorus(this MeshComponent meshComponent, Vector3 center, Vector3 axis, float torusRadius, float tubeRadius, Color32 color, Material material = null, int torusSegments = 64, int tubeSegments = 32)
        {
            // Both loops need at least three segments to form a closed ring and a closed tube.
            if (torusSegments < 3)
            {
                torusSegments = 3;
            }

            if (tubeSegments < 3)
            {
                tubeSegments = 3;
            }

            // A zero axis falls back to Up. Any other axis is normalised so the offsets below are
            // measured in world units.
            if (axis.IsZero)
            {
                axis = Vector3.Up;
            }
            else
            {
                axis.Normalize();
            }

            var countTorus = torusSegments;
            var countTube = tubeSegments;

            // Create the arrays and store the grid
            var vertices = new GeometryVertex[(countTorus + 1) * (countTube + 1)];
            var indices = new int[countTorus * countTube * 6];

            var xAxle = axis;
            Vector3 zAxle;
            {
                // trick to calculate the Z axle value;
                var temp = Vector3.Up;
                // A vector perpendicular to the axis, taken from Up × axis. When the axis is
                // parallel to Up this product is zero, so Right is used instead.
                zAxle = temp.Cross(axis);
                if (zAxle.IsZero)
                {
                    zAxle = Vector3.Right;
                }
            }
            // Completes the frame. The ring lies in the zAxle and yAxle plane, and the tube's
            // vertical part runs along the axis.
            var yAxle = xAxle.Cross(zAxle);

            // Tubes around the axis ( radian angle)
            for (int torus = 0; torus <= countTorus; torus++)
            {
                float torusMainAngle = torus * TWO_PI / countTorus; // [0, 2*PI]

                float cosMain = (float)Math.Cos(torusMainAngle);
                float sinMain = (float)Math.Sin(torusMainAngle);
                // Points around the tube
                for (int tube = 0; tube <= countTube; tube++)
                {
                    float tubeAngle = tube * TWO_PI / countTube; // [0, 2*PI]
                    var idx = torus * (countTube + 1) + tube;

                    float cosTube = (float)Math.Cos(tubeAngle);
                    float sinTube = (float)Math.Sin(tubeAngle);

                    // The point on the main ring is torusRadius out at torusMainAngle, and the
                    // tube adds cosTube × tubeRadius further outward. For example, R = 2, r = 0.5,
                    // both angles 0 gives px = 2.5, py = 0, pz = 0.
                    var px = cosMain * torusRadius + cosMain * cosTube * tubeRadius;
                    var py = sinTube * tubeRadius;
                    var pz = sinMain * torusRadius + sinMain * cosTube * tubeRadius;

                    // Set the position and other attributes of the vertex
                    vertices[idx].Position = center + px * zAxle + py * xAxle + pz * yAxle;
                    // Normal = the outward direction at the ring point × cosTube + the axis ×
                    // sinTube. This is the point's offset from the tube centre divided by
                    // tubeRadius.
                    vertices[idx].Normal = cosMain * cosTube * zAxle + sinTube * xAxle + sinMain * cosTube * yAxle;
                    vertices[idx].Color = color;
                }
            }

            // Connect the vertices into  triangles
            for (int torus = 0; torus < countTorus; ++torus)
            {
                for (int tube = 0; tube < countTube; tube++)
                {
                    // Two triangles per cell, the same pattern as the sphere. The duplicated last
                    // row and column mean no modulo is needed.
                    indices[(torus * countTube + tube) * 6] = torus * (countTube + 1) + tube;
                    indices[(torus * countTube + tube) * 6 + 1] = ((torus + 1) * (countTube + 1)) + tube;
                    indices[(torus * countTube + tube) * 6 + 2] = ((torus + 1) * (countTube + 1)) + (tube + 1);
                    indices[(torus * countTube + tube) * 6 + 3] = ((torus + 1) * (countTube + 1)) + (tube + 1);
                    indices[(torus * countTube + tube) * 6 + 4] = (torus * (countTube + 1)) + (tube + 1);
                    indices[(torus * countTube + tube) * 6 + 5] = torus * (countTube + 1) + tube;
                }
            }

            return CreateTrianglePart(meshComponent, vertices, indices, material);
        }

        /// <summary>
        /// Creates an arc.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="center">Arc center.</param>
        /// <param name="axis">Arc rotation axis.</param>
        /// <param name="arcAngle">Arc angle in degrees.</param>
        /// <param name="torusRadius">Arc radius.</param>
        /// <param name="tubeRadius">Tube radius.</param>
        /// <param name="color">Arc color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <param name="torusSegments">Number of segments to create torus with.</param>
        /// <param name="tubeSegments">Number of segments to create tube with.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateArc(this MeshComponent meshComponent, Vector3 center, Vector3 axis, float arcAngle, float torusRadius, float tubeRadius, Color32 color, Material material = null, int torusSegments = 64, int tubeSegments = 32)
        {
            if (torusSegments < 3)
            {
                torusSegments = 3;
            }

            if (tubeSegments < 3)
            {
                tubeSegments = 3;
            }

            if (axis.IsZero)
            {
                axis = Vector3.Up;
            }
            else
            {
                axis.Normalize();
            }

            var countTorus = torusSegments;
            var countTube = tubeSegments;

            // The caller passes degrees; everything below works in radians.
            arcAngle = Angle.FromDegrees(arcAngle).Radians;

            // Create the arrays and store the grid
            var vertices = new GeometryVertex[(countTorus + 1) * (countTube + 1)];
            var indices = new int[countTorus * countTube * 6];

            var xAxle = axis;
            {
                // trick to calculate the Z axle value;
                var temp = Vector3.Up;
                var zAxle = temp.Cross(axis);
                if (zAxle.IsZero)
                {
                    zAxle = Vector3.Right;
                }

                var yAxle = xAxle.Cross(zAxle);

                // Tubes around the axis (circular angle)
                for (int torus = 0; torus <= countTorus; torus++)
                {
                    // Tube rings are spread evenly from 0 to arcAngle. Unless the angle is a full
                    // turn, the ends stay open.
                    float torusMainAngle = torus * arcAngle / countTorus; // [0, arcAngle]

                    float cosMain = (float)Math.Cos(torusMainAngle);
                    float sinMain = (float)Math.Sin(torusMainAngle);
                    // Points around the tube
                    for (int tube = 0; tube <= countTube; tube++)
                    {
                        float tubeAngle = tube * TWO_PI / countTube; // [0, 2*PI]
                        var idx = torus * (countTube + 1) + tube;

                        float cosTube = (float)Math.Cos(tubeAngle);
                        float sinTube = (float)Math.Sin(tubeAngle);

                        var px = cosMain * torusRadius + cosMain * cosTube * tubeRadius;
                        var py = sinTube * tubeRadius;
                        var pz = sinMain * torusRadius + sinMain * cosTube * tubeRadius;

                        // Set the position and other attributes of the vertex
                        vertices[idx].Position = center + px * zAxle + py * xAxle + pz * yAxle;
                        vertices[idx].Normal = cosMain * cosTube * zAxle + sinTube * xAxle + sinMain * cosTube * yAxle;
                        vertices[idx].Color = color;
                    }
                }

                // Connect the vertices into  triangles
                for (int torus = 0; torus < countTorus; ++torus)
                {
                    for (int tube = 0; tube < countTube; tube++)
                    {
                        indices[(torus * countTube + tube) * 6] = torus * (countTube + 1) + tube;
                        indices[(torus * countTube + tube) * 6 + 1] = ((torus + 1) * (countTube + 1)) + tube;
                        indices[(torus * countTube + tube) * 6 + 2] = ((torus + 1) * (countTube + 1)) + (tube + 1);
                        indices[(torus * countTube + tube) * 6 + 3] = ((torus + 1) * (countTube + 1)) + (tube + 1);
                        indices[(torus * countTube + tube) * 6 + 4] = (torus * (countTube + 1)) + (tube + 1);
                        indices[(torus * countTube + tube) * 6 + 5] = torus * (countTube + 1) + tube;
                    }
                }

                return CreateTrianglePart(meshComponent, vertices, indices, material);
            }
        }

        /// <summary>
        /// Creates an arrow.
        /// </summary>
        /// <param name="mesh">MeshComponent to create geometry for.</param>
        /// <param name="start">Arrow axis start point.</param>
        /// <param name="end">Arrow axis end point.</param>
        /// <param name="color">Arrow color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <param name="coneLength">Arrow cone length (in normalized coordinate space).</param>
        /// <param name="coneRadius">Arrow cone radius.</param>
        public static void CreateArrow(this MeshComponent mesh, Vector3 start, Vector3 end, Color32 color, Material material = null, float coneLength = 0.15f, float coneRadius = 0.05f)
        {
            // Adds two parts to the mesh: the full-length shaft line and a cone over the last part
            // of it. Neither part is returned.
            CreateLine(mesh, start, end, color, material);
            // The cone starts at fraction 1 - coneLength along the shaft. For example, coneLength
            // 0.15 starts it at 85% of the length. coneRadius is in world units, and the end
            // radius of 0 gives a point with only the base capped.
            CreateCone(mesh, start + (end - start) * (1 - coneLength), end, coneRadius, 0, true, color, material);
        }

        /// <summary>
        /// Creates a pie from a segment.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="segment">Line segment to create pie from.</param>
        /// <param name="rotationAxis">Rotation axis.</param>
        /// <param name="startAngle">Pie start angle.</param>
        /// <param name="endAngle">Pie end angle.</param>
        /// <param name="color">Pie color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <param name="segmentDensity">Detalization of the pie. Specifies the number of segments each TWO PI radians are split into to create the mesh with.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreatePie(this MeshComponent meshComponent, Line3 segment, Vector3 rotationAxis, Angle startAngle, Angle endAngle, Color32 color, Material material = null, float segmentDensity = 32)
        {
            // Number of slices = density × the fraction of a full turn covered, truncated. For
            // example, a density of 32 over a quarter turn gives 8.
            int segments = (int)(segmentDensity * (endAngle - startAngle) / (2.0f * Angle.Pi));

            // Pie full data
            var vertices = new GeometryVertex[segments * 3];

            // Split to 'segments'
            var angleStep = (endAngle - startAngle) / ((float)segments);
            for (int i = 0; i < segments; i++)
            {
                var angleStart = startAngle + ((float)i * angleStep);
                var angleEnd = startAngle + ((float)(i + 1) * angleStep);

                // Each slice is a fan triangle from segment.Start to segment.End rotated to the
                // slice's two bounding angles. The rotation is about an axis through the origin.
                Vector3[] points =
                {
                    segment.Start,
                    Quaternion.FromAngleAxis(angleStart, rotationAxis) * segment.End,
                    Quaternion.FromAngleAxis(angleEnd, rotationAxis) * segment.End,
                };

                Vector3 normal;
                {
                    // The face normal is the normalised cross product of the two edges that start
                    // at the fan centre.
                    var line0 = points[1] - points[0];
                    var line1 = points[2] - points[0];
                    var cross = line0.Cross(line1);
                    normal = cross.GetNormalized();
                }

                for (int j = 0; j < 3; j++)
                {
                    var index = (i * 3) + j;
                    vertices[index].Position = points[j];
                    vertices[index].Normal = normal;
                    vertices[index].Color = color;
                }
            }

            var verticesCount = vertices.Length;

            // Create
            MeshPart<GeometryVertex> part = null;
            if (material == null)
            {
                using (Material defaultMaterial = Material.CreateDefault(DefaultMaterialType.Color))
                {
                    // An unindexed triangle list, so the index count is 0.
                    part = meshComponent.AddPart<GeometryVertex>(PrimitiveType.TriangleList, verticesCount, 0, defaultMaterial);
                }
            }
            else
            {
                part = meshComponent.AddPart<GeometryVertex>(PrimitiveType.TriangleList, verticesCount, 0, material);
            }

            // Setup vertices and indices
            part.SetVertices(vertices);
            // Three vertices per triangle give one slice per primitive.
            part.PrimitiveCount = (verticesCount / 3);

            // Update mesh
            meshComponent.UpdateBoundingBox();
            return part;
        }

        /// <summary>
        /// Creates a line from points.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="start">Line start point.</param>
        /// <param name="end">Line end point.</param>
        /// <param name="color">Line color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateLine(this MeshComponent meshComponent, Vector3 start, Vector3 end, Color32 color, Material material = null)
        {
            // Single-colour overload: uses the same colour at both ends.
            return CreateLine(meshComponent, start, end, color, color, material);
        }

        /// <summary>
        /// Creates a line from points.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="start">Line start point.</param>
        /// <param name="end">Line end point.</param>
        /// <param name="startColor">Line start color.</param>
        /// <param name="endColor">Line end color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateLine(this MeshComponent meshComponent, Vector3 start, Vector3 end, Color32 startColor, Color32 endColor, Material material = null)
        {
            // A line is the two-point case of a connected polyline.
            return CreateLines(meshComponent, new[] { start, end }, new[] { startColor, endColor }, material);
        }

        /// <summary>
        /// Creates a lines from points. The first point is used to transform line origin. 
        /// Positions of the rest of the points are relative to the origin.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="points">Points to make lines from.</param>
        /// <param name="color">Lines color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateLines(this MeshComponent meshComponent, Vector3[] points, Color32 color, Material material = null)
        {
            // Repeats the colour once per point, so the per-point overload's colour array matches
            // the points array in length.
            return CreateLines(meshComponent, points, Enumerable.Repeat(color, points.Length).ToArray(), material);
        }

        /// <summary>
        /// Creates a lines from points. The first point is used to transform line origin. 
        /// Positions of the rest of the points are relative to the origin.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="points">Points to make lines from.</param>
        /// <param name="colors">Colors of the points.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateLines(this MeshComponent meshComponent, Vector3[] points, Color32[] colors, Material material = null)
        {
            // A connected polyline needs at least one segment.
            if (points.Length < 2)
            {
                throw new GraphicsException("Insufficient points count for lines creation: '2' are required at minimum.");
            }

            var verticesLength = points.Length;

            GeometryVertex[] vertices = new GeometryVertex[verticesLength];
            // Consecutive points are joined into a strip: n points give n - 1 segments and 2(n -
            // 1) indices. For example, 4 points give 6 indices.
            int[] indices = new int[(verticesLength - 1) * 2];

            for (int i = 0; i < verticesLength; i++)
            {
                vertices[i].Position = points[i];
                // colors is read at every point index, so it must be at least as long as points.
                vertices[i].Color = colors[i];
                // Lines have no surface, so the normal is set to Up only to give the attribute a
                // value.
                vertices[i].Normal = Vector3.Up;
            }

            for (int i = 0; i < verticesLength - 1; i++)
            {
                // Segment i joins point i to point i + 1, so inner points are shared by two
                // segments.
                indices[i * 2] = i;
                indices[i * 2 + 1] = i + 1;
            }

            return CreateLinePart(meshComponent, vertices, indices, material);
        }

        /// <summary>
        /// Creates a stream of lines from points. Pairs of points are transleted by <see cref="Vector3.Zero"/> point before rendering. This is how the mode differs
        /// from <see cref="CreateLines(MeshComponent, Vector3[], Color32, Material)"/>.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="points">Points to make lines from.</param>
        /// <param name="color">Lines color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateLinesList(this MeshComponent meshComponent, Vector3[] points, Color32 color, Material material = null)
        {
            // Repeats the colour once per point, so the per-point overload's colour array matches
            // the points array in length.
            return CreateLinesList(meshComponent, points, Enumerable.Repeat(color, points.Length).ToArray(), material);
        }

        /// <summary>
        /// Creates a stream of lines from points. Pairs of points are transleted by <see cref="Vector3.Zero"/> point before rendering. This is how the mode differs
        /// from <see cref="CreateLines(MeshComponent, Vector3[], Color32[], Material)"/>.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="points">Points to make lines from.</param>
        /// <param name="colors">Colors of the points.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateLinesList(this MeshComponent meshComponent, Vector3[] points, Color32[] colors, Material material = null)
        {
            if (points.Length < 2)
            {
                throw new GraphicsException("Insufficient points count for lines creation: '2' are required at minimum.");
            }

            // Each line uses its own two points, so an odd count would leave one unpaired.
            if (points.Length % 2 != 0)
            {
                throw new GraphicsException("Invalid points count for lines list creation: must be even.");
            }

            var verticesLength = points.Length;

            GeometryVertex[] vertices = new GeometryVertex[verticesLength];

            for (int i = 0; i < verticesLength; i++)
            {
                vertices[i].Position = points[i];
                vertices[i].Color = colors[i];
                vertices[i].Normal = Vector3.Up;
            }

            // A null index array makes CreatePart build an unindexed line list, taking points two
            // at a time.
            return CreateLinePart(meshComponent, vertices, null, material);
        }

        /// <summary>
        /// Creates a convex filled polygon as a fan of triangles.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="points">Polygon points.</param>
        /// <param name="color">Polygon color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateConvexFan(this MeshComponent meshComponent, Vector3[] points, Color32 color, Material material = null)
        {
            // A fan needs at least one triangle.
            if (points.Length < 3)
            {
                throw new GraphicsException("Insufficient points count for polygon creation: '3' are required at minimum.");
            }

            var verticesLength = points.Length;

            // With more than four points, the centroid is added as an extra last vertex and used
            // as the hub. With three or four points, the last input point is the hub.
            var roundPolygon = points.Length > 4;
            if (roundPolygon)
            {
                verticesLength++;
            }

            GeometryVertex[] vertices = new GeometryVertex[verticesLength];
            // A fan over n vertices has n - 2 triangles; with the centroid hub it closes back to
            // the first point. For example, 5 points plus the centroid give 6 vertices and 5
            // triangles: (5,0,1), (5,1,2), (5,2,3), (5,3,4) and (5,4,0).
            var triangleCount = roundPolygon ? points.Length : verticesLength - 2;
            int[] indices = new int[triangleCount * 3];

            // All vertices share the normal of the plane through the first three points. The
            // polygon is assumed to be flat.
            var normal = Plane.FromPoints(points[0], points[1], points[2]).Normal;
            var centerPos = Vector3.Zero;

            for (int i = 0; i < points.Length; ++i)
            {
                vertices[i].Position = points[i];
                vertices[i].Color = color;
                vertices[i].Normal = normal;

                if (roundPolygon)
                {
                    centerPos += points[i];
                }
            }

            if (roundPolygon)
            {
                // Centroid = the average of the input points, stored at the last vertex slot,
                // which is the fan hub.
                centerPos /= points.Length;

                vertices[verticesLength - 1].Position = centerPos;
                vertices[verticesLength - 1].Color = color;
                vertices[verticesLength - 1].Normal = normal;
            }

            for (int i = 0; i < triangleCount; i++)
            {
                // For polygon created from multiple triangles, we need to rotate
                // clockwise the second and the third vertex of triangles created from polygon.
                indices[i * 3] = verticesLength - 1;
                // Every triangle starts at the hub (the last vertex) and spans one edge of
                // consecutive vertices.
                indices[i * 3 + 1] = i;
                indices[i * 3 + 2] = (i + 1) % points.Length;
            }

            return CreateTrianglePart(meshComponent, vertices, indices, material);
        }

        #region Implementation

        /// <summary>
        /// Maps a local vector into the cone basis. xBasis, yBasis and zBasis are the rows of the
        /// matrix built in CreateCone, so dotting with each gives one world component.
        /// </summary>
        private static Vector3 Transform(Vector3 source, Vector3 xBasis, Vector3 yBasis, Vector3 zBasis)
        {
            var px = source.Dot(xBasis);
            var py = source.Dot(yBasis);
            var pz = source.Dot(zBasis);
            return new Vector3(px, py, pz);
        }

        /// <summary>
        /// Each read returns a new function with its own counter. It picks a new random colour on
        /// call 0, 3, 6 and so on, so three consecutive vertices share a colour. This matches whole
        /// triangles only when vertices are coloured in order, three per triangle, as in
        /// CreateTrianglesList.
        /// </summary>
        public static Func<Vector3, Color32> RandomTriangleColorFunction
        {
            get
            {
                var counter = 0;
                Color32 color = Color32.Black;
                return v =>
                {
                    if (counter % 3 == 0)
                    {
                        color = GetRandomColor().ToColor32();
                    }
                    counter++;
                    return color;
                };
            }
        }

        /// <summary>
        /// Creates an empty part made of a single degenerate triangle.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateEmpty(this MeshComponent meshComponent)
        {
            // Three identical points give a zero-area triangle, so the part exists but covers
            // nothing. Its zero cross product falls back to an Up normal.
            return CreateTrianglesList(meshComponent, new[] { Vector3.Zero, Vector3.Zero, Vector3.Zero }, Color32.Magenta, null);
        }

        /// <summary>
        /// Creates a stream of triangles.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="points">Points to make triangles from.</param>
        /// <param name="colorFunction">Function that describes the colors of the points.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateTrianglesList(this MeshComponent meshComponent, Vector3[] points, Func<Vector3, Color32> colorFunction, Material material = null)
        {
            // At least one whole triangle is needed, and the count must be a multiple of three,
            // because points are read in groups of three.
            if (points.Length < 3)
            {
                throw new GraphicsException("Insufficient points count for triangles creation: '3' are required at minimum.");
            }

            if (points.Length % 3 != 0)
            {
                throw new GraphicsException("Invalid points count for triangles list creation: must be multiple of 3.");
            }

            var verticesLength = points.Length;

            GeometryVertex[] vertices = new GeometryVertex[verticesLength];

            for (int index = 0; index < points.Length; index += 3)
            {
                Vector3 normal;
                {
                    // The flat normal for each triangle is the normalised cross product of its two
                    // edges from the first point. A zero cross product (degenerate or collinear
                    // points) falls back to Up instead of normalising a zero vector.
                    var line0 = points[index + 1] - points[index];
                    var line1 = points[index + 2] - points[index];
                    var cross = line0.Cross(line1);
                    if (cross.IsZero)
                    {
                        cross = Vector3.Up;
                    }
                    else
                    {
                        cross.Normalize();
                    }
                    normal = cross;
                }

                for (int i = index; i < index + 3; i++)
                {
                    vertices[i].Position = points[i];
                    vertices[i].Normal = normal;
                    // The colour function is called once per vertex, in storage order, and
                    // receives that vertex's position.
                    vertices[i].Color = colorFunction(points[i]);
                }
            }

            // A null index array gives an unindexed triangle list, three vertices per primitive.
            return CreateTrianglePart(meshComponent, vertices, null, material);
        }

        /// <summary>
        /// Creates a stream of triangles.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="points">Points to make triangles from.</param>
        /// <param name="color">Points color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateTrianglesList(this MeshComponent meshComponent, Vector3[] points, Color32 color, Material material = null)
        {
            // Wraps the constant colour in a function so both overloads share one path.
            return CreateTrianglesList(meshComponent, points, v => color, material);
        }

        /// <summary>
        /// Shared by all random-colour calls in this class.
        /// </summary>
        private static Random random = new Random();

        public static Color GetRandomColor()
        {
            // The hue is fully random, saturation is kept between 0.75 and 1, and value is fixed
            // at 0.7. This gives strong colours of even brightness that stay distinct.
            var hsv = new HsvColor((float)random.NextDouble(), 0.75f + (float)random.NextDouble() * 0.25f, 0.7f);
            return hsv.ToRgb();
        }

        /// <summary>
        /// Creates the mesh from another mesh.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="other">Mesh to extract triangles from.</param>
        /// <param name="color">Created mesh color.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateMesh(this MeshComponent meshComponent, MeshComponent other, Color32 color, Material material = null)
        {
            // Copies the other mesh's triangles into an unindexed list. The same count rules
            // apply: at least 3 points and a multiple of 3, or CreateTrianglesList throws.
            return CreateTrianglesList(meshComponent, other.GetAllTriangles(), color, material);
        }

        /// <summary>
        /// Creates a lines geometry part.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="vertices">Lines vertices.</param>
        /// <param name="indices">Lines indices. If <b>null</b> then indexation mode is not used.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateLinePart(this MeshComponent meshComponent, GeometryVertex[] vertices, int[] indices, Material material)
        {
            // Line parts take two vertices per primitive. With null indices they form an unindexed
            // list.
            return CreatePart(meshComponent, true, vertices, indices, material);
        }

        /// <summary>
        /// Creates a triangle geometry part.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="vertices">Triangles vertices.</param>
        /// <param name="indices">Triangles indices. If <b>null</b> then indexation mode is not used.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<GeometryVertex> CreateTrianglePart(this MeshComponent meshComponent, GeometryVertex[] vertices, int[] indices, Material material)
        {
            // Triangle parts take three vertices per primitive. With null indices they form an
            // unindexed list.
            return CreatePart(meshComponent, false, vertices, indices, material);
        }
        #endregion Implementation

        #region CreatePart

        /// <summary>
        /// Creates part.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="lines"><b>true</b> if geometry is created from lines, otherwise - <b>false</b> to be created from triangles.</param>
        /// <param name="vertices">Part vertices.</param>
        /// <param name="indices">Part indices. If <b>null</b> then indexation mode is not used.</param>
        /// <param name="material">Material to be used with created geometry.
        /// If <b>null</b> then the default <see cref="Material"/> with <see cref="DefaultMaterialType.Color"/> type is created and assigned.</param>
        /// <returns>Created geometry part.</returns>
        private static MeshPart<GeometryVertex> CreatePart(this MeshComponent meshComponent, bool lines, GeometryVertex[] vertices, int[] indices, Material material)
        {
            var verticesLength = vertices.Length;
            // A null index array means unindexed drawing and 0 indices reserved.
            var indicesLength = indices == null ? 0 : indices.Length;

            // The primitive type depends on two choices: lines or triangles, and indexed or not.
            var primitiveType = indices == null
                ? (lines ? PrimitiveType.LineList : PrimitiveType.TriangleList)
                : (lines ? PrimitiveType.IndexedLineList : PrimitiveType.IndexedTriangleList);
            var verticesPerPrimitive = lines ? 2 : 3;

            // Create the part
            MeshPart<GeometryVertex> part = null;
            if (material == null)
            {
                // The default material is disposed as soon as AddPart returns, so nothing below
                // touches it again.
                using (Material defaultMaterial = Material.CreateDefault(DefaultMaterialType.Color))
                {
                    part = meshComponent.AddPart<GeometryVertex>(primitiveType, verticesLength, indicesLength, defaultMaterial);
                }
            }
            else
            {
                part = meshComponent.AddPart<GeometryVertex>(primitiveType, verticesLength, indicesLength, material);
            }

            // Setup vertices and indices
            part.SetVertices(vertices);
            if (indices != null)
            {
                part.SetIndices(indices, MeshIndexOptions.Translate);
                // Indexed parts count primitives from indices, unindexed parts from vertices. For
                // example, 24 line indices give 12 lines, and 9 triangle vertices give 3
                // triangles.
                part.PrimitiveCount = indicesLength / verticesPerPrimitive;
            }
            else
            {
                part.PrimitiveCount = verticesLength / verticesPerPrimitive;
            }

            // Update mesh
            meshComponent.UpdateBoundingBox();
            return part;
        }
        #endregion CreatePart

        /// <summary>
        /// Creates a fullscreen quad.
        /// </summary>
        /// <param name="meshComponent">MeshComponent component to create geometry for.</param>
        /// <param name="material">Material to be used with created geometry.</param>
        /// <param name="depth">Z coordinate that will be used to draw the quad with.</param>
        /// <returns>Created geometry part.</returns>
        public static MeshPart<SimpleVertex> CreateFullscreenQuad(this MeshComponent meshComponent, Material material, float depth = 1.0f)
        {
            // Positions are the corners of the -1..1 square in X and Y, so the quad covers the
            // whole view when drawn without a transform. depth sets the Z value for every vertex.
            var vertices = new SimpleVertex[6]
            {
                new SimpleVertex { Position = new Vector3(-1, -1, depth) },
                new SimpleVertex { Position = new Vector3(-1, 1, depth) },
                new SimpleVertex { Position = new Vector3(1, 1, depth) },
                new SimpleVertex { Position = new Vector3(-1, -1, depth) },
                new SimpleVertex { Position = new Vector3(1, 1, depth) },
                new SimpleVertex { Position = new Vector3(1, -1, depth) },
            };

            // Two unindexed triangles, six vertices, with no index buffer. The material is
            // required here: unlike the other methods, there is no default for null.
            var part = meshComponent.AddPart<SimpleVertex>(PrimitiveType.TriangleList, 6, 0, material);

            part.SetVertices(vertices);
            part.PrimitiveCount = 2;

            // Update mesh
            meshComponent.UpdateBoundingBox();
            return part;
        }
    }
}
