/*
 * Shows the client of an order as a head image, a text bubble with the character's name and
 * flavour text, and a "closed" bubble, all laid out against an invisible bounds rectangle.
 * Children are created on the first AddedToStage event. SetContent and OnResize use those children
 * and bounds, so they need the window to have been added to the stage first. Tapping any of the
 * three visuals flips between showing the text bubble and showing the closed bubble. The tap
 * listeners are attached each time the window is added to the stage and detached when it is
 * removed.
 */
using System;
using static Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Menus.Garage
{
    public class ClientWindow : Sprite, IFastAccess
    {
        #region Fields
        /// <summary>
        /// Starts false to match the initial visuals, where the text bubble is hidden and the
        /// closed bubble is shown.
        /// </summary>
        private bool _IsOpen = false;
       

        #endregion

        #region Properties
        private BitmapBase _characterImage;
        private TextBubble _textBubble;
        private Sprite bounds;
        private float _width;
        private float _height;
        private BitmapBase _closedBubble;
        private RootAction _root { get => DisplayObjectUtilities.GetRoot(Stage) as RootAction; }
        private IOrder _data;
        #endregion

        public ClientWindow(float width, float height)
        {
            _width = width;
            _height = height;

            // Building the children is deferred until the window is on the stage.
            AddedToStage += Init;

        }

        #region Private functions
        #region Init
        public void SetContent(IOrder data)
        {
            _data = data;
            _characterImage.Img = "";
            _characterImage.Img = data.Character.HeadImagePath;
            _textBubble.SetContent(data.Character.Name, data.FlavourText);

            // Scaling must come first, because AlignAssets positions the bubbles from the image's
            // scaled width and height.
            ScaleImage();
            AlignAssets();
        }

        private void Init(object sender, System.EventArgs e)
        {
            // The null check stops a second add to the stage from creating duplicate children;
            // listeners are still attached each time.
            if (bounds == null)
            {
                ElementsSetup();
            }
            

            AddBaseEventListeners();
        }
        private void ElementsSetup()
        {
            #region Bounds
            bounds = new Sprite();
            bounds.Graphics.BeginFill(0);
            bounds.Graphics.DrawRect(0, 0, _width, _height);
            bounds.Graphics.EndFill();
            bounds.Visible = false;
            this.AddChild(bounds);
            #endregion

            #region Character image
            _characterImage = new BitmapBase();
            this.AddChild(_characterImage);
            #endregion

            #region Text bubble 

            // The bubble takes 40% of the window width; OnResize applies the same ratio again.
            _textBubble = new TextBubble(_width * 0.4f);
            _textBubble.Visible = false;
            this.AddChild(_textBubble);
            #endregion
            #region Closed bubble

            _closedBubble = new BitmapBase();
            _closedBubble.Img = UserInterface.Assets.garage.closed_bubble;
            _closedBubble.Alpha = 0.9f;
            
            this.AddChild(_closedBubble);
            #endregion
        }
        
        #endregion

        private void AddBaseEventListeners()
        {
            RemovedFromStage += Destroy;

            _textBubble.TouchTap += OnToggle;
            _characterImage.TouchTap += OnToggle;
            _closedBubble.TouchTap += OnToggle;
        }
        
        private void Destroy(object sender, System.EventArgs e)
        {
            RemoveBaseEventListeners();
        }
        private void RemoveBaseEventListeners()
        {
            // Also unsubscribes itself, so the next AddedToStage attaches exactly one set of
            // handlers again.
            RemovedFromStage -= Destroy;

            _textBubble.TouchTap -= OnToggle;
            _characterImage.TouchTap -= OnToggle;
            _closedBubble.TouchTap -= OnToggle;
        }
        /// <summary>
        /// All three visuals share this handler, so a tap on any of them switches the state.
        /// </summary>
        private void OnToggle(object sender , TouchEventArgs touchEvent)
        {
            if(_IsOpen)
            {
                Close();
            }
            else
            {
                Open();
            }
        }

        private void Open()
        {
            _IsOpen = true;
            _textBubble.Visible = true;
            _closedBubble.Visible = false;
        }
        private void Close()
        {
            _IsOpen = false;
            _textBubble.Visible = false;
            _closedBubble.Visible = true;
        }


        private void ScaleImage()
        {
            // Sets a fixed height of 160 and copies the vertical scale to the horizontal one to
            // keep the head image's proportions.
            _characterImage.Height = 160;
            _characterImage.ScaleX = _characterImage.ScaleY;
            
        }
       

        private void AlignAssets()
        {
            _characterImage.X = bounds.X + 35;
            // Keeps the image bottom 55 units above the bounds bottom; with a height of 600 this
            // gives Y = 600 - 160 - 55 = 385.
            _characterImage.Y = bounds.Y + bounds.Height - _characterImage.Height - 55;

            // Places the bubble 10 units right of the image, with its text bottom 45 units above
            // the bounds bottom.
            _textBubble.X = _characterImage.X + _characterImage.Width + 10;
            _textBubble.Y = bounds.Y + bounds.Height - _textBubble.TextHeight - 45;

            // Overlaps the closed bubble 15 units onto the image's right edge and sets its bottom
            // 120 units above the bounds bottom.
            _closedBubble.X = _characterImage.X + _characterImage.Width - 15;
            _closedBubble.Y = bounds.Y + bounds.Height - _closedBubble.Height - 120;
        }
        #endregion
        #region Public functions
       
        /// <summary>
        /// Redraws the bounds at the new size and repeats the same offsets as AlignAssets. It then
        /// resizes the text bubble after positioning it, so the bubble's Y is computed from the
        /// text height it had before the resize.
        /// </summary>
        public void OnResize(float width , float height)
        {
            _width = width;
            _height = height;

            // Clears the old rectangle first, so only the new size remains as the layout
            // reference.
            bounds.Graphics.Clear();
            bounds.Graphics.BeginFill(0);
            bounds.Graphics.DrawRect(0, 0, _width, _height);
            bounds.Graphics.EndFill();

            _characterImage.X = bounds.X + 35;
            _characterImage.Y = bounds.Y + bounds.Height - _characterImage.Height - 55;

            _textBubble.X = _characterImage.X + _characterImage.Width + 10;
            _textBubble.Y = bounds.Y + bounds.Height - _textBubble.TextHeight - 45;
            _textBubble.OnResize(_width * 0.4f);
            _closedBubble.X = _characterImage.X + _characterImage.Width - 15;
            _closedBubble.Y = bounds.Y + bounds.Height - _closedBubble.Height - 120;

        }
        #endregion
    }
}
