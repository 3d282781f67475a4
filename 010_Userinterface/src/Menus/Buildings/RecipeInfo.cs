/*
 * Builds and fills an info panel for one recipe: its name, production time, cost slots, icons for
 * the buildings that can produce it, and a lock notice when it is not yet available. The argument
 * constructor lays out every child in fixed pixel positions measured from the circular background
 * image. SetContent(orderBuildings, onFind) stores the building list and the find callback.
 * SetContent(recipe, lockState, inventory) reads that list, so the list must be supplied first.
 * That overload also fills the cost slots, resizes Background and AnchorBounds, and swaps
 * TimerSprite and the time text for locked recipes. The find button passes the last recipe shown
 * to the stored callback.
 */
using Ixtarex.Aspects;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Components.Gameplay.Utils;
using Game.Data.Extensions;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UserInterface.Assets;
using UserInterface.Bridges.Inventory;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using C = Game.Components;
using F = Ixtarex.Engine.UI.Flash.Geom;
using T = Game.Utils.TokenTables;

namespace UserInterface.Menus.Buildings
{
    [UIAsset("Menus/UITemplates/production/recipe_info.ui")]
    class RecipeInfo : Control
    {
        /// <summary>
        /// Horizontal inset on each side of the name and event label, so their width is the
        /// background width minus 200. It also sets the find button's height and its offset from
        /// the bottom.
        /// </summary>
        const float _topMargins    = 100f;
        /// <summary>
        /// Inset for the description, quantity, requirement and locked texts, the glow blur radius,
        /// and the gap between each icon and its number.
        /// </summary>
        const float _middleMargins = 10f;

        /// <summary>
        /// These public properties are not all assigned by the argument constructor: Background and
        /// TimerSprite are never set in this class. Both must be assigned before the recipe
        /// SetContent runs, because that method writes to them.
        /// </summary>
        [Category("Sprites")]
        public ContainerControl _buildingsContainer { get; set; }

        [Category("Sprites")]
        public ContainerControl _middleContainer { get; set; }

        [Category("Sprites")]
        public Textfield _name { get; set; }

        [Category("Sprites")]
        public Textfield _time { get; set; }

        [Category("Sprites")]
        public BitmapBase TimerSprite { get; set; }

        [Category("Sprites")]
        public NineSliceSprite Background { get; set; }

        /// <summary>
        /// Buildings scanned for non-stocked orders whose recipe contains the recipe's first
        /// result. Each match adds one icon per building type.
        /// </summary>
        private List<C.Gameplay.Buildings.Orders.Generic.OrderComponent> _orderBuildings;

        private HorizontalLayout _middleInfoLayout;
        private VerticalLayout   _buildingsLayout;

        private ContainerControl _timeContainer;
        private ContainerControl _storageContainer;

        private Textfield _desc;
        private Textfield _specialEventLabel;
        private Textfield _projectRequirements;
        private Textfield _quantityValue;
        private Textfield _lockedDesc;
        private Textfield _canBeUsedLabel;

        private Textfield _ownedAmount;

        private BitmapBase _timeIcon;
        private BitmapBase _storageIcon;
        private FancyButton _findButton;

        private BitmapBase _bg;
        private BitmapBase _bgLocked;
        private BitmapBase _icoLocked;

        /// <summary>
        /// Receives the current recipe when the find button is clicked. It may be null, in which
        /// case clicking does nothing.
        /// </summary>
        private Action<C.Gameplay.Utils.InteractableComponent.IAction> _onFind;

        /// <summary>
        /// Last recipe given to SetContent. It stays null until that call, and that null is what
        /// the find callback would receive.
        /// </summary>
        private C.Gameplay.Utils.InteractableComponent.IAction _currentRecipe;

        /// <summary>
        /// Creates no children and leaves every field null, so the public properties and both
        /// SetContent overloads must supply everything before use.
        /// </summary>
        public RecipeInfo() { }

