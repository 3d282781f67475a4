/*
 * Gives HUD buttons their own border animations on top of FancyButtonAnimated. Tap and press bring
 * the border in from a larger, transparent state down to full size and opacity. Release eases the
 * button back to scale 1 and, when there is a border, fades the border out while it grows. Idle
 * hides the border. This class adds no fast-access members of its own, so every lookup goes to the
 * base class.
 */
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Controls;

namespace UserInterface.Widgets
{
    /// <summary>
    /// special effects for hud buttons
    /// </summary>
    class HUDFancyButton : FancyButtonAnimated, IFastAccess
    {
        /// <summary>
        /// Stays empty, so GetFastAccessToken always defers to FancyButtonAnimated.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// At level 0 nothing is written, because this class owns no tokens.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
                SetFastValueAtLevel(token, level - 1, value);
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            return
                (level != 0) ? GetFastValueAtLevel(token, level - 1) :
                null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken (FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap=new System.Collections.Generic.Dictionary<FastTokenKey, int>(0);;
            int result;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out result)) result=FancyButtonAnimated.GetFastTokenAtLevel (fastTokenKey, level + 1); else result |= (level << 24);
            return result;
        }
        public HUDFancyButton()
        {
        }

        /// <summary>
        /// When the border is already more than 30% opaque, the tap resets it to full size and
        /// opacity, restarts idle and raises onClick if the button is interactable. Otherwise the
        /// tap only animates the border in, and onClick is not raised here.
        /// </summary>
        protected override void PlayTapAnim()
        {
            if (Border == null)
            {
                return;
            }
            KillAllAnim();
            if (Border.Alpha > 0.3f)
            {
                Border.ScaleX = 1;
                Border.ScaleY = 1;
                Border.Alpha = 1;
                StartIdleAnim(null);
                if (interactable)
                {
                    onClick?.Invoke();
                }
                return;
            }
            // The width grows by the same number of pixels as the height. Example: with
            // _borderRealHeight 100, BorderFocusScale 1.2, AnchorBounds 200 by 80 and
            // _borderRealWidth 220, size is 120 - 80 = 40 and scaleX is (200 + 40) / 220, about
            // 1.09.
            float size = _borderRealHeight * BorderFocusScale - AnchorBounds.Height;
            float scaleX = (AnchorBounds.Width + size) / _borderRealWidth;

            Border.ScaleX = scaleX;
            Border.ScaleY = BorderFocusScale;
            Border.Alpha = 0.0f;
            size = _borderRealHeight * BorderFocusSmallScale - AnchorBounds.Height;
            scaleX = (AnchorBounds.Width + size) / _borderRealWidth;
            // The border shrinks to scale 1 and fades in over half of BoderTapAnimLength.
            // OnCompleteTapAnim then takes over.
            _borderAnim = Tween.To(Border, BoderTapAnimLength / 2, new TweenProperties(new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f }, 0, Linear.EaseNone)
            {
                OnComplete = OnCompleteTapAnim
            });
        }

        /// <summary>
        /// This matches the second branch of a tap but with no completion callback, so the border
        /// simply rests at full size and opacity.
        /// </summary>
        protected override void PlayPressAnim()
        {
            if (Border == null)
            {
                return;
            }
            KillAllAnim();
            float size = _borderRealHeight * BorderFocusScale - AnchorBounds.Height;
            float scaleX = (AnchorBounds.Width + size) / _borderRealWidth;

            Border.ScaleX = scaleX;
            Border.ScaleY = BorderFocusScale;
            Border.Alpha = 0.0f;
            size = _borderRealHeight * BorderFocusSmallScale - AnchorBounds.Height;
            scaleX = (AnchorBounds.Width + size) / _borderRealWidth;
            _borderAnim = Tween.To(Border, BoderTapAnimLength / 2, new TweenProperties(new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f }, 0, Linear.EaseNone));
        }

        /// <summary>
        /// With no border, idle starts after the button scales back. With a border, the border
        /// fades out toward the enlarged focus size and idle starts when that ends.
        /// </summary>
        protected override void PlayReleaseAnim()
        {
            KillAllAnim();
            if (Border == null)
            {
                _bumpAnim = Tween.To(this, ButtonReleaseAnimLength, new TweenProperties(new { ScaleX = 1.0f, ScaleY = 1.0f }, 0, Quartic.EaseOut)
                {
                    OnComplete = StartIdleAnim
                });
                return;
            }
            _bumpAnim = Tween.To(this, ButtonReleaseAnimLength, new TweenProperties(new { ScaleX = 1.0f, ScaleY = 1.0f }, 0, Quartic.EaseOut));
            if (Border == null)
            {
                return;
            }
            else
            {
                float size = _borderRealHeight * BorderFocusScale - AnchorBounds.Height;
                float scaleX = (AnchorBounds.Width + size) / _borderRealWidth;

                _borderAnim = Tween.To(Border, BoderTapAnimLength / 2, new TweenProperties(new { Alpha = 0f, ScaleX = scaleX, ScaleY = BorderFocusScale }, 0, Linear.EaseNone)
                {
                    OnComplete = StartIdleAnim
                });
            }
        }

        /// <summary>
        /// Idle here only hides the border.
        /// </summary>
        protected override void PlayIdleAnim()
        {
            Border.Alpha = 0f;
        }

        /// <summary>
        /// The border's alpha is saved across the base call. A disabled button shows its border
        /// fully, while enabling restores the saved alpha and then plays the release animation.
        /// </summary>
        protected override void SetInteractability(bool value)
        {
            if (Border == null)
            {
                base.SetInteractability(value);
                return;
            }
            var alpha = Border.Alpha;
            base.SetInteractability(value);
            if (!value)
            {
                Border.Alpha = 1;
                return;
            }
            else
            {
                Border.Alpha = alpha;
                PlayReleaseAnim();
            }
        }
    }
}
