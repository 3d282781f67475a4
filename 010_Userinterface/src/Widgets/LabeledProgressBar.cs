/*
 * A progress bar widget stacks a nine-slice background, an optional delta sprite, a fill sprite
 * clipped by a skewed mask, and a centred text label, with an optional icon to the right of the
 * text. The parameterised constructor stores paths, sizes and font settings, then calls Init,
 * which builds the children and runs UpdateValues. Each of the four value setters calls
 * UpdateValues, which resizes the delta and the mask, toggles fill visibility and rewrites the
 * label. Assigned sprite properties take precedence over the internally built sprites in the Bg,
 * Fill, Delta, Icon and Label getters.
 */
using System;
using System.ComponentModel;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Game.Utils;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Utilities;
namespace UserInterface.Widgets
{
	public class LabeledProgressBar : ContainerControl
	{
		public float MaxValue
		{
			get
			{
				return _maxValue;
			}
			set
			{
				_maxValue = value;
				UpdateValues();
			}
		}

		public float DeltaValue
		{
			get
			{
				return _deltaValue;
			}
			set
			{
				_deltaValue = value;
				UpdateValues();
			}
		}

		public float MinValue
		{
			get
			{
				return _minValue;
			}
			set
			{
				_minValue = value;
				UpdateValues();
			}
		}

		public float CurrentValue
		{
			get
			{
				return _currentValue;
			}
			set
			{
				_currentValue = value;
				UpdateValues();
			}
		}

		float _maxValue = 1f;

		float _deltaValue = 0.5f;

		float _minValue = 0f;

		float _currentValue = 0f;

		SkewedMask _fillMask;

		TextBase _label;

		NineSliceSprite _fill;

		NineSliceSprite _delta;

		NineSliceSprite _bg;

		Rectangle _bgSize = new Rectangle(0f, 0f, 0f, 0f);

		Rectangle _fillSize = new Rectangle(0f, 0f, 0f, 0f);

		Borders _fillBorders = new Borders(0f, 0f, 0f, 0f);

		Borders _bgBorders = new Borders(0f, 0f, 0f, 0f);

		string _bgPath;

		int _fontSize;

		uint _textColor;

		string _fillPath;

		string _deltaPath;

		string _fontName;

		bool _isLabeled;

		bool _hasDelta;

		public bool IsTextValueRounded = false;

		BitmapBase _icon;

		float _iconSpacing;

		[Category("Sprites")]
		public BitmapBase IconSprite
		{
			get;
			set;
		}

		[Category("Sprites")]
		public NineSliceSprite BgSprite
		{
			get;
			set;
		}

		[Category("Sprites")]
		public NineSliceSprite FillSprite
		{
			get;
			set;
		}

		[Category("Sprites")]
		public NineSliceSprite DeltaSprite
		{
			get;
			set;
		}

		[Category("Sprites")]
		public TextBase LabelSprite
		{
			get;
			set;
		}

		public NineSliceSprite Bg
		{
			get
			{
				return (BgSprite != null) ? BgSprite : _bg;
			}
		}

		public NineSliceSprite Fill
		{
			get
			{
				return (FillSprite != null) ? FillSprite : _fill;
			}
		}

		public NineSliceSprite Delta
		{
			get
			{
				return (DeltaSprite != null) ? DeltaSprite : _delta;
			}
		}

		public BitmapBase Icon
		{
			get
			{
				return (IconSprite != null) ? IconSprite : _icon;
			}
		}

		public TextBase Label
		{
			get
			{
				return (LabelSprite != null) ? LabelSprite : _label;
			}
		}

		public SkewedMask FillMask
		{
			get
			{
				return _fillMask;
			}
		}

		public LabeledProgressBar()
		{
		}

		/// <summary>
		/// When hasDelta is set and no delta path is given, the delta sprite reuses the fill
		/// texture.
		/// </summary>
		public LabeledProgressBar(string bgPath, string fillPath, Rectangle bgSize, Rectangle fillSize, Borders bgBorders = default(Borders), Borders fillBorders = default(Borders), bool isLabeled = true, int fontSize = 25, string fontName = "rajdhani_semibold", uint textColor = 0u, bool hasDelta = false, string deltaPath = "")
		{
			_bgPath = bgPath;
			_fillPath = fillPath;
			if (deltaPath == "" & hasDelta)
			{
				_deltaPath = _fillPath;
			}
			else
			{
				_deltaPath = deltaPath;
			}
			_fillBorders = fillBorders;
			_bgBorders = bgBorders;
			_isLabeled = isLabeled;
			_fontName = fontName;
			_fontSize = fontSize;
			_textColor = textColor;
			_fillSize = fillSize;
			_bgSize = bgSize;
			_hasDelta = hasDelta;
			Init();
		}

		/// <summary>
		/// Does nothing until Init has built the background, so it has no effect after the
		/// parameterless constructor. A previous icon is removed first. The icon height is 75% of
		/// the fill height, and ScaleX copies ScaleY to keep its proportions. X sits past the right
		/// edge of the centred text: width 200, text width 60 and spacing 10 give 100 + 30 + 10 =
		/// 140. The label is not shifted until AlignText runs.
		/// </summary>
		public void AddIcon(string iconPth, float spacing = 10f)
		{
			if (_bg != null)
			{
				if (_icon != null)
				{
					RemoveChild(_icon);
				}
				_iconSpacing = spacing;
				_icon = new BitmapBase(iconPth, false, 50f, 50f);
				_icon.Height = _fillSize.Height * 0.75f;
				_icon.ScaleX = _icon.ScaleY;
				_icon.X = base.AnchorBounds.Width * 0.5f + _label.TextWidth * 0.5f + _iconSpacing;
				_icon.Y = base.AnchorBounds.Height * 0.5f - _icon.Height * 0.5f;
				AddChild(_icon);
			}
		}

