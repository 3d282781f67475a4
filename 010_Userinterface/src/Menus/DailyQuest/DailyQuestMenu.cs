/*
 * Shows the daily quest panel as an overlay menu that keeps the menu below it visible and has no
 * back button of its own. Init builds a background across the whole viewport and a container below
 * the HUD top bar. That container holds the panel, loaded from a UI template and scaled down to
 * fit. Each focus refills the panel from the player's progression and tweens it in. A tap on the
 * background or the back key tweens it out, and the end of that tween pops the menu. Closing and
 * popping both re-enable the HUD's daily quest button, and push and pop add and remove the tap
 * handler as a pair.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Components.PlayerProfile;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Menus.DailyQuest.Component;
using UserInterface.Menus.HUD;

namespace UserInterface.Menus.DailyQuest;

public class DailyQuestMenu : MenuBase, IFastAccess
{
	private DailyQuestPanel _panel;

	private RectangleSprite _blackBg;

	private Tween _panelAnim;

	private static Dictionary<FastTokenKey, int> __FastAccessMap;

	/// <summary>
	/// Final padding value of the open tween; the hidden position uses it minus 80, so with 380 the
	/// panel moves between 300 and 380.
	/// </summary>
	private float _basePadding = 380f;

	public DailyQuestMenu()
	{
		base.IsKeepingBelowVisible = true;
		EnableBackButton = false;
	}

	protected override void Init()
	{
		base.Init();
		Rectangle localViewport = base.LocalViewport;
		// Stretched across the viewport; its TouchTap is the tap-to-close target that OnPush wires
		// up.
		_blackBg = new RectangleSprite(base.LocalViewport, Color32.FromARGB(4279578179u), Color32.FromARGB(4279578179u), 1f, -1f, -1f);
		_blackBg.AnchorReference = AnchorReference.Viewport;
		_blackBg.VAnchor = VerticalAnchor.Stretch;
		_blackBg.HAnchor = HorizontalAnchor.Stretch;
		((DisplayObject)_blackBg).Alpha = 0.0001f;
		AddChild(_blackBg);
		// The container's bounds are the viewport minus topBarHeight, and it is shifted down by
		// that amount, so the panel starts under the HUD top bar.
		Rectangle belowTopBarBounds = new Rectangle(0f, 0f, localViewport.Width, localViewport.Height - HUD.HUD.topBarHeight);
		ContainerControl belowTopBarArea = new ContainerControl();
		((Control)belowTopBarArea).AnchorBounds = belowTopBarBounds;
		((DisplayObject)belowTopBarArea).X = localViewport.X;
		((DisplayObject)belowTopBarArea).Y = localViewport.Y + HUD.HUD.topBarHeight;
		AddChild(belowTopBarArea);
		// The as cast gives null if the template's root is not a DailyQuestPanel, and the calls
		// that follow would then throw.
		_panel = DisplayObject.CreateFromFile("Menus/UITemplates/menu/daily_quest/daily_quest_full_panel.ui") as DailyQuestPanel;
		((DisplayObjectContainer)belowTopBarArea).AddChild(_panel);
		((Control)_panel).AnchorReference = AnchorReference.Parent;
		((Control)_panel).HAnchor = HorizontalAnchor.Stretch;
		((Control)_panel).VAnchor = VerticalAnchor.Stretch;
		// With a viewport 1080 high and topBarHeight 100, the bounds are 980 high and
		// availableHeight is 880. A panel 1000 high then scales by 0.88, while one 800 high stays
		// at 1 because the panel is never enlarged.
		float availableHeight = ((Control)belowTopBarArea).AnchorBounds.Height - HUD.HUD.topBarHeight;
		float scale = Math.Min(1f, availableHeight / ((Control)_panel).AnchorBounds.Height);
		((DisplayObject)_panel).Scale = new Vector3(scale, scale, scale);
	}

	protected override void OnFocusIn(object sender, EventArgs e)
	{
		base.OnFocusIn(sender, e);
		PlayerProgressionComponent playerProgression = GameDll.World.GetPlayerProgression();
		if (playerProgression != null)
		{
			// Content is refilled on every focus, not only the first; with no progression
			// component the previous content stays.
			_panel.SetContent(playerProgression.__DailyQuests, true);
		}
		AnimateIn();
	}

	private void AnimateIn()
	{
		((Control)_panel).Padding = new Borders(0f, _basePadding - 80f, 24f, 0f);
		((DisplayObject)_panel).Alpha = 0f;
		// Stopping the running tween first keeps an unfinished open or close from competing over
		// Alpha and Padding.
		_panelAnim?.Stop();
		_panelAnim = Tween.To(_panel, 500f, new TweenProperties(new { Alpha = 1f, Padding = new Borders(0f, _basePadding, 24f, 0f) }, 0f, new Tween.EaseDelegate(Quartic.EaseOut)), null);
	}

	private void AnimateOut()
	{
		// The HUD button is re-enabled when closing starts, not when the fade ends.
		ResetButton();
		_panelAnim?.Stop();
		_panelAnim = Tween.To(_panel, 500f, new TweenProperties(new { Alpha = 0f, Padding = new Borders(0f, _basePadding - 80f, 24f, 0f) }, 0f, new Tween.EaseDelegate(Quartic.EaseOut))
		{
			// The menu is popped only once the fade-out finishes.
			OnComplete = OnCompleteAnimOut
		}, null);
	}

	private void ResetButton()
	{
		// Returns quietly when the root is not a RootAction or the HUD is not on the stack; the
		// button is changed only while it is not interactable.
		RootAction root = this.Root as RootAction;
		if (root == null)
		{
			return;
		}
		HUD.HUD menuByType = root.MenuStack.GetMenuByType(typeof(HUD.HUD)) as HUD.HUD;
		if (menuByType != null && menuByType.DailyQuestButton != null && !menuByType.DailyQuestButton.interactable)
		{
			menuByType.DailyQuestButton.interactable = true;
		}
	}

	private void OnCompleteAnimOut(object sender)
	{
		((ViewsStack<Menu>)(object)base.MenuStack).Pop();
	}

	protected override void OnPush(object sender, MenuEventArgs e)
	{
		base.OnPush(sender, e);
		((InteractiveObject)_blackBg).TouchTap += OnTapClose;
	}

	protected override void OnPop(object sender, EventArgs e)
	{
		base.OnPop(sender, e);
		// Stops any tween still running on the panel once the menu has left the stack.
		_panelAnim?.Stop();
		ResetButton();
		((InteractiveObject)_blackBg).TouchTap -= OnTapClose;
	}

	private void OnTapClose(object sender, TouchEventArgs touchEvent)
	{
		AnimateOut();
	}

	public override void OnBackKeyPress()
	{
		AnimateOut();
	}

	void IFastAccess.SetFastValue(int token, int level, object value)
	{
		// Same level scheme as in the other fast-access classes: nonzero levels go to MenuBase
		// with one level removed.
		if (level != 0)
		{
			base.SetFastValueAtLevel(token, level - 1, value);
			return;
		}
		switch (token)
		{
		case 1:
			_panel = (DailyQuestPanel)value;
			break;
		case 2:
			_blackBg = (RectangleSprite)value;
			break;
		case 3:
			_panelAnim = (Tween)value;
			break;
		case 4:
			// Unboxing cast, so value must be a boxed float; a boxed double or int throws
			// InvalidCastException.
			_basePadding = (float)value;
			break;
		default:
			throw new FastAccessException(token);
		}
	}

	object IFastAccess.GetFastValue(int token, int level)
	{
		if (level != 0)
		{
			return base.GetFastValueAtLevel(token, level - 1);
		}
		return token switch
		{
			1 => _panel, 
			2 => _blackBg, 
			3 => _panelAnim, 
			4 => _basePadding, 
			_ => throw new FastAccessException(token), 
		};
	}

	protected static int GetDailyQuestMenuFastToken(FastTokenKey fastTokenKey, int level)
	{
		lock (typeof(DailyQuestMenu))
		{
			if (__FastAccessMap == null)
			{
				__FastAccessMap = new Dictionary<FastTokenKey, int>(4)
				{
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.DailyQuest.DailyQuestMenu", "_panel")] = 1,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.DailyQuest.DailyQuestMenu", "_blackBg")] = 2,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.DailyQuest.DailyQuestMenu", "_panelAnim")] = 3,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.DailyQuest.DailyQuestMenu", "_basePadding")] = 4
				};
			}
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out var value))
			{
				value = MenuBase.GetFastTokenAtLevel(fastTokenKey, level + 1);
			}
			else
			{
				// '_basePadding' asked at level 1 gives 4 | (1 << 24) = 16777220.
				value |= level << 24;
			}
			return value;
		}
	}
}
