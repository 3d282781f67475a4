/*
 * Shows the racing tutorial as a paged slideshow over a darkened backdrop, inside a window with
 * previous and next arrow buttons, an "n/m" page counter in the top bar, and a footer holding a
 * continue button and a "do not show again" checkbox. ElementsSetup builds these controls, and
 * Show relies on them: it looks up the slide set by id, loads each slide template into the
 * SlidesManager and resets it to the first slide. Every later page change comes back through
 * OnSlideChange, which refreshes the counter and the arrows and reveals the continue button on the
 * last slide. The checkbox state is read from and written to the racing progression. The
 * IFastAccess members read and write the instance fields by integer token and pass unknown fields
 * on to PopupBase.
 */
using Ixtarex.Aspects;
using System.Linq;
using Game.Data;
using Game.Data.Generic;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using System.Runtime.CompilerServices;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Utils;
using UserInterface.Assets;
using UserInterface.Components;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Popups;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Ixtarex.VSS;
using CheckBox = UserInterface.Components.Generic.CheckBox;

namespace UserInterface.Popups.RaceTutorial
{
	/// <summary>
	/// Implements IFastAccess so that its sixteen tokenised fields can be read and written by
	/// number. GetRaceSlidesPopupFastToken hands out the numbers, and SetFastValue and GetFastValue
	/// use them, so the three must stay in step.
	/// </summary>
	public class RaceSlidesPopup : PopupBase, IFastAccess
	{
        private SlidesManager _slideManager;

        private TopBarWindow _window;

        /// <summary>
        /// Set in OnSlideChange when the last slide is reached in a set whose continue button is
        /// not always shown. Once it is true, UpdateButtons stops repainting the next button green,
        /// so the button keeps the blue art it was given on the last slide.
        /// </summary>
        private bool _hasReachedTheEnd = false;

        private Tween _nextButtonAnim;

        private FancyButton _nextButton;

        /// <summary>
        /// Resting X of the arrow icon inside the next button, read after layout in ElementsSetup.
        /// The bounce tween swings the icon around this value, and the last-slide branch snaps the
        /// icon back to it.
        /// </summary>
        private float _nextButtonOX;

        private Tween _previousButtonAnim;

        private FancyButton _previousButton;

        /// <summary>
        /// Resting X of the mirrored arrow icon inside the previous button. It is used the same way
        /// as _nextButtonOX, but the bounce runs in the opposite direction.
        /// </summary>
        private float _previousButtonOX;

        private AudioGlobalActorComponent _audioGlobalActor;

        private FancyButton _startRaceButton;

        private TextBase _pagination;

        private PopupSlideData _data;

        private TutoSlider _sliderData;

        /// <summary>
        /// Height kept free at the bottom of the window content. The arrows are centred vertically
        /// in the space above it, and the footer container is placed at content height minus this
        /// value minus 15.
        /// </summary>
        private const float _footerHeight = 112f;

        private CheckBox _checkboxTutorial;

        private TextBase _checkboxLabel;

        /// <summary>
        /// Built lazily on the first token request. It maps the assembly-qualified class name plus
        /// a field name to that field's token number.
        /// </summary>
        private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

        public RaceSlidesPopup() : base()
		{
		}
		
