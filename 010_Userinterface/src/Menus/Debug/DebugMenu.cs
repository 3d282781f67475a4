/*
 * Adds a touch-opened debug menu for developer profiles in non-retail builds. DebugMenuButton
 * toggles it: a tap pops the menu if it is on top of the menu stack; otherwise it pushes one if
 * none exists, then links itself to the menu and passes on its Category. DebugMenu sizes its
 * button list when initialised and, on losing focus, writes its current Category back to the
 * linked button so the next open restores it. ActionButton is a fixed 90x90 labelled panel that is
 * visible only while on stage.
 */
using System;

using Ixtarex.Engine;

using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

using Game.Components.PlayerProfile;

using UserInterface.Controls;

namespace UserInterface.Menus.Debug
{    
	class DebugMenu : Ixtarex.Engine.UI.Diagnostics.DebugMenu
    {
        /// <summary>
        /// Set by the button's tap handler; while null, FocusOut has no button to write the
        /// category back to.
        /// </summary>
        internal DebugMenuButton MenuButton { get; set; } = null;
        
		public DebugMenu() : base()
        {
            IsKeepingBelowVisible = true;

            //Made UI elements a bit bigger for easy interaction 
            MenuScale = 1.5f;
        }

        protected override void Init()
        {
            base.Init();
            

            // Relies on the base menu's child order: index 1 is the options list and index 3 the
            // buttons list; if either cast fails, the whole resize step is skipped.
            ScrollableListView viewlist_options = GetChildAt(1) as ScrollableListView;
            ScrollableListView viewlist_buttons = GetChildAt(3) as ScrollableListView;

            if (viewlist_buttons != null && viewlist_options != null)
            {
                //tabo menu, need to know how many buttons at a time to display
                Rectangle rect = new Rectangle(0, 0, Stage.LocalViewport.Width * MenuScale, 50 * MenuScale);

                // Space taken above the button list: options top plus one row height plus a 10
                // margin; e.g. with MenuScale 1.5 the row is 75, so options at Y 20 give 105,
                // leaving 975 on a 1080-high viewport.
                float verticalSpace = viewlist_options.Y + rect.Height + 10f;

                Rectangle rect_list = new Rectangle(0, 0, Stage.LocalViewport.Width * MenuScale, Stage.LocalViewport.Height - verticalSpace);
                
                viewlist_buttons.Setting.ViewBounds = rect_list;
                viewlist_buttons.Setting.ListBounds = rect_list;

                // Integer division: a 1920-wide viewport at scale 1.5 gives 1280 / 400 = 3 buttons
                // per step; widths under 400 * MenuScale give 0.
                viewlist_buttons.Setting.IndexIncrements = (int)(Stage.LocalViewport.Width / MenuScale) / 400;
            }
            

            FocusIn += DebugMenu_FocusIn;
            FocusOut += DebugMenu_FocusOut;
        }

        private void DebugMenu_FocusIn(object sender, EventArgs e)
        {
            // Turns on mouse input for the whole stage while the menu has focus; the focus-out
            // handler does not change it.
            Stage.MouseChildren = true;
            Stage.MouseEnabled = true;
        }

        private void DebugMenu_FocusOut(object sender, EventArgs e)
        {
            //Update parent menu button
            if (MenuButton != null)
            {
                // Keeps the menu's last chosen category on the button, so AssignParent reapplies
                // it on the next open.
                MenuButton.Category = Category;
            }
        }
	}

    class DebugMenuButton : ButtonBase
    {
        string text_;
        public string Text
        {
            get
            {
                // Only null triggers the type-name fallback; an empty string is returned
                // unchanged.
                if( text_ == null )
                    text_ = GetType().Name;

                return text_;
            }
        }

        internal string Category { get; set; } = string.Empty;


