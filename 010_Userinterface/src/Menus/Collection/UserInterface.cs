/*
 * Builds menu-screen pieces on a Flash-style display list: a collection tab button that swaps its
 * highlight and label color when selected, a slide-based WhatsNewMenu, a text-sizing template
 * layout and a base class for store bundles with scale animations. WhatsNewMenu builds its
 * controls in Init, fills its slide manager from a data table in OnPush, and on each Next click
 * either advances or closes. OnPush and OnRemovedFromStack pair up to block and then restore input
 * on the freemium bar layer. CollectionTabButton is split over two partial declarations, and its
 * constructor stores the size before Init draws with it. BaseBundle keeps one tween handle shared
 * by its animations and stops it when removed from stage.
 */
namespace UserInterface.Menus.Collection
{
    using Ixtarex.Engine.UI.Flash.Display;
    public class CollectionPageContainer : Sprite
    {
    }
}
namespace UserInterface.Menus.Collection
{
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Geom;
    using UserInterface.Assets;
    using UserInterface.Controls;
    public partial class CollectionTabButton : Sprite
    {
        bool _selected;
        /// <summary>
        /// Setting true shows the highlight bitmap and switches the label to 0xFFFCED; setting
        /// false hides it and uses 0x6A6D7E. The visuals change only through this setter.
        /// </summary>
        public bool Selected
        {
            get
            {
                return this._selected;
            }

            set
            {
                this._selected = value;
                this._selectedBg.Visible = this._selected;
                if (value)
                {
                    this._label.TextColor = (uint)0xFFFCED;
                }
                else
                {
                    this._label.TextColor = 0x6A6D7E;
                }
            }
        }

        /// <summary>
        /// Filled backing rectangle; its Width drives the highlight and label widths in Init.
        /// </summary>
        Sprite bounds;
        BitmapBase _selectedBg;
        TextBase _label;
        /// <summary>
        /// Holds the string last passed to SetContent; null until then.
        /// </summary>
        public string Data
        {
            get { return _data; }
        }

        float _height;
        float _width;
        string _data;
        /// <summary>
        /// The size must be stored before Init runs, because Init reads _height for the backing
        /// rectangle and highlight. MouseChildren is set false after Init so the background and
        /// label do not take mouse events themselves.
        /// </summary>
        public CollectionTabButton(float width, float height)
        {
            _height = height;
            _width = width;

            Init();
            this.MouseChildren = false;
        }
    }
}
namespace UserInterface.Menus.Collection
{
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Events;
    using Ixtarex.Engine.UI.Flash.Geom;
    using Ixtarex.Engine.UI.Flash.Text;
    using Ixtarex.Engine.UI.Layout;
    using Ixtarex.Engine.UI.Sprites;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UserInterface.Assets;
    using UserInterface.Controls;
    using UserInterface.Utilities;
    public partial class CollectionTabButton : Sprite
    {
        /// <summary>
        /// Stores the value for Data and shows it as the label text. The label keeps the width and
        /// Y set in Init, so its vertical centering is not recomputed for the new text.
        /// </summary>
        public void SetContent(string carCollection)
        {
            _data = carCollection;
            this._label.Text = carCollection;
        }

        void Init()
        {
            // The backing is drawn 365 wide, whatever width the constructor received, and as tall
            // as the stored height.
            bounds = new Sprite();
            bounds.Graphics.BeginFill(0x353942);
            bounds.Graphics.DrawRect(0, 0, 365, _height);
            bounds.Graphics.EndFill();
            this.AddChild(bounds);

            _selectedBg = new BitmapBase();
            _selectedBg.Img = shop.tab_button_ON;
            _selectedBg.Height = _height;
            // The highlight reaches 50 past the backing, so it is 415 wide. It starts hidden to
            // match the initial false Selected.
            _selectedBg.Width = bounds.Width + 50;
            this.AddChild(_selectedBg);
            _selectedBg.Visible = false;

            _label = new TextBase();
            _label.Name = "_label";
            // Inset 50 from the left and 50 narrower than the backing, the label is 315 wide.
            _label.Width = bounds.Width - 50;
            _label.FontName = "rajdhani_semibold";
            _label.Align = TextFormatAlign.Left;
            _label.Text = "LABEL";
            _label.FontSize = 35;
            // This is the selected color; the label keeps it until Selected is assigned, even
            // though the highlight starts hidden.
            _label.TextColor = 0xFFFCED;
            _label.X = 50;
            // Centers the text vertically. For a height of 80 and a text height of 30, Y is 40 -
            // 15 = 25. The height measured is that of the placeholder LABEL at 35 points.
            _label.Y = (bounds.Height * 0.5f) - (_label.TextHeight * 0.5f);

            this.AddChild(_label);
        }
    }
}
namespace UserInterface.Menus.WhatsNew
{
    using Ixtarex.Engine.UI.Animation;
    using Ixtarex.Engine.UI.Animation.Easing;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Geom;
    using Ixtarex.Engine.UI.Layout;
    using Ixtarex.Engine.UI.Sprites;
    using Game.Components.PlayerProfile;
    using Game.Utils;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UserInterface.Bridges;
    using UserInterface.Components.Generic;
    using UserInterface.Controls;
    using UserInterface.Popups.RaceTutorial;
    using UserInterface.Utilities;
    using UserInterface.Widgets;

