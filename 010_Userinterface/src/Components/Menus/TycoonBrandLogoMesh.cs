/*
 * Renders the player's empire logo into textures and binds them to mesh materials. Two static
 * logo/texture pairs, one built with the 3D composite flag and one without, are shared by every
 * instance, and Use3dComposite picks which pair an instance binds. Refreshes come from scene
 * loads, profile logo changes or the Refresh verb and are posted to the application's
 * synchronisation context. The logo data comes from the visited player, a fixed AI logo, or the
 * local profile. Each refresh raises a per-pair counter so OnPostRender clears the logo's texture
 * a few render calls later.
 */
using Game.Components.PlayerProfile;
using Game.Online;
using Ixtarex.Engine;
using Ixtarex.Util;
using UserInterface.Drawing;
using UserInterface.Menus.EmpireBrand;
using System.ComponentModel;
using System.Threading;
using Game.Data.Misc;
using EngineOnline.OnlinePlatform;

namespace UserInterface.Components.Menus
{
    [ComponentAttribute("Buildings/", false)]
    public class TycoonBrandLogoMesh : Ixtarex.Engine.Component
    {
        /// <summary>
        /// These pairs are static and created lazily by the first apply, so all instances draw the
        /// same logo.
        /// </summary>
        protected static EmpireLogo _logo = null;
        protected static EmpireLogo _logoReflection = null;
        protected static DisplayObjectToTexture _displayTexture = null;
        protected static DisplayObjectToTexture _displayTextureReflection = null;

        /// <summary>
        /// Post-render calls left before ClearTexture. Each refresh adds 2 and any instance's
        /// OnPostRender decrements, so one refresh clears after two render calls.
        /// </summary>
        protected static int _clearLogoTextureAfterDraw = 0;
        protected static int _clearLogoTextureAfterDrawReflection = 0;

        [Browsable(true)]
        public MaterialComponent MeshMaterial
        {
            get;
            set;
        }

        [Browsable(true)]
        public string ParameterName { get; set; } = "DiffuseSampler";

        /// <summary>
        /// MecanoBrandLogoMesh overrides this to always return false and ignore the setter.
        /// </summary>
        public virtual bool Use3dComposite { get; set; } = false;

        public override void OnActivate()
        {
            base.OnActivate();
            World.LoadedScene += Scene_LoadedScene;
            // Subscribing and the first mapping wait until the profile loads; the Destroyed check
            // skips components destroyed before then.
            Game.Components.PlayerProfile.PlayerProfileComponent.SafeLoader.OnClientLoad(prof =>
            {
                if (!Destroyed)
                {
                    prof.OnEmpireLogoChanged += OnEmpireLogoChanged;
                    MapMaterial();
                    ApplylogoChanged();
                }
            });
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            UnMapMaterial();

            PlayerProfileComponent profile = Game.Components.PlayerProfile.PlayerProfileComponent.SafeLoader.GetInst(this);
            World.LoadedScene -= Scene_LoadedScene;
            if (profile != null)
            {
                profile.OnEmpireLogoChanged -= OnEmpireLogoChanged;
            }
        }

        public void Scene_LoadedScene(object sender, System.EventArgs e)
        {
            ApplylogoChanged();
        }

        void OnEmpireLogoChanged(PlayerProfileComponent.EmpireLogoData logoData)
        {
            ApplylogoChanged();
        }

        [Verb("Refresh")]
        public void ApplylogoChanged() => ApplylogoChanged(false);

        public void ApplylogoChanged(bool forceRefresh)
        {
            // Posting defers the work, so Destroyed is checked again when it runs.
            GameApplication.Instance.Context.Post(x =>
            {
                if (!Destroyed)
                {
                    PlayerProfileComponent.EmpireLogoData logoData = null;
                    GameClientComponent client = EngineOnline.Engine.ClientModeExtension.GetClient(World) as GameClientComponent;
                    // A visited AI uses the BrandLogoHenry parts, with fixed fallbacks when a part
                    // is missing. Another visited player's logo is parsed from the "EmpireLogo"
                    // matcher string, which may be empty.
                    if (client.VisitedPlayer)
                    {
                        if (client.VisitAI)
                        {
                            logoData = new PlayerProfileComponent.EmpireLogoData(BrandLogoHenry.Background?.Image ?? 6,
                                BrandLogoHenry.Icon?.Image ?? 2,
                                BrandLogoHenry.Background?.Colour ?? 4,
                                BrandLogoHenry.Icon?.Colour ?? 13);
                        }
                        else
                        {
                            string f = client.CurrentMatchers?.SafeGetString("EmpireLogo", string.Empty);
                            logoData = new PlayerProfileComponent.EmpireLogoData(f);
                        }
                    }
                    else
                    {
                        // Outside a visit, the local player's own profile supplies the logo.
                        var playerProfile = World.GetProfileComponent<PlayerProfileComponent>(Credential.Me);

                        logoData = playerProfile?.EmpireLogo;
                    }
                    if (logoData != null)
                        ApplylogoChanged(ref logoData, forceRefresh);
                }
            }, null);
        }

