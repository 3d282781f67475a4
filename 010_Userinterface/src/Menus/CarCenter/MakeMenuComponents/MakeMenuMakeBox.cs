/*
 * Shows one car make as a fixed 670 by 360 panel, with two translucent skewed bands, the make's
 * logo and a large "current/total" count over a localized caption. The constructor runs Init once
 * to build every child and set the count block's vertical position. SetContent then loads the logo
 * for a given make and moves the count block to the logo's right, so it depends on Init having
 * created the logo and container first.
 */
using System;
using Game.Utils;
using Game.Data.Cars;
using UserInterface.Controls;
using UserInterface.Components.Generic;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.Menus.CarCenter.MakeMenuComponents {

public class MakeMenuMakeBox : ContainerControl
{
  private BitmapBase _makeLogo;

  private SkewedMask _secondBg;

  private ContainerControl _carUnlockedContainer;

  private TextBase _carUnlocked;

  private TextBase _carUnlockedLabel;

  private CarMake _carMake;

  public MakeMenuMakeBox()
  {
    Init();
  }

  /// <summary>
  /// The logo path comes from the make's name in lower case, so a make named "Alfa" loads
  /// ".../make/alfa.png". The width is fixed at 210 and ScaleY copies ScaleX to keep the image's
  /// proportions. The count block then starts at 80 + 210 + 20 = 310. With current 3 and total 5
  /// the count reads "3/5".
  /// </summary>
  public void SetContent(CarMake carMake, int total, int current)
  {
    _carMake = carMake;
    _makeLogo.Img = "Menus/assets/png/amp/make/" + _carMake.Name.ToLower() + ".png";
    _makeLogo.Width = 210f;
    _makeLogo.ScaleY = _makeLogo.ScaleX;
    _makeLogo.X = 80f;
    _makeLogo.Y = 70f;
    _carUnlockedContainer.X = _makeLogo.X + _makeLogo.Width + 20f;
    _carUnlocked.Text = current.ToString() + "/" + total.ToString();
  }

  private void Init()
  {
    AnchorBounds = new Rectangle(0f, 0f, 670f, 360f);
    // The width is the panel width minus the same 75 passed as the third argument, giving 595 by
    // 360.
    SkewedMask skewedMask = new SkewedMask(AnchorBounds.Width - 75f, AnchorBounds.Height, 75f, false, 16777215u, false, 1, 0u);
    skewedMask.Alpha = 0.2f;
    AddChild(skewedMask);
    _secondBg = new SkewedMask(635f, 175f, 40f, false, 16777215u, false, 1, 0u);
    _secondBg.Alpha = 0.2f;
    _secondBg.Y = 90f;
    AddChild(_secondBg);
    _carUnlockedContainer = new ContainerControl();
    _carUnlockedContainer.AnchorBounds = new Rectangle(0f, 0f, 300f, 130f);
    AddChild(_carUnlockedContainer);
    _makeLogo = new BitmapBase();
    AddChild(_makeLogo);
    _carUnlocked = new TextBase();
    _carUnlocked.Name = "_carUnlocked";
    _carUnlocked.FontSize = 110;
    _carUnlocked.Width = _carUnlockedContainer.AnchorBounds.Width;
    _carUnlocked.FontName = "rajdhani_semibold";
    _carUnlocked.TextColor = 14281206u;
    _carUnlocked.Align = TextFormatAlign.Left;
    _carUnlocked.VAlign = TextFormatVAlign.Bottom;
    _carUnlocked.MouseEnabled = false;
    _carUnlocked.Text = "4/5";
    _carUnlockedContainer.AddChild(_carUnlocked);
    _carUnlockedLabel = new TextBase();
    _carUnlockedLabel.Name = "_carUnlockedLabel";
    _carUnlockedLabel.FontSize = 40;
    _carUnlockedLabel.Width = _carUnlockedContainer.AnchorBounds.Width;
    _carUnlockedLabel.FontName = "rajdhani_semibold";
    _carUnlockedLabel.TextColor = 14281206u;
    _carUnlockedLabel.Align = TextFormatAlign.Left;
    _carUnlockedLabel.VAlign = TextFormatVAlign.Bottom;
    _carUnlockedLabel.MouseEnabled = false;
    _carUnlockedLabel.Text = "menu.CAR_RESEARCHED".LocString(false);
    // The caption's Y comes from the measured height of the large count text, shifted up by 65, so
    // it follows the count's font size.
    _carUnlockedLabel.Y = _carUnlocked.TextHeight - 65;
    _carUnlockedContainer.AddChild(_carUnlockedLabel);
    // This centres the count block on the second band and then moves it down 40: 90 + 175 × 0.5 −
    // 130 × 0.5 + 40 = 152.5.
    _carUnlockedContainer.Y = _secondBg.Y + _secondBg.Height * 0.5f - _carUnlockedContainer.AnchorBounds.Height * 0.5f + 40f;
  }

}

}
