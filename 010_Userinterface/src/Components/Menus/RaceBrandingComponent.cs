/*
 * Maps race branding (a maker's logo, banner, flag, billboard icon or billboard background colour)
 * onto a material parameter, or swaps a child object for a spawned template. The car make comes
 * from the active racing event in tycoon mode, or from the player's race chapter car otherwise; an
 * event's override maker takes precedence over that make. Textures are shared between all
 * instances through a static cache keyed by branding type, where each instance registers itself on
 * the handler and the texture is disposed when the handler reports its last user removed.
 * Instances reapply when activated, on refresh and whenever the event manager reports a state
 * change.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using EngOnline = EngineOnline.Engine;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Data;
using Game.Data.Cars;
using Game.Online;
using Game.Data.Cars.Extensions;
using Game.Utils.Extensions;
using Game.Data.MiniGameEvents.Extensions;
using Game.Data.SemEvents;

namespace UserInterface.Components.Menus
{
    public class RaceBrandingComponent : Ixtarex.Engine.Component
    {
        public enum RaceBrandingDataId
        {
            Flag = 0,
            Logo = 1,
            Banner = 2,
            BillboardIcon = 3,
            BillboardBgColor = 4
        }

        [Browsable(true)]
        public RaceBrandingDataId BrandingType { get; set; } = RaceBrandingDataId.Logo;

        [Browsable(true)]
        [VisibleIf("IsUsingMeshTexture")]
        public MaterialComponent MeshMaterial { get; set; }
        /// <summary>
        /// Shared by every instance with the same BrandingType, so replacing or clearing an entry
        /// affects all of them; HandlerId holds the path or colour string the texture was built
        /// from.
        /// </summary>
        private static Dictionary<RaceBrandingDataId, SponsorMesh.TextureHandler> s_textures = new Dictionary<RaceBrandingDataId, SponsorMesh.TextureHandler>();


        [Browsable(true)]
        [VisibleIf("IsUsingMeshTexture")]
        public string ParameterName { get; set; } = "DiffuseSampler";


        [Browsable(true)]
        [VisibleIf("IsTemplate")]
        public GameObject ObjToSwap { get; set; }

        [Browsable(true)]
        public bool OnlyBrandSE { get; set; } = false;

        public bool IsTexture => BrandingType == RaceBrandingDataId.Banner || BrandingType == RaceBrandingDataId.BillboardIcon || BrandingType == RaceBrandingDataId.Logo || BrandingType == RaceBrandingDataId.Flag;
        public bool IsTemplate => false;
        public bool IsColor => BrandingType == RaceBrandingDataId.BillboardBgColor;

        public bool IsUsingMeshTexture => IsTexture || IsColor;


        /// <summary>
        /// Original object, disabled and detached from the swap slot while a template is spawned,
        /// together with the local transform that each spawned copy receives.
        /// </summary>
        private GameObject initialObj = null;
        private Vector3 initialPos = Vector3.Zero;
        private Quaternion initialRotation = Quaternion.Identity;
        private Vector3 initialScale = Vector3.Zero;

        public override void OnActivate()
        {
            base.OnActivate();

            // If the event manager client is not loaded yet, branding is applied now from the
            // current mini-game data, then applied again and the state listener attached once the
            // client loads.
            var evtMgr = EventManagerComponent.SafeLoader.Client;

            if (evtMgr == null)
            {
                Apply(World.CurrentMiniGameComponent()?.Data as RacingEventV2);
                EventManagerComponent.SafeLoader.OnClientLoad((mgr) =>
                {
                    Apply((mgr.ActiveEvent as RacingEventComponent)?.Event as RacingEventV2);
                    mgr.OnStateChanged += OnEventStateChange;
                });
            }
            else
            {
                Apply((evtMgr.ActiveEvent as RacingEventComponent)?.Event as RacingEventV2);
                evtMgr.OnStateChanged += OnEventStateChange;
            }
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            // Releases this instance's share of the cached texture before unsubscribing, so the
            // texture is disposed once no instance uses it.
            UnMapMaterial();

            var evtMgr = EventManagerComponent.SafeLoader.GetInst(this);
            if (evtMgr != null) {
                evtMgr.OnStateChanged -= OnEventStateChange;
            }
        }

        private void OnEventStateChange(EventManagerComponent mgr, EventComponent ev, EventComponent.EEventState oldState)
        {
            // Only an event in progress supplies branding; any other state calls Apply with null,
            // which with OnlyBrandSE returns early and in tycoon mode finds no make, leaving the
            // current mapping untouched.
            Apply(ev != null && ev.State == EventComponent.EEventState.InProgress ? (mgr?.ActiveEvent as RacingEventComponent)?.Event as RacingEventV2 : null);
        }

        /// <summary>
        /// Override maker fields win over the car make field by field; for example an override
        /// maker with no Logo falls back to the make's Img, and Logo and BillboardIcon share that
        /// fallback.
        /// </summary>
        private string GetTexture(CarMake maker, RacingEventV2 evt)
        {
            switch (BrandingType)
            {
                case RaceBrandingDataId.Logo:
                    return evt?.OverrideMaker?.Logo ?? maker?.Img;
                case RaceBrandingDataId.Banner:
                    return evt?.OverrideMaker?.Banner ?? maker?.Banner;
                case RaceBrandingDataId.BillboardIcon:
                    return evt?.OverrideMaker?.BillboardIcon ?? maker?.Img;
                case RaceBrandingDataId.Flag:
                    return evt?.OverrideMaker?.Flag ?? maker?.Flag;
                default:
                    break;
            }
            return "";
        }

        private string GetTemplate(CarMake maker, RacingEventV2 evt)
        {
            switch (BrandingType)
            {
                default:
                    break;
            }
            return "";
        }

        private string GetColor(CarMake maker, RacingEventV2 evt)
        {
            switch (BrandingType)
            {
                case RaceBrandingDataId.BillboardBgColor:
                    {
                        // The string is parsed later as hexadecimal ARGB.
                        return evt?.OverrideMaker?.BillboardColor ?? maker?.BillboardColor;
                    }
                default:
                    break;
            }
            return "";
        }

        string currentTemplateSpawn;

        /// <summary>
        /// An empty template path restores the stashed original to its parent, re-enables it and
        /// destroys the spawned object; a path spawns a new object from file under the current
        /// parent. Requires ObjToSwap and its parent to be non-null, which SpawnTemplateInternal
        /// checks.
        /// </summary>
        protected void ChangeTemplate()
        {
            if (string.IsNullOrEmpty(currentTemplateSpawn))
            {
                if (initialObj != null)
                {
                    initialObj.Parent = ObjToSwap.Parent;
                    initialObj.Enabled = true;
                    ObjToSwap.Parent = null;
                    ObjToSwap.Destroy();
                    ObjToSwap = initialObj;
                    initialObj = null;
                }
                return;
            }

            var parent = ObjToSwap.Parent;
            // Only the first swap stashes the original, so later swaps still reuse the original
            // transform rather than that of the previous spawn.
            if (initialObj == null)
            {
                initialPos = ObjToSwap.LocalPosition;
                initialRotation = ObjToSwap.LocalRotation;
                initialScale = ObjToSwap.LocalScale;
                initialObj = ObjToSwap;
                initialObj.Enabled = false;
            }

            // The previous spawn is detached from the parent here rather than destroyed.
            ObjToSwap.Parent = null;
            ObjToSwap = parent.AddGameObjectFromFile(currentTemplateSpawn,
               initialObj.Name + "_spawn",
               null, null, CreateOptions.None);

            // Kept out of saved scene data, since it is recreated from the template path.
            ObjToSwap.CanSave = false;

            ObjToSwap.LocalPosition = initialPos;
            ObjToSwap.LocalRotation = initialRotation;
            ObjToSwap.LocalScale = initialScale;
        }

        static SemaphoreSlim mutex = new SemaphoreSlim(1, 1);
        [Verb("Refresh")]
        public void Refresh() => Apply((EventManagerComponent.SafeLoader.GetInst(this)?.ActiveEvent as RacingEventComponent)?.Event as RacingEventV2);

        private void Apply(RacingEventV2 evt = null)
        {
            if (evt == null && OnlyBrandSE) return;

            // Without a game client this counts as tycoon mode, taking the make from the event's
            // car.
            bool isApplyFT = ((EngOnline.ClientModeExtension.GetClient(World) as GameClientComponent)?.IsTycoon ?? true);
            CarMake make = null;
            if (isApplyFT)
            {
                make = evt?.EventCarInfo?.Data?.CarMake;
            }
            else
            {
                var racingChapter = World.GetRacingProgression()?.GetRaceChapter();
                // With OnlyBrandSE, branding applies only while the current chapter is a special
                // event.
                if (OnlyBrandSE && (racingChapter == null || racingChapter.Type != ChapterType.SpecialEvent))
                {
                    // current chapter is not SE
                    return;
                }
                make = racingChapter?.PlayerCarID?.ToCar()?.CarMake;
            }

            // After 500 ms the code continues even without the semaphore, and releases it only if
            // it was taken.
            bool entered = mutex.Wait(500);
            try
            {
            if (IsTexture)
            {
                string tex = GetTexture(make, evt);
                if (!string.IsNullOrEmpty(tex))
                {
                    // A cached entry built from a different path is cleared for every instance
                    // before the new texture is loaded, since the cache holds one texture per
                    // branding type.
                    if (s_textures.Keys.Contains(BrandingType) && s_textures[BrandingType].HandlerId != tex)
                    {
                        UnMapAllMaterial();
                    }
                    ApplytextureInternal(tex);
                }
            }
            else if (IsTemplate)
            {
                string temp = GetTemplate(make, evt);
                // In tycoon mode an empty template is still passed on, which restores the original
                // object.
                if (!string.IsNullOrEmpty(temp) || isApplyFT)
                {
                    SpawnTemplateInternal(temp);
                }
            }
            else if (IsColor)
            {
                string color = GetColor(make, evt);
                if (!string.IsNullOrEmpty(color))
                {
                    if (s_textures.Keys.Contains(BrandingType) && s_textures[BrandingType].HandlerId != color)
                    {
                        UnMapAllMaterial();
                    }
                    ApplyColorInternal(color);
                }
            }
            }
            finally
            {
                if (entered) mutex.Release();
            }
        }

        private void ApplytextureInternal(string texturePath)
        {
            if (MeshMaterial != null)
            {
                Texture tex;
                // A cached texture is reused and this instance is added as one of its users;
                // otherwise the file is loaded only if the stream reports it exists, and a missing
                // file leaves no entry, so MapMaterial then changes nothing.
                if (s_textures.Keys.Contains(BrandingType))
                {
                    var handler = s_textures[BrandingType];

                    handler.AddHandler(this);

                    tex = handler.Texture;
                }
                else
                {
                    if (TalrolinStream.Exists(texturePath))
                    {
                        tex = Texture.FromFile(texturePath, Texture.CreateOptions.Default);
                        if (tex != null)
                        {
                            s_textures.Add(BrandingType, new SponsorMesh.TextureHandler(tex, texturePath).AddHandler(this));
                        }
                    }
                }
                MapMaterial();
            }
        }

        private void ApplyColorInternal(string colorStr)
        {
            if (MeshMaterial != null)
            {
                Texture tex;
                if (s_textures.Keys.Contains(BrandingType))
                {
                    var handler = s_textures[BrandingType];

                    handler.AddHandler(this);

                    tex = handler.Texture;
                }
                else
                {
                    try
                    {
                        // Base-16 parse, for example "FF336699" gives 0xFF336699; a malformed
                        // string throws and the empty catch leaves the colour unmapped.
                        uint colInt = System.Convert.ToUInt32(colorStr, 16);
                        tex = Texture2D.FromSolidColor(Color32.FromARGB(colInt), Ixtarex.Engine.PixelFormat.RGB8);
                        if (tex != null)
                        {
                            s_textures.Add(BrandingType, new SponsorMesh.TextureHandler(tex, colorStr).AddHandler(this));
                        }
                    }
                    catch { }
                }

                MapMaterial();
            }
        }

        private void UnMapMaterial()
        {
            if (MeshMaterial?.Material != null && s_textures.Keys.Contains(BrandingType))
            {
                var handle = s_textures[BrandingType];

                // The texture is disposed and uncached only when RemoveHandler returns true;
                // otherwise other instances still hold it.
                if (handle.RemoveHandler(this))
                {
                    handle.Texture.Dispose();
                    s_textures.Remove(BrandingType);
                }
            }

        }

        private void UnMapAllMaterial()
        {
            if (s_textures.Keys.Contains(BrandingType))
            {
                var handle = s_textures[BrandingType];
                handle.CLear();
                s_textures.Remove(BrandingType);
            }
        }

        private void MapMaterial()
        {
            if (MeshMaterial?.Material != null && s_textures.Keys.Contains(BrandingType))
            {
                var handle = s_textures[BrandingType];
                if (string.IsNullOrEmpty(ParameterName)) ParameterName = "DiffuseSampler";
                // The material refers to the texture by its name, not by the object.
                MeshMaterial.SetPropertyValue(ParameterName, handle.Texture.Name);
            }
        }

        private void SpawnTemplateInternal(string templatePath)
        {
            if (ObjToSwap?.Parent != null)
            {
                // Respawns only when the path changes, or always for a null path.
                if (templatePath != currentTemplateSpawn
                    || templatePath == null)
                {
                    currentTemplateSpawn = templatePath;
                    ChangeTemplate();
                }
            }
        }
    }
}
