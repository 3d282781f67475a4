/*
 * Builds a level-up reveal for an unlocked car project: a title label, a car-name label, a
 * blueprint-backed car image container and a holder for a 3D effect. The children are created
 * asynchronously each time the control is added to the stage, and InitTask must finish before
 * StartAnim runs, since StartAnim uses every field it sets. StartAnim centres an unlock effect in
 * the viewport, slides both labels in from the left and grows the image container. When the
 * car-name tween completes, a 1200 delay follows, then the effect is unloaded and AnimDone fires.
 * Removal from the stage unloads any remaining effect and disposes the holder.
 */
namespace UserInterface.Popups.LevelUp
{
    using Controls;
    using Utilities;

    using System.Threading.Tasks;
    using Ixtarex.Engine.UI.Animation;
    using System;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Geom;

    using Ixtarex.Engine.UI.Animation.Easing;
    using Ixtarex.Aspects;
    using Ixtarex.Engine.UI.VFX;
    using Ixtarex.Engine.UI.Flash.Text;

    public class ProjectUnlockAnim : ContainerControl
    {
        public delegate void OnAnimDone();

        /// <summary>
        /// Raised once per StartAnim from OnDelayOver; a null delegate is skipped.
        /// </summary>
        public OnAnimDone AnimDone;
        /// <summary>
        /// Replaced on each add to the stage; await it before calling StartAnim, or the labels,
        /// container and holder may still be null.
        /// </summary>
        public Task InitTask { get; private set; }

        private TextBase _labelCarProjectUnlock;
        private TextBase _carName;
        private BitmapBase _blueprintBg;
        private BitmapBase _carImage;
        Ixtarex.Engine.UI.Flash.Media.WorldDisplay mc_ModelsHolder;
        VFX _unlockAnim;
        Sprite _carImageContainer;

        public ProjectUnlockAnim()
        {
            AddedToStage += Init;
            RemovedFromStage += Destroy;
        }

        private void Destroy(object sender, EventArgs e)
        {
            // Covers removal while the reveal is still running, before OnDelayOver has unloaded
            // the effect.
            this.UnloadVFX(ref _unlockAnim);
            _unlockAnim = null;
            mc_ModelsHolder?.Dispose();
        }

        public void StartAnim()
        {
            var stageBounds = (LocalViewport);
            
            _unlockAnim = this.LoadVFX("3d/VFX/ui/UI_unlock.tx", VFXManager.ReleaseMode.LEVEL_DESTROY);
            // Centres the effect in the viewport; with X 0 and Width 1920 it lands at 960.
            _unlockAnim.X = stageBounds.X + stageBounds.Width * 0.5f;
            _unlockAnim.Y = stageBounds.Y + stageBounds.Height * 0.5f;
            _unlockAnim.AnimatorComponent.CurrentClipName = "start";
            _unlockAnim.NeedsAdvance = true;
            _unlockAnim.AnimatorComponent.TimeScale = 1.0f;
            _unlockAnim.AnimatorComponent.Time = 0;
            mc_ModelsHolder.AddChild(_unlockAnim);
            // Labels start almost transparent and 300 units left; the saved X values become the
            // tween targets, so each label slides back to where it was placed.
            _labelCarProjectUnlock.Alpha = 0.00001f;
            _carName.Alpha = 0.00001f;
            var labelCarProjectUnlockX = _labelCarProjectUnlock.X;
            _labelCarProjectUnlock.X -= 300;
            var carNameX = _carName.X;
            _carName.X -= 300;

            // Resets the size so every run grows from 530 by 360 to 665 by 455, roughly a quarter
            // larger.
            _carImageContainer.Width = 530;
            _carImageContainer.Height = 360;

            Tween.To(_labelCarProjectUnlock, 420f, new TweenProperties(new { alpha = 1f, x = labelCarProjectUnlockX }, 1650f, Back.EaseOut));
            // Only this tween has OnComplete, so the closing delay is timed from the car-name
            // label alone.
            Tween.To(_carName, 420f, new TweenProperties(new { alpha = 1f, x = carNameX }, 1850f, Back.EaseOut) { OnComplete = OnAnimComplete });
            Tween.To(_carImageContainer, 450f, new TweenProperties(new { width = 665, height = 455 }, 790f, Quadratic.EaseOut));
        }

