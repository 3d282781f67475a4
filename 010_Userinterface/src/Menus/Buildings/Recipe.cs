/*
 * A square recipe slot button that shows one production action. It renders the action's icon and
 * quantity when the action is unlocked. When it is locked by level it shows the required level,
 * and when it is locked by progression it shows a blueprint progress bar toward the next car rank.
 * A primary touch on an unlocked slot that drags past a distance threshold hands a RecipeIcon to
 * the grab callback. On desktop platforms a left click runs the recipe through a separate callback
 * instead. Stage-wide touch handlers are attached in OnAdded and detached in OnRemoved, and the
 * press and release overrides animate Border using sizes recorded in OnAdded.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Game;
using Game.Components.Gameplay.Utils;
using Game.Components.PlayerProfile;
using Game.Data.Generic;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Controls;
using UserInterface.Menus.CarCenter;
using UserInterface.Widgets;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Config;
using UserInterface.Utilities;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using BlendMode = Ixtarex.Engine.UI.Flash.Display.BlendMode;

namespace UserInterface.Menus.Buildings
{
    [UIAsset("Menus/UITemplates/production/recipe.ui")]
    internal class Recipe : FancyButtonAnimated, IFastAccess
    {
        /// <summary>
        /// The action this slot shows, replaced by every call to Refresh and passed inside each
        /// RecipeIcon built on grab or click.
        /// </summary>
        public InteractableComponent.IAction data { get; private set; }
        public ELockState lockState { get; private set; }

        [Category("Sprites")]
        public BitmapBase _icon { get; set; }
        [Category("Sprites")]
        public NineSliceSprite GlowSprite { get; set; }
        [Category("Sprites")]
        public Textfield _amount { get; set; }
        [Category("Sprites")]
        public Textfield _lockedText { get; set; }
        [Category("Sprites")]
        public ContainerControl lockedContainer { get; set; }
        [Category("Sprites")]
        public ContainerControl lockedTextContainer { get; set; }

        /// <summary>
        /// Slot position passed as the third argument to _onGrab; stays -1 unless the owner assigns
        /// it.
        /// </summary>
        public int Index = -1;

        /// <summary>
        /// Called once per drag with a RecipeIcon, the touch's stage position and Index.
        /// </summary>
        private Action<RecipeIcon, Vector2, int> _onGrab;
        private Action<InteractableComponent.IAction> _onFind;
        /// <summary>
        /// Assigned only on desktop platforms, so on other platforms OnMouseClicked has nothing to
        /// invoke.
        /// </summary>
        private Action<RecipeIcon> _executeRecipe;

        private BitmapBase _icoGlow;
        private ContainerControl _iconContainer;
        private BitmapBase _iconLock;
        private BitmapBase _selectedBg;
        private BitmapBase _iconLockRed;
        /// <summary>
        /// Stage position where the current grab started; OnTouchMove measures drag distance from
        /// it.
        /// </summary>
        private Vector2 _startTouch;
        /// <summary>
        /// Drag distance that turns a touch into a grab, one fiftieth of the stage width; a
        /// 1920-wide stage gives 38.4.
        /// </summary>
        private float _minDistanceForGrab;
        /// <summary>
        /// True from an unlocked primary touch begin until the drag threshold is crossed or the
        /// touch ends.
        /// </summary>
        private bool _grabbed;
        private bool _held;
        /// <summary>
        /// While true, OnTouchEnd shows PressedState again so the selected look survives a touch.
        /// </summary>
        private bool _selected;
        private SkewedLabeledProgressBar _bluePrintProgression;
        private FancyButton _goToCarCenterClassBtn;
        /// <summary>
        /// Car id found by Refresh in the LockedByProgression branch; GoToCarCenter opens that car.
        /// </summary>
        private string _carId;

        private const float _hMargins = 5;
        /// <summary>
        /// Subtracted from size for the amount field's height; size 200 gives 170.
        /// </summary>
        private const float _vMargins = 30;
        /// <summary>
        /// Serves as the blur radius of the amount text's glow and as the extra width OnAdded gives
        /// Border.
        /// </summary>
        private const float _iconVMargins = 20;

        /// <summary>
        /// Only wires event handlers; all content is supplied afterwards through SetContent.
        /// </summary>
        public Recipe()
        {
            TouchBegin += OnTouchBegin;
            TouchOut -= OnTouchOut;

            AddedToStage += OnAdded;
            RemovedFromStage += OnRemoved;
        }

        /// <summary>
        /// Builds every child in code, then fills them through Refresh, so all fields Refresh
        /// touches directly are created before that call.
        /// </summary>
        public Recipe(float size, float stageWidth, InteractableComponent.IAction data, ELockState lockState, Action<RecipeIcon, Vector2, int> onGrab, Action<InteractableComponent.IAction> onFind,
            Action<RecipeIcon> executeRecipe, BitmapBase selectedBg = null)
        {
            Name = "Recipe";

            // Click-to-execute is wired only on desktop platforms; touch platforms rely on the
            // drag path.
            if (PlatformInfo.CurrentPlatform is PlatformInfo.PlatformType.Win32 or PlatformInfo.PlatformType.macOS or PlatformInfo.PlatformType.Linux or PlatformInfo.PlatformType.Steam)
            {
                _executeRecipe = executeRecipe;
                CaptureMouseClick += OnMouseClicked;
            }

            this.data = data;
            this.lockState = lockState;
            _minDistanceForGrab = stageWidth / 50;

            _onGrab = onGrab;
            _onFind = onFind;

            AnchorBounds = new Rectangle(0, 0, size, size);

            _selectedBg = selectedBg;

            _iconContainer = new ContainerControl();

            _icoGlow = new BitmapBase();

            _icoGlow.Img = UserInterface.Assets.common.radial_gradient;

            Colorize.Tint(_icoGlow, 625120);
            _icoGlow.BlendMode = BlendMode.Add;
            _icoGlow.MouseEnabled = false;

            // The glow is offset up and left of the icon and added first, so the icon draws on top
            // of it.
            _icoGlow.X = _icoGlow.Y = -10;
            _icoGlow.Name = "THE FKN GLOW";

            _iconContainer.AddChild(_icoGlow);
            _icoGlow.Visible = false;

            _icon = new BitmapBase();
            _iconContainer.AddChild(_icon);

            // The icon layers ignore the mouse so hits land on the button itself and reach its
            // touch handlers.
            _iconContainer.MouseChildren = _iconContainer.MouseEnabled = false;

            AddChild(_iconContainer);

            _amount = new Textfield();
            _amount.Width = size - 10;
            _amount.Height = size - _vMargins;
            _amount.FontSize = 40;
            _amount.FontName = "rajdhani_semibold";
            _amount.TextColor = 0xb8f1ff;
            _amount.AntiSpillType = AntiSpillType.None;
            _amount.Align = TextFormatAlign.Left;
            _amount.VAlign = TextFormatVAlign.Middle;

            _amount.MouseEnabled = false;

            AddChild(_amount);

            _lockedText = new Textfield();
            _lockedText.Width = size - 10;
            _lockedText.Height = size * 0.2f;
            _lockedText.FontSize = 30;
            _lockedText.FontName = "rajdhani_semibold";
            _lockedText.TextColor = 0xb8f1ff;
            _lockedText.Filters = TextColors.LightBlueShadow;
            _lockedText.AntiSpillType = AntiSpillType.None;
            _lockedText.Align = TextFormatAlign.Center;
            _lockedText.VAlign = TextFormatVAlign.Bottom;

            _lockedText.MouseEnabled = false;

            AddChild(_lockedText);

            // Bottom-aligned with a 5 px gap; size 200 gives a height of 40 and Y = 200 - 40 - 5 =
            // 155.
            _lockedText.Y = size - _lockedText.Height - 5;
            _lockedText.X = 5;
            _lockedText.Visible = false;

            var glow = new GlowFilter(new Color32(100, 130, 217, 255), 6, 6, 2, false);
            glow.BlurX = _iconVMargins;
            glow.BlurY = _iconVMargins;
            glow.Strength = 2;
            _amount.Filters = new Filter[]
            {
                glow
            };
            

            _iconLock = new BitmapBase(UserInterface.Assets.amp.lock_glow, false, 50, 50);
            _iconLock.Width = 50;
            // Copying ScaleX into ScaleY keeps the image's proportions after its width is forced
            // to 50.
            _iconLock.ScaleY = _iconLock.ScaleX;

            // Centred horizontally, with its vertical centre at 60% of the slot; for size 200 and
            // a 50 px icon, X = 75 and Y = 95.
            _iconLock.X = size * 0.5f - _iconLock.Width * 0.5f;
            _iconLock.Y = size * 0.6f - _iconLock.Height * 0.5f;

            _iconLock.MouseChildren = _iconLock.MouseEnabled = false;

            AddChild(_iconLock);

            _iconLockRed = new BitmapBase(UserInterface.Assets.common.icon_locked_red, false, 50, 50);
            _iconLockRed.Width = 60;
            _iconLockRed.ScaleY = _iconLockRed.ScaleX;

            _iconLockRed.X = size * 0.5f - _iconLockRed.Width * 0.5f;
            _iconLockRed.Y = size * 0.6f - _iconLockRed.Height * 0.5f;

            _iconLockRed.MouseChildren = _iconLockRed.MouseEnabled = false;

            _iconLockRed.Visible = false;

            AddChild(_iconLockRed);

            // The outer bar is 10 px narrower than the slot and the fill 4 px narrower still,
            // which leaves room for the 2 px fill inset set below.
            _bluePrintProgression = new SkewedLabeledProgressBar(new Rectangle(0f, 0, size - 10, 35),
                new Rectangle(0, 0, size - 10 - 4, 31), 10f, 10f, 0x07172e, 0xB0B4B7, true, 30, "rajdhani_semibold", 0xFC5775, false);

            _bluePrintProgression.Name = "_bluePrintProgression";
            _bluePrintProgression.X = size * 0.5f - _bluePrintProgression.Width * 0.5f;
            _bluePrintProgression.Y = size - _bluePrintProgression.Height - 5;
            _bluePrintProgression.CurrentValue = 0.5f;

            AddChild(_bluePrintProgression);
            _bluePrintProgression.Fill.X = _bluePrintProgression.Fill.Y = 2;
            _bluePrintProgression.IsTextValueRounded = true;
            _bluePrintProgression.AddIcon("Menus/assets/png/" + UserInterface.Assets.common.icon_blueprint_red);

            _bluePrintProgression.SetBgAlpha(0.5f);

            _bluePrintProgression.Visible = false;

            // At 1.2 times the slot width, centring gives a negative X, so the button overhangs
            // both sides by a tenth of size; it shares the red lock's Y.
            _goToCarCenterClassBtn = CreateNineSliceButton(size * 1.2f, 45, "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_green, "menu.UNLOCK_CAPS".LocString(),
                30, 0x000000, TextFormatAlign.Center, 15);
            _goToCarCenterClassBtn.Name = "goToCarCenterClassBtn";
            _goToCarCenterClassBtn.X = size * 0.5f - _goToCarCenterClassBtn.Width * 0.5f;
            _goToCarCenterClassBtn.Y = _iconLockRed.Y;
            // OnAdded removes and re-adds this same handler, so a click still reaches
            // GoToCarCenter once after the slot is staged.
            _goToCarCenterClassBtn.onClick += GoToCarCenter;
            AddChild(_goToCarCenterClassBtn);
            _goToCarCenterClassBtn.Visible = false;

            Refresh(data, lockState, true);

            TouchBegin += OnTouchBegin;
            AddedToStage += OnAdded;
            RemovedFromStage += OnRemoved;
        }

        /// <summary>
        /// Reconfigures a slot made by the parameterless constructor; unlike that path, width and
        /// height may differ, and StatesContainer is resized to the same bounds.
        /// </summary>
        public void SetContent(float width, float height, float stageWidth, InteractableComponent.IAction data, ELockState lockState, System.Action<RecipeIcon, Vector2, int> onGrab,
                System.Action<InteractableComponent.IAction> onFind, Action<RecipeIcon> executeRecipe, BitmapBase selectedBg = null)
        {
            if (PlatformInfo.CurrentPlatform is PlatformInfo.PlatformType.Win32 or PlatformInfo.PlatformType.macOS or PlatformInfo.PlatformType.Linux or PlatformInfo.PlatformType.Steam)
            {
                _executeRecipe = executeRecipe;
                // Subscribed here once; OnAdded removes one subscription and adds one back, so the
                // count stays the same across staging.
                CaptureMouseClick += OnMouseClicked;
            }

            this.data = data;
            this.lockState = lockState;
            _minDistanceForGrab = stageWidth / 50;

            _onGrab = onGrab;
            _onFind = onFind;

            AnchorBounds = new Rectangle(0, 0, width, height);
            StatesContainer.AnchorBounds = AnchorBounds;

            // This bar replaces the field and is added to the display list, so Refresh changes a
            // shown bar.
            _bluePrintProgression = new SkewedLabeledProgressBar(new Rectangle(0f, 0, width - 10, 35),
                new Rectangle(0, 0, width - 10 - 4, 31), 10f, 10f, 0x07172e, 0xB0B4B7, true, 30, "rajdhani_semibold", 0xFC5775, false);
            _bluePrintProgression.X = width * 0.5f - _bluePrintProgression.Width * 0.5f;
            _bluePrintProgression.Y = height - _bluePrintProgression.Height - 5;
            _bluePrintProgression.Visible = false;
            AddChild(_bluePrintProgression);

            Refresh(data, lockState, true);
        }

        /// <summary>
        /// Stores the new action and lock state, then switches the visible parts between the
        /// unlocked quantity and the locked overlays.
        /// </summary>
        public void Refresh(InteractableComponent.IAction data, ELockState lockState, bool init = false)
        {
            this.data = data;
            this.lockState = lockState;
            
            _icon.Img = data.Image;
            
            // Locked slots get a fully transparent pressed state, so pressing them shows no
            // pressed feedback.
            PressedState.Alpha = (lockState == ELockState.Unlocked) ? 1 : 0;

            if (lockState == ELockState.Unlocked)
            {
                Name = $"UnlockedSlotBtn";
                
                lockedContainer.Visible = false;
                _amount.Visible = true;
                _bluePrintProgression.Visible = false;

                _amount.Text = data.CurrentQuantity.ToString();
            }
            else
            {
                // Locked icons are greyed by desaturating them, then tinting them dark at 75%.
                _icon.Desaturate();
                _icon.Tint(0x3C414C, 0.75f);
                
                lockedContainer.Visible = true;
                _amount.Visible = false;

                if (lockState == ELockState.LockedByLevel)
                {
                    Name = $"LockedSlotBtn";

                    // The localized unlock text receives the action's level as its argument and is
                    // upper-cased for display.
                    _lockedText.Text = "menu.RECIPE_UNLOCK_LEVEL".LocString(data.Level.ToString()).ToLocalUpper();
                    _bluePrintProgression.Visible = false;
                }
                else if (lockState == ELockState.LockedByProgression)
                {
                    Name = $"LockedSlotBtn";

                    _lockedText.Visible = false;

                    var playerProgression = GameDll.World.GetPlayerProgression();
                    
                    // The car is found by matching the action's Id against each car's token id;
                    // its own id is kept for the unlock button.
                    var carInfo = playerProgression.CarInfos.Where(c => c.Data.Token.Id == data.Id).FirstOrDefault();
                    _carId = carInfo.Data.Id;

                    // Entry 0 of the cost table is treated as the next rank; the player's
                    // inventory count of that rank's token is compared to its cost.
                    var nextRank = carInfo.NextRankCostTable[0];
                    var amount = GameDll.World.GetInventoryProfile().GetToken(nextRank.Token.ID);
                    
                    var hLayout = lockedTextContainer.Layout as Ixtarex.Engine.UI.Layout.HorizontalLayout;

                    hLayout.HAnchor = HorizontalAnchor.Center;
                    lockedTextContainer.AddChild(lockedTextContainer.Children[0]);
                    lockedContainer.HAnchor = HorizontalAnchor.Center;
                    // A negative bottom padding pulls the locked content 12 px lower.
                    lockedContainer.Padding = new Borders(0,0,0,-12);

                    // With enough tokens already held, for example 12 of 10, the method returns
                    // and leaves the bar as it was.
                    if (amount >= nextRank.Amount)
                        return;

                    _bluePrintProgression.Visible = true;
                    
                    // The bar fills by CurrentValue over MaxValue; 4 tokens of 10 fill 40%.
                    _bluePrintProgression.MaxValue = nextRank.Amount;
                    _bluePrintProgression.CurrentValue = amount;
                }
            }
        }

        /// <summary>
        /// Clears every menu stacked above the HUD before pushing the car centre, so the car centre
        /// opens directly over the HUD.
        /// </summary>
        private void GoToCarCenter()
        {
            ViewsStack<Menu> menuStack = DisplayObjectUtilities.GetRoot(Stage).MenuStack;

            menuStack.PopAllAbove(typeof(HUD.HUD));

            CarCenterArgs carCenterArgs = new CarCenterArgs();
            carCenterArgs.CarID = _carId;
            menuStack.Push(typeof(CarCenterV2), carCenterArgs);
        }

        /// <summary>
        /// Both states come from the same nine-slice image, and the pressed copy is darkened with
        /// 20% black. The label spans the button minus textMargins on each side, so 240 wide with
        /// 15 gives a 210-wide label at X 15. No label is added for empty text.
        /// </summary>
        private FancyButton CreateNineSliceButton(float width, float height, string bg, string text, int fontSize = 40, uint textColor = 0x3A3532, TextFormatAlign textAlign = TextFormatAlign.Center, float textMargins = 0f)
        {
            var sprite = new NineSliceSprite(bg, width, height, 0f, 26f, 0f, 26f);
            var spritePressed = new NineSliceSprite(bg, width, height, 0f, 26f, 0f, 26f);

            spritePressed.Tint(0x000000, 0.2f);

            var button = new FancyButton(sprite.Width, sprite.Height, sprite, spritePressed, spritePressed, 0f);
            var label = new TextBase();

            if (!string.IsNullOrEmpty(text))
            {
                label.FontName = "rajdhani_semibold";
                label.TextColor = textColor;
                label.Align = textAlign;
                label.Name = "Label";
                label.VAlign = TextFormatVAlign.Bottom;
                label.FontSize = fontSize;
                label.X = textMargins;
                label.Width = button.AnchorBounds.Width - textMargins * 2;
                label.Height = button.AnchorBounds.Height;
                label.AntiSpillType = AntiSpillType.None;
                label.HtmlText = text;

                button.additionalContent.AddChild(label);
            }

            return button;
        }

        /// <summary>
        /// Deselecting always plays the release animation and hides the glow. Selecting has an
        /// effect only on an interactable slot, and only unlocked slots get the glow.
        /// </summary>
        public void Select(bool selected)
        {
            if (!selected)
            {
                PlayReleaseAnim();
                PressedState.Visible = false;
                interactable = interactable;
                _selected = false;
                GlowSprite.Visible = false;

            }
            else
            {
                if (interactable)
                {
                    PressedState.Visible = true;
                    _selected = true;

                    if (lockState == ELockState.Unlocked)
                    {
                        GlowSprite.Visible = true;
                    }
                }
            }
        }


        protected override void Init(object sender, EventArgs e)
        {
            base.Init(sender, e);
        }

        /// <summary>
        /// Touch move and end are taken from Stage so a drag is still tracked after the finger
        /// leaves the slot. Border is widened by _iconVMargins, so 200 becomes 220, and its
        /// measured size is kept for the press and release scale maths.
        /// </summary>
        private void OnAdded(object sender, EventArgs e)
        {
            Stage.CaptureTouchMove += OnTouchMove;
            Stage.CaptureTouchEnd += OnTouchEnd;

            if (_goToCarCenterClassBtn != null)
            {
                // Removing before adding keeps repeated staging from stacking duplicate click
                // handlers.
                _goToCarCenterClassBtn.onClick -= GoToCarCenter;
                _goToCarCenterClassBtn.onClick += GoToCarCenter;
            }

            if (PlatformInfo.CurrentPlatform is PlatformInfo.PlatformType.Win32 or PlatformInfo.PlatformType.macOS or PlatformInfo.PlatformType.Linux or PlatformInfo.PlatformType.Steam)
            {
                CaptureMouseClick -= OnMouseClicked;
                CaptureMouseClick += OnMouseClicked;
            }

            Border.Size = new Vector2(AnchorBounds.Width + _iconVMargins, Border.Size.Y);
            
            _borderRealWidth = Border.Width;
            _borderRealHeight = Border.Height;
            
            SetInteractability(interactable);
        }

        /// <summary>
        /// Border is shown only while the slot is interactable.
        /// </summary>
        protected override void SetInteractability(bool value)
        {
            base.SetInteractability(value);

            Border.Visible = value;
        }
        
        /// <summary>
        /// Detaching from Stage keeps the stage's events from calling into, and holding a reference
        /// to, a slot that is no longer shown.
        /// </summary>
        private void OnRemoved(object sender, EventArgs e)
        {
            Stage.CaptureTouchMove -= OnTouchMove;
            Stage.CaptureTouchEnd -= OnTouchEnd;

            if (_goToCarCenterClassBtn != null)
            {
                _goToCarCenterClassBtn.onClick -= GoToCarCenter;
            }

            if (PlatformInfo.CurrentPlatform is PlatformInfo.PlatformType.Win32 or PlatformInfo.PlatformType.macOS or PlatformInfo.PlatformType.Linux or PlatformInfo.PlatformType.Steam)
            {
                CaptureMouseClick -= OnMouseClicked;
            }
        }

        /// <summary>
        /// Only a primary touch on an unlocked slot can start a grab; locked slots never reach
        /// _onGrab.
        /// </summary>
        private void OnTouchBegin(object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.PrimaryTouch && lockState == ELockState.Unlocked)
            {
                _grabbed = true;
                _startTouch = touchEvent.StagePos;
            }
        }

        /// <summary>
        /// A grab fires once the drag reaches the threshold. With a threshold of 38.4, moving from
        /// (100,100) to (130,125) gives a length of about 39.05, which fires it. Clearing _grabbed
        /// limits this to one grab per touch.
        /// </summary>
        private void OnTouchMove(object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.PrimaryTouch)
            {
                if (_grabbed)
                {
                    if ((touchEvent.StagePos - _startTouch).Length >= _minDistanceForGrab)
                    {
                        _onGrab?.Invoke(new RecipeIcon(_icon, data), touchEvent.StagePos, Index);

                        _grabbed = false;
                        _held = true;
                    }
                }
            }
        }

        /// <summary>
        /// Any primary touch end cancels a pending grab, even one that ends outside the slot.
        /// </summary>
        private void OnTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.PrimaryTouch)
            {
                _grabbed = false;
            }

            if (_selected)
            {
                PressedState.Visible = true;
            }
        }

        /// <summary>
        /// Ignores every button but the left one, and does nothing for locked slots.
        /// </summary>
        public void OnMouseClicked(object sender, MouseEventArguments mouseEvent)
        {
            var mouseButton = mouseEvent.Button;
            if (mouseButton != InputManager.MouseButton.Left)
                return;

            if (lockState == ELockState.Unlocked)
            {
                _executeRecipe?.Invoke(new RecipeIcon(_icon, data));
            }
        }

        /// <summary>
        /// Idle keeps Border fully transparent until a press fades it in.
        /// </summary>
        protected override void PlayIdleAnim()
        {
            Border.Alpha = 0f;
        }

        protected override void PlayTapAnim()
        {
        }

        /// <summary>
        /// Border starts invisible at the focus scale, then tweens to full alpha at scale 1 over
        /// half the tap length. Width grows by the same pixel amount as height: with a real size of
        /// 220 by 220, a focus scale of 1.1 and 200-wide bounds, the vertical offset is 242 - 200 =
        /// 42 and hScale is (200 + 42) / 220 = 1.1.
        /// </summary>
        protected override void PlayPressAnim()
        {
			if (Border == null)
				return;

            KillAllAnim();
				
            float vOffset = _borderRealHeight * BorderFocusScale - AnchorBounds.Height;
            float hScale = (AnchorBounds.Width + vOffset) / _borderRealWidth;

            Border.ScaleX = hScale;
            Border.ScaleY = BorderFocusScale;

            Border.Alpha = 0f;

            vOffset = _borderRealHeight * BorderFocusSmallScale - AnchorBounds.Height;
            hScale = (AnchorBounds.Width + vOffset) / _borderRealWidth;

            _borderAnim = Tween.To(Border, BoderTapAnimLength / 2,
                new TweenProperties(new {Alpha = 1f, ScaleX = 1f, ScaleY = 1f}, 0f,
                    Easing.Linear.EaseNone));
        }

        /// <summary>
        /// Scales the button back to 1 with a quartic ease-out. Without a Border the idle animation
        /// starts when that tween ends. With a Border, the border fades out while growing back to
        /// the focus size used in PlayPressAnim, and its completion starts idle.
        /// </summary>
        protected override void PlayReleaseAnim()
        {
            KillAllAnim();

            if (Border == null)
            {
                _bumpAnim = Tween.To(this, ButtonReleaseAnimLength, new TweenProperties(new {ScaleX = 1f, ScaleY = 1f}, 0f, Easing.Quartic.EaseOut) 
                    {OnComplete = StartIdleAnim});
                
                return;
            }

            _bumpAnim = Tween.To(this, ButtonReleaseAnimLength,
                new TweenProperties(new {ScaleX = 1f, ScaleY = 1f}, 0f, Easing.Quartic.EaseOut));

            if (Border == null)
                return;
            
            float vOffset = _borderRealHeight * BorderFocusScale - AnchorBounds.Height;
            float hScale = (AnchorBounds.Width + vOffset) / _borderRealWidth;

            _borderAnim = Tween.To(Border, BoderTapAnimLength / 2, new TweenProperties(new {Alpha = 0f, ScaleX = hScale, ScaleY = BorderFocusScale},
                0f, Easing.Linear.EaseNone) {OnComplete = StartIdleAnim});
        }

        protected override void PlayOnAnim()
        {
        }
    }
}
