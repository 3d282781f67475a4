/*
 * Shows the player's current account and a conflicting account side by side, and lets the player
 * settle the conflict by completing the conflict event's CompletionSource with one resolution.
 * OnPush takes the ConflictEventData from the push parameter and maps the engine conflict type to
 * ConflictAccountType. SetMenuContent then builds the two AccountConflictItem panels, and their
 * buttons, hints and titles depend on that type. Every panel button except the current account's
 * cancel button first disables both panels and opens a confirm popup. OK runs the resolution and
 * pops the menu, while Cancel or closing the popup re-enables the buttons. For federation-id
 * conflicts, the merge button rebuilds both panels into the link-account layout.
 */
using System;
using System.Collections.Generic;
using UserInterface.Controls;
using Game.Social;
using UserInterface.Widgets;
using UserInterface.Utilities;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Popups.Params;
using UserInterface.Popups;
using static Game.GameDll;
using EngineOnline.Engine;
using UserInterface.Assets;
using Ixtarex.Aspects;
using Game.Utils;
using Game.Utils.Extensions;
using Newtonsoft.Json;
using Game.Online;
using Game.Components.PlayerProfile;
using UserInterface.Menus.HUD;
using UserInterface.Animations;
using UserInterface.Widgets.FlatGrey;
using System.Runtime.CompilerServices;
using Ixtarex.Engine.UI.Animation.Easing;
using Game;

namespace UserInterface.Menus.Social.GooglePlays
{
    [Aspected]
    class SnsConflictMenu : MenuBase, IFastAccess
    {
        /// <summary>
        /// Framed window whose content container holds every other control; its close button is
        /// hidden, so only the resolution buttons can leave the menu.
        /// </summary>
        protected TopBarWindow _window;

        TextBase _conflictInfo;
        TextBase _conflictNote;
        GameSocialComponent _social;
        /// <summary>
        /// Set in OnPush from the push parameter; each resolution path (MergeToPlayer, SwitchToSns,
        /// MergeToSns, CancelLogin) completes its CompletionSource.
        /// </summary>
        EngineOnline.Engine.SocialComponent.ConflictEventData _conflictEventData;

        ContainerControl _spinner;
        Sprite _darkBlock;
        ContainerControl _hint;

        FancyButton _mergeAccountBtn;
        FancyButton _cancelLoginBtn;
        /// <summary>
        /// Looked up from the world on every access instead of being cached.
        /// </summary>
        MenuManager MenuManager => Root.Stage.World.GetApplicationSystem<MenuManager>();
        private float _spinnerSize = 100f;
        private float _menuWidth = 1280f;
        private float _menuHeight = 930f;
        /// <summary>
        /// Chosen in OnPush; stays DataConflict (0, the enum default) when the engine type matches
        /// none of the mapped cases.
        /// </summary>
        ConflictAccountType _conflictAccountType;
        /// <summary>
        /// Right-hand panel, centred at three quarters of the content width; built in
        /// OnReceiveConflictAccount and rebuilt in DisplayMergeAccountInfo.
        /// </summary>
        AccountConflictItem _conflictAccount;
        /// <summary>
        /// Left-hand panel, centred at one quarter of the content width.
        /// </summary>
        AccountConflictItem _currentAcount;
        public SnsConflictMenu()
        {
            IsKeepingBelowVisible = true;
            // While interaction is locked the menu starts hidden and NeedsAdvance is set, so
            // Advance keeps polling the lock.
            Visible = !Game.Components.Gameplay.Utils.InteractableComponent.InteractionLocked;
            NeedsAdvance = !Visible;
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);

            // The |= means the menu never hides again once shown; when the lock clears, Visible
            // turns true and NeedsAdvance drops to false, which stops the polling.
            Visible  |= !Game.Components.Gameplay.Utils.InteractableComponent.InteractionLocked;
            NeedsAdvance = !Visible;
        }

