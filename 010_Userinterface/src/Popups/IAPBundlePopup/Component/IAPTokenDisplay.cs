/*
 * Shows one token as an icon with a right-aligned "X amount" caption along its bottom edge, and
 * supplies tooltip data for it. The child displays are built once in Init, either when the control
 * is added to the stage or earlier if SetContent runs first, and the _initiated flag stops a
 * second call from building them again. SetContent chooses between a blueprint view and a plain
 * bitmap by token type and sizes them to the anchor bounds. Resize and the box size properties
 * rescale whichever children already exist.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components.Generic;
using Game.Data;
using UserInterface.Components.Info;
using Game.Utils;
using Events = Ixtarex.Engine.UI.Flash.Events;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Controls;

namespace UserInterface.Popups.IAPBundlePopup.Component
{
    /// <summary>
    /// Generic display that shows token information: Image + Text Quantity
    /// </summary>
    public class IAPTokenDisplay : ContainerControl, IToolTippable, IFastAccess
    {
        #region Fields
        float _width;
        float _height;
        /// <summary>
        /// Built in Init, so it is null until the control reaches the stage or SetContent runs.
        /// </summary>
        TextBase _quantityLabel;
        MediumBlueprint _blueprintAsset;
        BitmapBase _tokenIco;
        private Token _tokenData;
        private bool _showQuantity = true;
        /// <summary>
        /// Subtracted from the label width, so with a 150 box the label is 140 wide.
        /// </summary>
        private const float _icoMargin = 10f;
        /// <summary>
        /// Label X offset, so with a 150 box the label spans from 5 to 145, leaving the same 5
        /// margin on both sides.
        /// </summary>
        private const float _textMargin = 5f;
        bool _initiated = false;
        #endregion

        #region Properties

        public bool ShowQuantity
        {
            get { return _showQuantity; }
            // The label exists only after Init, so set this after SetContent or after the control
            // has been added to the stage.
            set
            {
                _showQuantity = value;
                _quantityLabel.Visible = value;
            }
        }

        /// <summary>
        /// Box Width
        /// </summary>
        public float BoxWidth
        {
            get
            {
                return _width;
            }

            // Resizes with the current height, so setting width and height one after the other
            // runs Resize twice.
            set
            {
                _width = value;
                Resize(_width, _height);
            }
        }

        public float BoxHeight
        {
            get
            {
                return _height;
            }

            set
            {
                _height = value;
                Resize(_width, _height);
            }
        }

        #endregion
        /// <summary>
        /// Mouse over tool tip data action
        /// </summary>
        public IToolTipData TooltipData { get; private set; }

        #region Constructors
        /// <summary>
        /// Width and height stay 0 here until Resize or the box properties set them, which gives
        /// Init an empty anchor rectangle.
        /// </summary>
        public IAPTokenDisplay()
        {
            MouseChildren = false;
            AddedToStage += Init;
        }
        
        public IAPTokenDisplay(float width = 150f, float height = 150f)
        {
            _width = width;
            _height = height;

            AddedToStage += Init;
        }
        #endregion
        #region Public methodds

        /// <summary>
        /// Icons take the full height and copy ScaleY into ScaleX, which keeps the image aspect
        /// ratio. The label sits on the bottom edge: with a height of 150 and a 60 tall label, Y is
        /// 90.
        /// </summary>
        public void Resize(float width, float height)
        {
            _width = width;
            _height = height;
            AnchorBounds = new Rectangle(0, 0, _width, _height);

            if (_blueprintAsset != null)
            {
                _blueprintAsset.Height = AnchorBounds.Height;
                _blueprintAsset.ScaleX = _blueprintAsset.ScaleY;
            }
            if (_tokenIco != null)
            {
                _tokenIco.Height = AnchorBounds.Height;
                _tokenIco.ScaleX = _tokenIco.ScaleY;
            }
            if (_quantityLabel != null)
            {
                _quantityLabel.Width = AnchorBounds.Width - _icoMargin;
                _quantityLabel.Y = AnchorBounds.Height - _quantityLabel.Height;
            }
        }

        /// <summary>
        /// Builds the children immediately if the stage has not done so yet, because every step
        /// below writes to them. The amount is only shown on the caption; the token decides the
        /// image and the tooltip.
        /// </summary>
        public void SetContent(Token tokenData, int amount = 0)
        {
            if (!_initiated)
            {
                Init(null,null);
                AddedToStage -= Init;
            }
            _tokenData = tokenData;

            // Blueprint tokens use the blueprint view and hide the bitmap; every other type does
            // the opposite.
            if (_tokenData.Type == Token.EType.Blueprint)
            {
                _tokenIco.Visible = false;
                _blueprintAsset.Visible = true;
                _blueprintAsset.SetContent(_tokenData, false);
            }
            else
            {
                _tokenIco.Visible = true;
                _blueprintAsset.Visible = false;

                if (_tokenData.Type == Token.EType.Buildings)
                {
                    var building = _tokenData.ToBuilding();

                    _tokenIco.Img = building.ShopImagePath;
                }
                else
                {
                    _tokenIco.Img = "Menus/assets/png/" + _tokenData.ProductionWheelIcon;
                }
            }

            // ENERGY_LIGHT icons are 40 shorter and centred horizontally. In a 150 square box with
            // a square image, the icon is 110 high and X = 75 - 55 = 20.
            if (_tokenData.Type != Token.EType.ENERGY_LIGHT)
            {
                _tokenIco.Height = AnchorBounds.Height;                
                _tokenIco.ScaleX = _tokenIco.ScaleY;
                _tokenIco.X = 0;
            }
            else
            {
                _tokenIco.Height = AnchorBounds.Height - 40f;
                _tokenIco.ScaleX = _tokenIco.ScaleY;
                _tokenIco.X =( AnchorBounds.Width * 0.5f - _tokenIco.Width * 0.5f);
            }
            _blueprintAsset.Height = AnchorBounds.Height;
            _blueprintAsset.ScaleX = _blueprintAsset.ScaleY;
            
            _quantityLabel.Text = "X" + amount.LocNumber();
            // A new tooltip is built on each call, so it always matches the latest token.
            TooltipData = new TokenToolTipData(tokenData);
            TooltipData.ShowDesc = true;
        }

        #endregion
        #region Private
        //Flash Events
        private void Init(object sender, EventArgs e)
        {
            // Init is both an event handler and a direct call, so this guard keeps the children
            // from being added twice.
            if (_initiated) return;

            _initiated = true;

            AddedToStage -= Init;
            AnchorBounds = new Rectangle(0, 0, _width, _height);

            _tokenIco = new BitmapBase();
            AddChild(_tokenIco);
            _tokenIco.Visible = false;
            _tokenIco.MouseEnabled = false;
            _tokenIco.MouseChildren = false;
            
            _blueprintAsset = new MediumBlueprint();
            AddChild(_blueprintAsset);
            _blueprintAsset.Visible = false;
            _blueprintAsset.MouseChildren = _blueprintAsset.MouseEnabled = false;

            _quantityLabel = new TextBase();
            _quantityLabel.FontSize = 50;
            _quantityLabel.Height = 60f;
            _quantityLabel.Width = AnchorBounds.Width - _icoMargin;
            _quantityLabel.Align = TextFormatAlign.Right;
            _quantityLabel.VAlign = TextFormatVAlign.BOTTOM;
            _quantityLabel.FontName = "rajdhani_semibold";

            _quantityLabel.X = _textMargin;
            AddChild(_quantityLabel);
            // Y is set after Height so the label's bottom lines up with the bottom of the anchor
            // bounds.
            _quantityLabel.Y = AnchorBounds.Height - _quantityLabel.Height;
            _quantityLabel.MouseEnabled = false;
        }
        #endregion
    }
}
