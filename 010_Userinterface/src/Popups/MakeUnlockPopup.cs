/*
 * Plays a full-screen make-unlock video, then fades in a make logo and a tap-to-continue prompt,
 * and reports the end through AnimDone. Init runs on AddedToStage and creates the video, logo box
 * and prompt, so SetContent must come after the control is on the stage. SetContent starts the
 * video, hides the showcase layer and tells the audio tracker a cutscene is playing. When playback
 * stops, the logo and prompt fade in and a stage tap calls Hide, which reverses both and raises
 * AnimDone. A video initialization error goes straight to Hide.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Logs;
using Game.Components.Audio;
using Game.Data.Cars;
using Game.Utils;
using UserInterface.Popups.MakeUnlockPopupObjects;
using UserInterface.Popups.Params;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Controls;

namespace UserInterface.Popups
{
	public class MakeUnlockPopup : ContainerControl, IFastAccess
	{
		#region Auto-generated Code

		[Aspect(Scope = "Global")]
		[AspectClassTransformation]
		[ReplaceAspect]
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// Above level zero the call goes to the base class with the level reduced by one.
			// Tokens 1 to 12 name this class's fields.
			if (level > 0) { base.SetFastValueAtLevel(token, --level, value); return; }
			switch (token)
			{
				case 1:
					this.AnimDone = (OnAnimDone)value;
					break;
				case 2:
					this._carMake = (CarMake)value;
					break;
				case 3:
					this._video = (Video)value;
					break;
				case 4:
					this._title = (DisplayObject)value;
					break;
				case 5:
					this._tapToContinue = (TextBase)value;
					break;
				case 6:
					this._titleShow = (Tween)value;
					break;
				case 7:
					this._titleHide = (Tween)value;
					break;
				case 8:
					this._tapToContinueAnim = (Tween)value;
					break;
				case 9:
					this._makeLogo = (Tween)value;
					break;
				case 10:
					this._videoFade = (Tween)value;
					break;
				case 11:
					this._blocker = (Sprite)value;
					break;
				case 12:
					this._makeLogoBox = (MakeLogoBox)value;
					break;
				default:
					throw new FastAccessException(token);
			}
		}

		[Aspect(Scope = "Global")]
		[AspectClassTransformation]
		[ReplaceAspect]
		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level > 0) return base.GetFastValueAtLevel(token, --level);
			switch (token)
			{
				case 1: return this.AnimDone;
				case 2: return this._carMake;
				case 3: return this._video;
				case 4: return this._title;
				case 5: return this._tapToContinue;
				case 6: return this._titleShow;
				case 7: return this._titleHide;
				case 8: return this._tapToContinueAnim;
				case 9: return this._makeLogo;
				case 10: return this._videoFade;
				case 11: return this._blocker;
				case 12: return this._makeLogoBox;
				default:
					throw new FastAccessException(token);
			}
		}

		[OriginalCode("0.1/FastAccessWeaver", "1.3.3")]
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static new int GetFastTokenAndAdjustLevel(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>
			{
				{ new FastTokenKey("[UserInterface.dll]UserInterface.Popups.MakeUnlockPopup", "AnimDone"), 1 },
				{ new FastTokenKey("[UserInterface.dll]UserInterface.Popups.MakeUnlockPopup", "_carMake"), 2 },
				{ new FastTokenKey("[UserInterface.dll]UserInterface.Popups.MakeUnlockPopup", "_video"), 3 },
				{ new FastTokenKey("[UserInterface.dll]UserInterface.Popups.MakeUnlockPopup", "_title"), 4 },
				{ new FastTokenKey("[UserInterface.dll]UserInterface.Popups.MakeUnlockPopup", "_tapToContinue"), 5 },
				{ new FastTokenKey("[UserInterface.dll]UserInterface.Popups.MakeUnlockPopup", "_titleShow"), 6 },
				{ new FastTokenKey("[UserInterface.dll]UserInterface.Popups.MakeUnlockPopup", "_titleHide"), 7 },
				{ new FastTokenKey("[UserInterface.dll]UserInterface.Popups.MakeUnlockPopup", "_tapToContinueAnim"), 8 },
				{ new FastTokenKey("[UserInterface.dll]UserInterface.Popups.MakeUnlockPopup", "_makeLogo"), 9 },
				{ new FastTokenKey("[UserInterface.dll]UserInterface.Popups.MakeUnlockPopup", "_videoFade"), 10 },
				{ new FastTokenKey("[UserInterface.dll]UserInterface.Popups.MakeUnlockPopup", "_blocker"), 11 },
				{ new FastTokenKey("[UserInterface.dll]UserInterface.Popups.MakeUnlockPopup", "_makeLogoBox"), 12 },
			};

			int fastToken;
			// Keys not in this table are resolved by ContainerControl one level up. Found tokens
			// get the level in their top byte, so _blocker at level 0 stays 11.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out fastToken))
			{
				fastToken = ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
			}
			else
			{
				fastToken |= level << 24;
			}

			return fastToken;
		}
		#endregion
		public delegate void OnAnimDone();
		/// <summary>
		/// Raised by Hide, both after a tap and after a video error. Hide itself does not remove
		/// the control.
		/// </summary>
		public OnAnimDone AnimDone;

		CarMake _carMake;
		Video _video;
		DisplayObject _title;
		TextBase _tapToContinue;

		Tween _titleShow;
		Tween _titleHide;
		Tween _tapToContinueAnim;
		Tween _makeLogo;
		Tween _videoFade;

		Sprite _blocker;


		private MakeLogoBox _makeLogoBox;

		/// <summary>
		/// Frame ratio used to size the video so it covers the whole viewport.
		/// </summary>
		private const float _videoAspectRatio = 16 / 9f;

		private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

		public MakeUnlockPopup()
		{
			Name = "MakeUnlockPopup";
			AddedToStage += Init;
		}

		void Init(object sender, EventArgs e)
		{

			Rectangle bounds = LocalViewport;

			// Rounding up gives the blocker and video whole-unit sizes that cover any fractional
			// edge.
			bounds.Height = (float)Math.Ceiling(bounds.Height);
			bounds.Width = (float)Math.Ceiling(bounds.Width);

			_blocker = new Sprite();
			AddChild(_blocker);

			Draw.DrawRectangle(bounds, 0x00, _blocker);

			// The blocker is added first, so every later child draws above it.
			_blocker.Alpha = .000001f;

			float stageAspectRatio = bounds.Width / bounds.Height;
			float videoWidth = bounds.Width;
			float videoHeight = bounds.Height;

			// The video is scaled to cover the viewport, and the overflowing side is centred
			// off-screen. For a 1920x1440 viewport (ratio 1.33, below 1.78) the else branch gives
			// width 1440*16/9 = 2560 and X = (1920-2560)/2 = -320. For 2400x1080 (ratio 2.22) the
			// height becomes 2400/1.78 = 1350 and Y = -135.
			if (_videoAspectRatio < stageAspectRatio)
			{
				videoHeight = videoWidth / _videoAspectRatio;
			}
			else
			{
				videoWidth = videoHeight * _videoAspectRatio;
			}


			_video = new Video((int)videoWidth, (int)videoHeight);

			_video.X = bounds.X + (bounds.Width - videoWidth) / 2;
			_video.Y = bounds.Y + (bounds.Height - videoHeight) / 2;

			AddChild(_video);

			_makeLogoBox = new MakeLogoBox();
			AddChild(_makeLogoBox);
			_makeLogoBox.Visible = false;
			// The logo box stays hidden and ignores touches until playback stops.
			_makeLogoBox.MouseChildren = _makeLogoBox.MouseEnabled = false;

			_tapToContinue = new TextBase
			{
				Name = "_tapToContinue",
				Width = bounds.Width,
				FontName = "rajdhani_semibold",
				Align = TextFormatAlign.Center,
				Text = "menu.TAP_TO_CONTINUE".LocString(),
				FontSize = 80,
				MouseEnabled = false,
			};
			AddChild(_tapToContinue);



			// The prompt starts practically invisible and is tweened to full alpha when the video
			// stops.
			_tapToContinue.Alpha = .00001f;

			_tapToContinue.X = bounds.X + (bounds.Width - _tapToContinue.Width) / 2;
			// The prompt sits 20 units above the bottom edge, measured from its text height.
			_tapToContinue.Y = bounds.Y + bounds.Height - _tapToContinue.TextHeight - 20;


			// These handlers pause and resume the video with app focus, and OnRemoved detaches
			// them.
			Stage.World.AppFocusGained += OnFocusGained;
			Stage.World.AppFocusLost += OnFocusLost;
		}

		void OnFocusLost()
		{
			if (_video != null)
			{
				_video.Pause();
			}
		}

		void OnFocusGained()
		{
			if (_video != null)
			{
				_video.Resume();
			}
		}

		public void SetContent(CarMake data)
		{
			_carMake = data;

			// This uses objects created in Init, so calling SetContent before the control reaches
			// the stage fails on null.
			_makeLogoBox.SetContent(_carMake);
			ShowVideo();

			// The showcase layer is hidden for the cutscene and shown again in Hide.
			DisplayObjectUtilities.GetRoot(Stage)?.SetShowCaseLayerVisibility(false);
			// The removal cleanup is registered here, so it is attached only once content has been
			// set.
			RemovedFromStage += OnRemoved;
		}

		void OnRemoved(object sender, EventArgs e)
		{
			Stage.TouchTap -= OnTouchTap;

			Stage.World.AppFocusGained -= OnFocusGained;
			Stage.World.AppFocusLost -= OnFocusLost;
		}

		void ShowVideo()
		{
			// The error handler is attached before File is assigned, so a failure loading that
			// file reaches OnError.
			_video.InitializationError += OnError;

			_video.File = @"Menus/video/" + _carMake.Video;

			// Hide Audio
			AudioHUDTrackerComponent AudioTracker = Ixtarex.Engine.GameApplication.Instance?.World?.Root.GetChildByName("Audio")?.GetComponent<AudioHUDTrackerComponent>();
			// With no application, world, Audio child or tracker component, the lookup yields null
			// and no cutscene notice is sent.
			if (AudioTracker != null)
			{
				AudioTracker.OnCutscenePlayed(true, _video.File.GetFilenameWithoutExtension());
			}

			_video.PlaybackChanged += OnPlaybackChanged;
		}

		void OnError(object sender, VideoErrorEventArgs videoEvent)
		{
			// Unsubscribing first stops a repeated error from running Hide again.
			_video.InitializationError -= OnError;

			Hide();
		}

		void OnPlaybackChanged(object sender, VideoPlaybackEventArgs videoEvent)
		{
			// Only the Stop status acts, and every other playback change is ignored.
			if (videoEvent.Code == VideoPlaybackEventArgs.StatusCode.Stop)
			{
				_tapToContinueAnim = Tween.To(_tapToContinue, 550, new TweenProperties(new { Alpha = 1f }, 0, Easing.Circular.EaseOut));
				// Tap-to-dismiss is armed only now, so taps during playback do nothing.
				Stage.TouchTap += OnTouchTap;

				// Logo
				_makeLogoBox.Visible = true;
				_makeLogoBox.Alpha = 0;
				_makeLogo = Tween.To(_makeLogoBox, 420, new TweenProperties(new { Alpha = 1f }, 150, Easing.Circular.EaseOut));

				// The video fades out while the logo box, added after it, fades in above it.
				_videoFade = Tween.To(_video, 420, new TweenProperties(new { Alpha = 0f }, 0, Easing.Circular.EaseOut));
			}
		}

		void OnTouchTap(object sender, TouchEventArgs touchEvent)
		{

			if (Stage != null)
			{
				// Unsubscribing first keeps later taps from running Hide again. Stage is checked
				// because the control may already be off the stage.
				Stage.TouchTap -= OnTouchTap;
			}

			Hide();
		}

		public void Hide()
		{
			// Unlock Audio
			AudioHUDTrackerComponent AudioTracker = Ixtarex.Engine.GameApplication.Instance?.World?.Root.GetChildByName("Audio")?.GetComponent<AudioHUDTrackerComponent>();
			// This matches ShowVideo and clears the cutscene state with an empty name.
			if (AudioTracker != null)
			{
				AudioTracker.OnCutscenePlayed(false, "");
			}

			if (Stage != null)
			{
				// Once the control has left the stage, Stage is null and the showcase layer is
				// left as is.
				DisplayObjectUtilities.GetRoot(Stage).SetShowCaseLayerVisibility(true);
			}
			AnimDone?.Invoke();
		}

		private DisplayObject CreateMakeUnlockTitle(float width, float height)
		{
			Textfield title = new Textfield();

			title.Width = width;
			title.Height = height;
			title.FontSize = 180;

			title.FontName = "rajdhani_semibold";
			title.TextColor = 0xfffec2;
			title.AntiSpillType = AntiSpillType.None;
			title.Align = TextFormatAlign.Center;
			title.VAlign = TextFormatVAlign.Center;
			title.Text = "menu.NEW_MAKE_UNLOCKED".LocString(false);
			title.MouseEnabled = false;

			title.Pivot = new Ixtarex.Engine.Vector2(title.Width / 2, title.Height / 2);

			// Two glows are stacked: a wide outer one at strength 2 and a tight inner one at
			// strength 3.5.
			GlowFilter outterGlow = new GlowFilter(new Ixtarex.Engine.Color32(244, 106, 63, 255), 6, 6, 2);
			outterGlow.BlurX = 50;
			outterGlow.BlurY = 50;
			outterGlow.Strength = 2f;

			GlowFilter innerGlow = new GlowFilter(new Ixtarex.Engine.Color32(255, 205, 109, 255), 6, 6, 2);
			innerGlow.BlurX = 5;
			innerGlow.BlurY = 5;
			innerGlow.Strength = 3.5f;

			title.Filters = new Ixtarex.Engine.UI.Flash.Filters.Filter[] { outterGlow, innerGlow };

			return title;
		}
	}
}
