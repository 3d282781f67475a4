/*
 * Shows one crew-competition task slot inside a 500-unit-wide panel. The panel builds its child
 * display objects when it is added to the stage, and redraws them each time Data is assigned.
 * SetContent chooses one of three layouts: empty, waiting until available, or available. The
 * start, delete and get-now buttons pass the slot index and task id to the DirtTrackBridge, which
 * is looked up through the RootManager. Data should be assigned only after the box is on stage,
 * because the children that SetContent touches are created in the AddedToStage handler.
 */
using System;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Assets;
using UserInterface.Bridges;
using UserInterface.Bridges.Market;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.CrewCompetition
{
    public class CurrentTaskBox : Sprite, IFastAccess
    {
        private string _fedID = string.Empty;
        
        /// <summary>
        /// A value of -1 marks a box that is not tied to a numbered slot; OnDeleteButton and the
        /// delete-button visibility rule in SetContent both branch on it.
        /// </summary>
        private int _slotIndex;
        private TaskVO _data;
        
        private Sprite bounds;
        private Sprite mc_bg_image;
        private TextBase tf_top_label;
        private TextBase tf_points;
        private TextBase tf_desc;
        private TextBase tf_timer;
        private TextBase tf_current_quantity;
        private TextBase tf_available_in;
        private TextBase tf_duration;
        private BitmapBase mc_task_image;
        private FancyButton _btnStart;
        private FancyButton _btnDelete;
        private FancyButton _btnRefresh;

        private float _height;
        
        private RootManager _root;

        /// <summary>
        /// Looked up from the root manager on every access rather than cached; it yields null when
        /// _root is null.
        /// </summary>
        private DirtTrackBridge DirtTrackBridge => _root?.GetBridge<DirtTrackBridge>();
        public string FedID { get { return _fedID; } set { _fedID = value; } }
        public int SlotIndex { get { return this._slotIndex; } set { this._slotIndex = value; } }
        /// <summary>
        /// The setter re-renders at once, so assigning the same object again redraws the box after
        /// that task's state has changed.
        /// </summary>
        public TaskVO Data { get { return this._data; } set { this._data = value; SetContent(); } }

        /// <summary>
        /// The height sets the backing rectangle, and the button Y positions are measured from its
        /// bottom edge; building the children waits until AddedToStage fires.
        /// </summary>
        public CurrentTaskBox(float height, RootManager root)
        {
            this._height = height;
            this._root = root;
            AddedToStage += Init;
        }   

        private void Init(object sender, EventArgs e)
        {
            // Elements must exist before listeners are attached, since AddBaseEventListener
            // subscribes to the buttons created here.
            ElementsSetup();
            AddBaseEventListener();
        }
        
        void ElementsSetup()
        {
            // The translucent 500-wide rectangle is the reference frame: buttons and the task
            // image are centred on its width.
            bounds = new Sprite();
            bounds.Graphics.BeginFill(0x000000);
            bounds.Graphics.DrawRect(0, 0, 500, _height);
            bounds.Graphics.EndFill();
            bounds.Alpha = 0.5f;
            AddChild(bounds);

            mc_bg_image = new Sprite();
            mc_bg_image.Graphics.BeginFill(0x232323);
            mc_bg_image.Graphics.DrawRect(0, 0, 450, 450);
            mc_bg_image.Graphics.EndFill();
            // With widths 500 and 450 this gives 250 - 225 = 25, which is why every text field
            // uses X = 25 and the background's width, so the text lines up with the grey square.
            mc_bg_image.X = bounds.Width * 0.5f - mc_bg_image.Width * 0.5f;
            mc_bg_image.Y = 25;
            AddChild(mc_bg_image);

            mc_task_image = new BitmapBase();
            AddChild(mc_task_image);

            tf_top_label = new TextBase();
            tf_top_label.Name = "tf_top_label";
            tf_top_label.FontName = "rajdhani_semibold";
            tf_top_label.FontSize = 100;
            tf_top_label.TextColor = 0xFFFFFF;
            tf_top_label.Width = mc_bg_image.Width;
            tf_top_label.Align = TextFormatAlign.Center;
            tf_top_label.VAlign = TextFormatVAlign.Center;
            tf_top_label.X = 25;
            tf_top_label.Y = 10;
            tf_top_label.Text = "TASK";
            AddChild(tf_top_label);
            tf_top_label.Visible = false;

            tf_desc = new TextBase();
            tf_desc.Name = "tf_desc";
            tf_desc.FontName = "rajdhani_semibold";
            tf_desc.FontSize = 100;
            tf_desc.TextColor = 0xFFFFFF;
            tf_desc.Width = mc_bg_image.Width;
            tf_desc.Align = TextFormatAlign.Center;
            tf_desc.VAlign = TextFormatVAlign.Center;
            tf_desc.X = 25;
            // TextHeight here is measured from the placeholder "TASK" at size 100. SetContent
            // later changes the text but never recomputes positions, so this layout is fixed at
            // setup.
            tf_desc.Y = tf_top_label.Y + tf_top_label.TextHeight + 10;
            tf_desc.Text = "DO STUFF";
            AddChild(tf_desc);
            tf_desc.Visible = false;

            tf_current_quantity = new TextBase();
            tf_current_quantity.Name = "tf_current_quantity";
            tf_current_quantity.FontName = "rajdhani_semibold";
            tf_current_quantity.FontSize = 65;
            tf_current_quantity.TextColor = 0xFFFFFF;
            tf_current_quantity.Width = mc_bg_image.Width;
            tf_current_quantity.Align = TextFormatAlign.Center;
            tf_current_quantity.VAlign = TextFormatVAlign.Center;
            tf_current_quantity.X = 25;
            tf_current_quantity.Y = 75;
            tf_current_quantity.Text = "DO STUFF";
            AddChild(tf_current_quantity);
            tf_current_quantity.Visible = false;


            tf_timer = new TextBase();
            tf_timer.Name = "tf_timer";
            tf_timer.FontName = "rajdhani_semibold";
            tf_timer.FontSize = 100;
            tf_timer.TextColor = 0xFFFFFF;
            tf_timer.Width = mc_bg_image.Width;
            tf_timer.Align = TextFormatAlign.Center;
            tf_timer.VAlign = TextFormatVAlign.Center;
            tf_timer.Text = "DO STUFF";
            tf_timer.X = 25;
            // Places the timer 65 units above the bottom of the background square: 25 + 450 -
            // TextHeight - 65.
            tf_timer.Y = mc_bg_image.Y + mc_bg_image.Height - tf_timer.TextHeight - 65;
            AddChild(tf_timer);
            tf_timer.Visible = false;


            tf_available_in = new TextBase();
            tf_available_in.Name = "tf_available_in";
            tf_available_in.FontName = "rajdhani_semibold";
            tf_available_in.FontSize = 100;
            tf_available_in.TextColor = 0xFFFFFF;
            tf_available_in.Width = mc_bg_image.Width;
            tf_available_in.Align = TextFormatAlign.Center;
            tf_available_in.VAlign = TextFormatVAlign.Center;
            tf_available_in.X = 25;
            // bounds.Y is 0, so this resolves to Y = 100.
            tf_available_in.Y = bounds.Y + 100;
            tf_available_in.Text = "menu.AVAILABLE_IN".LocString();
            AddChild(tf_available_in);
            tf_available_in.Visible = false;

            tf_points = new TextBase();
            tf_points.Name = "tf_points";
            tf_points.FontName = "rajdhani_semibold";
            tf_points.FontSize = 100;
            tf_points.TextColor = 0xFFFFFF;
            tf_points.Width = mc_bg_image.Width;
            tf_points.Align = TextFormatAlign.Center;
            tf_points.VAlign = TextFormatVAlign.Center;
            tf_points.X = 25;
            tf_points.Y = tf_desc.Y + tf_desc.TextHeight + 20;
            tf_points.Text = "x points";
            AddChild(tf_points);
            tf_points.Visible = false;

            tf_duration = new TextBase();
            tf_duration.Name = "tf_duration";
            tf_duration.FontName = "rajdhani_semibold";
            tf_duration.FontSize = 65;
            tf_duration.TextColor = 0xFFFFFF;
            tf_duration.Width = mc_bg_image.Width;
            tf_duration.Align = TextFormatAlign.Center;
            tf_duration.VAlign = TextFormatVAlign.Center;
            
            // Overrides the earlier Y of 75 and puts the progress text in the top label's place.
            // SetContent hides the top label whenever it shows this field for the player's active
            // task.
            tf_current_quantity.X = 25;
            tf_current_quantity.Y = 10;
            
            tf_duration.X = 25;
            // Shares the timer's row. The waiting layout shows the timer and hides the duration,
            // while the available layout does the reverse, so the two never appear together there.
            tf_duration.Y = tf_timer.Y;
            tf_duration.Text = "x points";
            AddChild(tf_duration);
            tf_duration.Visible = false;

            
            _btnStart = CreateButton("menu.START_BTN_CAPS".LocString());
            _btnStart.X = bounds.X + bounds.Width * 0.5f - _btnStart.Width * 0.5f;
            // Start sits 10 units above the bottom edge. Delete and get-now both sit 200 above it,
            // but get-now is visible only in the waiting layout, where delete is hidden.
            _btnStart.Y = bounds.Y + bounds.Height - _btnStart.Height - 10;
            AddChild(_btnStart);
            
            _btnDelete = CreateButton("menu.DELETE_BTN_CAPS".LocString());
            _btnDelete.X = bounds.X + bounds.Width * 0.5f - _btnDelete.Width * 0.5f;
            _btnDelete.Y = bounds.Y + bounds.Height - _btnDelete.Height - 200;
            AddChild(_btnDelete);
            
            // The skip cost is read once when the box is built and baked into the label text.
            _btnRefresh = CreateButton("menu.GET_NOW_BTN_CAPS".LocString(DirtTrackBridge.GetSkipWaitTaskCost().ToString()));
            _btnRefresh.X = bounds.X + bounds.Width * 0.5f - _btnRefresh.Width * 0.5f;
            _btnRefresh.Y = bounds.Y + bounds.Height - _btnRefresh.Height - 200;
            AddChild(_btnRefresh);
            _btnRefresh.Visible = false;
            
            // The gem icon is set to width 50 with ScaleY copied from ScaleX to keep its aspect
            // ratio. It is vertically centred on the get-now button, 125 units from its right
            // edge.
            BitmapBase icoGem = new BitmapBase(currencies.icon_gem, false, 50, 50);
            icoGem.Name = "ico_gem";
            icoGem.Width = 50;
            icoGem.ScaleY = icoGem.ScaleX;
            icoGem.X = _btnRefresh.Width - 125;
            icoGem.Y = _btnRefresh.Height * 0.5f - icoGem.Height * 0.5f;
            _btnRefresh.AddChild(icoGem);
        }

        private void AddBaseEventListener()
        {
            _btnStart.TouchTap += OnStartButton;
            _btnDelete.TouchTap += OnDeleteButton;
            _btnRefresh.TouchTap += OnRefreshButton;

            // Only the stage-removal path detaches the button handlers; the AddedToStage
            // subscription made in the constructor stays in place.
            RemovedFromStage += OnRemovedFromStage;
        }
        
        void OnRemovedFromStage(object sender, EventArgs e)
        {
            // Unsubscribes itself first so that this cleanup runs once per subscription.
            RemovedFromStage -= OnRemovedFromStage;
            RemoveBaseEventListener();
        }
        
        private void RemoveBaseEventListener()
        {
            _btnStart.TouchTap -= OnStartButton;
            _btnDelete.TouchTap -= OnDeleteButton;
            _btnRefresh.TouchTap -= OnRefreshButton;
        }

        private void OnRefreshButton(object sender, TouchEventArgs touchEvent)
        {
            DirtTrackBridge.SkipWaitTask(SlotIndex, _data.TaskId);
        }

        private void OnStartButton(object sender, TouchEventArgs touchEvent)
        {
            // interactable is set in SetContent from the bridge's AvailableTasks count, so a tap
            // on a disabled start button sends nothing.
            if (_btnStart.interactable)
            {
                DirtTrackBridge.StartTask(SlotIndex, _data.TaskId);
            }
        }

        private void OnDeleteButton(object sender, TouchEventArgs touchEvent)
        {
            // A numbered slot deletes by slot and task id. An unslotted box (-1) can only drop the
            // player's own active task, and it does nothing otherwise.
            if (SlotIndex != -1)
            {
                DirtTrackBridge.DeleteTask(SlotIndex, _data.TaskId);
            }
            else
            {
                if (_data.IsMyActiveTask)
                {
                    DirtTrackBridge.DeleteMyActiveTask();
                }
            }
        }

        /// <summary>
        /// A null task clears everything. A task that is not yet available shows a timer icon, a
        /// countdown and the get-now button. An available task shows its name, description, points
        /// and duration.
        /// </summary>
        private void SetContent()
        {
            if (_data == null)
            {
                ClearContent();
            }
            else
            {
                if (!_data.IsAvailable)
                {
                    ClearContent();
                    // ClearContent has just hidden everything, so only the waiting-layout elements
                    // are turned back on here.
                    mc_task_image.Visible = true;
                    mc_task_image.Img = common.icn_timer;
                    _btnRefresh.Visible = true;
                    tf_timer.Visible = true;
                    tf_available_in.Visible = true;
                    ScaleAndPlaceImage();
                    
                    UpdateTimer();
                }
                else
                {
                    // This branch does not call ClearContent, so each element is given its
                    // visibility explicitly, with delete and start decided further down.
                    tf_current_quantity.Visible = false;
                    _btnRefresh.Visible = false;
                    tf_timer.Visible = false;
                    tf_available_in.Visible = false;
                    mc_task_image.Visible = true;
                    
                    tf_duration.Text = GetFormattedTaskDuration();
                    tf_duration.Visible = true;

                    tf_top_label.Text = _data.Name;
                    tf_top_label.Visible = true;
                    
                    tf_desc.Text = _data.Description;
                    tf_desc.Visible = true;
                    
                    tf_points.Text = _data.Points.ToString();
                    tf_points.Visible = true;

                    // A locked task shows the lock icon in place of its own image.
                    if (_data.IsLocked)
                    {
                        mc_task_image.Img = common.icon_lock;
                    }
                    else
                    {
                        mc_task_image.Img = _data.Image;
                    }

                    // For the player's active task, the name gives way to progress such as "3/10",
                    // the background turns green, and UpdateTimer replaces the duration text with
                    // the time left.
                    if (_data.IsMyActiveTask)
                    {
                        tf_top_label.Visible = false;
                        tf_current_quantity.Visible = true;
                        tf_current_quantity.Text = _data.CurrentQuantity + "/" + _data.Quantity;
                        UpdateTimer();
						Colorize.Tint(mc_bg_image, 0x48974F, 1);
                    }
                    else
                    {
						Colorize.Tint(mc_bg_image, 0x232323, 1);                        
                    }

                    ScaleAndPlaceImage();
                    
                    // && binds tighter than ||. Because IsAvailable is always true in this branch,
                    // the rule reduces to: active task, or any box whose SlotIndex is not -1.
                    _btnDelete.Visible = _data.IsMyActiveTask || _data.IsAvailable && SlotIndex != -1;
                    _btnStart.Visible = !_data.IsMyActiveTask && !_data.IsLocked && !_data.IsStarted;
                    if (_btnStart.Visible)
                    {
                        // Example: with AvailableTasks at 0 the start button is still shown, but
                        // it is not interactable and OnStartButton ignores taps.
                        _btnStart.interactable = DirtTrackBridge.AvailableTasks != 0;
                    }
                }
            }
        }

        private string GetFormattedTaskDuration()
        {
            string[] times = {"D", "H", "M", "S"};
            // The task's total Duration, not its remaining time, is formatted with day, hour,
            // minute and second labels.
            Time msTimeLeft = Time.FromMilliseconds((float)_data.Duration.TotalMilliseconds);
            return TextUtilities.FormatTime(msTimeLeft, times, true);
        }

        private void ClearContent()
        {
            // Resets the tint to the neutral grey, undoing the green that the active-task state
            // applies.
            Colorize.Tint(mc_bg_image, 0x232323, 1);
            tf_top_label.Visible = false;
            tf_desc.Visible = false;
            tf_points.Visible = false;
            tf_current_quantity.Visible = false;
            tf_timer.Visible = false;
            tf_available_in.Visible = false;
            tf_duration.Visible = false;
            mc_task_image.Visible = false;
            _btnDelete.Visible = false;
            _btnStart.Visible = false;
            _btnRefresh.Visible = false;
        }

        private void ScaleAndPlaceImage()
        {
            // Width is fixed at 75 and ScaleY copies ScaleX to keep the aspect ratio. X = 250 -
            // 37.5 = 212.5 centres the image, which then sits 10 units below the description.
            mc_task_image.Width = 75;
            mc_task_image.ScaleY = mc_task_image.ScaleX;
            mc_task_image.X = bounds.X + bounds.Width * 0.5f - mc_task_image.Width * 0.5f;
            mc_task_image.Y = tf_desc.Y + tf_desc.TextHeight + 10;
        }

        private FancyButton CreateButton(string text)
        {
            // Both visuals come from the same bitmap stretched to width 460. The copy darkened
            // with a 0.2 black tint is passed as both the second and third visual of the
            // FancyButton.
            BitmapBase bitmap = new BitmapBase(common.bluebutton, false, 50, 50);
            bitmap.Width = 460;
            BitmapBase darkenBitmap = new BitmapBase(common.bluebutton, false, 50, 50);
            darkenBitmap.Width = 460;
            Colorize.Tint(darkenBitmap,0, 0.2f);

            FancyButton fancyButton = new FancyButton(bitmap.Width, bitmap.Height, bitmap, darkenBitmap, darkenBitmap);
            TextBase txt_Btn = new TextBase();
            txt_Btn.FontName = "rajdhani_semibold";
            txt_Btn.TextColor = 0x3A3532;
            txt_Btn.Align = TextFormatAlign.Center;
            txt_Btn.VAlign = TextFormatVAlign.Middle;
            txt_Btn.FontSize = 40;
            // The label takes the button's anchor bounds and is centred both ways, so text of any
            // length stays centred.
            txt_Btn.Width = fancyButton.AnchorBounds.Width;
            txt_Btn.Height = fancyButton.AnchorBounds.Height;
            txt_Btn.Text = text;
            fancyButton.AddChild(txt_Btn);
            return fancyButton;
        }
        
        /// <summary>
        /// Public because nothing in this class drives it on a schedule; the owner must call it to
        /// advance the countdowns. The two checks are independent, so a task that is both
        /// unavailable and active updates both fields.
        /// </summary>
        public void UpdateTimer()
        {
            string[] times = {"D", "H", "M", "S"};
            if (_data != null && !_data.IsAvailable)
            {
                // The countdown to availability goes to tf_timer in the waiting layout.
                Time msTimeLeft = Time.FromMilliseconds((float)_data.TimeUntilAvailable.TotalMilliseconds);
                tf_timer.Text = TextUtilities.FormatTime(msTimeLeft, times, true);
            }
            
            if (_data != null && _data.IsMyActiveTask)
            {
                // Time left on the active task overwrites the duration text that SetContent wrote.
                Time msTimeLeft = Time.FromMilliseconds((float)_data.TimeLeft.TotalMilliseconds);
                tf_duration.Text = TextUtilities.FormatTime(msTimeLeft, times, true);
            }
        }
    }
}
