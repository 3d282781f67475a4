/*
 * Plays a tutorial video inside a titled window over a half-transparent blocker, with a darker
 * band and a continue button near the video. Show reads the file name and aspect ratio from
 * PopupVideoArgs, builds every element, and sizes the video and band one way for exact 16:9 and
 * another way for all other ratios, so the elements exist only after Show. When playback reports
 * Stop, the video loops from the start; if the continue button is still hidden, it fades in and
 * taps on the blocker start closing the popup. Hide detaches the playback handler, and the
 * IFastAccess members read and write nine fields by integer token.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using VFX = Ixtarex.Engine.UI.VFX.VFX;
using Ixtarex.Engine;
using Ixtarex.Aspects;

using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Game.Utils;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Popups
{
    /// <summary>
    /// Payload expected in PopupData.Data: videoFile is appended to "Menus/video/", and the ratio
    /// defaults to 16:9.
    /// </summary>
    public class PopupVideoArgs
    {
        public string videoFile;
        public float _videoAspectRatio = TutorialVideoPopup._16_9;
    }

	internal class TutorialVideoPopup : PopupBase, IFastAccess
	{	
		/// <summary>
		/// Show compares against this constant with ==, so only an exact _16_9 gets the 16:9 layout
		/// and any other value, _16_10 included, gets the other layout.
		/// </summary>
		public const float _16_9 = 16f / 9f;
		public const float _16_10 = 16f / 10f;

		private TopBarWindow _window;
		private Video _video;
		private FancyButton _continueButton;

		private NineSliceSprite _buttonGlow;
		private Tween _buttonGlowAnim;
		
		private Tween _anim;
        
		private Sprite _blocker;

        private Sprite _darkBlock;

        /// <summary>
        /// Copied from the args on each Show; it decides the video height, the band placement and
        /// whether the button and window are shifted up.
        /// </summary>
        private float _videoAspectRatio = _16_9;
        
        private const float _margins = 20f;

        private const float _listWidth = 600f;

        private const float _listHeight = 100f;

        /// <summary>
        /// Lazily built map from (type, field name) keys to tokens 1 to 9, shared by all instances.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        public TutorialVideoPopup()
		{
			Name = "TutorialVideoPopup";
		}

		public override void Show(PopupData data)
		{
            base.Show(data);
            
			// Data must be a PopupVideoArgs; otherwise args is null and reading videoFile throws
			// NullReferenceException.
			PopupVideoArgs args = data.Data as PopupVideoArgs;
			string videoFile = args.videoFile;

		    _videoAspectRatio = args._videoAspectRatio;
            data.closeOnBackButton = false;
            
            Rectangle localViewport = LocalViewport;

			// Blocker sprite
            _blocker = new Sprite();
			AddChild(_blocker);
			// The blocker is filled with colour 0u over the whole viewport and shown at half
			// alpha.
			Draw.DrawRectangle(localViewport, 0u, _blocker);
			_blocker.Alpha = 0.5f;
			
			// Background sprite
            _window = new TopBarWindow(LocStringExtensions.LocString(data.title, false), TopBarWindow.Style.MediumMenu);
			_window.HAnchor = HorizontalAnchor.Center;
			_window.VAnchor = VerticalAnchor.Middle;
            _window.closeButton.Visible = false;
			AddChild(_window);

            // A 16:9 video takes 73% of the content height and leaves room for the band, e.g.
            // content 1000x700 gives a 1000x511 video.
            if (_videoAspectRatio == _16_9)
            {
                _video = new Video((int)_window.content.AnchorBounds.Width, (int) (_window.content.AnchorBounds.Height * 0.73f));
            }
            else
            {
                // Any other ratio fills the whole content area.
                _video = new Video((int)_window.content.AnchorBounds.Width, (int)_window.content.AnchorBounds.Height);
            }
			_window.content.AddChild(_video);
			_video.PlaybackChanged += OnPlaybackChangedEvent;
			_video.File = "Menus/video/" + videoFile;

            // Letterbox
		    if (_videoAspectRatio == _16_9)
		    {
                // The 16:9 band is 24% of the window height, with its bottom 4 above the content's
                // bottom edge, e.g. window height 800 and content height 700 give height 192 and Y
                // = 700 - 192 - 4 = 504.
                _darkBlock = Draw.DrawRectangle(new Rectangle(0f, 0f, _window.AnchorBounds.Width, _window.AnchorBounds.Height * 0.24f));
                _darkBlock.Y = _window.content.AnchorBounds.Height - _darkBlock.Height - 4;
            }
            // Letterbox
            else
		    {
                // The band's height comes from the background's height before and after its Y
                // scale grows by 0.2, and the band is placed below the content by that height.
                float prevHeight = _window.Bg.Height;
                _window.Bg.ScaleY += 0.2f;

                _darkBlock = Draw.DrawRectangle(new Rectangle(0f, 0f, _window.AnchorBounds.Width, prevHeight - _window.Bg.Height));
                _darkBlock.Y = _window.content.AnchorBounds.Height + _darkBlock.Height;
            }
            _darkBlock.Alpha = 0.3f;
            // Centres the band horizontally within the content.
            _darkBlock.X = (_window.content.AnchorBounds.Width - _darkBlock.Width) / 2;
            _window.content.AddChild(_darkBlock);

		    
            // Continue button
			_continueButton = MenuUtils.CreateNineSliceButton(
				(int) (_window.content.Width * 0.48f),
				(int) (_window.content.Height * 0.12f),
				"Menus/assets/png/" + Assets.common.btn_generique_green,
				LocStringExtensions.LocString("menu.CONTINUE", false), 40, 0x3A3532u, TextFormatAlign.Center
				);
		    // X centres the button on the band's width, and Y centres it on the band's height,
		    // e.g. band Y 504, band height 192 and button height 84 give 504 + 54 = 558.
		    _continueButton.X = (_darkBlock.Width - _continueButton.Width) / 2;
		    _continueButton.Y = _darkBlock.Y + (_darkBlock.Height - _continueButton.Height) / 2;

            // Outside 16:9, the button moves up one band height and the whole window moves up half
            // of one.
            if (!(_videoAspectRatio == _16_9))
		    {
                _continueButton.Y -= _darkBlock.Height;
                _window.Y -= _darkBlock.Height / 2;
            }
			
			_continueButton.onClick += CloseWindow;
			// The button stays hidden unless the quick-video debug toggle is set; otherwise it
			// first appears when playback stops.
			if(!MenuUtils.s_dbgToggleQuickVideo)
			{
			    _continueButton.Visible = false;
			}
            _window.content.AddChild(_continueButton);
		}

		protected override void RemoveBaseEventListeners()
		{
			base.RemoveBaseEventListeners();
			_blocker.TouchEnd -= (target,  touchEvent) => CloseWindow();
		}

		public override void Hide()
		{
			base.Hide();
			// Removes the handler added in Show, so a hidden popup no longer loops or reveals the
			// button.
			_video.PlaybackChanged -= OnPlaybackChangedEvent;
		}

		/// <summary>
		/// Each fade handler starts the opposite alpha tween and names the other as its OnComplete,
		/// so once started, the glow pulses between 0 and 1 without end.
		/// </summary>
		private void OnFadeInComplete(object sender)
		{
			_buttonGlowAnim = Tween.To(_buttonGlow, 420, new TweenProperties(new {alpha = 0f}, 0, Easing.Quartic.EaseOut) {OnComplete = OnFadeOutComplete});
		}

		private void OnFadeOutComplete(object sender)
		{
			_buttonGlowAnim = Tween.To(_buttonGlow, 420, new TweenProperties(new { alpha = 1f }, 0, Easing.Quartic.EaseOut) { OnComplete = OnFadeInComplete });
		}

		private void CloseWindow()
		{
			Hide();
		}

		/// <summary>
		/// Only the Stop code is handled; any other status is ignored.
		/// </summary>
		private void OnPlaybackChangedEvent(object sender, VideoPlaybackEventArgs args)
		{
			if (args.Code == VideoPlaybackEventArgs.StatusCode.Stop)
			{
				if (!_continueButton.Visible)
				{
					_continueButton.Visible = true;
					_continueButton.Alpha = 0f;
					_anim = Tween.To(_continueButton, 420f, new TweenProperties(new {alpha = 1f}, 0f, Easing.Quartic.EaseOut));
					// Blocker taps are wired only when the button was hidden, so with the debug
					// toggle on, the blocker never closes the popup.
					_blocker.TouchEnd += (target, touchEvent) => CloseWindow();
				}
				// Seeking to 0 and resuming makes the video loop after every stop.
				_video.Seek(0f);
                _video.Resume();
			}
		}

        #region IFastAccess Members
        /// <summary>
        /// Synchronized on a static method locks on the type, so concurrent first callers build the
        /// map only once.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetTutorialVideoPopupFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(9){[new FastTokenKey("[UserInterface.dll]UserInterface.Popups.TutorialVideoPopup", "_videoAspectRatio")] = 1, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.TutorialVideoPopup", "_window")] = 2, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.TutorialVideoPopup", "_video")] = 3, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.TutorialVideoPopup", "_continueButton")] = 4, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.TutorialVideoPopup", "_buttonGlow")] = 5, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.TutorialVideoPopup", "_buttonGlowAnim")] = 6, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.TutorialVideoPopup", "_anim")] = 7, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.TutorialVideoPopup", "_blocker")] = 8, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.TutorialVideoPopup", "_darkBlock")] = 9};
            int value;
            // Names not in the map go to PopupBase with level + 1; known names carry the level in
            // bits 24 and up, e.g. "_window" at level 0 gives 2.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out value)) value = PopupBase.GetPopupBaseFastToken(fastTokenKey, level + 1);
            else value |= level << 24;
            return value;
        }
        /// <summary>
        /// A nonzero level steps one class down. At level 0 the value is cast to the field's type,
        /// so token 1 needs a boxed float or it throws InvalidCastException; unknown tokens throw
        /// FastAccessException.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0) { SetFastValueAtLevel(token, --level, value); return; }
            switch ((FastTokenKey.FastTokenMemberIndexType)token)
            {
            case (FastTokenKey.FastTokenMemberIndexType)1: _videoAspectRatio = (float)value; break;
            case (FastTokenKey.FastTokenMemberIndexType)2: _window = (TopBarWindow)value; break;
            case (FastTokenKey.FastTokenMemberIndexType)3: _video = (Video)value; break;
            case (FastTokenKey.FastTokenMemberIndexType)4: _continueButton = (FancyButton)value; break;
            case (FastTokenKey.FastTokenMemberIndexType)5: _buttonGlow = (NineSliceSprite)value; break;
            case (FastTokenKey.FastTokenMemberIndexType)6: _buttonGlowAnim = (Tween)value; break;
            case (FastTokenKey.FastTokenMemberIndexType)7: _anim = (Tween)value; break;
            case (FastTokenKey.FastTokenMemberIndexType)8: _blocker = (Sprite)value; break;
            case (FastTokenKey.FastTokenMemberIndexType)9: _darkBlock = (Sprite)value; break;
            default: throw new FastAccessException((FastTokenKey.FastTokenMemberIndexType)token);
            }
        }
        /// <summary>
        /// Mirrors SetFastValue; token 1 returns the aspect ratio boxed as a float.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            object ret;
            if (level != 0) { ret = GetFastValueAtLevel(token, --level); return ret; }
            switch ((FastTokenKey.FastTokenMemberIndexType)token)
            {
            case (FastTokenKey.FastTokenMemberIndexType)1: ret = _videoAspectRatio; break;
            case (FastTokenKey.FastTokenMemberIndexType)2: ret = _window; break;
            case (FastTokenKey.FastTokenMemberIndexType)3: ret = _video; break;
            case (FastTokenKey.FastTokenMemberIndexType)4: ret = _continueButton; break;
            case (FastTokenKey.FastTokenMemberIndexType)5: ret = _buttonGlow; break;
            case (FastTokenKey.FastTokenMemberIndexType)6: ret = _buttonGlowAnim; break;
            case (FastTokenKey.FastTokenMemberIndexType)7: ret = _anim; break;
            case (FastTokenKey.FastTokenMemberIndexType)8: ret = _blocker; break;
            case (FastTokenKey.FastTokenMemberIndexType)9: ret = _darkBlock; break;
            default: throw new FastAccessException((FastTokenKey.FastTokenMemberIndexType)token);
            }
            return ret;
        }
        #endregion
    }
}
