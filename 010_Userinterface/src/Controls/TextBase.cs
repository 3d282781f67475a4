/*
 * Wraps a text field so that text, fonts, colours, style sheets and filters are set through
 * enum-driven properties, each mapped onto the base control's raw settings. A string ID set
 * through StringID is resolved with LocString and pushed into Text by RefreshText. RefreshText
 * runs again whenever the localization raises LanguageChanged or a custom style sheet is applied.
 * The constructor subscribes to that event and Dispose unsubscribes. Several properties write the
 * same Filters list, so whichever is assigned last decides the filters shown. A debug outline
 * sprite can be inserted into the parent just beneath this control.
 */
using System;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Config;
using static UserInterface.Config.Constants;

namespace UserInterface.Controls
{
  public class TextBase : Textended, IFastAccess
  {
    /// <summary>
    /// Font names and sizes shared by callers; the constructor uses FONT_SUBTITLE at SIZE_TEXT as
    /// the default format.
    /// </summary>
    public const string FONT_TITLE = "BebasNeue";
    public const string FONT_SUBTITLE = "rajdhani_semibold";
    public const string FONT_TEXT = "Roboto";
    public const string FONT_TEXT_BOLD = "Roboto-Bold";
    public const int SIZE_TITLE_HUGE = 100;
    public const int SIZE_TITLE = 80;
    public const int SIZE_SUBTITLE = 50;
    public const int SIZE_TEXT = 30;
    public const int SIZE_MIN = 26;

    /// <summary>
    /// Only affects values assigned later through Text or PlainText; text already shown is not
    /// re-cased.
    /// </summary>
    public bool IsUpperCase { [FastAccess] get; [FastAccess] set; }

    private bool _useDefaultShadow;
    public bool UseDefaultShadow
    {
      [FastAccess] get
      {
        // Reads false whenever Filters is null, even while the stored flag is on.
        return this._useDefaultShadow && this.Filters != null;
      }
      [FastAccess] set
      {
        // Compares against the field, not the getter, so assigning the same value again leaves
        // Filters untouched.
        if (this._useDefaultShadow == value)
          return;
        this._useDefaultShadow = value;
        // Turning it on replaces every filter with one black glow; turning it off clears all
        // filters, including those set by TextFilter or the Debug properties.
        if (this._useDefaultShadow)
          this.Filters = new Filter[1]
          {
            new GlowFilter(Color32.Black, 5f, 5f, 3f, false)
          };
        else
          this.Filters = new Filter[0];
      }
    }

    private string _stringID;
    public string StringID
    {
      [FastAccess] get
      {
        return this._stringID;
      }
      [FastAccess] set
      {
        // Refreshes at once, so the localized text appears as soon as the ID is set; a null or
        // empty ID leaves the current text in place.
        this._stringID = value;
        this.RefreshText();
      }
    }

    public override string Text
    {
      [FastAccess] get
      {
        // Reads HtmlText, so the result can differ from what PlainText returns for the same field.
        return base.HtmlText;
      }
      [FastAccess] set
      {
        // A null value becomes the literal word null, so assigning null does not clear the field.
        if (value == null)
          value = "null";
        // Goes through HtmlText, and when IsUpperCase is on the whole string, markup included, is
        // upper-cased.
        this.HtmlText = !this.IsUpperCase ? value ?? "" : (value ?? "").ToLocalUpper();
      }
    }

    public string PlainText
    {
      [FastAccess] get
      {
        return base.Text;
      }
      [FastAccess] set
      {
        if (value == null)
          value = "null";
        if (this.IsUpperCase)
          value = value.ToLocalUpper();
        // Writes the base Text, bypassing HtmlText.
        base.Text = value;
      }
    }

    private IAPStyleSheet _styleSheet = IAPStyleSheet.none;
    public IAPStyleSheet CustomStyleSheet
    {
      [FastAccess] get
      {
        return this._styleSheet;
      }
      [FastAccess] set
      {
        this._styleSheet = value;
        // Each listed sheet is fetched from TextColors and the text is re-localized so the new
        // sheet applies; an unlisted value is stored but changes neither StyleSheet nor the text.
        switch (this._styleSheet)
        {
          case IAPStyleSheet.none:
            this.StyleSheet = null;
            this.RefreshText();
            break;
          case IAPStyleSheet.carBundle:
            this.StyleSheet = TextColors.GetCarBundleStyleSheet();
            this.RefreshText();
            break;
          case IAPStyleSheet.requirements:
            this.StyleSheet = TextColors.GetRequirementsStyleSheet();
            this.RefreshText();
            break;
          case IAPStyleSheet.timer:
            this.StyleSheet = TextColors.GetTimerStyleSheet();
            this.RefreshText();
            break;
          case IAPStyleSheet.raceTutoSlide:
            this.StyleSheet = TextColors.GetRaceTutoSlideStyleSheet();
            this.RefreshText();
            break;
        }
      }
    }

