/*
 * Fills and animates one reward slot on an end-of-race panel, with an icon, a time label, an
 * amount label and a tooltip. SetContent stores the unlocked flag, hides the whole slot when there
 * is no entry, and dims or darkens the parts for locked rewards. AnimateShowReward then plays one
 * of two reveals: a scale pop for unlocked rewards or an alpha fade for locked ones. Hide sets the
 * starting state for these reveals, and both methods read the flag, so SetContent must run before
 * either one.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Sprites;
using Game.Utils.TokenTables;
using System.ComponentModel;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.EventMenu
{
    /// <summary>
    /// Asset: Menus/UITemplates/menu/event_menu/event_end_race_upgrade_tools.ui
    /// </summary>
    [UIAsset("Menus/UITemplates/menu/event_menu/event_end_race_upgrade_tools.ui")]	
	[FastAccess]
	[FastToken("_unlocked")]
	[FastToken("Image")]
	[FastToken("TimeLabel")]
	[FastToken("UpdateToolsCountLabel")]
	[FastToken("Tooltip")]
	public class UpgradeToolsRewardsItem : DisplayObjectContainer
	{
		/// <summary>
		/// Stored by SetContent so that Hide and AnimateShowReward can choose their reveal later;
		/// its default of false selects the locked fade.
		/// </summary>
		[FastToken(1)]
		private bool _unlocked;
			#region Public Properties
	
		[Category("Sprites")]
		[FastToken(2)]
		public ImageSprite Image { get; set; }
		[Category("Sprites")]
		[FastToken(3)]
		public Textended TimeLabel { get; set; }
		[Category("Sprites")]
		[FastToken(4)]
		public Textended UpdateToolsCountLabel { get; set; }
		[Category("Sprites")]
		[FastToken(5)]
		public ToolTipHitZone Tooltip { get; set; }
		#endregion
		
		public void SetContent(bool unlocked, float time, ITokenTableEntry tokenTableEntry)
		{
			// The flag is stored before the null check, so even a hidden slot keeps the state it
			// was given.
			_unlocked = unlocked;
			if (tokenTableEntry == null)
			{
				Visible = false;
				return;
			}

			if (TimeLabel != null)
			{
				TimeLabel.Filters = TextColors.LightBlueShadow;
				TimeLabel.Text = TextUtilities.GetMachineTimer(Time.FromSeconds(time), TextUtilities.TimeType.Minutes);
				// Locked rewards show their labels at 30 percent opacity and unlocked rewards at
				// full opacity.
				TimeLabel.Alpha = unlocked ? 1f : 0.3f;
			}

			if (UpdateToolsCountLabel != null)
			{
				UpdateToolsCountLabel.Text = string.Format("x{0}", tokenTableEntry.Amount);
				UpdateToolsCountLabel.Alpha = unlocked ? 1f : 0.3f;
			}

			if (Image != null)
			{			
				// Unlike CurrencyProgReward, this slot adds the asset folder prefix to the icon
				// reference.
				Image.Path = "Menus/assets/png/" + tokenTableEntry.Token.ProductionWheelIcon;
				// Locked icons are tinted to opaque black. Nothing here removes the tint, so
				// setting an unlocked reward on the same slot later keeps it black.
				if (!unlocked)
					Colorize.Tint(Image, new Color32(0, 0, 0, 255));
			}

			if (Tooltip != null) Tooltip.TooltipData = new TokenToolTipData(tokenTableEntry.Token) { ShowDesc = true, ShowFind = false, ShowDuration = false };
		}
		
		public void AnimateShowReward(float delay = 0)
		{
			// Without an image there is nothing to animate, so the method returns without
			// resetting or playing anything.
			if (Image == null) return;
			Hide();

			if(_unlocked)
			{
				// The first tween holds the scale at zero for the given delay. The next three
				// start at delay, delay plus 150 and delay plus 300, growing to 1.2, then easing
				// from 1.06 down to 0.9, then settling from 0.98 to full size.
				var playAnimation = new TweenSequence(new[]
				{
					new Tween(Image, delay, new TweenProperties{ FromValues = new
						{ 
							Scale = Vector3.Zero
						} ,
						ToValues = new
						{ 
							Scale = Vector3.Zero
						}
					}),
					new Tween(Image, 150, new TweenProperties { Ease = new Tween.EaseDelegate(Easing.Quartic.EaseInOut), Delay = delay ,FromValues = new
						{ 
							Scale = Vector3.Zero
						} ,
						ToValues = new
						{ 
							Scale = new Vector3(1.2f, 1.2f, 1.2f)
						}
					}),
					new Tween(Image, 150, new TweenProperties { Ease = new Tween.EaseDelegate(Easing.Quartic.EaseInOut), Delay = delay + 150f ,FromValues = new
						{ 
							Scale = new Vector3(1.06f, 1.06f, 1.06f)
						} ,
						ToValues = new
						{ 
							Scale = new Vector3(.9f, .9f, .9f)
						}
					}),
					new Tween(Image, 100, new TweenProperties { Ease = new Tween.EaseDelegate(Easing.Quartic.EaseInOut), Delay = delay + 300f ,FromValues = new
						{ 
							Scale = new Vector3(.98f, .98f, .98f)
						} ,
						ToValues = new
						{ 
							Scale = Vector3.One
						}
					}),
				});

				playAnimation.Play();
			}
			else
			{
				// Locked rewards stay at full scale and only fade in over 300, starting after the
				// delay.
				Tween.FromTo(Image, 300f, new TweenProperties { Ease = new Tween.EaseDelegate(Easing.Quartic.EaseInOut), Delay = delay}, fromValues: new { Alpha = 0 }, toValues: new { Alpha = 1 });
			}
		}
		
		public void Hide()
		{
			if (Image == null) return;
			// Unlocked icons start collapsed at zero scale but fully opaque so the pop can grow
			// them. Locked icons start at full size but transparent so the fade can reveal them.
			Image.Scale = _unlocked ? Vector3.Zero : Vector3.One;
			Image.Alpha = _unlocked ? 1 : 0;			
		}
	}
}