        protected override void Destroy()
        {
            base.Destroy();
            // Detaches the tap handler that ShowHint may have attached, so the stage no longer
            // calls into this menu after it is destroyed.
            Stage.CaptureTouchTap -= Stage_TouchTap;
        }

        protected override void Init()
        {
            base.Init();

            // A full-viewport rectangle at 0.8 alpha dims whatever menus stay visible below.
            Rectangle viewport = LocalViewport;

            Sprite m_bg = new Sprite();
            base.AddChild(m_bg);

            Draw.DrawRectangle(viewport, 0x152E43u, m_bg);
            m_bg.Alpha = 0.8f;

            // Content area starts under the HUD top bar and fills the rest of the viewport; the
            // window is centred inside it.
            ContainerControl contentview = new ContainerControl()
            {
                AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height - HUD.HUD.topBarHeight),
                X = viewport.X,
                Y = viewport.Y + HUD.HUD.topBarHeight,
            };
            base.AddChild(contentview);

            _window = new TopBarWindow(_menuWidth, _menuHeight, "", "Menus/assets/png/" + common.bg_popup_big, "Menus/assets/png/" + common.img_title_band, 0f, 0f, 0f)
            {
                closeButton = { Visible = false },
                AnchorReference = AnchorReference.Parent,
                HAnchor = HorizontalAnchor.CENTER,
                VAnchor = VerticalAnchor.CENTER
            };
            contentview.AddChild(_window);

            // The info button shows the hints of both panels; see ShowHint.
            _window.infoButton.onClick += ShowHint;

            // Description label, inset 50 on each side (width minus 100, X plus 50). It is hidden
            // until the FDConflict1 layout or the merge layout turns it on.
            _conflictInfo = new TextBase
            {
                Width = _window.content.AnchorBounds.Width - 100,
                Height = 80,
                FontSize = 30,
                FontName = "rajdhani_semibold",
                TextColor = 0xFFFFFFu,
                Align = TextFormatAlign.CENTER,
                VAlign = TextFormatVAlign.MIDDLE,
                MouseEnabled = false,
                X = _window.content.AnchorBounds.X + 50,
                Y = _window.content.AnchorBounds.Y,
                Text = "menu.SNS_CONFLICT_DECRIPTION".LocString()
            };
            _window.content.AddChild(_conflictInfo);

            _conflictInfo.Visible = false;

            //create a block that hide below area
            _darkBlock = Draw.DrawRectangle(new Rectangle(0, 0, _window.AnchorBounds.Width, _window.AnchorBounds.Height * 0.15f), 0x01172Du, null);
            // Pins the dark block to the bottom of the content area; its height is 15% of the
            // window, e.g. 930 * 0.15 = 139.5.
            _darkBlock.Y = _window.content.AnchorBounds.Height - _darkBlock.Height;
            _darkBlock.X = _window.content.X;
            _window.content.AddChild(_darkBlock);

            // this is to show information of the user, it's only used in merge account action
            _conflictNote = new TextBase
            {
                Width = _window.content.AnchorBounds.Width,
                Height = 50,
                FontSize = 30,
                FontName = "rajdhani_semibold",
                TextColor = 0xFFFFFFu,
                Align = TextFormatAlign.CENTER,
                VAlign = TextFormatVAlign.MIDDLE,
                MouseEnabled = false,
                Text = "menu.SNS_MERGE_BOTH_ACOUNT_NOTE".LocString()
            };
            // The note sits directly above the dark block.
            _conflictNote.Y = _darkBlock.Y - _conflictNote.Height;
            _window.content.AddChild(_conflictNote);
            _conflictNote.Visible = false;

