/*
 * Shows a toast that slides in from the right to report a task's progress as "current/total" text
 * with the task's image, plus a checkmark that pops in for completed tasks. Once the toast is on
 * stage it builds its children and subscribes to menu-stack and popup events. onTaskProgress
 * either shows a task at once or, when a toast is already up, a popup is populated or the HUD is
 * not the top menu, parks it in _taskStack. The slide-in completion starts a timer whose tick
 * slides the toast out, and the slide-out completion clears the current task and calls ShowNext,
 * which feeds the oldest queued task back through onTaskProgress. The Fast Access region reads and
 * writes fields by integer token.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Animation;
using UserInterface.Bridges.Goals;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Utilities;
using UserInterface.Popups;
using Game.Progression;
using Ixtarex.Engine.UI.VFX;
using Ixtarex.Aspects;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using UserInterface.Menus.LoginBonus.component;

namespace UserInterface.Components.Menus
{

    public class SpecializationProgress : Sprite, IFastAccess
    {
        /// <summary>
        /// True from the start of a slide-in until a slide-out begins; the menu and popup handlers
        /// change only Visible, so this can stay true while the toast is hidden.
        /// </summary>
        private bool _isShown = false;
        /// <summary>
        /// Resting X of the toast; the show and hide tweens move between XPos and XPos + 700, and
        /// with the default of 0 the toast rests at X = 0.
        /// </summary>
        public float XPos;
        /// <summary>
        /// Invisible 355x150 rectangle whose position and size are the layout frame for the label,
        /// arrow, image and checkmark.
        /// </summary>
        private Sprite bounds;
        private GoalsBridge _bridge;
        private TextBase _label;
        private TextBase _labelProgress;
        private BitmapBase _arrowButton;
        private BitmapBase _taskImage;
        private BitmapBase _checkmark;
        /// <summary>
        /// Checkmark scale after it is sized to 60 wide; the pop-in tween starts at this value plus
        /// 1 and returns to it.
        /// </summary>
        private float _checkmarkScale;
        private ITask _currentTask;
        /// <summary>
        /// Started after each slide-in; its tick starts the slide-out.
        /// </summary>
        private Timer _stayOnScreenTime;
        private Tween _hideAnim;
        private Tween _showAnim;
        private Tween _checkAnim;
        private VFX _particleBlast;
        private WorldDisplay mc_ModelsHolder;
        private BitmapBase _bg;
        /// <summary>
        /// First-in, first-out queue of tasks waiting to be shown; ShowNext takes index 0, and a
        /// newer update for a queued task moves that task to the end.
        /// </summary>
        private List<ITask> _taskStack;
        private RootManager _root;
        /// <summary>
        /// Lazily built map from type-and-field key to token, shared by every instance.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        public SpecializationProgress()
        {
            // Setup waits for AddedToStage because Init needs Stage to reach the root manager.
            AddedToStage += new System.EventHandler(Init);
            _taskStack = new List<ITask>();
        }

        private void Init(object sender, EventArgs e)
        {
            // Kept so the same manager is used when subscribing and unsubscribing; other methods
            // look the root up again from Stage.
            _root = DisplayObjectUtilities.GetRoot(Stage);
            ElementsSetup();
            AddBaseEventListeners();
        }

        private void ElementsSetup()
        {
            bounds = new Sprite();
            bounds.Graphics.BeginFill(0xE3E3E6);
            bounds.Graphics.DrawRect(0, 0, 355, 150);
            bounds.Graphics.EndFill();
            bounds.Visible = false;
            AddChild(bounds);

            _bg = new BitmapBase(Assets.specializations.bg_toast, false, 50, 50);
            _bg.Width = 355;
            _bg.Height = 150;
            AddChild(_bg);

            _label = new TextBase();
            _label.Name = "label";
            // The label is 60 narrower than the 355 frame and sits 20 in, so its centred text
            // spans X 20 to 315 of the frame.
            _label.Width = bounds.Width - 60;
            _label.FontName = "rajdhani_semibold";
            _label.TextColor = 0xFFFFFF;
            _label.Align = TextFormatAlign.CENTER;
            _label.Text = "BRUN";
            _label.FontSize = 40;
            _label.AntiSpillType = AntiSpillType.None;
            AddChild(_label);
            _label.X = bounds.X + 20;
            _label.Y = bounds.Y + 10;

            _labelProgress = new TextBase();
            _labelProgress.Name = "labelProgress";
            _labelProgress.Width = bounds.Width;
            _labelProgress.FontName = "rajdhani_semibold";
            _labelProgress.TextColor = 0xFFFFFF;
            _labelProgress.Align = TextFormatAlign.RIGHT;
            _labelProgress.Text = "BRUN";
            _labelProgress.FontSize = 40;
            _labelProgress.AntiSpillType = AntiSpillType.None;
            AddChild(_labelProgress);
            // The progress label spans the full 355 width but starts 100 left of the frame, so its
            // right-aligned text ends at X 255, clear of the arrow near the right edge.
            _labelProgress.X = bounds.X - 100;
            _labelProgress.Y = bounds.Y+85;


            GlowFilter filter = new GlowFilter(new Ixtarex.Engine.Color32(48, 124, 145, 255), 6, 6, 2, false);
            filter.BlurX = 5;
            filter.BlurY = 5;
            filter.Strength = 1.5f;
          
            _label.Filters = new Filter[]
            {
                filter
            };

            _arrowButton = new BitmapBase();
            _arrowButton.Img = Assets.common.icon_arrow;
            // A negative ScaleX mirrors the arrow image horizontally.
            _arrowButton.ScaleX = -1;
            _arrowButton.X = bounds.X + bounds.Width - 10;
            // Centres the arrow vertically in the frame: for an arrow of height h, Y = 75 - h/2.
            _arrowButton.Y = (bounds.Y +  bounds.Height * 0.5f) - _arrowButton.Height * 0.5f;
            AddChild(_arrowButton);

            _taskImage = new BitmapBase();
            _taskImage.Img = Assets.common.checkmark;
            AddChild(_taskImage);

            // Holds the VFX instances added by AddParticleBlast; mouse input is disabled so the
            // effects take no taps.
            this.mc_ModelsHolder = new WorldDisplay();
            this.mc_ModelsHolder.Name = "mc_vfxHolder";
            this.mc_ModelsHolder.MouseChildren = false;
            this.mc_ModelsHolder.MouseEnabled = false;
            this.AddChild(this.mc_ModelsHolder);

            _checkmark = new BitmapBase();
            _checkmark.Img = Assets.common.checkmark;
            _checkmark.Width = 60;
            // Copying ScaleX into ScaleY keeps the aspect ratio after the width is forced to 60.
            _checkmark.ScaleY = _checkmark.ScaleX;
            _checkmarkScale = _checkmark.ScaleX;
            _checkmark.Center();
            // With the 60-wide checkmark this gives X = 30 + 10 = 40, and Y places it 20 above the
            // frame's bottom edge.
            _checkmark.X = bounds.X + _checkmark.Width * 0.5f + 10;
            _checkmark.Y = bounds.Y + bounds.Height - _checkmark.Height * 0.5f - 20;
            AddChild(_checkmark);
            Colorize.Tint(_checkmark, 0x00FFAE);

            _stayOnScreenTime = new Timer(6500);

            // Starts hidden until a task is shown.
            Visible = false;
        }

        private void AddBaseEventListeners()
        {
            RemovedFromStage += new System.EventHandler(Destroy);
            _stayOnScreenTime.Tick += new System.EventHandler(OnTimerOver);
            TouchTap += new TouchEventHandler(OnTap);

            _bridge = DisplayObjectUtilities.GetRoot(Stage).GetBridge<GoalsBridge>();

            // Each of these four subscriptions is undone in RemoveBaseEventListeners, so a new one
            // added here needs a matching removal there.
            _root.MenuStack.StackChanged += MenuStack_StackChanged;
            _root.PopupManager.CurrentPopupClose += OnPopupClose;
            _root.PopupManager.OnPopupShown += OnPopupShown;
            _root.PopupManager.OnPopupQueueChange += OnPopupStackChange;
        }

        private void OnPopupStackChange()
        {
            // Runs on any popup queue change; if a toast is already up, onTaskProgress either
            // merges the dequeued task into the current one or puts it back at the end of the
            // queue.
            ShowNext();
        }

        void OnPopupShown(PopupData data)
        {
            // Only Visible is cleared, so _isShown stays true and the timer keeps running; the
            // hide path later reaches OnHidden and ShowNext, and the current task is queued again
            // so it can reappear.
            if (_isShown)
            {
                Visible = false;
                if (_currentTask != null)
                {
                    _taskStack.Add(_currentTask);
                }
                 
            }
        }

        private void OnPopupClose(PopupEventArgs e)
        {
            // Nothing resumes while a toast is still marked shown; otherwise the next queued task
            // is shown, provided no popup is populated and the HUD is on top.
            if (!_isShown && CanBeShown())
            {
                ShowNext();
            }
        }

        private void MenuStack_StackChanged(object sender, Ixtarex.Engine.UI.Controls.MenuEventArgs e)
        {
            // Leaving the HUD hides the toast but leaves _isShown and the timer unchanged;
            // returning to the HUD resumes the queue only when no toast is marked shown.
            if (!(_root.MenuStack.Top is UserInterface.Menus.HUD.HUD) )
            {
                if (_isShown)
                {
                    Visible = false;
                }
            }
            else if (!_isShown && CanBeShown())
            {
                ShowNext();
            }
        }

        private void OnTap(object sender, TouchEventArgs touchEvent)
        {
        }
             
        /// <summary>
        /// Shows the task at once when nothing is marked shown and CanBeShown passes. Otherwise it
        /// updates the on-screen count if the task's UniqueID matches the current task, or it
        /// queues the task. For example, with a queue of [A, B] and toast C on screen, a new update
        /// for A gives [B, A], where A is now the newer object.
        /// </summary>
        private void onTaskProgress(ITask task)
        {
            if (!_isShown && CanBeShown())
            {
                var root = DisplayObjectUtilities.GetRoot(Stage);
                var bridge = root.GetBridge<GoalsBridge>();

                // Claimed tasks are dropped rather than queued, so a claimed task taken from the
                // queue by ShowNext is gone for good.
                if (task.IsClaimed)
                {
                    return;
                }

                // Hides the checkmark left by the previous task; OnShown shows it again only for a
                // completed task.
                _checkmark.Visible = false;

                _currentTask = task;

                SetTaskImage();

                _label.Text = "";
                // For example, CurrentAmount 3 and TotalAmount 10 give "3/10".
                _labelProgress.Text = task.CurrentAmount.ToString() + "/"+ task.TotalAmount.ToString();

                PlayShowAnim(true);
            }
            else
            {
                // This branch also runs when nothing is shown but CanBeShown fails, so such tasks
                // wait in the queue.
                if (_currentTask != null && _currentTask.UniqueID == task.UniqueID)
                {
                    // Keeping the newer object lets OnShown read its up-to-date IsCompleted.
                    _currentTask = task;
                    _labelProgress.Text = task.CurrentAmount.ToString() + "/" + task.TotalAmount.ToString();
                }
                else
                {
                    if (_taskStack.Count() > 0)
                    {
                        // Tasks are matched by UniqueID, not by reference, so a fresh object for a
                        // queued task replaces the old entry and does not add a second one.
                        ITask oldTask = _taskStack.Where(x => x.UniqueID == task.UniqueID).FirstOrDefault();

                        if (!(oldTask == null))
                        {
                            _taskStack.RemoveAt(_taskStack.IndexOf(oldTask));
                            _taskStack.Add(task);
                        }
                        else
                        {
                            _taskStack.Add(task);
                        }
                    }
                    else
                    {
                        _taskStack.Add(task);
                    }
                }
            }
        }

        private void SetTaskImage()
        {
            _taskImage.Img = "";
            _taskImage.Img = _currentTask.Data.ImagePath;
            _taskImage.Width = 60;
            _taskImage.ScaleY = _taskImage.ScaleX;
            _taskImage.X = bounds.X + 100 ;
            // Places the 60-wide image 100 from the frame's left edge, with its bottom 20 above
            // the frame's bottom.
            _taskImage.Y = bounds.Y + bounds.Height - _taskImage.Height - 20;
            _taskImage.Visible = true;
        }

        private void OnTimerOver(object sender, EventArgs e)
        {
            if (_isShown)
            {
                // Restart followed by Stop resets the count and leaves the timer idle until the
                // next slide-in starts it, so the tick fires once per showing.
                _stayOnScreenTime.Restart();
                _stayOnScreenTime.Stop();
                PlayHideAnim();
            }   
        }

        private void PlayShowAnim(bool isTask = true)
        {
            // Stopping a running slide-out stops it from driving X while the slide-in tween also
            // sets X.
            if (_hideAnim != null)
            {
                _hideAnim.Stop();
            }

            _isShown = true;
            // For example, with XPos 100 and X at 100, the toast starts at 800 and eases to 100
            // over 420. If a slide-out was stopped midway, the start is 700 to the right of
            // wherever it stopped.
            X += 700;
            Visible = true;

            // Both branches tween the same way; only the completion handler differs.
            if (isTask)
            {
                _showAnim = Tween.To(this, 420f, new TweenProperties(new TweenX<float>(this.XPos), 0f, Easing.Quartic.EaseOut)
                {
                    OnComplete = OnShown
                });
            }
            else
            {
                _showAnim = Tween.To(this, 420f, new TweenProperties(new TweenX<float>(this.XPos), 0f, Easing.Quartic.EaseOut)
                {
                    OnComplete = OnShownCheckList
                });
            }
        }

        /// <summary>
        /// Starts the hide timer and pops the checkmark in at the vertical middle of the frame
        /// without reading any task.
        /// </summary>
        private void OnShownCheckList(object sender)
        {
            _stayOnScreenTime.Restart();
            _stayOnScreenTime.Start();

            _checkmark.Y = bounds.Y + bounds.Height* 0.5f;
            _checkmark.ScaleX = _checkmark.ScaleY = _checkmarkScale + 1;
            _checkmark.Visible = true;
            // After a delay of 150 the scale eases from _checkmarkScale + 1 back to
            // _checkmarkScale, and the Back ease overshoots slightly before settling.
            _checkAnim = Tween.To(_checkmark, 370f, new TweenProperties(new TweenScaleXY<float, float>(_checkmarkScale, _checkmarkScale), 150, Easing.Back.EaseOut));
        }

        private void OnShown(object sender)
        {
            _stayOnScreenTime.Restart();
            _stayOnScreenTime.Start();

            // _currentTask is dereferenced here; onTaskProgress sets it before calling
            // PlayShowAnim.
            if (_currentTask.IsCompleted)
            {
                _checkmark.Y = bounds.Y + bounds.Height - _checkmark.Height * 0.5f ;
                _checkmark.ScaleX = _checkmark.ScaleY = _checkmarkScale + 1;
                _checkmark.Visible = true;
                _checkAnim = Tween.To(_checkmark, 370f, new TweenProperties(new TweenScaleXY<float, float>(_checkmarkScale, _checkmarkScale), 150, Easing.Back.EaseOut));
            }
        }

        /// <summary>
        /// Spawns the completion effect at the checkmark's position inside mc_ModelsHolder and
        /// keeps it in _particleBlast so PlayHideAnim and Destroy can release it.
        /// </summary>
        private void AddParticleBlast(object param = null)
        {
            _particleBlast = DisplayObjectUtilities.GetRoot(Stage).VfxManager.GetInstance("3d/VFX/ui/UI_reward_task_complete_00.tx", VFXManager.ReleaseMode.SAME_DESTROY_TIME);
            _particleBlast.AnimatorComponent.CurrentClipName = "start";
            _particleBlast.X = _checkmark.X;
            _particleBlast.Y = _checkmark.Y;
            _particleBlast.Loop = false;
            mc_ModelsHolder.AddChild(_particleBlast); 
            mc_ModelsHolder.MouseChildren = mc_ModelsHolder.MouseEnabled = false;
        }

        private void PlayHideAnim()
        {
            if(_particleBlast != null)
                DisplayObjectUtilities.GetRoot(Stage).VfxManager.ReleaseInstance(_particleBlast);

            // Cleared before the slide-out, so a task that arrives during it can start a new show,
            // which then stops _hideAnim in PlayShowAnim.
            _isShown = false;
            _hideAnim = Tween.To(this, 420f, new TweenProperties(new TweenX<float>(this.XPos + 700), 0f, Easing.Quartic.EaseOut)
            {
                OnComplete = OnHidden
            });
        }

        private void OnHidden(object sender)
        {
            Visible = false;
            // Clearing the task keeps OnPopupShown from queueing it again; ShowNext then chains
            // queued tasks one after another.
            _currentTask = null;
            ShowNext();
        }

        /// <summary>
        /// A toast may appear only when the popup manager is not Populated and the HUD is the top
        /// menu.
        /// </summary>
        private bool CanBeShown()
        {
            var root = DisplayObjectUtilities.GetRoot(Stage);

            if (root.PopupManager.GetPopupState() == Bridges.MenuInteractions.PopupStates.Populated)
            {
                return false;
            }

            if (root.MenuStack.Top is UserInterface.Menus.HUD.HUD == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes the oldest queued task and runs it through onTaskProgress, which may show it,
        /// merge it or queue it again; an empty queue does nothing.
        /// </summary>
        private void ShowNext()
        {
            if(_taskStack.Count > 0)
            {
                ITask next = _taskStack.ElementAt(0);
                _taskStack.RemoveAt(0);
                onTaskProgress(next);
            }
        }

        /// <summary>
        /// Runs on removal from the stage: drops every subscription and unloads any live particle
        /// effect.
        /// </summary>
        private void Destroy(object sender, System.EventArgs e)
        {
            RemoveBaseEventListeners();
            DisplayObjectExtensions.UnloadVFX(this, ref _particleBlast);
            _particleBlast = null;
        }

        private void RemoveBaseEventListeners()
        {
            // A new delegate for the same instance method compares equal to the one that was
            // added, so -= removes it.
            RemovedFromStage -= new System.EventHandler(Destroy);
            _stayOnScreenTime.Tick -= new System.EventHandler(OnTimerOver);
            TouchTap -= new TouchEventHandler(OnTap);

            _root.MenuStack.StackChanged -= MenuStack_StackChanged;
            _root.PopupManager.CurrentPopupClose -= OnPopupClose;
            _root.PopupManager.OnPopupShown -= OnPopupShown;
            _root.PopupManager.OnPopupQueueChange -= OnPopupStackChange;
        }

        #region Fast Access
		/// <summary>
		/// Sets fields by token. A level above 0 hands the call to the base class one level down.
		/// Each token must match the one mapped for that field in GetSpecializationProgressFastToken.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if(level > 0) { base.SetFastValueAtLevel(token, level - 1, value); return; }
			switch(token)
			{
				case -1809823365: XPos = (float)value; break;
				case 400713749: bounds = (Sprite)value; break;
				case 338093634: _bridge = (GoalsBridge)value; break;
				case -293869554: _label = (TextBase)value; break;
				case 307859386: _labelProgress = (TextBase)value; break;
				case 156751245: _arrowButton = (BitmapBase)value; break;
				case -261599916: _taskImage = (BitmapBase)value; break;
				case -1379936540: _checkmark = (BitmapBase)value; break;
				case -1217533017: _checkmarkScale = (float)value; break;
				case 423493290: _currentTask = (ITask)value; break;
				case -1387036034: _isShown = (bool)value; break;
				case -1614071376: _stayOnScreenTime = (Timer)value; break;
				case -544158275: _hideAnim = (Tween)value; break;
				case 921847022: _showAnim = (Tween)value; break;
				case -1529725950: _checkAnim = (Tween)value; break;
				case -1710215889: _particleBlast = (VFX)value; break;
				case -1615251707: mc_ModelsHolder = (WorldDisplay)value; break;
				case -1223149761: _bg = (BitmapBase)value; break;
				case 1466728001: _taskStack = (List<ITask>)value; break;
				case -804698230: _root = (RootManager)value; break;
				default: throw new FastAccessException(token);
			}
		}
		
		/// <summary>
		/// Uses the same token table as SetFastValue; a level above 0 goes to the base class one
		/// level down, and an unknown token throws.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			if(level > 0) { var __priv__res__ = base.GetFastValueAtLevel(token, level - 1); return __priv__res__; }
			switch(token)
			{
				case -1809823365: return XPos;
				case 400713749: return bounds;
				case 338093634: return _bridge;
				case -293869554: return _label;
				case 307859386: return _labelProgress;
				case 156751245: return _arrowButton;
				case -261599916: return _taskImage;
				case -1379936540: return _checkmark;
				case -1217533017: return _checkmarkScale;
				case 423493290: return _currentTask;
				case -1387036034: return _isShown;
				case -1614071376: return _stayOnScreenTime;
				case -544158275: return _hideAnim;
				case 921847022: return _showAnim;
				case -1529725950: return _checkAnim;
				case -1710215889: return _particleBlast;
				case -1615251707: return mc_ModelsHolder;
				case -1223149761: return _bg;
				case 1466728001: return _taskStack;
				case -804698230: return _root;
				default: throw new FastAccessException(token);
			}
		}
		
		/// <summary>
		/// Synchronized on a static method locks on the type, so concurrent first calls build the
		/// map only once.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int GetSpecializationProgressFastToken(FastTokenKey fastTokenKey, int level)
		{
				// On a miss the lookup moves to Sprite with level + 1; on a hit the level is ORed
				// into bits 24 and up, so at level 0 the token comes back unchanged.
				if(__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(20)
				{
					[new FastTokenKey("[UserInterface.dll]UserInterface.Components.Menus.SpecializationProgress", "XPos")] = -1809823365,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Components.Menus.SpecializationProgress", "bounds")] = 400713749,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Components.Menus.SpecializationProgress", "_bridge")] = 338093634,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Components.Menus.SpecializationProgress", "_label")] = -293869554,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Components.Menus.SpecializationProgress", "_labelProgress")] = 307859386,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Components.Menus.SpecializationProgress", "_arrowButton")] = 156751245,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Components.Menus.SpecializationProgress", "_taskImage")] = -261599916,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Components.Menus.SpecializationProgress", "_checkmark")] = -1379936540,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Components.Menus.SpecializationProgress", "_checkmarkScale")] = -1217533017,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Components.Menus.SpecializationProgress", "_currentTask")] = 423493290,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Components.Menus.SpecializationProgress", "_isShown")] = -1387036034,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Components.Menus.SpecializationProgress", "_stayOnScreenTime")] = -1614071376,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Components.Menus.SpecializationProgress", "_hideAnim")] = -544158275,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Components.Menus.SpecializationProgress", "_showAnim")] = 921847022,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Components.Menus.SpecializationProgress", "_checkAnim")] = -1529725950,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Components.Menus.SpecializationProgress", "_particleBlast")] = -1710215889,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Components.Menus.SpecializationProgress", "mc_ModelsHolder")] = -1615251707,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Components.Menus.SpecializationProgress", "_bg")] = -1223149761,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Components.Menus.SpecializationProgress", "_taskStack")] = 1466728001,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Components.Menus.SpecializationProgress", "_root")] = -804698230
				}; int token; if(!__FastAccessMap.TryGetValue(fastTokenKey, out token)) return Sprite.GetFastTokenAtLevel(fastTokenKey, level + 1); return token|(level << 24);
		}
		#endregion
    }
}
