/*
 * Shows a dialog with a character, either an animated 3D effect or a bitmap image, beside a speech
 * bubble holding a title, body text and an optional button. Show stores the PopupData, fills the
 * texts, picks the character kind, creates the button on first need, then runs AlignAssets, which
 * picks the compact layout for Popup-type dialogs and the full-screen layout otherwise. When the
 * data asks for an in-animation, AnimateIn fades and slides the parts in and starts a delay clip;
 * Advance plays that clip and, once it ends, attaches the button and stage touch handlers. A touch
 * then either hides the dialog or completes the data's Closed task when a follow-up is expected,
 * and stage resizes redraw the blocker and redo the layout.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.VFX;
using System;
using System.ComponentModel;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Game.Data.Racing;
using Ixtarex.Aspects;
using Game.Motion;
using Clip = Game.Motion.Clip;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Media;
using Game;
using Game.Utils;
using System.Runtime.CompilerServices;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Popups
{
	/// <summary>
	/// Dialog popup showing a character next to a speech bubble.
	/// </summary>
	[UIAsset("Menus/UITemplates/popup/tutorial/dialog_popup.ui")]
	public class DialogPopup : PopupBase
	{
		#region Instance
		/// <summary>
		/// True when the character is drawn by mc_img_char instead of the 3D effect; AnimateIn
		/// reads it to pick which one slides in.
		/// </summary>
		private bool _isImage = false;
		/// <summary>
		/// Set by OnClickButton before hiding and reported by GetClosingArgs, so the receiver can
		/// tell a button close from a tap close.
		/// </summary>
		private bool _wasButton = false;
		#endregion

		#region GUI
		[Category("Sprites")]
		public Sprite mc_bubble_container { get; set; }
		[Category("Sprites")]
		public BitmapBase mc_bubble_point { get; set; }
		[Category("Sprites")]
		public NineSliceSprite mc_text_bg { get; set; }
		[Category("Sprites")]
		public TextBase tf_label { get; set; }
		[Category("Sprites")]
		public TextBase tf_title { get; set; }

		/// <summary>
		/// Full-viewport, nearly transparent filled rectangle, drawn at local 0,0 and moved to the
		/// viewport origin by AlignAssets.
		/// </summary>
		private Sprite mc_blocker;
		private BitmapBase mc_img_char;
		/// <summary>
		/// Created by the first Show whose data has a button and parented to the bubble container,
		/// so it moves with the bubble.
		/// </summary>
		private FancyButton _button;
		private TextBase tf_tap_to_continue;
		#endregion

		#region 3d character
		private WorldDisplay _3dCharHolder;
		private VFX _3dChar;
		#endregion

		#region Data
		private PopupData _data;
		/// <summary>
		/// 912 during setup and 1000 once the compact layout runs; the title and tap-to-continue
		/// widths are derived from it only in ElementsSetup.
		/// </summary>
		private float _bubbleWidth;
		/// <summary>
		/// Set by the layouts to 40% or 98% of the viewport height.
		/// </summary>
		private float _imageHeight;
		private bool _hasFollowup;
		#endregion

		#region Delayed input
		/// <summary>
		/// Delay clip created by AnimateIn; while it is non-null Advance keeps playing it, and
		/// input handlers are attached only when it finishes.
		/// </summary>
		private Clip _delayBeforeInput;
		#endregion

		public DialogPopup()
		{
			this.Name = "DialogPopup";
		}

		protected override void ElementsSetup()
		{
			Rectangle viewport = this.LocalViewport;

			base.ElementsSetup();
			this._3dCharHolder = new WorldDisplay();
			this._3dCharHolder.Name = "mc_vfxHolder";
			this._3dCharHolder.MouseChildren = false;
			this._3dCharHolder.MouseEnabled = false;
			this.AddChild(this._3dCharHolder);

			this.mc_img_char = new BitmapBase();
			this.AddChild(this.mc_img_char);

			// With 912, the title width becomes 812 and the tap-to-continue width 872.
			this._bubbleWidth = 912;

			mc_blocker = new Sprite();
			mc_blocker.Name = "mc_blocker";
			// create tap on screen overlay
			mc_blocker.Graphics.BeginFill();
			mc_blocker.Graphics.DrawRect(0, 0, viewport.Width, viewport.Height);
			mc_blocker.Alpha = 0.05f;
			mc_blocker.Graphics.EndFill();
			this.AddChild(this.mc_blocker);

			//Demo Text
			this.mc_bubble_point.Y = 75;
			this.mc_text_bg.Size = new Vector2(_bubbleWidth, 300);
			this.tf_label.Text = "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Aliquam quis ex condimentum, varius nibh vel, aliquam est. Integer laoreet facilisis velit quis ultrices. Maecenas nulla velit, blandit nec massa vitae, ullamcorper tempor nibh. Nunc in tempus nisl, consectetur consectetur nunc. Ut pharetra commodo ex eget tincidunt.";

			// One TextFormat instance is changed and passed to every SetStyle call; no font name
			// is assigned to it until just before "highlight", so the three styles registered
			// earlier go in without a font name set.
			StyleSheet styles = new StyleSheet();
			TextFormat format = new TextFormat();
			format.Color = 39354;
			styles.SetStyle("gwen_color", format);
			format.Color = 41842;
			styles.SetStyle("earl_color", format);
			format.Color = 41842;
			styles.SetStyle("character", format);
			format.Color = 174065;
			format.FontName = "rajdhani_semibold";
			styles.SetStyle("highlight", format);
			format.Color = 8740535;
			format.FontName = "rajdhani_semibold";
			styles.SetStyle("xp", format);
			format.Color = 15391267;
			format.FontName = "rajdhani_semibold";
			styles.SetStyle("credits", format);
			format.Color = 16077649;
			format.FontName = "rajdhani_semibold";
			styles.SetStyle("race_invites", format);
			format.Color = 2869229;
			format.FontName = "rajdhani_semibold";
			styles.SetStyle("blueprints", format);
			format.Color = 16088117;
			format.FontName = "rajdhani_semibold";
			styles.SetStyle("building", format);
			format.Color = 7726169;
			format.FontName = "rajdhani_semibold";
			styles.SetStyle("hard_currency", format);
			format.Color = 16099143;
			format.FontName = "rajdhani_semibold";
			styles.SetStyle("trophies", format);
			format.FontName = "rajdhani_semibold";
			format.Color = 15738454;
			styles.SetStyle("red", format);
			format.FontName = "rajdhani_semibold";
			format.Color = 2341945;
			styles.SetStyle("green", format);
			format.FontName = "rajdhani_semibold";
			format.Color = 16757760;
			styles.SetStyle("yellow", format);
			format.FontName = "rajdhani_semibold";
			format.Color = 8716286;
			styles.SetStyle("blue", format);

			this.tf_title.Width = _bubbleWidth - 100;
			this.tf_title.Height = 150;
			this.tf_title.Text = "OMG TITLE";
			// Only the body label gets the stylesheet, so style tags in the title text get no
			// styling.
			this.tf_label.StyleSheet = styles;

			this.tf_tap_to_continue = new TextBase();
			this.tf_tap_to_continue.Name = "tf_tap_to_continue";
			this.tf_tap_to_continue.Width = _bubbleWidth - 40;
			this.tf_tap_to_continue.Height = 150;
			this.tf_tap_to_continue.TextColor = 0xffffff;
			this.tf_tap_to_continue.Multiline = false;
			this.tf_tap_to_continue.FontName = "rajdhani_semibold";
			this.tf_tap_to_continue.Filters = new Filter[] { new DropShadowFilter(4, (float)Math.PI * 0.25f, 1, false)};
			this.tf_tap_to_continue.Align = TextFormatAlign.Center;
			this.tf_tap_to_continue.Text = "menu.TAP_TO_CONTINUE".LocString(true);
			this.tf_tap_to_continue.FontSize = 75;
			this.AddChild(this.tf_tap_to_continue);
			// Stays hidden until AlignAssetDefault shows it; the compact layout hides it again.
			this.tf_tap_to_continue.Visible = false;

			AlignAssets();

			// Unsubscribed in Destroy.
			this.Stage.StageResized += OnResize;
		}

		private void AlignAssets()
		{
			Rectangle viewport = this.LocalViewport;
			this.mc_blocker.X = viewport.X;
			this.mc_blocker.Y = viewport.Y;
			this.mc_blocker.Width = viewport.Width;
			this.mc_blocker.Height = viewport.Height;

			this.tf_title.X = mc_text_bg.X + 60;
			this.tf_title.Y = mc_text_bg.Y + 35;

			this.tf_label.X = mc_text_bg.X + 60;
			// The label sits 20 below the rendered title; a title at Y 35 with TextHeight 60 puts
			// the label at 115 relative to the bubble background.
			this.tf_label.Y = tf_title.Y + this.tf_title.TextHeight + 20;

			// Centres horizontally: a viewport at X 0 with width 1920 and the 872-wide field gives
			// X = 960 - 436 = 524.
			this.tf_tap_to_continue.X = viewport.X + (viewport.Width * .5f) - this.tf_tap_to_continue.Width * 0.5f;
			this.tf_tap_to_continue.Y = viewport.Y + viewport.Height - this.tf_tap_to_continue.TextHeight - 100;

            // Whenever _data.HasButton is true the button exists here, because Show creates it
            // before its own AlignAssets call; before the first Show, _data is null and this
            // branch is skipped.
            if (_data != null && _data.HasButton)
            {
                this._button.X = this.mc_text_bg.Width * 0.5f - this._button.AnchorBounds.Width * 0.5f;
                // Height is title + label + 100 padding + button + 10; with 60, 200 and a 64-high
                // button that is 434, and the button's Y becomes bubble Y + 434 - 64 - 20 = bubble
                // Y + 350.
                this.mc_text_bg.Height = this.tf_title.TextHeight + this.tf_label.TextHeight + 100 + this._button.AnchorBounds.Height + 10;

                this._button.Y = this.mc_text_bg.Y + this.mc_text_bg.Height - this._button.AnchorBounds.Height - 20;
            }
            else
            {

                this.mc_text_bg.Height = this.tf_title.TextHeight + this.tf_label.TextHeight + 100;
            }

            // The small layout overrides the title and label positions set above and recomputes
            // the bubble height, keeping room for a button.
            if (_data != null && _data.DialogTypeID == DialogChapter.dialogTypeId.Popup)
            {
				AlignAssetsSmall();
            }
            else
			{
				AlignAssetDefault();
			}
        }

		/// <summary>
		/// Compact layout for Popup-type dialogs: widens the bubble to 1000, indents the text by
		/// 137, places the bubble near the bottom centre and puts the image at natural scale
		/// against the bubble's left edge.
		/// </summary>
		private void AlignAssetsSmall()
		{
			this.tf_tap_to_continue.Visible = false;

			Rectangle viewport = this.LocalViewport;

			_bubbleWidth = 1000;
			this.mc_text_bg.Width = _bubbleWidth;
			this.tf_label.Width = _bubbleWidth - 137;

			this.tf_title.X = mc_text_bg.X + 137;
			this.tf_title.Y = mc_text_bg.Y + 35;

			this.tf_label.X = mc_text_bg.X + 137;
			this.tf_label.Y = tf_title.Y + this.tf_title.TextHeight + 20;

			this._imageHeight = viewport.Height * 0.4f;
			this.mc_img_char.ScaleY = this.mc_img_char.ScaleX = 1;

			this.mc_text_bg.Height = this.tf_title.TextHeight + this.tf_label.TextHeight + 100;
			if (_data.HasButton && this._button != null)
			{
				this.mc_text_bg.Height += this._button.AnchorBounds.Height + 10;
				this._button.X = this.mc_text_bg.Width * 0.5f - this._button.AnchorBounds.Width * 0.5f;
				this._button.Y = this.mc_text_bg.Y + this.mc_text_bg.Height - this._button.AnchorBounds.Height - 20;
			}

			this.mc_bubble_container.X = viewport.X + viewport.Width * 0.5f - this.mc_bubble_container.Width * 0.5f + 20;
			// Bubble bottom sits 96 above the viewport bottom, then the next line lifts it a
			// further 160.
			this.mc_bubble_container.Y = viewport.Y + viewport.Height - this.mc_text_bg.Height - 96;

			this.mc_bubble_container.Y -= 160;
			this.mc_img_char.X = this.mc_bubble_container.X - this.mc_img_char.Width * 0.5f;
			this.mc_img_char.Y = this.mc_bubble_container.Y + this.mc_text_bg.Height - this.mc_img_char.Height;
			// Moving the image to the last child index draws it above the bubble.
			SetChildIndex(this.mc_img_char, NumChildren - 1);

			if (this._3dChar != null && this._3dCharHolder != null)
			{
				// Scale is relative to a 2304-high viewport, unlike the 1080 reference used in
				// Show and OnResize.
				this._3dChar.ScaleY = this._3dChar.ScaleX = viewport.Height / 2304f;
				this._3dChar.X = this._3dChar.X = (viewport.X + viewport.Width * 0.5f - this.mc_bubble_container.Width * 0.8f);
				this._3dCharHolder.AddChild(this._3dChar);
				SetChildIndex(this._3dCharHolder, NumChildren - 1);
			}
		}

		/// <summary>
		/// Full-screen layout: shows the tap prompt, fits the image to 98% of the viewport height
		/// anchored bottom-left, and centres the bubble vertically, shifted 315 right of centre and
		/// lifted 160.
		/// </summary>
		private void AlignAssetDefault()
		{
			Rectangle viewport = this.LocalViewport;
			this.tf_tap_to_continue.Visible = true;
			this._imageHeight = viewport.Height * 0.98f;
			this.mc_img_char.Height = this._imageHeight;
			// Setting Height changes ScaleY; copying it to ScaleX keeps the image's aspect ratio.
			this.mc_img_char.ScaleX = this.mc_img_char.ScaleY;
			this.mc_img_char.X = viewport.X;
			this.mc_img_char.Y = viewport.Y + viewport.Height - this.mc_img_char.Height;

			this.mc_bubble_container.X = viewport.X + viewport.Width * 0.5f - this.mc_bubble_container.Width * 0.5f + 315;
			this.mc_bubble_container.Y = viewport.Y + viewport.Height * 0.5f - this.mc_text_bg.Height * 0.5f;

			this.mc_bubble_container.Y -= 160;
		}

		public void OnResize(object sender, EventArgs e)
		{
			Rectangle viewport = this.LocalViewport;

			//Resize tap overlay
			mc_blocker.Graphics.Clear();
			mc_blocker.Graphics.BeginFill();
			mc_blocker.Graphics.DrawRect(0, 0, viewport.Width, viewport.Height);
			mc_blocker.Alpha = 0.05f;
			mc_blocker.Graphics.EndFill();

			if (this._3dChar != null)
			{
				this._3dChar.X = viewport.X;
				this._3dChar.Y = viewport.Y + viewport.Height;
				this._3dChar.Loop = true;
				// Same scale rule as Show: a 2160-high viewport gives a scale of 2.
				this._3dChar.ScaleX = this._3dChar.ScaleY = viewport.Height / 1080f;
				this._3dCharHolder.AddChild(this._3dChar);
			}

			// Runs after the effect is reset so the compact layout can still override the effect's
			// scale and X.
			AlignAssets();
		}

		/// <summary>
		/// Both touch events are removed because Advance attaches only one of them, chosen by
		/// CloseOnTouchBegin.
		/// </summary>
		protected override void RemoveBaseEventListeners()
		{
			base.RemoveBaseEventListeners();
			Stage.TouchBegin -= this.onClickBlocker;
			Stage.TouchTap -= this.onClickBlocker;
		}

		private void onClickBlocker(object sender, TouchEventArgs touchEvent)
		{

			// Touches whose sender is a FancyButton inside this dialog are ignored here, leaving
			// them to the button's onClick handler so the tap does not also close the dialog.
			if (sender is FancyButton)
			{
				if ((sender as DisplayObject).GetParentOfType(typeof(DialogPopup)) != null)
				{
					return;
				}
			}

			// With a follow-up the dialog stays open and the Closed task source, when present, is
			// completed with true; without one the dialog hides.
			if (_hasFollowup)
				data?.Closed?.TrySetResult(true);
			else
				Hide();
		}

		public override void Show(PopupData data)
		{
			base.Show(data);

			this._data = data;

			this.tf_title.Text = data.title.LocString(false);
            // A pre-localised description is shown as-is; otherwise it is treated as a
            // localisation key.
            if (data.IsDescLocalised)
            {
				this.tf_label.Text = data.desc;
			}
            else
            {
				this.tf_label.Text = data.desc.LocString(false);
			}
			
			_hasFollowup = data.hasFollowup;

			Rectangle viewport = this.LocalViewport;
			// The 3D path needs a non-empty char3d and a non-Popup type; the effect is loaded only
			// while none is held, so later Show calls keep the first loaded effect.
			if (data.char3d != string.Empty && !(_data.DialogTypeID == DialogChapter.dialogTypeId.Popup))
			{
				if (this._3dChar == null)
				{
					_isImage = false;

					this._3dChar = this.LoadVFX(data.char3d);
					this._3dChar.X = viewport.X;
					this._3dChar.Y = viewport.Y + viewport.Height;
					this._3dChar.Loop = true;
					this._3dChar.ScaleX = this._3dChar.ScaleY = viewport.Height / 1080f;
					this._3dCharHolder.AddChild(this._3dChar);
				}
			}
			else
			{
				_isImage = true;

				this.mc_img_char.Img = data.image == string.Empty ? "" : data.image;

				// Popup-type dialogs always show the avatar asset, overriding data.image.
				if (_data.DialogTypeID == DialogChapter.dialogTypeId.Popup)
				{
					this.mc_img_char.Img = "Menus/assets/png/" + Assets.tutorial.avatar_henry;
				}
			}

			// The button is built once, so its label comes from the ButtonStringID of the first
			// Show that needed it.
			if(_data.HasButton && _button == null)
            {
				_button = MenuUtils.CreateNineSliceButton(456, 64, "Menus/assets/png/" + Assets.common.btn_generique_green, data.ButtonStringID.LocString(false), 40, 0x3A3A32, TextFormatAlign.Center, null, 0, 0, 20, false, true, "", "rajdhani_semibold", 0);

				this.mc_bubble_container.AddChild(_button);
			}

			// Layout runs after the texts and button are set because the bubble height depends on
			// their rendered sizes.
			AlignAssets();

			//BoxIn bubble
			if (data.playInAnimation)
			{
				// Only this path creates the delay clip, which is what later attaches the input
				// handlers.
				AnimateIn(data.AnimationTime);
			}
		}

		private void OnClickButton()
        {
			// Set before Hide so GetClosingArgs reports the button close.
			_wasButton = true;
			Hide();
        }

		public override PopupEventArgs GetClosingArgs()
		{
			var args = new PopupEventArgs();
			args.type = typeof(DialogPopup);
			args.data = new DialogClosingArgs();
			(args.data as DialogClosingArgs).wasButton = _wasButton;
			return args;
		}

		public override void Advance(ref TimeSpan dt)
		{
			base.Advance(ref dt);

			// ensure we want to Advance as a UIRoot
			NeedsAdvance = true;

			// When Play returns false the delay has ended: the tap prompt fades in over 370, the
			// input handlers are attached once, the clip is cleared and advancing stops.
			if (_delayBeforeInput != null)
			{
				if (!_delayBeforeInput.Play(dt))
				{
					Tween.To(
					this.tf_tap_to_continue,
					370f,
					new TweenProperties(
						new
						{
							alpha = 1
						},
						0,
						Easing.Cubic.EaseOut
					)
				);

					if(_button != null)
					{
						_button.onClick += this.OnClickButton;
					}

					// Chooses between closing on the first touch down and closing on a completed
					// tap.
					if (_data.CloseOnTouchBegin)
                    {
						Stage.TouchBegin += this.onClickBlocker;
					}
                    else
                    {
						Stage.TouchTap += this.onClickBlocker;
					}

					_delayBeforeInput = null;

					// we don't want to advance
					NeedsAdvance = false;
				}
			}
		}

		/// <summary>
		/// The bubble fades in over 320 after a 60 delay, the character slides in from 300 to the
		/// left of its laid-out X, and input is held back for animationTime milliseconds.
		/// </summary>
		private void AnimateIn(int animationTime)
		{
			this.mc_bubble_container.Alpha = 0.00001f;
			this.tf_tap_to_continue.Alpha = 0.00001f;

			Tween.To(
				this.mc_bubble_container,
				320f,
				new TweenProperties(
					new
					{
						alpha = 1f
					},
					60f,
					Easing.Cubic.EaseOut
				)
			);

			if(!_isImage)
            {
				var floatInx = this._3dChar.X;
				this._3dChar.X -= 300;
				Tween.To(
					this._3dChar,
					320f,
					new TweenProperties(
						new
						{
							x = floatInx
						},
						0,
						Easing.Cubic.EaseOut
					)
				);
			}
			else
			{
                // In Popup-type dialogs the image does not slide and keeps its compact-layout
                // position.
                if (!(_data.DialogTypeID == DialogChapter.dialogTypeId.Popup))
                {
					var floatInx = this.mc_img_char.X;
					this.mc_img_char.X -= 300;
					Tween.To(
						this.mc_img_char,
						320f,
						new TweenProperties(
							new
							{
								x = floatInx
							},
							0,
							Easing.Cubic.EaseOut
						)
					);
				}
			}

			// An AnimationTime of 500 enables input after half a second of Advance time.
			_delayBeforeInput = new Silence(TimeSpan.FromMilliseconds(animationTime));

			// we need to advance
			NeedsAdvance = true;
		}

		/// <summary>
		/// Unhooks the resize handler, unloads the effect and disposes the holder after the base
		/// teardown.
		/// </summary>
		protected override void Destroy(object sender, EventArgs e)
		{
			base.Destroy(sender, e);
			this.Stage.StageResized -= OnResize;
			if (this._3dChar != null)
			{
				this.UnloadVFX(ref this._3dChar);
				this._3dChar = null;
			}

			this._3dCharHolder?.Dispose();
		}
	}
}
