/*
 * Builds and fills the result panel shown when a race ends: skewed background strips carrying the
 * race type, the outcome (complete or failed) and the finishing position. The child controls are
 * created only once the box is added to the stage, and they are positioned relative to one another
 * so the strips stack. SetContent then rewrites their text, colours and visibility from the
 * path-completed arguments and the race. Animate and PlayWhoosh add the delayed fade-in of the
 * placing line and its sound. SetContent and Animate must run after the AddedToStage handler,
 * because every field is null until then.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.VSS;
using UserInterface.Assets;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Popups.NewRaceEndPopup
{
	using Race = Game.Data.Race;
	[Aspectised]
	internal class EndRaceResultBox : ContainerControl
	{
		[EngineCopy]
		private SkewedMask _raceTypeBg;

		[EngineCopy]
		private SkewedMask _raceResultBg;

		[EngineCopy]
		private SkewedMask _raceRankBg;

		[EngineCopy]
		private TextWithIcon _raceTypeLabel;

		[EngineCopy]
		private TextBase _raceResultLabel;

		[EngineCopy]
		private TextBase _raceRankLabel;

		[EngineCopy]
		private TextBase _raceRankDescLabel;

		[EngineCopy]
		private SkewedMask _raceRankDescBg;

		/// <summary>
		/// Children are not built here but in the AddedToStage handler, so the fields stay null
		/// until the box is on stage.
		/// </summary>
		public EndRaceResultBox()
		{
			base.AnchorBounds = new Rectangle(0f, 0f, 835f, 290f);
			base.AddedToStage += Init;
		}

		/// <summary>
		/// Layout is chained: the result strip and the rank box both start at the type strip's Y
		/// plus its Height, and the placing line starts below the result strip. Moving one strip
		/// therefore moves the ones beneath it.
		/// </summary>
		private void Init(object sender, EventArgs e)
		{
			_raceTypeBg = new SkewedMask(450f, 55f, 13f);
			Colorize.Tint(_raceTypeBg, 662579u);
			_raceTypeBg.Y = 64f;
			_raceTypeBg.X = -30f;
			AddChild(_raceTypeBg);
			// The label spans half the strip's width. Its icon is sized at 60% of the strip
			// height, so both scale with the strip.
			_raceTypeLabel = new TextWithIcon(_raceTypeBg.Width * 0.5f, _raceTypeBg.Height, "rajdhani_semibold", 32, racing.icn_tickingclock, _raceTypeBg.Height * 0.6f, 10f, TextFormatAlign.Left, TextFormatVAlign.CENTER, true);
			_raceTypeLabel.Name = "raceTypeLabel";
			_raceTypeLabel.MouseEnabled = false;
			_raceTypeLabel.SetText("TICKING CLOCK", 2000f);
			_raceTypeLabel.SetTextColor(16777215u);
			// Shifts the label 15% of the strip width in from the strip's left edge.
			_raceTypeLabel.X = _raceTypeBg.Width * 0.15f;
			_raceTypeLabel.Y = _raceTypeBg.Y;
			AddChild(_raceTypeLabel);
			_raceResultBg = new SkewedMask(650f, 75f, 16f);
			Colorize.Tint(_raceResultBg, 1518149u);
			_raceResultBg.Y = _raceTypeBg.Y + _raceTypeBg.Height;
			_raceResultBg.X = -30f;
			AddChild(_raceResultBg);
			_raceResultLabel = new TextBase();
			_raceResultLabel.Name = "_raceResultLabel";
			_raceResultLabel.FontSize = 50;
			_raceResultLabel.Width = _raceResultBg.Width;
			_raceResultLabel.Height = _raceResultBg.Height;
			_raceResultLabel.AntiSpillType = AntiSpillType.None;
			_raceResultLabel.FontName = "rajdhani_semibold";
			_raceResultLabel.TextColor = 14281206u;
			_raceResultLabel.Align = TextFormatAlign.Center;
			_raceResultLabel.VAlign = TextFormatVAlign.CENTER;
			_raceResultLabel.MouseEnabled = false;
			_raceResultLabel.Text = "menu.EVENT_COMPLETE".LocString().ToLocalUpper();
			_raceResultLabel.Multiline = false;
			_raceResultLabel.Filters = TextColors.LightBlueShadow;
			_raceResultLabel.X = _raceResultBg.X;
			_raceResultLabel.Y = _raceResultBg.Y;
			AddChild(_raceResultLabel);
			// The rank box sits at X 585, to the right of the result strip and level with its top.
			_raceRankBg = new SkewedMask(225f, 170f, 40f);
			Colorize.Tint(_raceRankBg, 16777215u);
			_raceRankBg.X = 585f;
			_raceRankBg.Y = _raceTypeBg.Y + _raceTypeBg.Height;
			AddChild(_raceRankBg);
			_raceRankLabel = new TextBase();
			_raceRankLabel.Name = "_raceRankLabel";
			_raceRankLabel.FontSize = 160;
			_raceRankLabel.Width = _raceRankBg.Width;
			_raceRankLabel.Height = _raceRankBg.Height;
			_raceRankLabel.AntiSpillType = AntiSpillType.None;
			_raceRankLabel.FontName = "Raleway_SemiBoldItalic";
			_raceRankLabel.TextColor = 993348u;
			_raceRankLabel.Align = TextFormatAlign.Center;
			_raceRankLabel.VAlign = TextFormatVAlign.CENTER;
			_raceRankLabel.MouseEnabled = false;
			_raceRankLabel.Text = 2.ToString();
			_raceRankLabel.Multiline = false;
			_raceRankLabel.X = _raceRankBg.X;
			_raceRankLabel.Y = _raceRankBg.Y;
			AddChild(_raceRankLabel);
			// Its X is derived from the rank box and the type strip: with a type strip Width of
			// 450, 585 - 450 + 55 gives 190.
			_raceRankDescBg = new SkewedMask(420f, 45f, 10f);
			Colorize.Tint(_raceRankDescBg, 662579u);
			_raceRankDescBg.Y = _raceResultBg.Y + _raceResultBg.Height;
			_raceRankDescBg.X = _raceRankBg.X - _raceTypeBg.Width + 55f;
			_raceRankDescBg.Alpha = 0.5f;
			// The later assignment wins, so the background starts fully transparent until Animate
			// raises it to 0.7.
			_raceRankDescBg.Alpha = 0f;
			AddChild(_raceRankDescBg);
			_raceRankDescLabel = new TextBase();
			_raceRankDescLabel.Name = "_raceRankDescLabel";
			_raceRankDescLabel.FontSize = 40;
			_raceRankDescLabel.Width = 595f;
			_raceRankDescLabel.Height = 40f;
			_raceRankDescLabel.AntiSpillType = AntiSpillType.None;
			_raceRankDescLabel.FontName = "rajdhani_semibold";
			_raceRankDescLabel.TextColor = 15396086u;
			_raceRankDescLabel.Align = TextFormatAlign.Right;
			_raceRankDescLabel.VAlign = TextFormatVAlign.CENTER;
			_raceRankDescLabel.MouseEnabled = false;
			_raceRankDescLabel.Text = "menu.YOU_PLACED".LocString().ToLocalUpper();
			_raceRankDescLabel.Filters = TextColors.BasicShadow;
			_raceRankDescLabel.Multiline = false;
			// Shifts the label left by half its 595 width, giving X -297.5. Its right-aligned text
			// ends near the container's origin.
			_raceRankDescLabel.X = -_raceRankDescLabel.Width * 0.5f;
			_raceRankDescLabel.Y = _raceResultBg.Y + _raceResultBg.Height;
			// Kept invisible until Animate fades it in.
			_raceRankDescLabel.Alpha = 0f;
			AddChild(_raceRankDescLabel);
		}

		public void SetContent(CarControllerBase.PathCompletedEventArgs pathCompletedsArg, Race race)
		{
			// Takes the first trophy-condition row whose RaceType matches the finished mode and
			// whose Id is not "Practice". If none matches, the type label is set to an empty
			// string.
			TrophyConditionPerType trophyConditionPerType = (from tcpt in TrophyConditionPerTypes.Table
			where tcpt.RaceType == pathCompletedsArg.racingModeRules.racingMode && tcpt.Id != "Practice"
			select tcpt).FirstOrDefault();
			// The practice check uses the race's own trophy-condition Id, not the row looked up
			// above.
			if (race.ListTrophyConditions.Id != "Practice")
			{
				_raceTypeLabel.SetText(((trophyConditionPerType != null) ? trophyConditionPerType.TypeName.LocString().ToLocalUpper() : ""), 2000f);
				_raceTypeLabel.SetIcon(MenuUtils.GetRaceIcon(race.RacingMode));
			}
			else
			{
				_raceTypeLabel.SetText("menu.PRACTICE".LocString().ToLocalUpper(), 2000f);
				_raceTypeLabel.SetIcon("Menus/assets/png/" + racing.icon_tutorialrace);
			}
			// Only a lost ticking-clock run counts as failed. Every other case writes the complete
			// text, colour and shadow back, so reusing the box with new results restores the
			// defaults.
			if (pathCompletedsArg.racingModeRules.racingMode == RacingProgression.RacingMode.TickingClock && !pathCompletedsArg.hasWin)
			{
				_raceResultLabel.Text = "menu.EVENT_FAILED".LocString().ToLocalUpper();
				_raceResultLabel.TextColor = 16537461u;
				_raceResultLabel.Filters = TextColors.LightRedShadow;
				_raceRankDescLabel.Text = "menu.TOO_SLOW".LocString().ToLocalUpper();
			}
			else
			{
				_raceResultLabel.Text = "menu.EVENT_COMPLETE".LocString().ToLocalUpper();
				_raceResultLabel.TextColor = 14281206u;
				_raceResultLabel.Filters = TextColors.LightBlueShadow;
				_raceRankDescLabel.Text = "menu.YOU_PLACED".LocString().ToLocalUpper();
			}
			// A ticking-clock run has no placing, so the rank box, number, description and its
			// background are hidden.
			if (pathCompletedsArg.racingModeRules.racingMode != RacingProgression.RacingMode.TickingClock)
			{
				_raceRankLabel.Text = pathCompletedsArg.Position.ToString();
			}
			else
			{
				_raceRankDescBg.Visible = (_raceRankBg.Visible = (_raceRankLabel.Visible = (_raceRankDescLabel.Visible = false)));
			}
			// Practice hides the same four elements whatever the mode. These branches only ever
			// set Visible to false, so once hidden the elements stay hidden on later SetContent
			// calls.
			if (race.ListTrophyConditions.Id == "Practice")
			{
				_raceRankDescBg.Visible = (_raceRankBg.Visible = (_raceRankLabel.Visible = (_raceRankDescLabel.Visible = false)));
			}
		}

		/// <summary>
		/// The argument is not read. The label tweens to full alpha and Y 0, while its background
		/// tweens to 0.7 alpha over a shorter duration.
		/// </summary>
		internal void Animate(object obj)
		{
			Tween.To(_raceRankDescLabel, 1600f, new TweenProperties(new
			{
				Alpha = 1f,
				Y = 0
			}, 0f, Cubic.EaseOut), null);
			Tween.To(_raceRankDescBg, 1400f, new TweenProperties(new
			{
				Alpha = 0.7f
			}, 0f, Cubic.EaseOut), null);
		}

		internal void PlayWhoosh(object obj)
		{
			// If the stage world has no audio component, the null-conditional call skips playback.
			base.Stage.World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("Play_race_outro_stats_whoosh_left");
		}
	}
}
