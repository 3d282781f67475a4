/*
 * Lets the user drag a masked Content sprite inside a rectangle taken from the Bounds sprite, and
 * keeps it gliding with a shrinking velocity after release. On the first stage add, Init caches
 * boundsRect and hooks the pane's touch handlers. A touch begin subscribes stage-wide move and
 * capture-end handlers, and each move and glide tick goes through MoveBy, which clamps Content
 * with SnapIfOuttaBounds and raises Change. The ratio setters move Content directly and also raise
 * Change. The IFastAccess members read and write the same state by integer token and hand other
 * levels to ContainerControl.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Logs;
using Ixtarex.Util;

namespace Ixtarex.Engine.UI.Controls
{
    public class ScrollPane : ContainerControl, IFastAccess
    {
        /// <summary>
        /// lastPos is the stage position of the latest touch event. deltaPos is the difference
        /// between the last two move positions, and it is reused as the per-tick glide velocity
        /// after release.
        /// </summary>
        protected Vector2 lastPos;
        protected Vector2 deltaPos;

        /// <summary>
        /// Bounds rectangle in this pane's coordinates, cached by SetBoundsRect at Init and at each
        /// touch begin; all clamping and ratio math compares Content's bounds against it.
        /// </summary>
        Rectangle boundsRect;
        /// <summary>
        /// Stage position of the previous move event; StageTouchMoveHandler moves Content by the
        /// difference and then resets it, so each event applies only its own increment.
        /// </summary>
        Vector2 startingPoint;

        /// <summary>
        /// Lazily built name-to-token table shared by all instances; see GetScrollPaneFastToken.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        public float PositionRatioX
        {
            // Ratio is 0 when the content's left edge lines up with boundsRect.Left and 1 when its
            // right edge lines up with boundsRect.Right. Example: bounds Left 0, width 100,
            // content width 300 at Left -100 gives max -200, maxV 200 and contV -100, so
            // (-100/200)*-1 = 0.5. When content is no wider than the bounds, maxV is zero or
            // negative, and the float result is NaN, infinite or of opposite sign.
            get
            {
                Rectangle contentBoundsRect = Content.GetBounds(this);

                float max = boundsRect.Left - (contentBoundsRect.Width - boundsRect.Width);
                float min = boundsRect.Left;

                float contV = contentBoundsRect.Left - min;
                float maxV = min - max;

                return (contV / maxV) * -1;
            }
            set
            {
                Rectangle contentBoundsRect = Content.GetBounds(this);

                float max = boundsRect.Left - (contentBoundsRect.Width - boundsRect.Width);
                float min = boundsRect.Left;

                float maxV = min - max;

                // contV is the offset from Content's registration point to its left edge; adding
                // it back makes the edge, not the origin, land on the target. Example with the
                // figures above, Content.X -90 and left edge -100: value 0.5 gives 0.5*200*-1 + 0
                // + 10 = -90, keeping the edge at -100. Values outside 0..1 are not clamped here.
                float contV = Content.X - contentBoundsRect.Left;

                Content.X = (value * maxV * -1) + min + contV;
                if (Change!=null)
                {
                    Change(this);
                }
                
               
            }
        }
        public float PositionRatioY
        {
            get
            {
                // Vertical counterpart of PositionRatioX: 0 when the content's top lines up with
                // boundsRect.Top, 1 when its bottom lines up with boundsRect.Bottom.
                Rectangle contentBoundsRect = Content.GetBounds(this);

                float max = boundsRect.Top - (contentBoundsRect.Height - boundsRect.Height);
                float min = boundsRect.Top;

                float contV = contentBoundsRect.Top - min;
                float maxV = min - max;

                return (contV / maxV) * -1;

            }
            set
            {
                Rectangle contentBoundsRect = Content.GetBounds(this);


                float max = boundsRect.Top - (contentBoundsRect.Height - boundsRect.Height);
                float min = boundsRect.Top;

                float maxV = min - max;
                // Same registration-point correction as the X setter, using Top.
                float contV = Content.Y - contentBoundsRect.Top;

                Content.Y = (value * maxV * -1) + min + contV;
                if (Change != null)
                {
                    Change(this);
                }

            }
        }
        /// <summary>
        /// Per-tick decay factor for the glide. ThrowMultiplier keeps writes in [0, 1): -0.5
        /// becomes 0 and 1.2 becomes 0.99. Fast-access token 6 writes this field without that
        /// clamp.
        /// </summary>
        float throwMultiplier = 0.85f;
        public float ThrowMultiplier
        {
            get { return throwMultiplier; }
            set { throwMultiplier = value < 0 ? 0 : value >= 1 ? (float)0.99 : value; }
        }
        protected bool showBounds;
        public delegate void ScrollPaneChange(object sender);
        public bool ShowBounds
        {
            get { return showBounds; }
            // Setting redraws at once through ShowOrHideBounds.
            set
            {
                showBounds = value;
                ShowOrHideBounds();
            }
        }
        public bool ScrollHorizontally { get; set; } = true;
        public bool ScrollVertically { get; set; } = true;
        public Sprite Content { get; set; }
        public Sprite Bounds { get; set; }
        public ScrollPaneChange Change;

        public ScrollPane() : base()
        {
            AddedToStage += AddedToStageHandler;

            // Reuses a child named "bounds" if there is one; otherwise a hidden 100x100 sprite is
            // added, which then sets the default viewport size.
            this.Bounds = GetChildByName("bounds") as Sprite;
            if (this.Bounds == null)
            {
                this.Bounds = new Sprite();
                this.Bounds.Name = "mc_bounds";
                this.Bounds.Graphics.BeginFill(Color32.Cyan);
                this.Bounds.Graphics.DrawRect(0, 0, 100, 100);
                this.Bounds.Graphics.EndFill();
                this.Bounds.Visible = false;
                this.AddChild(this.Bounds);
            }

            // Reuses a child named "content", or adds an empty sprite.
            this.Content = GetChildByName("content") as Sprite;
            if (this.Content == null)
            {
                this.Content = new Sprite();
                this.Content.Name = "mc_content";
                this.AddChild(Content);
            }

            // The mask is drawn at the pane's origin with the Bounds width and height, placed at
            // index 0 and assigned to Content, so only the part of Content inside that rectangle
            // is drawn.
            Sprite mask = new Sprite();
            mask.Name = "mc_mask";
            mask.Graphics.BeginFill(Color32.Magenta);
            mask.Graphics.DrawRect(0,0, this.Bounds.Width,this.Bounds.Height);
            mask.Graphics.EndFill();

            this.AddChildAt(mask, 0);
            Content.Mask = mask;
        }

        void AddedToStageHandler(object sender, EventArgs e)
        {
            // Unsubscribing first means Init and its touch subscriptions run only on the first
            // stage add.
            this.AddedToStage -= AddedToStageHandler;

            this.Init();
        }

        void RemoveToStageHandler(object sender, EventArgs e)
        {
            this.StopThrowEffect();
        }

        protected virtual void Init()
        {
            this.SetBoundsRect();

            this.TouchBegin += TouchBeginHandler;
            this.TouchEnd += TouchEndHandler;
        }

        protected virtual void TouchBeginHandler(object sender, TouchEventArgs touchEvent)
        {
            // boundsRect is refreshed in case Bounds changed since the last touch. Grabbing stops
            // any running glide, and zeroing deltaPos keeps a tap without movement from restarting
            // an old glide on release.
            this.SetBoundsRect();

            this.StopThrowEffect();
            this.deltaPos *= 0f;

            Rectangle rect = this.Content.GetBounds(this.Stage);

            this.lastPos = touchEvent.StagePos;
            this.startingPoint.X = touchEvent.StagePos.X;
            this.startingPoint.Y = touchEvent.StagePos.Y;
            // Move and end are taken from the stage, so the drag continues when the finger leaves
            // the pane.
            this.StartDragging();
        }

        protected virtual void TouchEndHandler(object sender, TouchEventArgs touchEvent)
        {
            // StartThrowEffect launches with the deltaPos of the last move event.
            this.lastPos = touchEvent.StagePos;
            this.StartThrowEffect();
        }

        void SetBoundsRect()
        {
            // With no Bounds sprite, boundsRect keeps its previous value.
            if (Bounds != null)
            {
                boundsRect = Bounds.GetBounds(this);
            }


        }

        private void StartDragging()
        {
            this.Stage.TouchMove += StageTouchMoveHandler;
            this.Stage.CaptureTouchEnd += StageTouchEndHandler;
        }

        private void StopDragging()
        {
            this.Stage.TouchMove -= StageTouchMoveHandler;
            this.Stage.CaptureTouchEnd -= StageTouchEndHandler;
        }

        private void StartThrowEffect()
        {
            // Removing first avoids a second Tick subscription, which would apply the glide twice
            // per tick. The glide starts only when the last move's squared length is above 1.
            StopThrowEffect();
            if (this.deltaPos.LengthSq > 1)
            {
                Ticker.Instance.Tick += ThrowUpdateHandler;
            }
        }

        private void StopThrowEffect()
        {
            Ticker.Instance.Tick -= ThrowUpdateHandler;
        }

        private void ThrowUpdateHandler(object sender, EventArgs e)
        {
            // Example: a launch of length 10 with multiplier 0.85 is about 0.106 after 28 ticks
            // and 0.090 after 29, so the glide stops on tick 29; a multiplier of 0 stops it after
            // one tick. MoveBy clamps each step, so Content can rest against an edge while ticks
            // continue until the velocity decays.
            MoveBy(this.deltaPos);
            this.deltaPos *= this.ThrowMultiplier;

            if (this.deltaPos.LengthSq < 0.01)
            {
                this.StopThrowEffect();
            }
        }

        void ShowOrHideBounds()
        {
            // Clears the pane's own Graphics, so anything else drawn there goes too; the outline
            // uses the cached boundsRect.
            this.Graphics.Clear();

            if (showBounds)
            {
                this.Graphics.BeginFill(Color32.Magenta);
                this.Graphics.DrawRect(boundsRect);
                this.Graphics.EndFill();
            }
        }

        public bool SnapIfOuttaBounds()
        {
            bool snap = false;
            // rect is measured once. Each axis is adjusted only when it is enabled and the content
            // exceeds the bounds on it, so smaller content stays where it is. Example: bounds Top
            // 0, Bottom 100, content 300 tall at Top 20 moves up by 20; at Top -250 its Bottom is
            // 50, so it moves down by 50. Returns true if any edge was pulled back.
            Rectangle rect = Content.GetBounds(this);
            if (this.ScrollVertically)
            {
                // Adjust vertically.
                if (rect.Height > this.boundsRect.Height)
                {
                    if (rect.Top > this.boundsRect.Top)
                    {
                        this.Content.Y -= (rect.Top - this.boundsRect.Top);
                        snap = true;
                    }
                    if (rect.Bottom < this.boundsRect.Bottom)
                    {
                        this.Content.Y += (this.boundsRect.Bottom - rect.Bottom);
                        snap = true;
                    }
                }
            }

            if (this.ScrollHorizontally)
            {
                // Adjust horizontally.
                if (rect.Width > this.boundsRect.Width)
                {
                    if (rect.Left > boundsRect.Left)
                    {
                        Content.X -= (rect.Left - this.boundsRect.Left);
                        snap = true;
                    }
                    if (rect.Right < this.boundsRect.Right)
                    {
                        this.Content.X += (this.boundsRect.Right - rect.Right);
                        snap = true;
                    }
                }
            }

            return snap;
        }

        protected void StageTouchMoveHandler(object sender, TouchEventArgs touchEvent)
        {
            // Example: previous point (100,50) and current (110,47) move Content by (10,-3) and
            // set deltaPos to (10,-3).
            Vector2 delta = new Vector2(touchEvent.StagePos.X - this.startingPoint.X, touchEvent.StagePos.Y - this.startingPoint.Y);

            MoveBy(delta);

            this.deltaPos = touchEvent.StagePos - this.lastPos;
            this.lastPos = touchEvent.StagePos;
            this.startingPoint.X = touchEvent.StagePos.X;
            this.startingPoint.Y = touchEvent.StagePos.Y;
        }

        protected void MoveBy(Vector2 delta)
        {
            // An axis moves only when it is enabled and Content exceeds the bounds on it.
            // SnapIfOuttaBounds then pulls back any overshooting edge, and Change fires even if
            // nothing moved.
            Rectangle rect = Content.GetBounds(this);
            if (this.ScrollHorizontally == true)
            {
                if (rect.Width > this.boundsRect.Width)
                {
                    this.Content.X += delta.X;
                }
            }
            if (this.ScrollVertically == true)
            {
                if (rect.Height > this.boundsRect.Height)
                {
                    this.Content.Y += delta.Y;
                }
            }
            SnapIfOuttaBounds();
            if (Change != null)
            {
                Change(this);
            }
        }

        protected void StageTouchEndHandler(object sender, TouchEventArgs touchEvent)
        {
            // Only detaches the stage handlers; the glide is started by TouchEndHandler on the
            // pane itself.
            this.StopDragging();
        }

		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// A nonzero level addresses an ancestor class's members, so it is passed down with one
			// level removed.
			if (level!=0)
			{
				base.SetFastValueAtLevel(token, level-1, value);
				return;
			}
			
			// Tokens 1 to 11 write fields or auto-properties directly. Tokens 12 to 15 go through
			// property setters, so they move Content and raise Change, clamp the multiplier, or
			// redraw the bounds; tokens 6 and 7 set the same backing fields with none of that.
			// Unknown tokens throw FastAccessException.
			switch (token)
			{
				case 1:
				{
					this.lastPos = (Vector2)value;
					break;
				}
				case 2:
				{
					this.deltaPos = (Vector2)value;
					break;
				}
				case 3:
				{
					this.boundsRect = (Rectangle)value;
					break;
				}
				case 4:
				{
					this.startingPoint = (Vector2)value;
					break;
				}
				case 5:
				{
					this.Change = (ScrollPaneChange)value;
					break;
				}
				case 6:
				{
					this.throwMultiplier = (Single)value;
					break;
				}
				case 7:
				{
					this.showBounds = (Boolean)value;
					break;
				}
				case 8:
				{
					this.Content = (Sprite)value;
					break;
				}
				case 9:
				{
					this.Bounds = (Sprite)value;
					break;
				}
				case 10:
				{
					this.ScrollHorizontally = (Boolean)value;
					break;
				}
				case 11:
				{
					this.ScrollVertically = (Boolean)value;
					break;
				}
				case 12:
				{
					PositionRatioX = (Single)value;
					break;
				}
				case 13:
				{
					PositionRatioY = (Single)value;
					break;
				}
				case 14:
				{
					ThrowMultiplier = (Single)value;
					break;
				}
				case 15:
				{
					ShowBounds = (Boolean)value;
					break;
				}
				default: throw new FastAccessException(token);
			}
		}
		
		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level!=0)
			{
				return base.GetFastValueAtLevel(token, level-1);
			}
			
			// Same numbering as SetFastValue; 12 and 13 compute the ratio from the current bounds.
			switch (token)
			{
				case 1: return lastPos;
				case 2: return deltaPos;
				case 3: return boundsRect;
				case 4: return startingPoint;
				case 5: return Change;
				case 6: return throwMultiplier;
				case 7: return showBounds;
				case 8: return Content;
				case 9: return Bounds;
				case 10: return ScrollHorizontally;
				case 11: return ScrollVertically;
				case 12: return PositionRatioX;
				case 13: return PositionRatioY;
				case 14: return ThrowMultiplier;
				case 15: return ShowBounds;
				default: throw new FastAccessException(token);
			}
		}
		
		/// <summary>
		/// Synchronized builds the shared map under a lock on the type. A name found here gets the
		/// level in bits 24 and up, e.g. "deltaPos" at level 1 gives 2 | 1&lt;&lt;24 = 16777218.
		/// Unknown names are looked up in ContainerControl one level deeper.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetScrollPaneFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap==null)
			{
				__FastAccessMap = new Dictionary<FastTokenKey, int>(15)
				{
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.ScrollPane", "lastPos")] = 1,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.ScrollPane", "deltaPos")] = 2,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.ScrollPane", "boundsRect")] = 3,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.ScrollPane", "startingPoint")] = 4,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.ScrollPane", "Change")] = 5,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.ScrollPane", "throwMultiplier")] = 6,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.ScrollPane", "showBounds")] = 7,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.ScrollPane", "Content")] = 8,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.ScrollPane", "Bounds")] = 9,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.ScrollPane", "ScrollHorizontally")] = 10,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.ScrollPane", "ScrollVertically")] = 11,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.ScrollPane", "PositionRatioX")] = 12,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.ScrollPane", "PositionRatioY")] = 13,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.ScrollPane", "ThrowMultiplier")] = 14,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.ScrollPane", "ShowBounds")] = 15,
				};
			}
			
			int token;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
			{
				token= ContainerControl.GetFastTokenAtLevel(fastTokenKey, level+1);
			}
			else
			{
				token|=level<<24;
			}
			
			return token;
		}
    }
}