		/// <summary>
		/// Child order matters: the backdrop is added first so it draws behind the window, and each
		/// icon position must be set before it is saved as a resting X further down.
		/// </summary>
		protected override void ElementsSetup()
		{
            base.ElementsSetup();
            
            Rectangle localViewport = base.LocalViewport;
			// Full-viewport backdrop at 0.8 alpha. Its stretch anchors keep it covering the
			// viewport when layout changes.
			RectangleSprite v = new RectangleSprite(localViewport, Color32.FromARGB(4279578179u), Color32.FromARGB(4279578179u), 1f, -1f, -1f)
			{
				Alpha = 0.8f,
				VAnchor = VerticalAnchor.Stretch,
				HAnchor = HorizontalAnchor.STRETCH
			};
			
			AddChild(v);

            // Gives the popup the viewport as its bounds, so that the window, which is centred
            // against its parent, lands in the middle of the screen.
            base.AnchorBounds = new Rectangle(localViewport.X, localViewport.Y, localViewport.Width, localViewport.Height);


            //window
            _window = new TopBarWindow(1266f, 753f, "menu.BASIC_CONTROL".LocString(), TopBarWindow.Style.LargeMenu, 0f, false, true, "");
			_window.AnchorReference = AnchorReference.Parent;
			_window.HAnchor = HorizontalAnchor.Center;
			_window.VAnchor = VerticalAnchor.Center;
			// The close button is hidden, so this popup offers only the continue button and any
			// other route that calls Hide.
			_window.closeButton.Visible = false;
			AddChild(_window);

            // A 1000×456 slide area placed 64 down. It is centred horizontally by X = content
            // width / 2 − slide width / 2, so for a content width of 1200 it sits at X = 100.
            _slideManager = new SlidesManager(1000f, 456f);
            _window.content.AddChild(_slideManager);

            // Subscribed here and removed in RemoveBaseEventListeners. Pagination, arrows and the
            // continue button all follow slide changes through this handler.
            _slideManager.OnSlideChange += OnSlideChange;
            _slideManager.Y = 64f;
            _slideManager.X = _window.content.AnchorBounds.Width * 0.5f - _slideManager.AnchorBounds.Width * 0.5f;

            // The mask covers the whole window content, so slides are clipped to the window while
            // they move.
            var mask = new RectangleSprite(_window.content.AnchorBounds, Color32.Black, Color32.Black, 1f, -1f, -1f);
            _window.content.AddChild(mask);
            _slideManager.Mask = mask;

            // The previous button reuses the next-arrow art, and its icon is mirrored by ScaleX =
            // -1 two lines below.
            _previousButton = MenuUtils.CreateCustomBitmapButton(107f, 97f, "Menus/assets/png/tutorial/race_tutorial/blue_next_button.png", "Menus/assets/png/tutorial/race_tutorial/blue_next_button.png", "Menus/assets/png/tutorial/race_tutorial/next_arrow.png", 0f, 0f);
            _previousButton.onClick += OnClickPrevious;
            _window.content.AddChild(_previousButton);
            _previousButton.X = 8f;
            _previousButton.additionalContent.GetChildByName("Icon").ScaleX = -1f;

            // Adding one icon width makes up for the mirror, so the flipped icon still looks
            // centred. For example, with a button width of 107 and an icon width of 40, X = 53.5 −
            // 20 + 40 = 73.5.
            _previousButton.additionalContent.GetChildByName("Icon").X = _previousButton.AnchorBounds.Width * 0.5f - _previousButton.additionalContent.GetChildByName("Icon").Width * 0.5f + (_previousButton.additionalContent.GetChildByName("Icon").Width);
            // Centres the button in the content height minus the footer. For example, with a
            // content height of 600 and a button height of 97: (600 − 112) × 0.5 − 48.5 = 195.5.
            _previousButton.Y = ((_window.content.AnchorBounds.Height-_footerHeight) * 0.5f) - _previousButton.AnchorBounds.Height * 0.5f;

            _nextButton = MenuUtils.CreateCustomBitmapButton(107f, 97f, "Menus/assets/png/tutorial/race_tutorial/green_next_button.png", "Menus/assets/png/tutorial/race_tutorial/blue_next_button.png", "Menus/assets/png/tutorial/race_tutorial/next_arrow.png", 0f, 0f);
           
            _window.content.AddChild(_nextButton);
            _nextButton.onClick += OnClickNext;
            // Right-aligned with a 24-unit margin from the content's right edge.
            _nextButton.X = _window.content.AnchorBounds.Width - _nextButton.AnchorBounds.Width - 24f;
            _nextButton.Y = ((_window.content.AnchorBounds.Height- _footerHeight) * 0.5f) - _nextButton.AnchorBounds.Height * 0.5f;

            // Both resting positions are read only after the icons have been placed, because
            // UpdateButtons tweens and resets the icons relative to these values.
            _previousButtonOX = _previousButton.additionalContent.GetChildByName("Icon").X;
            _nextButtonOX = _nextButton.additionalContent.GetChildByName("Icon").X;

            // Footer strip, as wide as the content and _footerHeight tall, raised 15 above the
            // content's bottom edge.
            ContainerControl containerControl = new ContainerControl();
            containerControl.AnchorBounds = new Rectangle(0f,0f, _window.content.AnchorBounds.Width, _footerHeight);
            _window.content.AddChild(containerControl);
            containerControl.Y = _window.content.AnchorBounds.Height- _footerHeight - 15;

            RectangleSprite grayFooter = new RectangleSprite(new Rectangle(0f, 0f, _window.content.AnchorBounds.Width, _footerHeight), Color32.Black, Color32.Black, 1f, -1f, -1f);
            grayFooter.Alpha = 0.45f;
            containerControl.AddChild(grayFooter);
            
            _pagination = new TextBase();
            _pagination.FontName = "rajdhani_semibold";
            _pagination.TextColor = 16777215u;
            _pagination.Align = TextFormatAlign.RIGHT;
            _pagination.VAlign = TextFormatVAlign.MIDDLE;
            // The counter fills the top bar's height in an 80-wide, right-aligned box at the bar's
            // right edge, so longer "n/m" text grows to the left.
            _pagination.Height = _window.topBar.AnchorBounds.Height;
            _pagination.FontSize = 48;
			_pagination.Width = 80;
            _window.topBar.AddChild(_pagination);
			_pagination.X = _window.topBar.AnchorBounds.Width - _pagination.Width;
			
			// Whether this button is visible is decided later, in Show and OnSlideChange.
			_startRaceButton = MenuUtils.CreateNineSliceButton(424f, 64f, "Menus/assets/png/" + common.btn_generique_green, "menu.CONTINUE".LocString(), 40, 3814706u, TextFormatAlign.RIGHT, null, 0f, 0f, 20, false, true, "", "rajdhani_semibold", 0);
            containerControl.AddChild(_startRaceButton);
			_startRaceButton.AnchorReference = AnchorReference.Parent;
			_startRaceButton.HAnchor = HorizontalAnchor.RIGHT;
			_startRaceButton.VAnchor = VerticalAnchor.Center;
			_startRaceButton.Padding = new Borders(0f, 64f, 0f, 0f);
			_startRaceButton.onClick += OnStartRaceClick;

            // The checkbox background is swapped by hand between empty and checked art, so every
            // place that changes Checked also sets Bg.Img.
            _checkboxTutorial = new CheckBox("Menus/assets/png/tutorial/race_tutorial/checkbox_empty.png", "Menus/assets/png/" + common.checkmark);
            _checkboxTutorial.AnchorBounds = new Rectangle(0f, 0, 45, 45);
            _checkboxTutorial.CheckedAsset.Width = 64;
            // Copying ScaleX into ScaleY keeps the checkmark's proportions after its Width was set
            // to 64.
            _checkboxTutorial.CheckedAsset.ScaleY = _checkboxTutorial.CheckedAsset.ScaleX;
            _checkboxTutorial.CheckedAsset.Y = -10;
            // The checkbox and its label share the same toggle handler, so tapping either one
            // flips the setting.
            _checkboxTutorial.TouchTap += SetDoNotShowTutorial;
            containerControl.AddChild(_checkboxTutorial);
            _checkboxTutorial.X = 40;
            _checkboxTutorial.Y = (containerControl.AnchorBounds.Height * 0.5f) - (_checkboxTutorial.AnchorBounds.Height * 0.5f);

            // The initial state comes from the saved racing progression. The checked art has to be
            // applied here too, because the checkbox is built with the empty art.
            var tutorialProgression = base.Stage.World.GetRacingProgression();
            _checkboxTutorial.Checked = tutorialProgression.DoNotShowRaceTutorial;
            if (_checkboxTutorial.Checked)
            {
                _checkboxTutorial.Bg.Img = "Menus/assets/png/tutorial/race_tutorial/checkbox_checked.png";
            }

            _checkboxLabel = new TextBase();
            _checkboxLabel.FontName = "rajdhani_semibold";
            _checkboxLabel.FontSize = 32;
            _checkboxLabel.Width = 400;
            _checkboxLabel.Height = _checkboxTutorial.CheckedAsset.Height;
            _checkboxLabel.Align = TextFormatAlign.LEFT;
            _checkboxLabel.VAlign = TextFormatVAlign.MIDDLE;
            _checkboxLabel.TextColor = 16777215u;
            _checkboxLabel.Text = "event.DO_NOT_SHOW_AGAIN".LocString();
            containerControl.AddChild(_checkboxLabel);
            _checkboxLabel.Y = (containerControl.AnchorBounds.Height * 0.5f) - (_checkboxLabel.Height * 0.5f);
            _checkboxLabel.X = _checkboxTutorial.X + _checkboxTutorial.AnchorBounds.Width + 24;
            _checkboxLabel.TouchTap += SetDoNotShowTutorial;

            // May be null. Every StartAction call uses ?., so sounds are simply skipped when there
            // is no audio component.
            _audioGlobalActor = base.Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
        }