        public RecipeInfo(List<C.Gameplay.Buildings.Orders.Generic.OrderComponent> orderBuildings, Action<C.Gameplay.Utils.InteractableComponent.IAction> onFind)
        {
            _bg = new BitmapBase(wheelmenu.img_circle_fade, false, 50f, 50f);

            _bgLocked = new BitmapBase(wheelmenu.img_circle_fade_locked, false, 50, 50);
            // Shifts the locked background up and to the left by 10 so it sits offset from the
            // normal one.
            _bgLocked.X = _bgLocked.Y = -10f;

            _onFind = onFind;

            // The control's layout bounds start as the background image size. The recipe
            // SetContent later replaces them with 576 by 120 or 576 by 256.
            AnchorBounds = new F.Rectangle(0f, 0f, _bg.Width, _bg.Height);
            AddChild(_bg);
            AddChild(_bgLocked);

            _orderBuildings = orderBuildings;
            _buildingsContainer = new ContainerControl();
            _buildingsContainer.AnchorBounds = new F.Rectangle(0f, 0f, _bg.Width, 150f);
            // Bottom-aligns the 150-high buildings strip inside the background: its Y is the
            // background height minus 150.
            _buildingsContainer.Y = _bg.Height - _buildingsContainer.AnchorBounds.Height;
            AddChild(_buildingsContainer);

            _canBeUsedLabel = new Textfield();
            _canBeUsedLabel.Width = _bg.Width;
            _canBeUsedLabel.Height = 35f;
            _canBeUsedLabel.FontSize = 35;
            _canBeUsedLabel.FontName = "rajdhani_semibold";
            _canBeUsedLabel.TextColor = 12054527u;
            _canBeUsedLabel.AntiSpillType = AntiSpillType.None;
            _canBeUsedLabel.Align = TextFormatAlign.Center;
            _canBeUsedLabel.VAlign = TextFormatVAlign.Bottom;
            _canBeUsedLabel.Text = "menu.can_be_used".LocString();
            AddChild(_canBeUsedLabel);
            // Uses TextHeight after the localized text is set, so the label's bottom edge lands
            // exactly on the top of the buildings strip.
            _canBeUsedLabel.Y = _buildingsContainer.Y - _canBeUsedLabel.TextHeight;

            _buildingsLayout = new VerticalLayout();
            _buildingsLayout.HAnchor = HorizontalAnchor.Center;
            _buildingsLayout.VAnchor = VerticalAnchor.Top;
            _buildingsLayout.VSpacing = 5f;
            _buildingsLayout.Container = _buildingsContainer;

            _name = new Textfield();
            _name.X = _topMargins;
            _name.Y = 65;
            // Text is centred and multiline within the inset width, so a long recipe name wraps
            // instead of running under the margins.
            _name.Width = _bg.Width - (_topMargins * 2f);
            _name.Height = 70f;
            _name.FontSize = 48;
            _name.FontName = "Raleway_SemiBoldItalic";
            _name.TextColor = 12054527u;
            _name.AntiSpillType = AntiSpillType.None;
            _name.Align = TextFormatAlign.Center;
            _name.VAlign = TextFormatVAlign.Bottom;
            _name.Multiline = true;

            AddChild(_name);

            // One stylesheet defining the "event_color" style is shared by every text field here
            // that can show styled text.
            StyleSheet styleSheet = new StyleSheet();

            var style = new TextFormat();
            style.Color = (uint)16754201F;
            styleSheet.SetStyle("event_color", style);

            _specialEventLabel = new Textfield();
            _specialEventLabel.StyleSheet = styleSheet;
            _specialEventLabel.X = _topMargins;
            _specialEventLabel.Y = 30;
            _specialEventLabel.Width = _bg.Width - (_topMargins * 2f);
            _specialEventLabel.Height = 35;
            _specialEventLabel.FontSize = 40;
            _specialEventLabel.FontName = "Raleway_SemiBoldItalic";
            _specialEventLabel.TextColor = (uint)13225452F;
            _specialEventLabel.AntiSpillType = AntiSpillType.None;
            _specialEventLabel.Align = TextFormatAlign.Center;
            _specialEventLabel.VAlign = TextFormatVAlign.Bottom;


            AddChild(_specialEventLabel);

            // The blur values passed to the constructor are overwritten just below with
            // _middleMargins, so the effective blur is 10 on both axes at strength 1.
            GlowFilter glowFilter = new GlowFilter(Color32.ParseHex("#d3b512"), 6f, 6f, 2f, false);
            glowFilter.BlurX = _middleMargins;
            glowFilter.BlurY = _middleMargins;
            glowFilter.Strength = 1f;
            _specialEventLabel.Filters = new Filter[] { glowFilter };

            _desc = new Textfield();
            _desc.StyleSheet = styleSheet;
            _desc.X = _middleMargins;
            // Sits directly under the name: 65 + 70 = 135.
            _desc.Y = _name.Y + _name.Height;
            _desc.Width = _bg.Width - (_middleMargins * 2f);
            _desc.Height = 35f;
            _desc.FontSize = 30;
            _desc.FontName = "rajdhani_semibold";
            _desc.TextColor = 12054527u;
            _desc.AntiSpillType = AntiSpillType.None;
            _desc.Align = TextFormatAlign.Center;
            _desc.VAlign = TextFormatVAlign.Bottom;
            AddChild(_desc);

            _quantityValue = new Textfield();
            _quantityValue.StyleSheet = styleSheet;
            _quantityValue.X = _middleMargins;
            // Quantity and project requirements are both placed at the description's Y plus 35,
            // which is 170, so they share one row.
            _quantityValue.Y = _desc.Y + _desc.Height;
            _quantityValue.Width = _bg.Width - (_middleMargins * 2f);
            _quantityValue.Height = 35;
            _quantityValue.FontSize = 45;
            _quantityValue.FontName = "rajdhani_semibold";
            _quantityValue.TextColor = 12054527u;
            _quantityValue.AntiSpillType = AntiSpillType.None;
            _quantityValue.Align = TextFormatAlign.Center;
            _quantityValue.VAlign = TextFormatVAlign.Bottom;
            AddChild(_quantityValue);

            _projectRequirements = new Textfield();
            _projectRequirements.StyleSheet = styleSheet;
            _projectRequirements.X = _middleMargins;
            _projectRequirements.Y = _desc.Y + _desc.Height;
            _projectRequirements.Width = _bg.Width - (_middleMargins * 2f);
            _projectRequirements.Height = 35f;
            _projectRequirements.FontSize = 30;
            _projectRequirements.FontName = "rajdhani_semibold";
            _projectRequirements.TextColor = 12054527u;
            _projectRequirements.AntiSpillType = AntiSpillType.None;
            _projectRequirements.Align = TextFormatAlign.Center;
            _projectRequirements.VAlign = TextFormatVAlign.Bottom;
            AddChild(_projectRequirements);

            _icoLocked = new BitmapBase();
            _icoLocked.Img = common.icon_lock;
            _icoLocked.Height = 35;
            // Copying ScaleY into ScaleX after setting Height to 35 keeps the lock icon's aspect
            // ratio.
            _icoLocked.ScaleX = _icoLocked.ScaleY;
            AddChild(_icoLocked);
            _icoLocked.Tint(4935506);
            // Vertically centred on the background, then raised 30 pixels.
            _icoLocked.Y = _bg.Height * 0.5f - _icoLocked.Height * 0.5f - 30;

            _lockedDesc = new Textfield();
            _lockedDesc.StyleSheet = styleSheet;
            _lockedDesc.X = _middleMargins;
            _lockedDesc.Y = _name.Y + _name.Height;
            _lockedDesc.Height = 35;
            _lockedDesc.FontSize = 35;
            _lockedDesc.FontName = "rajdhani_semibold";
            _lockedDesc.TextColor = 4935506;
            _lockedDesc.AntiSpillType = AntiSpillType.None;
            _lockedDesc.Align = TextFormatAlign.Left;
            _lockedDesc.VAlign = TextFormatVAlign.Bottom;

            _lockedDesc.Text = "locked";

            AddChild(_lockedDesc);
            // Replaces the Y set above, centring the text on the background and lifting it by 30
            // to line up with the lock icon.
            _lockedDesc.Y = _bg.Height * 0.5f - _lockedDesc.Height * 0.5f - 30;

            _middleContainer = new ContainerControl();
            _middleContainer.AnchorBounds = new F.Rectangle(0f, 0f, _bg.Width, _bg.Height);
            AddChild(_middleContainer);

            _timeContainer = new ContainerControl();
            _middleContainer.AddChild(_timeContainer);

            _timeIcon = new BitmapBase(common.icn_timer, false, 50f, 50f);
            _timeIcon.Height = 40f;
            _timeIcon.ScaleX = _timeIcon.ScaleY;
            // Centres the timer icon vertically within the middle container's height.
            _timeIcon.Y = (_middleContainer.Height - _timeIcon.Height) / 2f;
            _timeIcon.Tint(11857657u);
            _timeContainer.AddChild(_timeIcon);


            _time = new Textfield();
            // Half of what remains after removing 200 from the background width, so the time and
            // storage groups can sit side by side.
            _time.Width = (_bg.Width - 200) / 2f;
            _time.Height = _timeIcon.Height;
            _time.FontSize = 42;
            _time.FontName = "rajdhani_semibold";
            _time.TextColor = 11857657u;
            _time.AntiSpillType = AntiSpillType.None;
            _time.Align = TextFormatAlign.Left;
            _time.VAlign = TextFormatVAlign.Bottom;
            _time.Multiline = false;
            _time.Text = "00:00";
            _timeContainer.AddChild(_time);
            // Placed after the icon's scaled width is known, leaving a 10-pixel gap between icon
            // and text.
            _time.X = _timeIcon.Width + _middleMargins;

            _storageContainer = new ContainerControl();
            _middleContainer.AddChild(_storageContainer);

            _storageIcon = new BitmapBase(common.icon_storage, false, 50f, 50f);
            _storageIcon.Height = 40;
            _storageIcon.ScaleX = _storageIcon.ScaleY;
            _storageIcon.Tint(11857657u);
            _storageContainer.AddChild(_storageIcon);

            _ownedAmount = new Textfield();
            _ownedAmount.Width = (_bg.Width - 200) / 2;
            _ownedAmount.Height = _storageIcon.Height;
            _ownedAmount.FontSize = 42;
            _ownedAmount.FontName = "rajdhani_semibold";
            _ownedAmount.TextColor = 11857657u;
            _ownedAmount.AntiSpillType = AntiSpillType.None;
            _ownedAmount.Align = TextFormatAlign.Left;
            _ownedAmount.VAlign = TextFormatVAlign.Bottom;
            _ownedAmount.Multiline = false;

            _storageContainer.AddChild(_ownedAmount);

            _ownedAmount.Text = "3";

            // Same icon, gap and text arrangement as the time group, measured from the storage
            // icon's X.
            _ownedAmount.X = _storageIcon.X + _storageIcon.Width + _middleMargins;

            _middleInfoLayout = new HorizontalLayout();
            _middleInfoLayout.HAnchor = HorizontalAnchor.Center;
            _middleInfoLayout.VAnchor = VerticalAnchor.Bottom;
            _middleInfoLayout.Container = _middleContainer;

            // Arranges the time and storage groups in a row, centred horizontally and anchored to
            // the bottom of the middle container.
            _middleInfoLayout.UpdateLayout();

            _findButton = CreateFindButton();
            // Centres the button horizontally on the background. Its Y is the background height
            // minus 110.
            _findButton.X = _bg.X + _bg.Width * 0.5f - _findButton.Width * 0.5f;
            _findButton.Y = _bg.Height - _topMargins - 10;
            _findButton.onClick += OnFindButton;
            AddChild(_findButton);
            // Starts hidden, and nothing in this class makes it visible.
            _findButton.Visible = false;
        }

