/*
 * Builds a debug menu with three input fields (a fed id, a friend code and an anonymous id), each
 * over a gray backing, and four buttons stacked below them. Clicking a field clears it and marks
 * it as the active field, so the paste button knows which field gets the cleaned clipboard text.
 * Visit and GetInfo check the fields in a fixed order (fed id, then friend code, then anonymous)
 * and act on the first one whose text is neither empty nor its placeholder. Visit turns that entry
 * into a credential, either directly or after an asynchronous social lookup, and asks
 * GameClientComponent to load that tycoon. Init attaches seven handlers and OnPop detaches the
 * same seven.
 */
using EngineOnline.Engine;
using Game.Components.DebugUtilities;
using Game.Online;
using Game.Social;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.Debug
{
    /// <summary>
    /// The menu closes itself through CloseMenu, which pops the root manager's menu stack.
    /// </summary>
    public class DebugMenuUtils : MenuBase
    {
        /// <summary>
        /// captureMouseClick keeps at most one of these three flags true, and pasteClipBoard reads
        /// them. All three are false until a field is clicked, so pasting before that does nothing.
        /// </summary>
        bool fedInputActive = false;
        bool friendCodeActive = false;
        bool friendAnonymeActive = false;

        /// <summary>
        /// Its starting text "fedID" acts as a placeholder: GoVisit and GetInfo treat that exact
        /// text the same as an empty field.
        /// </summary>
        Textfield _fed_id;

        Textfield _friencCode;

        Textfield _friendAnonymous;

        private FancyButton _goBt;
        private FancyButton _getInfoBt;
        private FancyButton _closeBt;
        private FancyButton _pasteClipBoardBt;

        /// <summary>
        /// Lays the widgets out in absolute coordinates. Each field's Y comes from the one above
        /// it, so moving or resizing the first field shifts everything below it.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            var local = base.LocalViewport;

            _fed_id = new Textfield();
            _fed_id.Width = 250f;
            _fed_id.Height = 50f;
            _fed_id.TextfieldType = TextfieldType.Input;
            _fed_id.TextColor32 = Ixtarex.Engine.Color32.White;
            // 50 + 150 puts the first field at Y = 200.
            _fed_id.Y = _fed_id.Height + 150f;
            _fed_id.X = 50f;
            _fed_id.Text = "fedID";
            _fed_id.FontSize = 20;
            _fed_id.CaptureMouseClick += captureMouseClick;


            // The backing copies the field's LocalBounds and is placed at the field's own X and Y.
            // It is added before the field so the field is drawn on top of it.
            Sprite back_fedField = CreateBackground(_fed_id.LocalBounds, Ixtarex.Engine.Color32.Gray);
            back_fedField.X = _fed_id.X;
            back_fedField.Y = _fed_id.Y;

            base.AddChild(back_fedField);
            base.AddChild(_fed_id);


            _friencCode = new Textfield();
            _friencCode.Width = 250f;
            _friencCode.Height = 50f;
            _friencCode.TextfieldType = TextfieldType.Input;
            _friencCode.TextColor32 = Ixtarex.Engine.Color32.White;
            _friencCode.Text = "friendCode";
            _friencCode.FontSize = 20;
            _friencCode.CaptureMouseClick += captureMouseClick;

            // 200 + 50 + 10 gives Y = 260, leaving a 10-unit gap under the fed id field.
            _friencCode.Y = _fed_id.Y + _friencCode.Height + 10;
            _friencCode.X = 50f;

            Sprite back_friendCode = CreateBackground(_friencCode.LocalBounds, Ixtarex.Engine.Color32.Gray);
            back_friendCode.X = _friencCode.X;
            back_friendCode.Y = _friencCode.Y;

            base.AddChild(back_friendCode);
            base.AddChild(_friencCode);


            _friendAnonymous = new Textfield();
            _friendAnonymous.Width = 250f;
            _friendAnonymous.Height = 50f;
            _friendAnonymous.TextfieldType = TextfieldType.Input;
            _friendAnonymous.TextColor32 = Ixtarex.Engine.Color32.White;
            _friendAnonymous.Text = "anonymous";
            _friendAnonymous.FontSize = 20;
            _friendAnonymous.CaptureMouseClick += captureMouseClick;

            // 260 + 50 + 10 gives Y = 320.
            _friendAnonymous.Y = _friencCode.Y + _friendAnonymous.Height + 10;
            _friendAnonymous.X = 50f;

            Sprite back_friendAnonymous = CreateBackground(_friendAnonymous.LocalBounds, Ixtarex.Engine.Color32.Gray);
            back_friendAnonymous.X = _friendAnonymous.X;
            back_friendAnonymous.Y = _friendAnonymous.Y;

            base.AddChild(back_friendAnonymous);
            base.AddChild(_friendAnonymous);


            _goBt = MenuUtils.CreateNineSliceButton(375f, 75f, "Menus/assets/png/" + Assets.common.btn_generique_blue,
                                                           "Visit", 32,
                                                           3814706u,
                                                          Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center,
                                                          null, 0.0f, 25f, 20, false, true, "", "rajdhani_semibold", 0);
            _goBt.Name = "VisitBt";
            // 320 + 50 + 150 + 20 gives Y = 540, which leaves a gap of three field heights plus 20
            // below the last field.
            _goBt.Y = _friendAnonymous.Y + _friendAnonymous.Height + (_friendAnonymous.Height * 3) + 20;
            _goBt.Padding = new Ixtarex.Engine.UI.Flash.Geom.Borders(0f, 0f, 20f, 0f);
            _goBt.onClick += GoVisit;
            base.AddChild(_goBt);

            _getInfoBt = MenuUtils.CreateNineSliceButton(375f, 75f, "Menus/assets/png/" + Assets.common.btn_generique_blue,
                                                         "GetInfo In Console", 32, 3814706u,
                                                           Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center,
                                                           null, 0.0f, 25f, 20, false, true, "", "rajdhani_semibold", 0);
            _getInfoBt.Name = "getInfoBt";
            // Each later button sits one button height plus 20 below the button before it.
            _getInfoBt.Y = _goBt.Y + _getInfoBt.Height + 20;
            _getInfoBt.Padding = new Ixtarex.Engine.UI.Flash.Geom.Borders(0f, 0f, 20f, 0f);
            _getInfoBt.onClick += GetInfo;
            base.AddChild(_getInfoBt);

            _closeBt = MenuUtils.CreateNineSliceButton(375f, 75f, "Menus/assets/png/" + Assets.common.btn_generique_blue,
                                                           "Close Menu", 32,
                                                           3814706u,
                                                          Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center,
                                                          null, 0.0f, 25f, 20, false, true, "", "rajdhani_semibold", 0);
            _closeBt.Name = "CloseBt";
            _closeBt.Y = _getInfoBt.Y + _closeBt.Height + 20f;
            _closeBt.Padding = new Ixtarex.Engine.UI.Flash.Geom.Borders(0f, 0f, 20f, 0f);
            _closeBt.onClick += CloseMenu;
            base.AddChild(_closeBt);


            _pasteClipBoardBt = MenuUtils.CreateNineSliceButton(375f, 75f, "Menus/assets/png/" + Assets.common.btn_generique_blue,
                                                          "Paste Clipboard (Editor only)", 32, 3814706u,
                                                          Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center,
                                                          null, 0.0f, 25f, 20, false, true, "", "rajdhani_semibold", 0);
            _pasteClipBoardBt.Name = "PastClipBoardBt";
            _pasteClipBoardBt.Y = _closeBt.Y + _pasteClipBoardBt.Height + 20f;
            _pasteClipBoardBt.Padding = new Ixtarex.Engine.UI.Flash.Geom.Borders(0f, 0f, 20f, 0f);
            _pasteClipBoardBt.onClick += pasteClipBoard;
            base.AddChild(_pasteClipBoardBt);
        }

        /// <summary>
        /// Shared by all three fields. It clears every flag first and then sets only the flag for
        /// the clicked field. It also empties the clicked field, which removes the placeholder but
        /// also discards any text typed there before. Until something is typed or pasted, GoVisit
        /// and GetInfo skip that field.
        /// </summary>
        private void captureMouseClick(object sender, MouseEventArguments mouseEvent)
        {
            fedInputActive = false;
            friendCodeActive = false;
            friendAnonymeActive = false;

            if (sender == _fed_id)
                fedInputActive = true;

            if (sender == _friencCode)
                friendCodeActive = true;

            if (sender == _friendAnonymous)
                friendAnonymeActive = true;

            if (sender is Textfield)
                (sender as Textfield).Text = "";
        }

        /// <summary>
        /// Pops whatever menu is on top of the stack, found through the first SWFComponent's stage
        /// root.
        /// </summary>
        private void CloseMenu()
        {
            RootManager rootManager = GameApplication.Instance.World.LevelComponents.GetComponents<Ixtarex.Engine.SWFComponent>().FirstOrDefault().Stage.GetRoot();
            rootManager.MenuStack.Pop();
        }

        /// <summary>
        /// Runs only with a valid fed id credential and a GameSocialComponent for it, and picks one
        /// field in the same priority order as GoVisit. The lookups run asynchronously, and their
        /// results are read only in continuations.
        /// </summary>
        private void GetInfo()
        {
            EngineOnline.OnlinePlatform.Credential authentication = Stage.World.GetAuthentication().FedId;
            if (authentication.IsValid)
            {
                var gameSocial = Stage.World.GetSocial().GetUserComponent<GameSocialComponent>(authentication);
                if (gameSocial != null)
                {
                    if (_fed_id.Text != "fedID" && !String.IsNullOrEmpty(_fed_id.Text))
                    {
                        var task = gameSocial.GetPlayerInfoTask(default, _fed_id.Text);
                        // OnCompleted runs the lambda after the task finishes, so reading
                        // task.Result inside it does not block this menu.
                        task.GetAwaiter().OnCompleted(() =>
                        {
                            var playerInfo = task.Result;
                            if (playerInfo != null) { }
                        });
                    }
                    else if (_friencCode.Text != "friendCode" && !String.IsNullOrEmpty(_friencCode.Text))
                    {
                        var task = gameSocial.FindFriendToInviteTask(default, _friencCode.Text);
                        task.GetAwaiter().OnCompleted(() =>
                        {
                            // The friend-code lookup returns a list, and only its first entry is
                            // used.
                            if (task.Result != null && task.Result.PlayerInfo != null && task.Result.PlayerInfo.Count > 0)
                            {
                                var playerInfo = task.Result.PlayerInfo.FirstOrDefault();
                                if (playerInfo != null) { }
                            }
                        });
                    }
                    else if (_friendAnonymous.Text != "anonymous" && !String.IsNullOrEmpty(_friendAnonymous.Text))
                    {
                        var task = gameSocial.GetPlayerInfoTask(default, _friendAnonymous.Text);
                        task.GetAwaiter().OnCompleted(() =>
                        {
                            if (task.Result != null)
                            {
                                var playerInfo = task.Result;
                                if (playerInfo != null) { }
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Needs the same valid credential and social component as GetInfo, even though the fed id
        /// path does not use the social component. If several fields are filled, only the
        /// highest-priority one is used. For example, a fed id plus a friend code visits the fed
        /// id.
        /// </summary>
        private void GoVisit()
        {
            EngineOnline.OnlinePlatform.Credential authentication = Stage.World.GetAuthentication().FedId;
            if (authentication.IsValid)
            {
                var gameSocial = Stage.World.GetSocial().GetUserComponent<GameSocialComponent>(authentication);
                if (gameSocial != null)
                {
                    if (_fed_id.Text != "fedID" && !String.IsNullOrEmpty(_fed_id.Text))
                    {
                        // The fed id text is used as-is with no lookup. The null-conditional call
                        // skips loading when no GameClientComponent is present.
                        var clientManager = GameApplication.Instance.World.GetGlobalComponent<GameClientComponent>();
                        EngineOnline.OnlinePlatform.Credential newFedId = new EngineOnline.OnlinePlatform.Credential(_fed_id.Text);
                        clientManager?.LoadTycoon(newFedId, true);
                    }
                    else if (_friencCode.Text != "friendCode" && !String.IsNullOrEmpty(_friencCode.Text))
                    {
                        // A friend code first has to be resolved to a player through the social
                        // component. The visit happens only if that returns at least one
                        // PlayerInfo, and it uses the first match's FedId.
                        var task = gameSocial.FindFriendToInviteTask(default, _friencCode.Text);
                        task.GetAwaiter().OnCompleted(() =>
                        {
                            if (task.Result != null && task.Result.PlayerInfo != null && task.Result.PlayerInfo.Count > 0)
                            {
                                // The client component is looked up when the task completes, not
                                // when the button is clicked.
                                var clientManager = GameApplication.Instance.World.GetGlobalComponent<GameClientComponent>();
                                EngineOnline.OnlinePlatform.Credential newFedId = new EngineOnline.OnlinePlatform.Credential(task.Result.PlayerInfo.FirstOrDefault().FedId);
                                clientManager?.LoadTycoon(newFedId, true);
                            }
                        });
                    }
                    else if (_friendAnonymous.Text != "anonymous" && !String.IsNullOrEmpty(_friendAnonymous.Text))
                    {
                        // The anonymous text is passed to GetPlayerInfoTask, and the visit uses
                        // the FedId of the returned player.
                        var task = gameSocial.GetPlayerInfoTask(default, _friendAnonymous.Text);
                        task.GetAwaiter().OnCompleted(() =>
                        {
                            if (task.Result != null)
                            {
                                var clientManager = GameApplication.Instance.World.GetGlobalComponent<GameClientComponent>();
                                EngineOnline.OnlinePlatform.Credential newFedId = new EngineOnline.OnlinePlatform.Credential(task.Result.FedId);
                                clientManager?.LoadTycoon(newFedId, true);
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Writes clipboard text into whichever field was last clicked. If no field has been
        /// clicked since the menu opened, the text is discarded.
        /// </summary>
        public void pasteClipBoard()
        {
            DebugComponent debugComponent = DebugComponent.GetInstance();
            string clipBoardText = debugComponent.GetClipBoardValue();
            // Strips tabs, line feeds and carriage returns but keeps spaces. For example,
            // "AB12\r\n" becomes "AB12", so a copied line with a trailing newline does not break
            // the lookup.
            string rawTxt = Regex.Replace(clipBoardText, @"\t|\n|\r", "");
            if (fedInputActive)
                _fed_id.Text = rawTxt;
            else if (friendAnonymeActive)
                _friendAnonymous.Text = rawTxt;
            else if (friendCodeActive)
                _friencCode.Text = rawTxt;
        }

        /// <summary>
        /// Detaches every handler Init attached, so the buttons and fields no longer call into this
        /// menu once it has been popped.
        /// </summary>
        protected override void OnPop(object sender, EventArgs e)
        {
            _goBt.onClick -= GoVisit;
            _closeBt.onClick -= CloseMenu;
            _pasteClipBoardBt.onClick -= pasteClipBoard;
            _friencCode.CaptureMouseClick -= captureMouseClick;
            _friendAnonymous.CaptureMouseClick -= captureMouseClick;
            _fed_id.CaptureMouseClick -= captureMouseClick;
            _getInfoBt.onClick -= GetInfo;
        }

        /// <summary>
        /// Draws a filled rectangle of the given color in the sprite's local space; the caller
        /// positions it. Mouse input is disabled on the sprite and its children so clicks pass
        /// through to the field drawn above it.
        /// </summary>
        protected Sprite CreateBackground(Rectangle rect, Ixtarex.Engine.Color32 color)
        {
            Sprite sprite = new Sprite();
            sprite.Graphics.Clear();
            sprite.Graphics.BeginFill(color);
            sprite.Graphics.DrawRect(rect);
            sprite.Graphics.EndFill();
            sprite.MouseEnabled = false;
            sprite.MouseChildren = false;
            return sprite;
        }
    }
}
