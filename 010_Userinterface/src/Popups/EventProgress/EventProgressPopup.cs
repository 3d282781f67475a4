/*
 * Shows a dimmed overlay that animates a score gain onto a trophy progress bar. ElementsSetup
 * builds the blocker, the bar, a "+N" row with an icon and a hidden tier label, then AlignAssets
 * positions them. Show resets the bar to the old values, fills in the gain text and starts a chain
 * of tween callbacks that drives the bar through the CurrentScore property. When the level
 * changes, the chain fills the bar to the old maximum, reveals the tier label, then rebuilds the
 * bar for the new maximum and counts up again. Tapping the blocker closes the popup.
 */
using Game.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Game.Utils;
using UserInterface.Assets;
using Ixtarex.Engine.UI.Animation.Easing;
using UserInterface.Menus.EventMenu;
using Ixtarex.Aspects;
namespace UserInterface.Popups.EventProgress
{
    public class EventProgressPopup : PopupBase, IFastAccess
    {        
        #region Declarations
        /// <summary>
        /// Holds the bar's current maximum: the old maximum from Show, then the new one from
        /// OnPart3.
        /// </summary>
        int _currentMaxScore = 0;
		int _currentScore = 0;	
        Sprite _blocker;  
        ContainerControl _barContainer;
        ContainerControl _pointsContainer;
        Controls.TextBase _pointsLabel;
        Controls.TextBase _tierReachedLabel;
        Controls.BitmapBase _pointsIco;
        TrophyProgBar _progressBar;
        Popups.Params.EventProgressPopupData _data;
        #endregion

        #region Public Properties
        /// <summary>
        /// The tweens in OnFadeIn and OnPart3 animate this property by name. Each value they set is
        /// pushed into _progressBar.XP, so the bar follows the tween.
        /// </summary>
        public int CurrentScore
        {
            get { return _currentScore; }
            set
            {
                _currentScore = value;
                _progressBar.XP = _currentScore;
            }
        }
        #endregion

        #region Public Functions
        public override void Show(PopupData data)
        {
            base.Show(data);
            // The as-cast yields null for any other payload type, and the following lines
            // dereference _data, so Show needs an EventProgressPopupData.
            _data = data.Data as Popups.Params.EventProgressPopupData;

            _currentScore = _data.oldXp;
            _currentMaxScore = _data.oldMaxXp;

            // Starts the bar from the previous state so the animation shows the gain.
            _progressBar.SetContent(_data.oldXp, _data.oldMaxXp);

            // For example, oldScore 40 and newScore 65 give "+ 25".
            _pointsLabel.Text = "+ " + (_data.newScore - _data.oldScore);

            Rectangle bounds = LocalViewport;
            // Row width is the icon, the 10-unit gap set in ElementsSetup, and the text. With
            // viewport X 0, width 1920 and a row width of 400, X becomes 960 - 200 = 760.
            float actual = _pointsIco.Width + 10 + _pointsLabel.TextWidth;
            _pointsContainer.X = bounds.X + bounds.Width * 0.5f - actual * 0.5f;

            StartAnim();
        }

        void StartAnim()
        {            
            // The row starts at near-zero alpha from ElementsSetup. Finishing this fade-in
            // triggers OnFadeIn, which continues the chain.
            Tween.To(_pointsContainer, 420f, new TweenProperties(new { Alpha = 1f }, 750, Quartic.EaseOut)
                                            { OnComplete = OnFadeIn });
        }

        void OnFadeIn(object sender)
        {         
            Tween.To(_pointsContainer, 420f, new TweenProperties(new { Y = _pointsContainer.Y + 20f, Alpha = 0f }, 275, Circular.EaseOut));
            // With the same level, the bar tweens straight to newXp and the chain ends. Otherwise
            // it fills to oldMaxXp and hands over to OnPart2.
            if(_data.oldLevel == _data.newLevel)
            {
                Tween.To(this, 420f, new TweenProperties(new { CurrentScore = _data.newXp }, 225, Quartic.EaseOut));
            } 
            else
            {
                Tween.To(this, 420f, new TweenProperties(new { CurrentScore = _data.oldMaxXp }, 225, Quartic.EaseOut)
                                                        { OnComplete = OnPart2 });
            }                      
        }

        void OnPart2(object sender)
        {
            // The label was kept almost invisible; it appears at once, then its upward move of 275
            // triggers OnPart3.
            _tierReachedLabel.Alpha = 1f;
            Tween.To(_tierReachedLabel, 420f, new TweenProperties(new { Y = _tierReachedLabel.Y - 275f }, 0f, Exponential.EaseOut)
                                                { OnComplete = OnPart3 });           
        }

        void OnPart3(object sender)
        {            
            // Rebuilds the bar for the new tier. The bar is then emptied through the property
            // before counting up to newXp.
            _progressBar.SetContent(0, _data.newMaxXp);

            _currentMaxScore = _data.newMaxXp;
            CurrentScore = 0;
            Tween.To(this, 420f, new TweenProperties(new { CurrentScore = _data.newXp }, 225, Quartic.EaseOut));
        }
        #endregion

        #region Event Handlers
        protected override void AddBaseEventListeners()
        {
            base.AddBaseEventListeners();

            // The blocker covers the whole viewport, so a tap anywhere on it closes the popup.
            // RemoveBaseEventListeners detaches the same handler.
            _blocker.TouchTap += OnClose;
        }

