/*
 * Builds one shop row from a ShopItemReport: an info panel on the left with name, description,
 * cost and currency icon, an owned/max counter and a lock icon, plus a square icon area of side
 * _height at the right edge. SetContent fills the fields and restyles them for the item's state.
 * Touches let the player drag a building out of the row. A touch on the icon square of a CanBuy or
 * Storage item enlarges the icon and arms a grab. Once the stage reports a move past a distance
 * threshold in a roughly rightward direction, the grab callback fires. The touch handlers read
 * data, so SetContent must run before the row can be touched.
 */
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using System;
using System.Linq;
using UserInterface.Components;
using UserInterface.Components.Info;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.Shop
{
/// <summary>
/// Serves as a tooltip source through TooltipData, which SetContent sets to a BuildingToolTipData
/// for the shown building.
/// </summary>
internal class ShopItemDetailed : Control, IToolTippable
{
    private Textfield _buildingName;
    private Textfield _description;
    private TextASlashB _amountInTycoon;
    private Textfield _amountInInventory;
    private Textfield _cost;
    private ImageLoaderBase _icon;
    private ImageLoaderBase _desaturatedIcon;
    private DisplayObject _iconBg;
    private DisplayObject _lockedIcon;
    private BitmapBase _coin;
    private Notification _notif;
    /// <summary>
    /// True from a qualifying touch begin until the drag passes the distance threshold or the touch
    /// ends, so one touch fires the grab callback at most once.
    /// </summary>
    private bool _grabbed;
    /// <summary>
    /// Stored in stage coordinates, because the move events come from the stage and are compared in
    /// that space.
    /// </summary>
    private Vector2 _startTouch;
    private Action<BuildingIcon, Vector2> _onGrab;
    /// <summary>
    /// Local-space square over the icon area; with width 800 it spans x 560 to 800 and y 0 to 240.
    /// </summary>
    private Rectangle _hitRect;

    /// <summary>
    /// Minimum drag length, in stage units, before a grab is decided.
    /// </summary>
    private const float _minDistanceForGrab = 10f;
    /// <summary>
    /// Upper bound on the value MenuUtils.AngleBetweenVectors returns for the drag against the
    /// positive x axis.
    /// </summary>
    private const float _maxAngleForGrab = 70f;
    private const float _headerHeight = 57f;
    private const float _footerHeight = 57f;
    private const float _coinSize = 35f;

    /// <summary>
    /// The constructor reads this static value, so it must be set before any row is created;
    /// changing it later does not resize rows that already exist.
    /// </summary>
    public static float width { get; set; }
    public static float height => _height;

    /// <summary>
    /// Row height, and also the side of the square icon area.
    /// </summary>
    private const float _height = 240f;

    private const float _hMargins = 25f;
    private const float _vMargins = 20f;
    private const float _iconMargins = 20f;

    public ShopUtils.ShopItemReport data { get; private set; }
    public IToolTipData TooltipData { get; private set; }
    [FastAccess]
    public PlayerProfileComponent PlayerProfile => Game.GameDll.World.GetPlayerProfile();

    public ShopItemDetailed()
    {
        AnchorBounds = new Rectangle(0f, 0f, width, _height);
        // Child displays do not take touches, so TouchBegin arrives at this control with a
        // LocalPos that can be tested against _hitRect.
        MouseChildren = false;

        _hitRect = new Rectangle(width - _height, 0f, _height, _height);

        CreateIcon();
        CreateInfo();

        AddedToStage += OnAdded;
        RemovedFromStage += OnRemoved;
    }

    private void CreateInfo()
    {
        ContainerControl container = new ContainerControl();
        // The info panel fills the width left of the icon square, e.g. 800 - 240 = 560.
        container.AnchorBounds = new Rectangle(0f, 0f, width - _height, _height);
        AddChild(container);

        BitmapBase bg = new BitmapBase(Assets.shop.bg_building_title);
        bg.Width = container.AnchorBounds.Width;
        bg.Height = container.AnchorBounds.Height;
        container.AddChild(bg);

        // T I T L E
        _buildingName = new Textfield();
        _buildingName.X = _hMargins;
        _buildingName.Y = _vMargins;
        // Subtracting 50 leaves _hMargins on both sides.
        _buildingName.Width = container.AnchorBounds.Width - 50f;
        _buildingName.Height = _headerHeight;

        // -> style
        _buildingName.FontSize = 45;
        _buildingName.FontName = Constants.RAJDHANI_SEMIBOLD;
        _buildingName.TextColor = Style.Color.white;
        _buildingName.AntiSpillType = AntiSpillType.None;
        _buildingName.Align = TextFormatAlign.Left;
        _buildingName.VAlign = TextFormatVAlign.Middle;

        container.AddChild(_buildingName);

        // D E S C R I P T I O N
        _description = new Textfield();
        _description.X = _buildingName.X;
        _description.Y = _buildingName.Y + _buildingName.Height;
        _description.Width = container.AnchorBounds.Width - 50f;
        // Fills the gap between header and footer: 240 - 57 - 57 - 40 = 86.
        _description.Height = _height - _headerHeight - _footerHeight - _vMargins*2;

        // -> style
        _description.FontSize = 32;
        _description.FontName = Constants.RAJDHANI_SEMIBOLD;
        _description.TextColor = Style.Color.lightGrey;
        _description.AntiSpillType = AntiSpillType.None;
        _description.Align = TextFormatAlign.Left;
        _description.VAlign = TextFormatVAlign.Middle;
        _description.Multiline = true;

        container.AddChild(_description);

        // C O S T
        _cost = new Textfield();
        _cost.X = _hMargins;
        // Bottom row of the panel: 240 - 57 - 20 = 163.
        _cost.Y = container.AnchorBounds.Height - _footerHeight - _vMargins;
        // Leaves room on the right for the coin, e.g. 560 - 57 - 50 - 5 = 448.
        _cost.Width = (container.AnchorBounds.Width - _footerHeight - 50) - 5f;
        _cost.Height = _footerHeight;

        // -> style
        _cost.FontSize = 40;
        _cost.FontName = Constants.RAJDHANI_SEMIBOLD;
        _cost.TextColor = Style.Color.orange;
        _cost.AntiSpillType = AntiSpillType.None;
        _cost.Align = TextFormatAlign.Left;
        _cost.VAlign = TextFormatVAlign.Bottom;

        container.AddChild(_cost);

        _coin = new BitmapBase(Assets.currencies.icon_coin);
        _coin.Width = _coinSize;
        _coin.Height = _coinSize;
        _coin.X = _cost.X + _cost.Width;
        // Centres the coin in the footer and then shifts it down 8: 163 + (57 - 35) / 2 + 8 = 182.
        // SetContent moves X later so the coin sits just after the text.
        _coin.Y = _cost.Y + (_cost.Height - _coinSize) / 2f + 8f;
        container.AddChild(_coin);

        // I N V E N T O R Y
        _amountInTycoon = new TextASlashB(width - _height - _hMargins, _footerHeight, _vMargins, Constants.RAJDHANI_SEMIBOLD, 40);
        // Shares the footer row with the cost text.
        _amountInTycoon.Y = _height - _footerHeight - _vMargins;
        container.AddChild(_amountInTycoon);

        // A M O U N T  I N  S T O R A G E
        _amountInInventory = new Textfield();
        // Takes its row and size from the owned/max counter and is right aligned within them.
        _amountInInventory.Y = _amountInTycoon.Y;
        _amountInInventory.Width = _amountInTycoon.AnchorBounds.Width;
        _amountInInventory.Height = _amountInTycoon.AnchorBounds.Height;

        // -> style
        _amountInInventory.FontSize = 40;
        _amountInInventory.FontName = Constants.RAJDHANI_SEMIBOLD;
        _amountInInventory.TextColor = Style.Color.orange;
        _amountInInventory.AntiSpillType = AntiSpillType.None;
        _amountInInventory.Align = TextFormatAlign.Right;
        _amountInInventory.VAlign = TextFormatVAlign.Bottom;
        _amountInInventory.Multiline = false;

        container.AddChild(_amountInInventory);

        // L O C K E D  I C O N
        _lockedIcon = new BitmapBase(Assets.common.icon_lock);
        _lockedIcon.Width = 57f;
        _lockedIcon.Height = 57f;
        // Right-aligned in the footer row, e.g. 800 - 240 - 57 - 25 = 478.
        _lockedIcon.X = width - _height - 57f - _hMargins;
        _lockedIcon.Y = _amountInTycoon.Y;
        
        Colorize.Tint(_lockedIcon, Style.Color.midGrey);

        container.AddChild(_lockedIcon);
    }

    private void CreateIcon()
    {
        // G R A D I E N T 
        _iconBg = new BitmapBase(Assets.shop.gradient_items);
        _iconBg.Width = _height;
        _iconBg.Height = _height - 2; // remove artifacts
        _iconBg.X = width - _height;
        _iconBg.Y = 1f;
        AddChild(_iconBg);

        // I C O N
        ContainerControl container = new ContainerControl();
        // A 200 by 200 square inset by _iconMargins within the 240 icon area.
        container.AnchorBounds = new Rectangle(0f, 0f, _height - _iconMargins * 2, _height - _iconMargins * 2);
        container.X = width - _height + _iconMargins;
        container.Y = _iconMargins;
        AddChild(container);

        // Added after the icon container, so it is drawn above the icon at the top left corner of
        // the icon area.
        _notif = new Notification(60);
        _notif.X = _iconBg.X;
        _notif.Y = _iconBg.Y;
        AddChild(_notif);

        _icon = new ImageLoaderBase(container.AnchorBounds.Width, container.AnchorBounds.Height);
        // Centres the pivot so the 1.2 scale applied on touch grows the icon around its middle.
        _icon.Pivot = new Vector2(container.AnchorBounds.Width/2f, container.AnchorBounds.Height/2f);
        container.AddChild(_icon);

        // Overlays a desaturated copy on the normal icon. SetContent shows it only for
        // level-locked items.
        _desaturatedIcon = new ImageLoaderBase(container.AnchorBounds.Width, container.AnchorBounds.Height);
        Colorize.Desaturate(_desaturatedIcon);
        container.AddChild(_desaturatedIcon);
    }

    private void OnAdded(object sender, EventArgs e)
    {
        TouchBegin += OnTouchBegin;
        // Move and end are captured on the stage so a drag keeps being tracked after the finger
        // leaves the row; OnRemoved detaches them so the stage stops calling into a row that is no
        // longer shown.
        Stage.CaptureTouchMove += OnTouchMove;
        Stage.CaptureTouchEnd += OnTouchEnd;
    }

    private void OnRemoved(object sender, EventArgs e)
    {
        TouchBegin -= OnTouchBegin;
        Stage.CaptureTouchMove -= OnTouchMove;
        Stage.CaptureTouchEnd -= OnTouchEnd;
    }

    private void OnTouchBegin(object sender, TouchEventArgs touchEvent)
    {
        if (!touchEvent.PrimaryTouch) return;

        // Only buyable or stored items can be grabbed, and only by touching the icon square.
        if ((data.state == ShopUtils.ShopItemReport.State.CanBuy
            || data.state == ShopUtils.ShopItemReport.State.Storage)
            && _hitRect.ContainsPoint(touchEvent.LocalPos))
        {
            _icon.ScaleX = 1.2f;
            _icon.ScaleY = 1.2f;

            _startTouch = touchEvent.StagePos;
            _grabbed = true;
        }
    }

    private void OnTouchMove(object sender, TouchEventArgs touchEvent)
    {
        if (!touchEvent.PrimaryTouch || !_grabbed) return;

        // For example a move of (8, 6) from the start has length 10 and reaches the threshold.
        var dif = touchEvent.StagePos - _startTouch;

        if (dif.Length >= _minDistanceForGrab)
        {
            _icon.ScaleX = 1f;
            _icon.ScaleY = 1f;

            // Only a drag whose direction lies within _maxAngleForGrab of the positive x axis
            // starts a grab; in every other direction the grab is simply released.
            if (MenuUtils.AngleBetweenVectors(new Vector2(1f, 0f), dif) <= _maxAngleForGrab)
            {
                // Passes the live icon together with the report, and the point where the touch
                // began rather than the current one.
                _onGrab?.Invoke(new BuildingIcon(_icon, data), _startTouch);
            }

            _grabbed = false;
        }
    }

    private void OnTouchEnd(object sender, TouchEventArgs touchEvent)
    {
        if (!touchEvent.PrimaryTouch) return;

        // Undoes the touch-begin enlargement for any primary touch end, whether or not a grab
        // happened.
        _icon.ScaleX = 1f;
        _icon.ScaleY = 1f;
        _grabbed = false;
    }

    /// <summary>
    /// Fields common to all states are reset first, and then the switch sets colours, texts and
    /// visibility for the item's state. A row can be reused by calling this again.
    /// </summary>
    public void SetContent(ShopUtils.ShopItemReport data, Action<BuildingIcon, Vector2> onGrab)
    {
        this.data = data;
        TooltipData = new BuildingToolTipData(data.building);
        TooltipData.ShowDesc = true;
        TooltipData.ShowFind = false;

        _onGrab = onGrab;

        _buildingName.Text = data.building.Name;
        _description.Text = data.building.Desc;
        _icon.FullImagePath = data.building.ShopImagePath;
        _desaturatedIcon.FullImagePath = data.building.ShopImagePath;
        
        // Values are set even though the counter stays hidden unless the CanBuy branch shows it.
        _amountInTycoon.SetValues(data.amountOwned.ToString(), data.maxAmount.ToString());

        _amountInTycoon.Visible = false;
        _amountInInventory.Visible = false;

        // The badge is shown when the profile still lists this building ID among the never-seen
        // buildings.
        _notif.SetValue(PlayerProfile.NeverSeenBuildings_v2.Contains(data.building.ID));

        _desaturatedIcon.Visible = false;

        switch (data.state)
        {
            case ShopUtils.ShopItemReport.State.LevelLocked:
                _desaturatedIcon.Visible = true;
                _iconBg.Alpha = 1f;
                _icon.Bitmap.Alpha = 0.5f;
                
                _buildingName.TextColor = Style.Color.lightGrey;
                // Shows the localized unlock message with the building's unlock level as its
                // argument.
                _cost.Text = "menu.UNLOCK_AT_LEVEL".LocString(data.building.UnlockLevel.ToString());
                _cost.TextColor = Style.Color.midGrey;

                _coin.Visible = false;

                _description.TextColor = Style.Color.lightGrey;

                _lockedIcon.Visible = true;
                
                break;
            case ShopUtils.ShopItemReport.State.MaxReached:
                _iconBg.Alpha = 0.25f;
                _icon.Bitmap.Alpha = 0.5f;
                _buildingName.TextColor = Style.Color.white;
                _cost.Text = "menu.MAXIMUM_REACHED".LocString(false);
                _cost.TextColor = Style.Color.green;

                _coin.Visible = false;
                _description.TextColor = 0x5665A6u;
                _amountInTycoon.Visible = false;
                _lockedIcon.Visible = false;
                break;
            case ShopUtils.ShopItemReport.State.CanBuy:
                _iconBg.Alpha = 1f;
                _icon.Bitmap.Alpha = 1f;
                _buildingName.TextColor = Style.Color.white;
                _cost.Text = data.cost?.Amount.ToString() ?? "";
                _cost.TextColor = Style.Color.orange;

                // Like the cost text just above, this line checks data.cost for null.
                if (data.cost != null) _coin.Img = data.cost.Token.ProductionWheelIcon;
                _coin.Width = _coinSize;
                _coin.Height = _coinSize;
                // Places the coin 10 units after the measured width of the first text line so it
                // follows the number; a text width of 60 gives X = 25 + 60 + 10 = 95.
                _coin.X = _cost.X + _cost.GetLineMetrics(0).Width + 10f;
                _coin.Visible = data.cost != null;
                _description.TextColor = 0x89E3F3u;

                if (data.maxAmount < 9999)
                {
                    // Max amount is 9999 when there is no limit
                    _amountInTycoon.Visible = true;
                    _amountInTycoon.SetColors(Style.Color.orange, Style.Color.white, Style.Color.white);
                }

                _lockedIcon.Visible = false;
                break;
            case ShopUtils.ShopItemReport.State.Storage:
                _iconBg.Alpha = 1f;
                _icon.Bitmap.Alpha = 1f;
                _buildingName.TextColor = Style.Color.white;
                _cost.TextColor = Style.Color.lightBlue;
                // Storage items show the owned count in the cost field, with the unload icon in
                // place of a currency.
                _cost.Text = data.amountOwned.ToString();
                _description.TextColor = 0x89E3F3u;

                _coin.Img = Assets.edit_mode.icon_unload;
                _coin.Width = _coinSize;
                _coin.Height = _coinSize;
                _coin.X = _cost.X + _cost.GetLineMetrics(0).Width + 10f;
                _coin.Visible = true;

                _lockedIcon.Visible = false;

                break;
        }
    }
}
}
