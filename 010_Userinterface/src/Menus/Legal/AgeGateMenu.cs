/*
 * Shows a modal age-and-gender gate over the menus beneath it, and on accept checks the age
 * against the legal component, stores the answers and pops itself. Init dims the screen and builds
 * a titled window without a close button, then CreateContent fills it with an age input, a male
 * and a female checkbox, a disclaimer, three legal-link buttons and an accept button. Handlers are
 * attached in RegisterFocusedListeners and detached in the same set in UnregisterFocusedListeners.
 * ConfirmTouchEndHandler is the only place here that pops the menu: a forbidden age hides it
 * behind a popup whose OK button shows it again, while an allowed age is saved to settings, the
 * online libraries and the legal component. The back key is ignored, so the gate cannot be skipped
 * that way.
 */
using Game.Components.Legal;
using Game.Components.Settings;
using Game.Online;
using Game.Utils;
using System;
using Ixtarex.Aspects;
using UserInterface.Controls;
using UserInterface.Assets;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Widgets.FlatGrey;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Widgets;
using UserInterface.Utilities;
using UserInterface.Popups;
using UserInterface.Popups.Params;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine;
using UserInterface.Bridges.PlayerProfile;
using Ixtarex.VSS;
using EngineOnline.Engine;
using static Ixtarex.Engine.NativeTextfield;

#pragma warning disable 108
namespace UserInterface.Menus.Legal
{

internal class AgeGateMenu : MenuBase
{
    private PlayerProfileBridge _playerProfileBridge;
    private TopBarWindow _window;
    private TextBase _inputUserAge;
    private AgeGateCheckbox _maleCheckBox;
    private AgeGateCheckbox _femaleCheckBox;
    private TextBase _disclamerInfo;
    private TextBase _invalidAge;
    private TextBase _invalidGender;
    /// <summary>
    /// Window size, also used as the base of the proportional layout in CreateContent, so changing
    /// either value moves the blocks inside the window.
    /// </summary>
    private float _width = 1400f;
    private float _height = 930f;
    private FancyButton _privacyPolicyBtn;
    private FancyButton _termsOfUserBtn;
    private FancyButton _eulaBtn;
    private FancyButton _acceptBtn;
    private RectangleSprite _separateLine1;
    private RectangleSprite _separeteLine2;
    private AudioGlobalActorComponent _audioGlobalActorComponent;

    public AgeGateMenu()
    {
        // Keeps the menu below drawn, which the half-transparent overlay built in Init depends on
        // to show it dimmed.
        this.IsKeepingBelowVisible = true;
    }

    protected override void Init()
    {
        base.Init();
        Rectangle localViewport = this.LocalViewport;
        // Black rectangle covering the whole local viewport; at alpha 0.5 it darkens whatever
        // stays visible underneath.
        RectangleSprite dimOverlay = new RectangleSprite(localViewport, Color32.Black, Color32.Black);
        dimOverlay.Alpha = 0.5f;
        dimOverlay.HAnchor = HorizontalAnchor.Center;
        dimOverlay.VAnchor = VerticalAnchor.Center;
        this.AddChild(dimOverlay);
        ContainerControl windowContainer = new ContainerControl();
        windowContainer.AnchorBounds = new Rectangle(0.0f, 0.0f, localViewport.Width, localViewport.Height);
        windowContainer.AnchorReference = AnchorReference.Parent;
        windowContainer.HAnchor = HorizontalAnchor.None;
        windowContainer.VAnchor = VerticalAnchor.None;
        this.AddChild(windowContainer);
        this._window = new TopBarWindow(_width, _height, "menu.LEGAL_AGE_GATE_MENU_TITLE".LocString(), "Menus/assets/png/" + common.bg_popup_big, "Menus/assets/png/" + common.img_title_band_reward, 0.0f, 0.0f, 0.0f);
        this._window.AnchorReference = AnchorReference.Parent;
        this._window.HAnchor = HorizontalAnchor.None;
        this._window.VAnchor = VerticalAnchor.None;
        // With the close button hidden, the window offers no way out other than the accept button.
        this._window.closeButton.Visible = false;
        windowContainer.AddChild(_window);
        this.CreateContent();
        // May be null; every sound call uses the null-conditional operator, so the menu still
        // works without audio.
        this._audioGlobalActorComponent = this.Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
    }

