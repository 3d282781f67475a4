/*
 * Builds a menu panel with a back button and a race track list, and passes the button tap and the
 * list's preview event on to two public delegate fields that the owner assigns. The constructor
 * sets the bounds and creates both children. SetContent fills the list and then positions the
 * children. The IFastAccess members read and write the four fields by integer token, and hand
 * other levels to the base class. aro maps a type-and-field key to such a token.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Aspects;

using UserInterface.Menus.Buildings;
using UserInterface.Menus.GroundPainting.Components;

namespace UserInterface.Menus.GroundPainting
{
	public class RaceTrackMenu : ContainerControl, IFastAccess
	{
		public OnBackButton onBackButton;
		public OnPreviewRaceTrack onPreviewRaceTrack;

		private EditSquareButtonDark _backButton;
		private RaceTrackList _trackList;
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		public delegate void OnBackButton();
		public delegate void OnPreviewRaceTrack(RaceTrackPieceView raceTrackPiece, Ixtarex.Engine.Vector2 pos);

		public RaceTrackMenu(float width, float height)
		{
			AnchorBounds = new Rectangle( 0f, 0f, width, height );
			ElementsSetup();
		}
		
		public void SetContent()
		{
			_trackList.SetContent();

			// Alignment runs after the list gets its content, because centering reads the width of
			// _trackList.Bg.
			AlignAssets();
		}

		public void Refresh()
		{
			_trackList.Refresh();
		}

		private void ElementsSetup()
		{
			_backButton = Create<EditSquareButtonDark>();
			_backButton.IcoPath = "Menus/assets/png/" + Assets.edit_mode.icon_back;
			_backButton.Bg.ImagePath = "Menus/assets/png/" + Assets.edit_mode.btn_white;
			_backButton.TouchTap += (object sender, TouchEventArgs touchEvent) =>
			{
				// A tap with no subscriber does nothing.
				if (onBackButton != null) onBackButton();
			};
			AddChild(_backButton);

			_trackList = Create<RaceTrackList>();
			_trackList.onItemPreview += OnRaceTrackPreview;
			AddChild(_trackList);
		}

		private void OnRaceTrackPreview(RaceTrackPieceView raceTrackPiece, Vector2 pos)
		{
			if (onPreviewRaceTrack != null) onPreviewRaceTrack(raceTrackPiece, pos);
		}

		private void AlignAssets()
		{
			Rectangle v = LocalViewport;
			_backButton.X = 35f;
			// Places the button 12 units above the bottom edge: with height 600 and a button
			// height of 80, Y is 508.
			_backButton.Y = AnchorBounds.Height - _backButton.Height - 12f;
			// Centers the list in the viewport: with v.X 0, v.Width 1000 and a background width of
			// 400, X is 300.
			_trackList.X = v.X + v.Width * 0.5f - _trackList.Bg.Width * 0.5f;
		}

		void IFastAccess.SetFastValue( int token, int level, System.Object value )
		{
			// A nonzero level addresses a base class, so it is lowered by one and passed up.
			if (level != 0)
			{
				base.SetFastValueAtLevel(token, level - 1, value);
				return;
			}
			switch (token)
			{
				case 1:
				{
					onBackButton = (OnBackButton)value;
					break;
				}
				case 2:
				{
					onPreviewRaceTrack = (OnPreviewRaceTrack)value;
					break;
				}
				case 3:
				{
					_backButton = (EditSquareButtonDark)value;
					break;
				}
				case 4:
				{
					_trackList = (RaceTrackList)value;
					break;
				}
				default:
				{
					// Tokens other than 1 to 4 throw.
					throw new FastAccessException(token);
				}
			}
		}

		System.Object IFastAccess.GetFastValue( int token, int level )
		{
			if (level != 0)
			{
				return base.GetFastValueAtLevel(token, level - 1);
			}
			switch (token)
			{
				case 1:
				{
					return onBackButton;
				}
				case 2:
				{
					return onPreviewRaceTrack;
				}
				case 3:
				{
					return _backButton;
				}
				case 4:
				{
					return _trackList;
				}
				default:
				{
					throw new FastAccessException(token);
				}
			}
		}

		protected static int aro( FastTokenKey fastTokenKey, int level ) {
			// Double-checked locking builds the shared map only once, even when several threads
			// call at the same time.
			if (__FastAccessMap == null)
			{
				lock (typeof(RaceTrackMenu))
				{
					if (__FastAccessMap == null)
					{
						__FastAccessMap = new Dictionary<FastTokenKey, int>(4){{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.RaceTrackMenu", "onBackButton"), 1}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.RaceTrackMenu", "onPreviewRaceTrack"), 2}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.RaceTrackMenu", "_backButton"), 3}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.GroundPainting.RaceTrackMenu", "_trackList"), 4}};
					}
				}
			}
			int token;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
			{
				// If the key is not one of this class's fields, the lookup moves to
				// ContainerControl one level higher.
				return ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
			}
			else
			{
				// The level is stored from bit 24 up: token 2 at level 1 gives 2 | 16777216 =
				// 16777218.
				return token | (level << 24);
			}
		}
	}
}
