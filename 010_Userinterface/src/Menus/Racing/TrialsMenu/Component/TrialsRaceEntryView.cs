/*
 * This class is a tile for one race in a trials chapter. Init builds all the child visuals once,
 * sized from the width and height passed to the constructor. SetIndex and SetContent then fill the
 * tile from race data. SetContent reads reward and trophy progress from the racing progression,
 * decides whether the race is completed, and picks which lock, mode and trophy visuals to show
 * from the invalid-race reason and the car's power rating. Selected swaps between two background
 * rectangles, and SetEmpty hides the content visuals.
 */
using System;
using System.Collections.Generic;
using Color32 = Ixtarex.Engine.Color32;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Game.Data;
using Game.Utils;
using UserInterface.Assets;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using Ixtarex.Aspects;

namespace UserInterface.Menus.Racing.TrialsMenu.Component
{
	public class TrialsRaceEntryView : Ixtarex.Engine.UI.Controls.ContainerControl, Ixtarex.Aspects.IFastAccess
	{
		/// <summary>
		/// Set only by SetContent, and true only when the race's progress reports all three
		/// trophies.
		/// </summary>
		private bool _isCompleted = false;
		private bool _selected = false;

		/// <summary>
		/// Exactly one of _bgSelected and _bg is visible at a time; Init starts with _bg shown, and
		/// the Selected setter flips both.
		/// </summary>
		private Ixtarex.Engine.UI.Sprites.RectangleSprite _bgSelected;

		private Ixtarex.Engine.UI.Sprites.RectangleSprite _bg;

		private UserInterface.Controls.BitmapBase _lockedIco;
		private UserInterface.Controls.BitmapBase _blueprintIco;
		private UserInterface.Controls.BitmapBase _raceModeIco;

		private UserInterface.Controls.TextBase _lockedLabel;

		private UserInterface.Controls.TextBase _raceNumber;
		private Ixtarex.Engine.UI.Controls.ContainerControl _trophyContainer;

		/// <summary>
		/// Holds only the three "on" trophy bitmaps, in slot order; SetContent reads them as
		/// bronze, silver and gold. The matching "off" bitmaps stay visible underneath.
		/// </summary>
		private System.Collections.Generic.List<UserInterface.Controls.BitmapBase> _trophyList;

		public bool IsCompleted
		{
			get
			{
				return _isCompleted;
			}
		}

		public bool Selected
		{
			get
			{
				return _selected;
			}

			set
			{
				_selected = value;
				_bgSelected.Visible = _selected;
				_bg.Visible = !_selected;
			}
		}

		/// <summary>
		/// Written by SetContent only for the reasons its switch handles; for any other reason it
		/// keeps whatever value it had before.
		/// </summary>
		public string ReasonText;
		public Game.Data.Race.EInvalidRaceReason Reason;

		private Game.Data.Race _data;

		/// <summary>
		/// Set by SetContent by comparing the rounded power rating of the car info with the race's
		/// required value.
		/// </summary>
		public bool IsEnoughPP { get; private set; }

		public Game.Data.Race Data
		{
			get
			{
				return _data;
			}
		}

		private int _index;

		public int Index
		{
			get
			{
				return _index;
			}
		}

		private float _width;
		private float _height;

		public TrialsRaceEntryView( float width, float height ) : base()
		{
			// Keeps the child bitmaps and texts from taking pointer events, so the tile handles
			// clicks as a single unit.
			MouseChildren = false;

			_width = width;
			_height = height;

			// Init sizes everything from _width and _height, so both must be assigned before it
			// runs.
			Init();
		}

		public void SetIndex( int index )
		{
			_index = index;

			// Shows the index exactly as given; for example, an index of 0 shows "0".
			_raceNumber.Text = _index.ToString();
		}

