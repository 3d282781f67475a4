/*
 * Collapsible row for one livery set in the car customization menu: a header with the set's name,
 * open/closed arrows and a lock icon, above a hidden panel of LiveryView tiles. The constructor
 * builds every child once through Init. SetContent then binds a LiverySet, decides the lock state
 * from the player's trophy count, rebuilds the tiles and computes OpenedHeight, which Open later
 * uses to expand the row. Open and Close switch the anchor bounds and attach or detach the panel
 * pieces and the separator, while UpdateArrow keeps the arrows in step with IsOpen and IsLocked.
 * IFastAccess exposes fifteen fields by numeric token.
 */
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data.Cars;
using Game.Utils;
using Game.Utils.Extensions;

using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;


using UserInterface.Assets;

using UserInterface.Controls;
using UserInterface.Utilities;


namespace UserInterface.Menus.CarCenter.Customization.SubViews.Liveries
{
	public class LiveryPackView : ContainerControl, IFastAccess
	{
		/// <summary>
		/// Init reads the static ItemWidth and ItemHeight, so they must be set before any instance
		/// is constructed. All header geometry is derived from them.
		/// </summary>
		public LiveryPackView()
		{
			// The handler stays attached, so tile images are unloaded each time the row leaves the
			// stage.
			this.RemovedFromStage += this.Destroy;
			this.Init();
		}

		private void Destroy(object sender, EventArgs e)
		{
			MenuUtils.UnloadImages(this._liveriesContainer);
		}

		/// <summary>
		/// Expands the row to OpenedHeight, which is 0 until SetContent computes it. Each panel
		/// piece is added only when it has no parent, so repeated Open calls do not add children
		/// twice. The separator is hidden and detached while the row is open.
		/// </summary>
		public void Open()
		{
			this.IsOpen = true;
			base.AnchorBounds = new Rectangle(0f, 0f, LiveryPackView.ItemWidth, this.OpenedHeight);
			this._separator.Y = this.OpenedHeight - 5f;
			if (this._liveryLibSubBg.Parent == null)
			{
				base.AddChild(this._liveryLibSubBg);
			}
			if (this._liveryLibContentforScrollPane.Parent == null)
			{
				base.AddChild(this._liveryLibContentforScrollPane);
			}
			if (this._liveriesContainer.Parent == null)
			{
				base.AddChild(this._liveriesContainer);
			}
			this._liveriesContainer.Visible = true;
			this._liveryLibSubBg.Visible = true;
			this._separator.Visible = false;
			if (this._separator.Parent == this)
			{
				base.RemoveChild(this._separator);
			}
			this.UpdateArrow();
		}

		/// <summary>
		/// Shrinks the row back to ItemHeight, hides the tile panel and detaches its pieces. The
		/// separator is then reattached 5 units above the bottom edge.
		/// </summary>
		public void Close()
		{
			this.IsOpen = false;
			base.AnchorBounds = new Rectangle(0f, 0f, LiveryPackView.ItemWidth, LiveryPackView.ItemHeight);
			this._separator.Y = LiveryPackView.ItemHeight - 5f;
			this._liveriesContainer.Visible = false;
			this._liveryLibSubBg.Visible = false;
			if (this._liveryLibSubBg.Parent == this)
			{
				base.RemoveChild(this._liveriesContainer);
			}
			if (this._liveryLibContentforScrollPane.Parent == this)
			{
				base.RemoveChild(this._liveryLibContentforScrollPane);
			}
			if (this._liveryLibSubBg.Parent == this)
			{
				base.RemoveChild(this._liveryLibSubBg);
			}
			if (this._separator.Parent == null)
			{
				base.AddChild(this._separator);
			}
			this._separator.Visible = true;
			this.UpdateArrow();
		}

		/// <summary>
		/// A locked row shows neither arrow, whatever IsOpen says; otherwise exactly one arrow is
		/// visible. IsOpen and IsLocked are public fields, so writing them directly leaves the
		/// arrows stale until Open, Close or SetContent calls this.
		/// </summary>
		private void UpdateArrow()
		{
			if (!this.IsLocked)
			{
				this._openedArrow.Visible = this.IsOpen;
				this._closedArrow.Visible = !this.IsOpen;
				return;
			}
			this._openedArrow.Visible = false;
			this._closedArrow.Visible = false;
		}

