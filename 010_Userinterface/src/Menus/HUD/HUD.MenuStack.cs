/*
 * Keeps the HUD's widgets in step with the menu stack and runs several HUD-driven flows. Each
 * stack change checks the top menu and sets which bars, buttons, carousel and backdrop are visible
 * or clickable, and tints the selected object while certain menus are open. A building hold first
 * places a BuildingEdition overlay over the selected object, and EditModeStarted later removes it
 * and may open the edit menu, so mc_buildingEdition carries state between the two calls. The
 * static visitPlayer flag swaps the player's own top bar for the visited-player bar. Popups, the
 * short-key hint, cleanup on pop and the login bonus use the same Root layers and menu stack.
 */
using Ixtarex.Engine;
using UserInterface.Widgets;
using System;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Menus.HUD.Controls;
using UserInterface.Menus.Buildings;
using UserInterface.Menus.DailyQuest;
using UserInterface.Menus.GroundPainting;
using UserInterface.Menus.Leaderboards;
using Game;
using Game.Extensions;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay;
using Game.Camera;
using Game.Components.Graphics;
using Game.Utils;
using Game.Utils.Extensions;
using UserInterface.Menus.Market;
using UserInterface.Utilities;
using UserInterface.Menus.LoginBonus;
using Ixtarex.Engine.UI.Flash.Geom;
using EngineOnline.Engine;
using UserInterface.Menus.Social.GooglePlays;
using Game.Social;
using UserInterface.Popups;
using UserInterface.Popups.Params;
using UserInterface.Bridges.Gameplay;
using UserInterface.Bridges.Layout;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Components.Firebase;
using System.Linq;

namespace UserInterface.Menus.HUD
{
        internal partial class HUD : TycoonHUDBase
        {
                /// <summary>
                /// Shared by every HUD instance; OnMenuStackChanged reads it on each stack change
                /// to choose between the player's own top bar and the visited-player top bar.
                /// </summary>
                public static bool visitPlayer = false;

                public static bool LoadingScreenIsShowing { get; set; } = false;

                public static string ControlName = "menu_HUD";