            Borders m_borders = new Borders(0f, 30f, 5f, 30f);
            // The merge and cancel buttons share one spot in the dark block and only one is made
            // visible at a time. FDConflict2 shows merge, FDConflict1 and the merge layout show
            // cancel, and other types show neither. Vertical centring: (139.5 - 80) / 2 = 29.75.
            _mergeAccountBtn = MenuUtils.CreateCustomNineSliceButton(600, 80, "Menus/assets/png/" + common.btn_generique_green, m_borders, "menu.SNS_LINK_ACCOUNT".LocString(), "Raleway_SemiBoldItalic", 30, 0x3A3532u, TextFormatAlign.CENTER, null);
            _mergeAccountBtn.AnchorReference = AnchorReference.Parent;
            _mergeAccountBtn.HAnchor = HorizontalAnchor.CENTER;
            _mergeAccountBtn.Visible = false;
            _mergeAccountBtn.onClick += DisplayMergeAccountInfo;
            _mergeAccountBtn.Y = (_darkBlock.Height - _mergeAccountBtn.Height) / 2;
            _darkBlock.AddChild(_mergeAccountBtn);

            _cancelLoginBtn = MenuUtils.CreateCustomNineSliceButton(600, 80, "Menus/assets/png/" + common.btn_generique_blue, m_borders, "menu.SNS_CANCEL_LOGIN_CALLBACK_BUTTON".LocString(), "Raleway_SemiBoldItalic", 30, 0x3A3532u, TextFormatAlign.CENTER, null);
            _cancelLoginBtn.AnchorReference = AnchorReference.Parent;
            _cancelLoginBtn.HAnchor = HorizontalAnchor.CENTER;
            _cancelLoginBtn.Y = (_darkBlock.Height - _cancelLoginBtn.Height) / 2;
            _cancelLoginBtn.Visible = false;
            _cancelLoginBtn.onClick += CancelLogin;
            _darkBlock.AddChild(_cancelLoginBtn);

