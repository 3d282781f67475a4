/*
 * Builds, in one pass, the hidden overlay that a race-details panel uses to show that an event is
 * locked and what the player still needs. A root container sized to the panel holds a main block
 * with a title, subtitle, lock image, requirement caption and translucent bar. It also holds six
 * hidden sibling containers, one each for a blueprint reward, a class, PR, trophy or car
 * requirement, and a previous-cup requirement. Every size and position is derived from the panel's
 * AnchorBounds, so those must be set before the method runs. Later sections reuse the lock image
 * and the bar's geometry, so the steps must keep their order.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using Game.Utils;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Game.Data.Cars;
using Ixtarex.Engine.UI.Animation;
using EngineOnline;
using Ixtarex.Logs;
using Game.Data;
using Newtonsoft.Json;
using UserInterface.Assets;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components.Info;

namespace UserInterface.Menus.Racing
{
    // RaceDetailsPanel
    internal partial class RaceDetailsPanel : ContainerControl, IFastAccess
    {
        // Create the container that is dispose of locked state shown
        private void CreateLockedContainer()
        {
            // Root of the whole locked overlay. It copies the panel's AnchorBounds, so every child
            // below is laid out in the panel's own coordinate space. It starts hidden, and nothing
            // in this method makes it visible.
            _lockedContainer = new ContainerControl();
            _lockedContainer.Visible = false;
            _lockedContainer.AnchorBounds = this.AnchorBounds;
            AddChild(_lockedContainer);

            // Add additional container in order to have a stroke translucent background and not a stroke translucent gradient only for each screen content
            _mainLockedContainer = new ContainerControl();
            // Main block spans the panel width minus 10 and 69% of its height, and X = 5 leaves a
            // 5-unit margin on each side. For a 600 x 900 panel it is 590 x 621, and the heights
            // of the title, subtitle, lock image and caption below are fractions of that 621.
            _mainLockedContainer.AnchorBounds = new Rectangle(0, 0, this.AnchorBounds.Width - 10f, this.AnchorBounds.Height * 0.69f);
            _mainLockedContainer.X = 5f;
            // Children of the main block use its local coordinates, so the Y values set below are
            // measured from its top edge, not from the panel's.
            _lockedContainer.AddChild(_mainLockedContainer);

            // Event locked title
            _lockedTitle = new TextBase();
            _lockedTitle.Name = "lockedTitle";
            _lockedTitle.FontSize = 50;
            _lockedTitle.Width = _mainLockedContainer.AnchorBounds.Width;
            // Title box takes the top 18% of the main block, about 111.8 of 621. Its text is
            // bottom-aligned, so it sits against the subtitle that starts where this box ends.
            _lockedTitle.Height = _mainLockedContainer.AnchorBounds.Height * (float)0.18;
            _lockedTitle.AntiSpillType = AntiSpillType.None;
            _lockedTitle.FontName = "rajdhani_semibold";
            _lockedTitle.TextColor = (uint)14281206;
            _lockedTitle.Align = TextFormatAlign.CENTER;
            _lockedTitle.VAlign = TextFormatVAlign.BOTTOM;
            _lockedTitle.MouseEnabled = false;
            _lockedTitle.Text = "menu.EVENT_LOCKED".LocString();
            _lockedTitle.Multiline = false;
            // Filters takes a shared shadow preset from TextColors. The subtitle below uses the
            // red preset instead, which sets the two lines apart.
            _lockedTitle.Filters = TextColors.LightBlueShadow;
            _mainLockedContainer.AddChild(_lockedTitle);

            // Event locked sub title
            _lockedSubTitle = new TextBase();
            _lockedSubTitle.Name = "lockedSubTitle";
            _lockedSubTitle.FontSize = 30;
            _lockedSubTitle.Width = _mainLockedContainer.AnchorBounds.Width;
            _lockedSubTitle.Height = _mainLockedContainer.AnchorBounds.Height * (float)0.13;
            _lockedSubTitle.AntiSpillType = AntiSpillType.None;
            _lockedSubTitle.FontName = "rajdhani_semibold";
            _lockedSubTitle.TextColor = (uint)16537461;
            _lockedSubTitle.Align = TextFormatAlign.CENTER;
            _lockedSubTitle.VAlign = TextFormatVAlign.TOP;
            _lockedSubTitle.MouseEnabled = false;
            _lockedSubTitle.Text = "menu.SNOT_ENOUGH_TROPHIES".LocString();
            _lockedSubTitle.Multiline = false;
            _lockedSubTitle.Filters = TextColors.LightRedShadow;
            // Subtitle box is 13% of the main block high and top-aligned. Its Y equals the title's
            // height, so the two boxes touch with no gap, and changing the title height moves the
            // subtitle with it.
            _lockedSubTitle.Y = _lockedTitle.Height;
            _mainLockedContainer.AddChild(_lockedSubTitle);

            // Locked image
            BitmapBase blockedCar = new BitmapBase();
            blockedCar.Img = ("Menus/assets/png/" + amp.lock_glow);
            // Lock image is a quarter of the main block wide. Copying ScaleX into ScaleY after
            // setting Width keeps the image's aspect ratio, so its height depends on the asset
            // loaded on the line above.
            blockedCar.Width = _mainLockedContainer.AnchorBounds.Width * (float)0.25;
            blockedCar.ScaleY = blockedCar.ScaleX;
            // Centres the image horizontally with X = W/2 - w/2. For W = 590 the width is 147.5
            // and X = 221.25, and Y at 28% of the height is about 173.9 for a 621-high block.
            blockedCar.X = _mainLockedContainer.AnchorBounds.Width * 0.5f - blockedCar.Width * 0.5f;
            blockedCar.Y = _mainLockedContainer.AnchorBounds.Height * 0.28f;
            _mainLockedContainer.AddChild(blockedCar);

            // Required trophies to unlock title
            _requirementTitle = new TextBase();
            _requirementTitle.Name = "requirementTitle";
            _requirementTitle.FontSize = 28;
            _requirementTitle.Width = _mainLockedContainer.AnchorBounds.Width;
            _requirementTitle.Height = _mainLockedContainer.AnchorBounds.Height * (float)0.11;
            _requirementTitle.AntiSpillType = AntiSpillType.None;
            _requirementTitle.FontName = "rajdhani_semibold";
            _requirementTitle.TextColor = (uint)16777215;
            _requirementTitle.Align = TextFormatAlign.CENTER;
            _requirementTitle.VAlign = TextFormatVAlign.MIDDLE;
            _requirementTitle.MouseEnabled = false;
            _requirementTitle.Text = "menu.YOU_CURRENTLY_HAVE".LocString();
            _requirementTitle.Multiline = false;
            // Caption is placed 15 below the lock image's bottom edge, so its position follows the
            // image's scaled height rather than a fixed fraction of the block.
            _requirementTitle.Y = blockedCar.Y + blockedCar.Height + 15;
            _mainLockedContainer.AddChild(_requirementTitle);

            // Translucent bar under the caption, 14.3% of the main block high (about 88.8 for
            // 621). Although it is a local, its width, height and Y are the layout reference for
            // every requirement label and icon in the sibling containers further down. Its two
            // colour arguments are equal, so the fill does not vary between them.
            RectangleSprite barUnlockedBg = new RectangleSprite(new Rectangle(0, 0, _mainLockedContainer.AnchorBounds.Width, _mainLockedContainer.AnchorBounds.Height * (float)0.143), Ixtarex.Engine.Color32.FromARGB(4278325541u), Ixtarex.Engine.Color32.FromARGB(4278325541u));
            barUnlockedBg.Alpha = 0.8f;
            // Y = caption Y + caption height, so the bar starts exactly where the caption box
            // ends.
            barUnlockedBg.Y = _requirementTitle.Y + _requirementTitle.Height;
            _mainLockedContainer.AddChild(barUnlockedBg);



            // Special container for Blueprint reward
            _bluePrintRewardContainer = new ContainerControl();
            // Blueprint reward block uses the full panel height, not the main block's 69%. It is 6
            // narrower with a 3 offset, so it sits closer to the panel edges than the other
            // containers, which use 10 and 5. It starts hidden.
            _bluePrintRewardContainer.AnchorBounds = new Rectangle(0, 0, this.AnchorBounds.Width - 6f, this.AnchorBounds.Height);
            _bluePrintRewardContainer.X = 3f;
            _bluePrintRewardContainer.Visible = false;
            _lockedContainer.AddChild(_bluePrintRewardContainer);

            // Gray bar background
            RectangleSprite grayBackground = new RectangleSprite(new Rectangle(0, 0, _bluePrintRewardContainer.AnchorBounds.Width, _bluePrintRewardContainer.AnchorBounds.Height * 0.15f), Ixtarex.Engine.Color32.FromARGB(4278325541u), Ixtarex.Engine.Color32.FromARGB(4278325541u));
            grayBackground.Alpha = 0.8f;
            // Bar is 15% of the container height, and its bottom edge sits 6 above the container
            // bottom. For a height of 900 it is 135 high at Y = 900 - 135 - 6 = 759.
            grayBackground.Y = _bluePrintRewardContainer.AnchorBounds.Height - grayBackground.Height - 6;
            _bluePrintRewardContainer.AddChild(grayBackground);

            // Car color based on Blueprint Rarity
            _bluePrintRewardColorBg = new RectangleSprite(new Rectangle(0, 0, _bluePrintRewardContainer.AnchorBounds.Width, _bluePrintRewardContainer.AnchorBounds.Height * 0.05f), Ixtarex.Engine.Color32.FromARGB(4294967295u), Ixtarex.Engine.Color32.FromARGB(4294967295u));
            // Coloured strip shares the gray bar's bottom edge. It is 5% high, 45 for a height of
            // 900, at Y = 900 - 45 - 6 = 849, so it covers the lowest third of the gray bar.
            _bluePrintRewardColorBg.Y = _bluePrintRewardContainer.AnchorBounds.Height - _bluePrintRewardColorBg.Height - 6;
            _bluePrintRewardContainer.AddChild(_bluePrintRewardColorBg);

            // Store Blank blueprint label
            _bluePrintCarLabel = new TextBase();
            _bluePrintCarLabel.Name = "bluePrintCarLabel";
            _bluePrintCarLabel.FontSize = 28;
            _bluePrintCarLabel.Width = _bluePrintRewardColorBg.Width * 0.8f;
            _bluePrintCarLabel.Height = _bluePrintRewardColorBg.Height;
            _bluePrintCarLabel.AntiSpillType = AntiSpillType.None;
            _bluePrintCarLabel.FontName = "rajdhani_semibold";
            _bluePrintCarLabel.TextColor = (uint)14281206;
            _bluePrintCarLabel.Align = TextFormatAlign.CENTER;
            _bluePrintCarLabel.VAlign = TextFormatVAlign.MIDDLE;
            _bluePrintCarLabel.MouseEnabled = false;
            _bluePrintCarLabel.Text = "CHEVELLE SS 454 HARDTOP COUPE";
            _bluePrintCarLabel.Multiline = false;
            // Label covers the right 80% of the strip: X is 20% of the strip's width and the width
            // is 80%. For a 594-wide strip it runs from 118.8 to 594, which leaves the left side
            // for the blueprint stack. It takes the strip's Y and height, so the centred text sits
            // in the middle of the strip.
            _bluePrintCarLabel.X = _bluePrintRewardColorBg.Width * 0.2f;
            _bluePrintCarLabel.Y = _bluePrintRewardColorBg.Y;
            _bluePrintRewardContainer.AddChild(_bluePrintCarLabel);

            // Hint label for blueprint rewards
            _bluePrintHintLabel = new TextBase();
            _bluePrintHintLabel.Name = "_bluePrintHintLabel";
            _bluePrintHintLabel.FontSize = 24;
            _bluePrintHintLabel.Width = _bluePrintRewardColorBg.Width * 0.6f;
            _bluePrintHintLabel.Height = _bluePrintRewardColorBg.Height;
            _bluePrintHintLabel.AntiSpillType = AntiSpillType.None;
            _bluePrintHintLabel.FontName = "rajdhani_semibold";
            _bluePrintHintLabel.TextColor = (uint)14281206;
            _bluePrintHintLabel.Align = TextFormatAlign.LEFT;
            _bluePrintHintLabel.VAlign = TextFormatVAlign.BOTTOM;
            _bluePrintHintLabel.MouseEnabled = false;
            _bluePrintHintLabel.Text = "menu.COMPLETE_THIS_EVENT_TO_EARN".LocString();
            _bluePrintHintLabel.Multiline = false;
            // Hint and info labels both start at 25% of the strip width and are 60% wide, so they
            // sit to the right of the blueprint stack. The hint starts at the top of the gray bar
            // and is bottom-aligned in a box one strip high.
            _bluePrintHintLabel.X = _bluePrintRewardColorBg.Width * 0.25f;
            _bluePrintHintLabel.Y = grayBackground.Y;
            _bluePrintRewardContainer.AddChild(_bluePrintHintLabel);

            // Store Blank blueprint label
            _bluePrintInfosLabel = new TextBase();
            _bluePrintInfosLabel.Name = "_bluePrintInfosLabel";
            _bluePrintInfosLabel.FontSize = 28;
            _bluePrintInfosLabel.Width = _bluePrintRewardColorBg.Width * 0.6f;
            _bluePrintInfosLabel.Height = _bluePrintRewardColorBg.Height;
            _bluePrintInfosLabel.AntiSpillType = AntiSpillType.None;
            _bluePrintInfosLabel.FontName = "rajdhani_semibold";
            _bluePrintInfosLabel.TextColor = (uint)14881160;
            _bluePrintInfosLabel.Align = TextFormatAlign.LEFT;
            _bluePrintInfosLabel.VAlign = TextFormatVAlign.TOP;
            _bluePrintInfosLabel.MouseEnabled = false;
            _bluePrintInfosLabel.Text = "menu.BLUEPRINTS".LocString();
            _bluePrintInfosLabel.Multiline = false;
            _bluePrintInfosLabel.X = _bluePrintRewardColorBg.Width * 0.25f;
            // Info line starts exactly where the hint box ends and is top-aligned, so the two
            // lines meet in the middle. In the 900-high example the hint box spans 759 to 804, and
            // this box starts at 804.
            _bluePrintInfosLabel.Y = _bluePrintHintLabel.Y + _bluePrintHintLabel.Height;
            _bluePrintRewardContainer.AddChild(_bluePrintInfosLabel);

            // Fill the blueprint reward indicators
            _blueprint1 = new BigBlueprint();
            _bluePrintRewardContainer.AddChild(_blueprint1);
            // Height is set first and ScaleX is then copied from ScaleY, so the width follows
            // whatever scale the Height setter produced.
            _blueprint1.Height = grayBackground.Height - 20f;
            _blueprint1.ScaleX = _blueprint1.ScaleY;
            _blueprint1.Y = grayBackground.Y + 5f;
            _blueprint1.X = 5f;

            _blueprint2 = new BigBlueprint();
            _bluePrintRewardContainer.AddChild(_blueprint2);
            _blueprint2.Height = grayBackground.Height - 20f;
            _blueprint2.ScaleX = _blueprint2.ScaleY;
            _blueprint2.Y = grayBackground.Y + 10f;
            _blueprint2.X = 10f;

            _blueprint3 = new BigBlueprint();
            _bluePrintRewardContainer.AddChild(_blueprint3);
            _blueprint3.Height = grayBackground.Height - 20f;
            _blueprint3.ScaleX = _blueprint3.ScaleY;
            _blueprint3.Y = grayBackground.Y + 15f;
            _blueprint3.X = 15f;

            // Skewed Rounded BluePrint Amount
            NineSliceSprite skewedBgAmount = new NineSliceSprite(("Menus/assets/png/" + common.img_skewed_small), _blueprint1.Width / 1.4f, _blueprint1.Height * 0.27f, 0f, 17f, 0f, 17f);
            skewedBgAmount.Alpha = 0.8f;
            skewedBgAmount.X = _blueprint1.X + _blueprint1.Width / 2f;
            skewedBgAmount.Y = _blueprint1.Y + _blueprint1.Height * 0.25f;
            _bluePrintRewardContainer.AddChild(skewedBgAmount);

            // Blueprint Amount
            _amountBluePrintLabel = new TextBase();
            _amountBluePrintLabel.Name = "amountBluePrintLabel";
            _amountBluePrintLabel.FontSize = 19;
            _amountBluePrintLabel.Width = skewedBgAmount.Width;
            _amountBluePrintLabel.Height = skewedBgAmount.Height;
            _amountBluePrintLabel.AntiSpillType = AntiSpillType.None;
            _amountBluePrintLabel.FontName = "rajdhani_semibold";
            _amountBluePrintLabel.TextColor = (uint)14281206;
            _amountBluePrintLabel.Align = TextFormatAlign.CENTER;
            _amountBluePrintLabel.VAlign = TextFormatVAlign.MIDDLE;
            _amountBluePrintLabel.MouseEnabled = false;
            _amountBluePrintLabel.Text = "x12";
            _amountBluePrintLabel.Multiline = false;
            // Amount label copies the badge's size and position exactly, so its centred text lands
            // in the middle of the badge. It is added after the badge, so it is the later child of
            // the two.
            _amountBluePrintLabel.Y = skewedBgAmount.Y;
            _amountBluePrintLabel.X = skewedBgAmount.X;
            _bluePrintRewardContainer.AddChild(_amountBluePrintLabel);

            // Reward tooltip
            _blueprintToolTIpHitzone = new ToolTipHitZone(grayBackground.Width, grayBackground.Height, null);
            _blueprintToolTIpHitzone.X = grayBackground.X;
            _blueprintToolTIpHitzone.Y = grayBackground.Y;
            _bluePrintRewardContainer.AddChild(_blueprintToolTIpHitzone);



            // Lock by Class requirement - container
            _classRequiredLockedContainer = new ContainerControl();
            // Class requirement block has full panel height and is 10 narrower with a 5 offset,
            // the same horizontal placement as the main block. That is what lets labels placed
            // with the bar's Y line up with the bar drawn in the main block. It starts hidden.
            _classRequiredLockedContainer.AnchorBounds = new Rectangle(0, 0, this.AnchorBounds.Width - 10f, this.AnchorBounds.Height);
            _classRequiredLockedContainer.X = 5f;
            _classRequiredLockedContainer.Visible = false;
            _lockedContainer.AddChild(_classRequiredLockedContainer);

            // Required class title
            _requiredClassLabel = new TextBase();
            _requiredClassLabel.Name = "requiredPRLabel";
            _requiredClassLabel.FontSize = 50;
            // Label is only 60% of the bar's width because the class icon is placed to its left
            // further down. Its height and Y come from the bar in the main block, so on screen it
            // overlays that bar.
            _requiredClassLabel.Width = barUnlockedBg.Width * 0.6f;
            _requiredClassLabel.Height = barUnlockedBg.Height;
            _requiredClassLabel.AntiSpillType = AntiSpillType.None;
            _requiredClassLabel.FontName = "rajdhani_semibold";
            _requiredClassLabel.TextColor = (uint)12120575;
            _requiredClassLabel.Align = TextFormatAlign.LEFT;
            _requiredClassLabel.VAlign = TextFormatVAlign.MIDDLE;
            _requiredClassLabel.MouseEnabled = false;
            _requiredClassLabel.Text = "90 000 PR";
            _requiredClassLabel.Multiline = false;
            _requiredClassLabel.Filters = TextColors.LightBlueShadow;
            _requiredClassLabel.Y = barUnlockedBg.Y;
            _classRequiredLockedContainer.AddChild(_requiredClassLabel);

            // Hint class title
            _hintClassLabel = new TextBase();
            _hintClassLabel.Name = "_hintClassLabel";
            _hintClassLabel.FontSize = 28;
            _hintClassLabel.Width = barUnlockedBg.Width;
            // Hint height is 22% of the full container height rather than a multiple of the bar.
            // Multiline lets the upgrade hint wrap inside that box.
            _hintClassLabel.Height = _classRequiredLockedContainer.AnchorBounds.Height * (float)0.22;
            _hintClassLabel.AntiSpillType = AntiSpillType.None;
            _hintClassLabel.FontName = "rajdhani_semibold";
            _hintClassLabel.TextColor = (uint)14281206;
            _hintClassLabel.Align = TextFormatAlign.CENTER;
            _hintClassLabel.VAlign = TextFormatVAlign.MIDDLE;
            _hintClassLabel.MouseEnabled = false;
            _hintClassLabel.Text = "menu.UPGRADE_HINT".LocString();
            _hintClassLabel.Multiline = true;
            _hintClassLabel.Y = _requiredClassLabel.Y + _requiredClassLabel.Height;
            _classRequiredLockedContainer.AddChild(_hintClassLabel);

            // Glowing rectangle
            _buttonGlow = new NineSliceSprite("Menus/assets/png/" + common.btn_generique_glow, 465f, 147f, 60f, 75f, 60f, 75f);
            _classRequiredLockedContainer.AddChild(_buttonGlow);
            // Glow frame is 465 x 147 and is centred on the panel's own AnchorBounds width, not
            // this container's. It is then placed halfway down the hint box.
            _buttonGlow.X = (AnchorBounds.Width - _buttonGlow.Width) / 2f;
            _buttonGlow.Y = _hintClassLabel.Y + _hintClassLabel.Height * 0.5f;
            _buttonGlow.Visible = true;
            _buttonGlow.Alpha = 1f;
            // Glow starts fully opaque, and the tween fades its alpha to 0 over 750 with a
            // circular ease-out. OnFadeOutComplete runs when the tween finishes, and the returned
            // tween is kept in _buttonGlowAnim.
            _buttonGlowAnim = Tween.To(_buttonGlow, 750f, new TweenProperties(new
            {
                alpha = 0f,
            }, 0f, Ixtarex.Engine.UI.Animation.Easing.Circular.EaseOut)
            {
                OnComplete = OnFadeOutComplete
            }, null);

            // Go to car center button
            _goToCarCenterClassBtn = CreateNineSliceButton(400, 75, ("Menus/assets/png/" + common.btn_generique_green), "menu.VIEW_TO_CAR_CENTER".LocString(), 35);
            _goToCarCenterClassBtn.Name = "goToCarCenterClassBtn";
            _goToCarCenterClassBtn.X = _buttonGlow.X + (_buttonGlow.Width - _goToCarCenterClassBtn.Width) / 2f;
            _goToCarCenterClassBtn.Y = _buttonGlow.Y + (_buttonGlow.Height - _goToCarCenterClassBtn.Height) / 2f;
            // Uses the same GoToCarCenter handler as the PR block's button, so both buttons run
            // one method.
            _goToCarCenterClassBtn.onClick += GoToCarCenter;
            _classRequiredLockedContainer.AddChild(_goToCarCenterClassBtn);

            // Class icon
            _classIco = new BitmapBase();
			// Icon image comes from MenuUtils.GetClassImage with "d". Its height is the bar height
			// plus 20 and its Y is 10 above the bar, so it overhangs the bar by 10 at the top and
			// bottom.
			_classIco.Img = MenuUtils.GetClassImage("d");
            _classIco.Height = barUnlockedBg.Height + 20f;
            _classIco.ScaleX = _classIco.ScaleY;
            _classIco.Y = barUnlockedBg.Y - 10;
            // Centres the icon and text as one pair with X = W/2 - (icon width + label TextWidth +
            // 5)/2, and the label then starts at the icon's right edge. TextWidth is measured for
            // the text the label holds right now. Example: W = 590, icon 80 and text 200 give X =
            // 295 - 142.5 = 152.5 and a label X of 232.5.
            _classIco.X = _classRequiredLockedContainer.AnchorBounds.Width * 0.5f - (_classIco.Width + _requiredClassLabel.TextWidth + 5f) * 0.5f;
            _requiredClassLabel.X = _classIco.X + _classIco.Width;
            _classRequiredLockedContainer.AddChild(_classIco);



            // Lock by pr requirement - container
            _lowPRLockedContainer = new ContainerControl();
            // PR block has the same size and offset as the class block and also starts hidden. It
            // has no icon, so its label is centred across the full bar width.
            _lowPRLockedContainer.AnchorBounds = new Rectangle(0, 0, this.AnchorBounds.Width - 10f, this.AnchorBounds.Height);
            _lowPRLockedContainer.X = 5f;
            _lowPRLockedContainer.Visible = false;
            _lockedContainer.AddChild(_lowPRLockedContainer);

            // Required PR title
            _requiredPRLabel = new TextBase();
            _requiredPRLabel.Name = "requiredPRLabel";
            _requiredPRLabel.FontSize = 50;
            _requiredPRLabel.Width = barUnlockedBg.Width;
            _requiredPRLabel.Height = barUnlockedBg.Height;
            _requiredPRLabel.AntiSpillType = AntiSpillType.None;
            _requiredPRLabel.FontName = "rajdhani_semibold";
            _requiredPRLabel.TextColor = (uint)12120575;
            _requiredPRLabel.Align = TextFormatAlign.CENTER;
            _requiredPRLabel.VAlign = TextFormatVAlign.MIDDLE;
            _requiredPRLabel.MouseEnabled = false;
            _requiredPRLabel.Text = "90 000 PR";
            _requiredPRLabel.Multiline = false;
            _requiredPRLabel.Filters = TextColors.LightBlueShadow;
            _requiredPRLabel.Y = barUnlockedBg.Y;
            _lowPRLockedContainer.AddChild(_requiredPRLabel);

            // Hint PR title
            _hintPRLabel = new TextBase();
            _hintPRLabel.Name = "hintPRLabel";
            _hintPRLabel.FontSize = 28;
            _hintPRLabel.Width = barUnlockedBg.Width;
            // This hint box is 1.75 bar heights tall, tied to the bar rather than to the container
            // height as in the class and trophy blocks.
            _hintPRLabel.Height = barUnlockedBg.Height * 1.75f;
            _hintPRLabel.AntiSpillType = AntiSpillType.None;
            _hintPRLabel.FontName = "rajdhani_semibold";
            _hintPRLabel.TextColor = (uint)14281206;
            _hintPRLabel.Align = TextFormatAlign.CENTER;
            _hintPRLabel.VAlign = TextFormatVAlign.MIDDLE;
            _hintPRLabel.MouseEnabled = false;
            _hintPRLabel.Text = "menu.UPGRADE_HINT".LocString();
            _hintPRLabel.Multiline = true;
            _hintPRLabel.Y = _requiredPRLabel.Y + _requiredPRLabel.Height;
            _lowPRLockedContainer.AddChild(_hintPRLabel);

            // Glowing rectangle
            _buttonGlow = new NineSliceSprite("Menus/assets/png/" + common.btn_generique_glow, 455f, 147f, 60f, 75f, 60f, 75f);
            _lowPRLockedContainer.AddChild(_buttonGlow);
            _buttonGlow.X = (AnchorBounds.Width - _buttonGlow.Width) / 2f;
            _buttonGlow.Y = _hintPRLabel.Y + _hintPRLabel.Height * 0.75f;
            _buttonGlow.Visible = true;
            _buttonGlow.Alpha = 1f;
            _buttonGlowAnim = Tween.To(_buttonGlow, 750f, new TweenProperties(new
            {
                alpha = 0f,
            }, 0f, Ixtarex.Engine.UI.Animation.Easing.Circular.EaseOut)
            {
                OnComplete = OnFadeOutComplete
            }, null);

            // Go to car center button
            _goToCarCenterBtn = CreateNineSliceButton(400, 75, ("Menus/assets/png/" + common.btn_generique_green), "menu.GO_TO_CAR_CENTER".LocString(), 35);
            _goToCarCenterBtn.Name = "goToCarCenterBtn";
            _goToCarCenterBtn.X = _buttonGlow.X + (_buttonGlow.Width - _goToCarCenterBtn.Width) / 2f;
            _goToCarCenterBtn.Y = _buttonGlow.Y + (_buttonGlow.Height - _goToCarCenterBtn.Height) / 2f;
            _goToCarCenterBtn.onClick += GoToCarCenter;
            _lowPRLockedContainer.AddChild(_goToCarCenterBtn);



            // Low trophy lvl - container
            _lowTrophiesLockedContainer = new ContainerControl();
            // Trophy block has the same size, offset and hidden start as the class and PR blocks.
            _lowTrophiesLockedContainer.AnchorBounds = new Rectangle(0, 0, this.AnchorBounds.Width - 10f, this.AnchorBounds.Height);
            _lowTrophiesLockedContainer.X = 5f;
            _lowTrophiesLockedContainer.Visible = false;
            _lockedContainer.AddChild(_lowTrophiesLockedContainer);

            // Required trophies title
            _requiredTrophiesLabel = new TextBase();
            _requiredTrophiesLabel.Name = "requiredTrophiesLabel";
            _requiredTrophiesLabel.FontSize = 50;
            _requiredTrophiesLabel.Width = barUnlockedBg.Width * 0.6f;
            _requiredTrophiesLabel.Height = barUnlockedBg.Height;
            _requiredTrophiesLabel.AntiSpillType = AntiSpillType.None;
            _requiredTrophiesLabel.FontName = "rajdhani_semibold";
            _requiredTrophiesLabel.TextColor = (uint)12120575;
            _requiredTrophiesLabel.Align = TextFormatAlign.LEFT;
            _requiredTrophiesLabel.VAlign = TextFormatVAlign.MIDDLE;
            _requiredTrophiesLabel.MouseEnabled = false;
            _requiredTrophiesLabel.Text = "XXX OUT OF XXX";
            _requiredTrophiesLabel.Multiline = false;
            _requiredTrophiesLabel.Filters = TextColors.LightBlueShadow;
            _requiredTrophiesLabel.Y = barUnlockedBg.Y;
            _lowTrophiesLockedContainer.AddChild(_requiredTrophiesLabel);

            // Hint trophies title
            _hintTrophiesLabel = new TextBase();
            _hintTrophiesLabel.Name = "hintTrophiesLabel";
            _hintTrophiesLabel.FontSize = 28;
            _hintTrophiesLabel.Width = barUnlockedBg.Width;
            // Hint height is 22% of the container height, the same rule as the class hint.
            // Multiline below lets the text wrap.
            _hintTrophiesLabel.Height = _lowTrophiesLockedContainer.AnchorBounds.Height * (float)0.22;
            _hintTrophiesLabel.AntiSpillType = AntiSpillType.None;
            _hintTrophiesLabel.FontName = "rajdhani_semibold";
            _hintTrophiesLabel.TextColor = (uint)14281206;
            _hintTrophiesLabel.Align = TextFormatAlign.CENTER;
            _hintTrophiesLabel.VAlign = TextFormatVAlign.MIDDLE;
            _hintTrophiesLabel.MouseEnabled = false;
            _hintTrophiesLabel.Text = "COMPETE IN TRIALS AND CAREER CHAPTERS TO EARN X MORE TROPHIES";
            _hintTrophiesLabel.Multiline = true;
            _hintTrophiesLabel.Y = _requiredTrophiesLabel.Y + _requiredTrophiesLabel.Height;
            _lowTrophiesLockedContainer.AddChild(_hintTrophiesLabel);

            // Trophy icon
            BitmapBase trophyIco = new BitmapBase();
		    trophyIco.Img = ("Menus/assets/png/" + tle.img_trophy_gold);
            trophyIco.Height = barUnlockedBg.Height + 20f;
            trophyIco.ScaleX = trophyIco.ScaleY;
            trophyIco.Y = barUnlockedBg.Y - 10;
            // Trophy icon follows the class icon's rules: bar height + 20 high, 10 above the bar,
            // and the icon-plus-text pair centred using the label's current TextWidth, with the
            // label starting at the icon's right edge.
            trophyIco.X = _lowTrophiesLockedContainer.AnchorBounds.Width * 0.5f - (trophyIco.Width + _requiredTrophiesLabel.TextWidth + 5f) * 0.5f;
            _requiredTrophiesLabel.X = trophyIco.X + trophyIco.Width;
            _lowTrophiesLockedContainer.AddChild(trophyIco);



            // No Car - container
            _noCarLockedContainer = new ContainerControl();
            // No-car block is again panel-height, 10 narrower with a 5 offset, and hidden.
            _noCarLockedContainer.AnchorBounds = new Rectangle(0, 0, this.AnchorBounds.Width - 10f, this.AnchorBounds.Height);
            _noCarLockedContainer.X = 5f;
            _noCarLockedContainer.Visible = false;
            _lockedContainer.AddChild(_noCarLockedContainer);

            // Number of car required - label
            _requiredCarLabel = new TextBase();
            _requiredCarLabel.Name = "requiredTrophiesLabel";
            _requiredCarLabel.FontSize = 50;
            _requiredCarLabel.Width = barUnlockedBg.Width * 0.6f;
            _requiredCarLabel.Height = barUnlockedBg.Height;
            _requiredCarLabel.AntiSpillType = AntiSpillType.None;
            _requiredCarLabel.FontName = "rajdhani_semibold";
            _requiredCarLabel.TextColor = (uint)12120575;
            _requiredCarLabel.Align = TextFormatAlign.LEFT;
            _requiredCarLabel.VAlign = TextFormatVAlign.MIDDLE;
            _requiredCarLabel.MouseEnabled = false;
            _requiredCarLabel.Text = "XX OUT OF XX";
            _requiredCarLabel.Multiline = false;
            _requiredCarLabel.Filters = TextColors.LightBlueShadow;
            _requiredCarLabel.Y = barUnlockedBg.Y;
            _noCarLockedContainer.AddChild(_requiredCarLabel);

            // Hint trophies title
            _hintCarLabel = new TextBase();
            _hintCarLabel.Name = "hintTrophiesLabel";
            _hintCarLabel.FontSize = 28;
            _hintCarLabel.Width = barUnlockedBg.Width;
            // Hint box is 32% of the container height. It reads the trophy container's
            // AnchorBounds, which was built with the same size as this container, so the result
            // equals this block's own 32%.
            _hintCarLabel.Height = _lowTrophiesLockedContainer.AnchorBounds.Height * (float)0.32;
            _hintCarLabel.AntiSpillType = AntiSpillType.None;
            _hintCarLabel.FontName = "rajdhani_semibold";
            _hintCarLabel.TextColor = (uint)14281206;
            _hintCarLabel.Align = TextFormatAlign.CENTER;
            _hintCarLabel.VAlign = TextFormatVAlign.MIDDLE;
            _hintCarLabel.MouseEnabled = false;
            _hintCarLabel.Text = "COLLECT X MORE BLUEPRINTS TO UNLOCK THE MITSUBICHI LANCER EVOLUTION";
            _hintCarLabel.Multiline = true;
            _hintCarLabel.Y = _requiredCarLabel.Y + _requiredCarLabel.Height;
            _noCarLockedContainer.AddChild(_hintCarLabel);

            // Blueprint icon
            _blueprintBig = new BigBlueprint();
            _noCarLockedContainer.AddChild(_blueprintBig);
            // Blueprint icon is 40 taller than the bar and starts 20 above the label, so it
            // overhangs by 20 on each side. As in the reward stack, it is added before it is
            // sized.
            _blueprintBig.Height = barUnlockedBg.Height + 40f;
            _blueprintBig.ScaleX = _blueprintBig.ScaleY;
            _blueprintBig.Y = _requiredCarLabel.Y - 20f;
            // Same pair centring as the class and trophy icons, but the label starts 10 past the
            // icon's right edge instead of touching it.
            _blueprintBig.X = _noCarLockedContainer.AnchorBounds.Width * 0.5f - (_blueprintBig.Width + _requiredCarLabel.TextWidth + 5f) * 0.5f;
            _requiredCarLabel.X = _blueprintBig.X + _blueprintBig.Width + 10;

            _carIco = new BitmapBase();
		    _carIco.Img = ("Menus/assets/png/" + racing.mitsubishi_lancer_evo);
            // Car picture is sized and placed from the lock image in the main block. Both blocks
            // sit at X = 5 and neither sets a Y, so the borrowed coordinates line up with the lock
            // image on screen.
            _carIco.Height = blockedCar.Height * 0.75f;
            _carIco.ScaleX = _carIco.ScaleY;
            // Height is 0.75 of the lock image. The car is centred vertically on the point 55%
            // down the lock image (1.1 * 0.5) and starts 45% across it. With a 147.5 x 150 lock at
            // (221.25, 173.9), the car is 112.5 high at Y = 173.9 + 82.5 - 56.25 = 200.15 and X =
            // 287.6.
            _carIco.Y = blockedCar.Y + blockedCar.Height * 1.1f * 0.5f - _carIco.Height * 0.5f;
            _carIco.X = blockedCar.X + blockedCar.Width * 0.45f;
            _noCarLockedContainer.AddChild(_carIco);



            // No Previous Gold - container
            _noPreviousCupLockedContainer = new ContainerControl();
            // Previous-cup block uses the same panel-height, 5-offset layout as the other
            // requirement blocks and starts hidden.
            _noPreviousCupLockedContainer.AnchorBounds = new Rectangle(0, 0, this.AnchorBounds.Width - 10f, this.AnchorBounds.Height);
            _noPreviousCupLockedContainer.X = 5f;
            _noPreviousCupLockedContainer.Visible = false;
            _lockedContainer.AddChild(_noPreviousCupLockedContainer);

            // Previous cup requirement title
            _requiredPreviousCupLabel = new TextBase();
            _requiredPreviousCupLabel.Name = "_requiredPreviousCupLabel";
            _requiredPreviousCupLabel.FontSize = 50;
            // With no icon beside it, this label spans the whole bar width and is centred, like
            // the PR label.
            _requiredPreviousCupLabel.Width = barUnlockedBg.Width;
            _requiredPreviousCupLabel.Height = barUnlockedBg.Height;
            _requiredPreviousCupLabel.AntiSpillType = AntiSpillType.None;
            _requiredPreviousCupLabel.FontName = "rajdhani_semibold";
            _requiredPreviousCupLabel.TextColor = (uint)12120575;
            _requiredPreviousCupLabel.Align = TextFormatAlign.CENTER;
            _requiredPreviousCupLabel.VAlign = TextFormatVAlign.MIDDLE;
            _requiredPreviousCupLabel.MouseEnabled = false;
            _requiredPreviousCupLabel.Text = "PREVIOUS EVENT";
            _requiredPreviousCupLabel.Multiline = false;
            _requiredPreviousCupLabel.Filters = TextColors.LightBlueShadow;
            _requiredPreviousCupLabel.Y = barUnlockedBg.Y;
            _noPreviousCupLockedContainer.AddChild(_requiredPreviousCupLabel);

            // Hint trophies title
            _hintPreviousCupLabel = new TextBase();
            _hintPreviousCupLabel.Name = "_hintPreviousCupLabel";
            _hintPreviousCupLabel.FontSize = 28;
            _hintPreviousCupLabel.Width = barUnlockedBg.Width;
            // Hint box is 15% of the height taken from the trophy container's AnchorBounds, which
            // matches this container's size.
            _hintPreviousCupLabel.Height = _lowTrophiesLockedContainer.AnchorBounds.Height * (float)0.15;
            _hintPreviousCupLabel.AntiSpillType = AntiSpillType.None;
            _hintPreviousCupLabel.FontName = "rajdhani_semibold";
            _hintPreviousCupLabel.TextColor = (uint)14281206;
            _hintPreviousCupLabel.Align = TextFormatAlign.CENTER;
            _hintPreviousCupLabel.VAlign = TextFormatVAlign.MIDDLE;
            _hintPreviousCupLabel.MouseEnabled = false;
            // Multiline lets the localized hint wrap inside its short box. This block has no icon
            // or button, so the overlay ends with these two labels.
            _hintPreviousCupLabel.Text = "menu.EARN_AT_LEAST_1_TROPHY_IN_EVERY_PREVIOUS_EVENT_TO_UNLOCK".LocString();
            _hintPreviousCupLabel.Multiline = true;
            _hintPreviousCupLabel.Y = _requiredPreviousCupLabel.Y + _requiredPreviousCupLabel.Height;
            _noPreviousCupLockedContainer.AddChild(_hintPreviousCupLabel);
        }
    }
}
