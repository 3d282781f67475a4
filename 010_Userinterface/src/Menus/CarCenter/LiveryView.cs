/*
 * Shows one livery choice as a framed thumbnail and turns touches on it into either a tap callback
 * or a long-press grab. Adding the view to the stage hooks tap, touch-begin and capture-touch-end.
 * Touch-begin starts a timer and watches stage moves, and a move beyond 20 on either axis cancels
 * the hold. A tick while the hold is still valid raises OnGrabLivery. SetContent fills the view
 * from LiveryData, GetGrabbable hands the thumbnail sprite to GrabbableLivery for dragging, and
 * GetTexture loads the full-size image.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Game.Data.Cars;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Menus.CarCenter
{
	public class LiveryView : Control, IFastAccess
	{
		public LiveryView.GrabLivery OnGrabLivery;

		/// <summary>
		/// Shared by every instance and read in the constructor, so it must be set before a
		/// LiveryView is built; the frame, inset and sprite bounds all derive from it.
		/// </summary>
		public new static float width { get; set; }

		public new static float height { get; set; }

		public string imagePath { get; private set; }

		public Color color { get; private set; }

		public int layerIndex { get; private set; }

		/// <summary>
		/// Returns -1 until SetContent has supplied LiveryData.
		/// </summary>
		public int TextureId
		{
			get
			{
				LiveryData liveryData = this._liveryData;
				if (liveryData == null)
				{
					return -1;
				}
				return liveryData.Id;
			}
		}

		public LiveryView()
		{
			base.Name = "LiveriesColorLiveryItem";
			this.MouseChildren = false;
			base.AnchorBounds = new Rectangle(0f, 0f, width, height);
			this._selected = new BitmapBase
			{
				Img = string.Concat(new string[]
				{
					"Menus",
					"/",
					"assets",
					"/",
					"png",
					"/",
					Assets.car_customization.select_decal
				})
			};
			// The selection frame is 20 larger and shifted by -10, leaving a 10 border on each
			// side; with width 100 it spans -10 to 110.
			this._selected.Width = width + 20f;
			this._selected.Height = height + 20f;
			this._selected.X = -10f;
			this._selected.Y = -10f;
			base.AddChild(this._selected);
			this._spriteContainer = new ContainerControl();
			// The thumbnail area is inset 4 on every side: width - 8 wide, starting at 4.
			this._spriteContainer.AnchorBounds = new Rectangle(0f, 0f, width - 8f, height - 8f);
			this._spriteContainer.X = 4f;
			this._spriteContainer.Y = 4f;
			base.AddChild(this._spriteContainer);
			this._sprite = new ImageSprite();
			this._sprite.ImageBounds = new Rectangle(0f, 0f, this._spriteContainer.AnchorBounds.Width, this._spriteContainer.AnchorBounds.Height);
			this._sprite.ScaleMode = ScaleMode.NoScale;
			ImageSprite sprite = this._sprite;
			float x = this._sprite.ImageBounds.Width / 2f;
			float y = this._sprite.ImageBounds.Height / 2f;
			sprite.Pivot = new Vector2(x, y);
			this._spriteContainer.AddChild(this._sprite);
			base.RemovedFromStage += this.OnRemoved;
			base.AddedToStage += this.OnAdded;
			// Hold timer; its Tick handler is attached only in StartTime and removed on tick,
			// touch end or removal, so ticks outside a press do nothing.
			this._timer = new Ixtarex.Engine.UI.Flash.Display.Timer(750L);
		}

		/// <summary>
		/// Removes every touch handler, including the one added to the stage in StartTime, disposes
		/// the thumbnail bitmap and then stops the timer. OnAdded re-adds only the three view-level
		/// handlers.
		/// </summary>
		private void OnRemoved(object sender, EventArgs e)
		{
			base.TouchTap -= this.OnTap;
			base.TouchBegin -= this.StartTime;
			InteractiveObject stage = base.Stage;
			stage.TouchMove -= this.OnMove;
			base.CaptureTouchEnd -= this.OnStopTime;
			this._timer.Tick -= this.OnTick;
			ImageSprite sprite = this._sprite;
			if (sprite != null)
			{
				Bitmap bitmap = sprite.Bitmap;
				if (bitmap != null)
				{
					bitmap.Dispose();
				}
			}
			this.StopTime();
		}

		private void OnAdded(object sender, EventArgs e)
		{
			base.TouchTap += this.OnTap;
			base.TouchBegin += this.StartTime;
			base.CaptureTouchEnd += this.OnStopTime;
		}

		/// <summary>
		/// The check is per axis, not a distance. From start (100,100), a touch at (115,115) keeps
		/// the hold valid, while (125,105) exceeds 20 in X and cancels it.
		/// </summary>
		private void OnMove(object sender, TouchEventArgs touchEvent)
		{
			float deltaY = this._startpos.Y - touchEvent.StagePos.Y;
			float deltaX = this._startpos.X - touchEvent.StagePos.X;
			deltaY = Math.Abs(deltaY);
			bool movedTooFarY = deltaY > this._invalidDistance;
			if (movedTooFarY)
			{
				this._isHoldInvalid = true;
			}
			deltaX = Math.Abs(deltaX);
			bool movedTooFarX = deltaX > this._invalidDistance;
			if (movedTooFarX)
			{
				this._isHoldInvalid = true;
			}
		}

		private void OnStopTime(object sender, TouchEventArgs touchEvent)
		{
			this.StopTime();
		}

		/// <summary>
		/// Restart then Stop leaves the timer reset and halted for the next press. The TouchMove
		/// handler is removed from the stage because that is where StartTime added it.
		/// </summary>
		private void StopTime()
		{
			InteractiveObject stage = base.Stage;
			stage.TouchMove -= this.OnMove;
			this._timer.Tick -= this.OnTick;
			this._timer.Restart();
			this._timer.Stop();
		}

		/// <summary>
		/// Clears the flag so a cancelled earlier press does not block this one, records the start
		/// point for OnMove, and starts timing from zero.
		/// </summary>
		private void StartTime(object sender, TouchEventArgs touchEvent)
		{
			this._isHoldInvalid = false;
			InteractiveObject stage = base.Stage;
			stage.TouchMove += this.OnMove;
			this._startpos = touchEvent.StagePos;
			this._timer.Tick += this.OnTick;
			this._timer.Restart();
			this._timer.Start();
		}

		/// <summary>
		/// Unsubscribing first makes the grab fire at most once per press, even though the timer is
		/// not stopped until touch end.
		/// </summary>
		private void OnTick(object sender, EventArgs e)
		{
			this._timer.Tick -= this.OnTick;
			if (!this._isHoldInvalid)
			{
				LiveryView.GrabLivery onGrabLivery = this.OnGrabLivery;
				if (onGrabLivery != null)
				{
					onGrabLivery(this);
				}
			}
		}

		private void OnTap(object sender, TouchEventArgs touchEvent)
		{
			Action<LiveryView> onLiveriesTapped = this._onLiveriesTapped;
			if (onLiveriesTapped == null)
			{
				return;
			}
			onLiveriesTapped(this);
		}

		/// <summary>
		/// data must be non-null because its Path is read. imagePath keeps the full image for
		/// GetTexture, while the sprite shows only PathThumbnail. The tap callback replaces any
		/// earlier one.
		/// </summary>
		public void SetContent(LiveryData data, Color color, int layerIndex, bool selected, Action<LiveryView> onLiveriesTapped)
		{
			this._liveryData = data;
			this._onLiveriesTapped = onLiveriesTapped;
			this.imagePath = data.Path;
			this.color = color;
			this.layerIndex = layerIndex;
			this._selected.Visible = selected;
			this._sprite.Path = data.PathThumbnail;
			Colorize.Tint(this._sprite, 16777215U, 100);
		}

		/// <summary>
		/// The wrapper records the sprite's current parent, normally _spriteContainer, as its home.
		/// Call it while the sprite is still inside the view so that Release puts it back there.
		/// </summary>
		public GrabbableLivery GetGrabbable()
		{
			return new GrabbableLivery(this._sprite, this);
		}

		public void Select()
		{
			this._selected.Visible = true;
		}

		public void Deselect()
		{
			this._selected.Visible = false;
		}

		/// <summary>
		/// Loads from the full-size imagePath, so SetContent must have run first; clamp wrapping is
		/// set on the returned texture.
		/// </summary>
		public Texture GetTexture()
		{
			Texture texture = Texture.FromFile(this.imagePath, default(Texture.CreateOptions));
			texture.WrapMode = TextureWrap.Clamp;
			return texture;
		}

		/// <summary>
		/// Level 0 addresses this class's members by tokens 1 to 14; any other level is passed to
		/// the base class with the level reduced by one. Token 14 is accepted but ignored, since
		/// TextureId is computed from _liveryData. Token 1 replaces the whole grab delegate.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			bool forBase = level != 0;
			if (forBase)
			{
				this.SetFastValueAtLevel(token, level - 1, value);
			}
			else
			{
				switch (token)
				{
				case 1:
					this.OnGrabLivery = (LiveryView.GrabLivery)value;
					break;
				case 2:
					this._liveryData = (LiveryData)value;
					break;
				case 3:
					this._selected = (BitmapBase)value;
					break;
				case 4:
					this._sprite = (ImageSprite)value;
					break;
				case 5:
					this._spriteContainer = (ContainerControl)value;
					break;
				case 6:
					this._onLiveriesTapped = (Action<LiveryView>)value;
					break;
				case 7:
					this._timer = (Ixtarex.Engine.UI.Flash.Display.Timer)value;
					break;
				case 8:
					this._invalidDistance = (float)value;
					break;
				case 9:
					this._startpos = (Vector2)value;
					break;
				case 10:
					this._isHoldInvalid = (bool)value;
					break;
				case 11:
					this.imagePath = (string)value;
					break;
				case 12:
					this.color = (Color)value;
					break;
				case 13:
					this.layerIndex = (int)value;
					break;
				case 14:
					break;
				default:
					throw new FastAccessException(token);
				}
			}
		}

		/// <summary>
		/// Uses the same token numbers as SetFastValue; value-type fields come back boxed, and
		/// token 14 yields the computed TextureId.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			bool forBase = level != 0;
			object result;
			if (forBase)
			{
				result = this.GetFastValueAtLevel(token, level - 1);
			}
			else
			{
				switch (token)
				{
				case 1:
					result = this.OnGrabLivery;
					break;
				case 2:
					result = this._liveryData;
					break;
				case 3:
					result = this._selected;
					break;
				case 4:
					result = this._sprite;
					break;
				case 5:
					result = this._spriteContainer;
					break;
				case 6:
					result = this._onLiveriesTapped;
					break;
				case 7:
					result = this._timer;
					break;
				case 8:
					result = this._invalidDistance;
					break;
				case 9:
					result = this._startpos;
					break;
				case 10:
					result = this._isHoldInvalid;
					break;
				case 11:
					result = this.imagePath;
					break;
				case 12:
					result = this.color;
					break;
				case 13:
					result = this.layerIndex;
					break;
				case 14:
					result = this.TextureId;
					break;
				default:
					throw new FastAccessException(token);
				}
			}
			return result;
		}

		/// <summary>
		/// Synchronized locks on the type, so the lazily built map is created only once even with
		/// concurrent callers.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetLiveryViewFastToken(FastTokenKey fastTokenKey, int level)
		{
			bool mapMissing = LiveryView.__FastAccessMap == null;
			if (mapMissing)
			{
				LiveryView.__FastAccessMap = new Dictionary<FastTokenKey, int>(14)
				{
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.LiveryView", "OnGrabLivery"),
						1
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.LiveryView", "_liveryData"),
						2
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.LiveryView", "_selected"),
						3
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.LiveryView", "_sprite"),
						4
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.LiveryView", "_spriteContainer"),
						5
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.LiveryView", "_onLiveriesTapped"),
						6
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.LiveryView", "_timer"),
						7
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.LiveryView", "_invalidDistance"),
						8
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.LiveryView", "_startpos"),
						9
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.LiveryView", "_isHoldInvalid"),
						10
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.LiveryView", "imagePath"),
						11
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.LiveryView", "color"),
						12
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.LiveryView", "layerIndex"),
						13
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.LiveryView", "TextureId"),
						14
					}
				};
			}
			int result;
			// Names missing from this class's map are looked up in Control one level up. Own
			// tokens carry the level in bits 24 and above: token 9 at level 2 becomes 9 | (2 <<
			// 24) = 33554441.
			bool notOwnToken = !LiveryView.__FastAccessMap.TryGetValue(fastTokenKey, out result);
			if (notOwnToken)
			{
				result = Control.GetFastTokenAtLevel(fastTokenKey, level + 1);
			}
			else
			{
				result |= level << 24;
			}
			return result;
		}

		private LiveryData _liveryData;

		private BitmapBase _selected;

		private ImageSprite _sprite;

		private ContainerControl _spriteContainer;

		private Action<LiveryView> _onLiveriesTapped;

		private Ixtarex.Engine.UI.Flash.Display.Timer _timer;

		/// <summary>
		/// Largest move on either axis, in stage coordinates, before a press stops counting as a
		/// hold.
		/// </summary>
		private float _invalidDistance = 20f;

		private bool _isHoldInvalid = false;

		private Vector2 _startpos;

		/// <summary>
		/// Built on the first call to GetLiveryViewFastToken and shared by all instances.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		public delegate void GrabLivery(LiveryView liverySet);
	}
}
