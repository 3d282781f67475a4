/*
 * Draws one shop entry for a building: a square image area of side width on top, and below it the
 * name, a price or status line with a small icon, plus a lock badge, a new-item marker and an
 * owned/max counter. The constructor builds every child once, and SetContent then fills them from
 * a ShopItemReport and picks the look from the report's state. While on stage, a touch that starts
 * inside the control on a buyable or stored item and then moves at least 10 units roughly along
 * the positive x axis passes a BuildingIcon and the start position to the callback given to
 * SetContent. The IFastAccess members and bkb expose the sixteen instance fields by numeric token
 * and pass other levels to the base class.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Game.Components.PlayerProfile;
using Game.Utils;

namespace UserInterface.Menus.Shop
{
	internal class ShopItemThumbnail : Ixtarex.Engine.UI.Controls.Control, UserInterface.Components.Info.IToolTippable, Ixtarex.Aspects.IFastAccess
    {
        /// <summary>
        /// Shared by all thumbnails and read by the constructor, CreateIcon and CreateInfo, so it
        /// must be set before any instance is created. Changing it later does not resize thumbnails
        /// that already exist.
        /// </summary>
        public static float width { get; set;}
        
        /// <summary>
        /// Fixed total height of 440. The top width units hold the image, and the rest (_height -
        /// width) holds the name and price.
        /// </summary>
        public static float height
        {
            get
            {
                return _height;
            }
        }
        
        /// <summary>
        /// Report for the building shown, set by SetContent. The touch handlers read its state, so
        /// SetContent has to run before the control receives touches.
        /// </summary>
        public UserInterface.Utilities.ShopUtils.ShopItemReport data { get; private set;}
        
        private Ixtarex.Engine.UI.Flash.Text.Textfield _buildingName;
        
        private UserInterface.Widgets.TextASlashB _amountInTycoon;
        
        private Ixtarex.Engine.UI.Flash.Text.Textfield _amountInInventory;
        
        private Ixtarex.Engine.UI.Flash.Text.Textfield _cost;
        
        private UserInterface.Controls.ImageLoaderBase _icon;
        
        private UserInterface.Controls.ImageLoaderBase _desaturatedIcon;
        
        private Ixtarex.Engine.UI.Flash.Display.DisplayObject _iconBg;
        
        private Ixtarex.Engine.UI.Flash.Display.DisplayObject _lockedIcon;
        
        private UserInterface.Controls.BitmapBase _coin;
        
        private UserInterface.Widgets.Notification _notif;
        
        /// <summary>
        /// True from a qualifying touch begin until a grab fires, the move turns out to be
        /// off-angle, or the primary touch ends.
        /// </summary>
        private bool _grabbed;
        
        /// <summary>
        /// Stage coordinates of the touch that set _grabbed. Move distance and direction are
        /// measured from here, and it is passed on to the grab callback.
        /// </summary>
        private Ixtarex.Engine.Vector2 _startTouch;
        
        /// <summary>
        /// Callback from SetContent. It is invoked with ?. so null is accepted and simply disables
        /// grabbing.
        /// </summary>
        private System.Action<BuildingIcon, Ixtarex.Engine.Vector2> _onGrab;
        
        /// <summary>
        /// Local rectangle of width × 440 fixed at construction. Only touches that begin inside it
        /// can start a grab.
        /// </summary>
        private Ixtarex.Engine.UI.Flash.Geom.Rectangle _hitRect;
        
        public UserInterface.Components.Info.IToolTipData TooltipData { get; private set;}
        
        const float _minDistanceForGrab = 10f;
        
        const float _maxAngleForGrab = 70f;
        
        const float _nameHeight = 80f;
        
        const float _topInfoHeight = 50f;
        
        const float _coinSize = 35f;
        
        private const float _height = 440f;
        
        private const float _hMargins = 10f;
        
        private const float _vMargins = 0f;
        
        private const float _iconMargins = 20f;

        /// <summary>
        /// Token table for bkb, built on first use. Its numbers must match the cases in
        /// SetFastValue and GetFastValue.
        /// </summary>
        private static Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
        
        /// <summary>
        /// Builds the whole child tree up front. SetContent only changes text, images, colors,
        /// alpha and visibility.
        /// </summary>
        public ShopItemThumbnail()
        {
            // Both the bounds and _hitRect use the current static width with the constant height.
            this.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f, 0f, width, _height);
            this.MouseChildren = false;
            _hitRect = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f, 0f, width, _height);
            // CreateIcon runs first so the children CreateInfo adds later (info panel, counter,
            // lock badge) sit above the image background in child order.
            this.CreateIcon();
            this.CreateInfo();
            // Touch handlers are attached only once the control is on stage, because they need
            // this.Stage.
            this.AddedToStage += this.OnAdded;
            this.RemovedFromStage += this.OnRemoved;
        }
        
        /// <summary>
        /// Lays out the info area under the image. Example with width 300: the container is 140
        /// high and its background starts at y 300. The name sits at y 295 and is 80 high. The cost
        /// line starts at y 370 and is 60 high. The coin is centered at y 370 + (60 - 35) / 2 =
        /// 382.5.
        /// </summary>
        private void CreateInfo()
        {
            var container = new Ixtarex.Engine.UI.Controls.ContainerControl();
            // The container spans from 0 but is only _height - width high. Its background is then
            // moved down by width to fill the lower band.
            container.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f, 0f, width, _height - width);
            this.AddChild(container);
            var background = new UserInterface.Controls.BitmapBase(UserInterface.Assets.shop.bg_building_title, false, _topInfoHeight, _topInfoHeight);
            background.Width = width;
            background.Height = container.AnchorBounds.Height;
            background.Y = width;
            container.AddChild(background);
            this._buildingName = new Ixtarex.Engine.UI.Flash.Text.Textfield();
            this._buildingName.X = 10f;
            // Starts 5 units above the image's bottom edge, slightly overlapping it.
            this._buildingName.Y = width + 0f - 5f;
            this._buildingName.Width = container.AnchorBounds.Width - _iconMargins;
            this._buildingName.Height = _nameHeight;
            this._buildingName.FontSize = 35;
            this._buildingName.FontName = "rajdhani_semibold";
            this._buildingName.TextColor = 15396086;
            this._buildingName.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            this._buildingName.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Left;
            this._buildingName.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Center;
            this._buildingName.Leading = -10;
            this._buildingName.Multiline = true;
            container.AddChild(this._buildingName);
            _cost = new Ixtarex.Engine.UI.Flash.Text.Textfield();
            // Placed 5 units above the end of the 80-unit name box. Its height is whatever remains
            // of the container below the name.
            _cost.Y = _buildingName.Y + _nameHeight - 5f;
            _cost.Width = container.AnchorBounds.Width - _coinSize;
            _cost.Height = container.AnchorBounds.Height - _nameHeight - 0f;
            _cost.FontSize = 40;
            _cost.FontName = "rajdhani_semibold";
            _cost.TextColor = 16514180;
            _cost.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            _cost.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Left;
            _cost.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Center;
            container.AddChild(_cost);
            _coin = new UserInterface.Controls.BitmapBase(UserInterface.Assets.currencies.icon_coin, false, _topInfoHeight, _topInfoHeight);
            _coin.Width = _coinSize;
            _coin.Height = _coinSize;
            _coin.X = _cost.X + _cost.Width;
            // Initial position only. For CanBuy and Storage, SetContent recomputes X from the
            // measured price text.
            _coin.Y = _cost.Y + (_cost.Height - _coinSize) / 2f;
            container.AddChild(_coin);
            // Owned/max counter across the top of the image, added to the control itself rather
            // than the info container. SetContent hides it except in the MaxReached state and in
            // the CanBuy state below 9999.
            _amountInTycoon = new UserInterface.Widgets.TextASlashB(width - _iconMargins, _topInfoHeight, 25f, "rajdhani_semibold", 45, Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center, Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Top);
            _amountInTycoon.Y = 0f;
            this.AddChild(_amountInTycoon);
            _amountInInventory = new Ixtarex.Engine.UI.Flash.Text.Textfield();
            _amountInInventory.Y = _amountInTycoon.Y;
            _amountInInventory.Width = _amountInTycoon.AnchorBounds.Width;
            _amountInInventory.Height = _amountInTycoon.AnchorBounds.Height;
            _amountInInventory.FontSize = 45;
            _amountInInventory.FontName = "rajdhani_semibold";
            _amountInInventory.TextColor = 16514180;
            _amountInInventory.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            _amountInInventory.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center;
            _amountInInventory.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Top;
            _amountInInventory.Multiline = false;
            container.AddChild(_amountInInventory);
            _lockedIcon = new UserInterface.Controls.BitmapBase(UserInterface.Assets.common.icon_lock, false, _topInfoHeight, _topInfoHeight);
            _lockedIcon.Width = _topInfoHeight;
            _lockedIcon.Height = _topInfoHeight;
            // Right-aligned in the image area with a 10-unit inset from the top and right edges.
            _lockedIcon.X = width - 10f - _topInfoHeight;
            _lockedIcon.Y = 10f;
            UserInterface.Utilities.Colorize.Tint(_lockedIcon, 13092807, 100);
            this.AddChild(_lockedIcon);
        }
        
        /// <summary>
        /// Builds the image area: a full width × width gradient background, a notification badge,
        /// and two icons inside a container inset by 20 on each side.
        /// </summary>
        private void CreateIcon()
        {
            _iconBg = new UserInterface.Controls.BitmapBase(UserInterface.Assets.shop.gradient_items, false, _topInfoHeight, _topInfoHeight);
            _iconBg.Width = width;
            _iconBg.Height = width;
            this.AddChild(_iconBg);
            var imageCont = new Ixtarex.Engine.UI.Controls.ContainerControl();
            // width - 40 leaves an _iconMargins gap of 20 on both sides once the container is
            // placed at (20, 20).
            imageCont.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f, 0f, width - 40f, width - 40f);
            imageCont.X = _iconMargins;
            imageCont.Y = _iconMargins;
            this.AddChild(imageCont);
            _notif = new UserInterface.Widgets.Notification(_topInfoHeight, -1, "rajdhani_semibold", false);
            this.AddChild(_notif);
            _icon = new UserInterface.Controls.ImageLoaderBase(imageCont.AnchorBounds.Width, imageCont.AnchorBounds.Height);
            // The pivot is the center of the image area. OnTouchBegin scales this icon to 1.2, and
            // the move and end handlers set it back to 1.
            _icon.Pivot = new Ixtarex.Engine.Vector2(imageCont.AnchorBounds.Width / 2f, imageCont.AnchorBounds.Height / 2f);
            imageCont.AddChild(_icon);
            _desaturatedIcon = new UserInterface.Controls.ImageLoaderBase(imageCont.AnchorBounds.Width, imageCont.AnchorBounds.Height);
            // Loads the same image as _icon but greyed, and is added after it so it sits above.
            // SetContent shows it only for LevelLocked items.
            UserInterface.Utilities.Colorize.Desaturate(_desaturatedIcon);
            imageCont.AddChild(_desaturatedIcon);
        }
        
        /// <summary>
        /// The move and end handlers listen on the stage capture events, so they see the finger
        /// after it leaves the thumbnail.
        /// </summary>
        private void OnAdded(object sender, System.EventArgs e)
        {
            this.TouchBegin += this.OnTouchBegin;
            this.Stage.CaptureTouchMove += this.OnTouchMove;
            this.Stage.CaptureTouchEnd += this.OnTouchEnd;
        }
        
        /// <summary>
        /// Detaches all three handlers so a thumbnail off stage no longer reacts to stage-wide
        /// touches.
        /// </summary>
        private void OnRemoved(object sender, System.EventArgs e)
        {
            this.TouchBegin -= this.OnTouchBegin;
            this.Stage.CaptureTouchMove -= this.OnTouchMove;
            this.Stage.CaptureTouchEnd -= this.OnTouchEnd;
        }
        
        /// <summary>
        /// Only the primary touch on an item in the CanBuy or Storage state can start a grab. Other
        /// states give no feedback at all.
        /// </summary>
        private void OnTouchBegin(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            if (touchEvent.PrimaryTouch && (this.data.state == UserInterface.Utilities.ShopUtils.ShopItemReport.State.CanBuy || this.data.state == UserInterface.Utilities.ShopUtils.ShopItemReport.State.Storage))
            {
                // LocalPos is tested against the fixed rectangle, so the whole thumbnail area
                // counts.
                if (this._hitRect.ContainsPoint(touchEvent.LocalPos))
                {
                    this._icon.ScaleX = 1.2f;
                    this._icon.ScaleY = 1.2f;
                    this._startTouch = touchEvent.StagePos;
                    this._grabbed = true;
                }
            }
        }
        
        /// <summary>
        /// Does nothing until the finger is at least 10 units from the start. Example: from
        /// (100,100), a move to (108,100) has length 8 and is ignored, while a move to (112,100)
        /// has length 12 and is evaluated.
        /// </summary>
        private void OnTouchMove(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            if (touchEvent.PrimaryTouch && this._grabbed && (touchEvent.StagePos - this._startTouch).Length >= 10f)
            {
                this._icon.ScaleX = 1f;
                this._icon.ScaleY = 1f;
                // Direction is measured against (1,0) by MenuUtils.AngleBetweenVectors and
                // accepted at 70 or less. A purely horizontal move, like the one to (112,100), has
                // zero angle and triggers the grab. A new BuildingIcon is built from the live
                // _icon and the report on each grab.
                if (UserInterface.Utilities.MenuUtils.AngleBetweenVectors(new Ixtarex.Engine.Vector2(1f, 0f), touchEvent.StagePos - this._startTouch) <= 70)
                {
                    _onGrab?.Invoke(new BuildingIcon(this._icon, this.data), this._startTouch);
                }
                // Cleared whether or not the grab fired. This gives at most one decision per
                // touch: an off-angle drag gives up the grab for the rest of that touch.
                this._grabbed = false;
            }
        }
        
        /// <summary>
        /// Any primary touch end, anywhere on stage, restores the icon scale and cancels a pending
        /// grab.
        /// </summary>
        private void OnTouchEnd(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            if (touchEvent.PrimaryTouch)
            {
                this._icon.ScaleX = 1f;
                this._icon.ScaleY = 1f;
                this._grabbed = false;
            }
        }
        
        /// <summary>
        /// Fills the thumbnail from a report. It first resets the counter, the greyed icon and the
        /// badge, then styles everything per state. Each state case sets its own alpha, colors,
        /// cost position and the coin and lock visibility, so a later call overwrites the earlier
        /// look. The interactions parameter is not read here.
        /// </summary>
        public void SetContent(UserInterface.Utilities.ShopUtils.ShopItemReport data, System.Action<BuildingIcon, Ixtarex.Engine.Vector2> onGrab, UserInterface.Bridges.MenuInteractions interactions = null)
        {
            this.data = data;
            // A new tooltip object is made on every call, showing the description but not the find
            // option.
            TooltipData = new UserInterface.Components.Info.BuildingToolTipData(data.building);
            TooltipData.ShowDesc = true;
            TooltipData.ShowFind = false;
            this._onGrab = onGrab;
            this._buildingName.Text = ((Game.Data.Generic.NamedData)data.building).Name;
            this._icon.FullImagePath = data.building.ShopImagePath;
            this._desaturatedIcon.FullImagePath = data.building.ShopImagePath;
            this._amountInTycoon.SetValues(data.amountOwned.ToString(), data.maxAmount.ToString());
            // Hidden by default. Only MaxReached, or CanBuy with maxAmount under 9999, turn the
            // counter back on.
            this._amountInTycoon.Visible = false;
            this._amountInInventory.Visible = false;
            // The badge is on when the building's ID is still in the profile's
            // NeverSeenBuildings_v2 set.
            _notif.SetValue(Game.GameDll.World.GetPlayerProfile().NeverSeenBuildings_v2.Contains(data.building.ID));
            _desaturatedIcon.Visible = false;
            // The states are LevelLocked, MaxReached, CanBuy and Storage.
            switch (data.state)
            {
                case UserInterface.Utilities.ShopUtils.ShopItemReport.State.LevelLocked:
                {
                    _desaturatedIcon.Visible = true;
                    _iconBg.Alpha = 1f;
                    _icon.Bitmap.Alpha = 0.5f;
                    _buildingName.TextColor = 5592405;
                    // Localized text with the building's UnlockLevel as its argument. The coin is
                    // hidden and the text is inset to 17.5 instead.
                    _cost.Text = "menu.UNLOCK_AT_LEVEL".LocString(data.building.UnlockLevel.ToString());
                    _cost.TextColor = 13092807;
                    // Without a coin beside it, the status text is shifted right by 17.5 rather
                    // than starting at 0.
                    _cost.X = 17.5f;
                    _coin.Visible = false;
                    _lockedIcon.Visible = true;
                    break;
                }
                case UserInterface.Utilities.ShopUtils.ShopItemReport.State.MaxReached:
                {
                    _iconBg.Alpha = 0.25f;
                    _icon.Bitmap.Alpha = 0.5f;
                    _buildingName.TextColor = 15396086;
                    _cost.Text = "menu.MAXIMUM_REACHED".LocString(false);
                    _cost.TextColor = 63736;
                    _cost.X = 17.5f;
                    _coin.Visible = false;
                    _amountInTycoon.Visible = true;
                    // All three parts of the counter get the same color here, unlike the CanBuy
                    // case.
                    _amountInTycoon.SetColors(63736, 63736, 63736);
                    _lockedIcon.Visible = false;
                    break;
                }
                case UserInterface.Utilities.ShopUtils.ShopItemReport.State.CanBuy:
                {
                    _iconBg.Alpha = 1f;
                    _icon.Bitmap.Alpha = 1f;
                    _buildingName.TextColor = 15396086;
                    _cost.Text = (data.cost != null) ? data.cost.Amount.ToString() : "";
                    _coin.Img = "";
                    // With no cost the icon is left empty, matching the empty price text above.
                    _coin.Img = (data.cost != null) ? data.cost.Token.ProductionWheelIcon : "";
                    _cost.TextColor = 16514180;
                    _cost.X = 0f;
                    _coin.Visible = true;
                    var cost_metrics = _cost.GetLineMetrics(0);
                    _coin.Width = _coinSize;
                    _coin.Height = _coinSize;
                    _coin.Y = _cost.Y + (_cost.Height - _coinSize) / 2f;
                    // Puts the currency icon 10 units after the end of the measured text. Example:
                    // with metrics X 2 and width 60, the coin lands at X 72.
                    _coin.X = _cost.X + cost_metrics.X + cost_metrics.Width + 10f;
                    // A maximum of 9999 or more hides the owned/max counter.
                    if (data.maxAmount < 9999)
                    {
                        _amountInTycoon.Visible = true;
                        _amountInTycoon.SetColors(16514180, 15396086, 15396086);
                    }
                    _lockedIcon.Visible = false;
                    break;
                }
                case UserInterface.Utilities.ShopUtils.ShopItemReport.State.Storage:
                {
                    _iconBg.Alpha = 1f;
                    _icon.Bitmap.Alpha = 1f;
                    _buildingName.TextColor = 15396086;
                    _cost.TextColor = 64767;
                    // Shows the count already owned, followed by the unload icon, using the same
                    // measure-and-place step as CanBuy.
                    _cost.Text = data.amountOwned.ToString();
                    _coin.Img = "";
                    _coin.Img = UserInterface.Assets.edit_mode.icon_unload;
                    _cost.X = 0f;
                    var cost_metrics = _cost.GetLineMetrics(0);
                    _coin.Width = _coinSize;
                    _coin.Height = _coinSize;
                    _coin.Y = _cost.Y + (_cost.Height - _coinSize) / 2f;
                    _coin.X = _cost.X + cost_metrics.X + cost_metrics.Width + 10f;
                    _coin.Visible = true;
                    _lockedIcon.Visible = false;
                    break;
                }
            }
        }
        
        /// <summary>
        /// Writes one field by token. Level 0 means this class. Any other level is passed to the
        /// base with one less, so each class up the chain peels off one level.
        /// </summary>
        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, Object value)
        {
            // The else branch covers the whole switch, so a nonzero level never reaches the token
            // cases.
            if (level != 0)
                base.SetFastValueAtLevel(token, level - 1, value);
			else
            switch (token)
            {
                case 1:
                    _buildingName = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
                    break;
                case 2:
                    _amountInTycoon = (UserInterface.Widgets.TextASlashB)value;
                    break;
                case 3:
                    _amountInInventory = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
                    break;
                case 4:
                    _cost = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
                    break;
                case 5:
                    _icon = (UserInterface.Controls.ImageLoaderBase)value;
                    break;
                case 6:
                    _desaturatedIcon = (UserInterface.Controls.ImageLoaderBase)value;
                    break;
                case 7:
                    _iconBg = (Ixtarex.Engine.UI.Flash.Display.DisplayObject)value;
                    break;
                case 8:
                    _lockedIcon = (Ixtarex.Engine.UI.Flash.Display.DisplayObject)value;
                    break;
                case 9:
                    _coin = (UserInterface.Controls.BitmapBase)value;
                    break;
                case 10:
                    _notif = (UserInterface.Widgets.Notification)value;
                    break;
                case 11:
                    _grabbed = (bool)value;
                    break;
                case 12:
                    _startTouch = (Ixtarex.Engine.Vector2)value;
                    break;
                case 13:
                    _onGrab = (System.Action<BuildingIcon, Ixtarex.Engine.Vector2>)value;
                    break;
                case 14:
                    _hitRect = (Ixtarex.Engine.UI.Flash.Geom.Rectangle)value;
                    break;
                case 15:
                    data = (UserInterface.Utilities.ShopUtils.ShopItemReport)value;
                    break;
                case 16:
                    TooltipData = (UserInterface.Components.Info.IToolTipData)value;
                    break;
                // A token outside 1–16 at this level throws instead of being ignored.
                default:
                    throw new Ixtarex.Aspects.FastAccessException(token);
            }
            ;
        }
        
        /// <summary>
        /// Read counterpart of SetFastValue, with the same tokens and the same level handling.
        /// Value-type fields such as _grabbed and _startTouch come back boxed.
        /// </summary>
        Object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
                return base.GetFastValueAtLevel(token, level - 1);
            switch (token)
            {
                case 1:
                    return this._buildingName;
                case 2:
                    return this._amountInTycoon;
                case 3:
                    return this._amountInInventory;
                case 4:
                    return this._cost;
                case 5:
                    return this._icon;
                case 6:
                    return this._desaturatedIcon;
                case 7:
                    return this._iconBg;
                case 8:
                    return this._lockedIcon;
                case 9:
                    return this._coin;
                case 10:
                    return this._notif;
                case 11:
                    return this._grabbed;
                case 12:
                    return this._startTouch;
                case 13:
                    return this._onGrab;
                case 14:
                    return this._hitRect;
                case 15:
                    return this.data;
                case 16:
                    return this.TooltipData;
                default:
                    throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }
        
        /// <summary>
        /// Maps a type/field key to a token. Synchronized makes the lazy table build and the lookup
        /// run one caller at a time.
        /// </summary>
        [ MethodImpl ( MethodImplOptions.Synchronized )]
        protected static int bkb(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            // Built once with capacity 16 for its 16 entries. Keys pair the assembly-qualified
            // type name with a field name.
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<Ixtarex.Aspects.FastTokenKey, int>(16) {[new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopItemThumbnail", "_buildingName")] = 1, [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopItemThumbnail", "_amountInTycoon")] = 2, [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopItemThumbnail", "_amountInInventory")] = 3, [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopItemThumbnail", "_cost")] = 4, [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopItemThumbnail", "_icon")] = 5, [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopItemThumbnail", "_desaturatedIcon")] = 6, [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopItemThumbnail", "_iconBg")] = 7, [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopItemThumbnail", "_lockedIcon")] = 8, [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopItemThumbnail", "_coin")] = 9, [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopItemThumbnail", "_notif")] = 10, [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopItemThumbnail", "_grabbed")] = 11, [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopItemThumbnail", "_startTouch")] = 12, [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopItemThumbnail", "_onGrab")] = 13, [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopItemThumbnail", "_hitRect")] = 14, [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopItemThumbnail", "data")] = 15, [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Shop.ShopItemThumbnail", "TooltipData")] = 16 };
            int token;
            // A key not found here is looked up on Control with level + 1. A key found here is
            // tagged with the level in bits 24 and up. Example: _cost at level 2 gives 4 | (2 <<
            // 24) = 33554436.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                token = Ixtarex.Engine.UI.Controls.Control.GetFastTokenAtLevel(fastTokenKey, level + 1);
			else token |= level << 24;
            // The low bits hold the field token and the high bits the level, in the form
            // SetFastValue and GetFastValue take as separate arguments.
            return token;
        }
    }
}