		/// <summary>
		/// Resets the row to its closed state before binding new data, so the same view can be
		/// reused for another set.
		/// </summary>
		public void SetContent(LiverySet data, Action<LiveryView> OnLiveriesTapped, bool isLast)
		{
			this._data = data;
			this._isLast = isLast;
			this.IsOpen = false;
			base.AnchorBounds = new Rectangle(0f, 0f, LiveryPackView.ItemWidth, LiveryPackView.ItemHeight);
			this._liveriesContainer.Visible = false;
			this._liveryLibSubBg.Visible = false;
			this._separator.Y = LiveryPackView.ItemHeight - 5f;
			this.UpdateArrow();
			// The trophy count comes from the racing progression of the stage's world.
			RacingProgression racingProgression = GameExt.GetRacingProgression(base.Stage.World);
			int nbTrophies = racingProgression.GetNbTrophies();
			// The set is locked only when it needs more trophies than the player owns. For
			// example, requiring 5 with 4 owned locks it, and with 5 owned it is unlocked.
			this.IsLocked = (this._data.TrophiesRequires > nbTrophies);
			if (this.IsLocked)
			{
				this._openedArrow.Visible = false;
				this._closedArrow.Visible = false;
				this._lockedIco.Visible = true;
			}
			else
			{
				this._openedArrow.Visible = false;
				this._closedArrow.Visible = true;
				this._lockedIco.Visible = false;
			}
			// Replaces the text set in Init with the set's localized tab name.
			this._label.Text = this._data.TabNameStringID.LocString(false);
			this._onLiveriesTapped = OnLiveriesTapped;
			// Tiles are built after the callback is stored because CreateLiveries passes
			// _onLiveriesTapped to each tile's SetContent.
			this.CreateLiveries();
			// The expanded height is the header height plus the rebuilt container height plus 20.
			this.OpenedHeight = LiveryPackView.ItemHeight + this._liveriesContainer.Height + 20f;
			// Called again now that IsLocked holds the new set's value, since the earlier call
			// still saw the previous state.
			this.UpdateArrow();
		}

		private void CreateLiveries()
		{
			// Old tiles are discarded on every call, so the container holds only the current set's
			// liveries.
			this._liveriesContainer.RemoveAllChildren();
			double containerHeight = 150.0;
			// Rows hold three tiles at 150 units each. For example, a set of 6 gives 6 / 3 = 2
			// rows and a height of 300, while three or fewer keep the default of 150.
			if (this._data.Liveries.Count > 3)
			{
				containerHeight = Math.Ceiling((double)(this._data.Liveries.Count / 3)) * 150.0;
			}
			this._liveriesContainer.AnchorBounds = new Rectangle(0f, 0f, base.AnchorBounds.Width - 30f, (float)containerHeight);
			// These static sizes are shared by every LiveryView and are set here before any tile
			// is created.
			LiveryView.width = 130f;
			LiveryView.height = 130f;
			float itemX = 5f;
			float itemY = 5f;
			for (int i = 0; i < this._data.Liveries.Count; i++)
			{
				LiveryView liveryView = new LiveryView();
				// Every third tile after the first starts a new row. At i = 3, X returns to 5 and
				// Y grows by one tile height plus a 5-unit gap.
				if (i != 0 && i % 3 == 0)
				{
					itemX = 5f;
					itemY += liveryView.AnchorBounds.Height + 5f;
				}
				liveryView.SetContent(this._data.Liveries[i], Color.Black, -1, false, this._onLiveriesTapped);
				liveryView.X = itemX;
				liveryView.Y = itemY;
				// Each tile advances X by its own width plus 5. With 130-wide tiles, the columns
				// sit at X 5, 140 and 275.
				itemX += liveryView.AnchorBounds.Width + 5f;
				this._liveriesContainer.AddChild(liveryView);
			}
			// The bounds are recomputed from the container's current Height now that the tiles are
			// attached, with ItemHeight plus 50 added.
			this._liveriesContainer.AnchorBounds = new Rectangle(0f, 0f, base.AnchorBounds.Width - 30f, LiveryPackView.ItemHeight + this._liveriesContainer.Height + 50f);
			// The background and the transparent scroll-pane rectangle both take the container
			// height minus 10.
			this._liveryLibContentforScrollPane.Height = (this._liveryLibSubBg.Height = this._liveriesContainer.Height - 10f);
			// The last set in the list gets a taller scroll-pane rectangle (container height plus
			// 40), while its background keeps the shorter height.
			if (this._isLast)
			{
				this._liveryLibContentforScrollPane.Height = this._liveriesContainer.Height + 40f;
			}
		}