        private void OnAnimComplete(object sender)
        {
            // Keeps the finished reveal on screen for 1200 before cleanup.
            Tween.DelayedCall(1200f, OnDelayOver);
        }

        private void OnDelayOver(object sender)
        {
            this.UnloadVFX(ref _unlockAnim);
            _unlockAnim = null;
            // The effect is unloaded before AnimDone fires, so the caller sees a finished, cleared
            // reveal. The holder stays for the next reveal; Destroy disposes it on removal.
            AnimDone?.Invoke();
        }

        private void AlignAssets()
        {
            var stageBounds = (LocalViewport);
            _carImageContainer.X = stageBounds.X + stageBounds.Width * 0.5f;
            _carImageContainer.Y = stageBounds.Y + stageBounds.Height * 0.5f + 25;
            _carImage.X = _blueprintBg.X + _blueprintBg.Width * 0.5f - _carImage.Width * 0.5f;
            _carImage.Y = _blueprintBg.Y + _blueprintBg.Height * 0.5f - _carImage.Height * 0.5f;
            _labelCarProjectUnlock.X = stageBounds.X + stageBounds.Width * 0.5f - _labelCarProjectUnlock.Width * .5f;
            _labelCarProjectUnlock.Y = stageBounds.Y + 175;
            _carName.X = stageBounds.X + stageBounds.Width * 0.5f - _carName.Width * .5f;
            _carName.Y = _labelCarProjectUnlock.Y + _labelCarProjectUnlock.TextHeight + 10;
        }

        private void Init(object sender, EventArgs e)
        {
            InitTask = InitAsync();
        }

        /// <summary>
        /// Both labels span the full viewport width and are centre-aligned, so their text sits in
        /// the middle without manual offsets.
        /// </summary>
        private async Task InitAsync()
        {
            var stageBounds = (LocalViewport);
            _labelCarProjectUnlock = new TextBase
            {
                Width = stageBounds.Width,
                FontName = "rajdhani_semibold",
                Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER,
                VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.MIDDLE,
                AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None,
                TextColor = 8585213,
                FontSize= 70,
                Name = "labelCarProjectUnlock"
            };

            AddChild(_labelCarProjectUnlock);

            var glowFilter = new Ixtarex.Engine.UI.Flash.Filters.GlowFilter(new Ixtarex.Engine.Color32(131, 255, 253, 255), 6, 6, 2, false);
            glowFilter.BlurX = 85;
            glowFilter.BlurY = 65;
            glowFilter.Strength = 0.5f;
            _labelCarProjectUnlock.Filters = new Ixtarex.Engine.UI.Flash.Filters.Filter[] { glowFilter };

            _carName = new TextBase
            {
                Width = stageBounds.Width,
                FontName = "Raleway_SemiBoldItalic",
                Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER,
                VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.MIDDLE,
                AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None,
                TextColor = 16777215,
                FontSize = 70,
                Name = "carName"
            };


            AddChild(_carName);

            _carImageContainer = new Sprite();
            AddChild(_carImageContainer);

            _blueprintBg = new BitmapBase(Assets.collection.bg_blueprint, true, 50, 50);
            // The bitmap must be loaded before its Width and Height are read; a width of 800 gives
            // X of -400, centring it on the container origin.
            await _blueprintBg.Bitmap.LoadTask;
            _blueprintBg.X = -_blueprintBg.Width * 0.5f;
            _blueprintBg.Y = -this._blueprintBg.Height * 0.5f;
            _carImageContainer.AddChild(_blueprintBg);

            _carImage = new BitmapBase();
            _carImageContainer.AddChild(_carImage);

            // Same starting size that StartAnim later resets to.
            _carImageContainer.Width = 530;
            _carImageContainer.Height = 360;

            // Added last, so it draws above the other children; mouse input is turned off so the
            // effect cannot take clicks.
            mc_ModelsHolder = new Ixtarex.Engine.UI.Flash.Media.WorldDisplay();
            mc_ModelsHolder.Name = "mc_vfxHolder";
            mc_ModelsHolder.MouseChildren = false;
            mc_ModelsHolder.MouseEnabled = false;
            AddChild(mc_ModelsHolder);
        }
    }
}