    private GreaseFont _fontFamily = GreaseFont.rajdhani_semibold;
    public GreaseFont FontFamily
    {
      [FastAccess] get
      {
        return this._fontFamily;
      }
      [FastAccess] set
      {
        // The field starts at rajdhani_semibold, matching the FONT_SUBTITLE name the constructor
        // puts into TextFormat, without this setter having run; an unlisted value is stored but
        // keeps the current FontName.
        this._fontFamily = value;
        switch (this._fontFamily)
        {
          case GreaseFont.rajdhani_semibold:
            this.FontName = "rajdhani_semibold";
            break;
          case GreaseFont.raleway_semibold:
            this.FontName = "Raleway_SemiBoldItalic";
            break;
          case GreaseFont.saira_semibold:
            this.FontName = "SairaExtraCondensed-SemiBoldItalic";
            break;
          case GreaseFont.saira_bold:
            this.FontName = "SairaExtraCondensed-BoldItalic";
            break;
        }
      }
    }

    private MenuColors _textMenuColor = MenuColors.Black;
    public MenuColors TextMenuColor
    {
      [FastAccess] get
      {
        return this._textMenuColor;
      }
      [FastAccess] set
      {
        this._textMenuColor = value;
        // The boxed enum's underlying number becomes TextColor, so each MenuColors member must
        // hold a packed colour; a negative underlying value would throw OverflowException.
        this.TextColor = Convert.ToUInt32((object)value);
      }
    }

    private TextFilters _textFilter = TextFilters.none;
    public TextFilters TextFilter
    {
      [FastAccess] get
      {
        return this._textFilter;
      }
      [FastAccess] set
      {
        this._textFilter = value;
        // Picks a shared filter set from TextColors, with unknown values falling back to None;
        // this replaces any default shadow without clearing the UseDefaultShadow flag.
        switch (this._textFilter)
        {
          case TextFilters.none:
            this.Filters = TextColors.None;
            break;
          case TextFilters.BasicShadow:
            this.Filters = TextColors.BasicShadow;
            break;
          case TextFilters.LightBlueShadow:
            this.Filters = TextColors.LightBlueShadow;
            break;
          case TextFilters.LightRedShadow:
            this.Filters = TextColors.LightRedShadow;
            break;
          case TextFilters.YellowShadow:
            this.Filters = TextColors.YellowShadow;
            break;
          case TextFilters.LightYellowShadow:
            this.Filters = TextColors.LightYellowShadow;
            break;
          case TextFilters.BlueShadow:
            this.Filters = TextColors.BlueShadow;
            break;
          case TextFilters.RedShadow:
            this.Filters = TextColors.RedShadow;
            break;
          case TextFilters.LightGreenShadow:
            this.Filters = TextColors.LightGreenShadow;
            break;
          case TextFilters.GreenShadow:
            this.Filters = TextColors.GreenShadow;
            break;
          case TextFilters.BlackShadow:
            this.Filters = TextColors.BlackShadow;
            break;
          case TextFilters.BlackShadowRace:
            this.Filters = TextColors.BlackShadowRace;
            break;
          default:
            this.Filters = TextColors.None;
            break;
        }
      }
    }

    /// <summary>
    /// Debug filter settings read only by RefreshFilter; they start as colour 0, strength 5, zero
    /// blur, distance 5 and angle 90.
    /// </summary>
    private bool _isFilterGlow;
    private uint _filterColor = 0;
    private float _filterStrength = 5f;
    private Vector2 _filterBlur = Vector2.Zero;
    private float _filterDistance = 5f;
    private float _filterAngle = 90f;

    public TextBase()
    {
      // Default format: subtitle font at text size, centred horizontally and aligned to the top.
      var tf = default(TextFormat);
      tf.FontName = FONT_SUBTITLE;
      tf.FontSize = SIZE_TEXT;
      tf.Color = 0xEAECF6;
      tf.Align = TextFormatAlign.CENTER;
      tf.Valign = TextFormatVAlign.TOP;

      Width = 300;
      Multiline = false;
      AntiSpillType = AntiSpillType.None;
      TextFormat = tf;

      // Copies the static default straight into the field; RefreshDebugBounds is not called here,
      // since it reads Parent, which a control under construction has not been given.
      _debugShowBounds = DebugShowAllBounds;

      // World is dereferenced without a null check, so a TextBase can only be built once the world
      // exists; Dispose uses ?. and tolerates its absence.
      Game.GameDll.World.GetLocalization().LanguageChanged += OnLanguageChanged;
    }

    public override void Dispose()
    {
      // Unsubscribing keeps the localization from holding and refreshing a disposed control.
      var localization = Game.GameDll.World?.GetLocalization();
      if (localization != null)
        localization.LanguageChanged -= OnLanguageChanged;
      base.Dispose();
    }

    /// <summary>
    /// Both cultures are ignored; any language change simply re-resolves the string ID.
    /// </summary>
    private void OnLanguageChanged(Culture? from, Culture to)
    {
      this.RefreshText();
    }

