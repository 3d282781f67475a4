/*
 * Builds the top toolbar of a livery editor. It draws a shadow backdrop and lays out a top-right
 * row of six icon controls, then relays their clicks and toggle changes as the panel's public
 * events. The three toggles pass their new bool straight through. The rotate button steps an index
 * through a fixed list of five camera views and raises onNextView with the chosen View. Each
 * toggle is made from three ContainerControl states that share one background image and icon and
 * differ only by tint or half opacity.
 */
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Assets;


namespace UserInterface.Menus.CarCenter
{
    public class CustomLiveryTopPanel : Control
    {
        /// <summary>
        /// A camera preset made of a yaw, a pitch and a target offset. The setters are private, so
        /// the constructor is the only place its values are set.
        /// </summary>
        public class View
        {
            public string Name { get; private set; }
            public Angle Yaw { get; private set; }
            public Angle Pitch { get; private set; }
            public Vector3 TargetOffset { get; private set; }

            public View(string name, Angle yaw, Angle pitch, Vector3 targetOffset)
            {
                Name = name;
                Yaw = yaw;
                Pitch = pitch;
                TargetOffset = targetOffset;
            }
        }

        public FancyButton NextViewButton { get; private set; }
        public Toggle MirrorToggle { get; private set; }
        public Toggle CutoutToggle { get; private set; }
        public Toggle SeeThroughToggle { get; private set; }
        public FancyButton FlipButton { get; private set; }
        public FancyButton DeleteAllBtn { get; private set; }
        /// <summary>
        /// Filled at the end of the constructor; NextView indexes into it by position.
        /// </summary>
        public List<View> Views { get; private set; } = new List<View>();

        private ContainerControl _buttonContainer;
        /// <summary>
        /// Starts at -1 so the first press of the rotate button gives (-1 + 1) % 5 = 0, which
        /// selects the first view.
        /// </summary>
        private int _currentView = -1;

        public delegate void OnFlip();
        public delegate void OnToggleMirror(bool isOn);
        public delegate void OnToggleCutout(bool isOn);
        public delegate void OnToggleSeeThrough(bool isOn);
        public delegate void OnNextView(View view);
        public delegate void DeleteAll();

        public event OnFlip onFlip;
        public event DeleteAll OnDeleteAll;
        public event OnToggleMirror onToggleMirror;
        public event OnToggleCutout onToggleCutout;
        public event OnToggleSeeThrough onToggleSeeThrough;
        public event OnNextView onNextView;

        public CustomLiveryTopPanel(float width, float height)
        {
            // Set first because the button container copies these bounds, and the layout anchors
            // the row inside that container.
            AnchorBounds = new Rectangle(0, 0, width, height);

            BitmapBase bar = new BitmapBase();
            bar.Img = "Menus/assets/png/" + car_customization.shadow_icons;
            bar.Width = 1000;
            bar.Height = 320;
            // The 1000 by 320 backdrop is shifted 100 units up and left, so it extends past the
            // panel's own top-left corner.
            bar.X = bar.Y = -100;
            AddChild(bar);
            
            _buttonContainer = new ContainerControl();
            _buttonContainer.AnchorBounds = AnchorBounds;
            AddChild(_buttonContainer);

            var layout = new HorizontalLayout();
            layout.HAnchor = HorizontalAnchor.RIGHT;
            layout.VAnchor = VerticalAnchor.TOP;
            layout.HSpacing = 20;
            layout.Container = _buttonContainer;

            int width2 = 120;
            int height2 = 93;

            DeleteAllBtn = MenuUtils.CreateBitmapButton(width2, height2, "Menus/assets/png/" + car_customization.bg_icons, null, "Menus/assets/png/" + car_customization.icon_trash, 10f);
            // The null-conditional call makes a click without subscribers do nothing.
            DeleteAllBtn.onClick += () => OnDeleteAll?.Invoke();
            DeleteAllBtn.Name = "LiveriesColorDeleteAllButton";
            // Pointer events land on the button itself instead of on its child bitmaps; the same
            // is set on every control in the row.
            DeleteAllBtn.MouseChildren = false;
            _buttonContainer.AddChild(DeleteAllBtn);

            FlipButton = MenuUtils.CreateBitmapButton(width2, height2, "Menus/assets/png/" + car_customization.bg_icons, null, "Menus/assets/png/" + car_customization.icon_flip, 10f);
            FlipButton.onClick += () => onFlip?.Invoke();
            FlipButton.Name = "LiveriesColoFlipButton";
            FlipButton.MouseChildren = false;
            _buttonContainer.AddChild(FlipButton);

            CutoutToggle = CreateToggle(width2, height2, "Menus/assets/png/" + car_customization.icon_mask, 10f);
            CutoutToggle.onValueChanged += ToggleCutoutMode;
            CutoutToggle.Name = "LiveriesColorCutoutToggleButton";
            CutoutToggle.MouseChildren = false;
            _buttonContainer.AddChild(CutoutToggle);

            SeeThroughToggle = CreateToggle(width2, height2, "Menus/assets/png/" + car_customization.icon_passingthrough, 10f);
            SeeThroughToggle.onValueChanged += ToggleSeeThroughMode;
            SeeThroughToggle.Name = "LiveriesColorSeeThroughToggleButton";
            SeeThroughToggle.MouseChildren = false;
            _buttonContainer.AddChild(SeeThroughToggle);

            MirrorToggle = CreateToggle(width2, height2, "Menus/assets/png/" + car_customization.icon_mirror, 10f);
            MirrorToggle.onValueChanged += ToggleMirrorMode;
            MirrorToggle.Name = "LiveriesColorMirrorToggleButton";
            MirrorToggle.MouseChildren = false;
            _buttonContainer.AddChild(MirrorToggle);

            // Unlike the other buttons, this one passes an icon margin of 0 and an extra 0
            // argument.
            NextViewButton = MenuUtils.CreateBitmapButton(width2, height2, "Menus/assets/png/" + car_customization.bg_icons, null, "Menus/assets/png/" + car_customization.icon_rotate, 0f, 0f);
            NextViewButton.onClick += NextView;
            NextViewButton.Name = "LiveriesColorNextViewButton";
            NextViewButton.MouseChildren = false;
            _buttonContainer.AddChild(NextViewButton);

            // Positions the six children once, after all of them are added; a control added later
            // is not placed by this call.
            layout.UpdateLayout();

            // Views the 3d camera cycles through when changing decaling angle.
            Views.Add(new View("//Front", Angle.FromDegrees(180), Angle.Zero, Vector3.Zero));
            Views.Add(new View("//Right", Angle.FromDegrees(-90), Angle.Zero, Vector3.Zero));
            Views.Add(new View("//Back", Angle.Zero, Angle.Zero, Vector3.Zero));
            Views.Add(new View("//Left", Angle.FromDegrees(90), Angle.Zero, Vector3.Zero));
            // Top has the same yaw as Front, plus a pitch of -90 degrees. All five views use a
            // zero target offset.
            Views.Add(new View("//Top", Angle.FromDegrees(180), Angle.FromDegrees(-90), Vector3.Zero));
        }