        protected override void RemoveBaseEventListeners()
        {
            base.RemoveBaseEventListeners();

            _blocker.TouchTap -= OnClose;
        }

        void OnClose(object sender, TouchEventArgs touchEvent)
        {
            (Root as RootAction).DepositWidthdrawDisplayer.Active = true;
            // Before hiding, the popup reactivates RootAction's DepositWidthdrawDisplayer.
            Hide();
        }
        #endregion

        #region Private Functions
        protected override void ElementsSetup()
        {
            base.ElementsSetup();

            Rectangle bounds = LocalViewport;

            _blocker = new Sprite();
            AddChild(_blocker);
            // Added before the other children, so it is drawn beneath them, tinted at 0.7 alpha
            // over the viewport.
            Utilities.Draw.DrawRectangle(bounds, 0x152E43, _blocker);
            _blocker.Alpha = 0.7f;

            _barContainer = new ContainerControl();
            AddChild(_barContainer);
            _barContainer.AnchorBounds = new Rectangle(0, 0, 1200, 100);

            _pointsContainer = new ContainerControl();
            AddChild(_pointsContainer);
            _pointsContainer.AnchorBounds = new Rectangle(0, 0, 600, 250);

            _pointsLabel = new Controls.TextBase();
            _pointsLabel.Name = "_pointsLabel";

            _pointsLabel.FontSize = 120;
            _pointsLabel.Width = 250;
            _pointsLabel.Height = _pointsContainer.AnchorBounds.Height - 20;
            _pointsLabel.FontName = "rajdhani_semibold";
            _pointsLabel.TextColor = 0xFF8F10;
            _pointsLabel.Align = TextFormatAlign.Left;
            _pointsLabel.VAlign = TextFormatVAlign.Center;
            _pointsLabel.MouseEnabled = false;
            _pointsLabel.AntiSpillType = AntiSpillType.Squeeze;
            _pointsContainer.AddChild(_pointsLabel);
            _pointsLabel.Text = "1/1";

            _pointsIco = new Controls.BitmapBase();
            _pointsIco.Img = tle.icon_trophy;

            _pointsIco.Height = _pointsContainer.AnchorBounds.Height - 20;
            _pointsIco.Y = 10;
            // Only Height is set, so copying ScaleY into ScaleX keeps the icon's aspect ratio.
            _pointsIco.ScaleX = _pointsIco.ScaleY;
            _pointsContainer.AddChild(_pointsIco);
            _pointsContainer.Alpha = 0.00001f;

            // Places the label 10 units after the icon; Show uses the same gap when centring the
            // row.
            _pointsLabel.X = _pointsIco.X + _pointsIco.Width + 10;

            Utilities.Colorize.Tint(_pointsIco, 0xFF8F10, 100);

            _pointsContainer.MouseChildren = _pointsContainer.MouseEnabled = false;

            _progressBar = new TrophyProgBar(_barContainer.AnchorBounds.Width, 225f, _barContainer.AnchorBounds.Width, 45f, 1.2f);
            _barContainer.AddChild(_progressBar);

            _tierReachedLabel = new Controls.TextBase();
            _tierReachedLabel.Name = "_tierReachedLabel";

            _tierReachedLabel.FontSize = 160;
            _tierReachedLabel.Width = bounds.Width;
            _tierReachedLabel.Height = _pointsContainer.AnchorBounds.Height - 20;
            _tierReachedLabel.FontName = "rajdhani_semibold";
            _tierReachedLabel.TextColor = 0xFF8F10;
            _tierReachedLabel.Align = TextFormatAlign.Right;
            _tierReachedLabel.VAlign = TextFormatVAlign.Center;
            _tierReachedLabel.MouseEnabled = false;
            _tierReachedLabel.AntiSpillType = AntiSpillType.Squeeze;
            AddChild(_tierReachedLabel);
            _tierReachedLabel.Text = "event.NEW_TIER_REACHED".LocString(false);
            _tierReachedLabel.Alpha = 0.00001f;
            _progressBar.MouseEnabled = _progressBar.MouseChildren = false;

            AlignAssets();
        }

        void AlignAssets()
        {
            Rectangle bounds = LocalViewport;
            // Centres the bar container. With a viewport Y of 0 and height 1080, Y is 540 - 50 =
            // 490.
            _barContainer.X = bounds.X + bounds.Width * 0.5f - _barContainer.AnchorBounds.Width * 0.5f;
            _barContainer.Y = bounds.Y + bounds.Height * 0.5f - _barContainer.AnchorBounds.Height * 0.5f;

            _progressBar.X = _barContainer.AnchorBounds.Width * 0.5f - _progressBar.AnchorBounds.Width * 0.5f;
            _progressBar.Y = _barContainer.AnchorBounds.Height * 0.5f - _progressBar.AnchorBounds.Height * 0.5f;
        
            // Puts the points row above the bar with a 100-unit gap: 490 - 250 - 100 = 140.
            _pointsContainer.Y = _barContainer.Y - _pointsContainer.AnchorBounds.Height - 100;

            _tierReachedLabel.X = bounds.X;
            // Centres the tier label on the bar's middle using its text height. OnPart2 later
            // moves it up from here.
            _tierReachedLabel.Y = _barContainer.Y + _barContainer.AnchorBounds.Height * 0.5f - _tierReachedLabel.TextHeight * 0.5f;
        }
        #endregion
    }
}
