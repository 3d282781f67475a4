/*
 * Projects decal images, called liveries, onto a car's paint by driving render-pass components
 * that render into shared render targets, whose textures are then bound to the car paint
 * materials. StartProjector must run first: it creates the targets that SetCar, the drawing
 * methods and the edit helpers use, and most public methods return early while ProjectorStarted is
 * false. A pass takes part in a frame when its RenderLayer is appended to the car's RenderLayers
 * string, and coroutines reset that string to the captured initial layers when they finish. Draw
 * requests are queued coroutines that OnUpdate advances one step per frame. Two static fields keep
 * the last baked decal texture alive for reuse after the projector stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Components.PlayerProfile;

namespace Game.Components.Gameplay
{
    /// <summary>
    /// The component attributes set its editor category and keep it out of headless mode. Each pass
    /// array is created once in OnCreate from MaxDecals, so changing MaxDecals later does not
    /// resize them.
    /// </summary>
    [Component("Projector/", false)]
	[KeepInHeadlessMode(false)]
	public class DecalProjector : Component, IFastAccess
	{
		/// <summary>
		/// Parent object that carries the projector's yaw, pitch and world position. The Projector
		/// camera is its child and carries only roll.
		/// </summary>
		public GameObject ProjectorRig { get; set; }
		/// <summary>
		/// Camera whose View and Projection matrices, Magnification (size) and Front vector feed
		/// the projector material in UpdateProjectionMatrix.
		/// </summary>
		public CameraComponent Projector { get; set; }
		public float ScaleSpeed { get; set; } = 0.003f;
        /// <summary>
        /// Read only in OnCreate: it sizes the render and depth pass arrays at MaxDecals + 1 and
        /// the map pass array at MaxDecals.
        /// </summary>
        public int MaxDecals { get; set; } = 50;

        /// <summary>
        /// Car id given to the public SetCar. StartProjector passes it back in to rebind the same
        /// car.
        /// </summary>
        private string CarId;
        /// <summary>
        /// Static, so it is shared by every projector. It names the car whose decal texture
        /// backupDecalSampler holds, and SetTextureFromBakup compares it.
        /// </summary>
        private static string backupCarId;
        /// <summary>
        /// Set to the static target when a DrawAll finishes. ReleaseRenderTargets skips disposing
        /// it, so the baked texture outlives the projector until ClearBackupDecalSampler drops it.
        /// </summary>
        private static RenderTarget backupDecalSampler;

        public enum ProjectorMode
        {
            Edit,
            RenderOnly
        }

        public enum Resolution
        {
            R1024 = 1024,
            R512 = 512,
            R256 = 256,
            R128 = 128
        }

        public bool ProjectorStarted { get; private set; }
        public GameObject CarRoot { get; private set; }
        public MeshComponent CarPaint { get; private set; }
        public List<Material> CarPaintMaterial { get; private set; }
        public MeshComponent CarBody { get; private set; }
        public List<Material> CarBodyMaterial { get; private set; }

        public Material ProjectorMaterial { get; private set; }
        public string ProjectorDepthTechnique { get; private set; }
        public bool MirrorMode { get; private set; }
        public bool CutoutMode { get; private set; }
        public bool SeeThroughMode { get; private set; }
        public bool LiveEditingEnabled { get; private set; }
        public ProjectorMode Mode { get; private set; }
        public Resolution Res { get; private set; }

        /// <summary>
        /// Car paint RenderLayers captured in SetCar, or "0" when empty. Every reset of the paint
        /// and body layers goes back to this value.
        /// </summary>
        private string _initialLayers;
        /// <summary>
        /// Technique the paint materials had before the decal technique replaced it.
        /// ReleaseCurrentCar restores it.
        /// </summary>
        private string _initialTechnique;

        /// <summary>
        /// Bit flags that FindProjectorTechnique adds into a lookup key for _projectorTechniques.
        /// </summary>
        public const int NORMAL = 0;
        public const int FLIPPED = 1;
        public const int SEE_THROUGH = 2;
        public const int CUTOUT = 4;
        public const int MAP = 8;
        /// <summary>
        /// The cut variant also starts with this name, so a StartsWith check on it matches both.
        /// </summary>
        private const string _carDecalTechnique = "Paint_Blur_Medium_Decal";
        private const string _carDecalCutTechnique = "Paint_Blur_Medium_Decal_Cut";
        /// <summary>
        /// Indices into _renderTarget: static bake, live edit layer, layer-id map and depth map.
        /// </summary>
        private const int STATIC_RENDER = 0;
        private const int LIVE_RENDER = 1;
        private const int LAYER_MAP = 2;
        private const int DEPTH_MAP = 3;

        /// <summary>
        /// Slot i of these passes renders one livery during DrawAll. Slots 0 and 1 double as the
        /// live-edit pass and its mirror copy.
        /// </summary>
        private DecalRenderPass[] _renderPass;
        /// <summary>
        /// Depth pass i is paired with render pass i and writes the shared DEPTH_MAP target.
        /// </summary>
        private DepthMapRenderPass[] _depthPass;
        /// <summary>
        /// Passes that write the LAYER_MAP target read by FindLayerAt, one per livery.
        /// </summary>
        private DecalRenderPass[] _mapPass;
        /// <summary>
        /// True only while ClearRenderQueue drains the queue, so DrawAllCoroutine's wait loop can
        /// exit.
        /// </summary>
        private bool _clearingRenderQueue = false;
        /// <summary>
        /// Maps an OR of the flag constants to a technique name. OnCreate fills all twelve keys
        /// that FindProjectorTechnique can build.
        /// </summary>
        private Dictionary<int, string> _projectorTechniques = new Dictionary<int, string>();
        /// <summary>
        /// Indexed by STATIC_RENDER, LIVE_RENDER, LAYER_MAP and DEPTH_MAP. A null slot is recreated
        /// by StartProjector.
        /// </summary>
        private RenderTarget[] _renderTarget = new RenderTarget[4];
        /// <summary>
        /// Textures loaded for liveries, keyed by the livery's image id. StopProjector disposes and
        /// clears them.
        /// </summary>
        private Dictionary<int, Texture> _textureCache = new Dictionary<int, Texture>();
        /// <summary>
        /// Coroutines run in order, one step per frame, by OnUpdate.
        /// </summary>
        private Queue<IEnumerator> _renderQueue = new Queue<IEnumerator>();


        private const int RENDER_LAYER_BASE = -1000;
        private const int MAP_LAYER_BASE = -1500;

		/// <summary>
		/// Image id written into liveries by GenerateLivery. SetTexture changes it only for ids of
		/// zero or more.
		/// </summary>
		private int _projectedTextureId;
		private Texture _projectedTexture;
        private Texture _emptyTexture;
        /// <summary>
        /// Position and angles saved by SetMirror so that ResetMirror can put the projector back.
        /// </summary>
        private Vector3 _position;
        private Angle _yaw;
        private Angle _pitch;
        private Angle _roll;

        public DecalProjector()
        {
            // Marks both the owning GameObject and this component as not saved.
            GameObject.CanSave = false;
            CanSave = false;
        }

        ~DecalProjector()
        {
            // Runs from the finalizer. StopProjector returns at once if the projector was never
            // started or is already stopped.
            StopProjector();
        }

        protected override void OnCreate()
        {
            base.OnCreate();

			// The unwrap material every pass shares. The depth technique name is kept beside it.
			ProjectorMaterial = Material.FromFile("ProjectorUnwrap.bdae", "ProjectorUnwrap");
            ProjectorDepthTechnique = "ProjectorDepth";

            _projectorTechniques.Add(NORMAL, "ProjectorUnwrap");
            _projectorTechniques.Add(FLIPPED, "ProjectorUnwrapFlipped");
            _projectorTechniques.Add(SEE_THROUGH, "ProjectorUnwrapSeeThrough");
            _projectorTechniques.Add(CUTOUT, "ProjectorUnwrapCut");

            // Two- and three-flag combinations. CUTOUT never appears together with MAP, because
            // FindProjectorTechnique drops cutout when map is set.
            _projectorTechniques.Add(FLIPPED | SEE_THROUGH, "ProjectorUnwrapFlippedSeeThrough");
            _projectorTechniques.Add(FLIPPED | CUTOUT, "ProjectorUnwrapFlippedCut");
            _projectorTechniques.Add(CUTOUT | SEE_THROUGH, "ProjectorUnwrapCutSeeThrough");
            _projectorTechniques.Add(FLIPPED | CUTOUT | SEE_THROUGH, "ProjectorUnwrapFlippedCutSeeThrough");

            _projectorTechniques.Add(MAP, "ProjectorUnwrapMap");
            _projectorTechniques.Add(FLIPPED | MAP, "ProjectorUnwrapFlippedMap");
            _projectorTechniques.Add(SEE_THROUGH | MAP, "ProjectorUnwrapSeeThroughMap");
            _projectorTechniques.Add(FLIPPED | SEE_THROUGH | MAP, "ProjectorUnwrapFlippedSeeThroughMap");

            // Layers are interleaved so that depth pass i gets -17383 + 2i and render pass i the
            // next odd value. For example, i = 1 gives depth -17381 and render -17380. The extra
            // slot holds the live or empty pass after up to MaxDecals static passes.
            _renderPass = new DecalRenderPass[MaxDecals+1];
            for (var i = 0; i < MaxDecals+1; ++i)
            {
                _renderPass[i] = GameObject.AddComponent<DecalRenderPass>();
                _renderPass[i].RenderLayer = -17383 + i*2 + 1;
                _renderPass[i].ClearBuffers = false;
                _renderPass[i].Init(this);
            }
            _depthPass = new DepthMapRenderPass[MaxDecals+1];
            for (var i = 0; i < MaxDecals+1; ++i)
            {
                _depthPass[i] = GameObject.AddComponent<DepthMapRenderPass>();
                _depthPass[i].RenderLayer = -17383 + i*2;
                _depthPass[i].ClearBuffers = true;
                _depthPass[i].Init(this);
            }
            // Map passes take consecutive layers from -17883, so with 50 of them the range is
            // -17883 to -17834, well apart from the decal and depth layers.
            _mapPass = new DecalRenderPass[MaxDecals];
            for (var i = 0; i < MaxDecals; ++i)
            {
                _mapPass[i] = GameObject.AddComponent<DecalRenderPass>();
                _mapPass[i].RenderLayer = -17883 + i;
                _mapPass[i].ClearBuffers = false;
                _mapPass[i].Init(this);
            }

        }

        protected override void OnDestroy()
        {
            // Releases the material references taken in GrabMaterials, then the shared projector
            // material.
            DisposeMaterials();
			ProjectorMaterial?.Dispose();
            base.OnDestroy();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // Advances only the head coroutine, once per frame, and drops it when it reports
            // completion. While the projector is stopped, queued coroutines are discarded one per
            // frame without running.
            if (_renderQueue.Count > 0 && (!ProjectorStarted || !_renderQueue.Peek().MoveNext()))
            {
                _renderQueue.Dequeue();
            }
        }

        public void StartProjector(ProjectorMode mode = ProjectorMode.RenderOnly, Resolution res = Resolution.R1024)
        {
            // A resolution change drops every target so they are rebuilt at the new size. Res
            // starts at the enum default of zero, which matches no member, so the first call
            // always takes this branch.
            if (Res != res)
            {
                ReleaseRenderTargets();
            }

            Res = res;
            Mode = mode;
            ProjectorStarted = true;
            MirrorMode = false;
            CutoutMode = false;
            SeeThroughMode = false;
            Projector.AspectRatio = 1;

            // Detaches every pass before any target may be replaced, so no pass still points at an
            // old target.
            foreach (var decalPass in _renderPass)
            {
                decalPass.RenderTarget = null;
            }
            foreach (var depthPass in _depthPass)
            {
                depthPass.RenderTarget = null;
            }
            foreach (var mapPass in _mapPass)
            {
                mapPass.RenderTarget = null;
            }

            // Collects only the targets created in this call, so that they alone get an initial
            // clear.
            var rendered = new List<RenderTarget>();

            if (_renderTarget[STATIC_RENDER] == null)
            {
                _renderTarget[STATIC_RENDER] = new RenderTarget((int) Res, (int) Res, PixelFormat.RGBA8,
                    DepthFormat.Depth24Stencil8);
                rendered.Add(_renderTarget[STATIC_RENDER]);
            }

            if (_renderTarget[DEPTH_MAP] == null)
            {
                // Prefers a true DEPTH24 target when the GPU can render to it. Otherwise it falls
                // back to DEPTH24 when post-processing uses RGBA32F, else to the post-process
                // target format.
                var depthPixelFormat = PixelFormat.RGBA8;
                var format = Texture.ToGlitchFormat(PixelFormat.DEPTH24);
                var supportsRT = GameApplication.Instance.GetSystem<GraphicsSystem>().GetPixelFormatInfo(format).SupportsRenderTarget;
                if (supportsRT)
                    depthPixelFormat = PixelFormat.DEPTH24;
                else if (PostProcessManager.RenderTargetPixelFormat == PixelFormat.RGBA32F)
                    depthPixelFormat = PixelFormat.DEPTH24;
                else
                    depthPixelFormat = PostProcessManager.RenderTargetPixelFormat;

                _renderTarget[DEPTH_MAP] = new RenderTarget((int) Res, (int) Res, depthPixelFormat, DepthFormat.Depth24Stencil8);
                rendered.Add(_renderTarget[DEPTH_MAP]);
            }

            // Edit mode also needs the live target and a quarter-size layer map. For R1024 that is
            // 256x256 R32F with point sampling. RenderOnly disposes both.
            if (mode == ProjectorMode.Edit)
            {
                if (_renderTarget[LIVE_RENDER] == null)
                {
                    _renderTarget[LIVE_RENDER] = new RenderTarget((int) Res, (int) Res, PixelFormat.RGBA8,
                        DepthFormat.Depth24Stencil8);
                    rendered.Add(_renderTarget[LIVE_RENDER]);
                }
                if (_renderTarget[LAYER_MAP] == null)
                {
                    _renderTarget[LAYER_MAP] = new RenderTarget((int) Res / 4, (int) Res / 4, PixelFormat.R32F,
                        DepthFormat.Depth24Stencil8, RenderTargetOptions.Point);
                    rendered.Add(_renderTarget[LAYER_MAP]);
                }
            }
            else if (mode == ProjectorMode.RenderOnly)
            {
                _renderTarget[LIVE_RENDER]?.Dispose();
                _renderTarget[LAYER_MAP]?.Dispose();
                _renderTarget[LIVE_RENDER] = null;
                _renderTarget[LAYER_MAP] = null;
            }

            if (rendered.Count > 0)
            {
                // New targets are cleared inside one scene begin and end pair.
                World.BeginScene();
                foreach (var renderTarget in rendered)
                {
                    renderTarget.Clear(ClearBufferBit.All);
                }
                World.EndScene();
            }

            ProjectorMaterial.GetParameter("DepthMap").SetValueTexture(_renderTarget[DEPTH_MAP].ColorTexture.Handle);

            if (_emptyTexture == null)
            {
                // A fully transparent texture, bound in place of real decals to DecalSampler2 and
                // ProjectedTexture.
                _emptyTexture = Texture2D.FromSolidColor(new Color(0f, 0f, 0f, 0f), PixelFormat.A8R8G8B8);
            }

            // Rebinds the current car to the possibly new targets when StartProjector is called
            // again while running. After StopProjector, CarPaint is null, so this step is skipped.
            if (CarRoot != null && CarPaint != null && CarPaint.GameObject.Enabled) {
                SetCar(CarRoot, CarId);
            }
        }

        public void StopProjector()
        {
            // Calling it twice is harmless: the first call clears ProjectorStarted.
            if (!ProjectorStarted)
                return;

            ProjectorStarted = false;
            // The queue is drained before the car and targets are released, because its coroutines
            // still use them.
            ClearRenderQueue();
            ReleaseCurrentCar();
            ReleaseRenderTargets();
            _textureCache.ForEach(td => td.Value?.Dispose());
            _textureCache.Clear();
            _emptyTexture.Dispose();
            _emptyTexture = null;
        }

        private void ReleaseRenderTargets()
        {
            foreach (var decalPass in _renderPass)
            {
                decalPass.RenderTarget = null;
            }
            foreach (var depthPass in _depthPass)
            {
                depthPass.RenderTarget = null;
            }
            foreach (var mapPass in _mapPass)
            {
                mapPass.RenderTarget = null;
            }

            // The target currently kept as backupDecalSampler is not disposed, only removed from
            // this projector's array.
            for (var i = 0; i < _renderTarget.Length; ++i)
            {
                if (backupDecalSampler != _renderTarget[i])
                {
                    _renderTarget[i]?.Dispose();
                }
                _renderTarget[i] = null;
            }
        }

        private void ClearRenderQueue()
        {
            // Drains the queue synchronously by stepping each coroutine to its end. The flag lets
            // DrawAllCoroutine's wait loop stop, and WaitForRender is then cleared on every render
            // pass.
            _clearingRenderQueue = true;
            while (_renderQueue.Count > 0)
            {
                if (!_renderQueue.Peek().MoveNext())
                {
                    _renderQueue.Dequeue();
                }
            }

            _renderPass.ForEach(r => r.WaitForRender = false);
            _clearingRenderQueue = false;
        }

        private void ReleaseCurrentCar()
        {
            // Restores only objects that are still enabled. Any paint material on a "Paint_Blur"
            // technique, which includes both decal techniques, goes back to _initialTechnique.
            // CarRoot and the grabbed material lists are kept.
            if (CarPaint != null && CarPaint.GameObject.Enabled) {
                CarPaint.GameObject.RenderLayers = _initialLayers;
                foreach (var m in CarPaintMaterial)
                {
                    if (m.CurrentTechnique.Contains("Paint_Blur"))
                    {
                        m.CurrentTechnique = _initialTechnique;
                    }
                }
            }
            if (CarBody != null && CarBody.GameObject.Enabled)
            {
                CarBody.GameObject.RenderLayers = _initialLayers;
            }
            CarPaint = null;
            CarBody = null;
        }

        public void SetCar(GameObject root, string carId)
		{
            CarId = carId;
            // Picks the first mesh under the root whose object name starts with "carpaint", and
            // likewise for "carbody". The private overload reads both, so the root needs both
            // meshes.
            var carPaint = root.AllComponents.OfType<MeshComponent>().Where(m => m.GameObject.Name.StartsWith("carpaint", StringComparison.InvariantCulture)).FirstOrDefault();
            var carBody = root.AllComponents.OfType<MeshComponent>().Where(m => m.GameObject.Name.StartsWith("carbody", StringComparison.InvariantCulture)).FirstOrDefault();
            SetCar(root, carPaint, carBody);
        }

        private void GrabMaterials()
        {
            // Each material in the current lists is grabbed here and disposed in DisposeMaterials
            // once, when the lists are replaced or the component is destroyed.
            if (CarPaintMaterial != null) CarPaintMaterial.ForEach(x => x.Grab());
            if (CarBodyMaterial != null) CarBodyMaterial.ForEach(x => x.Grab());
        }

        private void DisposeMaterials()
        {
            if (CarPaintMaterial != null) CarPaintMaterial.ForEach(x => x.Dispose());
            if (CarBodyMaterial != null) CarBodyMaterial.ForEach(x => x.Dispose());
        }

        private void SetCar(GameObject root, MeshComponent carPaint, MeshComponent carBody)
        {
            // Only a changed root, paint or body swaps cars. A repeat call with the same car only
            // rebinds samplers below.
            if (!ProjectorStarted)
                return;
            if (root != CarRoot || carBody != CarBody || carPaint != CarPaint)
            {
                ReleaseCurrentCar();
                CarRoot = root;
                CarPaint = carPaint;
                CarBody = carBody;
                // The body is given the paint's layer string, so both start from the same
                // _initialLayers.
                _initialLayers = string.IsNullOrEmpty(CarPaint.GameObject.RenderLayers) ? "0" : CarPaint.GameObject.RenderLayers;
                CarPaint.GameObject.RenderLayers = _initialLayers;
                CarBody.GameObject.RenderLayers = _initialLayers;

                // New material lists are copied before the old ones are disposed, and they are
                // grabbed only after being stored.
                var _cpm = CarPaint.Materials.ToList();
                var _cbm = CarBody.Materials.ToList();
                DisposeMaterials();
                CarPaintMaterial = _cpm;
                CarBodyMaterial = _cbm;

                GrabMaterials();
            }

            // Any older backup texture is dropped at once. A new one is recorded when the next
            // DrawAll completes, while backupCarId already names this car.
            backupCarId = CarId;
            ClearBackupDecalSampler();
            foreach (var m in CarPaintMaterial)
            {
                if (m.CurrentTechnique.Contains("Paint_Blur"))
                {
                    // A paint already on a decal technique (SetCar again, or a restart, on the same
                    // car) keeps the original technique captured before.
                    if (_initialTechnique == null || !m.CurrentTechnique.StartsWith(_carDecalTechnique, StringComparison.Ordinal))
                        _initialTechnique = m.CurrentTechnique;
                    m.CurrentTechnique = _carDecalTechnique;
                    // DecalSampler shows the static bake. DecalSampler2 shows the live edit layer
                    // in Edit mode, otherwise the transparent texture.
                    m.GetParameter("DecalSampler").SetValueTexture(_renderTarget[STATIC_RENDER].ColorTexture.Handle);
                    if (Mode == ProjectorMode.Edit)
                    {
                        m.GetParameter("DecalSampler2").SetValueTexture(_renderTarget[LIVE_RENDER].ColorTexture.Handle);
                    }
                    else
                    {
                        m.GetParameter("DecalSampler2").SetValueTexture(_emptyTexture.Handle);
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the shared backup unless it is this projector's live static target, then clears
        /// it in either case.
        /// </summary>
        void ClearBackupDecalSampler() {
            if (backupDecalSampler != null && backupDecalSampler != _renderTarget[STATIC_RENDER])
            {
                backupDecalSampler.Dispose();
            }
            backupDecalSampler = null;
        }

        /// <summary>
        /// Static, so it works without a started projector. It requires the car id to match
        /// backupCarId and the backup to still have a color texture. It returns true once a paint
        /// mesh is found, even if none of its materials use a Paint_Blur technique, and it creates
        /// a new transparent texture on each call.
        /// </summary>
        public static bool SetTextureFromBakup(GameObject root, string carId)
        {
            if (carId != backupCarId || backupDecalSampler?.ColorTexture == null)
                return false;
            var carPaint = root.AllComponents.OfType<MeshComponent>().Where(m => m.GameObject.Name.StartsWith("carpaint", StringComparison.InvariantCulture)).FirstOrDefault();
            if (carPaint != null) {
                var carPaintMaterial = carPaint.Materials.ToList();
                foreach (var m in carPaintMaterial.Where(m => m.CurrentTechnique.Contains("Paint_Blur")))
                {
                    m.CurrentTechnique = _carDecalTechnique;
                    m.GetParameter("DecalSampler").SetValueTexture(backupDecalSampler.ColorTexture.Handle);
                    m.GetParameter("DecalSampler2").SetValueTexture(Texture2D.FromSolidColor(new Color(0f, 0f, 0f, 0f), PixelFormat.A8R8G8B8).Handle);
                }
                return true; 
            } else {
                return false;
            }
        }

		public string FindProjectorTechnique(bool flipped, bool cutout, bool seeThrough, bool map)
		{
            // Builds the key from the flag values. For example, flipped with see-through gives 1 +
            // 2 = 3, "ProjectorUnwrapFlippedSeeThrough". Flipped, cutout and map give 1 + 8 = 9,
            // because cutout is ignored when map is set.
            int lookup = 0;
            if (flipped)
                lookup++;
            if (seeThrough)
                lookup += 2;
            if (cutout && !map)
                lookup += 4;
            if (map)
                lookup += 8;
            return _projectorTechniques[lookup];
		}

		public void SetTexture(Texture texture, int textureId = -1)
		{
			_projectedTexture = texture;
			// A negative id keeps the previous id, as when EnableLiveEditing rebinds the same
			// texture.
			if (textureId >= 0)
			{
				_projectedTextureId = textureId;
            }
			ProjectorMaterial.GetParameter("ProjectedTexture").SetValueTexture(texture.Handle);
		}

        public void SetEmptyTexture()
        {
            ProjectorMaterial.GetParameter("ProjectedTexture").SetValueTexture(_emptyTexture.Handle);
        }

        public void SetColor(Color color)
        {
            ProjectorMaterial.GetParameter("Color").SetValue(new Vector4(color.R, color.G, color.B, color.A));
        }

        public void SetTransform(Vector3 pos, Angle yaw, Angle pitch, Angle roll, float size)
        {
            // Yaw and pitch go on the rig, roll on the child camera, and the camera is snapped
            // back to the rig's origin.
            ProjectorRig.WorldPosition = pos;
            ProjectorRig.LocalRotation = Quaternion.FromYawPitchRoll(yaw, pitch, Angle.Zero);
            Projector.GameObject.LocalRotation = Quaternion.FromYawPitchRoll(Angle.Zero, Angle.Zero, roll);
            Projector.GameObject.LocalPosition = Vector3.Zero;
            Projector.Magnification = size;
            UpdateProjectionMatrix();
        }

        public void SetMirror()
        {
            // Roll comes from the camera's local rotation; the yaw and pitch from that same call
            // are then replaced by the rig's world yaw and pitch. The new position is the owner's
            // world position plus the rig's local offset with X negated. For example, offset (0.4,
            // 1, 2) with yaw 30° and roll 10° becomes (-0.4, 1, 2) with yaw -30° and roll -10°.
            _position = ProjectorRig.WorldPosition;
            Projector.GameObject.LocalRotation.ToYawPitchRoll(ref _yaw, ref _pitch, ref _roll);
            ProjectorRig.WorldRotation.ToYawPitch(out _yaw, out _pitch);
            var flipPos = new Vector3(-ProjectorRig.LocalPosition.X, ProjectorRig.LocalPosition.Y, ProjectorRig.LocalPosition.Z);
            SetTransform(flipPos + GameObject.WorldPosition, _yaw * -1, _pitch, _roll * -1, Projector.Magnification);
        }

        public void ResetMirror()
        {
            SetTransform(_position, _yaw, _pitch, _roll, Projector.Magnification);
        }

		public void SetYawPitch(Angle yaw, Angle pitch)
		{
			ProjectorRig.LocalRotation = Quaternion.FromYawPitchRoll(yaw, pitch, Angle.Zero);
            UpdateProjectionMatrix();
        }

        public void SetRoll(Angle roll)
        {
            Projector.GameObject.LocalRotation = Quaternion.FromYawPitchRoll(Angle.Zero, Angle.Zero, roll);
            UpdateProjectionMatrix();
        }

        public void SetPosition(Vector3 pos)
        {
            ProjectorRig.LocalPosition = pos;
            UpdateProjectionMatrix();
        }

        public void SetSize(float size)
        {
            Projector.Magnification = size;
            UpdateProjectionMatrix();
        }

        public void Flip()
        {
            // In mirror mode pass 1 is always set to the opposite of pass 0.
            _renderPass[0].Flipped = !_renderPass[0].Flipped;
            if (MirrorMode)
                _renderPass[1].Flipped = !_renderPass[0].Flipped;
        }

		public void SeeThrough(bool enabled)
		{
			// Only the mirror pass is updated here. Pass 0 takes its see-through state from
			// EnableLiveEditing or a livery.
			SeeThroughMode = enabled;
			if (MirrorMode)
			{
				_renderPass[1].SeeThrough = SeeThroughMode;
			}
		}

		public void SetFromLivery(CustomizationComponent.Livery livery)
		{
			var pos = new Vector3(livery.X, livery.Y, livery.Z);
			_renderPass[0].Flipped = livery.IsFlipped;
			_renderPass[0].SeeThrough = livery.IsSeeThrough;
			SetYawPitch(Angle.FromDegrees(livery.Yaw), Angle.FromDegrees(livery.Pitch));
			SetRoll(Angle.FromDegrees(livery.Roll));
			SetPosition(pos);
			// Livery size is stored without the car's X scale, so it is multiplied in here and
			// divided out again in GenerateLivery.
			SetSize(livery.Size * CarRoot.AppliedScale.X);
			Texture texture = null;
			// Each image id is loaded from a path relative to the working directory once, then
			// reused from the cache until StopProjector.
			if (!_textureCache.ContainsKey(livery.Image))
			{
				texture = Texture.FromFile("./" + livery.ImageData.Path);
				_textureCache.Add(livery.Image, texture);
			}
			else
			{
				texture = _textureCache[livery.Image];
			}
			texture.WrapMode = TextureWrap.Clamp;
			texture.Bind();
			SetTexture(texture, livery.Image);
			SetColor(Color32.FromARGB(livery.Color).ToColor());
		}

		public List<CustomizationComponent.Livery> GenerateFromLiveRender()
		{
			var liveries = new List<CustomizationComponent.Livery>();
			// The first livery is always the current projector state. A mirrored copy follows only
			// in mirror mode.
			liveries.Add(GenerateLivery(false));
			if (MirrorMode)
			{
				liveries.Add(GenerateLivery(true));
			}
			return liveries;
		}

		private CustomizationComponent.Livery GenerateLivery(bool mirror)
		{
			// Moves the projector to its mirror pose so that the values read below are the
			// mirror's. ResetMirror at the end moves it back.
			if (mirror) SetMirror();
			var livery = new CustomizationComponent.Livery();
			livery.SetPosition(ProjectorRig.LocalPosition);
			Angle yaw = default, pitch = default, roll = default;
			// Roll comes from the camera, while yaw and pitch are overwritten from the rig's local
			// rotation. SetRotation takes them in the order pitch, yaw, roll.
			Projector.GameObject.LocalRotation.ToYawPitchRoll(ref yaw, ref pitch, ref roll);
			ProjectorRig.LocalRotation.ToYawPitch(out yaw, out pitch);
			livery.SetRotation(pitch.Degrees, yaw.Degrees, roll.Degrees);
			livery.Size = Projector.Magnification / CarRoot.AppliedScale.X;
			var flipped = mirror ? !_renderPass[0].Flipped : _renderPass[0].Flipped;
			livery.SetFlag(CustomizationComponent.Livery.LiveryFlag.Flipped, flipped);
			livery.SetFlag(CustomizationComponent.Livery.LiveryFlag.Cutout, CutoutMode);
			livery.SetFlag(CustomizationComponent.Livery.LiveryFlag.SeeThrough, SeeThroughMode);
			livery.Image = _projectedTextureId;
			// Reads back the color last set through SetColor and packs it as an ARGB integer.
			var _color = ProjectorMaterial.GetParameter("Color").GetVector4();
			var color = new Color(_color[0], _color[1], _color[2], _color[3]);
			livery.Color = color.ToColor32().ToARGB();
			if (mirror) ResetMirror();
			return livery;
		}

		public void StartMirrorMode()
		{
			if (!ProjectorStarted)
				return;
            // Mirror mode only works in Edit mode, where the live target exists.
            if (Mode != ProjectorMode.Edit)
            {
                return;
            }
			if (MirrorMode || !ProjectorStarted)
				return;

			// Pass 1 draws onto the live target on top of pass 0 without clearing, flipped
			// opposite to pass 0. Its depth pass writes the shared depth map, and the layers below
			// put both passes on the paint and the depth pass on the body.
			MirrorMode = true;
			_renderPass[1].ClearBuffers = false;
			_renderPass[1].RenderTarget = _renderTarget[LIVE_RENDER];
			_renderPass[1].Flipped = !_renderPass[0].Flipped;
			_renderPass[1].Mirror = true;
			_renderPass[1].SeeThrough = SeeThroughMode;

			_depthPass[1].RenderTarget = _renderTarget[DEPTH_MAP];
			_depthPass[1].Mirror = true;

			CarPaint.GameObject.RenderLayers += string.Format(",{0}", _renderPass[1].RenderLayer);
			CarPaint.GameObject.RenderLayers += string.Format(",{0}", _depthPass[1].RenderLayer);
			CarBody.GameObject.RenderLayers += string.Format(",{0}", _depthPass[1].RenderLayer);
		}

		public void StopMirrorMode()
		{
			if (!MirrorMode || !ProjectorStarted) return;
			MirrorMode = false;
			_renderPass[1].RenderTarget = null;

			_depthPass[1].RenderTarget = null;
			_depthPass[1].Mirror = false;

			// Resets both objects to the initial layers, then re-adds pass 0 only while live
			// editing is on.
			CarPaint.GameObject.RenderLayers = _initialLayers;
			CarBody.GameObject.RenderLayers = _initialLayers;
			if (LiveEditingEnabled)
			{
				CarPaint.GameObject.RenderLayers += string.Format(",{0}", _renderPass[0].RenderLayer);
			}
		}

		public void StartCutoutMode()
		{
			if (!ProjectorStarted)
				return;
            if (Mode != ProjectorMode.Edit)
            {
                return;
            }
			if (CutoutMode || !ProjectorStarted)
				return;
			CutoutMode = true;
            // Only materials exactly on the plain decal technique switch to the cut variant.
            // StopCutoutMode reverses the same swap.
            foreach (var m in CarPaintMaterial)
            {
                if (m.CurrentTechnique == _carDecalTechnique)
                {
                    m.CurrentTechnique = _carDecalCutTechnique;
                }
            }
        }

		public void StopCutoutMode()
		{
			if (!CutoutMode || !ProjectorStarted) return;
			CutoutMode = false;
            foreach (var m in CarPaintMaterial)
            {
                if (m.CurrentTechnique == _carDecalCutTechnique)
                {
                    m.CurrentTechnique = _carDecalTechnique;
                }
            }
        }

		public void EnableLiveEditing(bool enabled)
		{
			if (!ProjectorStarted)
				return;
            if (Mode != ProjectorMode.Edit)
            {
                return;
            }
            // Repeating the current state does nothing. Enabling sends pass 0 to the live target
            // with see-through on and, in mirror mode, rebinds pass 1 and its depth pass.
            // Disabling leaves the live target to be cleared by a queued coroutine.
            if (LiveEditingEnabled == enabled) return;
			LiveEditingEnabled = enabled;
			if (LiveEditingEnabled)
			{
				CarPaint.GameObject.RenderLayers = _initialLayers;
				CarPaint.GameObject.RenderLayers += string.Format(",{0}", _renderPass[0].RenderLayer);
				_renderPass[0].RenderTarget = _renderTarget[LIVE_RENDER];
				_renderPass[0].SeeThrough = true;
				if (MirrorMode)
				{
					_renderPass[1].RenderTarget = _renderTarget[LIVE_RENDER];
					_depthPass[1].RenderTarget = _renderTarget[DEPTH_MAP];
					_depthPass[1].Mirror = true;
					CarPaint.GameObject.RenderLayers += string.Format(",{0}", _renderPass[1].RenderLayer);
					CarPaint.GameObject.RenderLayers += string.Format(",{0}", _depthPass[1].RenderLayer);
                    CarBody.GameObject.RenderLayers += string.Format(",{0}", _depthPass[1].RenderLayer);
                }
                SetTexture(_projectedTexture);
			}
			else
			{
                _renderQueue.Enqueue(ClearLiveRender());
			}
		}

		public int FindLayerAt(Vector2 uv, List<CustomizationComponent.Livery> liveries)
		{
			if (!ProjectorStarted)
                return -1;
            if (Mode != ProjectorMode.Edit)
            {
                return -1;
            }

            // Reads the layer map back to the CPU and picks the pixel under the UV. For a 256x256
            // R32F map, uv (0.5, 0.25) gives pixel (128, 64), index 64 * 256 + 128 = 16512, and at
            // 4 bytes per pixel a byte offset of 66048.
            var layerMap = (Texture2D)(_renderTarget[LAYER_MAP].ColorTexture);
			var buffer = new byte[layerMap.Levels[0].SizeInBytes];
			layerMap.Levels[0].GetPixels(buffer);
			var xy = new Vector2(uv.X * layerMap.Width, uv.Y * layerMap.Height);
			var rawI = (int)xy.Y * layerMap.Width + (int)xy.X;
			var pxSize = layerMap.Levels[0].SizeInBytes / (layerMap.Width * layerMap.Height);
            rawI *= pxSize;
			var pxColor = Color.FromBytes(layerMap.Format, buffer, rawI);
			// The layer is 255 minus the red byte, so red 253 means livery 2. Indices at or past
			// the list count return -1.
			var layerIndex = 255 - pxColor.ToColor32().R;
            if (layerIndex >= liveries.Count) return -1;
            return layerIndex;
		}

		public void DrawLayerMap(List<CustomizationComponent.Livery> liveries, Action callback = null)
		{
			if (!ProjectorStarted)
				return;
            if (Mode != ProjectorMode.Edit)
            {
                return;
            }
            _renderQueue.Enqueue(DrawLayerMapCoroutine(liveries, callback));
        }

        void InitLayerMapPass(int passIndex, byte r, CustomizationComponent.Livery livery)
        {
            // Only the first map pass clears the layer map, and every pass after it draws on top.
            _mapPass[passIndex].ClearBuffers = passIndex == 0;
            _mapPass[passIndex].RenderTarget = _renderTarget[LAYER_MAP];
            _mapPass[passIndex].Livery = livery;
            _mapPass[passIndex].Mirror = false;
            _mapPass[passIndex].Flipped = livery.IsFlipped;
            _mapPass[passIndex].Cutout = false;
            _mapPass[passIndex].SeeThrough = livery.IsSeeThrough;
            _mapPass[passIndex].IsEmpty = false;
            _mapPass[passIndex].LayerMap = true;
            CarPaint.GameObject.RenderLayers += string.Format(",{0}", _mapPass[passIndex].RenderLayer);
        }

        IEnumerator DrawLayerMapCoroutine(List<CustomizationComponent.Livery> liveries, Action callback)
        {
            // Runs over two frames. The first step binds the map passes and appends their layers,
            // then the next frame unbinds the liveries, restores the layers and fires the
            // callback.
            CarPaint.GameObject.RenderLayers = _initialLayers;
            var passIndex = 0;
            // Loops over _mapPass by index and is bounded by its length, so liveries beyond
            // MaxDecals are left out of the map.
            for (var i = 0; i < liveries.Count && i < _mapPass.Length; ++i)
            {
                InitLayerMapPass(passIndex++, (byte)(255 - i), liveries[i]);
            }
            yield return null;

            foreach (var renderPass in _mapPass)
            {
                renderPass.Livery = null;
            }

            CarPaint.GameObject.RenderLayers = _initialLayers;
			// Leaves live editing off, so the next EnableLiveEditing(true) rebuilds the pass 0
			// setup.
			LiveEditingEnabled = false;
            callback?.Invoke();
        }

		public void DrawAll(List<CustomizationComponent.Livery> liveries, string filename = null, Action callback = null)
		{
			if (!ProjectorStarted)
				return;
            // Wraps the callback so that the finished static bake becomes the shared backup before
            // the caller is told.
            _renderQueue.Enqueue(DrawAllCoroutine(liveries, -1, filename, delegate {
                backupDecalSampler = _renderTarget[STATIC_RENDER];
                callback?.Invoke();
			}));
		}

		public void DrawAllExcept(List<CustomizationComponent.Livery> liveries, int layerIndex, Action callback = null)
		{
			if (!ProjectorStarted)
				return;
            // The skipped livery is left out of the static bake. In Edit mode it is drawn alone
            // into the live target.
            _renderQueue.Enqueue(DrawAllCoroutine(liveries, layerIndex, null, callback));
		}

        void InitRenderPass(int passIndex, int renderIndex, CustomizationComponent.Livery livery)
        {
            _renderPass[passIndex].ClearBuffers = passIndex == 0;
            _renderPass[passIndex].RenderTarget = _renderTarget[renderIndex];
            _renderPass[passIndex].Livery = livery;
            _renderPass[passIndex].Mirror = false;
            _renderPass[passIndex].Flipped = livery.IsFlipped;
            // Cutout applies only to the static bake (index 0). Live-target passes always ignore
            // it.
            _renderPass[passIndex].Cutout = (renderIndex == 0) && livery.IsCutout;
            _renderPass[passIndex].SeeThrough = livery.IsSeeThrough;
            _renderPass[passIndex].IsEmpty = false;
            _renderPass[passIndex].LayerMap = false;
            // The pass is marked pending, and DrawAllCoroutine yields until no render pass is
            // still marked.
            _renderPass[passIndex].WaitForRender = true;
            CarPaint.GameObject.RenderLayers += string.Format(",{0}", _renderPass[passIndex].RenderLayer);
        }


        void InitRenderDepthPass(int passIndex, CustomizationComponent.Livery livery)
        {
            // Every depth pass writes the one shared depth map and is put on both the paint and
            // the body.
            _depthPass[passIndex].RenderTarget = _renderTarget[DEPTH_MAP];
            _depthPass[passIndex].Livery = livery;
            _depthPass[passIndex].Mirror = false;
            CarPaint.GameObject.RenderLayers += string.Format(",{0}", _depthPass[passIndex].RenderLayer);
            CarBody.GameObject.RenderLayers += string.Format(",{0}", _depthPass[passIndex].RenderLayer);
        }

        IEnumerator DrawAllCoroutine(List<CustomizationComponent.Livery> liveries, int exceptLayer, string filename, Action callback)
        {
            // Renders with the car at identity rotation and with its local scale divided by its
            // applied scale (for example, local 2 with applied 3 becomes 2/3). Both are restored
            // before the callback.
            var prevCarRotation = CarRoot.LocalRotation;
            CarRoot.LocalRotation = Quaternion.FromYawPitchRoll(Angle.Zero, Angle.Zero, Angle.Zero);
            var prevCarScale = CarRoot.LocalScale;
            CarRoot.LocalScale = CarRoot.LocalScale / CarRoot.AppliedScale;
            CarPaint.GameObject.RenderLayers = _initialLayers;
            CarBody.GameObject.RenderLayers = _initialLayers;
            var passIndex = 0;
            // passIndex counts only used slots, so the liveries stay packed. For example, three
            // liveries with exceptLayer 1 use slots 0 and 1 for liveries 0 and 2, and slot 2 for
            // the live pass.
            for (var i = 0; i < liveries.Count && i < _renderPass.Length; ++i) {
                if (i == exceptLayer) {
                    continue;
                }

                InitRenderDepthPass(passIndex, liveries[i]);
                InitRenderPass(passIndex, STATIC_RENDER, liveries[i]);
                passIndex++;
            }
            // With nothing to draw, a single empty pass still clears the static target.
            if (passIndex == 0)
            {
                CarPaint.GameObject.RenderLayers += string.Format(",{0}", _renderPass[passIndex].RenderLayer);
                _renderPass[passIndex].ClearBuffers = true;
                _renderPass[passIndex].RenderTarget = _renderTarget[STATIC_RENDER];
                _renderPass[passIndex].Livery = null;
                _renderPass[passIndex].IsEmpty = true;
                _renderPass[passIndex].WaitForRender = true;
                passIndex++;
            }

            // In Edit mode the live target is either given the excepted livery or cleared by an
            // empty pass, in the slot after the static passes.
            if (Mode == ProjectorMode.Edit)
            {
                if (exceptLayer != -1)
                {
                    InitRenderDepthPass(passIndex, liveries[exceptLayer]);
                    InitRenderPass(passIndex, LIVE_RENDER, liveries[exceptLayer]);
                }
                else
                {
                    CarPaint.GameObject.RenderLayers += string.Format(",{0}", _renderPass[passIndex].RenderLayer);
                    _renderPass[passIndex].ClearBuffers = true;
                    _renderPass[passIndex].RenderTarget = _renderTarget[LIVE_RENDER];
                    _renderPass[passIndex].Livery = null;
                    _renderPass[passIndex].IsEmpty = true;
                    _renderPass[passIndex].WaitForRender = true;
                }
            }

            // Waits a frame at a time until no render pass is pending, or until ClearRenderQueue
            // starts draining.
            while (_renderPass.Where(rp => rp.WaitForRender).Count() > 0 && !_clearingRenderQueue)
            {
                yield return null;
            }

            foreach (var renderPass in _renderPass)
            {
                renderPass.Livery = null;
                renderPass.RenderTarget = null;
            }
            foreach (var renderPass in _depthPass)
            {
                renderPass.Livery = null;
                renderPass.RenderTarget = null;
            }
            // Puts passes 0 and 1 back to the defaults the live-edit and mirror code expect, with
            // pass 1 as the mirror flipped opposite to pass 0.
            _renderPass[0].ClearBuffers = true;
            _renderPass[0].Flipped = false;
            _renderPass[0].Cutout = false;
            _renderPass[0].Mirror = false;
            _renderPass[0].SeeThrough = false;
            _renderPass[0].IsEmpty = false;
            _renderPass[1].ClearBuffers = false;
            _renderPass[1].Flipped = !_renderPass[0].Flipped;
            _renderPass[1].Cutout = false;
            _renderPass[1].Mirror = true;
            _renderPass[1].SeeThrough = false;
            _renderPass[1].IsEmpty = false;

            CarPaint.GameObject.RenderLayers = _initialLayers;
            CarBody.GameObject.RenderLayers = _initialLayers;
            LiveEditingEnabled = false;
            if (!string.IsNullOrEmpty(filename))
            {
                // With a file name, the static bake is saved as R8G8B8.
                _renderTarget[STATIC_RENDER].SaveToFile(filename, PixelFormat.R8G8B8);
			}
            CarRoot.LocalRotation = prevCarRotation;
            CarRoot.LocalScale = prevCarScale;
            callback?.Invoke();
        }

        IEnumerator ClearLiveRender()
        {
            // The first step clears the live target through pass 0 with an empty projected texture
            // and pass 1 detached. The next frame restores the paint layers and unbinds pass 0.
            CarPaint.GameObject.RenderLayers = _initialLayers;
            CarBody.GameObject.RenderLayers = _initialLayers;
            CarPaint.GameObject.RenderLayers += string.Format(",{0}", _renderPass[0].RenderLayer);
            _renderPass[0].ClearBuffers = true;
            _renderPass[0].RenderTarget = _renderTarget[LIVE_RENDER];
            _renderPass[1].RenderTarget = null;
            SetEmptyTexture();
            yield return null;
            CarPaint.GameObject.RenderLayers = _initialLayers;
            _renderPass[0].RenderTarget = null;
        }

		private void UpdateProjectionMatrix()
		{
			// Uploads view times projection and the camera's world position. ProjectorDir is the
			// camera's front vector rotated by the car paint's world rotation, and it is updated
			// only while the paint exists and is enabled.
			ProjectorMaterial.GetParameter("Projector").SetValue(Projector.View * Projector.Projection);
			ProjectorMaterial.GetParameter("ProjectorPos").SetValue(Projector.GameObject.WorldPosition);
            if (CarPaint != null && CarPaint.Enabled)
               ProjectorMaterial.GetParameter("ProjectorDir").SetValue(CarPaint.GameObject.WorldRotation * Projector.GameObject.Front);
		}
    }
}