        const float X_SIZE = 300f;
        const float Y_SIZE = 80f;
        public DebugMenuButton()
        {
            Func<string, BitmapBase> getBack = (string asset) => 
            {
                BitmapBase img = new BitmapBase(asset);
                // Scales any asset to exactly 300x80; e.g. a 600x40 image gets ScaleX 0.5 and
                // ScaleY 2.
                img.ScaleX = X_SIZE / img.Width;
                img.ScaleY = Y_SIZE / img.Height;
                img.Alpha = 0.4f;
                return img;
            };

            Action<DisplayObject> formatText = (DisplayObject parent) =>
            {
                Textfield.Width = parent.Width;
                Textfield.Height = parent.Height;
                Textfield.X = parent.X;
                Textfield.Y = parent.Y;
                Textfield.FontSize = 50;
                Textfield.Align = TextFormatAlign.LEFT;
                Textfield.VAlign = TextFormatVAlign.MIDDLE;
            };

            //create back behind text field
            BitmapBase back = getBack(Assets.debug.ProgressBar_Backg);
            back.Alpha = 0.00001f;//avoid zero alpha, keep it nearly invisible
            // Index 0 places the backing beneath everything else in mc_content.
            mc_content.AddChildAt(back, 0);
            AddedToStage += OnAdded;
            RemovedFromStage += OnRemoved;


            // The text field copies the backing's size and position, so it covers the same 300x80
            // area.
            formatText(back);
            text_ = "";
            Name = LabelID = Text;
        }


        private void OnAdded(object sender, EventArgs args)
        {
            // Paired with OnRemoved, so the tap handler is attached only while the button is on
            // stage.
            TouchTap += OnTap;
            Visible = true;
            Anchor(Ixtarex.Engine.UI.Layout.HorizontalAnchor.RIGHT, 0f);
            HPadding = -30f;
            Anchor(Ixtarex.Engine.UI.Layout.VerticalAnchor.TOP, 0f);
        }

        private void OnRemoved(object sender, EventArgs args)
        {
            Visible = false;
            TouchTap -= OnTap;
        }

        private void OnTap(object sender, TouchEventArgs touchEvent)
        {
            // A missing world or profile counts as not a developer.
            bool isDeveloper = Game.GameDll.World?.GetPlayerProfile()?.IsDeveloper ?? false;

            if (!Game.Utils.GameUtils.IsRetailBuild() && isDeveloper)
            {
                Func<DebugMenu> GetMenu = () => Root?.MenuStack?.GetMenuByType<DebugMenu>();

                Action OpenOrCreateMenu = () =>
                {
                    if (GetMenu() == null)
                    {
                        Root?.MenuStack?.Push(typeof(DebugMenu));
                    }
                };


                Action AssignParent = () =>
                {
                    DebugMenu menu = GetMenu();
                    if (menu != null)
                    {
                        menu.MenuButton = this;
                        if (!string.IsNullOrWhiteSpace(Category))
                        {
                            menu.Category = Category;
                        }
                    }
                };


                // A second tap closes the menu when it is on top; if a debug menu exists but is
                // not on top, nothing is pushed and only the link and category are reapplied.
                if (Root?.MenuStack?.Top is DebugMenu)
                {
                    Root.MenuStack.Pop();
                }
                else
                {
                    OpenOrCreateMenu();
                    // Must run after OpenOrCreateMenu so GetMenu finds the newly pushed menu; a
                    // blank Category leaves the menu's own category in place.
                    AssignParent();              
                }
            }
        }
    }

    class ActionButton : Control
    {
        internal ActionButton(ButtonType type, string text = null, float X = 0, float Y = 0)
        {
            // The background and label both take their size from these 90x90 bounds.
            AnchorBounds = new Rectangle(0, 0, 90, 90);
            Name = type.ToString();
            BitmapBase Bg = new BitmapBase(Assets.common.panel_bg);
            Bg.Width = AnchorBounds.Width;
            Bg.Height = AnchorBounds.Height;
            AddChild(Bg);

            Textfield label = new Textfield();
            label.Width = AnchorBounds.Width;
            label.Height = AnchorBounds.Height;
			   label.FontSize = 50;
            label.FontName = "rajdhani_semibold";
            label.TextColor = (uint)0x3A3532;
            label.AntiSpillType = AntiSpillType.None;
            label.Align = TextFormatAlign.CENTER;
            label.VAlign = TextFormatVAlign.MIDDLE;
            AddChild(label);

            if (!string.IsNullOrWhiteSpace(text))
            {
                label.Text = text;
            }

            // Stays hidden until added to the stage; the handlers below show it on add and hide it
            // on removal.
            Visible = false;            

            AddedToStage += (object sender, EventArgs args) => 
            {
                Visible = true;
            };
            RemovedFromStage += (object sender, EventArgs args) =>
            {
                Visible = false;
            };
        }

        /// <summary>
        /// Only the member name is read here, through ToString for the control's Name.
        /// </summary>
        internal enum ButtonType
        {
            Confirm = 0,
            Cancel = 2,
            Close = 4,
            Back = 8,
        }

        internal enum EventType
        {
            Open,
            Close,
        }
    }
}
