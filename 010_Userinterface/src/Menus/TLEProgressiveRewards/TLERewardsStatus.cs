/*
 * Shows the reward status under a timed event milestone in one of three states: completed, locked,
 * or a trophy icon with a progress counter. The three containers are assigned through
 * SetFastValue, and the counter, trophy, lock icon and locked label are found by child name each
 * time they are read. SetComplete, SetLocked and both SetContent overloads each set the visibility
 * of the three containers and then fill the texts. The IFastAccess members read and write these by
 * integer token.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game.Utils;
using UserInterface.Controls;
using Game.Data.MiniGameEvents;
using Game.Data.MiniGameEvents.Common;

namespace UserInterface.Menus.TLEProgressiveRewards
{
	/// <summary>
	/// The layout comes from the named .ui template; the container fields have to be filled before
	/// any Set method runs, or they throw on a null container.
	/// </summary>
	[Ixtarex.Engine.UI.Flash.Display.UIDesignerAttribute("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\TLEProgressiveRewards\\TLERewardsStatus.cs", "", 15)]
	[Ixtarex.Engine.UI.Flash.Display.UIAssetAttribute("Menus/UITemplates/tle/reward_status.ui")]
	public class TLERewardsStatus : Ixtarex.Engine.UI.Controls.ContainerControl, Ixtarex.Aspects.IFastAccess
	{
		#region FastAccess
		/// <summary>
		/// Built lazily by aok and shared by all instances; tokens 1 to 3 are fields, 4 to 7 are
		/// computed lookups.
		/// </summary>
		private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

		private Ixtarex.Engine.UI.Controls.ContainerControl container_lock;
		private Ixtarex.Engine.UI.Controls.ContainerControl container_completed;
		private Ixtarex.Engine.UI.Controls.ContainerControl container_gauge;

		/// <summary>
		/// A level above 0 goes to the base class with one level less; tokens 4 to 7 are accepted
		/// but ignored because those members only have getters.
		/// </summary>
		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
			{
				base.SetFastValueAtLevel(token, level - 1, value);
				return;
			}
			
			switch (token)
			{
				case 4: break;
				case 5: break;
				case 6: break;
				case 7: break;
				case 1: container_lock = (Ixtarex.Engine.UI.Controls.ContainerControl)value; break;
				case 2: container_completed = (Ixtarex.Engine.UI.Controls.ContainerControl)value; break;
				case 3: container_gauge = (Ixtarex.Engine.UI.Controls.ContainerControl)value; break;
				default: throw new global::Ixtarex.Aspects.FastAccessException(token);
			}
		}

		object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
			{
				return base.GetFastValueAtLevel(token, level - 1);
			}

			switch (token)
			{
				case 1: return container_lock;
				case 2: return container_completed;
				case 3: return container_gauge;
				case 4: return _gaugeCounter;
				case 5: return _iconTrophy;
				case 6: return _iconLock;
				case 7: return _labelLocked;
				default: throw new global::Ixtarex.Aspects.FastAccessException(token);
			}
		}

		/// <summary>
		/// Found under container_gauge, then its child container_position; a missing child gives
		/// null from as, so the second lookup throws.
		/// </summary>
		UserInterface.Controls.TextBase _gaugeCounter
		{
			get
			{
				var positionContainer = ((Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer)container_gauge).GetChildByName("container_position") as Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer;
				return positionContainer.GetChildByName("gauge_counter") as UserInterface.Controls.TextBase;
			}
		}

		Ixtarex.Engine.UI.Sprites.ImageSprite _iconTrophy
		{
			get
			{
				var positionContainer = ((Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer)container_gauge).GetChildByName("container_position") as Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer;
				return positionContainer.GetChildByName("icon_trophy") as Ixtarex.Engine.UI.Sprites.ImageSprite;
			}
		}

		/// <summary>
		/// Found directly under container_lock, not under the gauge.
		/// </summary>
		Ixtarex.Engine.UI.Sprites.ImageSprite _iconLock
		{
			get
			{
				return ((Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer)container_lock).GetChildByName("icon_lock") as Ixtarex.Engine.UI.Sprites.ImageSprite;
			}
		}

		UserInterface.Controls.TextBase _labelLocked
		{
			get
			{
				return ((Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer)container_lock).GetChildByName("label_locked") as UserInterface.Controls.TextBase;
			}
		}

		/// <summary>
		/// Synchronized on the type, so the map is built once. A key in the map returns token |
		/// (level &lt;&lt; 24), e.g. container_gauge (3) at level 0 gives 3; other keys go to
		/// ContainerControl with level + 1.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static new int aok(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
			{
				__FastAccessMap = new Dictionary<Ixtarex.Aspects.FastTokenKey, int>()
				{
					[new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardsStatus", "container_lock")] = 1,
					[new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardsStatus", "container_completed")] = 2,
					[new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardsStatus", "container_gauge")] = 3,
					[new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardsStatus", "_gaugeCounter")] = 4,
					[new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardsStatus", "_iconTrophy")] = 5,
					[new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardsStatus", "_iconLock")] = 6,
					[new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLERewardsStatus", "_labelLocked")] = 7,
				};
			}

			if (!__FastAccessMap.TryGetValue(fastTokenKey, out int value))
			{
				return global::Ixtarex.Engine.UI.Controls.ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
			}

			else
			{
				return value | (level << 24);
			}
		}
		#endregion
		/// <summary>
		/// A fixed width of 500, so SetContent centres around x = 250.
		/// </summary>
		public TLERewardsStatus()
		{
			AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0.0f, 0.0f, 500.0f, 175.0f);
		}

		/// <summary>
		/// Called after positioning, so the counter text starts at its X and the trophy offsets
		/// stay right.
		/// </summary>
		private void AlignAssets()
		{
			var gaugeCounter = _gaugeCounter; gaugeCounter.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Left;
		}

		/// <summary>
		/// Only the completed container is shown.
		/// </summary>
		public void SetComplete()
		{
			container_completed.Visible = true;
			container_lock.Visible = false;
			container_gauge.Visible = false;
		}

		public void SetLocked(int previousLevel)
		{
			container_lock.Visible = true;
			container_completed.Visible = false;
			container_gauge.Visible = false;
			// The previous level is formatted into a key and localized, and that result fills the
			// milestone template; e.g. previousLevel 3 looks up event.EVENT_PROGRESSIVE_REWARD_3.
			_labelLocked.Text = "menu.complete_milestone".LocString(string.Format("event.EVENT_PROGRESSIVE_REWARD_{0}", previousLevel).LocString());
		}

		public void SetContent(int score, int milestoneScore, bool isCompleted)
		{
			container_lock.Visible = false;
			container_completed.Visible = false;
			// With isCompleted true, all three containers stay hidden.
			container_gauge.Visible = !isCompleted;

			_gaugeCounter.Text = string.Format("{0}/{1}", score, milestoneScore);

			// The text is set first so TextWidth measures the new counter. Example: trophy 40, gap
			// 10, text 90 give 140, so the trophy sits at 250 - 70 = 180 and the counter at 180 +
			// 40 + 10 = 230.
			float totalW = _iconTrophy.Width + 10.0f + _gaugeCounter.TextWidth;
			_iconTrophy.X = AnchorBounds.Width * 0.5f - totalW * 0.5f;
			_gaugeCounter.X = _iconTrophy.X + _iconTrophy.Width + 10.0f;
			AlignAssets();
		}

		public void SetContent(Game.Data.MiniGameEvents.Common.EventProgression data, int xp, int xpMax, int currentLevel)
		{
			container_lock.Visible = false;
			container_completed.Visible = false;
			// The gauge only shows on the card whose level is the player's current one; the others
			// hide all three containers.
			container_gauge.Visible = currentLevel == data.Level;

			_gaugeCounter.Text = string.Format("{0}/{1}", xp, xpMax);

			// Places the trophy 10 units to the left of where the left-aligned text begins, at the
			// counter's X. This depends on the counter's X already being set.
			_iconTrophy.X = _gaugeCounter.X - _iconTrophy.Width - 10.0f;
			AlignAssets();
		}

		private void InitializeEvents()
		{
		}
	}
}