        /// <summary>
        /// Flips Checked, saves the new value to the racing progression right away, then swaps the
        /// background art to match.
        /// </summary>
        private void SetDoNotShowTutorial(object sender, TouchEventArgs touchEvent)
        {
            _audioGlobalActor?.StartAction("BasicControls_do_not_show_again");

            _checkboxTutorial.Checked = !_checkboxTutorial.Checked;
            var tutorialProgression = base.Stage.World.GetRacingProgression();
            tutorialProgression.SetDoNotShowTutorial(_checkboxTutorial.Checked);
            if (_checkboxTutorial.Checked)
            {
                _checkboxTutorial.Bg.Img = "Menus/assets/png/tutorial/race_tutorial/checkbox_checked.png";
            }
            else
            {
                _checkboxTutorial.Bg.Img = "Menus/assets/png/tutorial/race_tutorial/checkbox_empty.png";
            }
        }

        /// <summary>
        /// The first TutoSlider whose SlideID matches the requested id supplies the cycle flag and
        /// the slide templates. When Cycle is set, UpdateButtons is never called, so the arrows are
        /// neither hidden at the ends nor animated.
        /// </summary>
        public override void Show(PopupData data)
		{
			base.Show(data);

            _data = data.Data as PopupSlideData;
            _sliderData = TutoSlides.Table.Where((TutoSlider ts) => ts.SlideID == _data.SlideId).FirstOrDefault();
            _slideManager.Cycle = _sliderData.Cycle;
            // Each entry's UI template is created from file and added in table order, which is the
            // order the pagination counts.
            for (int i = 0; i < _sliderData.SlideTable.Count; i++)
            {
                BaseSlide slide = DisplayObject.CreateFromFile(_sliderData.SlideTable[i].UITemplatePath) as BaseSlide;
                _slideManager.AddSlide(slide);
            }

            // If AlwaysShowSkip is false, the button stays hidden until OnSlideChange reports the
            // last index.
            _startRaceButton.Visible = _sliderData.AlwaysShowSkip;
            // The counter and arrows are set up for index 0, the first slide, right after the
            // reset instead of waiting for a change event.
            _slideManager.ResetSlide();
            UpdatePagination(0);

            if (!_sliderData.Cycle)
            {
                UpdateButtons(0);
            }
		}
		
