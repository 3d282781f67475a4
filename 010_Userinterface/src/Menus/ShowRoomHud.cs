/*
 * Builds the touch overlay for a 3D car showroom: five icon buttons, a car-name label, a nearly
 * transparent full-screen sprite for swipes, and a car thumbnail list that is only built when
 * first opened. Init creates the controls, and AlignAssets places them against LocalViewport,
 * again on every UpdateLayout. RegisterBaseListeners takes the first ShowRoomComponent in the
 * world and wires buttons, swipes and stage touches to it. Next, previous and swipe handlers ask
 * the component to change car, then refresh the label from GetCurrentCar. The list shows the
 * component's CarList and highlights CurrentCarIndex; taps on the HUD or stage hide it.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.UILib.Input;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components.Graphics.MenuRoom;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Generic.Cells;
using Game.Online;
using Game.Utils;
using Game.Utils.Extensions;
using UserInterface.Controls;
using UserInterface.Menus.Showroom;
using UserInterface.Prompts;
using UserInterface.Utilities;
using UserInterface.Widgets;
using EngineOnline;
using EngineOnline.Engine;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace UserInterface.Menus
{
    public partial class ShowRoomHUD : MenuBase, IFastAccess
    {
        /// <summary>
        /// Created in Init; RegisterBaseListeners and AlignAssets dereference these, so Init has to
        /// run before either does real work.
        /// </summary>
        [FastAccess]
        private FancyButton btn_next, btn_previous, btn_rotationCar, btn_GoToTycoon, btn_listCars;
        [FastAccess]
        private TextBase txt_CarName;
        [FastAccess]
        private Sprite _gestureCatcher;
        /// <summary>
        /// Filled from the world in RegisterBaseListeners and left null when no ShowRoomComponent
        /// exists, which is why most handlers test it first.
        /// </summary>
        [FastAccess]
        private ShowRoomComponent showRoom = null;
        /// <summary>
        /// Stays null until the first ShowList call creates it, so code that hides it checks for
        /// null.
        /// </summary>
        [FastAccess]
        private ScrollableListView _thumbnailView = null;
        /// <summary>
        /// Used as both the row and column gap of the thumbnail list.
        /// </summary>
        private const float _itemsSpacing = 5;
        /// <summary>
        /// Holds the showroom's CarList as passed to SetContent; thumbnail rows read it by
        /// ItemIndex.
        /// </summary>
        [FastAccess]
        private List<Car> _cars;

        [FastAccess]
        private Sprite _bgThumbnailView;
        /// <summary>
        /// Built over _gestureCatcher in RegisterBaseListeners and used only to receive swipes.
        /// </summary>
        private UIGestureDetector Gesture;
        /// <summary>
        /// Set at the end of Init so AlignAssets does nothing if UpdateLayout reaches it before the
        /// controls exist.
        /// </summary>
        [FastAccess]
        bool initialize = false;

        public ShowRoomHUD():base()
        {
            #region Content intial
            Name = "menu_ShowRoomHUD";
            #endregion //Content intial
        }

        protected override void Init()
        {
            var bounds = LocalViewport;
            // Sized to the viewport at Init time; AlignAssets later moves its origin but never
            // resizes it.
            _gestureCatcher = Draw.DrawRectangle(new Rectangle(0, 0, bounds.Width, bounds.Height));
            // Kept almost invisible; OnRotationPressed hides it to stop swipes while rotation mode
            // is on.
            _gestureCatcher.Alpha = 0.00001f;
            AddChild(_gestureCatcher);

            // Each button uses one 150x150 container for all three visual states, with a 50x50
            // icon centred in it: (150 - 50) / 2 = 50 on each axis.
            ContainerControl container = new ContainerControl();
            container.AnchorBounds = new Rectangle(0, 0, 150, 150);

            BitmapBase bitmap = new BitmapBase(Assets.showroom.next, false, 50, 50);
            bitmap.X = (container.AnchorBounds.Width - bitmap.Width) / 2;
            bitmap.Y = (container.AnchorBounds.Height - bitmap.Height) / 2;
            container.AddChild(bitmap);

            btn_next = new FancyButton(150, 150, container, container, container);
            btn_next.Name = "btn_next";
            AddChild(btn_next);

            container = new ContainerControl();
            container.AnchorBounds = new Rectangle(0, 0, 150, 150);

            bitmap = new BitmapBase(Assets.showroom.previous, false, 50, 50);
            bitmap.X = (container.AnchorBounds.Width - bitmap.Width) / 2;
            bitmap.Y = (container.AnchorBounds.Height - bitmap.Height) / 2;
            container.AddChild(bitmap);

            btn_previous = new FancyButton(150, 150, container, container, container);
            btn_previous.Name = "btn_previous";
            AddChild(btn_previous);

            container = new ContainerControl();
            container.AnchorBounds = new Rectangle(0, 0, 150, 150);

            bitmap = new BitmapBase(Assets.showroom.skip, false, 50, 50);
            bitmap.X = (container.AnchorBounds.Width - bitmap.Width) / 2;
            bitmap.Y = (container.AnchorBounds.Height - bitmap.Height) / 2;
            container.AddChild(bitmap);

            btn_GoToTycoon = new FancyButton(150, 150, container, container, container);
            btn_GoToTycoon.Name = "btn_GoToTycoon";
            AddChild(btn_GoToTycoon);

            container = new ContainerControl();
            container.AnchorBounds = new Rectangle(0, 0, 150, 150);

            bitmap = new BitmapBase(Assets.showroom.camera, false, 50, 50);
            bitmap.X = (container.AnchorBounds.Width - bitmap.Width) / 2;
            bitmap.Y = (container.AnchorBounds.Height - bitmap.Height) / 2;
            container.AddChild(bitmap);

            btn_rotationCar = new FancyButton(150, 150, container, container, container);
            btn_rotationCar.Name = "btn_rotationCar";
            AddChild(btn_rotationCar);

            container = new ContainerControl();
            container.AnchorBounds = new Rectangle(0, 0, 150, 150);

            bitmap = new BitmapBase(Assets.showroom.list, false, 50, 50);
            bitmap.X = (container.AnchorBounds.Width - bitmap.Width) / 2;
            bitmap.Y = (container.AnchorBounds.Height - bitmap.Height) / 2;
            container.AddChild(bitmap);

            btn_listCars = new FancyButton(150, 150, container, container, container);
            btn_listCars.Name = "btn_listCars";
            AddChild(btn_listCars);

            txt_CarName = new TextBase();
            txt_CarName.Name = "txt_CarName";
            // The 500-wide box is centred horizontally by AlignAssets, and bottom alignment keeps
            // the text on the box's lower edge.
            txt_CarName.Width = 500;
            txt_CarName.Height = 250;
            txt_CarName.FontSize = 500;
            txt_CarName.Text = "";
            txt_CarName.TextColor32 = Color32.White;
            txt_CarName.Align = TextFormatAlign.Center;
            txt_CarName.VAlign = TextFormatVAlign.Bottom;
            txt_CarName.Name = "txt_CarName";
            AddChild(txt_CarName);

            // Must be true before AlignAssets runs, or the call below would leave every control at
            // 0,0.
            initialize = true;
            AlignAssets();
            base.Init();
        }
        /// <summary>
        /// Pins controls to the viewport with a 10-pixel margin. For a 1920x1080 viewport at the
        /// origin and 150-pixel buttons, btn_next lands at X = 1920 - 150 - 10 = 1760 and Y = 540 -
        /// 75 = 465.
        /// </summary>
        private void AlignAssets()
        {
            if (initialize)
            {
                var rect = LocalViewport;
                btn_rotationCar.X = rect.X + 10;
                btn_rotationCar.Y = rect.Y + 10;

                btn_listCars.X = rect.X + 10;
                btn_listCars.Y = rect.Height - btn_listCars.Height - 10;

                btn_next.X = rect.X + rect.Width - btn_next.Width - 10;
                btn_next.Y = rect.Y + rect.Height * 0.5f - btn_next.Height * 0.5f;

                btn_previous.X = rect.X + 10;
                btn_previous.Y = rect.Y + rect.Height * 0.5f - btn_previous.Height * 0.5f;

                btn_GoToTycoon.X = rect.X + rect.Width - btn_GoToTycoon.Width - 10;
                btn_GoToTycoon.Y = rect.Y + rect.Height - btn_GoToTycoon.Height - 10;

                txt_CarName.X = rect.X + rect.Width * 0.5f - txt_CarName.Width * 0.5f;
                // Puts the label's bottom edge 100 pixels above the viewport's bottom.
                txt_CarName.Y = rect.Y + rect.Height - txt_CarName.Height - 100;

                _gestureCatcher.X = rect.X;
                _gestureCatcher.Y = rect.Y;
            }
        }


        public override void UpdateLayout()
        {
            AlignAssets();
            base.UpdateLayout();
        }

        protected override void Destroy()
        {
            base.Destroy();
        }

        protected override void RegisterBaseListeners()
        {
            base.RegisterBaseListeners();
            btn_next.TouchTap += OnNextCar;
            btn_previous.TouchTap += OnPreviousCar;
            btn_GoToTycoon.TouchTap += OnGoToTycoon;
            btn_rotationCar.TouchTap += OnRotationPressed;
            btn_listCars.TouchTap += ShowList;

            // Only the first ShowRoomComponent found is used; with none, the showroom events stay
            // unsubscribed and the car buttons do nothing.
            var s = Stage.World.Root.FindComponents<ShowRoomComponent>().FirstOrDefault();
            if(s != null)
            {
                showRoom = s;
                showRoom.OnFirstCarLoaded += OnCarFirstLoaded;
                showRoom.OnSpecificCarSelected += OnSpecificCarSelected;
            }

            Stage.TouchBegin += StageTouchBeginHandler;
            Stage.TouchMove += StageTouchMoveHandler;
            // Capture taps from both this HUD and the stage go to OnHudTouched, so almost any tap
            // closes the list and resets the camera.
            this.CaptureTouchTap += OnHudTouched;
            Stage.CaptureTouchTap += OnHudTouched;

            Gesture = new UIGestureDetector(_gestureCatcher); 
            Gesture.Swipe += OnSwipe;
        }

        protected override void UnregisterBaseListeners()
        {
            base.UnregisterBaseListeners();
            btn_next.TouchTap -= OnNextCar;
            btn_previous.TouchTap -= OnPreviousCar;
            btn_GoToTycoon.TouchTap -= OnGoToTycoon;
            btn_rotationCar.TouchTap -= OnRotationPressed;
            btn_listCars.TouchTap -= ShowList;
            // Gesture is created in RegisterBaseListeners, so this assumes that method ran first.
            Gesture.Swipe -= OnSwipe;
            if(showRoom != null)
            {
                showRoom.OnFirstCarLoaded -= OnCarFirstLoaded;
            }

            Stage.TouchBegin -= StageTouchBeginHandler;
            Stage.TouchMove -= StageTouchMoveHandler;
            this.CaptureTouchTap -= OnHudTouched;
            Stage.CaptureTouchTap -= OnHudTouched;
        }

        /// <summary>
        /// A left swipe moves to the next car and a right swipe to the previous one; None and any
        /// other direction change nothing.
        /// </summary>
        private void OnSwipe(object sender, GestureEventArgs e)
        {
            if (e.Direction == GestureEventArgs.SwipeDirection.None)
            {
                return;
            }
            else if (e.Direction == GestureEventArgs.SwipeDirection.Left)
            {
                if (showRoom != null)
                {
                    showRoom.nextCar();
                    // GetCurrentCar can return null, as OnCarFirstLoaded shows; the
                    // null-conditional then passes a null name to LocString.
                    txt_CarName.Text = (showRoom.GetCurrentCar()?.Name).LocString();
                }
            }
            else if (e.Direction == GestureEventArgs.SwipeDirection.Right)
            {
                if (showRoom != null)
                {
                    showRoom.previousCar();
                    txt_CarName.Text = (showRoom.GetCurrentCar()?.Name).LocString();
                }
            }
        }

        protected override void RegisterFocusedListeners()
        {
            base.RegisterFocusedListeners();
        }

        protected override void UnregisterFocusedListeners()
        {
            base.UnregisterFocusedListeners();
        }

        /// <summary>
        /// Ignores events whose sender is not exactly a Stage, a subclass included. Otherwise it
        /// forwards a touch begin to the root touch manager with a zero vector instead of the touch
        /// position.
        /// </summary>
        protected virtual void StageTouchBeginHandler(object sender, TouchEventArgs touchEvent)
        {
            if (sender.GetType() != typeof(Stage))
            {
                return;
            }

            this.Root.UITouchManager.CallOnTouchBegin(default(Vector2));
        }

        /// <summary>
        /// Same filter as StageTouchBeginHandler, forwarding a touch move with a zero vector.
        /// </summary>
        protected virtual void StageTouchMoveHandler(object sender, TouchEventArgs touchEvent)
        {
            if (sender.GetType() != typeof(Stage))
            {
                return;
            }
            this.Root.UITouchManager.CallOnTouchMove(default(Vector2));
        }

        protected void OnNextCar(object sender, TouchEventArgs touchEvent)
        {
            if (showRoom != null)
            {
                showRoom.nextCar();
                txt_CarName.Text = (showRoom.GetCurrentCar()?.Name).LocString();
            }
        }

        /// <summary>
        /// Toggles the list. On the first call it is created and hidden, so control falls to the
        /// else branch and the first tap shows it.
        /// </summary>
        protected void ShowList(object sender, TouchEventArgs touchEvent)
        {
            if(_thumbnailView == null)
            {
                CreateThumbnailView();
                _thumbnailView.Visible = false;
                _bgThumbnailView.Visible = false;
            }
            if (_thumbnailView.Visible)
            {
                _thumbnailView.Visible = false;
                _bgThumbnailView.Visible = false;
            }
            else
            {
                _thumbnailView.Visible = true;
                _bgThumbnailView.Visible = true;
                if (showRoom != null)
                {
                    // The content and selected index are reloaded on every open, so the list
                    // follows CarList and CurrentCarIndex as they are at that moment.
                    SetContent(showRoom.CarList);
                    _thumbnailView.Value = showRoom.CurrentCarIndex;
                }
            }
        }

        /// <summary>
        /// Draws a black panel 520 wide over the viewport's full height and places the list in a
        /// 510-wide area starting at X 5, leaving 5 pixels of panel on each side (5 + 510 = 515,
        /// 520 - 515 = 5).
        /// </summary>
        private void CreateThumbnailView()
        {
            var localbounds = LocalViewport;

            _bgThumbnailView = new Sprite();
            _bgThumbnailView.Graphics.BeginFill(0);
            _bgThumbnailView.Graphics.DrawRect(0, 0, 520, localbounds.Height);
            _bgThumbnailView.Graphics.EndFill();
            _bgThumbnailView.Visible = true;
            AddChild(_bgThumbnailView);

            var rectView = new Rectangle(5, 0, 510, localbounds.Height);
            var settings = new ListSettings(new Ixtarex.Engine.UI.Controls.List.TopAlignedList()
                                                    , typeof(ShowRoomItemThumbnail)
                                                    , listBounds: rectView
                                                    , indexIncrement: 2
                                                    , rowSpacing: _itemsSpacing
                                                    , columnSpacing: _itemsSpacing);

            _thumbnailView = new ScrollableListView(settings);
            // Only one thumbnail can be selected at a time.
            _thumbnailView.MaxSelectableItems = 1;

            // The mask clips rows that scroll outside rectView.
            _thumbnailView.AddMask();

            // Each visible row asks OnBCarThumbnailData for its content, by index into _cars.
            _thumbnailView.ItemData += OnBCarThumbnailData;

            AddChild(_thumbnailView);
        }

        /// <summary>
        /// Needs _thumbnailView to exist, which only CreateThumbnailView ensures. ItemCount comes
        /// from the list, so every row index stays inside _cars.
        /// </summary>
        public void SetContent(List<Car> cars)
        {
            _cars = cars;
            _thumbnailView.ItemCount = _cars.Count;
        }

        /// <summary>
        /// Builds a thumbnail when the list supplies no display item, otherwise refills the one it
        /// is given. If that item is not a ShowRoomItemThumbnail, item is null and the row is left
        /// as it was.
        /// </summary>
        private void OnBCarThumbnailData(object sender, ListViewItemEventArgs e)
        {
            var car = _cars[e.ItemIndex];
            ShowRoomItemThumbnail item = null;

            if (e.DisplayItem == null)
            {
                item = new ShowRoomItemThumbnail(car, 250, OnCarTouch);
                e.DisplayItem = item;
            }
            else
            {
                item = e.DisplayItem as ShowRoomItemThumbnail;
                item?.SetContent(car, 250, OnCarTouch);
            }
            if(showRoom != null)
            {
                // Highlights only the row whose index equals the showroom's current car.
                item?.UpdateSelection(e.ItemIndex == showRoom.CurrentCarIndex);
            }
        }

        /// <summary>
        /// A thumbnail tap asks the showroom to load that car by token; the list is then closed by
        /// OnSpecificCarSelected if the component raises it.
        /// </summary>
        private void OnCarTouch(Car car)
        {
            showRoom?.loadSpecificCar(car.TokenID.Value);
        }

        /// <summary>
        /// Toggles rotation mode and, while it is on, hides next, previous, the list button and the
        /// swipe catcher. The rotation and tycoon buttons stay visible, so rotation mode can be
        /// turned off again.
        /// </summary>
        protected void OnRotationPressed(object sender, TouchEventArgs touchEvent)
        {
            if (showRoom != null)
            {
                showRoom.SwitchRotationMode();
                btn_next.Visible = !showRoom.RotationCarActivated;
                btn_previous.Visible = !showRoom.RotationCarActivated;
                btn_listCars.Visible = !showRoom.RotationCarActivated;
                _gestureCatcher.Visible = !showRoom.RotationCarActivated;
            }
        }

        protected void OnPreviousCar(object sender, TouchEventArgs touchEvent)
        {
            if (showRoom != null)
            {
                showRoom.previousCar();
                txt_CarName.Text = (showRoom.GetCurrentCar()?.Name).LocString();
            }
        }

        /// <summary>
        /// Subscribed only when showRoom was found, so showRoom is not null here. When no current
        /// car exists, the label gets the localised null name and a one-button alert is shown with
        /// no callback.
        /// </summary>
        protected void OnCarFirstLoaded(object sender, EventArgs e)
        {
            txt_CarName.Text = (showRoom.GetCurrentCar()?.Name).LocString();
            if(showRoom.GetCurrentCar() == null)
            {
                PromptData _data = new PromptData();
                _data.title = "ToLoc : You don't have any cars in your garage";
                _data.desc = "ToLoc : Level up to unlock them";
                _data.promptType = PromptType.Alert;
                _data.buttons.Add(new PromptData.ButtonData { name = "//Ok", img = "Menus/assets/png/" + Assets.common.btn_generique_green, callback = null });
                Root.PromptManager.ShowPrompt(_data);
            }
        }

        /// <summary>
        /// Closes the list once a specific car has been loaded.
        /// </summary>
        protected void OnSpecificCarSelected(object sender, EventArgs e)
        {
            if(_thumbnailView != null)
            {
                _thumbnailView.Visible = false;
                _bgThumbnailView.Visible = false;
            }
        }

        /// <summary>
        /// Hides the list if it was ever created and returns the showroom camera to its reset
        /// state.
        /// </summary>
        protected void OnHudTouched(object sender, TouchEventArgs touchEvent)
        {
            if (_thumbnailView != null)
            {
                _thumbnailView.Visible = false;
                _bgThumbnailView.Visible = false;
            }
            if(showRoom != null)
            {
                showRoom.ResetCamera();
            }
        }
        
        /// <summary>
        /// Starts loading the tycoon with the signed-in player's FedId, then removes this handler
        /// so later taps on the button start no second load.
        /// </summary>
        protected void OnGoToTycoon(object sender, TouchEventArgs touchEvent)
        {
            Stage.World.GetGlobalComponent<GameClientComponent>().LoadTycoon(Stage.World.GetAuthentication_Atlas().FedId);
            btn_GoToTycoon.TouchTap -= OnGoToTycoon;
        }
    }
}