                private void OnMenuStackChanged(object sender, MenuEventArgs e)
                {
                        // Set first as a default; the MarketMenu, event-menu and HUD-on-top
                        // branches below can override it.
                        _playerTopBar.Visible = !visitPlayer;

                        // False when MenuStack is null too, because a null result is never HUD, so
                        // the three widgets below stop taking input.
                        bool isHudOnTop = MenuStack?.Top is HUD;
                        _editButton.MouseChildren = _editButton.MouseEnabled = isHudOnTop;
                        _shopButton.MouseChildren = _shopButton.MouseEnabled = isHudOnTop;
                        _offerCaroussel.MouseChildren = _offerCaroussel.MouseEnabled = isHudOnTop;

                        // A null MenuStack falls through to the else branch and is handled as if
                        // the HUD were on top.
                        if (MenuStack != null && !(MenuStack.Top is HUD))
                        {
                                var top = MenuStack.Top;

                                _camera?.OnFocusChanged?.Invoke(false);
                                _offerCaroussel.Visible = false;
                                _bottomBar.Visible = false;

                                // Side panels count toward the middle container here and also
                                // reopen the bottom bar just hidden above.
                                bool isSidePanel = top is DailyQuestMenu || top is Social.ClanSidePanelMenu;
                                // The is test also matches subclasses, so a RecipeSelector3d would
                                // pass the RecipeSelector check; the extra condition keeps it from
                                // showing the middle container.
                                _middleContainer.Visible = top is BuildingProgress
                                        || top is GroundPaintingMenu
                                        || top is EditBuildingMenu
                                        || isSidePanel
                                        || (top is RecipeSelector && !(top is RecipeSelector3d));

                                if (isSidePanel)
                                {
                                        _bottomBar.Visible = true;
                                }

                                // RecipeSelector tops get the highlight but leave _blackBg at
                                // whatever value it already had; only BuildingProgress also hides
                                // the backdrop.
                                if (top is RecipeSelector || top is BuildingProgress)
                                {
                                        ShowHighlight();
                                        if (top is BuildingProgress)
                                        {
                                                _blackBg.Visible = false;
                                        }
                                }
                                else if (top is MarketMenu && visitPlayer)
                                {
                                        _blackBg.Visible = true;
                                        _playerTopBar.Visible = true;
                                        _playerVisitedTopBar.Visible = false;
                                }
                                else if (top is EventMenu.EventMenu
                                        || top is EventMenu.TrackSelectionMenu
                                        || top is EventMenu.EventCarUpgradeMenu
                                        || top is CompetitionMenu)
                                {
                                        _blackBg.Visible = false;
                                        _playerTopBar.Visible = false;
                                }
                                else
                                {
                                        // Any other covering menu gets the dark backdrop unless it
                                        // is the edit menu, the ground painting menu or a side
                                        // panel.
                                        _blackBg.Visible = !(top is EditBuildingMenu)
                                                && !(top is GroundPaintingMenu)
                                                && !isSidePanel;
                                }

                                // Tops that are not MenuBase leave the back button in its previous
                                // state.
                                if (top is MenuBase menuBase)
                                {
                                        _playerTopBar.ToggleBackButton(menuBase.EnableBackButton);
                                }
                        }
                        else
                        {
                                // Focus returns to the camera only when the popup queue is empty;
                                // if Root or PopupManager is null the lifted comparison is false,
                                // so focus stays off.
                                _camera?.OnFocusChanged?.Invoke(Root?.PopupManager?.QueueCount == 0);
                                RefreshInboxNotif();
                                _offerCaroussel.Visible = true;
                                _bottomBar.Visible = true;
                                _middleContainer.Visible = true;
                                _blackBg.Visible = false;
                                _playerTopBar.ToggleBackButton(false);

                                // In visit mode these settings override the defaults just applied:
                                // no carousel, and the visited-player bar replaces the player's
                                // own bar.
                                if (visitPlayer)
                                {
                                        _offerCaroussel.Visible = false;
                                        _playerVisitedTopBar.Visible = true;
                                        _playerTopBar.Visible = false;
                                }

                                RemoveHighlight();
                        }
                }

                /// <summary>
                /// Paired with RemoveHighlight: one frame colour with the MenuHighlight filter
                /// applied, the other with it reset; a selected object without a visual state owner
                /// only gets the colour change.
                /// </summary>
                private void ShowHighlight()
                {
                        _playerTopBar.ChangeFrameColor(0x182A29u);
                        if (selected != null)
                        {
                                GameExt.GetVisualStateOwner(selected)?.SetVisualFilter(VisualStateOwnerComponent.VisualFilter.MenuHighlight);
                        }
                }

                private void RemoveHighlight()
                {
                        _playerTopBar.ChangeFrameColor(0x61724Au);
                        if (selected != null)
                        {
                                GameExt.GetVisualStateOwner(selected)?.ResetVisualFilter(VisualStateOwnerComponent.VisualFilter.MenuHighlight);
                        }
                }

