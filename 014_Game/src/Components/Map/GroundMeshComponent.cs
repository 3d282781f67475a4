/*
 * Draws a canvas's tiles as a flat coloured mesh that the canvas rebuilds after its tiles change.
 * Build reads the canvas's cached tiles, keeps one vertex array and one mesh part while the tile
 * count stays the same, rewrites every vertex each call and hands them to that part.
 */
using System.Linq;
using Game.Data.Misc;
using Ixtarex.Engine;

namespace Game.Components.Map
{
    /// <summary>
    /// Draws a ground canvas as one flat quad per tile, in the colour of the tile's top ground.
    /// </summary>
    public class GroundMeshComponent : MeshComponent
    {
        public struct Vertex
        {
            [VertexPosition]
            public Vector3 Position;
            [VertexColor]
            public Color32 Color;
        }

        /// <summary>
        /// Just above the ground plane, below the grid lines.
        /// </summary>
        const float HEIGHT = 0.0001f;

        private BasicMaterial _material;
        private Vertex[] _vertices;

        protected override void OnCreate()
        {
            _material = new BasicMaterial(MaterialStates.Alpha)
            {
                CancelExposure = true
            };
            base.OnCreate();
        }

        protected override void OnDestroy()
        {
            _material?.Dispose();
            base.OnDestroy();
        }

        /// <summary>
        /// Two triangles a tile; the part is made anew only when the tile count changes.
        /// </summary>
        internal void Build(GroundComponent.Canvas canvas)
        {
            var tiles = canvas.CachedTiles;
            int vertexCount = tiles.Length * 6;
            // A canvas with no tiles leaves the mesh as it was.
            if (vertexCount == 0)
                return;
            if (_vertices == null || _vertices.Length != vertexCount)
            {
                // Clearing first keeps the part made here as the only one, which the end of Build
                // fills.
                ClearParts();
                var part = AddPart<Vertex>(PrimitiveType.TriangleList, vertexCount, 0, _material);
                part.PrimitiveCount = tiles.Length * 2;
                _vertices = new Vertex[vertexCount];
            }

            // v moves six vertices a tile, so tile 3 fills vertices 18 to 23.
            for (int i = 0, v = 0; i < tiles.Length; i++)
            {
                canvas.ToCoords(i, out int x, out int z);
                // ToPosition gives the tile's upper corner, so the quad reaches back one SCALING
                // from it in X and Z.
                var corner = MapComponent.Pos2Vec(canvas.ToPosition(x, z));
                float size = MapComponent.SCALING;
                // A tile with no top ground or tint is drawn white.
                var color = tiles[i].TopLayer?.ColourTint?.Colour ?? Color32.White;

                var p00 = new Vector3(corner.X - size, HEIGHT, corner.Z - size);
                var p10 = new Vector3(corner.X, HEIGHT, corner.Z - size);
                var p01 = new Vector3(corner.X - size, HEIGHT, corner.Z);
                var p11 = new Vector3(corner.X, HEIGHT, corner.Z);
                // Two triangles sharing the diagonal from p00 to p11 cover the square.
                foreach (var p in new[] { p00, p01, p11, p00, p11, p10 })
                {
                    _vertices[v].Position = p;
                    _vertices[v].Color = color;
                    v++;
                }
            }

            Parts.ElementAt(0).SetVertices(_vertices);
            UpdateBoundingBox();
        }
    }
}
