/*
 * Renders a textured, tinted quad of Size centered on the object. Property setters only flag the
 * mesh with SetQuadDirty, and OnBeforeRender rebuilds it through UpdateQuad and the overridable
 * DoUpdateQuad before anything is drawn. The texture and material are loaded in OnCreate when
 * absent, replaced when their inputs change, and disposed in OnDestroy. Each render also pushes
 * two material parameters. It can turn the object toward the camera, optionally rolling it by its
 * screen angle, and switches culling off entirely for a fully transparent blended sprite.
 * Generated fast-access tables map field and property names to tokens, and token lookups fall back
 * to MeshComponent.
 */
using glitch.assets;
using glitch.scene;
using glitch.scene.matmnt;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ixtarex.Engine
{
    [Component("Graphics/Sprite", false)]
    [KeepInHeadlessMode(false)]
    public class SpriteComponent : MeshComponent, IFastAccess
    {
        /// <summary>
        /// Going through the FaceCamera setter while faceCamera is still false stores true and
        /// leaves the rotation alone. originalRotation is captured from the object here and later
        /// used as the left factor of every camera-facing rotation.
        /// </summary>
        public SpriteComponent()
        {
            size = Vector2.One;
            color = Color32.White;
            opacity = 1f;
            FlareFactor = 1f;
            FaceCamera = true;
            originalTranslation = GameObject.WorldPosition;
            originalRotation = GameObject.WorldRotation;
        }

        /// <summary>
        /// Loads only what is still null, so a texture or material already placed in the fields,
        /// for example by fast-access tokens 14 or 15, is kept.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();

            if (texture == null)
            {
                UpdateTexture();
            }
            if (material == null)
            {
                UpdateMaterial();
            }
        }

        /// <summary>
        /// Both references are nulled after disposal, so a later OnCreate would load fresh ones.
        /// </summary>
        protected override void OnDestroy()
        {
            texture?.Dispose();
            texture = null;

            material?.Dispose();
            material = null;
        }

        [Category("General")]

        public Vector2 Size
        {
            get { return size; }
            set
            {
                // The mesh is not touched here; the new size appears after the next OnBeforeRender
                // runs UpdateQuad.
                if (size != value)
                {
                    size = value;
                    SetQuadDirty();
                }
            }
        }
        [Category("General")]
        public Color32 Color
        {
            get { return color; }
            set
            {
                if (!color.Equals(value))
                {
                    color = value;
                    SetQuadDirty();
                }
            }
        }

        [Category("Texture")]
        [FileName("Texture", "*.tga;*.png")]
        public string TextureName
        {
            get { return textureName; }
            set
            {
                // Before the component is created, the name is only stored; OnCreate then loads it
                // because texture is still null.
                if (textureName != value)
                {
                    textureName = value;
                    if (Created)
                        UpdateTexture();
                }
            }
        }

        [Description("Creates the texture with SRGB format")]
        public bool UseSRGB
        {
            get
            {
                return useSrgb;
            }
            set
            {
                // The sRGB choice is applied only when a texture is built, so an already created
                // component reloads the texture.
                if (useSrgb != value)
                {
                    useSrgb = value;
                    if (Created)
                        UpdateTexture();
                }
            }
        }

        [Category("General")]
        public float Opacity
        {
            get { return opacity; }
            set
            {
                if (opacity != value)
                {
                    opacity = value;
                    SetQuadDirty();
                }
            }
        }

        [Category("Orientation")]
        public bool FaceCamera
        {
            get { return faceCamera; }
            set
            {
                // Turning the option off puts back originalRotation once. Turning it on changes
                // nothing until the next OnBeforeRender.
                if (faceCamera != value)
                {
                    faceCamera = value;
                    if (!faceCamera)
                    {
                        GameObject.WorldRotation = originalRotation;
                    }
                }
            }
        }

        /// <summary>
        /// Used only on the camera-facing path of OnBeforeRender, where it adds a roll based on the
        /// sprite's position relative to the camera.
        /// </summary>
        [VisibleIf("FaceCamera")]
        [Category("Orientation")]
        public bool CenterOriented { get; set; }

        [Category("Orientation")]
        [VisibleIf("FaceCamera")]
        public Angle Orientation { get; set; } = Angle.Zero;

        [Category("Texture")]
        public Rectangle UVRegion
        {
            get { return uvRegion; }
            set
            {
                if (value != uvRegion)
                {
                    uvRegion = value;
                    SetQuadDirty();
                }
            }
        }

        [TemplateIgnore(true)]
        [Browsable(false)]
        public Vector2 UVOffset
        {
            // A view of UVRegion.Min. The setter writes the field's Min directly rather than
            // assigning a whole new region through UVRegion.
            get { return UVRegion.Min; }
            set
            {
                if (value != UVRegion.Min)
                {
                    uvRegion.Min = value;
                    SetQuadDirty();
                }
            }
        }

        [Browsable(false)]
        [TemplateIgnore(true)]
        public Vector2 UVScale
        {
            get { return UVRegion.Size; }
            set
            {
                if (value != UVRegion.Size)
                {
                    uvRegion.Size = value;
                    SetQuadDirty();
                }
            }
        }
        [Category("General")]
        public float FlareFactor { get; set; } = 1f;

        [Category("Material")]
        public bool DepthTestEnabled
        {
            get { return depthTestEnabled; }
            set
            {
                // Unlike the texture setters, this rebuilds the material whether or not the
                // component is created yet.
                if (depthTestEnabled != value)
                {
                    depthTestEnabled = value;
                    UpdateMaterial();
                }
            }
        }

        [Category("Material")]
        public SpriteTechnique Technique
        {
            get { return technique; }
            set
            {
                if (technique != value)
                {
                    technique = value;
                    UpdateMaterial();
                }
            }
        }

        /// <summary>
        /// Only raises the flag; the cost of rebuilding is paid at most once per render, however
        /// many properties changed.
        /// </summary>
        protected void SetQuadDirty()
        {
            quadDirty = true;
        }

        /// <summary>
        /// The flag is cleared after DoUpdateQuad returns, so if the rebuild throws, the quad stays
        /// dirty and is tried again next render.
        /// </summary>
        protected void UpdateQuad()
        {
            if (quadDirty)
            {
                DoUpdateQuad();
                quadDirty = false;
            }
        }

        /// <summary>
        /// Base version: one part of two triangles sharing the corners (+x,+y) and (-x,-y). For
        /// Size (2,1) the corners are at x ±1, y ±0.5. The +y corners take UVRegion.Min.Y and the
        /// +x corners take UVRegion.Max.X.
        /// </summary>
        protected virtual void DoUpdateQuad()
        {
            // Parts are rebuilt from scratch so an override that adds different parts leaves none
            // of the old ones behind.
            ClearParts();

            var part = AddPart<Vertex>(PrimitiveType.TriangleList, 6, 0, material); // 2 tri * 3 = 6
            Color32 color = (Color.ToColor() * Opacity).ToColor32();
            var texCoords = (Min: UVRegion.Min, Max: UVRegion.Max);
            Vector2 vertexOffset = Size * 0.5f;

            part.SetVertices(new Vertex[] {
                new Vertex
                {
                    Position = new Vector3(vertexOffset.X, vertexOffset.Y, 0f),
                    Texture = new Vector2(texCoords.Max.X, texCoords.Min.Y),
                    Color = color
                },
                new Vertex
                {
                    Position = new Vector3(-vertexOffset.X, vertexOffset.Y, 0f),
                    Texture = new Vector2(texCoords.Min.X, texCoords.Min.Y),
                    Color = color
                },
                new Vertex
                {
                    Position = new Vector3(-vertexOffset.X, -vertexOffset.Y, 0f),
                    Texture = new Vector2(texCoords.Min.X, texCoords.Max.Y),
                    Color = color
                },

                new Vertex
                {
                    Position = new Vector3(-vertexOffset.X, -vertexOffset.Y, 0f),
                    Texture = new Vector2(texCoords.Min.X, texCoords.Max.Y),
                    Color = color
                },
                new Vertex
                {
                    Position = new Vector3(vertexOffset.X, -vertexOffset.Y, 0f),
                    Texture = new Vector2(texCoords.Max.X, texCoords.Max.Y),
                    Color = color
                },
                new Vertex
                {
                    Position = new Vector3(vertexOffset.X, vertexOffset.Y, 0f),
                    Texture = new Vector2(texCoords.Max.X, texCoords.Min.Y),
                    Color = color
                }
            });
            // Two triangles from six vertices.
            part.PrimitiveCount = 2;
        }

        /// <summary>
        /// Every path leaves a texture in place. An empty or null name, or any exception while
        /// loading the file, gives a solid white texture, so Color still tints the sprite. UseSRGB
        /// picks the pixel format for the fallback and the create option for files.
        /// </summary>
        protected void UpdateTexture()
        {
            texture?.Dispose();

            if (string.IsNullOrEmpty(textureName))
            {
                texture = Texture2D.FromSolidColor(Engine.Color.White, UseSRGB ? PixelFormat.A8R8G8B8 : PixelFormat.X8R8G8B8);
                return;
            }

            try
            {
                // Clamp is set only on textures loaded from a file, not on the white fallback.
                texture = Texture.FromFile(textureName, UseSRGB ? Texture.CreateOptions.DEFAULT : Texture.CreateOptions.FORCE_NO_SRGB);
                texture.WrapMode = TextureWrap.Clamp;
            }
            catch
            {
                texture = Texture2D.FromSolidColor(Engine.Color.White, UseSRGB ? PixelFormat.A8R8G8B8 : PixelFormat.X8R8G8B8);
            }
        }

        /// <summary>
        /// Loads a new material from materialFilename on every call, then selects the technique
        /// matching the enum. A value outside the four cases keeps whatever technique the file
        /// selects. The quad is marked dirty because DoUpdateQuad hands the material to AddPart, so
        /// existing parts would otherwise keep the previous material.
        /// </summary>
        protected void UpdateMaterial()
        {
            material = Material.FromFile(materialFilename);
            switch (technique)
            {
                case SpriteTechnique.AlphaBlend:
                    material.CurrentTechnique = "Alpha";
                    break;
                case SpriteTechnique.Additive:
                    material.CurrentTechnique = "Additive";
                    break;
                case SpriteTechnique.Opaque:
                    material.CurrentTechnique = "Opaque";
                    break;
                case SpriteTechnique.Premultiplied:
                    material.CurrentTechnique = "Premultiplied";
                    break;
            }
            material.DepthTestEnabled = depthTestEnabled;

            SetQuadDirty();
        }


        /// <summary>
        /// Every technique except Opaque counts as transparent for the culling check in
        /// OnBeforeRender.
        /// </summary>
        private bool IsMaterialTransparent()
        {
            return (technique != SpriteTechnique.Opaque);
        }


        private Vector3 originalTranslation;
        /// <summary>
        /// Left factor of the camera-facing rotation and the value restored when FaceCamera is
        /// switched off.
        /// </summary>
        private Quaternion originalRotation;

        /// <summary>
        /// Per-vertex layout shared with NineSliceSpriteComponent; the attributes tag each field
        /// with its role for the mesh parts.
        /// </summary>
        protected internal struct Vertex
        {
            [VertexPosition]
            public Vector3 Position;

            [VertexTexture(0)]
            public Vector2 Texture;

            [VertexColor]
            public Color32 Color;
        }

        private Color32 color;
        private float opacity;

        private Vector2 size;
        private string textureName;
        private Rectangle uvRegion = new Rectangle(0, 0, 1, 1);

        private bool depthTestEnabled = true;

        /// <summary>
        /// Names of the material parameters that OnBeforeRender fills with the texture and
        /// FlareFactor on every render.
        /// </summary>
        private string textureParameterName = "BaseColor";
        private string flareFactorParameterName = "FlareScale";

        /// <summary>
        /// Read only by UpdateMaterial, so a new value takes effect the next time the material is
        /// rebuilt.
        /// </summary>
        protected string materialFilename = "Shaders/Engine/Sprite.bdae";
        private bool useSrgb = true;
        private bool faceCamera;

        /// <summary>
        /// Starts true so the first render builds the mesh.
        /// </summary>
        private bool quadDirty = true;
        protected Texture texture;
        protected Material material;

        protected SpriteTechnique technique;

        /// <summary>
        /// The mesh is brought up to date first, so this frame uses the latest size, color and UVs.
        /// When facing the camera, the object's rotation becomes originalRotation times the
        /// camera's rotation times a roll of Orientation about Vector3.Front.
        /// </summary>
        public override void OnBeforeRender(RenderInfo renderInfo)
        {
            UpdateQuad();

            material?.GetParameter(flareFactorParameterName).SetValue(FlareFactor);
            material?.GetParameter(textureParameterName).SetValue(texture);

            CameraComponent camera = renderInfo.Camera;
            if (FaceCamera && camera != null)
            {
                // The user roll; CenterOriented may add to it below.
                Quaternion orientationQ = Quaternion.FromAngleAxis(Orientation, Vector3.Front);

                if (CenterOriented)
                {
                    // Projects the camera-to-sprite vector onto the camera's right and up axes and
                    // takes their Atan2 as the sprite's screen angle. For example, a sprite
                    // directly to the camera's right gives angle 0 and no extra roll. One directly
                    // above gives 90 degrees and is rolled by -90 degrees.
                    Vector3 deltavec = GameObject.WorldPosition - camera.GameObject.WorldPosition;
                    {
                        var right = camera.GameObject.Right;
                        float costheta = deltavec.Dot(right);
                        float sintheta = deltavec.Dot(camera.GameObject.Up);

                        Angle deltaAngle = GameMath.Atan2(sintheta, costheta);
                        orientationQ *= Quaternion.FromAngleAxis(-deltaAngle, Vector3.Front);
                    }
                }

                GameObject.WorldRotation = originalRotation * camera.GameObject.WorldRotation * orientationQ;
            }

            // A blended sprite with Opacity exactly 0 is culled every time. Any other case,
            // including an Opaque sprite at zero opacity, uses frustum-box culling.
            if (IsMaterialTransparent() && Opacity == 0f)
            {
                SetAutomaticCulling(E_CULLING_TYPE.EAC_ALWAYS_FAIL);
            }
            else
            {
                SetAutomaticCulling(E_CULLING_TYPE.EAC_FRUSTUM_BOX);
            }
        }
        #region Generated by Aspectus

        /// <summary>
        /// Both interface calls start at the level encoded for this class and walk down through the
        /// base classes.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value) => SetFastValueAtLevel(token, level, value);
        object IFastAccess.GetFastValue(int token, int level) => GetFastValueAtLevel(token, level);

        /// <summary>
        /// Level 0 selects this class's tokens. Tokens 1 to 17 write fields directly and skip
        /// SetQuadDirty, UpdateTexture and UpdateMaterial. Tokens 18 to 31 go through the
        /// properties, so their change checks and side effects run. For example, token 20 reloads
        /// the texture once the component is created.
        /// </summary>
        protected new void SetFastValueAtLevel(int token, int level, object value)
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
                        uvRegion = (Rectangle)value;
                        break;
                    case 2:
                        depthTestEnabled = (bool)value;
                        break;
                    case 3:
                        textureParameterName = (string)value;
                        break;
                    case 4:
                        flareFactorParameterName = (string)value;
                        break;
                    case 5:
                        originalTranslation = (Vector3)value;
                        break;
                    case 6:
                        originalRotation = (Quaternion)value;
                        break;
                    case 7:
                        color = (Color32)value;
                        break;
                    case 8:
                        opacity = (float)value;
                        break;
                    case 9:
                        size = (Vector2)value;
                        break;
                    case 10:
                        textureName = (string)value;
                        break;
                    case 11:
                        useSrgb = (bool)value;
                        break;
                    case 12:
                        faceCamera = (bool)value;
                        break;
                    case 13:
                        quadDirty = (bool)value;
                        break;
                    case 14:
                        texture = (Texture)value;
                        break;
                    case 15:
                        material = (Material)value;
                        break;
                    case 16:
                        technique = (SpriteTechnique)value;
                        break;
                    case 17:
                        materialFilename = (string)value;
                        break;
                    case 18:
                        Size = (Vector2)value;
                        break;
                    case 19:
                        Color = (Color32)value;
                        break;
                    case 20:
                        TextureName = (string)value;
                        break;
                    case 21:
                        UseSRGB = (bool)value;
                        break;
                    case 22:
                        Opacity = (float)value;
                        break;
                    case 23:
                        FaceCamera = (bool)value;
                        break;
                    case 24:
                        Orientation = (Angle)value;
                        break;
                    case 25:
                        CenterOriented = (bool)value;
                        break;
                    case 26:
                        UVRegion = (Rectangle)value;
                        break;
                    case 27:
                        UVOffset = (Vector2)value;
                        break;
                    case 28:
                        UVScale = (Vector2)value;
                        break;
                    case 29:
                        FlareFactor = (float)value;
                        break;
                    case 30:
                        DepthTestEnabled = (bool)value;
                        break;
                    case 31:
                        Technique = (SpriteTechnique)value;
                        break;
                    default: throw new FastAccessException(token);
                }
