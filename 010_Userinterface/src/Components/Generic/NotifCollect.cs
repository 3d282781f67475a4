/*
 * Shows a sliding notification panel with a task's image and a "current/total" progress count, and
 * queues progress from other tasks while one is on screen. OnTaskProgress either slides the panel
 * in for the task, refreshes the task already shown, or appends the task to _taskStack. A finished
 * slide-in starts _stayOnScreenTime; its tick slides the panel out, and OnHidden pulls the next
 * queued task through OnTaskProgress again. A shown popup or a non-HUD menu on top hides the panel
 * at once. Returning to the HUD or a change in the popup queue retries the queue. Init must run
 * first because it creates the timer and the queue and subscribes every handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Sprites;

using Game.Utils;
using Game.Progression;

using UserInterface.Managers;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Menus.HUD;
using UserInterface.Popups;
using UserInterface.Bridges;
using UserInterface.Bridges.Goals;
using static UserInterface.Bridges.MenuInteractions;
using UserInterface.Menus.LoginBonus.component;

namespace UserInterface.Components.Generic 
{
	[UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Components\\Generic\\NotifCollect.cs", "", 32)]
	[UIAsset("Menus/UITemplates/notification_collect.ui")]
	public class NotifCollect : ContainerControl, IFastAccess
	{
	
		/// <summary>
		/// Resting X the slide-in tweens to; the slide-out targets XPos + 700.
		/// </summary>
		public float XPos;
		
		private GoalsBridge _bridge;
		/// <summary>
		/// True from the start of a slide-in until the slide-out begins or a popup or menu change
		/// hides the panel.
		/// </summary>
		private bool _isShown = false;
		
		private Timer _stayOnScreenTime;
		
		private ITask _currentTask;
		/// <summary>
		/// Used first-in first-out: ShowNext takes index 0, and OnTaskProgress appends new entries
		/// at the end and keeps at most one entry per UniqueID.
		/// </summary>
		private List<ITask> _taskStack;
		private RootManager _root;
		
		private float _checkmarkScale = 1f;
		private Tween _hideAnim;
		private Tween _showAnim;
		private Tween _checkAnim;

		private ImageSprite bg;
		private Textended taskValue;
		private Textended projectName;
		private Sprite checkmarkContainer;
		private ImageSprite assetCollected;
		private static Dictionary<FastTokenKey, int> __FastAccessMap;
		/// <summary>
		/// Each read searches the children by name; these look up "checkmarkContainer",
		/// "assetCollected" and "taskValue".
		/// </summary>
		public Sprite checkmark { get { return GetChildByName("checkmarkContainer") as Sprite; }}public ImageSprite asset_collected { get { return GetChildByName("assetCollected") as ImageSprite; }}public Textended task_value { get { return GetChildByName("taskValue") as Textended; }}
		public NotifCollect ()
		{
		}
		
			
		public void Init()
		{
			// How long the panel stays after sliding in; OnTimerOver fires on its tick.
			_stayOnScreenTime = new Timer(6500); 
			_root = Stage.GetRoot();
			_bridge = _root.GetBridge<GoalsBridge>();
			_taskStack = new List<ITask>();
			Visible = false;
			
			// Init dereferences projectName, so that field must already hold its child before Init
			// runs; the name is forced onto one line and squeezed to fit.
			projectName.AntiSpillType = AntiSpillType.Squeeze;
			projectName.Multiline = false;
			
			
			// Stores the checkmark's starting scale as the rest value that PlayCompleteAnim
			// shrinks back to.
			_checkmarkScale = checkmark.ScaleX;
			
			AddBaseEventListeners();
		}

		private void AddBaseEventListeners()
		{
			// Removal from the stage unsubscribes all six handlers, including this one, through
			// Destroy.
			RemovedFromStage += Destroy;
			_stayOnScreenTime.Tick += OnTimerOver;
			TouchTap += OnTap;
			_root.MenuStack.StackChanged += MenuStack_StackChanged;
			_root.PopupManager.OnPopupShown += OnPopupShown;
			_root.PopupManager.OnPopupQueueChange += OnPopupStackChange;
		}

		private void OnTaskProgress(ITask task)
		{
			// The task only displays directly when nothing is shown and CanBeShown passes;
			// otherwise it updates the current task or goes into the queue.
			if(!_isShown && CanBeShown())
			{
				RootManager _root = Stage.GetRoot();
				GoalsBridge _bridge = _root.GetBridge<GoalsBridge>();
			      
				checkmark.Visible = false;
          
				_currentTask = task;
						
				asset_collected.Path = _currentTask.Data.ImagePath;
				asset_collected.Width = 155f;
				// Copies the horizontal scale produced by the width change onto the vertical axis
				// so the image keeps its proportions.
				asset_collected.ScaleY = asset_collected.ScaleX;
						
				task_value.Text = task.CurrentAmount.ToString() + "/" + task.TotalAmount.ToString();
				
				PlayShowAnim();
			}
			else
			{
				// Same task as the one on screen: only the count changes, and the checkmark plays
				// once the task reports completion.
				if(_currentTask != null && _currentTask.UniqueID == task.UniqueID)
				{
					_currentTask = task;
					task_value.Text = task.CurrentAmount.ToString() + "/" + task.TotalAmount.ToString();
					if(_currentTask.IsCompleted)
					{
						PlayCompleteAnim();
					}
				}
				else
				{
					if(_taskStack.Count() > 0)
					{
						// A queued entry for the same task is removed and the newer one appended,
						// so the queue keeps the latest progress and the task moves to the back.
						var sameTask = _taskStack.Where(x => x.UniqueID == task.UniqueID).FirstOrDefault();

						if(sameTask != null)
						{
							_taskStack.RemoveAt(_taskStack.IndexOf(sameTask));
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

		private void PlayShowAnim()
		{
			// Stops a slide-out still in progress so it cannot keep moving X while the slide-in
			// runs.
			if(_hideAnim != null)
			{
				_hideAnim.Stop();
			}
			
			_isShown = true;
			// Starts 700 to the right; from rest at XPos this is XPos + 700, where the slide-out
			// ends.
			X += 700f;
			
			Visible = true;

			_showAnim = Tween.To(this, 420, new TweenProperties(new TweenX<float>(XPos), 0, Quartic.EaseOut) { OnComplete = OnShown });
		}

		private void OnShown(object sender)
		{
			// Restart then Start resets the countdown to its full length on every slide-in.
			_stayOnScreenTime?.Restart();
			_stayOnScreenTime?.Start();
			// A task that was already complete when shown gets its checkmark once the slide
			// finishes.
			if(_currentTask != null && _currentTask.IsCompleted)
			{
				PlayCompleteAnim();
			}
		}

		private void PlayCompleteAnim()
		{
			// The checkmark pops in at its rest scale plus 1 (rest 1 gives 2) and eases back to
			// rest with an overshoot.
			checkmark.ScaleX = checkmark.ScaleY = _checkmarkScale + 1f;
			checkmark.Visible = true;
			
			_checkAnim = Tween.To(checkmark, 300, new TweenProperties(new TweenScaleXY<float, float>(_checkmarkScale, _checkmarkScale), 75, Back.EaseOut));
		}
		
		private void OnPopupStackChange()
		{
			ShowNext();
		}

		private void OnPopupShown(PopupData data)
		{
			// Hides at once with no tween and drops the task without requeuing it. The timer keeps
			// running, but OnTimerOver ignores ticks while _isShown is false.
			if(_isShown)
			{
				_isShown = false;
				Visible = false;
				_currentTask = null;
			}
		}

		private void MenuStack_StackChanged(object sender, MenuEventArgs e)
		{
			// Leaving the HUD hides the panel immediately. Returning to the HUD while nothing is
			// shown drains the next queued task.
			if(!(_root.MenuStack.Top is HUD) && _isShown)
			{
				_isShown = false;
				Visible = false;
				_currentTask = null;
			}
			else if(!_isShown && CanBeShown())
			{
				ShowNext();
			}
		}

		private void ShowNext()
		{
			if(_taskStack.Count == 0)
			{
				return;
			}
			
			// Takes the oldest entry. If CanBeShown still fails, OnTaskProgress appends the entry
			// again because _currentTask is null, so it moves to the back instead of being lost.
			ITask nextTask = _taskStack.ElementAt(0);
			_taskStack.RemoveAt(0);
			OnTaskProgress(nextTask);
		}
		
		private bool CanBeShown()
		{
			RootManager _root = Stage.GetRoot();

			// A populated popup state or any menu other than HUD on top blocks showing.
			if(_root.PopupManager.GetPopupState() == PopupStates.Populated)
			{
				return false;
			}

			if(!(_root.MenuStack.Top is HUD))
			{
				return false;
			}

			return true;
		}

		private void OnTimerOver(object sender, EventArgs e)
		{
			if(_isShown)
			{
				// Restart then Stop resets the countdown and halts it so it cannot tick again
				// before the next slide-in.
				_stayOnScreenTime.Restart();
				_stayOnScreenTime.Stop();
				PlayHideAnim();
			}
		}

		private void PlayHideAnim()
		{
			// Cleared before the tween, so progress that arrives during the slide-out can start a
			// new slide-in, which stops this tween.
			_isShown = false;
			
			_hideAnim = Tween.To(this, 420,
										 new TweenProperties(new TweenX<float>(XPos + 700), 0, Quartic.EaseOut) { OnComplete = OnHidden });
		}

		private void OnHidden(object sender)
		{
			Visible = false;
			_currentTask = null;
			// Chains the queue: each completed slide-out offers the next waiting task.
			ShowNext();
		}
		
		private void OnTap(object sender, TouchEventArgs touchEvent)
		{
			if(_currentTask == null)
			{
				return;
			}
		}
		
		private void Destroy(object sender, EventArgs e)
		{
			RemoveBaseEventListeners();
		}
		
		private void RemoveBaseEventListeners()
		{
			RemovedFromStage -= Destroy;
			_stayOnScreenTime.Tick -= OnTimerOver;
			TouchTap -= OnTap;
			_root.MenuStack.StackChanged -= MenuStack_StackChanged;
			_root.PopupManager.OnPopupShown -= OnPopupShown;
			_root.PopupManager.OnPopupQueueChange -= OnPopupStackChange;
		}
		
		private void InitializeEvents()
		{
		}
		/// <summary>
		/// A nonzero level forwards to the base class with the level reduced by one, so level
		/// counts steps up the inheritance chain. The three computed properties accept writes and
		/// ignore them. An unknown token throws.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0) { base.SetFastValueAtLevel(token, level - 1, value); return; }
			switch (token)
			{
				case FastAccessTokens.checkmark: break;
				case FastAccessTokens.asset_collected: break;
				case FastAccessTokens.task_value: break;
				case FastAccessTokens.XPos: XPos = (float)value; break;
				case FastAccessTokens._bridge: _bridge = (GoalsBridge)value; break;
				case FastAccessTokens._isShown: _isShown = (bool)value; break;
				case FastAccessTokens._stayOnScreenTime: _stayOnScreenTime = (Timer)value; break;
				case FastAccessTokens._currentTask: _currentTask = (ITask)value; break;
				case FastAccessTokens._taskStack: _taskStack = (List<ITask>)value; break;
				case FastAccessTokens._root: _root = (RootManager)value; break;
				case FastAccessTokens._checkmarkScale: _checkmarkScale = (float)value; break;
				case FastAccessTokens._hideAnim: _hideAnim = (Tween)value; break;
				case FastAccessTokens._showAnim: _showAnim = (Tween)value; break;
				case FastAccessTokens._checkAnim: _checkAnim = (Tween)value; break;
				case FastAccessTokens.bg: bg = (ImageSprite)value; break;
				case FastAccessTokens.taskValue: taskValue = (Textended)value; break;
				case FastAccessTokens.projectName: projectName = (Textended)value; break;
				case FastAccessTokens.checkmarkContainer: checkmarkContainer = (Sprite)value; break;
				case FastAccessTokens.assetCollected: assetCollected = (ImageSprite)value; break;
				default: throw new FastAccessException(token);
			}
		}
		
		/// <summary>
		/// The three computed properties return a fresh child lookup rather than a stored field.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0) { return base.GetFastValueAtLevel(token, level - 1); }
			switch (token)
			{
				case FastAccessTokens.XPos: return XPos;
				case FastAccessTokens._bridge: return _bridge;
				case FastAccessTokens._isShown: return _isShown;
				case FastAccessTokens._stayOnScreenTime: return _stayOnScreenTime;
				case FastAccessTokens._currentTask: return _currentTask;
				case FastAccessTokens._taskStack: return _taskStack;
				case FastAccessTokens._root: return _root;
				case FastAccessTokens._checkmarkScale: return _checkmarkScale;
				case FastAccessTokens._hideAnim: return _hideAnim;
				case FastAccessTokens._showAnim: return _showAnim;
				case FastAccessTokens._checkAnim: return _checkAnim;
				case FastAccessTokens.bg: return bg;
				case FastAccessTokens.taskValue: return taskValue;
				case FastAccessTokens.projectName: return projectName;
				case FastAccessTokens.checkmarkContainer: return checkmarkContainer;
				case FastAccessTokens.assetCollected: return assetCollected;
				case FastAccessTokens.checkmark: return checkmark;
				case FastAccessTokens.asset_collected: return asset_collected;
				case FastAccessTokens.task_value: return task_value;
				default: throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Synchronized on a static method locks on the type, so concurrent first calls build the
		/// map only once.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(19)
			{
			
				{new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.NotifCollect","XPos"), FastAccessTokens.XPos},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.NotifCollect","_bridge"), FastAccessTokens._bridge},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.NotifCollect","_isShown"), FastAccessTokens._isShown},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.NotifCollect","_stayOnScreenTime"), FastAccessTokens._stayOnScreenTime},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.NotifCollect","_currentTask"), FastAccessTokens._currentTask},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.NotifCollect","_taskStack"), FastAccessTokens._taskStack},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.NotifCollect","_root"), FastAccessTokens._root},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.NotifCollect","_checkmarkScale"), FastAccessTokens._checkmarkScale},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.NotifCollect","_hideAnim"), FastAccessTokens._hideAnim},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.NotifCollect","_showAnim"), FastAccessTokens._showAnim},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.NotifCollect","_checkAnim"), FastAccessTokens._checkAnim},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.NotifCollect","bg"), FastAccessTokens.bg},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.NotifCollect","taskValue"), FastAccessTokens.taskValue},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.NotifCollect","projectName"), FastAccessTokens.projectName},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.NotifCollect","checkmarkContainer"), FastAccessTokens.checkmarkContainer},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.NotifCollect","assetCollected"), FastAccessTokens.assetCollected},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.NotifCollect","checkmark"), FastAccessTokens.checkmark},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.NotifCollect","asset_collected"), FastAccessTokens.asset_collected},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.NotifCollect","task_value"), FastAccessTokens.task_value}
			};
			int token;
			// A key not found here is resolved by ContainerControl one level higher. A hit stores
			// the level above bit 24, so XPos (1) at level 2 gives 1 | (2 << 24) = 33554433.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1); else token |= level << 24;
			return token;
		}

		/// <summary>
		/// Low-bit ids 1 to 19, one per accessible member, matching the map's 19 entries.
		/// </summary>
		private static class FastAccessTokens
		{
			public const int XPos = 1;
			public const int _bridge = 2;
			public const int _isShown = 3;
			public const int _stayOnScreenTime = 4;
			public const int _currentTask = 5;
			public const int _taskStack = 6;
			public const int _root = 7;
			public const int _checkmarkScale = 8;
			public const int _hideAnim = 9;
			public const int _showAnim = 10;
			public const int _checkAnim = 11;
			public const int bg = 12;
			public const int taskValue = 13;
			public const int projectName = 14;
			public const int checkmarkContainer = 15;
			public const int assetCollected = 16;
			public const int checkmark = 17;
			public const int asset_collected = 18;
			public const int task_value = 19;
		}
	}
}
