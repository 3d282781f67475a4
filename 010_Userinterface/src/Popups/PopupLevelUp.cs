/*
 * Plays a full-screen level-up sequence and then shows a recap of what the new levels unlock.
 * ElementsSetup builds the display tree and loads bitmaps into SetupTask, and Show waits on that
 * task before it fills the recap box and starts the animation, so setup must run first. The
 * animation is a chain of tween callbacks: StartAnimation, then MakeGlowVisible and StartAnimPart2
 * from the glow tween, then ShowMakeUnlock, an optional car-make panel, ShowRecap, and finally
 * OnAnimDone, which lets the player close the recap. Laser bitmaps are borrowed from a static
 * cache and handed back by FreeLasers from Hide or Destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UserInterface.Utilities;
using UserInterface.Controls;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Assets;
using UserInterface.Popups.LevelUp;

using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.VFX;

using Game.Components.PlayerProfile;
using Game.Utils;
using Game.Utils.Extensions;
using EngineOnline;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.VSS;
using Ixtarex.Aspects;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using BlendMode = Ixtarex.Engine.UI.Flash.Display.BlendMode;

namespace UserInterface.Popups
{
	public partial class PopupLevelUp : PopupBase, IFastAccess
    {
        /// <summary>
        /// Null when the popup data or its payload is not a PopupLevelUpArgs; _ShowAsync reads
        /// OldLevel and Level from it with no null check.
        /// </summary>
        public PopupLevelUpArgs Args => data?.Data as PopupLevelUpArgs;

		TextBase _levelUpLabel;
        Sprite _levelBox;
        Sprite _lensFlareContainer;
        Sprite _lensFlareFGContainer;

        TextBase _levelValue;
        BitmapBase _levelAsset;
        BitmapBase _levelAssetGlow;
        BitmapBase _levelBoxExplosion;

        Sprite _levelLensFlare;

        RectangleSprite _blocker;
        List<BitmapBase> _laserList;
        List<Sprite> _lensFlareList;

        PlayerProfileBridge _playerBridge;
        List<PlayerProfileComponent.ILevelUpInfo> _unlockedItems;
        LevelUpUnlockBox _levelUpUnlockBox;

        Tween _levelBoxGlowTween;
        Tween _titleTween;
        Tween _levelUnLockBoxTween;
        Tween _lensFlareFGContainerTween;
        Tween _animLensContainer;

        WorldDisplay mc_ModelsHolder;//models holder
        WorldDisplay _bgHolder;//vfxHolder
        VFX _bgVfx;
        VFX _rewardRevealVfx;

        const int NUM_LASERS = 4;

        /// <summary>
        /// Shared by every instance: CreateLasers moves all cached lasers into one popup and
        /// empties the cache, and FreeLasers moves them back, so only one popup holds them at a
        /// time. A popup created while the cache is empty gets no lasers, and the laser loops in
        /// AlignAsset and StartAnimation then do nothing.
        /// </summary>
        private static readonly List<BitmapBase> s_lasersCache = new List<BitmapBase>(NUM_LASERS);

        ProjectUnlockAnim _animUnlockProject;
        MakeUnlockPopup _makeUnlock;
        int _currentProjectIndex;

        AudioGlobalActorComponent _audioGlobalActorComponent;

        public PopupLevelUp()
		{
			Name = "PopupLevelUp";
		}

        Task ShowTask { get; set; }

        public override void Show(PopupData data)
        {
            base.Show(data);
            // Show returns at once; the async sequence continues in the background after base.Show
            // has run.
            ShowTask = _ShowAsync();
        }

        private async Task _ShowAsync()
        {
            // SetupTask comes from ElementsSetup, so ElementsSetup must have run before Show;
            // waiting on it guarantees that _playerBridge, _levelUpUnlockBox and every loaded
            // bitmap exist before they are used below.
            await SetupTask;

            // The lower bound is one past the old level, e.g. OldLevel 4 and Level 6 ask for
            // features from 5 to 6. The list is kept because Hide later reads it to pay out
            // currency tokens.
            _unlockedItems = _playerBridge.GetUnlockedFeatures(Args.OldLevel + 1, Args.Level);
            _levelUpUnlockBox.SetContent(_unlockedItems);

            // The freemium bar ignores input while the popup plays; Hide turns it back on.
            Root.LayerFreemiumBar.MouseChildren = Root.LayerFreemiumBar.MouseEnabled = false;
            StartAnimation();

            // With the quick level-up debug flag set, a tap anywhere on the stage closes the popup
            // at once, skipping the sequence.
            if (MenuUtils.s_dbgToggleQuickLevelUp)
                Stage.TouchTap += OnStageTap;
        }

        private void OnStageTap(object sender, TouchEventArgs touchEvent)
        {
            OnClose(null, null);
        }

        protected override void Destroy(object sender, EventArgs e)
        {
            base.Destroy(sender, e);
            // A popup that leaves the stage with its root (a race's, as the race ends) has no Hide: its
            // lasers go back to the cache and its tweens stop here, as Hide does, or they run on its disposed
            // children.
            FreeLasers();
            _levelBoxGlowTween?.Stop();
            _lensFlareFGContainerTween?.Stop();
            _titleTween?.Stop();
            _levelUnLockBoxTween?.Stop();
            this.UnloadVFX(ref _rewardRevealVfx);
            this.UnloadVFX(ref _bgVfx);
            // Removes the handler that OnFadeInUnlockBoxComplete attaches; removing a handler that
            // was never attached does nothing.
            _levelUpUnlockBox.OnAnimationDone -= OnAnimDone;
            mc_ModelsHolder.Dispose();
            _bgVfx = null;
            _rewardRevealVfx = null;
        }

        private Task SetupTask { get; set; }

        protected override void ElementsSetup()
		{
            base.ElementsSetup();
            SetupTask = _ElementsSetupAsync();
        }

        private async Task _ElementsSetupAsync()
        {
            // Each bitmap is created first and its load is awaited further down, just before the
            // code that sizes it from its natural dimensions.
            _levelAsset = new BitmapBase(levelup.img_level_big);
            var stageBounds = LocalViewport;

            _playerBridge = Root.GetBridge<PlayerProfileBridge>();

            // The blocker covers the whole viewport at 0.75 alpha and dims everything beneath the
            // popup.
            _blocker = new RectangleSprite(stageBounds, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black);
            _blocker.Alpha = 0.75f;
            _blocker.Tint(1388099, 100);
            AddChild(_blocker);

            _bgHolder = new WorldDisplay();
            _bgHolder.Name = "mc_vfxHolder";
            _bgHolder.MouseChildren = false;
            _bgHolder.MouseEnabled = false;
            AddChild(_bgHolder);

            // Lasers are added after the background VFX holder and before the models holder, so
            // they draw above the blue-line background but below the level-up VFX.
            CreateLasers();

            mc_ModelsHolder = new WorldDisplay();
            mc_ModelsHolder.Name = "mc_vfxHolder";
            mc_ModelsHolder.MouseChildren = false;
            mc_ModelsHolder.MouseEnabled = false;
            AddChild(mc_ModelsHolder);

            _levelUpLabel = new TextBase();
            _levelUpLabel.Name = "_levelUpLabel";
            // Because the label spans the full viewport width with centered text, the title stays
            // centered; StartAnimation reads this X as the position the title slides back to.
            _levelUpLabel.Width = stageBounds.Width;
            _levelUpLabel.FontName = "rajdhani_semibold";
            _levelUpLabel.Align = TextFormatAlign.Center;
            _levelUpLabel.FontSize = 200;
            _levelUpLabel.Text = "menu.LEVEL_UP".LocString();
            _levelUpLabel.X = stageBounds.X;
            AddChild(_levelUpLabel);

            // Two glows in the same blue are layered: a soft wide blur of 50 at strength 2 and a
            // tight blur of 5 at strength 3.5.
            GlowFilter bright = new GlowFilter(new Ixtarex.Engine.Color32(21, 72, 255, 255), 6, 6, 2f);
            bright.BlurX = 50f;
            bright.BlurY = 50f;
            bright.Strength = 2;

            GlowFilter wide = new GlowFilter(new Ixtarex.Engine.Color32(21, 72, 255, 255), 6, 6, 2f);
            wide.BlurX = 5;
            wide.BlurY = 5;
            wide.Strength = 3.5f;

            _levelUpLabel.Filters = new Filter[] {
                bright,
                wide
            };

            _levelBox = new Sprite();
            AddChild(_levelBox);

            // The box stays hidden until the glow tween starts and MakeGlowVisible shows it.
            _levelBox.Visible = false;

            // Setting Width needs the loaded bitmap's natural size; copying ScaleX into ScaleY
            // then keeps the aspect ratio, e.g. a natural width of 191 gives ScaleX 2 and ScaleY
            // 2.
            await _levelAsset.Bitmap.LoadTask;

            _levelAssetGlow = new BitmapBase(levelup.mfx_glow_level);
            _levelAsset.Width = 382f;
            _levelAsset.ScaleY = _levelAsset.ScaleX;
            _levelBox.AddChild(_levelAsset);

            await _levelAssetGlow.Bitmap.LoadTask;

            _levelBoxExplosion = new BitmapBase(levelup.mfx_glow_levelup);

            _levelAssetGlow.Visible = false;
            // The glow is 43 wider than the 382 level asset, and the offset of -20 is roughly half
            // of that, so the glow sits centered around the asset.
            _levelAssetGlow.Width = 425f;
            _levelAssetGlow.ScaleY = _levelAssetGlow.ScaleX;
            _levelAssetGlow.X = -20;
            _levelAssetGlow.Y = -20;
            _levelBox.AddChild(_levelAssetGlow);

            _levelLensFlare = new Sprite();
            _levelLensFlare.BlendMode = BlendMode.Add;
            _levelLensFlare.MouseChildren = _levelLensFlare.MouseEnabled = false;
            _levelLensFlare.Visible = false;

            // Scaled by 3, the 252×124 rectangle becomes about 756×372. Shifting it by half of
            // that puts its center on the holder's origin, which AlignAsset places at the viewport
            // center.
            var lensFlare = new RectangleSprite(new Rectangle(2, 2, 252, 124), new Ixtarex.Engine.Color32(0, 0, 0, 0), BitmapData.FromFile("Menus/assets/png/" + levelup.mfx_lensflare_purple));
            lensFlare.ScaleY = lensFlare.ScaleX = 3f;
            lensFlare.X = -lensFlare.Width / 2;
            lensFlare.Y = -lensFlare.Height / 2;

            _levelLensFlare.AddChild(lensFlare);
            AddChild(_levelLensFlare);

            await _levelBoxExplosion.Bitmap.LoadTask;

            // The explosion is scaled, tinted and added hidden; only AlignAsset touches it after
            // this.
            _levelBoxExplosion.ScaleY = _levelBoxExplosion.ScaleX = 3;
            _levelBoxExplosion.MouseChildren = _levelBoxExplosion.MouseEnabled = false;
            AddChild(_levelBoxExplosion);
            _levelBoxExplosion.Visible = false;
            _levelBoxExplosion.Tint(0xF92BF8, 1.0f);

            _levelValue = new TextBase();
            _levelValue.Name = "_levelValue";
            // The number is as wide as the sized level asset and centered, so it lines up over the
            // box; AlignAsset centers it vertically.
            _levelValue.Width = _levelAsset.Width;
            _levelValue.FontName = "rajdhani_semibold";
            _levelValue.Align = TextFormatAlign.Center;
            _levelValue.FontSize = 230;
            // The number shown comes from the player profile, not from Args.Level.
            _levelValue.Text = _playerBridge.GetPlayerInfos().PlayerLevel.ToString();
            _levelBox.AddChild(_levelValue);

            _lensFlareContainer = new Sprite();
            AddChild(_lensFlareContainer);

            // The container starts nearly transparent; MakeGlowVisible later sets its alpha to 0.6
            // and pulses it.
            _lensFlareContainer.Alpha = 0.00001f;
            _lensFlareContainer.Visible = false;

            CreateLensFlares();

            _makeUnlock = new MakeUnlockPopup();
            _makeUnlock.Visible = false;
            AddChild(_makeUnlock);

            _levelUpUnlockBox = new LevelUpUnlockBox(LevelUpUnlockBox.RecapBoxMode.levelUp);
            _levelUpUnlockBox.Visible = false;
            AddChild(_levelUpUnlockBox);
            // Both buttons close the popup, but they only respond after OnAnimDone turns on mouse
            // input for the recap box.
            _levelUpUnlockBox.ContinueButton.TouchTap += OnContinue;
            _levelUpUnlockBox.CloseButton.TouchTap += OnContinue;

            // AlignAsset reads _levelValue, the laser and lens flare lists and _levelUpUnlockBox,
            // so every one of them must exist first. CreateFgLensFlare then needs the positions
            // AlignAsset sets on the label and the unlock box.
            AlignAsset();

            //FG
            _lensFlareFGContainer = new Sprite();
            AddChild(_lensFlareFGContainer);
            _lensFlareFGContainer.MouseChildren = _lensFlareFGContainer.MouseEnabled = false;
            _lensFlareFGContainer.Visible = false;
            CreateFgLensFlare();

            _animUnlockProject = new ProjectUnlockAnim();

            AddChild(_animUnlockProject);
            _animUnlockProject.Visible = false;
            _animUnlockProject.MouseChildren = _animUnlockProject.MouseEnabled = false;

            // This can be null; OnFadeInUnlockBoxComplete checks for that before playing the
            // sound.
            _audioGlobalActorComponent = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
        }

        private void CreateFgLensFlare()
        {
            var globalRoot = LocalViewport;
            // Three flares are placed on screen edges: index 0 on the left edge at the recap box's
            // top, index 1 on the right edge at the title text's bottom, and index 2 on the right
            // edge at the recap box's bottom. StartAnimPart2 hides index 1 as the title leaves.
            for (int i = 0; i < 3; i++)
            {
                Sprite holder = new Sprite();
                holder.BlendMode = BlendMode.Add;
                RectangleSprite lensFlare = new RectangleSprite(new Rectangle(2, 2, 252, 124), new Ixtarex.Engine.Color32(0, 0, 0, 0), BitmapData.FromFile("Menus/assets/png/" + levelup.mfx_lensflare_purple));
                lensFlare.ScaleX = 8;
                lensFlare.ScaleY = 4;
                holder.AddChild(lensFlare);
                _lensFlareFGContainer.AddChild(holder);
                if (i == 0)
                {
                    // At scale 8×4 the flare is about 2016×496, so subtracting 1008 and 248 puts
                    // its center on the chosen edge point.
                    holder.X = globalRoot.X - lensFlare.Width * 0.50f;
                    holder.Y = _levelUpUnlockBox.Y - lensFlare.Height * 0.50f;
                }
                if (i == 1)
                {
                    holder.X = globalRoot.X + globalRoot.Width - lensFlare.Width * 0.50f;
                    holder.Y = _levelUpLabel.Y + _levelUpLabel.TextHeight - lensFlare.Height * 0.50f;
                }
                if (i == 2)
                {
                    holder.X = globalRoot.X + globalRoot.Width - lensFlare.Width * 0.50f;
                    holder.Y = _levelUpUnlockBox.Y + _levelUpUnlockBox.Height - lensFlare.Height * 0.50f;
                }
            }
        }

        void OnContinue(object sender, TouchEventArgs touchEvent)
        {
            OnClose(null,null);
        }

        void OnClose(object sender, TouchEventArgs touchEvent)
        {
            // Stops the recap fade and unloads both VFX before Hide; the fields are also cleared
            // so that a later Destroy unloads nothing twice.
            if (_levelUnLockBoxTween != null)
            {
                _levelUnLockBoxTween.Stop();
            }
            this.UnloadVFX(ref _bgVfx);
            _bgVfx = null;
            this.UnloadVFX(ref _rewardRevealVfx);
            _rewardRevealVfx = null;

            Hide();
        }

        public override void Hide()
        {
            // Lasers go back to the static cache first, so the next popup can take them.
            FreeLasers();
            // When the popup is hidden while the car-make panel is up, the root's showcase layer
            // is made visible again.
            if (_makeUnlock.Visible)
            {
                DisplayObjectUtilities.GetRoot(Stage).SetShowCaseLayerVisibility(true);
            }

            Rectangle viewport = LocalViewport;
            // Coins start from the viewport center, turned into global coordinates; e.g. a
            // viewport of 0,0,1920,1080 gives the local point (960,540) before conversion.
            Vector2 hidPos = new Vector2(viewport.X + viewport.Width * 0.50f, viewport.Y + viewport.Height * 0.50f);
            hidPos = Parent.LocalToGlobal(hidPos);

            if (MenuUtils.s_dbgToggleQuickLevelUp)
                Stage.TouchTap -= OnStageTap;

            base.Hide();

            // Only token unlocks whose type is Currency are paid out here, each through the root's
            // deposit displayer with its own amount. The root is cast to RootAction.
            var cashOrGclaToken = _unlockedItems.Where(ui => ui is PlayerProfileComponent.TokenInfo && (ui as PlayerProfileComponent.TokenInfo).Type == Game.Data.Token.EType.Currency).ToList();

            for (int i = 0; i < cashOrGclaToken.Count; i++)
            {
                (Root as RootAction).DepositWidthdrawDisplayer.ShowCollectSingleToken(
                    ((PlayerProfileComponent.LevelUpInfo<Game.Data.Token>)(cashOrGclaToken[i] as PlayerProfileComponent.TokenInfo)).Data,
                    cashOrGclaToken[i].Amount,
                    hidPos);
            }

            Root.LayerFreemiumBar.MouseChildren = Root.LayerFreemiumBar.MouseEnabled = true;
            // Stopping the tweens keeps them from running on children of a hidden popup; Destroy
            // does the same when there is no Hide.
            _levelUnLockBoxTween?.Stop();
            _levelBoxGlowTween?.Stop();
            _levelUnLockBoxTween?.Stop();
            _lensFlareFGContainerTween?.Stop();
            _titleTween?.Stop();
        }

        static void PreCacheAnimation(VFXManager mgr, System.String filename)
        {
            // A null manager does nothing. Otherwise it creates one instance of the file with
            // NOCACHE and releases it at once.
            if (mgr != null)
            {
                VFX ins = mgr.GetInstance(filename, VFXManager.ReleaseMode.NOCACHE);
                mgr.ReleaseInstance(ins);
            }
        }

        public static void PreCacheAnimations(VFXManager mgr)
        {
            // These are the three VFX files that StartAnimation loads.
            PreCacheAnimation(mgr, "3d/VFX/ui/UI_background_blueLine.tx");
            PreCacheAnimation(mgr, "3d/VFX/ui/UI_levelUp.tx");
            PreCacheAnimation(mgr, "3d/VFX/ui/UI_unlock.tx");
        }

        void StartAnimation()
        {
            Rectangle viewport = LocalViewport;
            _bgVfx = this.LoadVFX("3d/VFX/ui/UI_background_blueLine.tx");
            _bgVfx.X = viewport.X + viewport.Width * 0.50f;
            _bgVfx.Y = viewport.Y + viewport.Height * 0.50f;
            // Scales the background's height to the screen's aspect ratio: 16:9 gives 1, while
            // 1920×1200 gives 1200×16/(1920×9) ≈ 1.11, which stretches it over a taller screen.
            _bgVfx.ScaleY = viewport.Height * 16 / (viewport.Width * 9);
            _bgVfx.NeedsAdvance = true;
            _bgVfx.AnimatorComponent.CurrentClipName = "loop";
            _bgVfx.Loop = true;
            _bgVfx.AnimatorComponent.TimeScale = 1;
            _bgVfx.AnimatorComponent.Time = 0;
            _bgHolder.AddChild(_bgVfx);

            _rewardRevealVfx = this.LoadVFX("3d/VFX/ui/UI_levelUp.tx");
            _rewardRevealVfx.X = viewport.X + viewport.Width * 0.50f;
            _rewardRevealVfx.Y = viewport.Y + viewport.Height * 0.50f;
            _rewardRevealVfx.NeedsAdvance = true;
            _rewardRevealVfx.AnimatorComponent.TimeScale = 1;
            _rewardRevealVfx.AnimatorComponent.Time = 0;
            mc_ModelsHolder.AddChild(_rewardRevealVfx);

            // These values go into the same TweenProperties argument that the other tweens use for
            // their start offset, so the four lasers sweep in a staggered order: 170, 575, 770 and
            // then 1020.
            List<float> ly = new List<float>
            {
                170f,
                770f,
                575f,
                1020f
            };

            int totalTime = 1000;

            // AlignAsset parks each laser just off the left edge, one width to the left, and this
            // tween moves its X to the right edge, so the ray crosses the whole screen.
            var yieldStart = viewport.X + viewport.Width;

            for (int i = 0, j = Math.Min(_laserList.Count, ly.Count); i < j; i++)
            {
                Tween.To(_laserList[i], totalTime, new TweenProperties(new { X = yieldStart }, ly[i], Easing.Quartic.EaseOut));
            }

            // Keeps the label's resting X; the title then starts at -400, nearly invisible, and
            // slides back with Back.EaseOut over 800, overshooting slightly.
            float titleEndY = _levelUpLabel.X;
            _levelUpLabel.X = -400;
            _levelUpLabel.Alpha = 0.00001f;

            _lensFlareFGContainer.Alpha = 0.00001f;
            // The foreground flares fade to 0.6 over 200, and then StartYoyo pulses them without
            // end.
            _lensFlareFGContainerTween = Tween.To(_lensFlareFGContainer, 200, new TweenProperties(new { Alpha = 0.6f }, 0.0f, Easing.Quartic.EaseOut) { OnComplete = StartYoyo });

            _titleTween = Tween.To(_levelUpLabel, totalTime - 200, new TweenProperties(new { Alpha = 1.0f, X = titleEndY }, 0.0f, Easing.Back.EaseOut));
            // Runs for 900 with an offset of 500. Its start reveals the level box and glow, the
            // glow then fades out, and its completion starts the second part of the sequence.
            _levelBoxGlowTween = Tween.To(_levelAssetGlow, totalTime - 100, new TweenProperties(new { Alpha = 0.0f }, 500, Easing.Quartic.EaseOut) { OnStart = MakeGlowVisible, OnComplete = StartAnimPart2 });
        }

        void StartYoyo(dynamic sender)
        {
            // Replacing the field means Hide and Destroy stop the looping tween, not the finished
            // fade-in.
            _lensFlareFGContainerTween = Tween.To(_lensFlareFGContainer, 400, new TweenProperties(new { Alpha = 1.0f }, 0f, Easing.Quartic.EaseOut));
            _lensFlareFGContainerTween.Yoyo = true;
            _lensFlareFGContainerTween.Loop = true;
        }

        void MakeGlowVisible(dynamic sender)
        {
            _levelBox.Visible = true;
            _levelAssetGlow.Visible = true;

            // Targets for the four flares. From AlignAsset's starting points, flare 0 moves from
            // (55,10) to (355,10), flare 1 from (65,0) to (10,285), flare 2 from (300,305) to
            // (0,305), and flare 3 from (310,295) to (365,0), so the flares sweep across the level
            // box.
            List<Vector2> lset = new List<Vector2>
            {
                new Vector2(355,10),
                new Vector2(10,285),
                new Vector2(0,305),
                new Vector2(365,0)
            };

            for (int i = 0; i < _lensFlareList.Count(); i++)
            {
                var lf = _lensFlareList.ElementAt(i);
                
                // All the flares use the same 600 duration, so the last one finishing marks the
                // end of the sweep and triggers FadeAwayLensFlare.
                if (i == _lensFlareList.Count() - 1)
                {
                    Tween.To(lf, 600, new TweenProperties(new { X = lset.ElementAt(i).X, Y = lset.ElementAt(i).Y }, 0f, Easing.Quartic.EaseOut) { OnComplete = FadeAwayLensFlare });
                }
                else
                {
                    Tween.To(lf, 600, new TweenProperties(new { X = lset.ElementAt(i).X, Y = lset.ElementAt(i).Y }, 0f, Easing.Quartic.EaseOut));
                }
            }
            
            // The container pulses between 0.6 and 1 until StartAnimPart2 stops the tween.
            _lensFlareContainer.Alpha = 0.6f;
            _animLensContainer = Tween.To(_lensFlareContainer, 400, new TweenProperties(new { Alpha = 1.0f }, 0f, Easing.Quartic.EaseOut));
            _animLensContainer.Yoyo = true;
            _animLensContainer.Loop = true;
        }

        void FadeAwayLensFlare(dynamic sender)
        {
            // Fades out the two flares looked up by their CreateLensFlares names, the odd indices
            // that AlignAsset rotates by 100.
            Tween.To( _lensFlareContainer.GetChildByName("lens_flare1"), 420, new TweenProperties(new { Alpha = 0.00f }, 0f, Easing.Quartic.EaseOut));
            Tween.To( _lensFlareContainer.GetChildByName("lens_flare3"), 420, new TweenProperties(new { Alpha = 0.00f }, 0f, Easing.Quartic.EaseOut));
        }

        void StartAnimPart2(dynamic sender)
        {
            // The pulse is stopped before a new fade-out starts on the same container, so two
            // tweens do not drive its alpha at once.
            if (_animLensContainer != null)
            {
                _animLensContainer.Stop();
            }
           
            _lensFlareFGContainer.GetChildAt(1).Visible = false;
            _levelBoxGlowTween = Tween.To(_levelBox, 450, new TweenProperties(new { Alpha = 0.0f }, 0f, Easing.Quartic.EaseOut));
            _animLensContainer = Tween.To(_lensFlareContainer, 450, new TweenProperties(new { Alpha = 0.0f }, 0f, Easing.Quartic.EaseOut));
            // The title slides 200 to the right while fading out with EaseIn, and its completion
            // moves on to the car-make step.
            _titleTween = Tween.To(_levelUpLabel, 450, new TweenProperties(new { Alpha = 0.0f, X = _levelUpLabel.X + 200 }, 0f, Easing.Back.EaseIn) { OnComplete = ShowMakeUnlock });
        }

        void ShowMakeUnlock(dynamic sender)
        {
            PopupLevelUpArgs args = data?.Data as PopupLevelUpArgs;
            // With a car make in the args, two CRM sections are entered, the generic one first and
            // then one for this make's ID. The panel is shown and its AnimDone continues the
            // sequence; removing the handler before adding it keeps repeated calls from attaching
            // it twice.
            if (args?.CarMake != null)
            {
                Stage?.World?.GetGameCRM()?.EnterSection("BrandUnlock");
                Stage?.World?.GetGameCRM()?.EnterSection("BrandUnlock_" + args.CarMake.CarMakeID);

                _makeUnlock.Visible = true;
                _makeUnlock.AnimDone -= ShowCarProjectUnlock;
                _makeUnlock.AnimDone += ShowCarProjectUnlock;
                _makeUnlock.SetContent( args.CarMake);
            }
            else
            {
                // Without a car make, the sequence goes straight to the recap.
                ShowCarProjectUnlock();
            }
        }

        void ShowCarProjectUnlock()
        {
            _makeUnlock.Visible = false;
            if (_makeUnlock != null)
            {
                // Detaching here makes AnimDone continue the sequence only once.
                _makeUnlock.AnimDone -= ShowCarProjectUnlock;
            }

            ShowRecap();
        }

        void OnProjectAnimDone()
        {
            // Moves to the next project and shows the recap again.
            _currentProjectIndex++;
            ShowRecap();
        }

        void ShowRecap()
        {
            _animUnlockProject.Visible = false;
            _levelUpUnlockBox.Visible = true;
            // The box fades in with an offset of 750 over 750 and cannot be clicked, so Continue
            // and Close stay inert until the recap animation is done.
            _levelUpUnlockBox.MouseEnabled = _levelUpUnlockBox.MouseChildren = false;
            _levelUpUnlockBox.Alpha = 0.00001f;
            _levelUnLockBoxTween = Tween.To(_levelUpUnlockBox, 750, new TweenProperties(new { Alpha = 1.0f }, 750f, Easing.Quartic.EaseOut) { OnComplete = OnFadeInUnlockBoxComplete });
        }

        private void OnFadeInUnlockBoxComplete(dynamic sender)
        {
            // The handler is attached before StartAnimation, so a completion raised during that
            // call is still caught.
            _levelUpUnlockBox.OnAnimationDone += OnAnimDone;
            _levelUpUnlockBox.StartAnimation();

            if (_audioGlobalActorComponent != null)
            {
                _audioGlobalActorComponent.StartAction("Play_AE_Reward_pop_up");
            }
        }

        void OnAnimDone()
        {
            // A one-shot handler: it detaches itself and turns on input for the recap box, its
            // Continue and Close buttons included.
            _levelUpUnlockBox.OnAnimationDone -= OnAnimDone;
            _levelUpUnlockBox.MouseEnabled = _levelUpUnlockBox.MouseChildren = true;
        }

        public static void PreCacheBitmaps()
        {
            // These are the three bitmaps that _ElementsSetupAsync loads; the lasers have their
            // own method.
            BitmapBase.CacheBitmap(levelup.img_level_big);
            BitmapBase.CacheBitmap(levelup.mfx_glow_level);
            BitmapBase.CacheBitmap(levelup.mfx_glow_levelup);
        }

        public static async Task PreCacheLasers()
        {
            // Starting from the current count fills the cache back up to NUM_LASERS, e.g. one
            // cached laser left means three new ones are made. Each is sized to 1250 wide once
            // loaded and kept hidden.
            for (int i = s_lasersCache.Count; i < NUM_LASERS; i++)
            {
                BitmapBase laser = new BitmapBase(levelup.mfx_ray_blue);
                await laser.Bitmap.LoadTask;
                laser.BlendMode = BlendMode.Add;
                laser.Width = 1250;
                laser.Visible = false;
                s_lasersCache.Add(laser);
            }
        }

        void CreateLasers()
        {
            // The existing list is reused across setups, and every cached laser is moved in and
            // shown.
            _laserList = _laserList ?? new List<BitmapBase>(NUM_LASERS);
            _laserList.AddRange(s_lasersCache);
            s_lasersCache.Clear();

            _laserList.ForEach(l => { 
                AddChild(l);
                l.Visible = true;
            });
        }

        void FreeLasers()
        {
			// The cache gets back all of this popup's lasers, and each laser in the cache is
			// removed from this popup and hidden.
			s_lasersCache.AddRange(_laserList);
            _laserList.Clear();

            s_lasersCache.ForEach(l =>
            {
                RemoveChild(l);
                l.Visible = false;
            });
        }

        void CreateLensFlares()
        {
            _lensFlareList = new List<Sprite>();
            // Builds four centered flares named lens_flare0 to lens_flare3; FadeAwayLensFlare
            // looks them up by those names, and MakeGlowVisible moves them by their index in
            // _lensFlareList.
            for (int i = 0; i < 4; i++)
            {
                Sprite holder = new Sprite();

                holder.BlendMode = BlendMode.Add;
                holder.Name = "lens_flare" + i.ToString();

                RectangleSprite lensFlare = new RectangleSprite(new Rectangle(2, 2, 252, 124), new Ixtarex.Engine.Color32(0, 0, 0, 0), BitmapData.FromFile("Menus/assets/png/" + levelup.mfx_lensflare_purple));
                lensFlare.ScaleX =
               lensFlare.ScaleY = 3;
                lensFlare.X = -lensFlare.Width / 2;
                lensFlare.Y = -lensFlare.Height / 2;

                holder.AddChild(lensFlare);
                _lensFlareContainer.AddChild(holder);

                _lensFlareList.Add(holder);
            }
        }

        protected override void RemoveBaseEventListeners()
        {
            base.RemoveBaseEventListeners();

            // Both removals are null-guarded because this can run before setup has created the
            // panels.
            if (_animUnlockProject != null)
            {
                _animUnlockProject.AnimDone -= OnProjectAnimDone;
            }

            if (_makeUnlock != null)
            {
                _makeUnlock.AnimDone -= ShowCarProjectUnlock;
            }
        }

        public override void OnBackKeyPress()
        {
            // The back key only hides the car-make panel; the popup itself stays open.
            _makeUnlock.Hide();
        }

        void AlignAsset()
        {
            Rectangle viewport = LocalViewport;
            // Places the title 300 above center, using the level number's height rather than its
            // own; e.g. a viewport Y of 0, height 1080 and number height 200 give 540 - 100 - 300
            // = 140.
            _levelUpLabel.Y = viewport.Y + viewport.Height * 0.50f - _levelValue.TextHeight * 0.50f - 300;

            // The lasers sit below the title, starting 10 under its text and spaced at 0, 100, 225
            // and 475 from there. Each starts a full width left of the viewport, ready for
            // StartAnimation's sweep.
            float ybase = _levelUpLabel.Y + _levelUpLabel.TextHeight + 10;
            List<float> ly = new List<float>
            {
                ybase,
                ybase + 100,
                ybase + 225,
                ybase + 475
            };

            for (int i = 0, j = Math.Min(_laserList.Count, ly.Count); i < j; i++)
            {
                BitmapBase laser = _laserList[i];
                laser.X = viewport.X - laser.Width;
                laser.Y = ly[i];
            }

            List<Vector2> lp = new List<Vector2>
            {
                new Vector2( 55,10),
                new Vector2(65,0),
                new Vector2(300,305),
                new Vector2(310,295)
            };

            for (int i = 0, j = Math.Min(_lensFlareList.Count, lp.Count); i < j; i++)
            {
                Sprite lf = _lensFlareList[i];
                lf.X = lp[i].X;
                lf.Y = lp[i].Y;

                // Flares 1 and 3 are rotated; these are the two FadeAwayLensFlare fades out.
                if (i % 2 == 1)
                {
                    lf.RotationZ = 100;
                }

            }

            // Centers the level number vertically inside the level asset.
            _levelValue.Y = _levelAsset.Height * 0.50f - _levelValue.TextHeight * 0.50f;

            // The flare container shares the box's top-left, so the flare coordinates above and in
            // MakeGlowVisible are relative to the box. The box is centered with a shift of 20 to
            // the right.
            _lensFlareContainer.X = _levelBox.X = viewport.X + viewport.Width * 0.50f - _levelBox.Width * 0.50f + 20f; 
            _lensFlareContainer.Y = _levelBox.Y = viewport.Y + viewport.Height * 0.50f - _levelBox.Height * 0.50f;

            _levelLensFlare.X = viewport.X + viewport.Width * 0.50f;
            _levelLensFlare.Y = viewport.Y + viewport.Height * 0.50f;

            // The recap box is centered by its AnchorBounds size, not by its Width.
            _levelUpUnlockBox.X = viewport.X + viewport.Width * 0.50f - _levelUpUnlockBox.AnchorBounds.Width * 0.50f;
            _levelUpUnlockBox.Y = viewport.Y + viewport.Height * 0.50f - _levelUpUnlockBox.AnchorBounds.Height * 0.50f;

            // The explosion is centered by its scaled size, three times the bitmap.
            _levelBoxExplosion.X = viewport.X + viewport.Width * 0.50f - _levelBoxExplosion.Width * 0.50f;
            _levelBoxExplosion.Y = viewport.Y + viewport.Height * 0.50f - _levelBoxExplosion.Height * 0.50f;
        }
	}
}