    private void CreateContent()
    {
        ContainerControl userInfoBlock = new ContainerControl();
        // The user block is 86% of the window width and 82% of the top 30% band: 1400 * 0.86 =
        // 1204 wide and 930 * 0.3 * 0.82 ≈ 228.8 high, centred to X = 700 - 602 = 98 and Y = 139.5
        // - 114.4 ≈ 25.1.
        userInfoBlock.AnchorBounds = new Rectangle(0.0f, 0.0f, _width * 0.86f, _height * 0.3f * 0.82f);
        userInfoBlock.X = _width * 0.5f - userInfoBlock.AnchorBounds.Width * 0.5f;
        userInfoBlock.Y = _height * 0.3f * 0.5f - userInfoBlock.AnchorBounds.Height * 0.5f;
        _window.content.AddChild(userInfoBlock);

        TextBase ageLabel = new TextBase();
        ageLabel.FontSize = 30;
        ageLabel.FontName = "Raleway_SemiBoldItalic";
        ageLabel.TextColor = 16777215U;
        ageLabel.Width = 350f;
        ageLabel.Height = 60f;
        ageLabel.X = 150f;
        ageLabel.Y = 30f;
        ageLabel.Align = TextFormatAlign.Left;
        ageLabel.VAlign = TextFormatVAlign.Center;
        ageLabel.Text = "menu.LEGAL_USER_AGE_LABEL".LocString();
        userInfoBlock.AddChild(ageLabel);

        NineSliceSprite ageInputBg = new NineSliceSprite("./Menus/assets/png/common/panel_bg.png", 200f, 85f);
        ageInputBg.MouseEnabled = ageInputBg.MouseChildren = false;
        ageInputBg.X = ageLabel.X;
        // The panel sits 7 below the label (30 + 60 + 7 = 97) while the input at 113 sits 27 below
        // it (117), so the text lands 20 units down inside the 85-high panel, which has the same
        // width and X.
        ageInputBg.Y = ageLabel.Y + ageLabel.Height + 7;
        userInfoBlock.AddChild(ageInputBg);

        _inputUserAge = new TextBase();
        _inputUserAge.Name = "userAge";
        _inputUserAge.Width = 200f;
        _inputUserAge.Height = 85f;
        _inputUserAge.X = ageLabel.X;
        _inputUserAge.Y = ageLabel.Y + ageLabel.Height + 27;
        _inputUserAge.FontName = "Raleway_SemiBoldItalic";
        _inputUserAge.FontSize = 36;
        // Two characters and digits only limit the typed age to 0–99; ConfirmTouchEndHandler still
        // has to reject an empty field and 0.
        _inputUserAge.MaxChars = 2;
        _inputUserAge.TextColor = 3424846U;
        _inputUserAge.Restrict = "0-9";
        _inputUserAge.TextfieldType = TextfieldType.Input;
        _inputUserAge.KeyboardType = SoftKeyboardType.Number;
        userInfoBlock.AddChild(_inputUserAge);

        this._invalidAge = new TextBase();
        this._invalidAge.Width = 360f;
        this._invalidAge.Height = 60f;
        // Centres the 360-wide warning under the 200-wide panel: 150 + 100 - 180 = 70.
        this._invalidAge.X = ageInputBg.X + ageInputBg.Width / 2 - this._invalidAge.Width / 2;
        this._invalidAge.Y = _inputUserAge.Y + _inputUserAge.Height + 10;
        this._invalidAge.FontSize = 26;
        this._invalidAge.FontName = "Raleway_SemiBoldItalic";
        this._invalidAge.TextColor = 16711680U;
        userInfoBlock.AddChild(this._invalidAge);
        this._invalidAge.Text = "menu.LEGAL_INVALID_AGE_WARNING".LocString();
        this._invalidAge.Visible = false;

        TextBase genderLabel = new TextBase();
        genderLabel.FontSize = 30;
        genderLabel.FontName = "Raleway_SemiBoldItalic";
        genderLabel.TextColor = 16777215U;
        // Gender column starts after the age label plus a 150 gap (150 + 350 + 150 = 650) and gets
        // the rest of the window less a 150 margin: 1400 - 650 - 150 = 600.
        genderLabel.X = ageLabel.X + ageLabel.Width + 150f;
        genderLabel.Y = 30f;
        genderLabel.Width = _width - genderLabel.X - 150;
        genderLabel.Height = 60f;
        genderLabel.Align = TextFormatAlign.Left;
        genderLabel.VAlign = TextFormatVAlign.Center;
        (genderLabel).Text = "menu.LEGAL_GENDER_LABEL".LocString();
        userInfoBlock.AddChild(genderLabel);

        this._maleCheckBox = new AgeGateCheckbox();
        this._maleCheckBox.LabelText = "menu.LEGAL_MALE".LocString();
        // Offsets the male box from the label by its own label text width plus 14.
        this._maleCheckBox.X = genderLabel.X + _maleCheckBox.TextField.TextWidth + 14;
        this._maleCheckBox.Y = genderLabel.Y + genderLabel.Height + 30;

        userInfoBlock.AddChild(_maleCheckBox);

        this._femaleCheckBox = new AgeGateCheckbox();
        this._femaleCheckBox.LabelText = "menu.LEGAL_FEMALE".LocString();
        // The female box follows the male box by the female box's hit width plus 100.
        this._femaleCheckBox.X = _maleCheckBox.X + _femaleCheckBox.HitRect.Width + 100;
        this._femaleCheckBox.Y = _maleCheckBox.Y;

        userInfoBlock.AddChild(_femaleCheckBox);

        this._invalidGender = new TextBase();
        this._invalidGender.Width = 360f;
        this._invalidGender.Height = 60f;
        this._invalidGender.X = _maleCheckBox.X;
        // Shares the age warning's Y so both warnings appear on the same row.
        this._invalidGender.Y = this._invalidAge.Y;
        this._invalidGender.FontName = "Raleway_SemiBoldItalic";
        this._invalidGender.FontSize = 26;
        this._invalidGender.TextColor = 16711680U;
        userInfoBlock.AddChild(this._invalidGender);
        this._invalidGender.Text = "menu.LEGAL_INVALID_GENDER_WARNING".LocString();
        this._invalidGender.Visible = false;

        _separateLine1 = new RectangleSprite(1200f, 3f, Color32.Black, Color32.Black);
        _separateLine1.HAnchor = HorizontalAnchor.None;
        // Sits 10 below the 30% band that holds the user block: 279 + 10 = 289.
        _separateLine1.Y = _height * 0.3f + 10.0f;
        _window.content.AddChild(_separateLine1);

        ContainerControl disclaimerBlock = new ContainerControl();
        disclaimerBlock.AnchorBounds = new Rectangle(0.0f, 0.0f, _width, _height * 0.4f);
        // The disclaimer block spans Y 279 to 279 + 372 = 651, and the second separator and the
        // accept button are placed from its bottom edge.
        disclaimerBlock.Y = _height * 0.3f;
        _window.content.AddChild(disclaimerBlock);

        TextBase disclaimerText = new TextBase();
        disclaimerText.FontSize = 36;
        disclaimerText.Multiline = true;
        disclaimerText.FontName = "Raleway_SemiBoldItalic";
        disclaimerText.TextColor = 16777215U;
        disclaimerText.Width = 1200f;
        disclaimerText.Height = 150f;
        disclaimerText.Align = TextFormatAlign.Center;
        disclaimerText.VAlign = TextFormatVAlign.Top;
        disclaimerText.Y = 40;
        disclaimerText.X = 100;
        // Stores the disclaimer in its field in the same statement that adds it to the block.
        disclaimerBlock.AddChild(this._disclamerInfo = disclaimerText);
        (disclaimerText).Text = "menu.LEGAL_AGE_GATE_DISCLAMER".LocString();

        ContainerControl legalLinksRow = new ContainerControl();
        legalLinksRow.AnchorBounds = new Rectangle(0.0f, 0.0f, 1300, 100);
        legalLinksRow.AnchorReference = AnchorReference.Parent;
        legalLinksRow.HAnchor = HorizontalAnchor.None;
        // The link row sits 60 below the 150-high disclaimer text, at Y 210 inside the disclaimer
        // block.
        legalLinksRow.Y = disclaimerText.Height + 60;
        disclaimerBlock.AddChild(legalLinksRow);

        this._privacyPolicyBtn = MenuUtils.CreateNineSliceButton(420f, 80f, "Menus/assets/png/" + common.btn_generique_green, "menu.IXTAREX_PRIVACY_POLICY".LocString(), 32, 3814706U, TextFormatAlign.Center, null, 0f, 20f);
        // The three 420-wide buttons are placed at 0, 440 and 880, leaving 20-unit gaps and ending
        // exactly at the row width of 1300.
        this._privacyPolicyBtn.X = 0;
        this._privacyPolicyBtn.AnchorReference = AnchorReference.Parent;
        this._privacyPolicyBtn.VAnchor = VerticalAnchor.None;
        legalLinksRow.AddChild(this._privacyPolicyBtn);

        this._termsOfUserBtn = MenuUtils.CreateNineSliceButton(420f, 80f, "Menus/assets/png/" + common.btn_generique_green, "menu.TERMS_OF_USES".LocString(), 32, 3814706U, TextFormatAlign.Center, null, 0f, 20f);
        this._termsOfUserBtn.X = 440;
        this._termsOfUserBtn.AnchorReference = AnchorReference.Parent;
        this._termsOfUserBtn.VAnchor = VerticalAnchor.None;
        legalLinksRow.AddChild(this._termsOfUserBtn);

        this._eulaBtn = MenuUtils.CreateNineSliceButton(420f, 80f, "Menus/assets/png/" + common.btn_generique_green, "menu.LEGAL_EULA".LocString(), 32, 3814706U, TextFormatAlign.Center, null, 0f, 20f);
        this._eulaBtn.X = 880;
        this._eulaBtn.AnchorReference = AnchorReference.Parent;
        this._eulaBtn.VAnchor = VerticalAnchor.None;
        legalLinksRow.AddChild(this._eulaBtn);


        _separeteLine2 = new RectangleSprite(1200f, 3f, Color32.Black, Color32.Black);
        _separeteLine2.HAnchor = HorizontalAnchor.None;
        // 10 below the disclaimer block: 279 + 372 + 10 = 661.
        _separeteLine2.Y = disclaimerBlock.Y + disclaimerBlock.AnchorBounds.Height + 10f;
        _window.content.AddChild(_separeteLine2);

        this._acceptBtn = MenuUtils.CreateNineSliceButton(400f, 85f, "Menus/assets/png/" + common.btn_generique_green, "menu.ACCEPT_BUTTON".LocString(), 40, 3814706U, TextFormatAlign.Center, null, 0f, 0f);
        this._acceptBtn.AnchorReference = AnchorReference.Parent;
        this._acceptBtn.HAnchor = HorizontalAnchor.None;
        // 60 below the disclaimer block, at Y 711, leaving 50 between the separator and the
        // button.
        this._acceptBtn.Y = disclaimerBlock.Y + disclaimerBlock.AnchorBounds.Height + 60f;
        _window.content.AddChild(this._acceptBtn);
    }