    /// <summary>
    /// Plays a sequence of slides chosen by a slide ID passed on push, with dot pagination and one
    /// button that advances and finally closes the menu.
    /// </summary>
    public class WhatsNewMenu : MenuBase
    {
        private SlidesManager _slideManager;
        private ContainerControl _mainContainer;
        private Game.Data.TutoSlider _sliderData;
        DotPagination _dotPagination;
        FancyButton _nextButton;

        public WhatsNewMenu() { }

        protected override void Init()
        {
            base.Init();

            var viewport = LocalViewport;
            // A black rectangle over the whole viewport at 0.6 alpha dims whatever lies under the
            // menu.
            var overlay = new RectangleSprite(viewport, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1, -1, -1);
            overlay.Alpha = 0.6f;
            AddChild(overlay);

            _mainContainer = new ContainerControl();
            // Full viewport width. The height keeps a ratio of 800 to 1920 with the width, so a
            // 1920-wide viewport gives 800.
            _mainContainer.AnchorBounds = new(0, 0, viewport.Width, 800 * (viewport.Width / 1920));
            _mainContainer.HAnchor = HorizontalAnchor.Center;
            _mainContainer.VAnchor = VerticalAnchor.Center;
            AddChild(_mainContainer);

            // The slide manager is sized from the container's bounds, so it has to be created
            // after those bounds are set.
            _slideManager = new SlidesManager(_mainContainer.AnchorBounds.Width, _mainContainer.AnchorBounds.Height);
            _mainContainer.AddChild(_slideManager);
            _slideManager.HasDelay = false;
            _slideManager.IsPos = true;
            _slideManager.EaseIn = Quartic.EaseOut;
            _slideManager.EaseOut = Quartic.EaseOut;
            _slideManager.AnchorReference = AnchorReference.Parent;
            _slideManager.HAnchor = HorizontalAnchor.Center;
            _slideManager.VAnchor = VerticalAnchor.Center;
            // OnSlideChange keeps the pagination dots and the button label in step with slide
            // moves.
            _slideManager.OnSlideChange += OnSlideChange;

            _dotPagination = new ();
            _dotPagination.AnchorBounds = new(0,0,160,32);
            _mainContainer.AddChild(_dotPagination);
            _dotPagination.AnchorReference = AnchorReference.Parent;
            _dotPagination.HAnchor = HorizontalAnchor.Center;
            _dotPagination.VAnchor = VerticalAnchor.Bottom;
            _dotPagination.Padding = new(0, 0, 80, 0);
            
            _nextButton = MenuUtils.CreatePlainColorButton("menu.NEXT".LocString(), 34, 200 * 2, 80, -1, -1, 0xFFFFFF, 0x061A32);
            _nextButton.AnchorReference = AnchorReference.Parent;
            _nextButton.HAnchor = HorizontalAnchor.Right;
            _nextButton.VAnchor = VerticalAnchor.Bottom;
            _nextButton.Padding = new(0, 32 * 2, 32 * 2, 0);
            _mainContainer.AddChild(_nextButton);
            _nextButton.onClick += OnClickNext;
        }

