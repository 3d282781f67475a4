/*
 * Runs the UI during the loading phase. Init subscribes to client, world, DLC, online-library and
 * input events. It turns them into status strings raised through ConnectionStatus and into alert
 * prompts for disk space, data-center desync, upgrades and maintenance. The loading screen is the
 * Main menu: PushLoadingScreen pushes it onto an emptied MenuStack, and PopLoadingScreen clears
 * the stack when a qualifying scene finishes loading. The class is also the game client's prompt
 * handler, queueing each async prompt behind any open one. Its IFastAccess members read and write
 * fields by integer token, with a class depth packed into the token's upper bits.
 */
using EngineOnline.Engine;
using Game.Components;
using Game.Components.Scene;
using Game.Components.Settings;
using Game.Online;
using Game.Prompt;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.Debug;
using UserInterface.Menus.HUD;
using UserInterface.Menus.Legal;
using UserInterface.Menus.Main;
using UserInterface.Prompts;
using static Ixtarex.Engine.World;

namespace UserInterface
{
    public class RootLoading : RootManager, IPromptHandler, IFastAccess
    {
        /// <summary>
        /// Carries one status string to ConnectionStatus listeners; the handlers here pass
        /// localized text or an empty string.
        /// </summary>
        public class ConnectionStatusEventArgs : EventArgs
        {
            public string Status;

            public ConnectionStatusEventArgs(string status)
            {
                Status = status;
            }
        }

        /// <summary>
        /// Raised for connection, loading, DLC-download and age-gate transitions, so listeners can
        /// show the current loading status.
        /// </summary>
        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatus;

        /// <summary>
        /// Receives the reconnect outcome from OnReconnect; it can also be assigned through
        /// SetFastValue token 1.
        /// </summary>
        protected GameUtils.PromptCallBack ConnectionErrorCallback;

        public const int AUTO_RECONNECT_ATTEMPTS = 3;

        private int _reconnectAttempt;

        /// <summary>
        /// Looked up on every access, so it is null whenever no Main menu is on the stack;
        /// PushLoadingScreen relies on that to avoid stacking a second loading screen.
        /// </summary>
        private Menu LoadingScreenMenu => MenuStack.GetMenuByType<Main>();

        public RootLoading()
        {
        }

        protected override void CreateControls()
        {
            base.CreateControls();

            // Debug
            LayerDebug.AddChild(new DebugDynamicMenu());
        }

        protected override void Init()
        {
            base.Init();

            LegalManagerComponent.OnAgeReset += this.OnDisplayAgeGate;

            this.ClientComponent.OnPreConnectUpdate += this.OnDisplayAgeGate;
            this.ClientComponent.Connected += OnConnectedEvent;
            GameClientComponent.LoadRequested += OnLoadRequestedEvent;

            // The error may already have been raised before this root existed, so it is shown at
            // once; otherwise the handler waits for the event.
            if (ClientComponent.NotEnoughSpaceError)
            {
                OnNotEnoughSpaceOndisk(this, new EventArgs());
            }
            else
            {
                ClientComponent.DisplayNotEnoughSpaceError += OnNotEnoughSpaceOndisk;
            }

            this.Stage.World.LoadingScene += OnLoadingSceneEvent;
            this.Stage.World.LoadedScene += OnLoadedSceneEvent;
            this.Stage.World.LoadingError += OnLoadingErrorEvent;

            GameDlcComponent.OnDownloading += this.OnDLCDownloading;
            EngineOnline.EngineOnlineDll.OnDataCenterDesyncDetected += OnDataCenterDesyncShowError;
            EngineOnline.EngineOnlineDll.GetFirstLaunchCountryCode += GetFirstLaunchCountryCode;
            EngineOnline.EngineOnlineDll.GetUserAge += GetUserAge;

            GameClientComponent.OnUpgrade += ShowUpgradePopup;
            GameClientComponent.OnMaintenance += ShowMaintenancePopup;

            Stage.World.GetGlobalComponent<GameInputManagerComponent>().KeyPressedEvent += this.OnKeyPressed;
            // The null-conditional means no prompt handler is registered when the world has no
            // GameClientComponent.
            Stage.World.GetGlobalComponent<GameClientComponent>()?.SetPromptHandler(this);
        }