    protected override void OnPush(object sender, MenuEventArgs e)
    {
        base.OnPush(sender, e);
        // The bridge is fetched from Root on every push instead of once in Init.
        _playerProfileBridge = Root.GetBridge<PlayerProfileBridge>();
    }

    protected override void RegisterFocusedListeners()
    {
        base.RegisterFocusedListeners();
        // Each handler added here is removed in UnregisterFocusedListeners; a new handler must be
        // added to both, or it would fire again after each refocus. Removal works with a new
        // delegate because delegates with the same target and method compare equal. Sounds are
        // tied to TouchBegin, selection logic to TouchEnd.
        this._maleCheckBox.TouchEnd += new Ixtarex.Engine.UI.Flash.Display.TouchEventHandler(this.MaleTouchEndHandler);
        this._femaleCheckBox.TouchEnd += new Ixtarex.Engine.UI.Flash.Display.TouchEventHandler(this.FemaleTouchEndHandler);
        this._maleCheckBox.TouchBegin += new Ixtarex.Engine.UI.Flash.Display.TouchEventHandler(this.GenderSoundTouchEndHandler);
        this._femaleCheckBox.TouchBegin += new Ixtarex.Engine.UI.Flash.Display.TouchEventHandler(this.GenderSoundTouchEndHandler);
        this._inputUserAge.TouchBegin += new Ixtarex.Engine.UI.Flash.Display.TouchEventHandler(this.AgeTouchSoundHandler);
        _inputUserAge.TextChanged += new Textfield.TextChangedDelegate(OnInputTextChange);
        this._privacyPolicyBtn.TouchEnd += new Ixtarex.Engine.UI.Flash.Display.TouchEventHandler(this.PrivacyTouchEndHandler);
        this._termsOfUserBtn.TouchEnd += new Ixtarex.Engine.UI.Flash.Display.TouchEventHandler(this.TermsTouchEndHandler);
        this._eulaBtn.TouchEnd += new Ixtarex.Engine.UI.Flash.Display.TouchEventHandler(this.EulaTouchEndHandler);
        this._acceptBtn.TouchEnd += new Ixtarex.Engine.UI.Flash.Display.TouchEventHandler(this.ConfirmTouchEndHandler);
    }