		/// <summary>
		/// Builds all children once. AddChild order sets drawing order, so the label, arrows and
		/// lock icon, added last, draw over the separator and the panel pieces.
		/// </summary>
		private void Init()
		{
			base.AnchorBounds = new Rectangle(0f, 0f, LiveryPackView.ItemWidth, LiveryPackView.ItemHeight);
			// The separator is a 5-unit strip along the bottom edge of the closed row.
			this._separator = new RectangleSprite(new Rectangle(0f, 0f, base.AnchorBounds.Width, 5f), Color32.FromARGB(4289652469u), Color32.FromARGB(4289652469u), 0f, -1f, -1f);
			base.AddChild(this._separator);
			this._separator.Y = LiveryPackView.ItemHeight - 5f;
			this._separator.Tint(12646143u, 100);
			// The panel background is inset 15 from the left and sits 10 below the header. Its
			// height is replaced later in CreateLiveries.
			this._liveryLibSubBg = new NineSliceSprite("Menus/assets/png/" + common.panel_bg, base.AnchorBounds.Width - 35f, base.AnchorBounds.Height, 0f, 0f, 0f, 0f);
			this._liveryLibSubBg.X = 15f;
			this._liveryLibSubBg.Y = LiveryPackView.ItemHeight + 10f;
			this._liveryLibSubBg.Tint(664124u, 100);
			this._liveryLibSubBg.Visible = false;
			base.AddChild(this._liveryLibSubBg);
			// This rectangle is fully transparent and ignores the mouse. It copies the
			// background's position and takes its height from CreateLiveries.
			this._liveryLibContentforScrollPane = new RectangleSprite(new Rectangle(0f, 0f, base.AnchorBounds.Width - 35f, base.AnchorBounds.Height), Color32.Black, Color32.Black, 1f, -1f, -1f);
			this._liveryLibContentforScrollPane.X = this._liveryLibSubBg.X;
			this._liveryLibContentforScrollPane.Y = this._liveryLibSubBg.Y;
			this._liveryLibContentforScrollPane.MouseChildren = (this._liveryLibContentforScrollPane.MouseEnabled = false);
			this._liveryLibContentforScrollPane.Alpha = 0f;
			base.AddChild(this._liveryLibContentforScrollPane);
			// Tiles are added to this container, which lines up with the background and stays
			// hidden until Open.
			this._liveriesContainer = new ContainerControl();
			this._liveriesContainer.AnchorBounds = new Rectangle(0f, 0f, base.AnchorBounds.Width - 30f, base.AnchorBounds.Height);
			this._liveriesContainer.X = 15f;
			this._liveriesContainer.Y = LiveryPackView.ItemHeight + 10f;
			this._liveriesContainer.Visible = false;
			base.AddChild(this._liveriesContainer);
			this._label = new TextBase();
			this._label.Name = "_label";
			this._label.FontSize = 30;
			this._label.Width = base.AnchorBounds.Width;
			this._label.Height = base.AnchorBounds.Height;
			this._label.FontName = "rajdhani_semibold";
			this._label.TextColor = 12646143u;
			this._label.Align = TextFormatAlign.Left;
			this._label.VAlign = TextFormatVAlign.Center;
			// SetContent overwrites this text with the set's localized name.
			this._label.Text = "30 000 PR";
			this._label.MouseEnabled = false;
			this._label.X = 35f;
			base.AddChild(this._label);
			this._openedArrow = new BitmapBase();
			this._openedArrow.Img = "Menus/assets/png/" + car_customization.arrow_vinyls;
			// Height is set first and ScaleX is then copied from ScaleY to keep the image's
			// proportions. The other icons are sized the same way.
			this._openedArrow.Height = base.AnchorBounds.Height - 25f;
			this._openedArrow.ScaleX = this._openedArrow.ScaleY;
			this._openedArrow.RotationX = 90f;
			this._openedArrow.X = 435f;
			this._openedArrow.Y = 30f;
			this._openedArrow.Visible = false;
			base.AddChild(this._openedArrow);
			this._openedArrow.Tint(12646143u, 1f);
			this._closedArrow = new BitmapBase();
			this._closedArrow.Img = "Menus/assets/png/" + car_customization.arrow_vinyls;
			this._closedArrow.Height = base.AnchorBounds.Height - 25f;
			this._closedArrow.ScaleX = this._closedArrow.ScaleY;
			// Right-aligned: X is the row width minus the arrow's scaled width minus 10.
			this._closedArrow.X = base.AnchorBounds.Width - this._closedArrow.Width - 10f;
			this._closedArrow.Y = 15f;
			base.AddChild(this._closedArrow);
			this._closedArrow.Tint(12646143u, 1f);
			this._lockedIco = new BitmapBase();
			this._lockedIco.Img = "Menus/assets/png/" + common.icon_lock;
			this._lockedIco.Height = base.AnchorBounds.Height - 40f;
			this._lockedIco.ScaleX = this._lockedIco.ScaleY;
			// Right-aligned 20 in from the edge, near where the closed arrow sits.
			this._lockedIco.X = base.AnchorBounds.Width - this._lockedIco.Width - 20f;
			this._lockedIco.Y = 20f;
			this._lockedIco.Visible = false;
			base.AddChild(this._lockedIco);
			this._lockedIco.Tint(12646143u, 1f);
		}