        /// <summary>
        /// Unsubscribes the handlers before the base teardown so that no event reaches this root
        /// after it is gone.
        /// </summary>
        protected override void Destroy(object sender, EventArgs e)
        {
            LegalManagerComponent.OnAgeReset -= this.OnDisplayAgeGate;
            this.ClientComponent.Connected -= OnConnectedEvent;
            GameClientComponent.LoadRequested -= OnLoadRequestedEvent;
            this.ClientComponent.DisplayNotEnoughSpaceError -= OnNotEnoughSpaceOndisk;

            this.Stage.World.LoadingScene -= OnLoadingSceneEvent;
            this.Stage.World.LoadedScene -= OnLoadedSceneEvent;
            this.Stage.World.LoadingError -= OnLoadingErrorEvent;

            GameDlcComponent.OnDownloading -= this.OnDLCDownloading;
            EngineOnline.EngineOnlineDll.OnDataCenterDesyncDetected -= OnDataCenterDesyncShowError;
            EngineOnline.EngineOnlineDll.GetFirstLaunchCountryCode -= GetFirstLaunchCountryCode;
            EngineOnline.EngineOnlineDll.GetUserAge -= GetUserAge;

            GameClientComponent.OnUpgrade -= ShowUpgradePopup;
            GameClientComponent.OnMaintenance -= ShowMaintenancePopup;

            Stage.World.GetGlobalComponent<GameInputManagerComponent>().KeyPressedEvent -= this.OnKeyPressed;
            // The loading screen goes with this root (its level unloaded), so the HUD's back key no longer waits on it.
            HUD.LoadingScreenIsShowing = false;

            base.Destroy(sender, e);
        }

        void OnDataCenterDesyncShowError(object sender, string msg)
        {
            PromptData promptData = new PromptData();
            promptData.promptType = PromptType.Alert;
            promptData.title = "Datacenter Desync - You Need to Reboot";
            promptData.desc = msg;
            promptData.showCloseButton = false;
            promptData.closeOnBackButton = false;
            // Empties the menu stack behind the prompt and shows a bare loading screen, unless a
            // loading screen is already present.
            PushLoadingScreen("");
            // With neither close nor back dismissal, OnKeyPressed treats back on this prompt as a
            // request to exit the application.
            this.PromptManager?.ShowPrompt(promptData);
        }

        protected void OnNotEnoughSpaceOndisk(object sender, EventArgs args)
        {
            PromptData promptData = new PromptData();
            promptData.promptType = PromptType.Alert;
            promptData.title = "menu.ERROR_NO_ENOUGH_SPACE_ONDISK_TITLE".LocString();
            promptData.subtitle = "menu.ERROR_NO_ENOUGH_SPACE_ONDISK_SUBTITLE".LocString();
            promptData.desc = "menu.ERROR_NO_ENOUGH_SPACE_ONDISK_DESC".LocString();
            promptData.buttons.Add(new PromptData.ButtonData()
            {
                name = "menu.CLOSE".LocString(),
                img = "Menus/assets/png/" + Assets.common.btn_generique_green,
                callback = () =>
                {
                    // The only button ends the app, so the prompt offers no path back into the
                    // game.
                    CloseGame();
                }
            });
            promptData.showCloseButton = false;
            promptData.closeOnBackButton = false;
            PushLoadingScreen("");
            this.PromptManager?.ShowPrompt(promptData);
        }

        private void OnReconnect(bool success)
        {
            // Clears the HUD visit flag before the stored callback sees the result, whether the
            // reconnect succeeded or failed.
            HUD.visitPlayer = false;
            ConnectionErrorCallback?.Invoke(success);
        }

        private void OnCheckInternetEvent(object sender, EventArgs e)
        {
            PushLoadingScreen("loading.CHECKINTERNET".LocString());
        }

        private void OnDLCDownloading(double pct, string annotation)
        {
            string message;
            // Without an annotation the status is the plain updating text; with annotation "x" it
            // becomes the updating text, " : ", then "x" run through localization.
            if (string.IsNullOrWhiteSpace(annotation))
                message = "loading.UPDATING".LocString();
            else
                message = "loading.UPDATING".LocString() + " : " + annotation.LocString();
            ConnectionStatus?.Invoke(this, new ConnectionStatusEventArgs(message));
        }

        public void OnConnectedEvent(object sender, EventArgs e)
        {
            ConnectionStatus?.Invoke(this, new ConnectionStatusEventArgs("loading.WAITING_SERVER_LOAD".LocString()));
        }

        public void OnLoadRequestedEvent(object sender, EventArgs args)
        {
            PushLoadingScreen("loading.WAITING_SERVER_LOAD".LocString());
        }