        private void OnFindButton()
        {
            _onFind?.Invoke(_currentRecipe);
        }

        /// <summary>
        /// Only swaps the list and callback; nothing on screen changes until the recipe overload
        /// runs again.
        /// </summary>
        public void SetContent(List<C.Gameplay.Buildings.Orders.Generic.OrderComponent> orderBuildings, Action<C.Gameplay.Utils.InteractableComponent.IAction> onFind)
        {
            _orderBuildings = orderBuildings;
            _onFind = onFind;
        }

        /// <summary>
        /// Call order matters: the building icons must be rebuilt before UpdateLayout, and the lock
        /// branch runs last so it can overwrite the time text set at the top.
        /// </summary>
        public void SetContent(C.Gameplay.Utils.InteractableComponent.IAction recipe, Game.Data.Generic.ELockState lockState, InventoryBridge inventory)
        {
            _currentRecipe = recipe;

            _name.Text = recipe.Name.ToLocalUpper();

            var token = recipe.Id.ToToken();

            _time.Text = UserInterface.Utilities.TextUtilities.FormatTime(recipe.Timer);
            _time.VAlign = TextFormatVAlign.Bottom;
            // Clears the previous recipe's icons so repeated calls do not pile them up.
            _buildingsContainer.RemoveAllChildren();
            // Only the first result token decides which buildings are shown, so the recipe needs
            // at least one result.
            Game.Data.Token first = recipe.Results[0].Token;

            // Keeps one icon per building type. For example, two garages with matching orders
            // still produce a single garage icon.
            List<Game.Data.Building.EType> addedBuildings = new List<Game.Data.Building.EType>();

            foreach (var building in _orderBuildings)
            {
                if (addedBuildings.Contains(building.Data.Type))
                    continue;

                // Orders in the Stocked state are skipped, and a building with null Orders counts
                // as having none.
                foreach (C.Gameplay.Buildings.Orders.Generic.OrderComponent.IOrder order in (building?.Orders ?? Enumerable.Empty<C.Gameplay.Buildings.Orders.Generic.OrderComponent.IOrder>()).Where(o => o.State != C.Gameplay.Buildings.Orders.Generic.OrderComponent.EOrderState.Stocked))
                {
                    // Null means this order's recipe does not contain the first result, so the
                    // next order is tried.
                    Game.Utils.TokenTables.ITokenTableEntry value = OrderEntry(order, first);

                    if (value == null)
                        continue;

                    // Only Garage, Harbour and Upgrade get icons. Any other type is neither drawn
                    // nor recorded in addedBuildings.
                    switch (building.Data.Type)
                    {
                        case Game.Data.Building.EType.Garage:
                            _buildingsContainer.AddChild(new BitmapBase("Menus/assets/png/newUIAssets/icons/garage_icon.png", false, 42, 42));
                            addedBuildings.Add(building.Data.Type);
                            break;

                        case Game.Data.Building.EType.Harbour:

                            _buildingsContainer.AddChild(new BitmapBase("Menus/assets/png/newUIAssets/icons/harbor_icon.png", false, 42, 42));
                            addedBuildings.Add(building.Data.Type);
                            break;

                        case Game.Data.Building.EType.Upgrade:

                            _buildingsContainer.AddChild(new BitmapBase(@"Menus/assets/png/newUIAssets/icons/upgrade_icon_recipe.png", false, 42, 42));
                            addedBuildings.Add(building.Data.Type);
                            break;
                    }

                    // Leaves this building's order loop after the first matching order, so a
                    // building yields at most one icon.
                    break;
                }
            }
            for (int i = 0; i < recipe.Cost.Count; i++)
            {
                RecipeCostToken child = _middleContainer.GetChildAt(i) as RecipeCostToken;

                Game.Data.Token costToken = recipe.Cost[i].Token;
                int amount = recipe.Cost[i].Amount;


                // Owned amount comes from the bridge's inventory. It falls back to the default
                // value when inventory or its Inventory is null.
                child.SetContent(costToken, amount, (inventory?.Inventory?.GetToken(recipe.Cost[i].Token.Id)).GetValueOrDefault(), Stage);
            }

            // Clears the unused slots up to index 3. The middle container must hold
            // RecipeCostToken children at every index from 0 to at least 3, and to Cost.Count
            // minus 1 when there are more costs.
            for (int j = recipe.Cost.Count; j < 4; j++)
            {
                RecipeCostToken recipeCostToken = _middleContainer.GetChildAt(j) as RecipeCostToken;
                recipeCostToken.SetContentEmpty();
            }

            // A recipe with no costs hides the whole middle section and uses the shorter layout
            // below.
            _middleContainer.Visible = recipe.Cost.Count > 0;

            // The width is fixed at 576. The height is 120 without costs and 256 with costs, and
            // UpdateLayout reapplies both sizes.
            if (recipe.Cost.Count <= 0)
            {
 
                Background.Size = new Vector2(Background.Size.X, 120f);
                AnchorBounds = new F.Rectangle(0, 0, 576f, 120);
            }
            else
            {
                Background.Size = new Vector2(Background.Size.X, 256f);
                AnchorBounds = new F.Rectangle(0, 0, 576f, 256f);
            }
            UpdateLayout();

            // Any non-zero lock state counts as locked and shows the unlock level.
            // LockedByProgression then replaces that text.
            if (lockState != 0)
            {
                TimerSprite.Img = "Menus/assets/png/newUIAssets/icons/cadena_icon_24.png";
                _time.Text = "menu.RECIPE_UNLOCK_LEVEL".LocString(recipe.Level.ToString()).ToLocalUpper();
                if (lockState == Game.Data.Generic.ELockState.LockedByProgression)
                {
                    C.PlayerProfile.PlayerProgressionComponent playerProg = GameExt.GetPlayerProgression(Game.GameDll.World);
                    // Looks up the player's car entry whose token id equals the recipe id. The
                    // code below expects such an entry to exist.
                    var carInfo = playerProg.CarInfos.Where(c => c.Data.Token.Id == recipe.Id);
                    var info = carInfo.FirstOrDefault();
                    int amountRemaining = 0;
                    // Only the first entry of the next-rank cost table is compared with the
                    // inventory. An empty table leaves the remaining amount at 0.
                    if(info.NextRankCostTable.Count > 0)
                    {
                       var ii = info.NextRankCostTable[0];
                       int amo = C.PlayerProfile.ProfileComponentsExtension.GetInventoryProfile(Game.GameDll.World).GetToken(ii.Token.ID);
                        // Required minus owned: needing 10 and owning 3 gives 7. Owning more than
                        // required gives a negative number.
                        amountRemaining = ii.Amount - amo;
                    }

                    // More than 5 remaining uses the ABOVE_5 key. Exactly 5, fewer, zero or a
                    // negative count uses the BELOW_5 key.
                    _time.Text = amountRemaining > 5 ? "menu.BLUEPRINT_REQUIRED_ABOVE_5_UNLOCK".LocString(amountRemaining).ToLocalUpper() : "menu.BLUEPRINT_REQUIRED_BELOW_5_UNLOCK".LocString(amountRemaining).ToLocalUpper();
                }
            }
            else
            {
                // Unlocked recipes show the countdown icon and keep the formatted time set above.
                TimerSprite.Img = "Menus/assets/png/newUIAssets/icons/countdown_icon_32.png";
            }

            // The size is forced to 24 by 24 after either image is assigned, so both icons render
            // the same size.
            TimerSprite.Size = new Vector2(24f, 24f);
        }