		/// <summary>
		/// Plays its own cue and then calls Hide, which plays the continue cue as well, so two cues
		/// sound.
		/// </summary>
		private void OnStartRaceClick()
		{
			_audioGlobalActor?.StartAction("menu_HUD||T|0");
            Hide();
        }

        /// <summary>
        /// Every close path goes through here: it plays a cue, unloads the slide images, then lets
        /// the base popup finish hiding.
        /// </summary>
        public override void Hide()
        {
            _audioGlobalActor?.StartAction("BasicControls_continue");
            _slideManager.UnloadImages();
            base.Hide();
        }

        /// <summary>
        /// Receives the new slide index. For example, with 5 slides and AlwaysShowSkip false, index
        /// 4 shows the continue button, sets _hasReachedTheEnd and sets the counter to "5/5".
        /// </summary>
        void OnSlideChange(int index)
        {
            if (!_sliderData.AlwaysShowSkip && index == _slideManager.Count - 1)
            {
                _startRaceButton.Visible = true;
                _hasReachedTheEnd = true;
            }

            if (!_sliderData.Cycle)
            {
                UpdateButtons(index);
            }

            UpdatePagination(index);
        }

        void UpdatePagination(int index) 
        {
            // Converts the zero-based index to one-based text. For example, index 2 of 5 slides
            // gives "3/5".
            _pagination.Text = (index + 1).ToString() + "/" + _slideManager.Count.ToString();
        }