        /// <summary>
        /// This handler and the two below only relay the toggle's new value to the matching public
        /// event.
        /// </summary>
        private void ToggleMirrorMode(bool isOn)
        {
            onToggleMirror?.Invoke(isOn);
        }

        private void ToggleCutoutMode(bool isOn)
        {
            onToggleCutout?.Invoke(isOn);
        }

        private void ToggleSeeThroughMode(bool isOn)
        {
            onToggleSeeThrough?.Invoke(isOn);
        }

        void NextView()
        {
            // Wraps around the list: after the last view (index 4), (4 + 1) % 5 = 0 returns to the
            // first. Views must not be empty here, or the modulo divides by zero.
            _currentView = (_currentView + 1) % Views.Count;
            onNextView?.Invoke(Views[_currentView]);
        }

        /// <summary>
        /// The state passed as "off" is the half-transparent one (isSelected true) and the state
        /// passed as "on" is fully opaque. The tinted pressed state fills both remaining slots of
        /// the Toggle.
        /// </summary>
        Toggle CreateToggle(float width, float height, string icon, float iconMargin = 10f)
        {
            var onState = CreateTabButtonState(width, height, icon, false, false, iconMargin);
            var offState = CreateTabButtonState(width, height, icon, false, true, iconMargin);
            var pressedState = CreateTabButtonState(width, height, icon, true, false, iconMargin);
            return new Toggle(width, height, offState, onState, pressedState, pressedState);
        }

        ContainerControl CreateTabButtonState(float width, float height, string icon, bool isPressed, bool isSelected, float icoMargin = 10f)
        {
            var state = new ContainerControl();
            state.AnchorBounds = new Rectangle(0, 0, width, height);
            var bg = new BitmapBase();
            bg.Img = "Menus/assets/png/" + car_customization.bg_icons;
            bg.Width = width;
            // Copies the horizontal scale produced by setting Width, so the background keeps its
            // aspect ratio and its height follows from the image.
            bg.ScaleY = bg.ScaleX;

            if (isPressed)
            {
                // Only the pressed state gets a tinted background; its icon is left untouched.
                Colorize.Tint(bg, 0, 20);
            }

            state.AddChild(bg);

            var img = new BitmapBase();
            img.Img = icon;
            // Fits the icon to the height minus the margin, for example 93 - 10 = 83. The next
            // line scales its width by the same factor.
            img.Height = height - icoMargin;
            img.ScaleX = img.ScaleY;
            state.AddChild(img);
            // Centering runs after scaling, because it reads the scaled Width and Height. For an
            // 83 by 83 icon in a 120 by 93 state, X = 60 - 41.5 = 18.5 and Y = 46.5 - 41.5 = 5.
            img.X = width * 0.5f - img.Width * 0.5f;
            img.Y = height * 0.5f - img.Height * 0.5f;

            if (isSelected)
            {
                // Halves the opacity of both the background and the icon.
                bg.Alpha = 0.5f;
                img.Alpha = 0.5f;
            }

            return state;
        }
    }
}