#pragma warning restore CS0652
            }
        }

        /// <summary>
        /// Same level routing as SetFastValueAtLevel. A field token and its matching property
        /// token, such as 9 and 18, return the same stored size.
        /// </summary>
        protected new object GetFastValueAtLevel(int token, int level)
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
                        return uvRegion;
                    case 2:
                        return depthTestEnabled;
                    case 3:
                        return textureParameterName;
                    case 4:
                        return flareFactorParameterName;
                    case 5:
                        return originalTranslation;
                    case 6:
                        return originalRotation;
                    case 7:
                        return color;
                    case 8:
                        return opacity;
                    case 9:
                        return size;
                    case 10:
                        return textureName;
                    case 11:
                        return useSrgb;
                    case 12:
                        return faceCamera;
                    case 13:
                        return quadDirty;
                    case 14:
                        return texture;
                    case 15:
                        return material;
                    case 16:
                        return technique;
                    case 17:
                        return materialFilename;
                    case 18:
                        return Size;
                    case 19:
                        return Color;
                    case 20:
                        return TextureName;
                    case 21:
                        return UseSRGB;
                    case 22:
                        return Opacity;
                    case 23:
                        return FaceCamera;
                    case 24:
                        return Orientation;
                    case 25:
                        return CenterOriented;
                    case 26:
                        return UVRegion;
                    case 27:
                        return UVOffset;
                    case 28:
                        return UVScale;
                    case 29:
                        return FlareFactor;
                    case 30:
                        return DepthTestEnabled;
                    case 31:
                        return Technique;
                    default: throw new FastAccessException(token);
                }
