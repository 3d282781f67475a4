/*
 * Builds a translucent heat map over the first other mesh component on the same game object. For
 * each vertex it asks the world's visibility manager how many draw-call nodes, polygons or objects
 * are visible from a point ProfileHeight above that vertex in world space. The count is scaled by
 * the chosen mode and colored from green through yellow to red. UpdateProfile sets profileMin,
 * profileMax and profileTotal before it calls GetColor, which reads them. Creation, the Refresh
 * verb and any changed property re-run the whole build.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixtarex.Util;

namespace Ixtarex.Engine
{
    [Component("Graphics/Visibility/Floor",false)]
    public class VisibleSetFloor : MeshComponent
    {
        /// <summary>
        /// Starts with an empty placeholder part, so the component has geometry before a target
        /// mesh is found. The defaults are an eye height of 1.8 and a fixed range of 300 to 900.
        /// </summary>
        public VisibleSetFloor()
        {
            profileElement = VisibilityProfileElementType.Object;

            part = AddPart<Vertex>(PrimitiveType.TriangleList, 1, 0, null);
            part.PrimitiveCount = 0;
            profileHeight = 1.8f;
            profileRange.Min = 300;
            profileRange.Max = 900;
        }

        /// <summary>
        /// Does nothing when there is no other mesh or no visibility manager.
        /// </summary>
        private void UpdateProfile()
        {
            targetMesh = GameObject.Components.OfType<MeshComponent>().FirstOrDefault(c => c != this);

            if (targetMesh == null || World.GetVisibilityManager() == null)
            {
                return;
            }

            // Picks the query and the scene total together, so that Efficiency mode compares
            // counts of the same kind.
            Func<Vector3, int> GetVisibleCountFrom;

            if (profileElement == VisibilityProfileElementType.DrawCall)
            {
                profileTotal = World.GetVisibilityManager().GetTotalNodesCount();
                GetVisibleCountFrom = v => World.GetVisibilityManager().GetVisibleNodesCountFrom(v);
            }
            else if (profileElement == VisibilityProfileElementType.Polygon)
            {
                profileTotal = World.GetVisibilityManager().GetTotalPolygonsCount();
                GetVisibleCountFrom = v => World.GetVisibilityManager().GetVisiblePolygonsCountFrom(v);
            }
            else
            {
                profileTotal = World.GetVisibilityManager().GetTotalObjectsCount();
                GetVisibleCountFrom = v => World.GetVisibilityManager().GetVisibleObjectsCountFrom(v);
            }

            Vector3[] triangles = targetMesh.GetAllTriangles();
            // The copy keeps object-space positions, but each visibility query needs the matching
            // world point.
            Vector3[] worldTriangles = triangles.Select(v => targetMesh.GameObject.ObjectToWorld(v)).ToArray();
            
            // An empty target leaves the previous parts and colors in place.
            if (triangles.Length > 0)
            {
                ClearParts();

                Vertex[] vertices = new Vertex[triangles.Length];

                using (Material material = Material.CreateDefault(DefaultMaterialType.ColorBlend))
                {
                    part = AddPart<Vertex>(PrimitiveType.TriangleList, triangles.Length, 0, material);
                }
                // Results are cached by object-space position, so a corner shared by several
                // triangles is queried once. The world point of its first occurrence is used.
                var counts = new Dictionary<Vector3, int>();

                int[] vertexCounts = new int[vertices.Length];
                int minPos = int.MaxValue;
                int maxPos = int.MinValue;

                for (int i = 0; i < vertexCounts.Length; i++)
                {
                    if (!counts.TryGetValue(triangles[i], out int count))
                    {
                        count = GetVisibleCountFrom(worldTriangles[i] + Vector3.Up * profileHeight);
                        counts[triangles[i]] = count;

                        // Min and max are only updated on a cache miss. A repeated position has
                        // the same count, so this is enough.
                        if (count < minPos)
                        {
                            minPos = count;
                        }
                        if (count > maxPos)
                        {
                            maxPos = count;
                        }
                    }
                    vertexCounts[i] = count;
                }

                profileMin = minPos;
                profileMax = maxPos;

                for (int i = 0; i < vertices.Length; ++i)
                {
                    vertices[i].Position = triangles[i];
                    Color32 color = GetColor(vertexCounts[i]);
                    // Alpha 128 makes the overlay half transparent over the target mesh.
                    color.A = 128;

                    vertices[i].Color = color;
                }

                part.SetVertices(vertices);
                // The vertices form a triangle list, so every three vertices make one primitive.
                part.PrimitiveCount = vertices.Length / 3;
                UpdateBoundingBox();
            }
        }

        /// <summary>
        /// Maps a count to a fraction of the active range. For example, with the fixed range 300 to
        /// 900, a count of 600 gives (600 - 300) / (900 - 300) = 0.5. Results outside 0 to 1 are
        /// clamped later.
        /// </summary>
        float MapColor(int count)
        {
            float minPos, maxPos;
            // Normalized uses the floor's own spread, Efficiency uses 0 to the scene total, and any
            // other mode uses the fixed profileRange.
            if (profileMode == VisibilityProfileMode.Normalized)
            {
                minPos = profileMin;
                maxPos = profileMax;
            }
            else if (profileMode == VisibilityProfileMode.Efficiency)
            {
                minPos = 0;
                maxPos = profileTotal;

            }
            else
            {
                minPos = profileRange.Min;
                maxPos = profileRange.Max;
            }

            return (count - minPos) / (maxPos - minPos);
        }

        Color32 GetColor(int count)
        {
            return GetRawColor(MapColor(count));            
        }
        /// <summary>
        /// The square root spreads out the low end. Example: 0.5 becomes about 0.707, which is past
        /// the midpoint, so it mixes yellow toward red at (0.707 - 0.5) / 0.5 ≈ 0.41.
        /// </summary>
        Color32 GetRawColor(float f)
        {
            f = GameMath.Clamp01(f);
            f = GameMath.Pow(f, 0.5f);
            if (f < 0.5f)
            {
                return Color.Mix(Color.Green, Color.Yellow, f / 0.5f);
            }
            return Color.Mix(Color.Yellow, Color.Red, (f - 0.5f) / 0.5f);
        }

        protected override void OnCreate()
        {
            // The target is looked up here and again inside UpdateProfile.
            targetMesh = GameObject.Components.OfType<MeshComponent>().FirstOrDefault(c => c != this);
            UpdateProfile();
            
            base.OnCreate();
        }

        /// <summary>
        /// Lets the heat map be rebuilt on demand, for example after the scene changes.
        /// </summary>
        [Verb]
        void Refresh()
        {
            UpdateProfile();
        }

        public VisibilityProfileElementType ProfileElement
        {
            get { return profileElement; }
            set
            {
                // Each setter runs a full rebuild only when the value actually changes. This
                // includes ProfileMode, even though a mode change only alters the colors.
                if (profileElement != value)
                {
                    profileElement = value;
                    UpdateProfile();
                }
            }
        }

        public VisibilityProfileMode ProfileMode
        {
            get { return profileMode; }
            set 
            {
                if (profileMode != value)
                {
                    profileMode = value;
                    UpdateProfile();
                }
            }
        }
        
        public float ProfileHeight
        {
            get { return profileHeight; }
            set 
            {
                if (profileHeight != value)
                {
                    profileHeight = value;
                    UpdateProfile();
                }
            }
            
        }

        public Range<int> ProfileRange
        {
            get { return profileRange; }
            set 
            {
                if (!profileRange.Equals(value))
                {
                    profileRange = value;
                    UpdateProfile();
                }
            }
        }

        float profileHeight;
        Range<int> profileRange;

        /// <summary>
        /// These are written by UpdateProfile and read by MapColor during the same rebuild.
        /// </summary>
        int profileTotal;
        int profileMin, profileMax;

        VisibilityProfileElementType profileElement;
        VisibilityProfileMode profileMode;

        MeshComponent targetMesh;
        MeshPart<Vertex> part;

        /// <summary>
        /// The vertex layout has only a position and a color.
        /// </summary>
        struct Vertex
        {
            [VertexPosition]
            public Vector3 Position;
            [VertexColor(0)]
            public Color32 Color;
        }
    }
}