        /// <summary>
        /// Before the last slide, each click advances one slide. On the last slide it marks the new
        /// content as seen on the player profile and then removes this menu type from the menu
        /// stack.
        /// </summary>
        private void OnClickNext()
        {
            if(!_slideManager.IsAtEnd)
            {
                _slideManager.Next();
            }
            else
            {
                var profile = Game.GameDll.World.GetPlayerProfile();
                profile.SetNewContentSeen();
                MenuStack.Remove(typeof(WhatsNewMenu));
            }
        }
        /// <summary>
        /// Receives the new slide index from the slide manager. When the last slide is reached, the
        /// button's child named Label gets the localized OK text. If that child is missing or is
        /// not a TextBase, the text is left unchanged.
        /// </summary>
        void OnSlideChange(int index)
        {
            _dotPagination.Index = index;

            if (_slideManager.IsAtEnd)
            {
                var lbl = _nextButton.additionalContent.GetChildByName("Label") as TextBase;
                if(lbl != null)
                {
                    lbl.Text = "menu.OK".LocString();
                }
            }
        }

        /// <summary>
        /// Called by Menu Stack Manager when we are pushing a new menu on stack
        /// </summary>
        /// <param name="sender">MenuStackManager</param>
        /// <param name="e">Contains menu that was pushed</param>
        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);

            // The push parameter is read as the slide ID; a non-string parameter yields null.
            string slideTableID = e.Param as string;
            // Input on the freemium bar layer stays blocked while this menu is shown;
            // OnRemovedFromStack turns it back on.
            Root.LayerFreemiumBar.MouseChildren = Root.LayerFreemiumBar.MouseEnabled = false;

            // Takes the first table row whose SlideID matches. FirstOrDefault returns null when
            // none does, and the loop below then throws NullReferenceException, so the ID must
            // exist in TutoSlides.
            _sliderData = Game.Data.TutoSlides.Table.Where(ts => ts.SlideID == slideTableID).FirstOrDefault();
            _slideManager.Cycle = false;
            for (int i = 0; i < _sliderData.SlideTable.Count; i++)
            {
                // One slide is created per row of the matched entry's SlideTable, in table order,
                // from that row's UI template file.
                var sd = DisplayObject.CreateFromFile(_sliderData.SlideTable[i].UITemplatePath) as BaseSlide;
                _slideManager.AddSlide(sd, false);
            }

            // The dot count is read after every slide has been added, so the number of dots equals
            // the slides just loaded.
            _dotPagination.Count = _slideManager.Count;
            _slideManager.ResetSlide();

            Interactions.StateChanged(Game.Tutorial.MenusTypes.WHATS_NEW, MenuInteractions.MenuStates.Shown);
        }

        /// <summary>
        /// Called by Menu Stack Manager when we are removing menu from stack
        /// </summary>
        /// <param name="actionArgs">Contains menu that was removed</param>
        public override void OnRemovedFromStack(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnRemovedFromStack(actionArgs);
            Root.LayerFreemiumBar.MouseChildren = Root.LayerFreemiumBar.MouseEnabled = true;
            Interactions.StateChanged(Game.Tutorial.MenusTypes.WHATS_NEW, MenuInteractions.MenuStates.Hidden);
        }

    }
}
namespace UserInterface.Menus.WhatsNew
{
    using Ixtarex.Engine.UI.Animation;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Flash.Display;
    using System.ComponentModel;
    using UserInterface.Controls;

    /// <summary>
    /// The UIAsset attribute names the template file for this control.
    /// </summary>
    [UIAsset("Menus/UITemplates/whats_new/unlock_cars_layout.ui")]
    public class UnlockCarsLayout : ContainerControl
    {
        [Category("Sprites")]
        public ContainerControl TextContainer
        {
            get; set;
        }

        [Category("Sprites")]
        public TextBase Text1
        {
            get; set;
        }

        [Category("Sprites")]
        public TextBase Text2
        {
            get; set;
        }
        public UnlockCarsLayout()
        {
            // Init is never unsubscribed, so it runs each time the layout is added to the stage.
            AddedToStage += Init;
        }

        /// <summary>
        /// Each text field gets its measured text width plus 10, and the container gets the larger
        /// raw text width without that margin. For text widths 120 and 200 the fields become 130
        /// and 210 wide and the container 200, keeping its X, Y and height. UpdateLayout runs even
        /// when one of the three parts is null.
        /// </summary>
        void Init(object sender, System.EventArgs e)
        {
            // Update text field width depending on cars length
            if (Text1 != null && Text2 != null && TextContainer != null)
            {
                Text1.Width = Text1.TextWidth + 10;
                Text2.Width = Text2.TextWidth + 10;
                int containerWidth = System.Math.Max(Text1.TextWidth, Text2.TextWidth);
                TextContainer.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(TextContainer.X, TextContainer.Y, containerWidth, TextContainer.Height);
            }

            UpdateLayout();
        }
    }
}
namespace UserInterface.Menus.Store
{
    using Ixtarex.Engine.UI.Animation;
    using Ixtarex.Engine.UI.Animation.Easing;
    using Ixtarex.Engine.UI.Controls;
    using Game;
    using Game.Components.CRM;
    using Game.Data;
    using Game.Utils;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UserInterface.Bridges;
    using UserInterface.Components.Generic;
    using UserInterface.Controls;
    using UserInterface.Utilities;
    using UserInterface.Widgets;