#pragma warning restore CS0652
            }
        }

        /// <summary>
        /// Synchronized runs calls one at a time, so the map is built once. A found key gets level
        /// &lt;&lt; 24 added. An unknown key is passed to MeshComponent with level + 1, so a key
        /// two classes deeper than the caller comes back carrying level 2 in its upper bits.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]

        #pragma warning disable // Generated code - ignoring all the warnings
        protected new static int GetFastTokenAtLevel(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>
                {
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "uvRegion")] = 1,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "depthTestEnabled")] = 2,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "textureParameterName")] = 3,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "flareFactorParameterName")] = 4,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "originalTranslation")] = 5,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "originalRotation")] = 6,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "color")] = 7,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "opacity")] = 8,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "size")] = 9,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "textureName")] = 10,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "useSrgb")] = 11,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "faceCamera")] = 12,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "quadDirty")] = 13,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "texture")] = 14,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "material")] = 15,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "technique")] = 16,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "materialFilename")] = 17,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "Size")] = 18,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "Color")] = 19,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "TextureName")] = 20,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "UseSRGB")] = 21,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "Opacity")] = 22,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "FaceCamera")] = 23,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "Orientation")] = 24,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "CenterOriented")] = 25,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "UVRegion")] = 26,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "UVOffset")] = 27,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "UVScale")] = 28,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "FlareFactor")] = 29,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "DepthTestEnabled")] = 30,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", "Technique")] = 31,
                };
            int token;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                token = MeshComponent.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else
                token |= level << 24;
            return token;
        }

        #pragma warning restore

        /// <summary>
        /// Separate from NineSliceSpriteComponent's map; each class resolves only the names
        /// declared in it.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        #endregion
    }
}
