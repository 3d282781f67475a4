/*
 * A horizontally scrolling strip with one token view per entry in Tokens.Table, from which the
 * user can pull a token out by dragging. Setup waits for AddedToStage, when Init builds the masked
 * ScrollingList; the list creates views through CreateItem and fills them through OnItemData. A
 * touch that begins on a token records where it started and subscribes to stage-wide move capture.
 * The first primary move of at least 50 units ends that capture, and if its direction lies in an
 * accepted angle range, scrolling stops and OnGrab receives the token.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Game.Data;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Utilities;
using Rectangle = Ixtarex.Engine.UI.Flash.Geom.Rectangle;

namespace UserInterface.Menus.KitchenSink
{
    public class TokenRecipeList : ContainerControl
    {
        
        public delegate void GrabEvent(IAPTokenView tokenDisplayer);
        public GrabEvent OnGrab;
        
        private float _width = 600f;
        private float _heigth = 120f;
        private ScrollingList _recipeList;
        /// <summary>
        /// Used both as the drag distance that triggers the angle check and as the horizontal gap
        /// between items.
        /// </summary>
        private const float _minDistanceForGrab = 50;

        public float MinAngleForGrab { get; set; } = 125;

        /// <summary>
        /// Inclusive angle ranges, measured from the (0,1) direction, that count as a grab gesture.
        /// </summary>
        private List<Tuple<float, float>> _rangeList;
        private Vector2 _startTouch;
        private IAPTokenView _currentToken;
        /// <summary>
        /// Shows the last measured drag angle, 40 units above the list.
        /// </summary>
        private TextBase _angleLabel;

        public TokenRecipeList(float width, float heigth)
        {
            _width = width;
            _heigth = heigth;
            // Init runs on AddedToStage rather than here, so the size is only applied once the
            // control is on stage.
            AddedToStage += Init;
        }

        private void Init(object sender, EventArgs e)
        {
            AnchorBounds = new Rectangle(0,0, _width, _heigth); 
            _angleLabel = new TextBase();
            _angleLabel.Y = -40;
            AddChild(_angleLabel);
            _rangeList = new List<Tuple<float, float>>();
            _rangeList.Add(new Tuple<float, float>(0, 37));
            // Accepts angles from 143 to 180.
            _rangeList.Add(new Tuple<float, float>(180-37, 180));
            
            var layout = new HorizontalLayout();
            layout.HSpacing = _minDistanceForGrab;
            layout.HAnchor = HorizontalAnchor.Stretch;
            layout.VAnchor = VerticalAnchor.Stretch;
            // The outer and inner bounds and the mask all match the control's size, so the visible
            // area equals the content area.
            var outerRectangle = new Rectangle(0,0, AnchorBounds.Width, AnchorBounds.Height);
            var innerRectangle = new Rectangle(0,0, AnchorBounds.Width, AnchorBounds.Height);
            var maskSprite = new RectangleSprite(new Rectangle(0,0, AnchorBounds.Width, AnchorBounds.Height), Color32.Black, Color32.Black );
            
            maskSprite.Name = "Mask";
            // The mask takes no input, so touches reach the tokens under it.
            maskSprite.MouseChildren = maskSprite.MouseEnabled = false;
            _recipeList = new ScrollingList((typeof(IAPTokenView)))
            {
                Layout = layout,
                CreateItemFunction = CreateItem,
                InnerBounds = innerRectangle,
                OuterBounds = outerRectangle,
                Mask = maskSprite,
            };

            _recipeList.TouchBegin += OnTouchBegin;
            _recipeList.TouchEnd += OnTouchEnd;
            _recipeList.ItemData += OnItemData;

            _recipeList.AddChild(maskSprite);
            // Setting the count creates the items through CreateItem and fills them through
            // OnItemData.
            _recipeList.ItemCount = Tokens.Table.Count;
            AddChild(_recipeList);
        }
        private void OnItemData(object sender, ListViewItemEventArgs e)
        {
            var tokenViewer = e.DisplayItem as IAPTokenView;
            // The item index selects the table entry by position.
            tokenViewer.SetContent(Tokens.Table.ElementAt(e.ItemIndex), (int)(10));
        }

        private void OnTouchBegin(object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.Target is IAPTokenView iapTokenView)
            {
                _currentToken = iapTokenView;
                _startTouch = touchEvent.StagePos;
                _currentToken = touchEvent.Target as IAPTokenView;
                // Removing the handler before adding it keeps a second touch begin without a touch
                // end from subscribing twice.
                Stage.CaptureTouchMove -= OnTouchMove;
                Stage.CaptureTouchMove += OnTouchMove;
            }
        }

        private void OnTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            // A touch end can arrive after the control has left the stage.
            if (Stage != null)
            {
                Stage.CaptureTouchMove -= OnTouchMove;    
            }
        }
        
        private void OnTouchMove(object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.PrimaryTouch)
            {
                // A move from (100,200) to (130,240) has a length of 50, so it is enough to
                // trigger the check.
                if ((touchEvent.StagePos - _startTouch).Length >= _minDistanceForGrab)
                {
                    var angle = MenuUtils.AngleBetweenVectors(new Vector2(0,1), touchEvent.StagePos - _startTouch);
                    _angleLabel.Text = angle.ToString();
                    if (IsValidAngle(angle))
                    {
                        Stage.CaptureTouchMove -= OnTouchMove;
                        _recipeList.StopMoving();
                        OnGrab?.Invoke(_currentToken);
                    }
                    else
                    {
                        // Capture ends even when the angle is rejected, so a drag already judged
                        // as a scroll cannot become a grab later in the same touch.
                        Stage.CaptureTouchMove -= OnTouchMove;
                    }
                }
                
            }
        }

        private bool IsValidAngle(double angle)
        {
            for (int i = 0; i < _rangeList.Count; i++)
            {
                // Both bounds are inclusive: an angle of 37 is accepted and 37.5 is not.
                if (angle >= _rangeList[i].Item1 && angle <= _rangeList[i].Item2)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The args are ignored and every item is the same view type. Content is supplied later by
        /// OnItemData.
        /// </summary>
        private DisplayObject CreateItem(int itemIndex,params object[] args )
        {
            return DisplayObject.Create<IAPTokenView>();
        }
    }
}