        /// <summary>
        /// Hides the next button on the last index and the previous button on index 0, and gives
        /// the other buttons a bouncing arrow. With a single slide, index 0 is both the first and
        /// the last, so both buttons are hidden.
        /// </summary>
        void UpdateButtons(int index) 
        {
            var nextIcon = _nextButton.additionalContent.GetChildByName("Icon");
            var previousIcon = _previousButton.additionalContent.GetChildByName("Icon");

            // dist is how far the icon swings on each side of its resting X, and time is the tween
            // duration passed to Tween.To.
            float dist = 4;
            float time = 669;

            if (index == _slideManager.Count - 1)
            {
                if (_nextButtonAnim != null)
                {
                    _nextButtonAnim.Yoyo = false;
                    _nextButtonAnim?.Stop();
                }
                // The running tween is stopped and the icon snapped back, so a hidden button keeps
                // no offset. The next button's art is set to blue for both the release and pressed
                // states.
                nextIcon.X = _nextButtonOX;
                _nextButton.interactable = false;
                _nextButton.Visible = false;
                ((_nextButton.StatesContainer.GetChildByName("buttonRelease") as ContainerControl).GetChildByName("Bg") as UserInterface.Controls.BitmapBase).Img = "Menus/assets/png/tutorial/race_tutorial/blue_next_button.png";
                ((_nextButton.StatesContainer.GetChildByName("buttonPressed") as ContainerControl).GetChildByName("Bg") as UserInterface.Controls.BitmapBase).Img = "Menus/assets/png/tutorial/race_tutorial/blue_next_button.png";
            }
            else
            {
                _nextButton.interactable = true;
                // The icon starts at resting X − 4 and tweens to resting X + 4, and Yoyo makes it
                // swing back. For example, with a resting X of 30 it moves between 26 and 34. The
                // old tween is stopped first so that two tweens never drive the same icon.
                nextIcon.X = _nextButtonOX - dist;
                _nextButtonAnim?.Stop();
                _nextButtonAnim = Tween.To(nextIcon, time, new TweenProperties(new { X = _nextButtonOX + dist }, 0f, new Tween.EaseDelegate(Sine.EaseInOut)), null);
                // Repaints the button green only until the end has been reached. If AlwaysShowSkip
                // is true, the flag stays false, so the button turns green again on earlier
                // slides.
                if (!_hasReachedTheEnd)
                {
                    ((_nextButton.StatesContainer.GetChildByName("buttonRelease") as ContainerControl).GetChildByName("Bg") as UserInterface.Controls.BitmapBase).Img = "Menus/assets/png/tutorial/race_tutorial/green_next_button.png";
                    ((_nextButton.StatesContainer.GetChildByName("buttonPressed") as ContainerControl).GetChildByName("Bg") as UserInterface.Controls.BitmapBase).Img = "Menus/assets/png/tutorial/race_tutorial/green_next_button.png";
                }
                _nextButtonAnim.Yoyo = true;
                _nextButton.Visible = true;
            }

			
            if (index == 0)
            {
                if (_previousButtonAnim != null)
                {
                    _previousButtonAnim.Yoyo = false;
                    _previousButtonAnim?.Stop();
                }
                 
                previousIcon.X = _previousButtonOX;
                _previousButton.interactable = false;
                _previousButton.Visible = false;
            }
            else
            {
                // Mirror of the next-button bounce: the icon starts at resting X + 4 and tweens to
                // resting X − 4.
                previousIcon.X = _previousButtonOX + dist;
                _previousButtonAnim?.Stop();
                _previousButtonAnim = Tween.To(previousIcon, time, new TweenProperties(new { X = _previousButtonOX - dist }, 0f, new Tween.EaseDelegate(Sine.EaseInOut)), null);
                _previousButtonAnim.Yoyo = true;
                _previousButton.Visible = true;
                _previousButton.interactable = true;
            }
        }