    protected override void UnregisterFocusedListeners()
    {
        base.UnregisterFocusedListeners();
        this._maleCheckBox.TouchEnd -= new Ixtarex.Engine.UI.Flash.Display.TouchEventHandler(this.MaleTouchEndHandler);
        this._femaleCheckBox.TouchEnd -= new Ixtarex.Engine.UI.Flash.Display.TouchEventHandler(this.FemaleTouchEndHandler);
        this._maleCheckBox.TouchBegin -= new Ixtarex.Engine.UI.Flash.Display.TouchEventHandler(this.GenderSoundTouchEndHandler);
        this._femaleCheckBox.TouchBegin -= new Ixtarex.Engine.UI.Flash.Display.TouchEventHandler(this.GenderSoundTouchEndHandler);
        this._inputUserAge.TouchBegin -= new Ixtarex.Engine.UI.Flash.Display.TouchEventHandler(this.AgeTouchSoundHandler);
        _inputUserAge.TextChanged -= new Textfield.TextChangedDelegate(OnInputTextChange);
        this._privacyPolicyBtn.TouchEnd -= new Ixtarex.Engine.UI.Flash.Display.TouchEventHandler(this.PrivacyTouchEndHandler);
        this._termsOfUserBtn.TouchEnd -= new Ixtarex.Engine.UI.Flash.Display.TouchEventHandler(this.TermsTouchEndHandler);
        this._eulaBtn.TouchEnd -= new Ixtarex.Engine.UI.Flash.Display.TouchEventHandler(this.EulaTouchEndHandler);
        this._acceptBtn.TouchEnd -= new Ixtarex.Engine.UI.Flash.Display.TouchEventHandler(this.ConfirmTouchEndHandler);
    }

