/*
 * Shows a full-screen dimmed popup that asks the player to accept legal terms. It has three
 * buttons that open the privacy policy, terms of use and license agreement in a browser, and a
 * green accept button. ElementsSetup builds the window and calls CreateScrollPane for the
 * scrolling area. It then stacks the first text, the button column and the second text inside the
 * scroll content, placing each below the one before. The accept button stays outside the scroll
 * pane in a darker strip at the window's bottom. Accepting stores the flag in the settings
 * component, writes it to file and hides the popup.
 */
using EngineOnline.Engine;
using Game.Components.Settings;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Popups
{
  [FastAccess]
  public class TermsOfServicesPopup : PopupBase
  {
    private TextBase _desc;
    private TextBase _descPart2;
    private FancyButton _privacyPolicy;
    private FancyButton _termOfUse;
    private FancyButton _endUserLicense;
    private ContainerControl _buttonContainer;
    private FancyButton _confirm;
    private TopBarWindow _window;
    private ScrollPane _descPart2ScrollPane;
    private Sprite _scrollPaneBounds;
    private ContainerControl _scrollPaneContent;
    /// <summary>
    /// Horizontal inset of both text blocks; the code writes it as the literal 20 for X and
    /// subtracts twice it, 40, from the width, so each side gets 20.
    /// </summary>
    private const float _textMargin = 20f;
    /// <summary>
    /// Same value as the scroll pane's Y; subtracting it from the pane height adds 40, so the
    /// raised pane still reaches down to the dark bar.
    /// </summary>
    private const float _vMargin = -40f;
    /// <summary>
    /// Set in ElementsSetup before CreateScrollPane runs, which sizes the pane and mask from it;
    /// reversing that order would size them with zero.
    /// </summary>
    private float _darkBarHeight;

    public TermsOfServicesPopup()
    {
    }

    protected override void ElementsSetup()
    {
      base.ElementsSetup();
      // Added first so the 70% opaque backdrop over the whole viewport lies beneath the window and
      // dims everything behind the popup.
      Sprite rect = Draw.DrawRectangle(this.LocalViewport);
      rect.Alpha = 0.7f;
      this.AddChild((DisplayObject) rect);
      this._window = new TopBarWindow("", TopBarWindow.Style.MediumMenu, 0.0f);
      this._window.HAnchor = HorizontalAnchor.CENTER;
      this._window.VAnchor = VerticalAnchor.CENTER;
      this._window.topBar.Visible = false;
      this.AddChild((DisplayObject) this._window);
      // For example, a window 1000 tall gives a bar 240 tall.
      this._darkBarHeight = this._window.AnchorBounds.Height * 0.24f;
      Sprite rectangle = Draw.DrawRectangle(new Rectangle(0.0f, 0.0f, this._window.AnchorBounds.Width, this._darkBarHeight));
      rectangle.Alpha = 0.3f;
      // Puts the bar flush with the bottom of the content area and centers it horizontally; with
      // equal widths the X offset is zero.
      rectangle.Y = this._window.content.AnchorBounds.Height - rectangle.Height;
      rectangle.X = (float) (((double) this._window.content.AnchorBounds.Width - (double) rectangle.Width) / 2.0);
      this._window.content.AddChild((DisplayObject) rectangle);
      // Must run here: it creates _scrollPaneContent, which every text and button container below
      // is added to.
      this.CreateScrollPane();
      this._desc = new TextBase();
      this._desc.Name = "_titleList";
      this._desc.Width = (float) ((double) this._window.content.AnchorBounds.Width - 40.0);
      this._desc.Height = 250f;
      this._desc.FontName = "rajdhani_semibold";
      this._desc.Align = TextFormatAlign.LEFT;
      this._desc.AntiSpillType = AntiSpillType.None;
      this._desc.TextColor = 16777215U;
      this._desc.FontSize = 30;
      this._desc.Multiline = true;
      this._desc.HtmlText = "menu.END_USER_LICENSE_AGREEMENT_TEXT".LocString();
      this._desc.X = 20f;
      this._scrollPaneContent.AddChild((DisplayObject) this._desc);
      this._buttonContainer = new ContainerControl();
      this._buttonContainer.AnchorBounds = new Rectangle(0.0f, 0.0f, 800f, 400f);
      // Centers the fixed 800-wide box: X is half the content width minus 400.
      this._buttonContainer.X = (float) ((double) this._window.content.AnchorBounds.Width * 0.5 - (double) this._buttonContainer.AnchorBounds.Width * 0.5);
      // TextHeight is read after HtmlText is set, so the button box starts 10 above the bottom of
      // the rendered text rather than at the fixed 250 height.
      this._buttonContainer.Y = this._desc.Y + this._desc.TextHeight - 10f;
      this._scrollPaneContent.AddChild((DisplayObject) this._buttonContainer);
      // Stacks the buttons in the container with 25 between them, centered both ways.
      VerticalLayout verticalLayout = new VerticalLayout();
      verticalLayout.HAnchor = HorizontalAnchor.CENTER;
      verticalLayout.VAnchor = VerticalAnchor.CENTER;
      verticalLayout.Container = (DisplayObjectContainer) this._buttonContainer;
      verticalLayout.HSpacing = 0.0f;
      verticalLayout.VSpacing = 25f;
      this._privacyPolicy = MenuUtils.CreateNineSliceButton(590f, 80f, "Menus/assets/png/" + Assets.common.btn_generique, "menu.IXTAREX_PRIVACY_POLICY".LocString(), 40, 3814706U, TextFormatAlign.CENTER, (string) null, 0.0f, 0.0f, 20, false, true, "", "rajdhani_semibold", 0);
      this._privacyPolicy.Name = "PrivacyPolicyButton";
      this._privacyPolicy.onClick += new FancyButton.OnClick(this.OnPrivacyPolicy);
      this._buttonContainer.AddChild((DisplayObject) this._privacyPolicy);
      this._termOfUse = MenuUtils.CreateNineSliceButton(590f, 80f, "Menus/assets/png/" + Assets.common.btn_generique, "menu.TERMS_OF_USES".LocString(), 40, 3814706U, TextFormatAlign.CENTER, (string) null, 0.0f, 0.0f, 20, false, true, "", "rajdhani_semibold", 0);
      this._termOfUse.Name = "TermOfUseButton";
      this._termOfUse.onClick += new FancyButton.OnClick(this.OnTermsOfUses);
      this._buttonContainer.AddChild((DisplayObject) this._termOfUse);
      this._endUserLicense = MenuUtils.CreateNineSliceButton(590f, 80f, "Menus/assets/png/" + Assets.common.btn_generique, "menu.END_USER_LICENSE_AGREEMENT".LocString(), 40, 3814706U, TextFormatAlign.CENTER, (string) null, 0.0f, 0.0f, 20, false, true, "", "rajdhani_semibold", 0);
      this._endUserLicense.Name = "EndUserLicenseButton";
      this._endUserLicense.onClick += new FancyButton.OnClick(this.EndUserLicenseAgrement);
      this._buttonContainer.AddChild((DisplayObject) this._endUserLicense);
      // Runs once all three buttons are in the container so each gets a position; three 80-high
      // buttons plus two 25 gaps make 290, which centered in the 400-high box leaves 55 above and
      // below.
      verticalLayout.UpdateLayout();
      this._descPart2 = new TextBase();
      this._descPart2.Name = "_descPart2";
      this._descPart2.Width = (float) ((double) this._window.content.AnchorBounds.Width - 40.0);
      this._descPart2.Height = 250f;
      this._descPart2.FontName = "rajdhani_semibold";
      this._descPart2.Align = TextFormatAlign.LEFT;
      this._descPart2.AntiSpillType = AntiSpillType.None;
      this._descPart2.TextColor = 16777215U;
      this._descPart2.FontSize = 30;
      this._descPart2.Multiline = true;
      this._descPart2.HtmlText = "menu.END_USER_LICENSE_AGREEMENT_TEXT_PART_2".LocString();
      this._descPart2.X = 20f;
      // Places the second text 10 above the bottom of the 400-high button box, so it follows the
      // buttons in the scrolling column.
      this._descPart2.Y = this._buttonContainer.Y + this._buttonContainer.AnchorBounds.Height - 10f;
      this._scrollPaneContent.AddChild((DisplayObject) this._descPart2);
      this._confirm = MenuUtils.CreateNineSliceButton(590f, 80f, "Menus/assets/png/" + Assets.common.btn_generique_green, "menu.ACCEPT_BUTTON".LocString(), 40, 3814706U, TextFormatAlign.CENTER, (string) null, 0.0f, 0.0f, 20, false, true, "", "rajdhani_semibold", 0);
      this._confirm.Name = "ConfirmButton";
      this._confirm.onClick += new FancyButton.OnClick(this.OnConfirm);
      // Added to the window content, not the scroll content, so the accept button stays fixed
      // while the text scrolls.
      this._window.content.AddChild((DisplayObject) this._confirm);
      // Centers the button on the dark bar; a bar 1000 wide and a button 590 wide give X = bar X +
      // 205.
      this._confirm.X = (float) ((double) rectangle.X + (double) rectangle.Width * 0.5 - (double) this._confirm.Width * 0.5);
      this._confirm.Y = (float) ((double) rectangle.Y + (double) rectangle.Height * 0.5 - (double) this._confirm.Height * 0.5);
    }

    private void CreateScrollPane()
    {
      this._descPart2ScrollPane = new ScrollPane();
      // Raising the pane by 40 lets the scrolling text start above the content area's top edge.
      // This offset must stay equal to _vMargin.
      this._descPart2ScrollPane.Y = -40f;
      this._window.content.AddChild((DisplayObject) this._descPart2ScrollPane);
      this._scrollPaneBounds = new Sprite();
      this._scrollPaneBounds.Graphics.BeginFill(0U);
      // With content height C and bar height B the pane is C - B + 40 tall; raised by 40, it spans
      // from -40 to C - B, ending at the top of the dark bar.
      this._scrollPaneBounds.Graphics.DrawRect(0.0f, 0.0f, this._window.content.AnchorBounds.Width, (float) ((double) this._window.content.AnchorBounds.Height - (double) this._darkBarHeight - -40.0));
      this._scrollPaneBounds.Graphics.EndFill();
      // Fully transparent: it only gives the pane its scroll bounds and is never meant to be seen.
      this._scrollPaneBounds.Alpha = 0.0f;
      this._scrollPaneBounds.Name = "bounds";
      this._descPart2ScrollPane.AddChild((DisplayObject) this._scrollPaneBounds);
      this._descPart2ScrollPane.Bounds = this._scrollPaneBounds;
      this._scrollPaneContent = new ContainerControl();
      this._scrollPaneContent.Name = "content";
      this._descPart2ScrollPane.AddChild((DisplayObject) this._scrollPaneContent);
      this._descPart2ScrollPane.Content = (Sprite) this._scrollPaneContent;
      this._descPart2ScrollPane.ScrollHorizontally = false;
      Sprite rect = new Sprite();
      rect.Graphics.BeginFill(0U);
      // Mask matches the bounds exactly, so content scrolled beyond the pane is clipped and never
      // draws over the dark bar.
      rect.Graphics.DrawRect(0.0f, 0.0f, this._window.content.AnchorBounds.Width, (float) ((double) this._window.content.AnchorBounds.Height - (double) this._darkBarHeight - -40.0));
      rect.Graphics.EndFill();
      rect.Y = 0.0f;
      rect.Name = "scrollPaneMask";
      this._descPart2ScrollPane.AddChild((DisplayObject) rect);
      this._descPart2ScrollPane.Mask = (DisplayObject) rect;
    }

    private void OnConfirm()
    {
      GreaseSettingsComponent component = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
      // The flag is set before SaveToFile so the written settings include the acceptance; Hide
      // comes last.
      component.SavedSettings.IsTOSAccepted = true;
      component.SaveToFile();
      this.Hide();
    }

    private void OnPrivacyPolicy()
    {
      // The three link handlers each fetch the browser for the current world and open one page;
      // none changes settings, so the popup stays open until accepted.
      BrowserExtensions.GetBrowser(Game.GameDll.World).ShowPrivacyPolicy();
    }

    private void OnTermsOfUses()
    {
      BrowserExtensions.GetBrowser(Game.GameDll.World).ShowTermsOfUse();
    }

    private void EndUserLicenseAgrement()
    {
      BrowserExtensions.GetBrowser(Game.GameDll.World).ShowEULA();
    }
  }
}
