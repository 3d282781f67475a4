/*
 * Draws a horizontal progress bar out of skewed shapes: a background, an optional delta shape, and
 * a fill clipped by a mask, with optional centered "current/max" text, an icon and a notification
 * dot. Setting any of the four value properties reruns UpdateValues. That method resizes the mask
 * and delta and, on labeled bars, rewrites the text and moves the icon and dot. Both constructors
 * call Init before anything else, because every other method reads the shapes and label it
 * creates. The IFastAccess methods read and write members by numeric token; a lazily built static
 * map turns member-name keys into tokens and packs a level number into the high bits.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Utilities;
using Assets = global::UserInterface.Assets;
namespace UserInterface.Widgets
{
  /// <summary>
  /// Derives from ContainerControl, so the shapes, label and bitmaps are added as children of this
  /// control. The IFastAccess methods are the token switches at the end of the class.
  /// </summary>
  internal class SkewedLabeledProgressBar : ContainerControl, IFastAccess
  {
    /// <summary>
    /// Every width ratio in UpdateValues divides by this value, and it is the right half of the
    /// label. With 0, the float division gives infinity or NaN widths instead of throwing.
    /// </summary>
    private float _maxValue = 1f;
    /// <summary>
    /// Added to _minValue to size the delta shape. With the defaults 0.5 and max 1, the delta
    /// covers half the fill width.
    /// </summary>
    private float _deltaValue = 0.5f;
    /// <summary>
    /// Added to the current and delta values before dividing by max, and added to the current value
    /// in the label text.
    /// </summary>
    private float _minValue;
    private float _currentValue;
    private SkewedMask _fillMask;
    private TextBase _label;
    private SkewedMask _fill;
    private SkewedMask _delta;
    private SkewedMask _bg;
    /// <summary>
    /// Becomes AnchorBounds in Init, and the label size and icon centering read it from there.
    /// </summary>
    private Rectangle _bgSize = new Rectangle(0.0f, 0.0f, 0.0f, 0.0f);
    /// <summary>
    /// Size of the fill, delta and mask at a full bar. UpdateValues scales only the mask width from
    /// it.
    /// </summary>
    private Rectangle _fillSize = new Rectangle(0.0f, 0.0f, 0.0f, 0.0f);
    private int _fontSize;
    private uint _textColor;
    private string _fontName;
    private bool _isLabeled;
    private bool _hasDelta;
    private float _bgOffset;
    private float _fillOffset;
    private uint _bgColor;
    private uint _fillColor;
    private uint _deltaColor;
    /// <summary>
    /// A public field, so changing it does not refresh the text; the new form appears on the next
    /// value change.
    /// </summary>
    public bool IsTextValueRounded;
    private BitmapBase _icon;
    private BitmapBase _notif;
    /// <summary>
    /// Built on first use in GetSkewedLabeledProgressBarFastToken and shared by all instances.
    /// </summary>
    private static Dictionary<FastTokenKey, int> __FastAccessMap;

    /// <summary>
    /// Each of the four value setters stores its field and then reruns UpdateValues. Setting
    /// several values in a row therefore redraws once per assignment.
    /// </summary>
    public float MaxValue
    {
      get
      {
        return this._maxValue;
      }
      set
      {
        this._maxValue = value;
        this.UpdateValues();
      }
    }

    public float DeltaValue
    {
      get
      {
        return this._deltaValue;
      }
      set
      {
        this._deltaValue = value;
        this.UpdateValues();
      }
    }

    public float MinValue
    {
      get
      {
        return this._minValue;
      }
      set
      {
        this._minValue = value;
        this.UpdateValues();
      }
    }

    public float CurrentValue
    {
      get
      {
        return this._currentValue;
      }
      set
      {
        this._currentValue = value;
        this.UpdateValues();
      }
    }

    /// <summary>
    /// The shape accessors return what Init created. Delta stays null when the bar was built
    /// without a delta.
    /// </summary>
    public SkewedMask Bg
    {
      get
      {
        return this._bg;
      }
    }

    public SkewedMask Fill
    {
      get
      {
        return this._fill;
      }
    }

    public SkewedMask Delta
    {
      get
      {
        return this._delta;
      }
    }

    public TextBase Label
    {
      get
      {
        return this._label;
      }
    }

    public SkewedMask FillMask
    {
      get
      {
        return this._fillMask;
      }
    }

    /// <summary>
    /// Default layout is a 340 by 55 background around a 330 by 45 fill, labeled at font size 45.
    /// The icon and text color are applied after Init, because both need the label and shapes to
    /// exist.
    /// </summary>
    public SkewedLabeledProgressBar()
    {
      this._isLabeled = true;
      this._fontName = "rajdhani_semibold";
      this._fontSize = 45;
      this._textColor = 0U;
      this._fillSize = new Rectangle(0.0f, 0.0f, 330f, 45f);
      this._bgSize = new Rectangle(0.0f, 0.0f, 340f, 55f);
      this._hasDelta = false;
      this._bgOffset = 10f;
      this._fillOffset = 8f;
      this._bgColor = 464686U;
      this._fillColor = 1493503U;
      this._deltaColor = 0U;
      this.Init();
      // AddIcon reads the label's text width. It is already set here, because Init ended with
      // UpdateValues on a labeled bar.
      this.AddIcon("Menus/assets/png/" + Assets.common.icon_blueprint);
      this.SetIconColor(16777215U);
      this.SetTextColor(16777215U);
      // Moves the fill 5 units in on both axes, which centers the 330 by 45 fill inside the 340 by
      // 55 background.
      this._fill.X = 5f;
      this._fill.Y = 5f;
    }

    /// <summary>
    /// Takes every layout and color setting as an argument. Unlike the default constructor, it adds
    /// no icon and leaves the fill at its initial position.
    /// </summary>
    public SkewedLabeledProgressBar(Rectangle bgSize, Rectangle fillSize, float bgOffset, float fillOffset, uint bgColor = 0, uint fillColor = 0, bool isLabeled = true, int fontSize = 25, string fontName = "rajdhani_semibold", uint textColor = 0, bool hasDelta = false, uint deltaColor = 0)
    {
      this._isLabeled = isLabeled;
      this._fontName = fontName;
      this._fontSize = fontSize;
      this._textColor = textColor;
      this._fillSize = fillSize;
      this._bgSize = bgSize;
      this._hasDelta = hasDelta;
      this._bgOffset = bgOffset;
      this._fillOffset = fillOffset;
      this._bgColor = bgColor;
      this._fillColor = fillColor;
      this._deltaColor = deltaColor;
      this.Init();
    }

    /// <summary>
    /// Returns without an icon when Init has not created the background. The icon height is three
    /// quarters of the fill height, and ScaleX copies ScaleY so the image keeps its aspect. With
    /// the default 45 high fill the icon is 33.75 high, and in 55 high bounds its Y is 27.5 -
    /// 16.875 = 10.625.
    /// </summary>
    public void AddIcon(string iconPth)
    {
      if (this._bg == null)
        return;
      this._icon = new BitmapBase(iconPth, false, 50f, 50f);
      this._icon.Height = this._fillSize.Height * 0.75f;
      this._icon.ScaleX = this._icon.ScaleY;
      // Places the icon 10 units right of the centered text. UpdateText recomputes this after it
      // shifts the label.
      this._icon.X = (float) (this.AnchorBounds.Width * 0.5 + ((Textfield) this._label).TextWidth * 0.5 + 10.0);
      this._icon.Y = (float) (this.AnchorBounds.Height * 0.5 - this._icon.Height * 0.5);
      this.AddChild((DisplayObject) this._icon);
    }

    /// <summary>
    /// Does nothing before AddIcon, since the dot is sized and placed from the icon.
    /// </summary>
    public void AddNotificationDot()
    {
      if (this._icon == null)
        return;
      this._notif = new BitmapBase();
      this._notif.Img = "Menus/assets/png/" + Assets.common.notification;
      // The dot is 65% of the icon width, scaled uniformly. Its top-left corner sits 10 units
      // inside the icon's lower right corner. UpdateText repeats this placement whenever it moves
      // the icon.
      this._notif.Width = this._icon.Width * 0.65f;
      this._notif.ScaleY = this._notif.ScaleX;
      this._notif.X = this._icon.X + this._icon.Width - 10f;
      this._notif.Y = this._icon.Y + this._icon.Height - 10f;
      this.AddChild((DisplayObject) this._notif);
    }

    public void SetNotificationVisibility(bool visible)
    {
      if (this._notif == null)
        return;
      this._notif.Visible = visible;
    }

    /// <summary>
    /// Each color setter returns quietly when its target does not exist. The fill and background
    /// setters also store the new color in their fields.
    /// </summary>
    public void SetIconColor(uint color)
    {
      if (this._icon == null)
        return;
      Colorize.Tint((DisplayObject) this._icon, color, 100);
    }

    public void SetFillColor(uint fillColor)
    {
      if (this._fill == null)
        return;
      this._fillColor = fillColor;
      Colorize.Tint((DisplayObject) this._fill, fillColor, 100);
    }

    public void SetBgColor(uint bgColor)
    {
      if (this._bg == null)
        return;
      this._bgColor = bgColor;
      Colorize.Tint((DisplayObject) this._bg, bgColor, 100);
    }

    /// <summary>
    /// No null check; Init creates _label in both constructors.
    /// </summary>
    public void SetTextColor(uint textColor)
    {
      this._textColor = textColor;
      ((Textfield) this._label).TextColor = this._textColor;
    }

    /// <summary>
    /// The creation order sets the child order: background, then delta, fill and mask, with the
    /// label added last so the text sits above the bar.
    /// </summary>
    private void Init()
    {
      this.AnchorBounds = this._bgSize;
      this._bg = new SkewedMask(this._bgSize.Width, this._bgSize.Height, this._bgOffset);
      Colorize.Tint((DisplayObject) this._bg, this._bgColor, 100);
      this.AddChild((DisplayObject) this._bg);
      if (this._hasDelta)
      {
        // The delta uses the fill's size and offset. It is added before the fill, so the fill
        // covers it up to the current value.
        this._delta = new SkewedMask(this._fillSize.Width, this._fillSize.Height, this._fillOffset);
        Colorize.Tint((DisplayObject) this._delta, this._deltaColor, 100);
        this.AddChild((DisplayObject) this._delta);
      }
      this._fill = new SkewedMask(this._fillSize.Width, this._fillSize.Height, this._fillOffset);
      Colorize.Tint((DisplayObject) this._fill, this._fillColor, 100);
      this.AddChild((DisplayObject) this._fill);
      // The fill itself keeps its full width. UpdateValues resizes only the mask, so only the part
      // of the fill under the mask shows.
      this._fillMask = new SkewedMask(this._fillSize.Width, this._fillSize.Height, this._fillOffset);
      this.AddChild((DisplayObject) this._fillMask);
      this._fill.Mask = (DisplayObject) this._fillMask;
      this._label = new TextBase();
      this._label.Name = "_footerTitle";
      this._label.FontSize = this._fontSize;
      // The label spans the whole anchor bounds and centers its text both ways. That is why moving
      // its X in UpdateText moves the text sideways.
      this._label.Width = this.AnchorBounds.Width;
      this._label.Height = this.AnchorBounds.Height;
      this._label.FontName = this._fontName;
      this._label.TextColor = this._textColor;
      this._label.Align = TextFormatAlign.CENTER;
      this._label.VAlign = TextFormatVAlign.MIDDLE;
      this._label.MouseEnabled = false;
      this.AddChild((DisplayObject) this._label);
      // Sizes the mask and writes the first text from the field defaults.
      this.UpdateValues();
    }

    /// <summary>
    /// No null check; Init creates _bg.
    /// </summary>
    internal void SetBgAlpha(float bgAlpha)
    {
      this._bg.Alpha = bgAlpha;
    }

    /// <summary>
    /// Converts the values into widths. Take fill width 330, min 0 and max 100: current 50 gives a
    /// mask width of 165. Current 150 is clamped by Math.Min to 100 and gives 330. With min 10 and
    /// current 50 the width is 330 * 60 / 100 = 198. A current below zero is not clamped.
    /// </summary>
    private void UpdateValues()
    {
      if (this._hasDelta)
        this._delta.Width = this._fillSize.Width * ((this._minValue + this._deltaValue) / this._maxValue);
      // The mask copies the fill's position on every update, so it follows the fill after the fill
      // is moved and a value changes.
      this._fillMask.X = this._fill.X;
      this._fillMask.Y = this._fill.Y;
      this._fillMask.ShapeWidth = this._fillSize.Width * ((this._minValue + Math.Min(this.MaxValue, this._currentValue)) / this._maxValue);
      // Exact float comparison: the fill hides only when current equals min exactly, for example
      // both 0 at start. Any other value, however close, shows it.
      if (this._minValue == this._currentValue)
        this._fill.Visible = false;
      else
        this._fill.Visible = true;
      // Unlabeled bars stop here, so their label text is never written.
      if (!this._isLabeled)
        return;
      this.UpdateText();
    }

    /// <summary>
    /// The label reads "current/max", with min added to current. With IsTextValueRounded the
    /// current value is cast to int, which truncates toward zero, so 7.9 shows as 7.
    /// </summary>
    private void UpdateText()
    {
      if (this.IsTextValueRounded)
        ((Textfield) this._label).Text = (this._minValue + (int) this._currentValue).ToString() + "/" + this._maxValue.ToString();
      else
        ((Textfield) this._label).Text = (this._minValue + this._currentValue).ToString() + "/" + this._maxValue.ToString();
      // With an icon, the label shifts left by half of (icon width + 10), keeping the text and
      // icon together centered. Example: with bounds 340 wide, an icon 30 wide and text 100 wide,
      // label X is -20 and icon X is -20 + 170 + 50 + 10 = 210.
      if (this._icon != null)
      {
        this._label.X = (float) -((10.0 + this._icon.Width) / 2.0);
        this._icon.X = this._label.X + (float) (this.AnchorBounds.Width * 0.5 + ((Textfield) this._label).TextWidth * 0.5 + 10.0);
      }
      // The dot is re-placed from the icon's new position using the same 10 unit overlap as
      // AddNotificationDot.
      if (this._notif == null)
        return;
      this._notif.X = this._icon.X + this._icon.Width - 10f;
      this._notif.Y = this._icon.Y + this._icon.Height - 10f;
    }

    /// <summary>
    /// A nonzero level passes the write on with the level lowered by one; level 0 uses this class's
    /// tokens, which match the map numbers. Tokens 1 to 24 write fields directly with no redraw,
    /// while 25 to 28 go through the value properties and run UpdateValues. The casts throw
    /// InvalidCastException when the boxed type differs, such as a double for a float token.
    /// Unknown tokens throw FastAccessException.
    /// </summary>
    void IFastAccess.SetFastValue(int token, int level, object value)
    {
      if (level != 0)
      {
        this.SetFastValueAtLevel(token, level - 1, value);
      }
      else
      {
        switch (token)
        {
          case 29:
             break;
          case 30:
             break;
          case 31:
             break;
          case 32:
             break;
          case 33:
             break;
          case 1:
             this._maxValue = (float) value;
             break;
          case 2:
             this._deltaValue = (float) value;
             break;
          case 3:
             this._minValue = (float) value;
             break;
          case 4:
             this._currentValue = (float) value;
             break;
          case 5:
             this._fillMask = (SkewedMask) value;
             break;
          case 6:
             this._label = (TextBase) value;
             break;
          case 7:
             this._fill = (SkewedMask) value;
             break;
          case 8:
             this._delta = (SkewedMask) value;
             break;
          case 9:
             this._bg = (SkewedMask) value;
             break;
          case 10:
             this._bgSize = (Rectangle) value;
             break;
          case 11:
             this._fillSize = (Rectangle) value;
             break;
          case 12:
             this._fontSize = (int) value;
             break;
          case 13:
             this._textColor = (uint) value;
             break;
          case 14:
             this._fontName = (string) value;
             break;
          case 15:
             this._isLabeled = (bool) value;
             break;
          case 16:
             this._hasDelta = (bool) value;
             break;
          case 17:
             this._bgOffset = (float) value;
             break;
          case 18:
             this._fillOffset = (float) value;
             break;
          case 19:
             this._bgColor = (uint) value;
             break;
          case 20:
             this._fillColor = (uint) value;
             break;
          case 21:
             this._deltaColor = (uint) value;
             break;
          case 22:
             this.IsTextValueRounded = (bool) value;
             break;
          case 23:
             this._icon = (BitmapBase) value;
             break;
          case 24:
             this._notif = (BitmapBase) value;
             break;
          case 25:
             this.MaxValue = (float) value;
             break;
          case 26:
             this.DeltaValue = (float) value;
             break;
          case 27:
             this.MinValue = (float) value;
             break;
          case 28:
             this.CurrentValue = (float) value;
             break;
          default:
            throw new FastAccessException(token);
        }
      }
    }

    /// <summary>
    /// Uses the same level rule as SetFastValue. Value-type fields come back boxed. Tokens 29 to 33
    /// read the accessor properties, which return the same objects as tokens 5 to 9 in a different
    /// order.
    /// </summary>
    object IFastAccess.GetFastValue(int token, int level)
    {
      if (level != 0)
        return this.GetFastValueAtLevel(token, level - 1);
      switch (token)
      {
        case 1:
          return this._maxValue;
        case 2:
          return this._deltaValue;
        case 3:
          return this._minValue;
        case 4:
          return this._currentValue;
        case 5:
          return this._fillMask;
        case 6:
          return this._label;
        case 7:
          return this._fill;
        case 8:
          return this._delta;
        case 9:
          return this._bg;
        case 10:
          return this._bgSize;
        case 11:
          return this._fillSize;
        case 12:
          return this._fontSize;
        case 13:
          return this._textColor;
        case 14:
          return this._fontName;
        case 15:
          return this._isLabeled;
        case 16:
          return this._hasDelta;
        case 17:
          return this._bgOffset;
        case 18:
          return this._fillOffset;
        case 19:
          return this._bgColor;
        case 20:
          return this._fillColor;
        case 21:
          return this._deltaColor;
        case 22:
          return this.IsTextValueRounded;
        case 23:
          return this._icon;
        case 24:
          return this._notif;
        case 25:
          return this.MaxValue;
        case 26:
          return this.DeltaValue;
        case 27:
          return this.MinValue;
        case 28:
          return this.CurrentValue;
        case 29:
          return this.Bg;
        case 30:
          return this.Fill;
        case 31:
          return this.Delta;
        case 32:
          return this.Label;
        case 33:
          return this.FillMask;
        default:
          throw new FastAccessException(token);
      }
    }

    /// <summary>
    /// Synchronized on a static method locks on the type, so building the map and looking up tokens
    /// run one thread at a time.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    protected new static int GetSkewedLabeledProgressBarFastToken(FastTokenKey fastTokenKey, int level)
    {
      // Each key pairs the string naming this class with a member name. The 33 entries map to
      // tokens 1 to 33.
      if (SkewedLabeledProgressBar.__FastAccessMap == null)
        SkewedLabeledProgressBar.__FastAccessMap = new Dictionary<FastTokenKey, int>(33)
        {
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_maxValue"),
             1
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_deltaValue"),
             2
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_minValue"),
             3
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_currentValue"),
             4
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_fillMask"),
             5
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_label"),
             6
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_fill"),
             7
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_delta"),
             8
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_bg"),
             9
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_bgSize"),
             10
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_fillSize"),
             11
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_fontSize"),
             12
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_textColor"),
             13
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_fontName"),
             14
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_isLabeled"),
             15
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_hasDelta"),
             16
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_bgOffset"),
             17
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_fillOffset"),
             18
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_bgColor"),
             19
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_fillColor"),
             20
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_deltaColor"),
             21
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "IsTextValueRounded"),
             22
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_icon"),
             23
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "_notif"),
             24
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "MaxValue"),
             25
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "DeltaValue"),
             26
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "MinValue"),
             27
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "CurrentValue"),
             28
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "Bg"),
             29
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "Fill"),
             30
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "Delta"),
             31
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "Label"),
             32
          },
          {
             new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.SkewedLabeledProgressBar", "FillMask"),
             33
          }
        };
      int token;
      // A name missing here is looked up in ContainerControl with the level raised by one. A name
      // found here gets the level packed into bits 24 and up; for example token 4 at level 1
      // becomes 4 | 1 << 24 = 16777220.
      if (!SkewedLabeledProgressBar.__FastAccessMap.TryGetValue(fastTokenKey, out token))
        token = ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
      else
        token |= level << 24;
      return token;
    }
  }
}