    public void RefreshText()
    {
      // Goes through the Text setter, so the upper-case and null rules apply; text assigned
      // directly without a StringID is never touched.
      if (this._stringID != null && this._stringID != "")
        this.Text = this._stringID.LocString(false);
    }

    public bool DebugIsFilterGlow
    {
      [FastAccess] get
      {
        return this._isFilterGlow;
      }
      [FastAccess] set
      {
        // Each Debug setter stores its value and immediately rebuilds the filter.
        this._isFilterGlow = value;
        this.RefreshFilter();
      }
    }

    public string DebugFilterColor
    {
      [FastAccess] get
      {
        // Formats as eight lowercase hex digits, for example 255 gives "000000ff".
        return this._filterColor.ToString("x8");
      }
      [FastAccess] set
      {
        // A string that is not valid hex throws FormatException; unlike the other Debug setters
        // this one does not call RefreshFilter, so a new colour shows once another Debug property
        // is set.
        this._filterColor = Convert.ToUInt32(value, 16);
      }
    }

    public float DebugFilterStrength
    {
      [FastAccess] get
      {
        return this._filterStrength;
      }
      [FastAccess] set
      {
        this._filterStrength = value;
        this.RefreshFilter();
      }
    }

    public Vector2 DebugFilterBlur
    {
      [FastAccess] get
      {
        return this._filterBlur;
      }
      [FastAccess] set
      {
        this._filterBlur = value;
        this.RefreshFilter();
      }
    }

    public float DebugFilterDistance
    {
      [FastAccess] get
      {
        return this._filterDistance;
      }
      [FastAccess] set
      {
        this._filterDistance = value;
        this.RefreshFilter();
      }
    }

    public float DebugFilterAngle
    {
      [FastAccess] get
      {
        return this._filterAngle;
      }
      [FastAccess] set
      {
        this._filterAngle = value;
        this.RefreshFilter();
      }
    }

    private void RefreshFilter()
    {
      // The default shadow takes precedence: Debug values are still stored but are not applied
      // while it is on.
      if (this.UseDefaultShadow)
      {
        return;
      }

      // Glow uses the blur X and Y with strength, while drop shadow uses distance, angle and
      // strength; both replace every existing filter.
      if (this._isFilterGlow)
      {
        this.Filters = new Filter[1]
        {
          new GlowFilter(Color32.FromARGB(this._filterColor), this._filterBlur.X, this._filterBlur.Y, this._filterStrength, false)
        };
      }
      else
      {
        this.Filters = new Filter[1]
        {
          new DropShadowFilter(Color32.FromARGB(this._filterColor), this._filterDistance, this._filterAngle, this._filterStrength, false)
        };
      }
    }

    /// <summary>
    /// Created lazily on first show and dropped on hide.
    /// </summary>
    private Sprite mc_debugBounds;
    private bool _debugShowBounds;
    /// <summary>
    /// Static default copied into each new instance by the constructor.
    /// </summary>
    public static bool DebugShowAllBounds { get; set; }
    public bool DebugShowBounds
    {
      [FastAccess] get
      {
        return this._debugShowBounds;
      }
      [FastAccess] set
      {
        if (this._debugShowBounds == value)
          return;
        this._debugShowBounds = value;
        this.RefreshDebugBounds();
      }
    }
    private void RefreshDebugBounds()
    {
      if (this._debugShowBounds)
      {
        if (this.mc_debugBounds == null)
        {
          this.mc_debugBounds = new Sprite();
          this.mc_debugBounds.Name = this.Name + "_bounds";
        }
        // Clears and redraws a one-pixel rectangle from (0,0) to the current Width and Height, so
        // a resized control gets a fresh outline rather than stacked old ones.
        this.mc_debugBounds.Graphics.Clear();
        this.mc_debugBounds.Graphics.LineStyle(0xFF0000, 1f);
        this.mc_debugBounds.Graphics.MoveTo(0f, 0f);
        this.mc_debugBounds.Graphics.LineTo(this.Width, 0f);
        this.mc_debugBounds.Graphics.LineTo(this.Width, this.Height);
        this.mc_debugBounds.Graphics.LineTo(0f, this.Height);
        this.mc_debugBounds.Graphics.LineTo(0f, 0f);
        // The sprite shares this control's parent, so it is placed at this control's X and Y in
        // parent coordinates.
        this.mc_debugBounds.X = this.X;
        this.mc_debugBounds.Y = this.Y;
        // Needs a non-null Parent; inserting at this control's own child index places the outline
        // directly beneath it in the parent's display order.
        this.Parent.AddChildAt(this.mc_debugBounds, this.Parent.GetChildIndex(this));
      }
      else
      {
        if (this.mc_debugBounds == null)
          return;
        // Removes the sprite from whatever parent it has now and drops it, so the next show builds
        // a fresh one.
        this.mc_debugBounds.Parent.RemoveChild(this.mc_debugBounds);
        this.mc_debugBounds = null;
      }
    }
  }
}
