/*
 * Shows one clan's details in a panel of the given size: a clan header, a scrolling two-column
 * grid of its members, a bottom gradient and a close button. SetContent stores the owning menu and
 * the clan, sorts the members, and sets the list's item count; the list then calls OnMemberData to
 * fill each cell by index. Tapping a member opens a contextual menu of actions. That menu is
 * attached to the caller's anchor container and, while a member is selected, follows that member
 * on every Advance. A touch ending elsewhere, a list drag, the close button or leaving the stage
 * hides the menu.
 */
using System;

using Ixtarex.Engine;
using EngineDisplay = Ixtarex.Engine.UI.Flash.Display;
using EngineEvents = Ixtarex.Engine.UI.Flash.Events;
using EngineGeom = Ixtarex.Engine.UI.Flash.Geom;
using EngineControls = Ixtarex.Engine.UI.Controls;
using EngineSprites = Ixtarex.Engine.UI.Sprites;
using EngineLayout = Ixtarex.Engine.UI.Layout;
using EngineText = Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;

using UserInterface.Controls;
using UserInterface.Widgets;
using UserInterface.Utilities;
using Game.Social;
using Game.Utils;
using Game.Utils.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace UserInterface.Menus.Social
{
    internal class ClanDetailedView : EngineControls.Control
    {
        private const int _columns = 2;
        private const float _buttonWidth = 355.0f;
        private const float _buttonHeight = 80.0f;
        /// <summary>
        /// Insets of the header and member list from the panel edges; _vMargins also sizes and
        /// places the close button and lifts the contextual menu above the touch point.
        /// </summary>
        private const float _hMargins = 25.0f;
        private const float _vMargins = 25.0f;
        /// <summary>
        /// Gap between grid cells in both directions, including the single gap between the two
        /// columns.
        /// </summary>
        private const float _membersSpacing = 30.0f;
        /// <summary>
        /// Contextual menu sizing: the menu is 405 + 2 × 20 = 445 wide, with 20 between stacked
        /// buttons.
        /// </summary>
        private const float _menuMargins = 20.0f;
        private const float _menuButtonSpacing = 20.0f;
        private const float _menuButtonWidth = 405.0f;
        private const float _menuButtonHeight = 80.0f;

        public FancyButton CloseButton { get; private set; }
        /// <summary>
        /// Both stay null until SetContent receives a clan; OnMemberData does nothing while either
        /// is null.
        /// </summary>
        private GameSocialComponent.ClanInfo _clan = null;
        private List<GameSocialComponent.ClanMemberInfo> _members = null;
        /// <summary>
        /// Supplies join/leave actions and the Social permission checks used when building the
        /// contextual menu.
        /// </summary>
        private ClansMenu _menu = null;
        private ClanView _clanView = null;
        private EngineControls.ScrollingList _membersView = null;
        /// <summary>
        /// Container supplied by the caller; the contextual menu is added there rather than to this
        /// view.
        /// </summary>
        private EngineControls.ContainerControl _contextualMenuAnchor = null;
        /// <summary>
        /// One reused container: refilled on every ShowContextualMenu and detached from the anchor
        /// by HideContextualMenu.
        /// </summary>
        private EngineControls.ContainerControl _contextualMenu = null;
        /// <summary>
        /// Non-null only while a contextual menu is shown; Advance uses it to decide whether to
        /// reposition the menu.
        /// </summary>
        private ClanMemberView _selectedMember = null;

        public delegate void MemberActionHandler(PlayerInfo member);
        public event MemberActionHandler VisitMember = null;

        public ClanDetailedView(float width, float height, EngineControls.ContainerControl contextualMenuAnchor)
        {
            _contextualMenuAnchor = contextualMenuAnchor;

            AnchorBounds = new EngineGeom.Rectangle(0.0f, 0.0f, width, height);

            var panelBg = new EngineSprites.NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.common.panel_bg, width, height, 5.0f, 5.0f, 5.0f, 5.0f);
            panelBg.Tint(0x04161D, 100);
            AddChild(panelBg);

            // Header spans the panel width minus both side margins and is 200 high.
            _clanView = new ClanView(width - 2 * _hMargins, 200.0f);
            _clanView.X = _hMargins;
            _clanView.Y = _vMargins;
            AddChild(_clanView);

            // Static, so it applies to every member cell, and it must be set before the grid reads
            // it. Example: width 800 gives (800 − 50 − 30) / 2 = 360, and two cells plus one 30
            // gap fill the 750 inner width.
            ClanMemberView.width = (width - 2 * _hMargins - _membersSpacing) / 2.0f;
            var layout = new EngineLayout.GridLayout
            {
                Orientation = EngineLayout.GridLayout.GridLayoutOrientation.Horizontal,
                CellWidth = ClanMemberView.width,
                CellHeight = ClanMemberView.height,
                VSpacing = _membersSpacing,
                HSpacing = _membersSpacing,
                HAnchor = EngineLayout.HorizontalAnchor.Left,
                VAnchor = EngineLayout.VerticalAnchor.Top,
            };
            // Visible scroll height is the panel height minus the header, two margins and 50.
            // Example: 1000 high with a 200 header gives 1000 − 200 − 50 − 50 = 700.
            var innerBounds = new EngineGeom.Rectangle(0.0f, 0.0f, width - 2 * _hMargins, height - _clanView.AnchorBounds.Height - 2 * _vMargins - 50.0f);
            // Extends one cell height above and below the visible area, starting at minus one cell
            // height.
            var outerBounds = new EngineGeom.Rectangle(0.0f, -ClanMemberView.height, width, innerBounds.Height + ClanMemberView.height * 2.0f);
            var mask = new EngineSprites.RectangleSprite(new EngineGeom.Rectangle(0.0f, 0.0f, width, height), Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1.0f, -1.0f, -1.0f);
            // The mask takes no input, so touches reach the member cells beneath it.
            mask.MouseChildren = mask.MouseEnabled = false;
            _membersView = new EngineControls.ScrollingList(typeof(ClanMemberView))
            {
                Layout = layout,
                InnerBounds = innerBounds,
                OuterBounds = outerBounds,
                Mask = mask,
            };
            _membersView.X = _hMargins;
            // The list starts one vertical margin below the header.
            _membersView.Y = _clanView.Y + _clanView.AnchorBounds.Height + _vMargins;
            _membersView.AddChild(mask);
            _membersView.ItemData += OnMemberData;
            _membersView.TouchMove += OnMemberTouchMove;
            _membersView.TouchTap += OnMemberTouchTap;
            AddChild(_membersView);

            // Gradient is 100 high and starts 98 above the bottom edge, so it overlaps the list's
            // lower end; input is disabled so touches pass through to the cells.
            var bottomBg = new BitmapBase(UserInterface.Assets.common.bottom_gradient, false, 50.0f, 50.0f);
            bottomBg.Tint(0x04161D, 100);
            bottomBg.Alpha = 0.7f;
            bottomBg.Width = width;
            bottomBg.Height = 100f;
            bottomBg.Y = height - 98.0f;
            bottomBg.MouseChildren = bottomBg.MouseEnabled = false;
            AddChild(bottomBg);

            _contextualMenu = new EngineControls.ContainerControl();

            // 50 × 50 button (twice _vMargins), placed 50 in from the top-right corner: X = width
            // − button width − 50.
            CloseButton = MenuUtils.CreateBitmapButton(_vMargins * 2, _vMargins * 2, "Menus/assets/png/" + UserInterface.Assets.common.btn_close, null, null, 50.0f, 0.0f);
            CloseButton.X = width - CloseButton.AnchorBounds.Width - _vMargins * 2;
            CloseButton.Y = _vMargins * 2;
            // A click on the close button also hides any open contextual menu.
            CloseButton.onClick += HideContextualMenu;
            AddChild(CloseButton);

            // The stage-level touch handler is added on entering the stage and removed again on
            // leaving it.
            AddedToStage += OnAdded;
            RemovedFromStage += OnRemoved;
        }

        private void OnAdded(object sender, EventArgs e)
        {
            Stage.CaptureTouchEnd += OnCaptureTouchEnd;
        }

        private void OnRemoved(object sender, EventArgs e)
        {
            Stage.CaptureTouchEnd -= OnCaptureTouchEnd;

            // Leaving the stage also detaches any menu left in the anchor.
            HideContextualMenu();
        }

        /// <summary>
        /// A null clan empties the list; the header is not updated in that case.
        /// </summary>
        public void SetContent(ClansMenu menu, GameSocialComponent.ClanInfo clan)
        {
            _menu = menu;
            _clan = clan;

            if (clan != null)
            {
                // Sorted by rank level ascending, with ties broken by earlier joinDate. List item
                // indexes map into this sorted copy.
                _members = _clan.Members.OrderBy(m => m.Data.Rank.Level).ThenBy(m => m.Data.joinDate).ToList();
                _membersView.ItemCount = _members.Count;

                // The header's join/leave callbacks forward to the owning menu.
                _clanView.SetContent(clan, JoinClan, LeaveClan, null);
            }
            else
            {
                _members = null;
                _membersView.ItemCount = 0;
            }
        }

        private void OnCaptureTouchEnd(object sender, EngineDisplay.TouchEventArgs touchEvent)
        {
            // Hides the menu unless the touch ended on a filled member cell or on any FancyButton.
            // Ending on a contextual menu button therefore leaves the menu open for that button's
            // own click handler.
            if ((!(touchEvent.Target is ClanMemberView) || (touchEvent.Target as ClanMemberView).Member == null) &&
                !(touchEvent.Target is FancyButton))
            {
                HideContextualMenu();
            }
        }

        private void OnMemberTouchTap(object sender, EngineDisplay.TouchEventArgs touchEvent)
        {
            var memberView = touchEvent.Target as ClanMemberView;
            // Empty cells (null Member) open nothing.
            if (memberView != null && memberView.Member != null)
            {
                ShowContextualMenu(memberView, touchEvent.StagePos);
            }
        }

        private void OnMemberTouchMove(object sender, EngineDisplay.TouchEventArgs touchEvent)
        {
            // Dragging the list closes any open menu.
            HideContextualMenu();
        }

        private void JoinClan(GameSocialComponent.ClanInfo clan, FancyButton retryAction)
        {
            // Before SetContent supplies a menu, this does nothing.
            _menu?.JoinClan(clan, retryAction);
        }

        private void LeaveClan(GameSocialComponent.ClanInfo clan, FancyButton retryAction)
        {
            _menu?.LeaveClan(clan, retryAction);
        }

        private void OnMemberData(object sender, EngineControls.ListViewItemEventArgs e)
        {
            if (_clan == null || _members == null) return;

            var member = default(GameSocialComponent.ClanMemberInfo);
            // An index outside the sorted list leaves the cell untouched.
            if (_members.TryGet(e.ItemIndex, out member))
            {
                (e.DisplayItem as ClanMemberView).SetContent(member);
            }
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);

            // Keeps this view advanced every frame. ScrollItemIntoView may move the list when a
            // menu opens, so the open menu is re-aligned with its member here.
            NeedsAdvance = true;

            if (_selectedMember != null)
            {
                UpdateContextualMenuPos();
            }
        }

        public void HideContextualMenu()
        {
            // Clearing the selection stops Advance from repositioning, and the shared container is
            // detached from the anchor.
            _selectedMember = null;
            _contextualMenuAnchor.RemoveChild(_contextualMenu);
            NeedsAdvance = false;
        }

        private void ShowContextualMenu(ClanMemberView memberView, Vector2 stagePos)
        {
            // The player's own entry gets no menu.
            if (memberView.Member.Player.isMe) return;

            // Closes any previous menu first, because the container is reused.
            HideContextualMenu();

            _selectedMember = memberView;

            // Scrolls before any positions are computed, so the member's bounds are current.
            ScrollItemIntoView(memberView);

            // Converts the touch point from stage-local to member-local coordinates; the arrow
            // starts at the touch point.
            var globalPos = Stage.LocalToGlobal(stagePos);
            var localPos = memberView.GlobalToLocal(globalPos);

            var arrow = new BitmapBase(UserInterface.Assets.friends.contextual_menu_arrow, false, 50.0f, 50.0f);
            arrow.X = localPos.X;
            arrow.Y = localPos.Y;

            var menu = new ContextualMenu(_menuButtonWidth + 2 * _menuMargins, _menuButtonSpacing, _menuMargins, "Menus/assets/png/" + UserInterface.Assets.friends.contextual_menu);

            // Visit is always the first entry; management entries follow only for the player's own
            // clan.
            menu.AddItem(CreateContextualButton(_menuButtonWidth, _menuButtonHeight, "menu.VISIT_FRIEND".LocString(), "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_blue, "Menus/assets/png/" + UserInterface.Assets.friends.icon_visit, () => _VisitMember(memberView.Member)));

            // Entries are added in a fixed order: leader, promote, demote, kick, each gated by a
            // Social check on the member's FedId.
            if (_clan != null && _clan.Id == _menu.Social.PlayerClan?.Id)
            {
                if (_menu.Social.CanAbdicateFromClan(memberView.Member.FedId))
                {
                    // The last argument makes the text colour black for the green buttons; the
                    // other buttons keep the default 0xEBFFFF.
                    menu.AddItem(CreateContextualButton(_menuButtonWidth, _menuButtonHeight, "menu.MAKE_CLAN_LEADER".LocString(), "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_green, "Menus/assets/png/" + UserInterface.Assets.friends.icon_crew, () => _SwitchLeader(memberView.Member), 0x00000000));
                }
                if (_menu.Social.CanPromoteClanMember(memberView.Member.FedId))
                {
                    menu.AddItem(CreateContextualButton(_menuButtonWidth, _menuButtonHeight, "menu.PROMOTE_CLAN_MEMBER".LocString(), "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_green, "Menus/assets/png/" + UserInterface.Assets.friends.icon_crew, () => _PromoteMember(memberView.Member), 0x00000000));
                }
                if (_menu.Social.CanDemoteClanMember(memberView.Member.FedId))
                {
                    menu.AddItem(CreateContextualButton(_menuButtonWidth, _menuButtonHeight, "menu.DEMOTE_CLAN_MEMBER".LocString(), "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_red, "Menus/assets/png/" + UserInterface.Assets.friends.icon_crew, () => _DemoteMember(memberView.Member)));
                }
                if (_menu.Social.CanKickClanMember(memberView.Member.FedId))
                {
                    menu.AddItem(CreateContextualButton(_menuButtonWidth, _menuButtonHeight, "menu.KICK_FROM_CLAN".LocString(), "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_red, "Menus/assets/png/" + UserInterface.Assets.friends.icon_cancel_invit, () => _KickMember(memberView.Member)));
                }
            }

            _contextualMenu.AnchorBounds = new EngineGeom.Rectangle(0.0f, 0.0f, menu.AnchorBounds.Width, menu.AnchorBounds.Height);
            // Removes the previous menu and arrow before the new ones are added.
            _contextualMenu.RemoveAllChildren();
            _contextualMenu.AddChild(menu);
            _contextualMenu.AddChild(arrow);

            // Make sure the contextual menu fits on the safe screen area.
            var viewport = LocalViewport;

            // Shifts the point left if the menu plus arrow, overlapping by 5, would pass the right
            // edge. Example: right 1920, menu 445, arrow 50, X 1600 gives 2090 > 1920, so X
            // becomes 1920 − 445 − 50 + 5 = 1430.
            if (stagePos.X + menu.AnchorBounds.Width + arrow.Width - 5.0f > viewport.Right)
            {
                stagePos.X = viewport.Right - menu.AnchorBounds.Width - arrow.Width + 5.0f;
            }
            // The menu is drawn _vMargins above the point, so its bottom is at Y + height − 25; Y
            // is raised to keep that inside the viewport.
            if (stagePos.Y + menu.AnchorBounds.Height - _vMargins > viewport.Bottom)
            {
                stagePos.Y = viewport.Bottom - menu.AnchorBounds.Height + _vMargins;
            }

            // The clamped point is converted to member-local coordinates again. The arrow keeps
            // its unclamped Y, while the menu uses the clamped one.
            var g = Stage.LocalToGlobal(stagePos);
            var l = memberView.GlobalToLocal(g);
            arrow.X = l.X;
            // The menu sits right of the arrow, overlapping it by 5.
            menu.X = l.X + arrow.Width - 5.0f;
            menu.Y = l.Y - _vMargins;

            // The container is placed at the member's top-left in anchor coordinates, so the
            // member-local child positions line up with the member.
            UpdateContextualMenuPos();

            _contextualMenuAnchor.AddChild(_contextualMenu);
            NeedsAdvance = true;
        }

        private void UpdateContextualMenuPos()
        {
            // Bounds are measured in the anchor's coordinate space, which is where the container
            // lives.
            var memberBounds = _selectedMember.GetAlignmentBounds(_contextualMenuAnchor);
            _contextualMenu.X = memberBounds.Left;
            _contextualMenu.Y = memberBounds.Top;
        }

        private void ScrollItemIntoView(ClanMemberView friendView)
        {
            // Compares the item's bounds with the list's visible area. Example: item bottom 760
            // against inner bottom 700 gives Position −= 60. A fully visible item changes nothing.
            var itemBounds = friendView.GetAlignmentBounds(_membersView);

            var dBottom = itemBounds.Bottom - _membersView.InnerBounds.Bottom;
            if (dBottom > 0.0f)
            {
                _membersView.Position -= dBottom;
            }
            else
            {
                var dTop = _membersView.InnerBounds.Top - itemBounds.Top;
                if (dTop > 0.0f)
                {
                    _membersView.Position += dTop;
                }
            }
        }

        /// <summary>
        /// Returns the button itself, whose click runs the given action; fg defaults to 0xEBFFFF.
        /// </summary>
        private FancyButton CreateContextualButton(float width, float height, string text, string bg, string icon, FancyButton.OnClick action, uint fg = 0xEBFFFF)
        {
            var menuItem = new EngineControls.ContainerControl();
            menuItem.AnchorBounds = new EngineGeom.Rectangle(0.0f, 0.0f, width, height);

            var btn = MenuUtils.CreateNineSliceButton(width, height, bg, text, 40, fg, EngineText.TextFormatAlign.LEFT, icon, 0.0f, 0.0f, 20, false, true);
            menuItem.AddChild(btn);
            btn.onClick += action;

            return btn;
        }

        private void _VisitMember(GameSocialComponent.ClanMemberInfo member)
        {
            // Hides the menu first, then raises VisitMember with the member's player info; with no
            // subscriber, nothing else happens.
            HideContextualMenu();
            VisitMember?.Invoke(member.Player.info);
        }

        private void _SwitchLeader(GameSocialComponent.ClanMemberInfo member)
        {
            HideContextualMenu();
        }

        private void _PromoteMember(GameSocialComponent.ClanMemberInfo member)
        {
            HideContextualMenu();
        }

        private void _DemoteMember(GameSocialComponent.ClanMemberInfo member)
        {
            HideContextualMenu();
        }

        private void _KickMember(GameSocialComponent.ClanMemberInfo member)
        {
            HideContextualMenu();
        }
    }
}