		public void RemoveIcon()
		{
			if (_icon != null)
			{
				RemoveChild(_icon);
				_icon = null;
			}
		}

		public void SetIconColor(uint color)
		{
			if (_icon != null)
			{
				Colorize.Tint(_icon, color, 100);
			}
		}

		private void Init()
		{
			// Children are added back to front: background, delta, fill, mask, then the label on
			// top. The fill is drawn only within the mask's width.
			base.AnchorBounds = _bgSize;
			_bg = new NineSliceSprite(_bgPath, _bgSize.Width, _bgSize.Height, _bgBorders.Top, _bgBorders.Right, _bgBorders.Bottom, _bgBorders.Left);
			AddChild(_bg);
			if (_hasDelta)
			{
				_delta = new NineSliceSprite(_deltaPath, _fillSize.Width, _fillSize.Height, _fillBorders.Top, _fillBorders.Right, _fillBorders.Bottom, _fillBorders.Left);
				AddChild(_delta);
			}
			_fill = new NineSliceSprite(_fillPath, _fillSize.Width, _fillSize.Height, _fillBorders.Top, _fillBorders.Right, _fillBorders.Bottom, _fillBorders.Left);
			AddChild(_fill);
			_fillMask = new SkewedMask(_fillSize.Width, _fillSize.Height, 12f, false, 16777215u, false, 1, 0u);
			AddChild(_fillMask);
			_fill.Mask = _fillMask;
			_label = new TextBase();
			_label.Name = "_footerTitle";
			_label.FontSize = _fontSize;
			_label.Width = base.AnchorBounds.Width;
			_label.Height = base.AnchorBounds.Height;
			_label.FontName = _fontName;
			_label.TextColor = _textColor;
			_label.Align = TextFormatAlign.Center;
			_label.VAlign = TextFormatVAlign.Middle;
			_label.MouseEnabled = false;
			AddChild(_label);
			UpdateValues();
		}

		/// <summary>
		/// Minimum and current are added, not subtracted, before dividing by the maximum. With min
		/// 10, current 20, max 100 and fill width 200, the mask is 200 * 0.3 = 60 wide. Current is
		/// capped at the maximum, so 150 of 100 gives the full width. With the default delta 0.5,
		/// the delta covers half the fill width. A maximum of zero yields infinite or NaN widths
		/// rather than an exception.
		/// </summary>
		private void UpdateValues()
		{
			if (_hasDelta)
			{
				Delta.Width = _fillSize.Width * ((_minValue + _deltaValue) / _maxValue);
			}
			if (_fillMask != null)
			{
				_fillMask.X = _fill.X;
				_fillMask.Y = _fill.Y;
				_fillMask.ShapeWidth = _fillSize.Width * ((_minValue + Math.Min(MaxValue, _currentValue)) / _maxValue);
			}
			else
			{
				Fill.Width = Bg.Width * ((_minValue + Math.Min(MaxValue, _currentValue)) / _maxValue);
			}
			// The fill is hidden only when current exactly equals the minimum, not whenever its
			// width is zero.
			if (_minValue == _currentValue)
			{
				Fill.Visible = false;
			}
			else
			{
				Fill.Visible = true;
			}
			// The text is rewritten on every value change when isLabeled is set or a label
			// sprite was supplied.
			if (_isLabeled || LabelSprite != null)
			{
				UpdateText();
			}
		}

		/// <summary>
		/// Sets the mask width directly from the ratio, leaving the stored values and the label
		/// unchanged. Without a mask, only visibility changes. The next UpdateValues call
		/// overwrites the result.
		/// </summary>
		public void ForceRatio(float ratio)
		{
			if (ratio == 0f)
			{
				Fill.Visible = false;
			}
			else
			{
				Fill.Visible = true;
			}
			if (_fillMask != null)
			{
				_fillMask.ShapeWidth = _fillSize.Width * ratio;
			}
		}

		private void UpdateText()
		{
			if (Label != null)
			{
				// Each value is truncated to an int before summing. Min 0.6 and current 2.7 give
				// 2, whereas the unrounded branch shows 3.3.
				if (IsTextValueRounded)
				{
					Label.Text = ((int)_minValue + (int)_currentValue).LocNumber() + "/" + ((int)_maxValue).LocNumber();
				}
				else
				{
					Label.Text = (_minValue + _currentValue) + "/" + _maxValue;
				}
				AlignText();
			}
		}

		/// <summary>
		/// Text set here is replaced by the next value change when the bar is labeled. It does not
		/// realign the icon.
		/// </summary>
		public void SetText(string text)
		{
			if (Label == null)
			{
				return;
			}
			Label.HtmlText = text;
		}

		public void AlignText()
		{
			// Shifts the label left by half of the spacing plus the icon width so the pair stays
			// centred. Spacing 10 and icon width 30 give Label.X -20, and with width 200 and text
			// width 60, Icon.X = -20 + 140 = 120.
			if (Icon != null)
			{
				Label.X = (0f - (_iconSpacing + Icon.Width)) / 2f;
				Icon.X = Label.X + (base.AnchorBounds.Width * 0.5f + Label.TextWidth * 0.5f + _iconSpacing);
			}
			else
			{
				Label.X = 0f;
			}
		}
	}
}