        public void OnDisplayAgeGate(object sender, EventArgs args)
        {
            // Guards against pushing a second age gate when both OnAgeReset and OnPreConnectUpdate
            // fire while one is on top.
            if (!(MenuStack.Top is AgeGateMenu))
            {
                // Sends an empty status so listeners drop the previous loading message while the
                // age gate is shown.
                ConnectionStatus?.Invoke(this, new ConnectionStatusEventArgs(""));
                MenuStack.Push(typeof(AgeGateMenu));
            }
        }

        private void CloseGame()
        {
            this.Stage.World.KillApp();
        }

        public void OnLoadingSceneEvent(object sender, LoadingEventArgs args)
        {
            ConnectionStatus?.Invoke(this, new ConnectionStatusEventArgs("loading.LOADING".LocString()));
        }

        public void OnLoadedSceneEvent(object sender, LoadingEventArgs args)
        {
            // A load of the "Levels/New.level" template leaves the loading screen up; every other
            // template clears the menu stack.
            if (args.Parameters.TemplateFile != "Levels/New.level")
            {
                // Do NOT do this loading screen early
                PopLoadingScreen();
            }
        }

        public void OnLoadingErrorEvent(LevelArguments levelArgs, System.Exception exception)
        {
            // The exception's message is passed as an argument to the localized error string, so
            // it appears in the status text.
            ConnectionStatus?.Invoke(this, new ConnectionStatusEventArgs("loading.LOADING_ERROR".LocString(exception.Message)));
        }

        private void ShowUpgradePopup(Action<bool> response, bool isMandatory)
        {
            // Chooses the key prefix; each prompt text appends _TITLE, _SUBTITLE or _DESC, for
            // example "menu.UPGRADE_REQUIRED_TITLE".
            var loc = isMandatory ? "menu.UPGRADE_REQUIRED" : "menu.UPGRADE_AVAILABLE";
            var data = new PromptData
            {
                title = (loc + "_TITLE").LocString(),
                subtitle = (loc + "_SUBTITLE").LocString(),
                desc = (loc + "_DESC").LocString(),
                promptType = PromptType.Alert
            };
            data.buttons.Add(new PromptData.ButtonData
            {
                name = "menu.UPGRADE_BUTTON".LocString(),
                img = "Menus/assets/png/" + Assets.common.btn_generique_green,
                callback = () => response.Invoke(true)
            });
            // Only an optional upgrade can report a decline; a mandatory one can answer only true,
            // through the button.
            if (!isMandatory)
            {
                data.onClose = () => response.Invoke(false);
            }
            // For a mandatory upgrade the prompt stays open after the button is pressed and cannot
            // be closed or backed out of.
            data.callHideOnButtonClick = !isMandatory;
            data.showCloseButton = !isMandatory;
            data.closeOnBackButton = !isMandatory;

            PromptManager.ShowPrompt(data);
        }

        private void ShowMaintenancePopup(Action<bool> response, bool isBlocking)
        {
            var loc = isBlocking ? "menu.MAINTENANCE_BLOCK" : "menu.MAINTENANCE_NOTICE";
            var data = new PromptData
            {
                title = (loc + "_TITLE").LocString(),
                subtitle = (loc + "_SUBTITLE").LocString(),
                desc = (loc + "_DESC").LocString(),
                promptType = PromptType.Alert
            };
            // A blocking notice gets no button, no close button and no back dismissal, so the user
            // has no way to close it.
            if (!isBlocking)
            {
                data.buttons.Add(new PromptData.ButtonData
                {
                    name = "menu.OK".LocString(),
                    img = "Menus/assets/png/" + Assets.common.btn_generique_green,
                    callback = null
                });
            }
            if (!isBlocking)
            {
                // Dismissing a non-blocking notice, by the OK button or otherwise, answers false;
                // a blocking notice never calls response.
                data.onClose = () => response.Invoke(false);
            }
            data.showCloseButton = !isBlocking;
            data.closeOnBackButton = !isBlocking;

            PromptManager.ShowPrompt(data);
        }