        /// <summary>
        /// Linear search returning the first entry whose token id matches. A null Recipe is treated
        /// as empty, and no match returns null.
        /// </summary>
        private T.ITokenTableEntry OrderEntry(C.Gameplay.Buildings.Orders.Generic.OrderComponent.IOrder order, Game.Data.Token token)
        {
            foreach (T.ITokenTableEntry recipe in (IEnumerable<T.ITokenTableEntry>)order.Recipe ?? Enumerable.Empty<T.ITokenTableEntry>())
            {
                if (recipe.Token.Id == token.Id)
                {
                    return recipe;
                }
            }

            return null;
        }

        private bool EnoughTokens(T.ITokenTableEntry orderEntry, int ownedAmount)
        {
            // Equality counts as enough: owning 3 with 3 required returns true.
            return ownedAmount >= orderEntry.Amount;
        }

        /// <summary>
        /// Builds a container holding the building's upper-cased name, then shrinks its bounds to
        /// fit the rendered text.
        /// </summary>
        private ContainerControl CreateOrderBuilding(float width, float height, C.Gameplay.Buildings.Orders.Generic.OrderComponent building, bool enoughTokens)
        {
            ContainerControl containerControl = new ContainerControl();
            containerControl.AnchorBounds = new F.Rectangle(0f, 0f, width, height);
            Textfield textfield = new Textfield();
            textfield.Width = width;
            textfield.Height = 45f;
            textfield.FontSize = 35;
            textfield.FontName = "Raleway_SemiBoldItalic";
            textfield.TextColor = (uint)11923451F;
            textfield.AntiSpillType = AntiSpillType.None;
            textfield.Align = TextFormatAlign.Center;
            textfield.VAlign = TextFormatVAlign.Bottom;
            textfield.Text = (building.Data.Name).ToLocalUpper();
            containerControl.AddChild(textfield);
            // Bounds are set after the text so their height follows the real text height minus 4,
            // replacing the height passed in.
            containerControl.AnchorBounds = new F.Rectangle(0f, 0f, width, textfield.TextHeight - 4);
            textfield.Height = textfield.TextHeight;
            return containerControl;
        }

        private FancyButton CreateFindButton()
        {
            // A nine-slice button 120 wide and _topMargins (100) high, with an empty label. The
            // icon added below is its only content.
            FancyButton button = MenuUtils.CreateNineSliceButton(120f, (int)_topMargins, "Menus/assets/png/" + common.btn_generique_blue, default, 40, 0x3A3532u, TextFormatAlign.Center, "");

            var img = new BitmapBase();
            img.Img = common.icon_find;
            img.Height = 60;
            img.ScaleX = img.ScaleY;
            // Centres the scaled 60-high icon on the point (60, 50), the middle of the 120 by 100
            // button.
            img.X = (60 - img.Width * 0.5f);
            img.Y = (50 - img.Height * 0.5f);

            img.Tint(16777215);
            // The icon ignores the mouse so that clicks on it reach the button underneath.
            img.MouseChildren = img.MouseEnabled = false;

            button.additionalContent.AddChild(img);

            return button;
        }
    }
}
