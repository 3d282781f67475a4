/*
 * Builds a small reward marker from a glow bitmap, a tinted skewed shape, a reward icon with
 * amount text, a quantity field and a row of star bitmaps. Init creates all children once. One
 * SetContent overload fills the icon and amount from the first entry of a chapter reward's token
 * table. The other overload adds stars and centres them through a horizontal layout. StartAnim and
 * StopAnim share the _glowAnim field, and each new start stops the previous tween.
 */
using Game.Data;
using Game.Utils.TokenTables;
using UserInterface.Assets;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Components.Generic;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Utilities;

namespace UserInterface.Menus.CarCenter.MakeMenuComponents {
public class ProgressBarRewardFlag : ContainerControl
{
  private BitmapBase _bg;

  private BitmapBase _bgGlow;

  private SkewedMask _bgShape;

  private BitmapBase _rewardIco;

  private TextBase _rewardAmount;

  private TextBase _quantityRequired;

  private ContainerControl _starContainer;

  private HorizontalLayout _starLayout;

  private Tween _glowAnim;

  /// <summary>
  /// This is the icon's target height; its width follows because ScaleX is copied from ScaleY.
  /// </summary>
  private const float _icoHeight = 50f;

  public ProgressBarRewardFlag()
  {
    Init();
  }

  /// <summary>
  /// Only entry 0 of the reward table is read. The icon is centred on the shape: 37 + 62 × 0.5 − 50
  /// × 0.5 = 43. The amount text sits 20 left of the icon's right edge, and the quantity field is
  /// filled but then hidden.
  /// </summary>
  public void SetContent(ChapterReward rewards)
  {
    BaseTokenTable rewardItems = rewards.GetRewards(true);
    _rewardIco.Img = rewardItems[0].Token.ProductionWheelIcon;
    _rewardIco.Height = _icoHeight;
    _rewardIco.ScaleX = _rewardIco.ScaleY;
    _rewardIco.Y = _bgShape.Y + _bgShape.Height * 0.5f - _rewardIco.Height * 0.5f;
    _rewardIco.X = 15f;
    _quantityRequired.X = AnchorBounds.Width * 0.5f - _quantityRequired.Width * 0.5f;
    _quantityRequired.Text = rewardItems[0].Amount.ToString();
    _rewardAmount.Text = rewardItems[0].Amount.ToString();
    _rewardAmount.X = _rewardIco.X + _rewardIco.Width - 20f;
    _quantityRequired.Visible = false;
  }

  public void StartAnim()
  {
    _glowAnim?.Stop();
    // Tweens the glow's alpha toward 0.01 over 1000, and Yoyo sends it back again. Stopping the
    // old tween first keeps two tweens off the same bitmap.
    _glowAnim = Tween.To(_bgGlow, 1000f, new TweenProperties(new { Alpha = 0.01f }, 0f, Ixtarex.Engine.UI.Animation.Easing.Sine.EaseInOut), null);
    _glowAnim.Yoyo = true;
  }

  public void StopAnim()
  {
    _glowAnim?.Stop();
  }

  /// <summary>
  /// This overload sizes and places the icon and text like the reward overload, but it sets no
  /// image or text. The loop adds index + 1 stars, so index 2 gives star_0 to star_2. It only adds
  /// children and removes none.
  /// </summary>
  public void SetContent(int index)
  {
    _rewardIco.Height = _icoHeight;
    _rewardIco.ScaleX = _rewardIco.ScaleY;
    _rewardIco.Y = _bgShape.Y + _bgShape.Height * 0.5f - _rewardIco.Height * 0.5f;
    _rewardIco.X = 15f;
    _rewardAmount.X = _rewardIco.X + _rewardIco.Width + 10f;
    _quantityRequired.X = AnchorBounds.Width * 0.5f - _quantityRequired.Width * 0.5f;
    for (int i = 0; i < index + 1; i++) {
      BitmapBase bitmap = new BitmapBase();
      bitmap.Name = "star_" + i.ToString();
      bitmap.Img = "Menus/assets/png/" + amp.icn_star_full;
      _starContainer.AddChild(bitmap);
    }
    // The layout must run before centring so that the container's Width includes the new stars. X
    // is 77.5 − Width / 2 + 5.
    _starLayout.UpdateLayout();
    _starContainer.X = AnchorBounds.Width * 0.5f - _starContainer.Width * 0.5f + 5f;
  }

  private void Init()
  {
    AnchorBounds = new Rectangle(0f, 0f, 155f, 165f);
    _bgGlow = new BitmapBase("Menus/assets/png/" + trials.glow_reward, false, _icoHeight, _icoHeight);
    _bgGlow.Width = 160f;
    _bgGlow.ScaleY = _bgGlow.ScaleX;
    _bgGlow.X = -25f;
    _bgGlow.Y = 15f;
    AddChild(_bgGlow);
    _bgShape = new SkewedMask(106f, 62f, 13f, false, 16777215u, false, 1, 0u);
    _bgShape.Alpha = 0.9f;
    _bgShape.X = -5f;
    _bgShape.Y = 37f;
    AddChild(_bgShape);
    Colorize.Tint(_bgShape, 860986u, 1f);
    _rewardAmount = new TextBase();
    _rewardAmount.Name = "_rewardAmount";
    _rewardAmount.FontSize = 30;
    _rewardAmount.Width = 80f;
    _rewardAmount.Height = _bgShape.Height;
    _rewardAmount.FontName = "rajdhani_semibold";
    _rewardAmount.TextColor = 12120575u;
    _rewardAmount.Align = TextFormatAlign.Right;
    _rewardAmount.VAlign = TextFormatVAlign.Bottom;
    _rewardAmount.MouseEnabled = false;
    _rewardAmount.Text = "1";
    _rewardAmount.Filters = TextColors.BlueShadow;
    _rewardAmount.Y = _bgShape.Y;
    AddChild(_rewardAmount);
    _quantityRequired = new TextBase();
    _quantityRequired.Name = "_quantityRequired";
    _quantityRequired.FontSize = 40;
    // The field is 155 + 200 = 355 wide, kept on one line, and shrinks its font rather than
    // spilling over.
    _quantityRequired.Width = AnchorBounds.Width + 200f;
    _quantityRequired.FontName = "rajdhani_semibold";
    _quantityRequired.TextColor = 16777215u;
    _quantityRequired.Align = TextFormatAlign.Right;
    _quantityRequired.VAlign = TextFormatVAlign.Bottom;
    _quantityRequired.Multiline = false;
    _quantityRequired.MouseEnabled = false;
    _quantityRequired.Text = "1";
    _quantityRequired.AntiSpillType = AntiSpillType.ReduceFont;
    // TextHeight is measured from the "1" set above, so Y is 165 − TextHeight + 20.
    _quantityRequired.Y = AnchorBounds.Height - _quantityRequired.TextHeight + 20f;
    AddChild(_quantityRequired);
    _rewardIco = new BitmapBase();
    AddChild(_rewardIco);
    _starContainer = new ContainerControl();
    _starContainer.AnchorBounds = new Rectangle(0f, 0f, 80f, 47f);
    AddChild(_starContainer);
    _starLayout = new HorizontalLayout();
    _starLayout.HAnchor = HorizontalAnchor.Center;
    _starLayout.VAnchor = VerticalAnchor.Bottom;
    // Negative spacing makes neighbouring stars overlap by 30. The layout is bound to
    // _starContainer, and SetContent(int) triggers it after adding stars.
    _starLayout.HSpacing = -30f;
    _starLayout.Container = _starContainer;
  }

}

}