        private static SemaphoreSlim mutex = new SemaphoreSlim(1, 1);

        private void ApplylogoChanged(ref PlayerProfileComponent.EmpireLogoData logoData, bool forceRefresh)
        {
            // Both pairs are updated under the shared semaphore, the reflection pair first.
            mutex.Wait(500);
            ApplylogoChanged(ref logoData, ref _logoReflection, ref _displayTextureReflection, forceRefresh, true);
            ApplylogoChanged(ref logoData, ref _logo, ref _displayTexture, forceRefresh, false);
            mutex.Release();
        }

        /// <summary>
        /// The first call creates the logo and its texture; later calls redraw only when forced or
        /// when the logo data compares unequal. Without a material, the pair is still created so it
        /// exists, but nothing is bound.
        /// </summary>
        private void ApplylogoChanged(ref PlayerProfileComponent.EmpireLogoData logoData, ref EmpireLogo logo, ref DisplayObjectToTexture texture, bool forceRefresh, bool use3dComposite)
        {
            if (MeshMaterial != null)
            {
                if (logo == null)
                {
                    logo = new EmpireLogo(logoData, use3dComposite);
                    texture = new DisplayObjectToTexture(logo, null, null, null, true);
                }
                else
                {
                    if (forceRefresh || logo.LogoData != logoData)
                    {
                        //if we want to support editor changes this would have to be in the main thread
                        logo.LogoData = logoData;
                        texture.UpdateTexture();
                    }
                }

                MapMaterial();
            }
            else //on editor there isnt an assigned material, we assume Mecanoo for this use case
            {
                if (logo == null)
                {
                    logo = new EmpireLogo(logoData, use3dComposite);
                    texture = new DisplayObjectToTexture(logo, null, null, null, true);
                }
            }
            // The counter grows on every call, even without a redraw, so repeated refreshes
            // postpone the clearing.
            if (use3dComposite)
                _clearLogoTextureAfterDrawReflection += 2;
            else
                _clearLogoTextureAfterDraw += 2;
        }

        protected virtual void UpdatePersonalChange()
        {
            //Implementation of derived class
        }

        public override void OnPostRender(RenderInfo renderInfo)
        {
            base.OnPostRender(renderInfo);
            if (_clearLogoTextureAfterDraw > 0)
            {
                // Pre-decrement means ClearTexture runs exactly once, when the count reaches zero.
                if (--_clearLogoTextureAfterDraw == 0)
                    _logo.ClearTexture();
            }
            if (_clearLogoTextureAfterDrawReflection > 0)
            {
                if (--_clearLogoTextureAfterDrawReflection == 0)
                    _logoReflection.ClearTexture();
            }
        }

        private void UnMapMaterial()
        {
            // Unbinds only the pair this instance uses.
            DisplayObjectToTexture texture = Use3dComposite ? _displayTextureReflection : _displayTexture;
            if (MeshMaterial != null && texture != null)
            {

                texture.UnbindMaterial(MeshMaterial.Material);
            }
        }

        private void MapMaterial()
        {
            if (MeshMaterial != null && !MeshMaterial.Destroyed)
            {
                DisplayObjectToTexture texture = Use3dComposite ? _displayTextureReflection : _displayTexture;
                if (texture != null)
                {
                    texture.SetMaterial(MeshMaterial.Material, ParameterName);
                }
                // Runs after every binding attempt on a live material, even when the texture is
                // not yet created.
                UpdatePersonalChange();
            }
        }
    }
}
