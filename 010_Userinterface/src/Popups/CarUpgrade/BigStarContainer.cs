/*
 * Displays a centred row of star icons showing a car's rank, and optionally marks one star as the
 * next upgrade with a pop animation and a particle effect. SetContent first calls Init, which
 * rebuilds the row from the car's max rank. It then sets each star's opacity, and on the upgrade
 * star it parks a shared VFX holder and a hidden floating star. StartStarAnim needs that floating
 * star to exist. It chains a scale-up, a settle back, a delayed container bounce and the VFX
 * restart through tween callbacks. When the control leaves the stage, OnRemoved unloads the VFX
 * and stops all three tweens.
 */
using System.Collections.Generic;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.VFX;
using UserInterface.Assets;
using UserInterface.Utilities;
using Vector2 = Ixtarex.Engine.Vector2;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Popups.CarUpgrade
{
    public class BigStarContainer : ContainerControl
    {
        private float _width;
        private float _height;

        private List<BitmapBase> _starList;

        private WorldDisplay _starFeedbackVfxHolder;
        private VFX _starFeedbackVfx;

        /// <summary>
        /// Scale at which a star icon is exactly _starWidth wide; the floating star pops up from
        /// this value and settles back to it.
        /// </summary>
        private float _floatingStarScale;

        private BitmapBase _floatingStar;
        /// <summary>
        /// Index into _starList of the star marked for upgrade, or -1 when SetContent found none.
        /// </summary>
        private int _indexOfUpgradeStar;
        private Tween _delay;
        private Tween _starAnim;
        private Tween _bounceBackAnim;
        private float _starWidth;

        public BigStarContainer(float width, float height)
        {
            _width = width;
            _height = height;
            this.NormalizedPivot = new Vector2(0.5f, 0.5f);
            this.AnchorBounds = new Rectangle(0, 0, _width, _height);
            // Stage removal is the only teardown point, so the VFX and any running tweens are
            // released there.
            RemovedFromStage += OnRemoved;
        }

        private void OnRemoved(object sender, System.EventArgs e)
        {
            this.UnloadVFX(ref _starFeedbackVfx);
            _starFeedbackVfx = null;
            _starFeedbackVfxHolder?.Dispose();
            _delay?.Stop();
            _starAnim?.Stop();
            _bounceBackAnim?.Stop();
        }

        /// <summary>
        /// Scales the floating star up by 2 over 250 ms with a quintic ease-out, for example from
        /// 0.5 to 2.5. OnStart makes the star visible only once the tween actually begins.
        /// </summary>
        public void StartStarAnim()
        {
            _starAnim = Tween.To(_floatingStar, 250f,
                new TweenProperties(new {scaleX = _floatingStarScale + 2, scaleY = _floatingStarScale + 2}, 0,
                    Easing.Quintic.EaseOut)
                    {OnStart = OnStartStar, OnComplete = OnCompleteStarUpAnim});
        }

        private void OnCompleteStarUpAnim(object sender)
        {
            // Second stage of the pop: after a 50 ms delay the floating star eases back to its
            // resting scale with overshoot.
            _starAnim = Tween.To(_floatingStar, 250f,
                new TweenProperties(new {scaleX = _floatingStarScale, scaleY = _floatingStarScale}, 50,
                    Easing.Back.EaseOut));
            // The 150 ms delay starts the container bounce and the VFX while the settle tween is
            // still running.
            _delay = Tween.DelayedCall(150, StartVfx);
        }

        private void OnStartStar(object sender)
        {
            _floatingStar.Visible = true;
        }

        private void StartVfx(object sender)
        {
            float currentScale = this.ScaleX;
            // Shrinks the whole row by 0.4 before bouncing it back, so a row at scale 1 drops to
            // 0.6 and bounces back to 1 over 350 ms.
            this.ScaleX = this.ScaleY = currentScale - 0.4f;
            _bounceBackAnim = Tween.To(this, 350,
                new TweenProperties(new {scaleX = currentScale, scaleY = currentScale}, 0, Easing.Bounce.EaseOut));
            // The effect exists only after SetContent has found an upgrade star; it is rewound to
            // time 0 and unpaused, and that star becomes fully opaque.
            if (_starFeedbackVfx != null)
            {
                _starFeedbackVfx.GameObject.Enabled = true;
                _starFeedbackVfx.NeedsAdvance       = true;
                _starFeedbackVfx.AnimatorComponent.TimeScale = 1f;
                _starFeedbackVfx.AnimatorComponent.Time      = 0f;
                _starList[_indexOfUpgradeStar].Alpha         = 1f;
            }
        }

        /// <summary>
        /// Stars below max(Rank, MinRank) are drawn fully opaque, and the rest at 0.4 alpha. For
        /// example, with MaxRank 5, Rank 2 and MinRank 1, stars 0 and 1 are full, star 2 is the
        /// upgrade star, and stars 3 and 4 are dim.
        /// </summary>
        public void SetContent(Game.Components.PlayerProfile.PlayerProgressionComponent.ICarInfo carInfo,
            bool isUpgrade = false, bool isHidden = true)
        {
            // Init replaces every star, so opacity and the upgrade marker are always recomputed
            // from scratch.
            Init(carInfo.Data.MaxRank);
            _indexOfUpgradeStar = -1;
            for (int i = 0; i < _starList.Count; i++)
            {
                if (i < carInfo.Data.MaxRank)
                {
                    _starList[i].Visible = true;
                    if (i < System.Math.Max(carInfo.Rank, carInfo.Data.MinRank))
                    {
                        _starList[i].Alpha = 1.0f;
                    }
                    else if ((isUpgrade && carInfo.Rank == 0 && i == 0) ||
                             (carInfo.Rank != 0 && i == carInfo.Rank))
                    {
                        // The upgrade star is index Rank. When Rank is 0, star 0 qualifies only
                        // when isUpgrade is true and MinRank is also 0, because the first branch
                        // already claims star 0 whenever MinRank is at least 1.
                        _starList[i].Alpha = 0.4f;
                        // The VFX holder is created and loaded only once, then re-parented onto
                        // the new upgrade star on later calls.
                        if (_starFeedbackVfxHolder == null)
                        {
                            _starFeedbackVfxHolder = new WorldDisplay();
                            _starFeedbackVfxHolder.Name = "vfxHolder";
                            _starFeedbackVfxHolder.MouseChildren = _starFeedbackVfxHolder.MouseEnabled = false;
                            _starList[i].AddChild(_starFeedbackVfxHolder);
                            _starFeedbackVfx = this.LoadVFX("3d/VFX/ui/UI_upgrade_Star_big_feedback_00.tx",
                                VFXManager.ReleaseMode.Standard);
                            _starFeedbackVfx.GameObject.Enabled         = false;
                            _starFeedbackVfx.AnimatorComponent.TimeScale = 0f;
                            _starFeedbackVfx.AnimatorComponent.CurrentClipName="loop";
                            _starFeedbackVfx.Loop                       = false;
                            // Offsets the effect from half the star width by fixed amounts, so it
                            // sits relative to the star's pivot.
                            _starFeedbackVfx.X = _starWidth * 0.5f -20f;
                            _starFeedbackVfx.Y = _starWidth * 0.5f -25f;
                            _starFeedbackVfxHolder.AddChild(_starFeedbackVfx);
                        }
                        else
                        {
                            _starList[i].AddChild(_starFeedbackVfxHolder);
                        }

                        _floatingStar = new BitmapBase();
                        _floatingStar.Img = "Menus/assets/png/" + common.icon_star_white_big;
                        _floatingStar.Width = _starWidth;
                        // Setting Width changes ScaleX only, so copying it to ScaleY keeps the
                        // icon's aspect ratio.
                        _floatingStar.ScaleY = _floatingStar.ScaleX;
                        _floatingStar.NormalizedPivot = new Vector2(0.5f, 0.5f);
                        _floatingStar.Visible = false;
                        _starList[i].AddChild(_floatingStar);
                        _indexOfUpgradeStar = i;
                    }
                    else
                    {
                        _starList[i].Alpha = 0.4f;
                        if (_indexOfUpgradeStar != -1)
                        {
                            // Re-tints the upgrade star with Colorize.Tint each time a dim star is
                            // reached after it.
                            Colorize.Tint(_starList[_indexOfUpgradeStar], 16777215, 1f);
                        }
                    }
                }
                else
                {
                    _starList[i].Visible = false;
                }
            }
        }

        private void Init(int maxRank)
        {
            // Clears the previous row, including any floating star attached to an old star.
            this.RemoveAllChildren();
            HorizontalLayout mHlayout = new HorizontalLayout();
            mHlayout.HAnchor = HorizontalAnchor.CENTER;
            mHlayout.VAnchor = VerticalAnchor.MIDDLE;
            mHlayout.Container = this;

            // Splits the available width evenly but caps each star at 175. A width of 600 with 5
            // stars gives 120 each; with 3 stars it gives 175, not 200.
            _starWidth = System.Math.Min(175f, this.AnchorBounds.Width / maxRank);

            this._starList = new List<BitmapBase>();
            for (int i = 0; i < maxRank; i++)
            {
                BitmapBase mStar = new BitmapBase();
                mStar.Img = "Menus/assets/png/" + common.icon_star_white_big;
                mStar.NormalizedPivot = new Vector2(0.5f, 0.5f);
                mStar.Width = _starWidth;
                mStar.ScaleY = mStar.ScaleX;
                // Every star has the same width, so the last star's scale also serves as the
                // floating star's base scale.
                _floatingStarScale = mStar.ScaleX;
                mStar.AnchorBounds = new Rectangle(0, 0, mStar.Width, mStar.Height);
                _starList.Add(mStar);
                mStar.Alpha = 0.4f;
                this.AddChild(mStar);
            }

            // Positions run only after all stars are added, so the layout can centre the row in
            // both directions.
            mHlayout.UpdateLayout();
        }
    }
}