		#region IFastAccess Support

		/// <summary>
		/// Level 0 writes this class's fields by token, while a higher level is passed down one
		/// step to the base class. Values are cast directly, so a wrongly typed value throws
		/// InvalidCastException, and an unknown token throws FastAccessException.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
			{
				this.SetFastValueAtLevel(token, level - 1, value);
				return;
			}
			switch (token)
			{
			case 1:
				this.OpenedHeight = (float)value;
				return;
			case 2:
				this._label = (TextBase)value;
				return;
			case 3:
				this._separator = (RectangleSprite)value;
				return;
			case 4:
				this._liveriesContainer = (ContainerControl)value;
				return;
			case 5:
				this._liveryLibSubBg = (NineSliceSprite)value;
				return;
			case 6:
				this._liveryLibContentforScrollPane = (RectangleSprite)value;
				return;
			case 7:
				this._liverieslayout = (GridLayout)value;
				return;
			case 8:
				this._data = (LiverySet)value;
				return;
			case 9:
				this._closedArrow = (BitmapBase)value;
				return;
			case 10:
				this._openedArrow = (BitmapBase)value;
				return;
			case 11:
				this._lockedIco = (BitmapBase)value;
				return;
			case 12:
				this.IsOpen = (bool)value;
				return;
			case 13:
				this.IsLocked = (bool)value;
				return;
			case 14:
				this._onLiveriesTapped = (Action<LiveryView>)value;
				return;
			case 15:
				this._isLast = (bool)value;
				return;
			default:
				throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Mirrors SetFastValue with the same token numbers. Value-type fields such as
		/// OpenedHeight, IsOpen and IsLocked are returned boxed.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
			{
				return this.GetFastValueAtLevel(token, level - 1);
			}
			switch (token)
			{
			case 1:
				return this.OpenedHeight;
			case 2:
				return this._label;
			case 3:
				return this._separator;
			case 4:
				return this._liveriesContainer;
			case 5:
				return this._liveryLibSubBg;
			case 6:
				return this._liveryLibContentforScrollPane;
			case 7:
				return this._liverieslayout;
			case 8:
				return this._data;
			case 9:
				return this._closedArrow;
			case 10:
				return this._openedArrow;
			case 11:
				return this._lockedIco;
			case 12:
				return this.IsOpen;
			case 13:
				return this.IsLocked;
			case 14:
				return this._onLiveriesTapped;
			case 15:
				return this._isLast;
			default:
				throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Synchronized so that concurrent first calls build the map only once. The fifteen keys
		/// pair the assembly-qualified class name with a member name and map it to tokens 1 to 15.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static new int cqy(FastTokenKey fastTokenKey, int level)
		{
			if (LiveryPackView.__FastAccessMap == null)
			{
				LiveryPackView.__FastAccessMap = new Dictionary<FastTokenKey, int>(15)
				{
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.Customization.SubViews.Liveries.LiveryPackView", "OpenedHeight"),
						1
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.Customization.SubViews.Liveries.LiveryPackView", "_label"),
						2
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.Customization.SubViews.Liveries.LiveryPackView", "_separator"),
						3
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.Customization.SubViews.Liveries.LiveryPackView", "_liveriesContainer"),
						4
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.Customization.SubViews.Liveries.LiveryPackView", "_liveryLibSubBg"),
						5
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.Customization.SubViews.Liveries.LiveryPackView", "_liveryLibContentforScrollPane"),
						6
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.Customization.SubViews.Liveries.LiveryPackView", "_liverieslayout"),
						7
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.Customization.SubViews.Liveries.LiveryPackView", "_data"),
						8
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.Customization.SubViews.Liveries.LiveryPackView", "_closedArrow"),
						9
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.Customization.SubViews.Liveries.LiveryPackView", "_openedArrow"),
						10
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.Customization.SubViews.Liveries.LiveryPackView", "_lockedIco"),
						11
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.Customization.SubViews.Liveries.LiveryPackView", "IsOpen"),
						12
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.Customization.SubViews.Liveries.LiveryPackView", "IsLocked"),
						13
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.Customization.SubViews.Liveries.LiveryPackView", "_onLiveriesTapped"),
						14
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.Customization.SubViews.Liveries.LiveryPackView", "_isLast"),
						15
					}
				};
			}
			int num;
			// A hit is tagged with the level in bits 24 and up; for example, token 3 at level 1
			// becomes 3 | (1 << 24) = 16777219. A miss is looked up in ContainerControl one level
			// deeper.
			if (!LiveryPackView.__FastAccessMap.TryGetValue(fastTokenKey, out num))
			{
				num = ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
			}
			else
			{
				num |= level << 24;
			}
			return num;
		}
		private static Dictionary<FastTokenKey, int> __FastAccessMap;
		#endregion

		/// <summary>
		/// Shared by every instance, ItemWidth is the row width and ItemHeight below is the closed
		/// row height.
		/// </summary>
		public static float ItemWidth;

		public static float ItemHeight;

		/// <summary>
		/// Zero until SetContent computes it; Open then uses it as the expanded height.
		/// </summary>
		public float OpenedHeight = 0f;

		private TextBase _label;

		private RectangleSprite _separator;

		private ContainerControl _liveriesContainer;

		private NineSliceSprite _liveryLibSubBg;

		private RectangleSprite _liveryLibContentforScrollPane;

		private GridLayout _liverieslayout;

		private LiverySet _data;

		private BitmapBase _closedArrow;

		public bool IsOpen = false;

		private BitmapBase _openedArrow;

		private BitmapBase _lockedIco;

		public bool IsLocked = false;

		/// <summary>
		/// Passed to each tile's SetContent in CreateLiveries.
		/// </summary>
		private Action<LiveryView> _onLiveriesTapped;

		/// <summary>
		/// Set by SetContent and used only to lengthen the scroll-pane rectangle in CreateLiveries.
		/// </summary>
		private bool _isLast;
	}
}