                /// <summary>
                /// Creates the overlay only when none exists and LayoutBridge reports a selected
                /// object, so repeated calls during one hold do nothing.
                /// </summary>
                public void BuildingStartHold(float timeToEdit)
                {
                        GameObject selectedObject = Root?.GetBridge<LayoutBridge>()?.GetSelectedObject();

                        if (mc_buildingEdition == null && selectedObject != null)
                        {
                                mc_buildingEdition = new BuildingEdition(selectedObject, timeToEdit);
                                mc_buildingEdition.Name = "mc_buildingEdition";

                                // Fallback anchor for objects without a BuildingComponent;
                                // buildings use the centre of their footprint instead, e.g. width
                                // 4 and depth 2 give (2, 1, 0).
                                Vector3 offset = new Vector3(0.9f, 1.3f, 0f);
                                BuildingComponent building = selectedObject.GetComponent<BuildingComponent>();
                                if (building != null)
                                {
                                        offset = new Vector3(building.Width * 0.5f, building.Depth * 0.5f, 0f);
                                }

                                Vector2 position = Stage.World.MainCamera.WorldToScreen(selectedObject.WorldPosition + offset, Stage.GlobalViewportSize);
                                // Screen coordinates are converted into the parent's space because
                                // the overlay's X and Y are set from this point.
                                position = Parent.GlobalToLocal(position);
                                // Clamps to at least 4 on each axis, e.g. (-10, 300) becomes (4,
                                // 300); the clamp is applied before the height is subtracted
                                // below.
                                position = new Vector2(Math.Max(4f, position.X), Math.Max(4f, position.Y));

                                mc_buildingEdition.X = position.X;
                                // Subtracting the height puts the overlay's bottom edge at the
                                // anchor point, so it appears above the building.
                                mc_buildingEdition.Y = position.Y - mc_buildingEdition.Height;
                                // Attached to the overlay layer, not the HUD, which is why
                                // EditModeStarted removes it from Root.LayerOverlays.
                                Root.LayerOverlays.AddChild(mc_buildingEdition);
                        }
                }

                public void EditModeStarted(bool success)
                {
                        // The overlay is removed whether or not edit mode started, and the field
                        // is cleared so the next hold can create a new one.
                        if (mc_buildingEdition != null)
                        {
                                Root.LayerOverlays.RemoveChild(mc_buildingEdition);
                                mc_buildingEdition.Dispose();
                                mc_buildingEdition = null;
                        }

                        if (success)
                        {
                                // Menus above the HUD are closed first, except when
                                // GroundPaintingMenu is on top, where the edit menu is pushed over
                                // it.
                                if (!(MenuStack.Top is HUD) && !(MenuStack.Top is GroundPaintingMenu))
                                {
                                        MenuStack.PopAllAbove(typeof(HUD));
                                }
                                MenuStack.Push(typeof(EditBuildingMenu));
                        }
                }

                public void ShowCheatDetected(string desc)
                {
                        // Single OK button popup; the description is shown as passed, not looked
                        // up as a localisation key, and the back button can close it.
                        GenericPopupData popupData = new GenericPopupData();
                        popupData.buttons.Add(new GenericPopupData.ButtonData
                        {
                                name = LocStringExtensions.LocString("OK", false),
                                img = "Menus/assets/png/" + common.btn_generique_red
                        });

                        PopupData data = new PopupData(typeof(GenericPopup), popupData);
                        data.closeOnBackButton = true;
                        data.layer = Root.LayerPopUps;
                        data.desc = desc;
                        data.IsOverlay = false;
                        data.IsDescLocalised = false;
                        Root.PopupManager.ShowPopup(data);
                }

                public void RequireResetGame(string desc)
                {
                        // Unlike the cheat popup, this one cannot be closed with the back button,
                        // is shown as an overlay on the account-linking layer, and treats desc as
                        // already localised.
                        PopupData data = new PopupData(typeof(RequireRestartMenu), null);
                        data.closeOnBackButton = false;
                        data.layer = Root.LayerAccountLinking;
                        data.desc = desc;
                        data.IsOverlay = true;
                        data.IsDescLocalised = true;
                        Root.PopupManager.ShowPopup(data);
                }