		public void SetContent( Game.Data.Race data, Game.Components.Gameplay.MiniGames.racing.RacingProgression racingProgression, Game.Data.RaceChapter raceChapter
								, Game.Data.Race.EInvalidRaceReason reason, Game.Components.PlayerProfile.PlayerProgressionComponent.ICarInfo carInfo )
		{
			_data = data;

			{
				_blueprintIco.Visible = false;

				// Only the Gold reward table is checked. Any Blueprint token in it makes the
				// blueprint icon visible.
				var race = racingProgression.GetRaceInformations( raceChapter.Id, data.Index );
				Game.Utils.TokenTables.BaseTokenTable rewards = racingProgression.GetRaceReward( ref race, Game.Components.Gameplay.MiniGames.racing.RacingProgression.RaceProg.RaceTrophy.Gold, null );
				for ( int i = 0; i < rewards.Count; i++ )
				{
					if ( rewards[i].Token.Type == Game.Data.Token.EType.Blueprint )
					{
						_blueprintIco.Visible = true;
					}
				}
				_raceModeIco.Img = UserInterface.Utilities.MenuUtils.GetRaceIcon( data.RacingMode );
				_raceModeIco.Height = 55f;
				// The height is fixed at 55, then ScaleX copies ScaleY to keep the aspect ratio.
				// The icon is re-centred with the new size, which replaces the width-70 sizing
				// from Init.
				_raceModeIco.ScaleX = _raceModeIco.ScaleY;
				_raceModeIco.X = base.AnchorBounds.Width * 0.5f - _raceModeIco.Width * 0.5f;
				_raceModeIco.Y = base.AnchorBounds.Height * 0.5f - _raceModeIco.Height * 0.5f;

				Reason = reason;

				Game.Components.Gameplay.MiniGames.racing.RacingProgression.RaceProg raceProgression = racingProgression.GetRaceProgression( raceChapter )?.GetRaceProgress( _data.Index );
				if ( raceProgression != null )
				{
					_trophyList[0].Visible = raceProgression.HasBronze;
					_trophyList[1].Visible = raceProgression.HasSilver;
					_trophyList[2].Visible = raceProgression.HasGold;
					// Once bronze is earned, the blueprint icon is hidden even if the gold rewards
					// contain a blueprint.
					if ( raceProgression.HasBronze )
					{
						_blueprintIco.Visible = false;
					}
				}

				// A null progress counts as zero trophies. A completed tile gets alpha 0 and has
				// input turned off, so it is neither visible nor clickable.
				_isCompleted = ( raceProgression == null ? 0 : raceProgression.trophiesCnt ) == 3;
				if ( !_isCompleted )
				{
					Alpha = 1;
					MouseEnabled = true;
				}
				else
				{
					Alpha = 0;
					MouseEnabled = MouseChildren = false;
				}

				// Resets the default visibility before the switch so that a tile filled again does
				// not keep the lock state from an earlier call.
				_raceModeIco.Visible = true;
				_trophyContainer.Visible = true;
				_lockedIco.Visible = false;
				_lockedLabel.Visible = false;

				// The rating is rounded before the comparison; for example, 7999.6 becomes 8000
				// and meets a requirement of 8000.
				IsEnoughPP = (int)Ixtarex.Engine.GameMath.Round( Game.Data.Cars.Extensions.CarExtensions.ToPowerRating( carInfo.Stats ) ) >= data.PlayerCarPPRequired;

				switch ( reason )
				{
					case Game.Data.Race.EInvalidRaceReason.MissingCar:
						_lockedIco.Visible = true;
						_raceModeIco.Visible = false;
						_trophyContainer.Visible = false;
						// Uses the race's own required car id when it has one, and otherwise the
						// chapter's player car id.
						ReasonText = "Missing car " + (!string.IsNullOrEmpty( data.CarIdRequired ) ? data.CarIdRequired : raceChapter.PlayerCarID);
						break;
					// This case changes only the text; the mode icon and trophies stay as reset
					// above.
					case Game.Data.Race.EInvalidRaceReason.InvalidCarClass:
						ReasonText = "No car for class " + data.CarClassRequired;
						break;
					case Game.Data.Race.EInvalidRaceReason.MissingTrophies:
						_lockedIco.Visible = true;
						_raceModeIco.Visible = false;
						_trophyContainer.Visible = false;
						ReasonText = "missing trophy " + racingProgression.GetNbTrophies() + " / " + data.TrophyRequired;
						break;
					case Game.Data.Race.EInvalidRaceReason.NeedFinishPreviousMap:
						_lockedIco.Visible = true;
						_raceModeIco.Visible = false;
						_trophyContainer.Visible = false;
						ReasonText = "need to finish previous mission";
						break;
					case Game.Data.Race.EInvalidRaceReason.InsuffisantPP:
						_lockedIco.Visible = true;
						_raceModeIco.Visible = false;
						_trophyContainer.Visible = false;
						_lockedLabel.Text = data.PlayerCarPPRequired.LocNumber() + "menu.PR".LocString();
						_lockedLabel.Visible = true;
						ReasonText = "not enough PP";
						break;
				}

				// Runs whatever the reason is, so low power shows the lock icon and label even
				// with no invalid reason. It does not hide the mode icon or trophies in that case.
				if ( !IsEnoughPP )
				{
					_lockedIco.Visible = true;
					_lockedLabel.Text = data.PlayerCarPPRequired.LocNumber() + "menu.PR".LocString();
					_lockedLabel.Visible = true;
				}
			}


		}

