/*
 * Shows one reward tile in an in-app purchase bundle popup: an icon or, for statue tokens, a
 * blueprint graphic, plus a quantity label and a token tooltip. Every SetContent overload reduces
 * its input to a token and a quantity and passes through SetContent(Token, int), which picks the
 * image, sizes it against AnchorBounds and starts the optional idle float. The float is a chain of
 * tweens sharing _animIco, _target and _oY: a staggered delay, a random delay, an outward ease,
 * then an endless yoyo loop, stopped when the tile leaves the stage. When ForceNoResize is set,
 * the icon keeps its current height instead of being fitted to the bounds.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation.Easing;
using Game;
using Game.Data;
using Game.Components.CRM;
using Game.Data.SemEvents;
using Game.Utils.TokenTables;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Geom;
using Game.Components.PlayerProfile;
using UserInterface.Utilities;
using UserInterface.Controls;

namespace UserInterface.Popups.IAPBundlePopup.Component
{
    /// <summary>
    /// Tile for an IAP bundle popup
    /// </summary>
    [UIAsset("Menus/UITemplates/iap/iap_token_view.ui"), UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Popups\\IAPBundlePopup\\Component\\IAPTokenView.cs", "", 22)]
    [FastAccess("\x0003\x0016\x0012\x0000\x0000\0κ")]  

    public class IAPTokenView : IAPResizableContainer, IToolTippable
    {
        private BitmapBase ico;
        private TextBase label;
        
        private BigBlueprint _blueprintAsset;
        public bool ShowQuantity
        {
            get
            {
                return label.Visible;
            }
            set
            {
                label.Visible = value;
                // Hiding the label while resizing is disabled shrinks the bounds to the icon plus
                // its offset on both sides; for example, an icon 80 wide at X 10 gives a width of
                // 100.
                if (_forceNoResize && value == false && ico != null)
                {
                    AnchorBounds = new Rectangle(0,0,ico.Width+ico.X*2,ico.Height+ico.Y*2);
                }
            }
        }



        public bool HasAnimation { get; set; } = false;

        private bool _fancyDisplay = true;

        public bool FancyDisplay
        {
            get { return _fancyDisplay; }
            set { _fancyDisplay = value;  }
        }

        public bool HasX { get; set; } = true;

        private int _index = 0;

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public bool _isBigQuantity = false;

        public IToolTipData TooltipData
        {
            get;
            private set;
        }

        private BundleItem _data;
        public Token Token;

        /// <summary>
        /// Space kept between the icon height and the bounds height; ResizeIco subtracts it, so the
        /// value is a total over top and bottom, not per side.
        /// </summary>
        private float _icoMargin = 20;
        public float IcoMargin
        {
            get { return _icoMargin; }
            set
            {
                _icoMargin = value;
                // With resizing disabled, the icon keeps its size and the new margin only takes
                // effect on a later ResizeIco call.
                if (ForceNoResize == false)
                {
                    ResizeIco();
                }
            }
        }


        public IAPTokenView()
            : base()
        {
            // Pointer events go to the tile instead of its icon and label, so the whole tile acts
            // as one target.
            MouseChildren = false;
            AddedToStage += Init;
            RemovedFromStage += Destroy;
        }

        private void Destroy(object sender, System.EventArgs e)
        {
            // Stops the float chain so that no tween keeps moving the tile after it is removed.
            _animIco?.Stop();
        }

        public void SetIcon(string path)
        {
            if (ForceNoResize == true)
            {
                // Keeps the icon's present height through the image swap, then copies the vertical
                // scale to the horizontal one so the new image is not stretched.
                float currentWidth = ico.Height;
                ico.Img = path;
                ico.Height = currentWidth;
                ico.ScaleX = ico.ScaleY;
            }
            else
            {
                ico.Img = path;
                ResizeIco();
            }
        }

        public void SetContent(ScaledReward data)
        {
            SetContent(data.token, data.Quantity);
        }

        public void SetContent(ITokenTableEntry data)
        {
            SetContent(data.Token, data.Amount);

            int youHave = Game.GameDll.World.GetInventoryProfile().GetToken(data.Token.ID);
            string haveColor = "";
            // The label set by the call above is replaced with owned/required text; for example,
            // owning 3 of 5 marks the owned count with the no_has_requirements class and shows
            // 3/5.
            if (data.Amount > youHave)
                haveColor = "no_has_requirements";
            else
                haveColor = "has_requirements";
            label.Text = "<span class='" + haveColor + "' >" + youHave + "</span>/" + data.Amount;

        }

        public void SetContent(BundleItem data, int index = 0, string random = "")
        {
            _index = index;
            if (_index == 0)
            {
                // With no index given, a stagger index of 6 or 7 is derived from the data's
                // parity. For example, a token named Gold (4), quantity 25 (2 digits, plus 25) and
                // an empty random string give 31, which is odd, so the index is 7.
                _index = 5 + ((data.Token.Name.Length + data.Quantity.ToString().Length + data.Quantity + random.Length) % 2 == 0 ? 1 : 2);
            }
            SetContent(data.Token, data.Quantity);
        }

        public void SetContent(Token token, int quantity)
        {
            TooltipData = new TokenToolTipData(token);
            Token = token;
            TooltipData.ShowDesc = true;

            // The blueprint is created once, on the first statue token, and inserted at child
            // index 0 so it sits behind the other children; later non-statue content only hides
            // it.
            if (_blueprintAsset == null && token.Type== Token.EType.Statue)
            {
                _blueprintAsset = new BigBlueprint();
                AddChildAt(_blueprintAsset,0);
            }

            if (token.Type == Token.EType.Statue)
            {
                _blueprintAsset.SetContent(token, false);
                _blueprintAsset.Visible = true;
                ico.Visible = false;
                ResizeBluePrint();
            }
            else
            {
                if (_blueprintAsset!=null)
                {
                    _blueprintAsset.Visible = false;
                }
                ico.Visible = true;

                // The icon source is chosen by precedence: the production wheel icon, replaced by
                // the building's shop image when the token maps to a building, and finally
                // replaced by the fancy currency image for currency tokens while fancy display is
                // on.
                string icoPath = token.ProductionWheelIcon;
                Building bui = token.ToBuilding();
                if (bui!=null)
                {
                    icoPath= bui.DraggableShopImagePath;
                }
                if (_fancyDisplay && token.Type == Token.EType.Currency)
                {
                    icoPath = MenuUtils.GetFancyCurrencyImage(token.ID, quantity);
                }

                if (ForceNoResize == true)
                {
                    float currentHeight = ico.Height;
                    ico.Img = icoPath;
                    ico.Height = currentHeight;
                    ico.ScaleX = ico.ScaleY;
                }
                else
                {
                    ico.Img = icoPath;
                    ResizeIco();
                }
                
            }

            // This runs for every token type, so statue tiles get the quantity text as well.
            if (HasX == true)
                label.Text = "X" + TextUtilities.FormatNumber(quantity, 10, 2, 1);
            else
                label.Text = TextUtilities.FormatNumber(quantity, 10, 2, 1);
            AlignText();
            // Starting the float from here means each content change restarts the animation from
            // the tile's current rest position.
            StartAnimation();
        }

        public void StartAnimation()
        {
            if (HasAnimation)
            {
                _target = this;
                if (_animIco != null)
                {
                    _animIco.Stop();
                    _target.Y = _oY;
                }
                // The rest position is captured every time the animation starts. A restart while
                // the tile is mid-float first returns the tile to its previous rest position.
                _oY = _target.Y;
                // The first float is staggered by the index, for example a delay of 700 for index
                // 7, so that neighbouring tiles do not move together.
                _animIco = Tween.DelayedCall(100 * _index, StartRandomDelayAnim);
            }
        }

        private void StartRandomDelayAnim(object sender = null)
        {
            _animIco?.Stop();
            // Next(1, 5) yields 1 to 4, so this adds a random delay of 300, 600, 900 or 1200
            // before the float begins.
            _animIco = Tween.DelayedCall(300 * (new System.Random()).Next(1, 5), StartAnimation);
        }

        private void StartAnimation(object sender = null)
        {
            _animIco?.Stop();
            // Next(0, 4) yields 0 to 3, and 0 and 2 are even, so about half the tiles first rise
            // (Y decreases) and the rest first sink.
            _isInverted = ((new System.Random()).Next(0,4))%2==0;
            if (_isInverted)
                _animIco = Tween.To(_target, 1850, new TweenProperties(new { Y = _oY - (_pcentOfHeight * _target.Height) }, 0, Sine.EaseOut) { OnComplete = OnStartLoop });
            else
                _animIco = Tween.To(_target, 1850, new TweenProperties(new { Y = _oY + (_pcentOfHeight * _target.Height) }, 0, Sine.EaseOut) { OnComplete = OnStartLoop });
        }

        private void OnStartLoop(object sender = null)
        {
            _animIco?.Stop();
            if (_isInverted)
                _animIco = Tween.To(_target, 3500, new TweenProperties(new { Y = _oY + (_pcentOfHeight * _target.Height) }, 0, Sine.EaseInOut));

            else
                _animIco = Tween.To(_target, 3500, new TweenProperties(new { Y = _oY - (_pcentOfHeight * _target.Height) }, 0, Sine.EaseInOut));
            _animIco.Loop = true;
            _animIco.Yoyo = true;
        }


        private float _oY;
        private Tween _animIco;
        private DisplayObject _target;
        private bool _isInverted = false;
        /// <summary>
        /// Fraction of the tile's own height used as the float distance above or below the rest
        /// position.
        /// </summary>
        private float _pcentOfHeight = 0.025f;
        private void AnimPart2(object sender)
        {
            _animIco?.Stop();
            _animIco = Tween.To(_target
                                , 2000, new TweenProperties(new { Y = _oY + (_pcentOfHeight * _target.Height) }, 0, Cubic.EaseOut) { OnComplete = AnimPart3 });


        }

        private void AnimPart3(object sender)
        {
            _animIco?.Stop();
            _animIco = Tween.To(_target
                , 1000, new TweenProperties(new { Y = _oY }, 0, Cubic.EaseOut) { OnComplete = StartAnimation });
        }

        private void Init(object sender, System.EventArgs e)
        {
            // The stored size is applied once the tile is on the stage, so the icon and blueprint
            // layout uses the final bounds.
            Resize(_width, _height);
        }

        protected override void Resize(float width, float height)
        {
            // With resizing disabled, the base layout, text alignment and image fitting are all
            // skipped.
            if (_forceNoResize)
            {
                return;
            }
            base.Resize(width, height);
            if (label != null)
            {
                AlignText();
            }

            ResizeIco();
            ResizeBluePrint();
        }

        private void AlignText()
        {
            
        }

        private void ResizeIco()
        {
            if (ico != null)
            {
                // Fits the icon to the bounds height minus the margin, scales it uniformly, and
                // centres it. For example, bounds of 120 by 120 with margin 20 give height 100 at
                // Y 10.
                ico.Height = AnchorBounds.Height - _icoMargin;
                ico.ScaleX = ico.ScaleY;
                ico.X = (AnchorBounds.Width * 0.5f) - (ico.Width * 0.5f);
                ico.Y = (AnchorBounds.Height * 0.5f) - (ico.Height * 0.5f);
            }            
        }

        private void ResizeBluePrint()
        {
            if (_blueprintAsset!=null)
            {
                if (ForceNoResize == true)
                {
                    // With resizing disabled, the blueprint copies the icon's current height and
                    // position so that it takes the icon's place.
                    _blueprintAsset.Height = ico.Height;
                    _blueprintAsset.ScaleX = _blueprintAsset.ScaleY;
                    _blueprintAsset.X = ico.X;
                    _blueprintAsset.Y = ico.Y;
                }
                else
                {
                    // Otherwise the blueprint is fitted and centred the same way ResizeIco fits
                    // the icon.
                    _blueprintAsset.Height = AnchorBounds.Height - _icoMargin;
                    _blueprintAsset.ScaleX = _blueprintAsset.ScaleY;
                    _blueprintAsset.X = (AnchorBounds.Width * 0.5f) - (_blueprintAsset.Width * 0.5f);
                    _blueprintAsset.Y = (AnchorBounds.Height * 0.5f) - (_blueprintAsset.Height * 0.5f);
                }
            }
           
        }

        private void InitializeEvents()
        {
        }
    }
}