                public void ShowShortKeysHint()
                {
                        // Each call builds a new container and stores it in
                        // _shortKeysHintContainer; HideShortKeysHint removes only the container
                        // held in that field.
                        Rectangle viewport = Parent.GlobalToLocal(Stage.GlobalViewport);

                        _shortKeysHintContainer = new ContainerControl();
                        // Width comes from the viewport in parent-local space, height is fixed at
                        // 200, and the anchors pin it to the bottom and stretch it horizontally.
                        _shortKeysHintContainer.AnchorBounds = new Rectangle(0f, 0f, viewport.Width, 200f);
                        _shortKeysHintContainer.VAnchor = VerticalAnchor.Bottom;
                        _shortKeysHintContainer.HAnchor = HorizontalAnchor.Stretch;
                        AddChild(_shortKeysHintContainer);

                        NineSliceSprite background = new NineSliceSprite("Menus/assets/png/" + common.panel_bg, 900f, 70f, 0f, 0f, 0f, 0f);
                        // Tinted and made 70% opaque so the world stays partly visible behind the
                        // hint.
                        Colorize.Tint(background, 0u, 100);
                        background.Alpha = 0.7f;
                        background.VAnchor = VerticalAnchor.Top;
                        background.HAnchor = HorizontalAnchor.Center;
                        background.AnchorReference = AnchorReference.Parent;
                        _shortKeysHintContainer.AddChild(background);

                        TextBase hintText = new TextBase();
                        hintText.Name = "_labelHintText";
                        hintText.FontSize = 40;
                        hintText.Width = background.Width;
                        hintText.FontName = "rift_medium";
                        hintText.TextColor = 0xFFFFFFu;
                        hintText.Align = TextFormatAlign.Center;
                        hintText.VAlign = TextFormatVAlign.Middle;
                        // Centres the text in the background: X = bgX + bgW/2 - textW/2, and since
                        // the text width was set to the background width, X ends up equal to bgX.
                        hintText.X = background.X + background.Width * 0.5f - hintText.Width * 0.5f;
                        hintText.Y = background.Y + background.Height * 0.5f - hintText.Height * 0.5f;
                        hintText.Text = LocStringExtensions.LocString("event.UWP_SHORT_KEYS_HINT_TEXT", false);
                        _shortKeysHintContainer.AddChild(hintText);
                }

                private void HideShortKeysHint()
                {
                        // Only detaches the container from the HUD; the field is cleared so a
                        // later ShowShortKeysHint starts fresh.
                        RemoveChild(_shortKeysHintContainer);
                        _shortKeysHintContainer = null;
                }

                private void DisplayConflictSolution(SocialComponent.ConflictEventData conflictEvent)
                {
                        // The conflict data is passed as the menu's argument.
                        MenuStack.Push(typeof(SnsConflictMenu), conflictEvent);
                }

                protected override void OnPop(object sender, EventArgs e)
                {
                        // With a Root the bubbles are only detached from the background layer;
                        // without one they are destroyed instead.
                        for (int i = 0; i < _bubbles.Count; i++)
                        {
                                if (Root != null)
                                {
                                        Root.LayerBackground.RemoveChild(_bubbles[i]);
                                }
                                else
                                {
                                        _bubbles[i].Destroy();
                                }
                        }
                        // The list is emptied before base.OnPop so no stale bubble references
                        // remain once the HUD leaves the stack.
                        _bubbles.Clear();
                        _offerCaroussel?.Clear();
                        base.OnPop(sender, e);
                }

                public void ShowLoginBonus()
                {
                        // Does nothing if a LoginBonusMenu is already in the stack, so repeated
                        // calls never open a second one.
                        if (Root?.MenuStack.GetMenuByType(typeof(LoginBonusMenu)) == null)
                        {
                                // Pushed straight away only when the HUD is on top; otherwise the
                                // type goes into _synchMenuQueue with a null argument. With a null
                                // Root the check above passes and this test fails, so the request
                                // is queued.
                                if (Root?.MenuStack.Top is HUD)
                                {
                                        Root?.MenuStack.Push(typeof(LoginBonusMenu));
                                }
                                else
                                {
                                        _synchMenuQueue.Enqueue(new Tuple<Type, object>(typeof(LoginBonusMenu), null));
                                }
                        }
                }
        }
}
