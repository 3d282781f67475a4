/*
 * Renders one day cell of a login-bonus calendar from a UI template. SetContent fills it: it stops
 * any running tweens and resets scale, then SetItem hides every state layer and applies the
 * claimed, today or default look. After that, the reward is drawn as either a blueprint card or a
 * scaled token image, with a tinted highlight for special days that are still pending. The today
 * cell runs two looping yoyo tweens, a scale pulse and a glow alpha, which RemoveAnimation stops
 * on refill or on removal from stage.
 */
using System;
using Ixtarex.Engine.UI.Controls;

using UserInterface.Controls;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Utilities;
using UserInterface.Assets;

using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Animation;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Aspects;
using Game.Data;
using Game.Utils;

namespace UserInterface.Menus.LoginBonus.component
{
	[UIDesigner]
	[UIAsset("Menus/UITemplates/login_bonus/CalendarItemView.ui")]
	class CalendarItemView : ContainerControl
	{
		/// <summary>
		/// Each access calls GetChildByName again; the `as` cast gives null if the child is missing
		/// or has another type.
		/// </summary>
		private BitmapBase _selectedBg{ get{ return GetChildByName("SelectedBg") as BitmapBase; } }
		private BitmapBase _selectedBgAnimLayer{ get{ return GetChildByName("SelectedBgAnimLayer") as BitmapBase; } }
		private BitmapBase _bg{ get{ return GetChildByName("Bg") as BitmapBase; } }
		private BitmapBase _highlightedTokenLayer{ get{ return GetChildByName("HighLightedTokenLayer") as BitmapBase; } }
		private BitmapBase _claimedLayer{ get{ return GetChildByName("ClaimedLayer") as BitmapBase; } }
		private TextBase _title{ get{ return GetChildByName("Title") as TextBase; } }
		private TextBase _tokenValue{ get{ return GetChildByName("TokenValue") as TextBase; } }
		private BitmapBase _tokenImg{ get{ return GetChildByName("TokenImg") as BitmapBase; } }
		private MediumBlueprint _bluePrint{ get{ return GetChildByName("MediumBlueprint") as MediumBlueprint; } }
		private BitmapBase _checkmarkImg{ get{ return GetChildByName("CheckmarkImg") as BitmapBase; } }
		private ToolTipHitZone _toolTipHitZone{ get { return GetChildByName("ToolTipHitZone") as ToolTipHitZone; } }

		/// <summary>
		/// Default token image placement, reapplied on every SetContent so a reused cell drops any
		/// special-case layout.
		/// </summary>
		private float _defaultXImg = 18f;
		private float _defaultYImg = 48f;
		private float _defaultHeightImg = 99.2f;

		private CalendarItemData _data;
		private Tween _buttonPulseAnim;
		private Tween _buttonGlowAnim;

		private const uint _defaultHighlightColor = 0xffffff;

	    public bool IsSelected
	    {
	        get { return _data.IsSelected; }
	    }

	    public bool IsClaimed
	    {
	        get { return _data.IsClaimed; }
	    }

	    public CalendarItemView()
	    {
			RemovedFromStage += OnRemovedFromStage;
	    }
		
		void OnRemovedFromStage (object sender, System.EventArgs e)
		{
			// The handler detaches itself and stops the tweens so they stop animating a view that
			// is off stage.
			RemovedFromStage -= OnRemovedFromStage;
			RemoveAnimation();
		}