            // create hint
            CreateHint();
            // Create Custom Spinner Animation
            CreateSpinner();
        }

        void CreateHint()
        {
            // Must run after _mergeAccountBtn and _darkBlock exist, because the hint's position
            // and connector lines come from them.
            HintBox hintBox = new HintBox("menu.SNS_MERGE_BOTH_ACOUNT_HINT".LocString());
            _hint = new ContainerControl();
            // The container is 50 wider than the hint box to make room for the horizontal
            // connector line.
            _hint.AnchorBounds = new Rectangle(0, 0, hintBox.Width + 50, hintBox.Height);
            _hint.AddChild(hintBox);
            _hint.X = _mergeAccountBtn.X - hintBox.Width;
            // Puts the hint box's vertical middle on the top edge of the dark block.
            _hint.Y = _darkBlock.Y - hintBox.Height / 2;
            Vector2 start = new Vector2(hintBox.Width, hintBox.Height / 2);
            // Horizontal line, 50 long, starting at the right edge of the hint box at its
            // mid-height.
            var hLine = new RectangleSprite(new Rectangle(start.X, start.Y, 50, 1), Color32.FromARGB(0xffbbbbbb), Color32.FromARGB(0xffbbbbbb), 0, -1);
            // Vertical line drops from the end of the horizontal line by the button's Y offset
            // plus 5, reaching down into the dark block.
            var vLine = new RectangleSprite(new Rectangle(start.X + 50, start.Y, 1, _mergeAccountBtn.Y + 5), Color32.FromARGB(0xffbbbbbb), Color32.FromARGB(0xffbbbbbb), 0, -1);
            _hint.AddChild(hLine);
            _hint.AddChild(vLine);

            _window.content.AddChild(_hint);
            _hint.Visible = false;
        }

        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);

            // The social component is only looked up when the local FedId is valid; otherwise
            // _social keeps its earlier value.
            var authenticationComponent = Stage.World.GetAuthentication();
            if (authenticationComponent.FedId is { IsValid: true } localCredential)
            {
                _social = Root.Stage.World.GetSocial().GetUserComponent<GameSocialComponent>(localCredential);
            }
            // The switch below reads this without a null check, so the menu must be pushed with a
            // ConflictEventData as its parameter.
            _conflictEventData = e.Param as EngineOnline.Engine.SocialComponent.ConflictEventData;

            // Example of the unmapped case: DataConflict gets the conflict-detected title, a
            // keep-remote-data panel leading to MergeToSns, and a use-current-account panel
            // leading to CancelLogin.
            switch (_conflictEventData.Infos.Type)
            {
                case EngineOnline.Engine.SocialComponent.ConflictType.SocialNetworksConflict:
                    _conflictAccountType = ConflictAccountType.SNSConflict;
                    break;
                case EngineOnline.Engine.SocialComponent.ConflictType.FederationIdConflict:
                    _conflictAccountType = ConflictAccountType.FDConflict2;
                    break;
                case EngineOnline.Engine.SocialComponent.ConflictType.DynamicMergeAccount:
                    _conflictAccountType = ConflictAccountType.FDConflict1;
                    break;
            }

            SetMenuContent();
        }

        public override void OnBackKeyPress()
        {
            // The back key never closes this menu: UWP and Android show a notice, and other
            // platforms do nothing.
            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.UWP)
            {
                MenuManager.ShowCannotGoBack();
            }
            else if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
            {
                Root.PromptManager.ShowBackButtonDisabledPrompt();
            }
        }

        public void ShowHint()
        {
            if(null != Stage)
            {
                // Removing before adding keeps a single subscription when the hint is opened
                // several times.
                Stage.CaptureTouchTap -= Stage_TouchTap;
                Stage.CaptureTouchTap += Stage_TouchTap;
            }
            _currentAcount.ShowHint();
            _conflictAccount.ShowHint();
            // The connector hint to the merge button appears only while that button is visible.
            _hint.Visible = _mergeAccountBtn.Visible;
        }

        public void HideHint()
        {
            _currentAcount.HideHint();
            _conflictAccount.HideHint();
            _hint.Visible = false;
        }

        void Stage_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // One-shot: the first tap anywhere on the stage unsubscribes and hides all hints.
            Stage.CaptureTouchTap -= Stage_TouchTap;
            HideHint();
        }

        public void SetMenuContent()
        {
            // The spinner covers the content while the panels are built; OnReceiveCurrentAccount
            // hides it at its end.
            _spinner.Visible = true;
            if (_conflictAccountType == ConflictAccountType.FDConflict1)
            {
                _window.SetTitle("menu.SNS_LINK_ACCOUNT".LocString());
                // Chained assignment shows both the description label and the cancel button.
                _conflictInfo.Visible = _cancelLoginBtn.Visible = true;
            }
            else
            {
                _window.SetTitle("menu.SNS_ACCOUNT_CONFLICT_DETECTED".LocString());
                if (_conflictAccountType == ConflictAccountType.FDConflict2)
                    _conflictNote.Visible = _mergeAccountBtn.Visible = true;
            }
            // The conflicting account comes first, built from its snapshot data converted to
            // SocialAccoutData. The current account comes second from the local player profile,
            // and that second call hides the spinner.
            OnReceiveConflictAccount(_conflictEventData.Infos.ConflictingAccount.Snapshot.Data.ToObject<SocialAccoutData>());
            OnReceiveCurrentAccount(GameDll.World.GetPlayerProfile().GetLocalAccountData());
        }

        public void OnReceiveConflictAccount(SocialAccoutData accoutData)
        {
            // SNS and FDConflict2 conflicts offer a switch to the other account; the other types
            // offer merging remote data.
            if (_conflictAccountType == ConflictAccountType.SNSConflict || _conflictAccountType == ConflictAccountType.FDConflict2)
            {
                _conflictAccount = new AccountConflictItem("menu.SNS_SWITCH_ACCOUNT_BUTTON".LocString(), "menu.SNS_SWITCH_ACCOUNT_HINT".LocString());
                _conflictAccount._actionBtn.onClick += ConfirmSwitchToSns;
            }
            else
            {
                _conflictAccount = new AccountConflictItem("menu.SNS_KEEP_REMOTE_DATA_BUTTON".LocString(), "menu.SNS_MERGE_TO_SNS_HINT".LocString());
                _conflictAccount._actionBtn.onClick += ConfirmMergeToSns;
            }
            // Centres the panel on the right quarter line. E.g. content X 0, width 1200, panel
            // width 400: 0 + 900 - 200 = 700.
            _conflictAccount.X = (_window.content.AnchorBounds.X + _window.content.AnchorBounds.Width / 4 * 3) - _conflictAccount.AnchorBounds.Width / 2;
            // Placed 10 below the description label; the label's Y and Height count even while it
            // is hidden.
            _conflictAccount.Y = _conflictInfo.Y + _conflictInfo.Height + 10;
            _window.content.AddChild(_conflictAccount);
            _conflictAccount.SetPlayerContent(accoutData, GetAccountIconId(_conflictEventData.Infos.ConflictingAccount));
        }

        public void OnReceiveCurrentAccount(SocialAccoutData accoutData)
        {
            if (_conflictAccountType == ConflictAccountType.FDConflict1)
            {
                _currentAcount = new AccountConflictItem("menu.SNS_KEEP_LOCAL_DATA_BUTTON".LocString(), "menu.SNS_MERGE_TO_PLAYER_HINT".LocString(), false);
            }
            else
            {
                _currentAcount = new AccountConflictItem("menu.SNS_USE_CURRENT_ACCOUNT_BUTTON".LocString(), "menu.SNS_CANCEL_HINT".LocString());
            }
            // Left quarter line: with width 1200 and panel width 400, 300 - 200 = 100.
            _currentAcount.X = (_window.content.AnchorBounds.X + _window.content.AnchorBounds.Width / 4) - _currentAcount.AnchorBounds.Width / 2;
            _currentAcount.Y = _conflictInfo.Y + _conflictInfo.Height + 10;
            _window.content.AddChild(_currentAcount);
            // In FDConflict1 the left button confirms keeping local data. In every other type it
            // cancels the login at once, with no confirm popup.
            if (_conflictAccountType == ConflictAccountType.FDConflict1)
            {
                _currentAcount._actionBtn.onClick += ConfirmMergeToPlayer;
            }
            else
            {
                _currentAcount._actionBtn.onClick += CancelLogin;
            }
            _currentAcount.SetPlayerContent(accoutData, GetAccountIconId(_conflictEventData.Infos.CurrentAccount));

            _spinner.Visible = false;
        }

        void MergeToPlayer()
        {
            // The null-conditional chain skips the reset when the stage, the world or the
            // component is missing; the result is still set and the menu closed.
            Stage?.World?.GetCarWasherAT()?.ResetAtCarWasherData();
            _conflictEventData?.CompletionSource.SetResult(EngineOnline.Engine.SocialComponent.ConflictResolution.UsePlayerData);
            CloseMenu();
        }

        void SwitchToSns()
        {
            // The local save is cleared and saving disabled before the remote data is chosen.
            ClearAndDisableLocalSave();
            _conflictEventData?.CompletionSource.SetResult(EngineOnline.Engine.SocialComponent.ConflictResolution.UseRemoteData);
            CloseMenu();
        }

        void MergeToSns()
        {
            ClearAndDisableLocalSave();
            _conflictEventData?.CompletionSource.SetResult(EngineOnline.Engine.SocialComponent.ConflictResolution.MergeToSns);
            CloseMenu();
        }

        private void ClearAndDisableLocalSave()
        {
            // Each step is null-guarded; nothing happens when the menu has no stage or world.
            var world = Stage?.World; 
            if (world != null)
            {
                world.GetCarWasherAT()?.ResetAtCarWasherData();
                world.GetPlayerProfile()?.DisableSave();
                world.GetGlobalComponent<GameClientComponent>()?.DeleteLocalSave();
            }
        }

        void CancelLogin()
        {
            // Reached straight from a button, without the confirm popup.
            Stage?.World?.GetCarWasherAT()?.ResetAtCarWasherData();
            _conflictEventData?.CompletionSource.SetResult(EngineOnline.Engine.SocialComponent.ConflictResolution.CancelLogin);
            CloseMenu();
        }
        void CloseMenu()
        {
            // Pops when this menu is on top; otherwise removes it from the stack by type, leaving
            // menus above it in place.
            if (MenuStack.Top is SnsConflictMenu)
                MenuStack.Pop();
            else
                MenuStack.Remove(typeof(SnsConflictMenu));
        }


        void ConfirmMergeToPlayer()
        {
            // Both panel buttons are disabled so no second choice can start while the popup is
            // open; OnCancel turns them back on.
            _currentAcount._actionBtn.interactable = false;
            _conflictAccount._actionBtn.interactable = false;
            ShowConfirmPopup(MergeToPlayer, "menu.SNS_CONFIRM_MERGE_TO_PLAYER".LocString());
        }

        void ConfirmSwitchToSns()
        {
            _currentAcount._actionBtn.interactable = false;
            _conflictAccount._actionBtn.interactable = false;
            ShowConfirmPopup(SwitchToSns, "menu.SNS_CONFIRM_SWITCH_TO_PLAYER".LocString());
        }

        void ConfirmMergeToSns()
        {
            _currentAcount._actionBtn.interactable = false;
            _conflictAccount._actionBtn.interactable = false;
            ShowConfirmPopup(MergeToSns, "menu.SNS_CONFIRM_MERGE_TO_PLAYER".LocString());
        }

        void ShowConfirmPopup(Action action, string description)
        {
            // OK runs the given resolution. The Cancel button and the popup's close callback both
            // run OnCancel, so every way out of the popup other than OK re-enables the panels.
            GenericPopupData popupData = new GenericPopupData();
            popupData.buttons.Add(new GenericPopupData.ButtonData()
            {
                name = "menu.OK".LocString(),
                img = "Menus/assets/png/" + common.btn_generique_blue,
                callback = action,
            });
            popupData.buttons.Add(new GenericPopupData.ButtonData()
            {
                name = "menu.CANCEL".LocString(),
                img = "Menus/assets/png/" + common.btn_generique_red,
                callback = OnCancel,
            });
            popupData.showCloseButton = false;
            popupData.CloseCallBack = OnCancel;
            PopupData confimPopupData = new PopupData(typeof(GenericPopup), popupData);
            confimPopupData.desc = description;
            // The back button and close button cannot dismiss the popup, so the player must pick
            // OK or Cancel; it shows as an overlay on the account-linking layer.
            confimPopupData.closeOnBackButton = false;
            confimPopupData.layer = Root.LayerAccountLinking;
            confimPopupData.IsOverlay = true;
            Root.PopupManager.ShowPopup(confimPopupData);
        }

        void OnCancel()
        {
            // Each panel and its button are checked for null before being re-enabled.
            if(null!=_currentAcount&&null!=_currentAcount._actionBtn)
            {
                _currentAcount._actionBtn.interactable = true;
            }
            if(null!=_conflictAccount&&null!=_conflictAccount._actionBtn)
            {
                _conflictAccount._actionBtn.interactable = true;
            }
        }

        /// <summary>
        /// The spinner is a content-sized 50% black overlay with a spinning bitmap at its centre;
        /// it is created hidden.
        /// </summary>
        void CreateSpinner()
        {
            _spinner = new ContainerControl();
            _spinner.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height);
            Sprite m_dim = Draw.DrawRectangle(_spinner.AnchorBounds, 0x0);
            m_dim.Alpha = 0.5f;
            _spinner.AddChild(m_dim);

            Spin m_spin = new Spin(_spinnerSize, _spinnerSize, 0.5f, Linear.EaseNone);
            // Centring: (content width - 100) / 2, and the same for height.
            m_spin.X = (_spinner.AnchorBounds.Width - m_spin.AnchorBounds.Width) / 2;
            m_spin.Y = (_spinner.AnchorBounds.Height - m_spin.AnchorBounds.Height) / 2;
            m_spin.Start();
            _spinner.AddChild(m_spin);

            // The bitmap is created at 50 by 50 and then resized to the 100 spinner size.
            BitmapBase m_spinner = new BitmapBase(common.spinner, false, 50, 50);
            m_spinner.Width = _spinnerSize;
            m_spinner.Height = _spinnerSize;
            m_spin.spinnyContainer.AddChild(m_spinner);
            _window.content.AddChild(_spinner);
            _spinner.Visible = false;
        }

        string GetAccountIconId(EngineOnline.Engine.SocialComponent.AccountConflictInfo accountInfo)
        {
            // The device icon is the fallback for any credential type not listed below.
            string iconId = "Menus/assets/png/" + friends.icon_device;
            if (accountInfo.CredType == EngineOnline.OnlinePlatform.CredentialType.facebook)
                iconId = "Menus/assets/png/" + friends.icon_facebook;
            else if (accountInfo.CredType == EngineOnline.OnlinePlatform.CredentialType.googleplaygames)
                iconId = "Menus/assets/png/" + friends.icon_google;
            else if (accountInfo.CredType == EngineOnline.OnlinePlatform.CredentialType.apple)
                iconId = "Menus/assets/png/" + friends.icon_apple;
            else if (accountInfo.CredType == EngineOnline.OnlinePlatform.CredentialType.microsoftgraph)
                iconId = "Menus/assets/png/" + friends.icon_msgraph;
            else if (accountInfo.CredType == EngineOnline.OnlinePlatform.CredentialType.gamecenter)
                iconId = "Menus/assets/png/" + friends.icon_gamecenter;
            return iconId;
        }

        private void DisplayMergeAccountInfo()
        {
            // Replaces the FDConflict2 panels with the merge layout. It swaps which bottom button
            // and text are shown and builds new panels whose buttons both go through the confirm
            // popup.
            _window.content.RemoveChild(_currentAcount);
            _window.content.RemoveChild(_conflictAccount);
            _cancelLoginBtn.Visible = _conflictInfo.Visible = true;
            _mergeAccountBtn.Visible = _conflictNote.Visible = false;

            _window.SetTitle("menu.SNS_LINK_ACCOUNT".LocString());
            _currentAcount = new AccountConflictItem("menu.SNS_KEEP_LOCAL_DATA_BUTTON".LocString(), "menu.SNS_MERGE_TO_PLAYER_HINT".LocString());
            _window.content.AddChild(_currentAcount);
            _currentAcount.X = (_window.content.AnchorBounds.X + _window.content.AnchorBounds.Width / 4) - _currentAcount.AnchorBounds.Width / 2;
            _currentAcount.Y = _conflictInfo.Y + _conflictInfo.Height + 10;
            // Reloads both accounts' data, the local one from the player profile and the remote
            // one from the conflict snapshot, rather than reusing the old panels.
            _currentAcount.SetPlayerContent(GameDll.World.GetPlayerProfile().GetLocalAccountData(), GetAccountIconId(_conflictEventData.Infos.CurrentAccount));
            _currentAcount._actionBtn.onClick += ConfirmMergeToPlayer;

            _conflictAccount = new AccountConflictItem("menu.SNS_KEEP_REMOTE_DATA_BUTTON".LocString(), "menu.SNS_MERGE_TO_SNS_HINT".LocString());
            _window.content.AddChild(_conflictAccount);
            _conflictAccount.X = (_window.content.AnchorBounds.X + _window.content.AnchorBounds.Width / 4 * 3) - _conflictAccount.AnchorBounds.Width / 2;
            _conflictAccount.Y = _conflictInfo.Y + _conflictInfo.Height + 10;
            _conflictAccount._actionBtn.onClick += ConfirmMergeToSns;
            _conflictAccount.SetPlayerContent(_conflictEventData.Infos.ConflictingAccount.Snapshot.Data.ToObject<SocialAccoutData>(), GetAccountIconId(_conflictEventData.Infos.ConflictingAccount));
        }
        /// <summary>
        /// DataConflict (0) is the default value and is never assigned in the shown code; it stays
        /// when OnPush meets an unmapped conflict type.
        /// </summary>
        enum ConflictAccountType : int { DataConflict = 0, SNSConflict, FDConflict1, FDConflict2 }
    }
}