    void GenderSoundTouchEndHandler(object sender, TouchEventArgs touchEvent)
    {
        // Despite its name, this runs on TouchBegin of both checkboxes, so the sound plays when
        // the press starts.
        _audioGlobalActorComponent?.StartAction("Play_sfx_ag_gender");
    }

    void MaleTouchEndHandler(object sender, TouchEventArgs touchEvent)
    {
        // Keeps the pair exclusive: if the male box ends checked while the female box is checked,
        // the female box is cleared. For example, female checked and then a tap on male leaves
        // only male checked. Both may still be unchecked.
        if (_maleCheckBox.Checked && _femaleCheckBox.Checked)
        {
            _femaleCheckBox.Checked = false;
        }
    }

    void FemaleTouchEndHandler(object sender, TouchEventArgs touchEvent)
    {
        // Mirror of MaleTouchEndHandler: a checked female box clears the male box.
        if (_femaleCheckBox.Checked && _maleCheckBox.Checked)
        {
            _maleCheckBox.Checked = false;
        }
    }

    void AgeTouchSoundHandler(object sender, TouchEventArgs touchEvent)
    {
        _audioGlobalActorComponent?.StartAction("Play_sfx_ag_age");
    }

    void OnInputTextChange(object sender, EventArgs args)
    {
        _audioGlobalActorComponent?.StartAction("Play_sfx_ag_age");
        // Editing the age hides a warning left by an earlier failed confirm.
        _invalidAge.Visible = false;
    }