		public void SetContent(CalendarItemData data)
		{
			// A centered pivot makes the pulse tween scale the cell from its middle.
			NormalizedPivot = new Ixtarex.Engine.Vector2 (0.5f, 0.5f);

			RemoveAnimation ();
			// A previous pulse may have left the scale partway between 1 and 1.1, so the scale is
			// reset before new content is shown.
			ScaleX = ScaleY = 1f;

			_data = data;
			SetItem (_data.DayNumber, _data.IsClaimed, _data.IsSelected);

			_tokenValue.Text = "x" + TextUtilities.FormatNumber (_data.TokenQuantity, 4, 2, 1);

			if (_data.TokenData.Type == Token.EType.Blueprint)
			{
				_bluePrint.SetContent(_data.TokenData.ToCarBP());
				_bluePrint.Visible = true;
				_tokenImg.Visible = false;
				// Only special days that are neither claimed nor today get the highlight; SetItem
				// already hid the layer, so other cells stay plain.
				if(_data.IsSpecial && !_data.IsClaimed && !_data.IsSelected){
					_highlightedTokenLayer.Visible = true;
					uint color = (_bluePrint.CarInfo.Data.CarRarity < 3) ? 0xA2EDFF : MenuUtils.GetColorByCarRarity(_bluePrint.CarInfo.Data.CarRarity);
					Colorize.Tint(_highlightedTokenLayer, color, 100);
				}
			} 
			else 
			{
				_tokenImg.Img = _data.TokenData.BubbleImagePath;
				_tokenImg.Height = _defaultHeightImg;
				// The height is fixed and ScaleX copies ScaleY, so the width follows the image's
				// aspect ratio.
				_tokenImg.ScaleX = _tokenImg.ScaleY;
				_tokenImg.X = _defaultXImg;
				_tokenImg.Y = _defaultYImg;
				_bluePrint.Visible = false;
				_tokenImg.Visible = true;
				if(_data.TokenData.HardcodeType == Token.EHardcodeType.VIP_TOKEN)
				{
					// Centers the image horizontally. For example, a background 150 wide and an
					// image 80 wide give X = 35.
					_tokenImg.X = _bg.Width * 0.5f - _tokenImg.Width * 0.5f;
				} else if (_data.TokenData.HardcodeType == Token.EHardcodeType.GAMEPLAY_FEATURE || _data.TokenData.HardcodeType == Token.EHardcodeType.EXPERIENCE_PER_LEVEL) {
					// These token types are drawn smaller and shifted 10 right and 10 down from
					// the default spot.
					_tokenImg.Height = 82f;
					_tokenImg.ScaleX = _tokenImg.ScaleY;
					_tokenImg.X = 28f;
					_tokenImg.Y = 58f;
				}

				if(_data.IsSpecial && !_data.IsClaimed && !_data.IsSelected){
					_highlightedTokenLayer.Visible = true;
					Colorize.Tint(_highlightedTokenLayer, _defaultHighlightColor, 100);
				}
			}

			// The today cell gets no tooltip; every other cell shows the token tooltip with its
			// description.
			if(!_data.IsSelected){
				_toolTipHitZone.TooltipData = new TokenToolTipData(data.TokenData);
				_toolTipHitZone.TooltipData.ShowDesc = true;
			} else {
				_toolTipHitZone.TooltipData = null;
			}
		}

		private void SetItem(int dayNumber, bool isClaimed, bool isSelected)
		{
			_bg.Visible = true;
			_selectedBgAnimLayer.Visible = _highlightedTokenLayer.Visible = _selectedBg.Visible = _checkmarkImg.Visible = _claimedLayer.Visible = false;

            _title.Text = "menu.DAY_NUMBER".LocString(dayNumber + 1);
			_title.TextColor = 0x555555;
			_tokenValue.TextColor = 0xD9E9F6;

			// Claimed takes precedence, so a day that is both claimed and selected shows the
			// checkmark and gets no animation.
			if (isClaimed)
			{
				_claimedLayer.Visible = true;
				_checkmarkImg.Visible = true;
			} 
			else if (isSelected) 
			{
				// The glow starts invisible and the tween fades it to 1 and back again.
				_selectedBgAnimLayer.Alpha = 0f;
				_selectedBgAnimLayer.Visible = true;
				_selectedBg.Visible = true;
				_bg.Visible = false;
				_title.TextColor = 0x34424E;
				_tokenValue.TextColor = 0x34424E;
				_title.Text = "menu.TODAY".LocString();

				// Both tweens share the 1200 duration and easing so the pulse and the glow stay in
				// step.
				_buttonPulseAnim = new Tween(this, 1200f, new TweenProperties(new TweenScaleXY<float, float>(1.1f, 1.1f), 0f, Easing.Sine.EaseInOut), null);
				_buttonGlowAnim = new Tween(_selectedBgAnimLayer, 1200f, new TweenProperties(new TweenAlpha<int>(1), 0f, Easing.Sine.EaseInOut), null);

				_buttonPulseAnim.Yoyo = _buttonGlowAnim.Yoyo = _buttonPulseAnim.Loop = _buttonGlowAnim.Loop = true;

				_buttonPulseAnim.Play();
				_buttonGlowAnim.Play();
			}
		}
		
		private void RemoveAnimation ()
		{
			// Only the pulse is checked because SetItem always creates both tweens together;
			// nulling them makes repeat calls do nothing.
			if (_buttonPulseAnim != null)
			{
				_buttonPulseAnim.Stop();
				_buttonGlowAnim.Stop();

				_buttonPulseAnim = null;
				_buttonGlowAnim = null;
			}
		}
	}
}
