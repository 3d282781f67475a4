/*
 * Maps a linear source image through a tone-map material and writes the result to the target, as
 * one post-process pass. Each PostProcess call first sets the exposure inputs, then the bloom and
 * dirt-lens inputs, then color correction, and only then blits. Exposure comes from an
 * ExposureComponent on the same GameObject, or from a small constant texture cached per view. The
 * material is created and disposed on the render context with blocking calls, and it is rebuilt
 * whenever ToneMapType changes or the material raises DataChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Util;
using Ixtarex.Templates;
using Ixtarex.Sequences;

namespace Ixtarex.Engine
{
    [KeepInHeadlessModeAttribute( false )]
    [ComponentAttribute( "Graphics/Post Process/ToneMap" )]
    [ScriptableAttribute]
    public class ToneMap : Component, IPostProcess, IDisposable, IGammaHandler, IExposureHandler
    {
        #region ---Members---

        /// <summary>
        /// Tone map type.
        /// </summary>
        public enum ToneMapTypes
        {
            Linear,
            Filmic,
            Reinhard,
            Hable,
            Compare,
        }

        /// <summary>
        /// The constructor fills this, but UpdateColorAdjustParameters rebuilds it on every
        /// PostProcess call, so its contents only hold for the current frame.
        /// </summary>
        ColorAdjustParameters colorAdjustParameters;

        ToneMapTypes toneMapType;
        Texture dirtLensTexture;

        Material tonemapMaterial;
        ExposureComponent exposureComponent;
        BloomComponent bloomComponent;

        /// <summary>
        /// Keyed by renderInfo.ViewId, so each view keeps its own exposure value and the texture
        /// made from it; every entry is disposed in Dispose.
        /// </summary>
        Dictionary<IntPtr, Tuple<float, Texture>> exposureTextures = new Dictionary<IntPtr, Tuple<float, Texture>>();

        #endregion

        #region ---Properties---

        [Category( "000.Tone Map" )]
        public ToneMapTypes ToneMapType
        {
            get => toneMapType;
            set
            {
                // Only a real change reloads, because UpdateMaterials disposes the material and
                // loads a new one synchronously on the render context.
                if( toneMapType != value )
                {
                    toneMapType = value;
                    UpdateMaterials();
                }
            }
        }

        [Category( "010.Color Correction" )]
        public bool ColorCorrectEnabled
        {
            get;
            set;
        }

        [Category( "010.Color Correction" )]
        [EnabledIf( nameof( ColorCorrectEnabled ) )]
        public Vector3 ColorCorrectBlackPoint
        {
            get;
            set;
        }

        [Category( "010.Color Correction" )]
        [EnabledIf( nameof( ColorCorrectEnabled ) )]
        public Vector3 ColorCorrectWhitePoint
        {
            get;
            set;
        }

        [Category( "010.Color Correction" )]
        [EnabledIf( nameof( ColorCorrectEnabled ) )]
        public float ColorCorrectSaturation
        {
            get;
            set;
        }

        /// <summary>
        /// Read only by the constructor to seed BasicExposure, so changing it affects instances
        /// created afterwards, not existing ones.
        /// </summary>
        internal static bool DefaultBasicExposure
        {
            get;
            set;
        }

        [Category( "020.Basic Exposure" )]
        public bool BasicExposure
        {
            get;
            set;
        }

        internal static float DefaultBasicExposureValue
        {
            get;
            set;
        } = 1.0f;

        [Category( "020.Basic Exposure" )]
        public float BasicExposureValue
        {
            get;
            set;
        } = 1.0f;

        [Category( "040.Dirt Lens" )]
        public bool DirtLensEnable
        {
            get;
            set;
        }

        [Category( "040.Dirt Lens" )]
        [EnabledIf( nameof( DirtLensEnable ) )]
        public float DirtLensIntensity
        {
            get;
            set;
        }

        [Category( "040.Dirt Lens" )]
        [EnabledIf( nameof( DirtLensEnable ) )]
        [FileName( "Textures", "*.tga" )]
        public string DirtLensTextureFile
        {
            get
            {
                return dirtLensTexturePath;
            }
            set
            {
                // Assigning the same path again skips the dispose and reload.
                if( dirtLensTexturePath != value )
                {
                    dirtLensTexturePath = value;

                    // Disposes any previous texture first; a null or empty path leaves
                    // dirtLensTexture null.
                    LoadDirtLensTexture();

                    if( dirtLensTexture != null )
                    {
                        dirtLensTexture.Filter = TextureFilter.Linear;
                    }
                }
            }
        }

        [TemplateIgnore( true )]
        [Browsable( false )]
        public float WhitePoint
        {
            get;
            set;
        }

        protected string dirtLensTexturePath = "";

        #endregion

        #region --- Constructors ---

        public ToneMap()
        {
            // The field starts as Linear, the enum's first value, so assigning Hable goes through
            // the setter and loads the material.
            ToneMapType = ToneMapTypes.Hable;

            ColorCorrectEnabled = true;
            ColorCorrectBlackPoint = Vector3.Zero;
            ColorCorrectWhitePoint = Vector3.One;
            ColorCorrectSaturation = 1.0f;

            DirtLensIntensity = 1.0f;
            dirtLensTexturePath = "";

            DirtLensEnable = true;

            colorAdjustParameters = new ColorAdjustParameters
            {
                BlackPoint = ColorCorrectBlackPoint,
                WhitePoint = ColorCorrectWhitePoint,
                Saturation = ColorCorrectSaturation,
            };

            UpdateMaterials();

            BasicExposureValue = DefaultBasicExposureValue;
            BasicExposure = DefaultBasicExposure;
        }

        #endregion

        #region ---IPostProcess---

        public void PostProcess( RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass )
        {
            // The constant-texture path is used when BasicExposure is forced or no
            // ExposureComponent exists; the compensation is folded into the texture value, which
            // is why the shader's own compensation is then set to 0.
            if( BasicExposure || ExposureComponent == null )
            {
                // tone mapper exposureCompensation = log2( exposureValue / exposureValue0 ) - exposureCompensation

                var exposureCompensation = GameMath.Log( 0.18f / BasicExposureValue, 2.0f ) - ( ExposureComponent?.GetEffectiveCompensation( renderInfo ) ?? 0.0f );
                // Worked example: BasicExposureValue 0.18 with no component gives log2(1) = 0, and
                // 0.36 gives -1. Each distinct result makes a new cached texture.
                var exposureTexture = GetExposureTexture( renderInfo, exposureCompensation );

                Material.GetGlobalParameter( "exposureTexture" ).SetValue( exposureTexture );
                Material.GetGlobalParameter( "exposureCompensation" ).SetValue( 0.0f );
            }
            else
            {
                // The adaptive path measures the current source first, so its luminance texture
                // and compensation describe this frame.
                ExposureComponent.UpdateExposure( source, renderInfo );

                Material.GetGlobalParameter( "exposureTexture" ).SetValue( ExposureComponent.GetLuminanceTexture( renderInfo ) );
                Material.GetGlobalParameter( "exposureCompensation" ).SetValue( ExposureComponent.GetEffectiveCompensation( renderInfo ) );
            }

            if( BloomComponent?.Active == true )
            {
                // The fifth bloom sample is only used when the bloom component runs more than 3
                // passes.
                tonemapMaterial.SetTechniqueModifierEnabled( "Bloom5", BloomComponent.Passes > 3 );
                BloomComponent.UpdateBloom( source, renderInfo );

                var i = 0;
                // Materialized so the count is known before the weights are set; with 4 textures
                // each weight is 1/4 = 0.25.
                var bloomTextures = BloomComponent.GetBloomTextures( renderInfo ).ToList();

                foreach( var bloomTexture in bloomTextures )
                {
                    tonemapMaterial.GetParameter( string.Format( "bloom{0}", i ) ).SetValue( bloomTexture );
                    tonemapMaterial.GetParameter( string.Format( "bloomWeight{0}", i ) ).SetValue( 1.0f / bloomTextures.Count );

                    i++;
                }

                // Zeroes the weights of unused slots up to five, so textures bound on an earlier
                // frame add nothing.
                for( ; i < 5; i++ )
                {
                    tonemapMaterial.GetParameter( string.Format( "bloomWeight{0}", i ) ).SetValue( 0.0f );
                }
            }

            var bloomEnabled = BloomComponent != null && BloomComponent.Active;
            // NoBloom is enabled exactly when bloom is missing or inactive.
            tonemapMaterial.TechniqueModifiers[ "NoBloom" ].Enabled = !bloomEnabled;

            if( bloomEnabled )
            {
                tonemapMaterial.GetParameter( "bloomIntensity" ).SetValue( BloomComponent.Intensity );
            }

            // The dirt lens needs active bloom and a loaded texture; otherwise the intensity is 0
            // while the texture, possibly null, is still bound.
            var dirtLensEnabled = DirtLensEnable && BloomComponent?.Active == true && dirtLensTexture != null;
            tonemapMaterial.GetParameter( "dirtLensIntensity" ).SetValue( dirtLensEnabled ? DirtLensIntensity : 0.0f );
            tonemapMaterial.GetParameter( "dirtLensTexture" ).SetValue( dirtLensTexture );

            UpdateColorAdjustParameters();

            // Scale is white minus black and offset is black, so the defaults (One, Zero,
            // saturation 1) give the same identity values as the disabled case.
            tonemapMaterial.GetParameter( "colorCorrectScale" ).SetValue( ColorCorrectEnabled ? colorAdjustParameters.WhitePoint - colorAdjustParameters.BlackPoint : Vector3.One );
            tonemapMaterial.GetParameter( "colorCorrectOffset" ).SetValue( ColorCorrectEnabled ? colorAdjustParameters.BlackPoint : Vector3.Zero );
            tonemapMaterial.GetParameter( "colorCorrectSaturation" ).SetValue( ColorCorrectEnabled ? colorAdjustParameters.Saturation : 1.0f );

            target.BlitTexture( source.ColorTexture, tonemapMaterial );
        }

        /// <summary>
        /// Reloads through UpdateMaterials, which unsubscribes this handler from the old material
        /// before disposing it.
        /// </summary>
        void material_DataChanged()
        {
            UpdateMaterials();
        }

        /// <summary>
        /// Builds a 32x32 texture with every channel set to value, and rebuilds it only when the
        /// exact float differs or the cached texture is null. The old texture is disposed before
        /// replacement.
        /// </summary>
        public Texture GetExposureTexture( RenderInfo renderInfo, float value )
        {
            if( !exposureTextures.TryGetValue( renderInfo.ViewId, out var prevValue ) || prevValue.Item1 != value || prevValue.Item2 == null )
            {
                prevValue?.Item2?.Dispose();
                var texture = Texture2D.FromGenerator( 32, 32, ( x, y ) => new Color( value, value, value, value ) );
                prevValue = Tuple.Create( value, (Texture)texture );

                exposureTextures[ renderInfo.ViewId ] = Tuple.Create( value, (Texture)texture );
            }

            // After a rebuild, prevValue holds the new tuple, so the fresh texture is the one
            // returned.
            return prevValue.Item2;
        }

        #endregion

        #region ---Components---

        /// <summary>
        /// Lookups are cached, but a cached component whose Created is false is dropped and looked
        /// up again from the GameObject. The result may be null.
        /// </summary>
        public ExposureComponent ExposureComponent
        {
            get
            {
                if( exposureComponent != null && !exposureComponent.Created )
                {
                    exposureComponent = null;
                }

                if( exposureComponent == null )
                {
                    exposureComponent = GameObject.GetComponent<ExposureComponent>();
                }

                return exposureComponent;
            }
        }

        /// <summary>
        /// Uses the same caching and revalidation as ExposureComponent, so callers must still allow
        /// for null.
        /// </summary>
        public BloomComponent BloomComponent
        {
            get
            {
                if( bloomComponent != null && !bloomComponent.Created )
                {
                    bloomComponent = null;
                }

                if( bloomComponent == null )
                {
                    bloomComponent = GameObject.GetComponent<BloomComponent>();
                }

                return bloomComponent;
            }
        }

        #endregion

        #region --- Utils ---

        /// <summary>
        /// Starts from this component's own settings, then passes the result through each active
        /// IColorAdjuster in ordered enumeration. Each adjuster receives the previous one's output.
        /// </summary>
        void UpdateColorAdjustParameters()
        {
            colorAdjustParameters = new ColorAdjustParameters
            {
                BlackPoint = ColorCorrectBlackPoint,
                WhitePoint = ColorCorrectWhitePoint,
                Saturation = ColorCorrectSaturation,
            };

            foreach( var colorAdjuster in World.EnumerateActiveComponents<IColorAdjuster>( ComponentGroupOptions.Ordered ) )
            {
                colorAdjustParameters = colorAdjuster.ApplyColorAdjustParameters( colorAdjustParameters );
            }
        }

        /// <summary>
        /// Uses world delta time while playing and the application's delta time otherwise.
        /// </summary>
        Time GetTime()
        {
            if( World.PlayMode == PlayMode.Playing )
            {
                return World.DeltaTime;
            }
            else
            {
                return GameApplication.Instance.ApplicationDeltaTime;
            }
        }

        #endregion

        #region --- Utils ---

        /// <summary>
        /// Both a loaded material and a linear source color space are required.
        /// </summary>
        public virtual bool PostProcessEnabled => tonemapMaterial != null && SourceColorSpace == SourceColorSpace.Linear;

        public virtual int PostProcessPassCount => 1;

        /// <summary>
        /// Send blocks until the render context has run the delegate. The handler is detached
        /// before disposal so a late DataChanged cannot trigger a reload.
        /// </summary>
        public virtual void DisposeMaterials()
        {
            // blocking
            GameApplication.Instance.RenderContext.Run( () =>
            {
                if( tonemapMaterial != null )
                {
                    tonemapMaterial.DataChanged -= material_DataChanged;
                    tonemapMaterial.Dispose();
                    tonemapMaterial = null;
                }
            }, SynchronizationContextRunOption.Send );
        }

        void LoadDirtLensTexture()
        {
            if( dirtLensTexture != null )
            {
                dirtLensTexture.Dispose();
                dirtLensTexture = null;
            }

            if( !string.IsNullOrEmpty( dirtLensTexturePath ) )
            {
                dirtLensTexture = Texture.FromFile( dirtLensTexturePath );
            }
        }

        /// <summary>
        /// Reloads from the stored path once the component is created.
        /// </summary>
        protected override void OnCreate()
        {
            LoadDirtLensTexture();
        }

        /// <summary>
        /// Disposes the material first, then on the render context the dirt lens texture and all
        /// per-view exposure textures, leaving the cache empty.
        /// </summary>
        public virtual void Dispose()
        {
            DisposeMaterials();

            // blocking
            GameApplication.Instance.RenderContext.Run( () =>
            {
                dirtLensTexture?.Dispose();
                dirtLensTexture = null;

                foreach( var i in exposureTextures.Values )
                {
                    i.Item2?.Dispose();
                }

                exposureTextures.Clear();
            }, SynchronizationContextRunOption.Send );
        }

        #endregion

        public string RenderLayer => "";

        /// <summary>
        /// Always disposes before loading. The technique name is the enum's text, so Hable loads
        /// technique "Hable" from PostProcess/ToneMap.bdae.
        /// </summary>
        void UpdateMaterials()
        {
            DisposeMaterials();

            // blocking
            GameApplication.Instance.RenderContext.Run( () =>
            {
                var mat = Material.FromFile( "PostProcess/ToneMap.bdae", string.Format( "{0}", ToneMapType ) );
                tonemapMaterial = mat;

                // Subscribing here lets material data changes trigger a rebuild; DisposeMaterials
                // removes this subscription.
                tonemapMaterial.DataChanged += material_DataChanged;

            }, SynchronizationContextRunOption.Send );
        }

        public SourceColorSpace SourceColorSpace { get; set; }
    }
}