        /// <summary>
        /// Handles only the back key, checking in order: the current prompt, then the current
        /// popup, then the menu stack.
        /// </summary>
        void OnKeyPressed(Ixtarex.Engine.Keyboard.Key key)
        {
            if (key == Ixtarex.Engine.Keyboard.Key.Back)
            {
                if (PromptManager.CurrentPrompt != null)
                {
                    if (PromptManager.CurrentPrompt.data.closeOnBackButton)
                    {
                        this.PromptManager.ClosePrompt();
                    }
                    else if (PromptManager.CurrentPrompt.data.cancelOnBackButton)
                    {
                        this.PromptManager.ClosePromptWithCancel();
                    }
                    else
                    {
                        // Back on a prompt that allows neither closing nor cancelling asks the
                        // device dispatcher to exit the app.
                        ExitApplication();
                    }
                }
                else if (PopupManager.CurrentPopup != null)
                {
                    if (PopupManager.CurrentPopup.data.closeOnBackButton)
                    {
                        PopupManager.CurrentPopup.Hide();
                    }
                    else
                    {
                        // A popup that ignores back shows the back-disabled prompt instead of
                        // being hidden.
                        this.PromptManager.ShowBackButtonDisabledPrompt();
                    }
                }
                else
                {
                    // With no prompt or popup, any non-empty menu stack shows the back-disabled
                    // prompt; an empty or null stack ignores the key.
                    if (MenuStack != null && MenuStack.Count > 0)
                    {
                        this.PromptManager.ShowBackButtonDisabledPrompt();
                    }
                }
            }
        }

        void ExitApplication()
        {
            var dde = Stage.World.GetGlobalComponent<DeviceEventDispatcherComponent>();
            dde.ExitApplication(false);
        }

        protected override void RegisterMenus()
        {
            base.RegisterMenus();

            // nothing to do
        }

        protected override void CreateBridges()
        {
            base.CreateBridges();
        }

        protected override void InitiateFlow()
        {
            // The loading screen goes up before the base flow starts, so it is on the stack before
            // any scene or connection event arrives.
            this.PushLoadingScreen("loading.INIT".LocString());
            base.InitiateFlow();
        }

        protected void PushLoadingScreen(string status)
        {
            // Does nothing while a Main menu is present, so repeated calls never reset the stack
            // or replace the status shown.
            if (LoadingScreenMenu == null)
            {
                HUD.LoadingScreenIsShowing = true;
                // Every other menu is removed, leaving the loading screen as the only entry, with
                // the status passed to it.
                MenuStack.PopAll();
                MenuStack.Push(typeof(Main), status);
            }
        }

        protected void PopLoadingScreen()
        {
            HUD.LoadingScreenIsShowing = false;
            // Clears the whole stack, not only the loading screen, so any menu pushed over it is
            // removed as well.
            MenuStack.PopAll();
        }

        private string GetFirstLaunchCountryCode() {
            // Falls back from the authenticated device's country to "US" when the stage, world,
            // authentication or device info is missing.
            string defaultCountryCode = Stage?.World?.GetAuthentication()?.DeviceInfos?.Country ?? "US";
            GreaseSettingsComponent greaseSettingsComponent = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
            // A saved first-launch country takes priority; for example, with nothing saved and a
            // device country of "FR", the result is "FR".
            string firstLaunchCountryCode = greaseSettingsComponent?.SavedSettings?.FirstLaunchCountryCode ?? defaultCountryCode;
            return firstLaunchCountryCode;
        }

        private int GetUserAge() {
            GreaseSettingsComponent greaseSettingsComponent = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
            // Returns 0 when the settings component or its saved settings are absent.
            int userAge = greaseSettingsComponent?.SavedSettings?.UserAge ?? 0;
            return userAge;
        }

        private static string ConvertButtonType(Game.Prompt.Button.ButtonType type)
        {
            switch (type)
            {
                case Game.Prompt.Button.ButtonType.Red:
                    return Assets.common.btn_generique_red;
                case Game.Prompt.Button.ButtonType.Green:
                // Any button type other than Red, including unknown values, maps to the green
                // button image.
                default:
                    return Assets.common.btn_generique_green;
            }
        }