    /// <summary>
    /// Base for store bundle views. Subclasses override the SetContent overloads they need, since
    /// the defaults here do nothing, and this class supplies centered scale animations through one
    /// shared tween.
    /// </summary>
    public class BaseBundle : ContainerControl
    {
        protected Tween _bounce;
        public BaseBundle()
        {
            // A centered pivot makes the scale tweens grow and shrink around the bundle's middle
            // rather than a corner.
            base.NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f);
            RemovedFromStage += Destroy;
        }

        /// <summary>
        /// Unsubscribes itself on the first removal from stage and stops any running tween; a later
        /// removal does not call it again.
        /// </summary>
        private void Destroy(object sender, EventArgs e)
        {
            RemovedFromStage -= Destroy;
            _bounce?.Stop();
        }

        public virtual void SetContent(List<GameBundleItemData> data)
        {
        }

        public virtual void SetContent(List<GameBundleItemData> data, Action<GameItemData> onBuy, Action<GameBundleItemData> onInfo)
        {
        }

        public virtual void SetContent(List<GameItemData> data)
        {
        }

        public virtual void SetContent(GameItemData data)
        {
        }

        public virtual void SetContent(GameItemData data, Action<GameItemData> onBuy, Action<GameBundleItemData> onInfo)
        {
        }

        public void Bump()
        {
            // Any tween held in _bounce, including a looping one from StartSinAnim, is stopped
            // before the scale is reset to 0, so the old tween and the new one don't both drive
            // the scale.
            _bounce?.Stop();
            var scale = ScaleX;
            ScaleX = ScaleY = 0f;
            // 750 is the tween duration passed to Tween.To. The easing is ZensavexBack, so the
            // scale overshoots 1 before settling on exactly 1.
            _bounce = Tween.To(this, 750, new TweenProperties(new { ScaleX = 1f, ScaleY = 1f }, 0f, ZensavexBack));
        }

        /// <summary>
        /// Parameters follow the usual easing order: elapsed time t, start b, change c and duration
        /// d. It evaluates a quintic in n = t / d, reusing t as n so squared is n² and cubed n³.
        /// The coefficients sum to 1, so n = 0 gives b and n = 1 gives b + c. At n = 0.5 the factor
        /// is about 1.073, so a Bump is already past full scale halfway through.
        /// </summary>
        private double ZensavexBack(double t, double b, double c, double d)
        {
            double n = t / d;
            t = n;
            double squared = n * t;
            double cubed = squared * t;
            return b + (c * (((((3.65 * cubed) * squared) + ((-15.0475 * squared) * squared)) + (24.795 * cubed)) + ((-19.995 * squared) + (7.5975 * t))));
        }

        /// <summary>
        /// Same quintic shape with a larger overshoot: at n = 0.5 the factor is about 1.534,
        /// against about 1.073 for ZensavexBack.
        /// </summary>
        private double SuperBack(double t, double b, double c, double d)
        {
            double n = t / d;
            t = n;
            double squared = n * t;
            double cubed = squared * t;
            // Same quintic form as ZensavexBack. Here the coefficients also sum to 1 (5.095 - 12.19
            // + 15.095 - 15 + 8), so it also ends on b + c.
            return b + (c * (((((5.095 * cubed) * squared) + ((-12.19 * squared) * squared)) + (15.095 * cubed)) + ((-15 * squared) + (8 * t))));
        }

        /// <summary>
        /// Tweens the scale to 1 over 800 with a sine in-out ease. Yoyo and Loop make it swing
        /// between the starting scale and 1 repeatedly until Bump or Destroy stops it.
        /// </summary>
        private void StartSinAnim(object sender)
        {
            _bounce = Tween.To(this, 800, new TweenProperties(new { ScaleX = 1.0f, ScaleY = 1.0f }, 0f, Sine.EaseInOut));
            _bounce.Yoyo = true;
            _bounce.Loop = true;
        }
    }
}