        /// <summary>
        /// Only plays the cue and advances. The counter, arrows and continue button are updated in
        /// OnSlideChange.
        /// </summary>
        void OnClickNext()
        {
            _audioGlobalActor?.StartAction("BasicControls_previous_next");
             _slideManager.Next();
        }

        /// <summary>
        /// Same as OnClickNext but steps back one slide, with the same cue.
        /// </summary>
        void OnClickPrevious()
        {
            _audioGlobalActor?.StartAction("BasicControls_previous_next");
            _slideManager.Previous();
        }

        private void OnClickCloseButton()
		{
			Hide();
		}

        /// <summary>
        /// Removes all six handlers added in ElementsSetup. It must match that list whenever a
        /// subscription is added or removed.
        /// </summary>
        protected override void RemoveBaseEventListeners()
		{
			base.RemoveBaseEventListeners();
            _slideManager.OnSlideChange -= OnSlideChange;
            _previousButton.onClick -= OnClickPrevious;
            _nextButton.onClick -= OnClickNext;
            _startRaceButton.onClick -= OnStartRaceClick;
            _checkboxTutorial.TouchTap -= SetDoNotShowTutorial;
            _checkboxLabel.TouchTap -= SetDoNotShowTutorial;
        }

        /// <summary>
        /// Level 0 addresses this class's own fields by the tokens that GetRaceSlidesPopupFastToken hands out. A higher
        /// level is forwarded down one step, so the numbering here must stay in step with the map
        /// in GetRaceSlidesPopupFastToken.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A non-zero level addresses an ancestor's field, so the level is reduced by one and
            // the call is passed on.
            if (level != 0)
            {
                SetFastValueAtLevel(token, level - 1, value);
                return;
            }
            // Casting unboxes the value, so tokens 5 and 8 need a boxed float and token 16 a boxed
            // bool. Any other type throws InvalidCastException.
            switch (token)
            {
                case 1:
                    _slideManager = (SlidesManager)value;
                    break;
                case 2:
                    _window = (TopBarWindow)value;
                    break;
                case 3:
                    _nextButtonAnim = (Tween)value;
                    break;
                case 4:
                    _nextButton = (FancyButton)value;
                    break;
                case 5:
                    _nextButtonOX = (float)value;
                    break;
                case 6:
                    _previousButtonAnim = (Tween)value;
                    break;
                case 7:
                    _previousButton = (FancyButton)value;
                    break;
                case 8:
                    _previousButtonOX = (float)value;
                    break;
                case 9:
                    _audioGlobalActor = (AudioGlobalActorComponent)value;
                    break;
                case 10:
                    _startRaceButton = (FancyButton)value;
                    break;
                case 11:
                    _pagination = (TextBase)value;
                    break;
                case 12:
                    _data = (PopupSlideData)value;
                    break;
                case 13:
                    _sliderData = (TutoSlider)value;
                    break;
                case 14:
                    _checkboxTutorial = (CheckBox)value;
                    break;
                case 15:
                    _checkboxLabel = (TextBase)value;
                    break;
                case 16:
                    _hasReachedTheEnd = (bool)value;
                    break;
                default:
                    throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Uses the same numbering as SetFastValue. The float and bool fields come back boxed.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
            {
                return GetFastValueAtLevel(token, level - 1);
            }
            switch (token)
            {
                case 1:
                    return _slideManager;
                case 2:
                    return _window;
                case 3:
                    return _nextButtonAnim;
                case 4:
                    return _nextButton;
                case 5:
                    return _nextButtonOX;
                case 6:
                    return _previousButtonAnim;
                case 7:
                    return _previousButton;
                case 8:
                    return _previousButtonOX;
                case 9:
                    return _audioGlobalActor;
                case 10:
                    return _startRaceButton;
                case 11:
                    return _pagination;
                case 12:
                    return _data;
                case 13:
                    return _sliderData;
                case 14:
                    return _checkboxTutorial;
                case 15:
                    return _checkboxLabel;
                case 16:
                    return _hasReachedTheEnd;
                default:
                    throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so concurrent first calls cannot
        /// build the map twice.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected new static int GetRaceSlidesPopupFastToken(FastTokenKey fastTokenKey, int level)
        {
            // The capacity of 16 matches the number of entries. Each key pairs the
            // assembly-qualified class name with a field name.
            if (__FastAccessMap == null)
                __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(16) {
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.RaceTutorial.RaceSlidesPopup", "_slideManager")] = 1,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.RaceTutorial.RaceSlidesPopup", "_window")] = 2,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.RaceTutorial.RaceSlidesPopup", "_nextButtonAnim")] = 3,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.RaceTutorial.RaceSlidesPopup", "_nextButton")] = 4,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.RaceTutorial.RaceSlidesPopup", "_nextButtonOX")] = 5,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.RaceTutorial.RaceSlidesPopup", "_previousButtonAnim")] = 6,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.RaceTutorial.RaceSlidesPopup", "_previousButton")] = 7,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.RaceTutorial.RaceSlidesPopup", "_previousButtonOX")] = 8,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.RaceTutorial.RaceSlidesPopup", "_audioGlobalActor")] = 9,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.RaceTutorial.RaceSlidesPopup", "_startRaceButton")] = 10,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.RaceTutorial.RaceSlidesPopup", "_pagination")] = 11,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.RaceTutorial.RaceSlidesPopup", "_data")] = 12,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.RaceTutorial.RaceSlidesPopup", "_sliderData")] = 13,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.RaceTutorial.RaceSlidesPopup", "_checkboxTutorial")] = 14,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.RaceTutorial.RaceSlidesPopup", "_checkboxLabel")] = 15,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.RaceTutorial.RaceSlidesPopup", "_hasReachedTheEnd")] = 16
                };
            // A field not declared here is looked up in PopupBase with level + 1, so the returned
            // token records how many class levels up the field lives.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out int ret))
                return PopupBase.GetPopupBaseFastToken(fastTokenKey, level + 1);
            // The field number sits in the low 24 bits and the level above them. For example,
            // _pagination requested at level 2 gives 11 | (2 << 24) = 33554443.
            return ret | (level << 24);
        }
    }
}
