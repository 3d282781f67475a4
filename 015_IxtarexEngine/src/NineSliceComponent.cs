/*
 * Builds a nine-slice sprite: a rectangle of size Size split into a 3x3 grid, so the corner cells
 * keep their border size while the edge and centre cells stretch. DoUpdateQuad drives the rebuild:
 * GetUVBorders turns the Borders value into UV fractions, MakePositions offsets them by the
 * normalization factors from GetBordersFromUV to get the four X and Y grid lines, MakeUVPositions
 * gets the matching texture coordinates, and MakeQuad writes two triangles per cell into one
 * 54-vertex buffer. Every slicing property setter, the geometry verbs and OnBeforeRender mark the
 * quad dirty, so the mesh is rebuilt on the next update. The IFastAccess members map field names
 * to integer tokens for reflection-free get and set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Logs;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Util;

using Rectangle = Ixtarex.Engine.UI.Flash.Geom.Rectangle;
using Vector4 = Ixtarex.Engine.Vector4;

using Vertex = Ixtarex.Engine.SpriteComponent.Vertex;


namespace Ixtarex.Engine
{
    [Component("Graphics/NineSliceSprite", false)]
    [KeepInHeadlessMode(false)]
    public class NineSliceComponent : SpriteComponent, IFastAccess
    {
        /// <summary>
        /// Backing field for Scale; the constructor sets it to (1,1).
        /// </summary>
        private Vector2 scale;

        /// <summary>
        /// OnBeforeRender refreshes this from the game object each frame; a different value marks
        /// the quad dirty, so a change in object scale forces a mesh rebuild.
        /// </summary>
        private Vector2 Scale
        {
            get { return scale; }
            set 
            { 
                if(scale != value)
                {
                    scale = value;
                    SetQuadDirty();
                }
            }
        }

        /// <summary>
        /// When true, cells get debug colours and a line-list part is added on top of the filled
        /// mesh; only the ShowGeometry and HideGeometry verbs toggle it.
        /// </summary>
        private bool          showGeometry;

        /// <summary>
        /// Maps field and property names of this class to fast-access tokens 1 to 11; built lazily
        /// on the first GetFastAccessToken call.
        /// </summary>
        private static Dictionary<FastTokenKey, Int32> __FastAccessMap;

        /// <summary>
        /// Chooses how GetBordersFromUV scales the UV borders by the texture aspect ratio before
        /// they become position offsets.
        /// </summary>
        [System.ComponentModel.Category("Sprite Slicing")]
        public SpriteBordersNormalization BordersNormalizationMode
        {
            get { return bordersNormalizationMode; }
            set 
            { 
                if(bordersNormalizationMode != value)
                {
                    bordersNormalizationMode = value;
                    SetQuadDirty();
                }
            }
        }

        private SpriteBordersNormalization bordersNormalizationMode = SpriteBordersNormalization.Min;

        /// <summary>
        /// Padding keeps the borders inside the Size rectangle; any other value places them outside
        /// it (see MakePositions).
        /// </summary>
        [System.ComponentModel.Category("Sprite Slicing")]
        public SpriteBordersType BordersType
        {
            get { return bordersType; }
            set 
            { 
                if(bordersType != value)
                {
                    bordersType = value;
                    SetQuadDirty();
                }
            }
        }

        private SpriteBordersType bordersType = SpriteBordersType.Padding;

        /// <summary>
        /// Tells GetUVBorders whether Borders holds texels (Pixels) or UV fractions (UV).
        /// </summary>
        [System.ComponentModel.Category("Sprite Slicing")]
        public SpriteBordersFormat BordersFormat
        {
            get { return bordersFormat; }
            set 
            { 
                if(bordersFormat != value)
                {
                    bordersFormat = value;
                    SetQuadDirty();
                }
            }
        }

        private SpriteBordersFormat bordersFormat = SpriteBordersFormat.UV;

        /// <summary>
        /// Values are read as texels or UV fractions depending on BordersFormat; a change marks the
        /// quad dirty only when the new value differs.
        /// </summary>
        [System.ComponentModel.Category("Sprite Slicing")]
        public Borders Borders
        {
            get { return borders; }
            set 
            { 
                if(borders != value)
                {
                    borders = value;
                    SetQuadDirty();
                }
            }
        }

        private Borders borders;

        /// <summary>
        /// Returns the borders as fractions of the sampled texture region, so MakeUVPositions can
        /// use them directly; an unknown format gives empty borders.
        /// </summary>
        private Borders GetUVBorders()
        {
            switch(BordersFormat)
            {
            case SpriteBordersFormat.Pixels:
                {
                    // The pixel size of the sampled region is the texture size times UVScale, e.g.
                    // a 256-wide texture with UVScale.X 0.5 gives 128, so a 16-texel Left border
                    // becomes 16/128 = 0.125.
                    float width = UVScale.X * (texture?.Width ?? 0);
                    float height = UVScale.Y * (texture?.Height ?? 0);

                    // With no texture or a zero UVScale component the divisions below would be by
                    // zero, so all borders become zero instead.
                    if(width == 0 || height == 0)
                        return new Borders();

                    return new Borders()
                    {
                        Top    = borders.Top    / height,
                        Left   = borders.Left   / width,
                        Bottom = borders.Bottom / height,
                        Right  = borders.Right  / width,
                    };
                }

            case SpriteBordersFormat.UV:
                return Borders;

            default:
                return new Borders();
            }
        }

        /// <summary>
        /// Scale starts at (1,1) rather than the default zero vector.
        /// </summary>
        public NineSliceComponent()
        {
            scale = new Vector2(1,1);
        }

        /// <summary>
        /// Scales UV borders by per-axis factors from the texture aspect ratio so the border
        /// offsets come out proportional on non-square textures; no texture or a zero dimension
        /// gives empty borders.
        /// </summary>
        private Borders GetBordersFromUV(Borders uvBorders)
        {
            if(texture == null || texture.Width == 0 || texture.Height == 0)
                return new Borders();

            float u, v;
            // aspect is width over height and protoAspect its inverse; for a 200x100 texture they
            // are 2 and 0.5.
            float aspect = (float)texture.Width / texture.Height;
            float protoAspect = (float)texture.Height / texture.Width;

            switch (bordersNormalizationMode)
            {
                // Unknown modes fall through to None, which leaves the borders unscaled.
                case SpriteBordersNormalization.None:
                default:
                    u = 1;
                    v = 1;
                    break;

                // Grows the longer axis only: 200x100 gives u = 2 and v = 1.
                case SpriteBordersNormalization.Min:
                    u = System.Math.Max(1, aspect);
                    v = System.Math.Max(1, protoAspect);
                    break;

                // Shrinks the shorter axis only: 200x100 gives u = 1 and v = 0.5.
                case SpriteBordersNormalization.Max:
                    u = System.Math.Min(1, aspect);
                    v = System.Math.Min(1, protoAspect);
                    break;

                // Midway between Min and Max: 200x100 gives u = 1.5 and v = 0.75.
                case SpriteBordersNormalization.Average:
                    u = 0.5f * (System.Math.Max(1, aspect) + System.Math.Min(1, aspect));
                    v = 0.5f * (System.Math.Max(1, protoAspect) + System.Math.Min(1, protoAspect));
                    break;
            }

            // The product of the UV borders and Borders(u, v) gives the offsets MakePositions uses
            // in the same units as Size.
            return uvBorders * new Borders(u, v);
        }

        /// <summary>
        /// Rebuilds the whole mesh: it clears the old parts, then adds one triangle-list part for
        /// the nine cells and, in geometry mode, a line-list part over the same vertices.
        /// </summary>
        protected override void DoUpdateQuad()
        {
            ClearParts();
            // Tints by Opacity through the float colour form before converting to Color32, so the
            // same colour goes on every vertex unless geometry mode overrides it.
            Color32 color = (Color.ToColor() * Opacity).ToColor32();

            Borders uvBorders = GetUVBorders();

            float[] xpos;
            float[] ypos;
            MakePositions(uvBorders, out xpos, out ypos);

            float[] xtex;
            float[] ytex;
            MakeUVPositions(ref uvBorders, out xtex, out ytex);

            // Nine cells at two triangles each give 6 * 9 = 54 vertices.
            Vertex[] vertices = new Vertex[6 * 9];

            Vertex min = new Vertex();
            Vertex max = new Vertex();

            // j walks rows from the bottom grid line (ypos[0]) upward and i walks columns left to
            // right, so cell index i + j * 3 runs 0 to 8 starting bottom-left.
            for (int j = 0; j < 3; j++)
            {
                for (int i = 0; i < 3; i++)
                {
                    int i1 = i + 1;
                    int j1 = j + 1;

                    // min and max are reused for every cell; MakeQuad copies their fields into new
                    // vertices, so overwriting them on the next pass is harmless.
                    min.Position.X = xpos[i];
                    min.Position.Y = ypos[j];
                    min.Texture.X = xtex[i];
                    min.Texture.Y = ytex[j];

                    max.Position.X = xpos[i1];
                    max.Position.Y = ypos[j1];
                    max.Texture.X = xtex[i1];
                    max.Texture.Y = ytex[j1];

                    MakeQuad(
                        showGeometry,
                        ref min, ref max,
                        ref color,
                        ref vertices, i + j * 3);
                }
            }

            // The draw uses the component's material; the debug line part below is added without
            // one.
            MeshPart<Vertex> part = AddPart<Vertex>(PrimitiveType.TriangleList, 6 * 9, 0, material);
            part.SetVertices(vertices);
            // 18 triangles = 9 cells * 2.
            part.PrimitiveCount = 18;

            if (showGeometry)
            {
                // The same 54 vertices are read as 27 line segments, two vertices each, to outline
                // the triangles.
                MeshPart<Vertex> lines = AddPart<Vertex>(PrimitiveType.LineList, 6 * 9, 0);
                lines.SetVertices(vertices);
                lines.PrimitiveCount = 27;
            }
        }

        /// <summary>
        /// Produces four X and four Y grid lines centred on the origin; Padding puts the border
        /// cells inside Size, the other type pushes them outward by the border amounts.
        /// </summary>
        private void MakePositions(Borders uvBorders, out float[] xpos, out float[] ypos)
        {
            Vector2 half = Size * 0.5f;
            Borders borders = GetBordersFromUV(uvBorders);

            // Example with Size.X = 100 and Left = Right = 10: Padding gives {0, 10, 90, 100}, the
            // other type {-10, 0, 100, 110}.
            if (BordersType == SpriteBordersType.Padding)
            {
                xpos = new float[] { 0, borders.Left, Size.X - borders.Right, Size.X };
                ypos = new float[] { 0, borders.Bottom, Size.Y - borders.Top, Size.Y };
            }
            else
            {
                xpos = new float[] { -borders.Left, 0, Size.X, Size.X + borders.Right };
                ypos = new float[] { -borders.Bottom, 0, Size.Y, Size.Y + borders.Top };
            }

            // Subtracting half the size centres the sprite; the Padding example above becomes
            // {-50, -40, 40, 50}.
            for (int i = 0; i < 4; i++)
            {
                xpos[i] -= half.X;
                ypos[i] -= half.Y;
            }
        }

        /// <summary>
        /// Texture grid lines matching MakePositions, first in 0..1 and then mapped into the
        /// sprite's UVScale/UVOffset region; uvBorders is passed by reference but not modified.
        /// </summary>
        private void MakeUVPositions(ref Borders uvBorders, out float[] xtex, out float[] ytex)
        {
            xtex = new float[] { 0, uvBorders.Left, 1 - uvBorders.Right, 1 };
            // V runs from 1 down to 0 because ypos[0] is the bottom edge, so the bottom vertex
            // samples V = 1 and the Bottom border is measured from there.
            ytex = new float[] { 1, 1 - uvBorders.Bottom, uvBorders.Top, 0 };

            // Maps each value into the atlas region: with UVScale 0.5 and UVOffset 0.25, 0 becomes
            // 0.25 and 1 becomes 0.75.
            for(int ind = 0; ind < 4; ind+=1)
            {
                xtex[ind] = xtex[ind] * UVScale.X + UVOffset.X;
                ytex[ind] = ytex[ind] * UVScale.Y + UVOffset.Y;
            }
        }

        /// <summary>
        /// Writes six vertices for one cell at vertices[index * 6]: the first triangle is max,
        /// top-left, min and the second is min, bottom-right, max, so the two share the min-max
        /// diagonal.
        /// </summary>
        private static void MakeQuad(bool showGeometry, ref Vertex min, ref Vertex max, ref Color32 color, ref Vertex[] vertices, int index)
        {
            Vector3 minpos = min.Position;
            Vector3 maxpos = max.Position;

            Vector2 mintex = min.Texture;
            Vector2 maxtex = max.Texture;

            Color32 color1, color2;

            // In geometry mode, cell column x and row y set red and green in steps of 85, e.g.
            // index 5 (x = 2, y = 1) gives (170, 85, 128) for the first triangle and the
            // complement (85, 170, 127) for the second, so the triangles are told apart.
            if (showGeometry)
            {
                int x = index % 3;
                int y = index / 3;

                color1 = showGeometry ? new Color32((byte)(x / 3.0f * 255f), (byte)(y / 3.0f * 255f), 128, 255) : color;
                color2 = showGeometry ? new Color32((byte)(255 - color1.R), (byte)(255 - color1.G), (byte)(255 - color1.B), 255) : color;
            }
            else
                color1 = color2 = color;

            // First triangle 
            vertices[index * 6] = new Vertex()
            {
                Position = new Vector3(maxpos.X, maxpos.Y, 0),
                Texture = new Vector2(maxtex.X, maxtex.Y),
                Color = color1
            };

            vertices[1 + index * 6] = new Vertex()
            {
                Position = new Vector3(minpos.X, maxpos.Y, 0),
                Texture = new Vector2(mintex.X, maxtex.Y),
                Color = color1
            };

            vertices[2 + index * 6] = new Vertex()
            {
                Position = new Vector3(minpos.X, minpos.Y, 0),
                Texture = new Vector2(mintex.X, mintex.Y),
                Color = color1
            };

            // Second triangle
            vertices[3 + index * 6] = new Vertex()
            {
                Position = new Vector3(minpos.X, minpos.Y, 0),
                Texture = new Vector2(mintex.X, mintex.Y),
                Color = color2
            };

            vertices[4 + index * 6] = new Vertex()
            {
                Position = new Vector3(maxpos.X, minpos.Y, 0),
                Texture = new Vector2(maxtex.X, mintex.Y),
                Color = color2
            };

            vertices[5 + index * 6] = new Vertex()
            {
                Position = new Vector3(maxpos.X, maxpos.Y, 0),
                Texture = new Vector2(maxtex.X, maxtex.Y),
                Color = color2
            };
        }

        /// <summary>
        /// Syncs Scale from the game object's LocalScale.Sizzle.YX before the base render step, so
        /// a change in scale dirties the quad before it is drawn.
        /// </summary>
        public override void OnBeforeRender(RenderInfo renderInfo)
        {
            Scale = this.GameObject.LocalScale.Sizzle.YX;

            base.OnBeforeRender(renderInfo);
        }

        /// <summary>
        /// Editor/runtime verb; a rebuild is needed because geometry mode changes vertex colours
        /// and adds the line part.
        /// </summary>
        [Verb]
        public void ShowGeometry()
        {
            showGeometry = true;
            SetQuadDirty();
        }

        [Verb]
        public void HideGeometry()
        {
            showGeometry = false;
            SetQuadDirty();
        }


		/// <summary>
		/// level &gt; 0 passes the request to the base class with one less level; at level 0 the
		/// token chooses a member of this class.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level > 0)
				base.SetFastValueAtLevel(token, level - 1, value);
			else
				switch (token)
				{
				// Tokens 1 to 6 write the backing fields directly and do not mark the quad dirty,
				// whereas 7 to 11 go through the property setters, which do when the value
				// changes.
				case 1: this.scale = (global::Ixtarex.Engine.Vector2)value; break;
				case 2: this.showGeometry = (Boolean)value; break;
				case 3: this.bordersNormalizationMode = (global::Ixtarex.Engine.SpriteBordersNormalization)value; break;
				case 4: this.bordersType = (global::Ixtarex.Engine.SpriteBordersType)value; break;
				case 5: this.bordersFormat = (global::Ixtarex.Engine.SpriteBordersFormat)value; break;
				case 6: this.borders = (global::Ixtarex.Engine.UI.Flash.Geom.Borders)value; break;
				case 7: this.Scale = (global::Ixtarex.Engine.Vector2)value; break;
				case 8: this.BordersNormalizationMode = (global::Ixtarex.Engine.SpriteBordersNormalization)value; break;
				case 9: this.BordersType = (global::Ixtarex.Engine.SpriteBordersType)value; break;
				case 10: this.BordersFormat = (global::Ixtarex.Engine.SpriteBordersFormat)value; break;
				case 11: this.Borders = (global::Ixtarex.Engine.UI.Flash.Geom.Borders)value; break;
				default: throw new Ixtarex.Aspects.FastAccessException(token);
				}
		}

		/// <summary>
		/// Mirror of SetFastValue: the same level handling and the same token-to-member table, with
		/// unknown tokens throwing FastAccessException.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level > 0)
                return base.GetFastValueAtLevel(token, level - 1);
			else
				switch (token)
				{
				case 1: return this.scale;
				case 2: return this.showGeometry;
				case 3: return this.bordersNormalizationMode;
				case 4: return this.bordersType;
				case 5: return this.bordersFormat;
				case 6: return this.borders;
				case 7: return this.Scale;
				case 8: return this.BordersNormalizationMode;
				case 9: return this.BordersType;
				case 10: return this.BordersFormat;
				case 11: return this.Borders;
				default: throw new Ixtarex.Aspects.FastAccessException(token);
				}
		}

		/// <summary>
		/// Resolves a name key to a token: tokens of this class are returned with the level packed
		/// from bit 24 up, unknown keys are passed to SpriteComponent with level + 1.
		/// </summary>
		protected static Int32 GetFastAccessToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, Int32 level)
		{
			// Double-checked locking, so the map is built once even if threads race on the first
			// call.
			if (__FastAccessMap == null)
				lock (typeof(global::Ixtarex.Engine.NineSliceComponent))
                    if (__FastAccessMap == null)
                        __FastAccessMap = new Dictionary<FastTokenKey, Int32>(11) { { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NineSliceComponent", "scale"), 1 }, { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NineSliceComponent", "showGeometry"), 2 }, { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NineSliceComponent", "bordersNormalizationMode"), 3 }, { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NineSliceComponent", "bordersType"), 4 }, { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NineSliceComponent", "bordersFormat"), 5 }, { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NineSliceComponent", "borders"), 6 }, { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NineSliceComponent", "Scale"), 7 }, { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NineSliceComponent", "BordersNormalizationMode"), 8 }, { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NineSliceComponent", "BordersType"), 9 }, { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NineSliceComponent", "BordersFormat"), 10 }, { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.NineSliceComponent", "Borders"), 11 } };
            
			Int32 token;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                token = global::Ixtarex.Engine.SpriteComponent.GetFastTokenAtLevel(fastTokenKey, level + 1);
			else
				token |= (level << 24);
			return token;
		}
	}
}
