/*
 * Displays one progression goal as a card: a tinted background, the goal's masked image, its title
 * and description, a completion mark, a rewards button with a notification badge, and a full-size
 * button laid over everything. The constructor sizes every child from the static ItemWidth and
 * ItemHeight, so both must be set before any card is created. SetContent fills the card from an
 * ITodo and chooses what is visible from its state and tasks. SetWidth later changes the width,
 * keeps the height, moves the children that depend on width and rebuilds the overlay button to
 * match.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game.Components.PlayerProfile;
using Game.Data.Generic;
using Game.Progression;
using System.Linq;
using Game.Utils;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.Specializations
{
    [FastAccess(false)]
    public class SpecializationSummary : Control
    {
        /// <summary>
        /// Callback shape that carries a selection flag, the card's index and the goal item behind
        /// the card.
        /// </summary>
        public delegate void OnTabSelected(bool IsSelected, int index, PlayerProgressionComponent.ITodo selected);

        public OnTabSelected TabSelected;

        private Textfield _title;
        private BitmapBase _titleBg;
        private BitmapBase _bottomBg;
        private BitmapBase _darkenScreen;
        private NineSliceSprite _bg;
        private BitmapBase _bgImage;
        private Sprite _specImageMask;
        private BitmapBase _checkmarkComplete;
        private ContainerControl _checkmarks;
        private HorizontalLayout _checkmarksLayout;
        private ContainerControl _locked;
        private Textfield _required;
        private TextBase _description;
        private Notification _notification;

        private FancyButton _viewRewardsButton;
        
        private const float _hMargins = 40f;
        private const float _vMargins = 20f;
        private const float _titleHeight = 80f;
        private const float _footerHeight = 100f;

        private const float _checkmarkSize = 40f;

        /// <summary>
        /// Snapshot of data.State taken in SetContent; it decides the "new" badge and the
        /// completion mark.
        /// </summary>
        private PlayerProgressionComponent.ETodoState _currentState;

        /// <summary>
        /// Shared by every instance and read only in the constructor; cards created before these
        /// are set get a zero-sized layout.
        /// </summary>
        public static float ItemWidth;
        public static float ItemHeight;

        public FancyButton ViewRewardsButton
        {
            get { return _viewRewardsButton; }
        }

        /// <summary>
        /// The setter also names the rewards button after the index as a decimal string, so index 3
        /// gives the name "3". It touches _viewRewardsButton, which the constructor creates, so
        /// setting Index is valid on any constructed card.
        /// </summary>
        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
                _viewRewardsButton.Name = value.ToString();
            }
        }

        /// <summary>
        /// Only stores the flag; nothing in this class redraws on a change.
        /// </summary>
        public bool Selected
        {
            get { return _selected; }
            set { _selected = value; }
        }

        /// <summary>
        /// Overlay the size of the card, rebuilt by SetWidth, so any reference to an earlier
        /// instance goes stale after a width change.
        /// </summary>
        public FancyButton button { get; private set; }
        public PlayerProgressionComponent.ITodo data { get; private set; }

        private int _index = 0;
        private bool _selected = false;

        /// <summary>
        /// Children are added back to front, as in the Flash display list, so the card's background
        /// sits lowest and the overlay button is added last to lie on top.
        /// </summary>
        public SpecializationSummary() : base()
        {
            float width = ItemWidth;
            float height = ItemHeight;

            AnchorBounds = new Rectangle(0, 0, width, height);

            _bg = new NineSliceSprite("./Menus/assets/png/" + Assets.specializations.background_main, width, height);
            AddChild(_bg);
            Colorize.Tint(_bg, 0x394254, 100);
            
            _bgImage = new BitmapBase();
            AddChild(_bgImage);

            // Rectangle filled with color 0 at full card size; SetContent sets its height and
            // makes it the image mask.
            _specImageMask = new Sprite();
            _specImageMask.Graphics.BeginFill(0);
            _specImageMask.Graphics.DrawRect(0f, 0f, width, height);
            _specImageMask.Graphics.EndFill();
            AddChild(_specImageMask);

            _titleBg = new BitmapBase();
            _titleBg.Img = Assets.common.bg_title_fade;
            _titleBg.Alpha = .85f;
            _titleBg.Width = width - 10f;
            _titleBg.Height = 55f;
            _titleBg.X = 5;
            _titleBg.Y = 3;
            AddChild(_titleBg);

            _bottomBg = new BitmapBase();
            _bottomBg.Img = Assets.specializations.pictureslot_gradient_top;
            _bottomBg.Width = width - 10f;
            _bottomBg.X = 5;
            // Negative ScaleY mirrors the gradient, so the image extends upward from its Y
            // position.
            _bottomBg.ScaleY = -1;
            _bottomBg.Y = 806;
            AddChild(_bottomBg);

            _title = new Textfield();
            _title.FontName = "rajdhani_semibold";
            _title.TextColor = 0xEAECF6;
            _title.X = 10f;
            _title.Y = 5;
            _title.Width = width - 10f;
            _title.Text = "brun";
            _title.Align = TextFormatAlign.LEFT;
            _title.VAlign = TextFormatVAlign.CENTER;
            _title.AntiSpillType = AntiSpillType.None;
            _title.FontSize = 40;
            AddChild(_title);

            _checkmarks = new ContainerControl();
            _checkmarks.AnchorBounds = new Rectangle(0, 0, width - _titleHeight, _checkmarkSize);
            _checkmarks.Name = "checkmarks";
            _checkmarks.X = 15;
            // Puts the checkmark row 15 below the title's measured text height, so it follows the
            // font size set above.
            _checkmarks.Y = _title.Y + _title.TextHeight + 15;
            AddChild(_checkmarks);

            _description = new TextBase();
            _description.FontName = "roboto_regular";
            _description.TextColor = 0xEAECF6;
            _description.Name = "_description";
            _description.X = 40;
            _description.Width = width - 40;
            _description.Align = TextFormatAlign.LEFT;
            _description.VAlign = TextFormatVAlign.BOTTOM;
            _description.AntiSpillType = AntiSpillType.None;
            _description.Multiline = true;
            _description.FontSize = 30;
            AddChild(_description);

            // Lays out _checkmarks' children from the right and bottom with 15 spacing; it only
            // runs when AddCheckmarks calls UpdateLayout.
            _checkmarksLayout = new HorizontalLayout();
            _checkmarksLayout.HSpacing = 15;
            _checkmarksLayout.HAnchor = HorizontalAnchor.RIGHT;
            _checkmarksLayout.VAnchor = VerticalAnchor.BOTTOM;
            _checkmarksLayout.Container = _checkmarks;
            
            _darkenScreen = new BitmapBase();
            _darkenScreen.Img = Assets.specializations.pictureslot_gradient_top;
            _darkenScreen.Height = height;
            _darkenScreen.Width = width;
            // Flipping the gradient and then moving it down by its own height keeps it inside
            // 0..height; with height 900 it covers 0 to 900, with the gradient reversed.
            _darkenScreen.ScaleY = -_darkenScreen.ScaleY;
            _darkenScreen.Y = _darkenScreen.Height;
            _darkenScreen.Visible = false;

            AddChild(_darkenScreen);

            // Panel as wide as the card and _titleHeight (80) tall; it holds a lock icon with the
            // requirement text below it.
            _locked = new ContainerControl();
            _locked.AnchorBounds = new Rectangle(0, 0, width, _titleHeight);
            _locked.X = 0;
            _locked.Visible = false;
            AddChild(_locked);

            var lockIcon = new BitmapBase(Assets.common.icon_lock);
            lockIcon.Height = _locked.AnchorBounds.Height;
            // Copies the scale that setting Height produced, so the icon keeps its aspect ratio.
            lockIcon.ScaleX = lockIcon.ScaleY;
            lockIcon.X = _locked.AnchorBounds.Width * .5f - lockIcon.Width * .5f;
            _locked.AddChild(lockIcon);
            Colorize.Tint(_locked, 0x74FFFA, 100);

            _required = new Textfield();
            _required.FontName = "rajdhani_semibold";
            _required.TextColor = 0xEAECF6;
            _required.Align = TextFormatAlign.CENTER;
            _required.AntiSpillType = AntiSpillType.None;
            _required.TextColor = 0x74FFFA;
            _required.FontSize = 45;
            _required.Text = "REQUIRES LIFE BOIIIIIIIIIIIIIIIIIII";
            _required.Multiline = false;
            _locked.AddChild(_required);
            _required.Width = _locked.AnchorBounds.Width;

            // The text is as wide as the panel, so X comes out 0 (400 * .5 - 400 * .5); centering
            // comes from the CENTER alignment.
            _required.X = _locked.AnchorBounds.Width * .5f - _required.Width * .5f;
            _required.Y = lockIcon.Height + 10f;

            // _locked.Height covers both the icon and the text, so the whole panel ends 16 above
            // the card's bottom edge.
            _locked.Y = height - _locked.Height - 16;

            _checkmarkComplete = new BitmapBase();
            _checkmarkComplete.Name = "_checkmarkComplete";
            _checkmarkComplete.Img = Assets.common.checkmark;
            // Bottom-right corner with a 10 margin; SetWidth recomputes X the same way.
            _checkmarkComplete.X = AnchorBounds.Width - _checkmarkComplete.Width - 10;
            _checkmarkComplete.Y = AnchorBounds.Height - _checkmarkComplete.Height - 10;
            AddChild(_checkmarkComplete);
            _checkmarkComplete.Visible = false;

            _viewRewardsButton = MenuUtils.CreateNineSliceButton(325f, 85f, "./Menus/assets/png/" + Assets.common.btn_generique_green, "menu.VIEW_REWARDS".LocString(), 38, 0x3A3532, TextFormatAlign.CENTER);
            // Centered horizontally and 15 above the bottom; a 500-wide card gives X = 500 * .5 -
            // 325 * .5 = 87.5.
            _viewRewardsButton.X = AnchorBounds.X + AnchorBounds.Width * .5f - _viewRewardsButton.Width * .5f;
            _viewRewardsButton.Y = AnchorBounds.Y + AnchorBounds.Height - _viewRewardsButton.Height - 15;

            AddChild(_viewRewardsButton);

            _notification = new Notification(60);
            // Badge sits at the button's right edge less 10, so it overlaps the top-right corner.
            _notification.X = _viewRewardsButton.X + _viewRewardsButton.Width - 10;
            _notification.Y = _viewRewardsButton.Y;
            AddChild(_notification);

            button = CreateButton();
            AddChild(button);
        }

        /// <summary>
        /// AnchorBounds is replaced first because the lines after it read the new width; the height
        /// stays _bg.Height. The locked panel becomes width minus 80 wide. The completion mark,
        /// rewards button and badge are placed again from the new width, and the overlay is rebuilt
        /// because CreateButton sizes itself from AnchorBounds.
        /// </summary>
        public void SetWidth(float width)
        {
            AnchorBounds = new Rectangle(0, 0, width, _bg.Height);
            
            _required.Width = _locked.AnchorBounds.Width - _required.X;

            _locked.AnchorBounds = new Rectangle(0, 0, width - _titleHeight, _titleHeight);
            _required.Width = _locked.AnchorBounds.Width - _required.X;

            _darkenScreen.Width = width;

            // Title and description lose _hMargins (40) from the new width.
            _description.Width = width - _hMargins;
            _title.Width = width - _hMargins;

            _specImageMask.Width = width;
            _bg.Width = width;
            _titleBg.Width = width;

            _checkmarkComplete.X = AnchorBounds.Width - _checkmarkComplete.Width - 10;
            _viewRewardsButton.X = AnchorBounds.X + AnchorBounds.Width * .5f - _viewRewardsButton.Width * .5f;
            _notification.X = _viewRewardsButton.X + _viewRewardsButton.Width - 10;
            RemoveChild(button);
            button = CreateButton();
            AddChild(button);
        }

        /// <summary>
        /// pData and its Data must be non-null, because their members are read without checks. The
        /// badge is on when the state is New or when any task is completed but not claimed.
        /// </summary>
        public void SetContent(PlayerProgressionComponent.ITodo pData)
        {
            data = pData;
            _currentState = data.State;
            _notification.SetValue(_currentState == PlayerProgressionComponent.ETodoState.New);
            // Tasks is an enumerable, so Count() and ElementAt run on every pass; the Visible test
            // skips the call once the badge is already set. With tasks [completed and claimed,
            // completed and unclaimed], the second one sets the badge.
            if (data.Progress != null && data.Progress.Tasks != null && data.Progress.Tasks.Count() != 0)
            {
                for (int i = 0; i < data.Progress.Tasks.Count(); i++)
                {
                    if (!_notification.Visible && data.Progress.Tasks.ElementAt(i).IsCompleted && !data.Progress.Tasks.ElementAt(i).IsClaimed)
                    {
                        _notification.SetValue(true);
                    }
                }
            }

            _title.Text = data.Data.Name;
            _description.Text = data.Data.Desc;

            // Must follow setting the text, because TextHeight is measured from it; the
            // description ends _vMargins (20) above the rewards button.
            _description.Y = _viewRewardsButton.Y - _description.TextHeight - _vMargins;
            
            _bgImage.Img = "";
            _bgImage.Img = data.Data.ImagePath;
            // Insets the image 5 on every side of the background.
            _bgImage.Width = _bg.Width - 10;
            _bgImage.Height = _bg.Height - 10;
            _bgImage.X = 5;
            _bgImage.Y = 5;

            // The mask keeps the full card width and takes the image's height, which clips the
            // image to the card.
            _specImageMask.Height = _bgImage.Height;

            _bgImage.Mask = _specImageMask;

            // Reset on every fill, so a card reused for another goal starts unlocked.
            _locked.Visible = false;

            // The rewards button shows only while the goal is open and not completed. It stays hidden
            // for Completed and Locked.
            _viewRewardsButton.Visible = (data.State == PlayerProgressionComponent.ETodoState.Started || data.State == PlayerProgressionComponent.ETodoState.ProgressUpdated || data.State == PlayerProgressionComponent.ETodoState.NotStarted || data.State == PlayerProgressionComponent.ETodoState.New);

            // The corner mark shows only for Completed.
            _checkmarkComplete.Visible = _currentState == PlayerProgressionComponent.ETodoState.Completed;
        }

        /// <summary>
        /// Rebuilds the checkmark row. NotStarted and New get one box per task, checked when the
        /// task is completed. Completed or Started with no Progress get three checked boxes. Any
        /// other state leaves the row empty. With null data the row is cleared and no layout runs.
        /// </summary>
        private void AddCheckmarks()
        {
            _checkmarks.RemoveAllChildren();

            if (data == null)
            {
                return;
            }
            if (data.State == PlayerProgressionComponent.ETodoState.NotStarted || data.State == PlayerProgressionComponent.ETodoState.New)
            {
                if (data.Progress != null && data.Progress.Tasks != null)
                {
                    foreach (var task in data.Progress.Tasks)
                    {
                        var checkmark = CreateCheckmark(_checkmarkSize, task.IsCompleted);
                        _checkmarks.AddChild(checkmark);
                    }
                }
            }
            else if ((data.State == PlayerProgressionComponent.ETodoState.Completed || data.State == PlayerProgressionComponent.ETodoState.Started)
                && data.Progress == null)
            {
                for (int i = 0; i < 3; i++)
                {
                    var checkmark = CreateCheckmark(_checkmarkSize, true);
                    _checkmarks.AddChild(checkmark);
                }
            }

            _checkmarksLayout.UpdateLayout();
        }

        /// <summary>
        /// Builds a box of size by size with the slot background offset 5,5; a checked box adds the
        /// checkmark at 0.45 scale at 10,5, tinted.
        /// </summary>
        private ContainerControl CreateCheckmark(float size, bool isChecked)
        {
            var checkmark = new ContainerControl();
            checkmark.AnchorBounds = new Rectangle(0, 0, size, size);

            var check = new BitmapBase(Assets.common.bg_slot_square);
            check.X = 5;
            check.Y = 5;
            checkmark.AddChild(check);

            if (isChecked)
            {
                var checkmarkImg = new BitmapBase(Assets.common.checkmark);
                Colorize.Tint(checkmarkImg, 0x00DCDC, 100);
                checkmarkImg.ScaleX = checkmarkImg.ScaleY = 0.45f;
                checkmarkImg.X = 10;
                checkmarkImg.Y = 5;
                checkmark.AddChild(checkmarkImg);
                Colorize.Tint(checkmarkImg, 0x00FFBA, 100);
            }

            return checkmark;
        }

        /// <summary>
        /// Reads AnchorBounds at the moment it is called, which is why SetWidth must set the new
        /// bounds before it calls this. selectedBg is the panel tinted with color 0 at half alpha,
        /// passed to FancyButton together with the empty selectedState container.
        /// </summary>
        private FancyButton CreateButton()
        {
            var selectedState = new ContainerControl();
            selectedState.AnchorBounds = new Rectangle(0, 0, this.AnchorBounds.Width, this.AnchorBounds.Height);

            var selectedBg = new NineSliceSprite("./Menus/assets/png/" + Assets.common.panel_bg, AnchorBounds.Width, AnchorBounds.Height);
            Colorize.Tint(selectedBg, 0, 100);
            selectedBg.Alpha = .5f;
            
            var button = new FancyButton(this.AnchorBounds.Width, this.AnchorBounds.Height,
                selectedState, selectedBg, selectedState, 0, null);

            return button;
        }
    }
}