		/// <summary>
		/// Leaves the backgrounds, race number, blueprint icon, completion flag and Reason
		/// untouched.
		/// </summary>
		public void SetEmpty()
		{
			_raceModeIco.Visible = false;
			_trophyContainer.Visible = false;
			_lockedIco.Visible = false;
			_lockedLabel.Visible = false;
		}

		private void Init()
		{
			AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle( 0, 0, _width, _height );
			// The unselected background is drawn half transparent; the selected one below is
			// tinted instead.
			_bg = new RectangleSprite( base.AnchorBounds, Color32.White, Color32.Black, 1, -1, -1 );
			_bg.Alpha = 0.5f;
			AddChild( _bg );
			_bgSelected = new RectangleSprite( base.AnchorBounds, Color32.White, Color32.White, 1, -1, -1 );
			AddChild( _bgSelected );
			Colorize.Tint( _bgSelected, 0x31CAFF );
			_bgSelected.Visible = false;


			_raceNumber = new TextBase();
			_raceNumber.Name = "_raceNumber";
			_raceNumber.FontSize = 35;
			_raceNumber.Width = base.AnchorBounds.Width;
			_raceNumber.FontName = "rajdhani_semibold";
			_raceNumber.TextColor = 0xFFFFFF;
			_raceNumber.Align = TextFormatAlign.LEFT;
			_raceNumber.VAlign = TextFormatVAlign.MIDDLE;
			_raceNumber.MouseEnabled = false;
			// SetIndex replaces this text with the index.
			_raceNumber.Text = "1";
			_raceNumber.X = 10f;
			AddChild( _raceNumber );

			_lockedIco = new BitmapBase();
			_lockedIco.Img = "Menus/assets/png/" + common.icon_locked_red;
			// The lock icon is centred horizontally and sits 25 units below the vertical centre.
			_lockedIco.X = base.AnchorBounds.Width * 0.5f - _lockedIco.Width * 0.5f;
			_lockedIco.Y = base.AnchorBounds.Height * 0.5f - _lockedIco.Height * 0.5f + 25f;
			AddChild( _lockedIco );

			_blueprintIco = new BitmapBase();
			_blueprintIco.Img = "Menus/assets/png/" + common.icon_blueprint;
			// The blueprint icon is pinned to the top-right corner, inset by 10.
			_blueprintIco.X = base.AnchorBounds.Width - _blueprintIco.Width - 10f;
			_blueprintIco.Y = 10f;
			AddChild( _blueprintIco );

			_raceModeIco = new BitmapBase();
			_raceModeIco.Img = "Menus/assets/png/" + common.icon_find;
			// The width is fixed at 70, and ScaleY copies ScaleX so the icon keeps its
			// proportions.
			_raceModeIco.Width = 70;
			_raceModeIco.ScaleY = _raceModeIco.ScaleX;
			_raceModeIco.X = base.AnchorBounds.Width * 0.5f - _raceModeIco.Width * 0.5f;
			_raceModeIco.Y = base.AnchorBounds.Height * 0.5f - _raceModeIco.Height * 0.5f;
			Colorize.Tint( _raceModeIco, 0xFFFFFF );
			AddChild( _raceModeIco );

			_lockedLabel = new TextBase();
			_lockedLabel.Name = "_lockedLabel";
			_lockedLabel.FontSize = 25;
			_lockedLabel.Height = 25f;
			_lockedLabel.Width = base.AnchorBounds.Width;
			_lockedLabel.FontName = "rajdhani_semibold";
			_lockedLabel.TextColor = 0xD5475F;
			_lockedLabel.Align = TextFormatAlign.RIGHT;
			_lockedLabel.VAlign = TextFormatVAlign.BOTTOM;
			_lockedLabel.Filters = TextColors.LightRedShadow;
			_lockedLabel.MouseEnabled = false;
			_lockedLabel.Text = "8 000 PR";
			AddChild( _lockedLabel );
			// The Y position is set after the height is fixed, which puts the label 10 above the
			// bottom edge.
			_lockedLabel.Y = base.AnchorBounds.Height - _lockedLabel.Height - 10f;

			_trophyContainer = new Ixtarex.Engine.UI.Controls.ContainerControl();
			_trophyContainer.AnchorBounds = new Rectangle( 0f, 0f, 80f, 30f );
			AddChild( _trophyContainer );
			// The 80 by 30 trophy strip is centred horizontally and sits 15 above the bottom edge.
			_trophyContainer.X = base.AnchorBounds.Width * 0.5f - _trophyContainer.AnchorBounds.Width * 0.5f;
			_trophyContainer.Y = base.AnchorBounds.Height - _trophyContainer.AnchorBounds.Height - 15;

			{
				var HLayout = new Ixtarex.Engine.UI.Layout.HorizontalLayout();
				HLayout.HSpacing = 28f;
				HLayout.HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.CENTER;
				HLayout.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.CENTER;

				_trophyList = new List<BitmapBase>();
				// Creates three 9 by 9 slots, each with an "off" and an "on" bitmap centred on
				// each other. The "on" bitmap starts hidden.
				for ( int i = 0; i < 3; i++ )
				{
					Ixtarex.Engine.UI.Controls.ContainerControl container = new Ixtarex.Engine.UI.Controls.ContainerControl();
					container.AnchorBounds = new Rectangle( 0, 0, 9, 9 );
					BitmapBase trophyOff = new BitmapBase();
					trophyOff.Img = "Menus/assets/png/" + racing.trophycollect_off;
					trophyOff.X = container.AnchorBounds.Width * 0.5f - trophyOff.Width * 0.5f;
					trophyOff.Y = container.AnchorBounds.Height * 0.5f - trophyOff.Height * 0.5f;
					container.AddChild( trophyOff );

					BitmapBase trophyOn = new BitmapBase();
					trophyOn.Img = "Menus/assets/png/" + racing.trophycollect_on;
					_trophyList.Add( trophyOn );
					trophyOn.X = container.AnchorBounds.Width * 0.5f - trophyOn.Width * 0.5f;
					trophyOn.Y = container.AnchorBounds.Height * 0.5f - trophyOn.Height * 0.5f;
					trophyOn.Visible = false;
					container.AddChild( trophyOn );
					_trophyContainer.AddChild( container );
				}

				// Assigning the container lets the layout arrange the three slots in a row with 28
				// spacing, centred on both axes.
				HLayout.Container = _trophyContainer;
			}
		}
    }
}
