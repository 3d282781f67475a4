/*
 * Builds a sprite as a 3×3 grid of cells instead of one quad. DoUpdateQuad makes 18 triangles from
 * HorizontalScaledBounds, VerticalScaledBounds and Scale. The border cells take their width from
 * the bound fractions times Size divided by Scale. Scale is copied from the object's local scale
 * before each render. Setting any of these only calls SetQuadDirty, so the inherited UpdateQuad
 * rebuilds the mesh lazily inside base.OnBeforeRender. ShowSlices and HideSlices add or drop an
 * extra line-list part drawn from the same vertices. The generated fast-access members read and
 * write this class's fields by token and pass any other level down to SpriteComponent.
 */
using glitch.scene;
using glitch.scene.matmnt;
using Ixtarex.Aspects;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ixtarex.Engine
{
    [KeepInHeadlessMode(false)]
    [Obsolete]
    [Component("Obsolete/Graphics/NineSliceSprite", false)]
    public class NineSliceSpriteComponent : SpriteComponent, IFastAccess
    {
        /// <summary>
        /// Starts scale at (1,1), so Size / Scale in DoUpdateQuad has a nonzero divisor before
        /// OnBeforeRender first copies the object scale. The field is set directly, which skips
        /// SetQuadDirty; quadDirty already starts true in the base class.
        /// </summary>
        public NineSliceSpriteComponent()
        {
            scale = new Vector2(1, 1);

        }
        /// <summary>
        /// [0] is where the first column of slices ends and [1] is where the last column begins,
        /// both as texture fractions from 0 to 1. DoUpdateQuad uses them as UVs and, multiplied by
        /// the unscaled width, as vertex offsets, so [0] &lt;= [1] keeps the three slices in order.
        /// </summary>
        public Vector2 HorizontalScaledBounds
        {
            get
            {
                return horizontalBounds;
            }
            set
            {
                if (horizontalBounds != value)
                {
                    horizontalBounds = value;
                    SetQuadDirty();
                }
            }
        }

        public Vector2 VerticalScaledBounds
        {
            get
            {
                return verticalBounds;
            }
            set
            {
                if (verticalBounds != value)
                {
                    verticalBounds = value;
                    SetQuadDirty();
                }
            }
        }

        /// <summary>
        /// Set every frame by OnBeforeRender. Because the setter compares before calling
        /// SetQuadDirty, an unchanged object scale does not force a rebuild.
        /// </summary>
        private Vector2 Scale
        {
            get
            {
                return scale;
            }
            set
            {
                if (scale != value)
                {
                    scale = value;
                    SetQuadDirty();
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole mesh each time the quad is dirty. It clears the old parts, computes
        /// three coordinate spans per axis, then fills six vertices per cell for nine cells.
        /// </summary>
        protected override void DoUpdateQuad()
        {
            ClearParts();
            // Opacity multiplies the color once here, so every vertex carries the faded color.
            Color32 color = (Color.ToColor() * Opacity).ToColor32();

            // The half size centers the grid on the origin, as the base quad does.
            var vertexOffset = Size * .5f;
            // Dividing by Scale means the border widths computed below use the size before object
            // scaling.
            var sizeNonScaled = Size / Scale;

            // Three [start, end] UV spans along one axis: 0 to [0], [0] to [1], and [1] to 1.
            var verticalTexCoords = new Vector2[] { new Vector2(0, VerticalScaledBounds[0]), new Vector2(VerticalScaledBounds[0], VerticalScaledBounds[1]), new Vector2(VerticalScaledBounds[1], 1) };
            // Worked example: Size.X 100, Scale.X 1, HorizontalScaledBounds (0.25, 0.75) give
            // offset 50 and spans (-50,-25), (-25,25), (25,50). With Scale.X 2 the unscaled width
            // is 50, so the spans become (-50,-37.5), (-37.5,37.5), (37.5,50).
            var verticalVertexCoords = new Vector2[] {
                new Vector2(-vertexOffset.X,                 -vertexOffset.X+HorizontalScaledBounds[0]*sizeNonScaled.X),
                new Vector2(-vertexOffset.X+HorizontalScaledBounds[0]*sizeNonScaled.X,      vertexOffset.X-(1-HorizontalScaledBounds[1])* sizeNonScaled.X),
                new Vector2(vertexOffset.X-(1-HorizontalScaledBounds[1])*sizeNonScaled.X,   vertexOffset.X) };

            var horizontalTexCoords = new Vector2[] { new Vector2(0, HorizontalScaledBounds[0]), new Vector2(HorizontalScaledBounds[0], HorizontalScaledBounds[1]), new Vector2(HorizontalScaledBounds[1], 1) };
            // The same three spans along the Y extent, using VerticalScaledBounds. Position below
            // takes its x from these spans (indexed by j) and its y from verticalVertexCoords
            // (indexed by i).
            var horizontalVertexCoords = new Vector2[] {
                new Vector2(-vertexOffset.Y,                                                -vertexOffset.Y+VerticalScaledBounds[0]*sizeNonScaled.Y),
                new Vector2(-vertexOffset.Y+VerticalScaledBounds[0]*sizeNonScaled.Y,      vertexOffset.Y-(1-VerticalScaledBounds[1])*sizeNonScaled.Y),
                new Vector2(vertexOffset.Y-(1-VerticalScaledBounds[1])*sizeNonScaled.Y,   vertexOffset.Y) };

            // Every cell owns six consecutive slots and nothing is shared, so each cell can carry
            // its own UVs.
            var vertices = new Vertex[54]; // 2(tris)*3(vertices) * 3(horizontal)*3(vertical)  = 54
            for (int i = 0; i < 3; ++i)
            {
                var sliceX = verticalVertexCoords[i];
                var texY = horizontalTexCoords[i];
                for (int j = 0; j < 3; ++j)
                {
                    //     up triangle
                    var sliceY = horizontalVertexCoords[j];
                    var texX = verticalTexCoords[j];
                    // Cell (i, j) starts at slot (i*3+j)*6; for example, i=1, j=2 fills slots 30
                    // to 35. The first triangle runs end/end, start/end, start/start, and the
                    // second runs start/start, end/start, end/end. This is the same corner order
                    // as the base quad.
                    vertices[(i * 3 + j) * 6] = (new Vertex
                    {
                        Position = new Vector3(sliceY.Y, sliceX.Y, 0),
                        Texture = (new Vector2(texY.Y, texX.X) * UVScale) + UVOffset,
                        Color = color,
                    });
                    vertices[1 + (i * 3 + j) * 6] = (new Vertex
                    {
                        Position = new Vector3(sliceY.X, sliceX.Y, 0),
                        Texture = (new Vector2(texY.X, texX.X) * UVScale) + UVOffset,
                        Color = color,
                    });
                    vertices[2 + (i * 3 + j) * 6] = (new Vertex
                    {
                        Position = new Vector3(sliceY.X, sliceX.X, 0),
                        Texture = (new Vector2(texY.X, texX.Y) * UVScale) + UVOffset,
                        Color = color,
                    });

                    //      down triangle
                    vertices[3 + (i * 3 + j) * 6] = (new Vertex
                    {
                        Position = new Vector3(sliceY.X, sliceX.X, 0),
                        Texture = (new Vector2(texY.X, texX.Y) * UVScale) + UVOffset,
                        Color = color,
                    });
                    vertices[4 + (i * 3 + j) * 6] = (new Vertex
                    {
                        Position = new Vector3(sliceY.Y, sliceX.X, 0),
                        Texture = (new Vector2(texY.Y, texX.Y) * UVScale) + UVOffset,
                        Color = color,
                    });
                    vertices[5 + (i * 3 + j) * 6] = (new Vertex
                    {
                        Position = new Vector3(sliceY.Y, sliceX.Y, 0),
                        Texture = (new Vector2(texY.Y, texX.X) * UVScale) + UVOffset,
                        Color = color,
                    });
                }


            }

            // 54 vertices make 18 triangles, two per cell, drawn with the component's current
            // material.
            MeshPart<Vertex> part = AddPart<Vertex>(PrimitiveType.TriangleList, 54, 0, material);
            part.SetVertices(vertices);
            part.PrimitiveCount = 18;

            // The debug part reuses the 54 vertices as 27 line segments read in pairs. In each
            // cell, pair 0-1 and pair 4-5 trace two edges, while pair 2-3 joins two copies of the
            // same corner. It is added with a null material.
            if (showSlices)
            {
                var r = AddPart<Vertex>(PrimitiveType.LineList, 54, 0, null);
                r.SetVertices(vertices);
                r.PrimitiveCount = 27;
            }
        }

        /// <summary>
        /// Scale must be assigned before base.OnBeforeRender. A changed object scale then marks the
        /// quad dirty in time for the base UpdateQuad to rebuild it in this same frame. Note that
        /// Scale receives LocalScale.Sizzle.YX.
        /// </summary>
        public override void OnBeforeRender(RenderInfo renderInfo)
        {
            Scale = GameObject.LocalScale.Sizzle.YX;

            base.OnBeforeRender(renderInfo);
        }

        /// <summary>
        /// Both verbs mark the quad dirty because the line part exists only when DoUpdateQuad finds
        /// showSlices set at rebuild time.
        /// </summary>
        [Verb]
        public void ShowSlices()
        {
            showSlices = true;
            SetQuadDirty();
        }
        [Verb]
        public void HideSlices()
        {
            showSlices = false;
            SetQuadDirty();
        }
        private Vector2 horizontalBounds;
        private Vector2 verticalBounds;

        private Vector2 scale;
        private bool showSlices;
        #region Generated by Aspectus

        /// <summary>
        /// Level 0 means the token belongs to this class; any higher level is passed to the base
        /// with one level removed. Tokens 1 to 4 write fields directly and leave the quad as it is.
        /// Tokens 5 to 7 go through the properties, which call SetQuadDirty when the value changes.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (0 != level)
                base.SetFastValueAtLevel(token, level - 1, value);
            else
            {
#pragma warning disable CS0652
                var switchValue = token;
                switch (switchValue)
                {
                    case 1:
                        horizontalBounds = (Vector2)value;
                        break;
                    case 2:
                        verticalBounds = (Vector2)value;
                        break;
                    case 3:
                        scale = (Vector2)value;
                        break;
                    case 4:
                        showSlices = (bool)value;
                        break;
                    case 5:
                        HorizontalScaledBounds = (Vector2)value;
                        break;
                    case 6:
                        VerticalScaledBounds = (Vector2)value;
                        break;
                    case 7:
                        Scale = (Vector2)value;
                        break;
                    default: throw new FastAccessException(token);
                }
#pragma warning restore CS0652
            }
        }

        /// <summary>
        /// Same level routing as SetFastValue. Token 3 returns the field and token 7 returns the
        /// property, and both read the same scale value.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (0 != level)
                return base.GetFastValueAtLevel(token, level - 1);
            else
            {
#pragma warning disable CS0652
                var switchValue = token;
                switch (switchValue)
                {
                    case 1:
                        return horizontalBounds;
                    case 2:
                        return verticalBounds;
                    case 3:
                        return scale;
                    case 4:
                        return showSlices;
                    case 5:
                        return HorizontalScaledBounds;
                    case 6:
                        return VerticalScaledBounds;
                    case 7:
                        return Scale;
                    default: throw new FastAccessException(token);
                }
#pragma warning restore CS0652
            }
        }

        /// <summary>
        /// Synchronized makes calls run one at a time, so the lazy map is built once. A key found
        /// here gets the caller's level in bits 24 and up. A missing key is looked up in
        /// SpriteComponent one level deeper. For example, SpriteComponent's "uvRegion" maps to 1
        /// there and comes back as 1 | (1 &lt;&lt; 24) = 16777217.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]

        #pragma warning disable // Generated code - ignoring all the warnings
        protected static int GetNineSliceSpriteFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>
                {
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NineSliceSpriteComponent", "horizontalBounds")] = 1,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NineSliceSpriteComponent", "verticalBounds")] = 2,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NineSliceSpriteComponent", "scale")] = 3,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NineSliceSpriteComponent", "showSlices")] = 4,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NineSliceSpriteComponent", "HorizontalScaledBounds")] = 5,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NineSliceSpriteComponent", "VerticalScaledBounds")] = 6,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NineSliceSpriteComponent", "Scale")] = 7,
                };
            int token;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                token = SpriteComponent.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else
                token |= level << 24;
            return token;
        }

        #pragma warning restore

        /// <summary>
        /// Built on the first token lookup and kept for the life of the process; it is separate
        /// from SpriteComponent's own map.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        #endregion
    }
}