    void PrivacyTouchEndHandler(object sender, TouchEventArgs touchEvent)
    {
        // The three link buttons each open one legal document through the world's browser and
        // leave the gate state as it is.
        this.Stage.World.GetBrowser().ShowPrivacyPolicy();
    }

    void TermsTouchEndHandler(object sender, TouchEventArgs touchEvent)
    {
        this.Stage.World.GetBrowser().ShowTermsOfUse();
    }

    void EulaTouchEndHandler(object sender, TouchEventArgs touchEvent)
    {
        this.Stage.World.GetBrowser().ShowEULA();
    }

    void ConfirmTouchEndHandler(object sender, TouchEventArgs touchEvent)
    {
        _audioGlobalActorComponent?.StartAction("Play_sfx_ag_accept");
        int ageValue = 0;
        // TryParse fails on an empty field, so both "" and "0" show the warning and return before
        // anything is saved or the legal check runs.
        if (!int.TryParse(_inputUserAge.PlainText, out ageValue) || ageValue <= 0)
        {
            _invalidAge.Visible = true;
            return;
        }
        // Stays "undefined" when neither box is checked; gender is optional, unlike the age.
        string genderValue = "undefined";
        if (_femaleCheckBox.Checked)
            genderValue = "female";
        // Checked after female, so male would win if both were set, though the touch handlers
        // normally keep only one checked.
        if (_maleCheckBox.Checked)
            genderValue = "male";

        LegalManagerComponent legalManagerComponent = this.Stage.World.GetGlobalComponent<LegalManagerComponent>();
        // With no legal component the age limit is not checked at all and the flow goes straight
        // to saving.
        if (legalManagerComponent != null && legalManagerComponent.IsForbbidenAccessGame(ageValue))
        {
            // Clears the age and both boxes so the gate is blank when it is shown again.
            _inputUserAge.PlainText = " ";
            _inputUserAge.Text = "";
            _maleCheckBox.Checked = false;
            _femaleCheckBox.Checked = false;

            GenericPopupData popupData = new GenericPopupData();
            // The OK button's callback is ShowAgeGate, which makes this hidden menu visible again
            // for a new attempt.
            popupData.buttons.Add(new GenericPopupData.ButtonData
            {
                name = "menu.OK".LocString(),
                img = "Menus/assets/png/" + common.btn_generique_green,
                callback = new Action(ShowAgeGate)
            });

            // No close button and no back-button closing, so OK is the only way to dismiss the
            // popup and get back to the gate.
            popupData.showCloseButton = false;
            PopupData p = new PopupData(typeof(ForbiddenPopup), popupData);
            p.closeOnBackButton = false;
            Root.PopupManager.ShowPopup(p);
            // The menu is hidden, not popped, so it stays on the stack under the popup.
            Visible = false;
            return;
        }

        var component = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
        // Age and gender are written only when both the component and its saved settings exist.
        if (component != null && component.SavedSettings != null)
        {
            component.SavedSettings.UserAge = ageValue;
            component.SavedSettings.Gender = genderValue;
        }
        // Saving runs whenever the component exists, even if SavedSettings was null and nothing
        // was written above.
        component?.SaveToFile();

        GameClientComponent gameClientComponent = this.Stage.World.GetGlobalComponent<GameClientComponent>();
        // The online libraries are started with the same age and gender just saved.
        gameClientComponent?.InitializeOnlineLibs(ageValue, genderValue);

        if (legalManagerComponent != null)
        {
            // Sets the age and gender properties and then also passes the age to SetUserAge.
            legalManagerComponent.UserAge = ageValue;
            legalManagerComponent.Gender = genderValue;
            legalManagerComponent.SetUserAge(ageValue);
        }

        // Runs only after settings, online libraries and the legal component have all received the
        // values.
        this.MenuStack.Pop();
    }

    void ShowAgeGate()
    {
        Visible = true;
    }

    public override void OnBackKeyPress()
    {
        // Overrides the back key with an empty body, so the gate cannot be closed from the back
        // button.
        return;
    }
}
}