        async Task<ResultValue> IPromptHandler.ShowPromptAsync(Game.Prompt.Prompt data, CancellationToken ct)
        {
            // Records the prompt's exception and message before it is shown, even if showing it is
            // later cancelled.
            this.Stage?.World.GetGlobalComponent<ErrorTrackingSystem>().TrackConnectionErrorMessage(data.Exception, data.Message);
            // Loops because another prompt can open between one close and this check; each pass
            // waits for whichever prompt is current.
            while (PromptManager.CurrentPrompt != null)
            {
                var tcsPrompt = new TaskCompletionSource<bool>();

                var promptToWaitFor = PromptManager.CurrentPrompt;
                void OnClosePromptEvent()
                {
                    tcsPrompt.TrySetResult(true);
                }
                promptToWaitFor.PromptClose += OnClosePromptEvent;

                try
                {
                    // Cancelling ct while waiting here ends the wait before this prompt is ever
                    // shown.
                    await tcsPrompt.Task.WithCancellation(ct);
                }
                finally
                {
                    // Detaches the handler even on cancellation, so a closed prompt keeps no
                    // reference to this wait.
                    promptToWaitFor.PromptClose -= OnClosePromptEvent;
                }
            }

            // The button, close and cancel callbacks all complete this one source; TrySetResult
            // lets the first of them decide the result and ignores later calls.
            var tcs = new TaskCompletionSource<ResultValue.PromptResult>();

            var promptData = new PromptData()
            {
                promptType = PromptType.Alert,
                title = data.Title?.LocString(),
                buttons = data.Buttons.Select(button => new PromptData.ButtonData(button.Animate)
                {
                    name = button.Text.LocString(),
                    img = "Menus/assets/png/" + ConvertButtonType(button.Type),
                    callback = () => tcs.TrySetResult(button.Result),
                }).ToList(),
                showCloseButton = data.CanClose,
                subtitle = data.SubTitle?.LocString(),
                desc = data.Message?.LocString(),
                onClose = () => tcs.TrySetResult(data.CloseResult),
                callHideOnButtonClick = true,
                closeOnBackButton = false,
                closeButtonHasAnim = true,
                cancelOnBackButton = data.CancelOnBackButton,
                onCancel = () => tcs.TrySetResult(ResultValue.PromptResult.Cancel),
            };

            PromptManager.ShowPrompt(promptData);

            // Cancelling ct cancels the pending result; the using block drops the registration
            // once the awaited result arrives.
            using (ct.Register(() => tcs.TrySetCanceled()))
            {
                return new ResultValue(await tcs.Task);
            }
        }

        /// <summary>
        /// Level 0 means a field declared in this class; a higher level is passed down with level
        /// minus one to the base class's handler.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level == 0)
                switch (token)
                {
                    case 1:
                        this.ConnectionErrorCallback = (GameUtils.PromptCallBack)value;
                        return;
                    case 2:
                        this._reconnectAttempt = (int)value;
                        return;
                    case 3:
                        this.ConnectionStatus = (System.EventHandler<UserInterface.RootLoading.ConnectionStatusEventArgs>)value;
                        return;
                    // Token 4 is LoadingScreenMenu, a computed property, so setting it is accepted
                    // and ignored.
                    case 4:
                        return;
                }
            else { this.SetFastValueAtLevel(token, level - 1, value); return; }
            // Reached only at level 0 with a token outside 1 to 4.
            throw new FastAccessException(token);
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            switch (level)
            {
                case 0:
                    switch (token)
                    {
                        case 1:
                            return this.ConnectionErrorCallback;
                        case 2:
                            return this._reconnectAttempt;
                        case 3:
                            return this.ConnectionStatus;
                        case 4:
                            // Returns the live stack lookup, so the value is null when no loading
                            // screen is shown.
                            return this.LoadingScreenMenu;
                    }
                    break;
                default:
                    return this.GetFastValueAtLevel(token, level - 1);
            }
            // Reached for level 0 tokens that have no case here.
            throw new FastAccessException(token);
        }

        /// <summary>
        /// The synchronized attribute on a static method locks on the type, so concurrent first
        /// calls build the map only once.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetRootLoadingFastToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            if (RootLoading.__FastAccessMap == null)
                RootLoading.__FastAccessMap = new Dictionary<FastTokenKey, int>
                {
                    [new FastTokenKey("[UserInterface.dll]UserInterface.RootLoading", "ConnectionErrorCallback")] = 1,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.RootLoading", "_reconnectAttempt")] = 2,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.RootLoading", "ConnectionStatus")] = 3,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.RootLoading", "LoadingScreenMenu")] = 4
                };
            int token;
            // A name missing from this class's map is looked up in RootManager with level + 1, one
            // class further down the hierarchy.
            if (!RootLoading.__FastAccessMap.TryGetValue(fastTokenKey, out token))
                token = RootManager.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else
                token |= level << 24;
            return token;
        }

        /// <summary>
        /// Maps a field name to its token (1 to 4), matching the cases in GetFastValue and
        /// SetFastValue; it is built on the first token request.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;
    }
}
