/*
 * Shows a dimmed full-screen overlay with a title, a message and an optional bitmap, and links
 * such overlays into a chain through Previous and Next. Once a show has ended, a tap anywhere on
 * the stage hides the current overlay, and when that hide ends it shows Next. At the end of the
 * chain it instead removes itself and every earlier overlay from their parents and stops a
 * tutorial flow handler. A back button, when attached, hides the overlay and shows Previous
 * instead. Closed completes on the first Hide so awaiting code can resume, and a tutorial skip
 * tears the overlay down at once without the hide-end step.
 */
namespace UserInterface.Menus.Debug
{
    using System.Threading.Tasks;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Text;
    using Ixtarex.Engine.UI.Flash.Geom;
    using Ixtarex.Engine.UI.Flash.Events;
    using Ixtarex.Engine;
    using Ixtarex.Engine.UI.Controls;
    using UserInterface.Controls;

    /// <summary>
    /// Each instance is one step of a chain that stage taps walk forward and the back button walks
    /// backward; the whole chain is torn down when the last step is tapped past.
    /// </summary>
    public class DebugImageDisplay : ContainerBase, Ixtarex.Aspects.IFastAccess
    {
        #region Frame Elements

        /// <summary>
        /// Mirrors whether OnTouchTap is subscribed to the stage's TouchTap; fast access token 1
        /// sets it without touching that subscription.
        /// </summary>
        private bool handleTouch = false;

        public Sprite Blocker { get; private set; }

        public bool HandleTouch
        {
            set
            {
                // While the display is off stage nothing happens, not even the field update, so a
                // true set before it reaches the stage is dropped;
                // DebugImageDisplay_ShowEndHandler sets it again after every show.
                if (value != this.handleTouch && this.Stage != null)
                {
                    if (value)
                    {
                        this.Stage.TouchTap += this.OnTouchTap;
                    }
                    else
                    {
                        this.Stage.TouchTap -= this.OnTouchTap;
                    }
                    this.handleTouch = value;
                }
            }
        }

        /// <summary>
        /// Setting CanGoBack has no effect while Previous is null, so the first display of a chain
        /// never gets a back button through it.
        /// </summary>
        private bool canGoBack = false;

        public bool CanGoBack
        {
            set
            {
                if (value != this.canGoBack && this.Previous != null)
                {
                    if (value && !this.back.Visible)
                    {
                        this.back.CaptureTouchTap += this.OnBackTap;
                        this.mc_content.AddChild(this.back);

                        // Puts the button's bottom-right corner on Content's top-left corner, e.g.
                        // Content at (50, 100) and a 40 by 30 button give (10, 70).
                        this.back.X = this.Content.X - this.back.Width;
                        this.back.Y = this.Content.Y - this.back.Height;
                    }
                    else
                    {
                        // Runs for a false value and also for true when the button is already
                        // visible, detaching the tap handler and the button in both cases.
                        this.back.CaptureTouchTap -= this.OnBackTap;
                        this.mc_content.RemoveChild(this.back);
                    }
                    this.canGoBack = value;
                }
            }
        }

        private void OnBackTap(object sender, TouchEventArgs touchEvent)
        {
            // Keeps the tap from going on to other listeners, so the stage's TouchTap handler
            // cannot also advance the chain on the same tap.
            touchEvent.StopImmediatePropaggation();

            // The handler is added before Hide so it sees the end of this hide; it removes itself
            // when called, so each back tap shows Previous once.
            this.HideEndHandler += this.DebugImageDisplay_Back_HideEndHandler;
            this.Hide();
        }

        private void DebugImageDisplay_Back_HideEndHandler(object sender, System.EventArgs e)
        {
            this.HideEndHandler -= this.DebugImageDisplay_Back_HideEndHandler;

            this.Previous?.Show();
        }

        private void DebugImageDisplay_Next_HideEndHandler(object sender, System.EventArgs e)
        {
            this.HideEndHandler -= this.DebugImageDisplay_Next_HideEndHandler;

            // Without a Next this is the end of the chain: this display and every earlier one are
            // detached by walking Previous links, then a tutorial handler is stopped.
            if (this.Next != null)
            {
                this.Next?.Show();
            }
            else
            {
                var prev = this.Previous;
                this.Parent?.RemoveChild(this);

                while (prev != null)
                {
                    // prev.Parent is used without a null check, so every earlier display must
                    // still have a parent when the last one is tapped past.
                    prev.Parent.RemoveChild(prev);
                    prev = prev.Previous;
                }

                if (this.Handler is UserInterface.Tutorial.TutorialFlowComponent)
                {
                    (this.Handler as UserInterface.Tutorial.TutorialFlowComponent).Stop();
                }
            }
        }

        private void OnTouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Taps are ignored while a DebugMenu is on top of the menu stack; if Root or MenuStack
            // is null the is test fails and the tap advances.
            if (!(this.Root?.MenuStack?.Top is DebugMenu))
            {
                this.HideEndHandler += this.DebugImageDisplay_Next_HideEndHandler;
                this.Hide();
            }
        }

        private DebugImageDisplay previous = null;

        public DebugImageDisplay Previous
        {
            get { return this.previous; }
            set
            {
                // When canGoBack is already true and the button isn't shown, assigning a Previous
                // attaches the button on TouchTap and offsets it by half its size, so its centre
                // sits on Content's top-left corner.
                if (this.canGoBack && !this.back.Visible)
                {
                    this.back.TouchTap += this.OnBackTap;
                    this.mc_content.AddChild(this.back);
                    this.back.X = this.Content.X - this.back.Width / 2f;
                    this.back.Y = this.Content.Y - this.back.Height / 2f;
                }
                this.previous = value;
            }
        }

        /// <summary>
        /// Null marks the last display of the chain, which DebugImageDisplay_Next_HideEndHandler
        /// treats as the point to tear everything down.
        /// </summary>
        public DebugImageDisplay Next { get; set; } = null;

        /// <summary>
        /// Created for every instance even if never attached; its Visible flag is what the
        /// CanGoBack and Previous setters test before adding it.
        /// </summary>
        private ActionButton back = new ActionButton(ActionButton.ButtonType.Back, "<", 0f, 0f);

        public TextBase Title { get; private set; } = new TextBase();

        public TextBase Message { get; private set; } = new TextBase();

        public BitmapBase Content { get; private set; } = new BitmapBase();

        /// <summary>
        /// Completes with true on the first Hide. A later Hide, after going back and advancing
        /// again, leaves it completed; TrySetResult keeps that Hide from throwing.
        /// </summary>
        public TaskCompletionSource<bool> Closed { get; private set; } = new TaskCompletionSource<bool>();

        /// <summary>
        /// Only matters when it is a TutorialFlowComponent, which then receives TutorialSkip
        /// subscriptions and Stop calls.
        /// </summary>
        public Ixtarex.Engine.Component Handler { get; private set; }

        #endregion

        /// <summary>
        /// Initialize runs first so the blocker is child 0, beneath everything added later; a null,
        /// empty or blank filename leaves Content with no image.
        /// </summary>
        internal DebugImageDisplay(string title, string message, string filename, Ixtarex.Engine.Component handler) : base()
        {
            this.Initialize();

            this.Title.Text = title;
            this.Message.Text = message;

            if (!string.IsNullOrWhiteSpace(filename))
            {
                this.Content.Img = filename;
            }

            this.Handler = handler;

            // Skip handling is wired only while on stage; AddedToStage and RemovedFromStage swap
            // each other in, so the pair repeats across every add and remove.
            this.AddedToStage += this.DebugImageDisplay_AddedToStage;
        }

        private void DebugImageDisplay_AddedToStage(object sender, System.EventArgs e)
        {
            this.AddedToStage -= this.DebugImageDisplay_AddedToStage;
            this.RemovedFromStage += this.DebugImageDisplay_RemovedFromStage;

            if (this.Handler is UserInterface.Tutorial.TutorialFlowComponent)
            {
                (this.Handler as UserInterface.Tutorial.TutorialFlowComponent).TutorialSkip += this.TutorialFlow_TutorialSkip;
            }
        }

        private void DebugImageDisplay_RemovedFromStage(object sender, System.EventArgs e)
        {
            this.RemovedFromStage -= this.DebugImageDisplay_RemovedFromStage;
            this.AddedToStage += this.DebugImageDisplay_AddedToStage;

            if (this.Handler is UserInterface.Tutorial.TutorialFlowComponent)
            {
                (this.Handler as UserInterface.Tutorial.TutorialFlowComponent).TutorialSkip -= this.TutorialFlow_TutorialSkip;
            }
        }

        private void TutorialFlow_TutorialSkip(object sender, System.EventArgs e)
        {
            // Both hide-end handlers are removed first so a hide already in progress does not show
            // another display after the skip; only the last display of the chain stops the
            // tutorial.
            this.HideEndHandler -= this.DebugImageDisplay_Back_HideEndHandler;
            this.HideEndHandler -= this.DebugImageDisplay_Next_HideEndHandler;

            this.Parent?.RemoveChild(this);

            if (this.Next == null)
            {
                if (this.Handler is UserInterface.Tutorial.TutorialFlowComponent)
                {
                    (this.Handler as UserInterface.Tutorial.TutorialFlowComponent).Stop();
                }
            }
        }

        private void Initialize()
        {
            // A 100 by 100 rectangle is enough because Show stretches it over the stage each time.
            this.Blocker = UserInterface.Utilities.Draw.DrawRectangle(0, 0, 100, 100, 0x1C1F34, null);
            this.Blocker.Name = "mc_blocker";
            this.Blocker.Alpha = 0.6f;
            this.AddChildAt(this.Blocker, 0);

            this.Title.TextColor = this.Message.TextColor = 0x3A3532;
            this.Title.FontSize = this.Message.FontSize = 35;
        }

        public override void Show()
        {
            this.ShowEndHandler += this.DebugImageDisplay_ShowEndHandler;

            // Resized on each Show so the blocker covers the stage at its current size.
            UserInterface.Utilities.PositionUtilities.SetFullScreen(this.Blocker, this.Stage);
            base.Show();
        }

        private void DebugImageDisplay_ShowEndHandler(object sender, System.EventArgs e)
        {
            this.ShowEndHandler -= this.DebugImageDisplay_ShowEndHandler;

            // Stage taps are enabled only once the show has ended, so a tap during the show cannot
            // hide a display that is not fully shown.
            this.HandleTouch = true;
            this.CanGoBack = false;
        }

        public override void Hide()
        {
            // Touch is turned off first so further stage taps during the hide do not trigger
            // another hide.
            this.HandleTouch = false;
            this.Closed.TrySetResult(true);
            base.Hide();
        }

        protected override void OnAdded()
        {
            base.OnAdded();
            // Check if bitmap need to be resized. 90% Width and 75 Height

            var maxWidth = 0.9f;
            // Each axis is limited on its own, width to 90% and height to 75% of the viewport in
            // the parent's coordinates; e.g. a viewport 1000 wide and an image 1200 wide give
            // ScaleX = 900 / 1200 = 0.75, while ScaleY stays as it was unless the height is also
            // too large, so the aspect ratio can change.
            var stageWidth = this.Parent.GlobalToLocal(this.Parent.Stage.GlobalViewport).Width;
            if (this.Content.Width > maxWidth * stageWidth)
            {
                this.Content.ScaleX = maxWidth * stageWidth / this.Content.Width;
            }

            var maxHeight = 0.75f;
            var stageHeight = this.Parent.GlobalToLocal(this.Parent.Stage.GlobalViewport).Height;
            if (this.Content.Height > maxHeight * stageHeight)
            {
                this.Content.ScaleY = maxHeight * stageHeight / this.Content.Height;
            }

            Rectangle boundary = this.Parent.GlobalToLocal(Parent.Stage.GlobalViewport);
            this.mc_content.AddChild(this.Content);
            // Centres against Right and Bottom, which matches the viewport only when its left and
            // top are 0 in parent space; e.g. Right 1000 and a content width of 900 give X = 50.
            this.Content.X = (boundary.Right - this.Content.Width) / 2f;
            this.Content.Y = (boundary.Bottom - this.Content.Height) / 2f;
        }

        protected override void RegisterEventListeners()
        {
            base.RegisterEventListeners();

            // Both start off on registration; HandleTouch is turned on only after a show ends, and
            // the back button only through CanGoBack or Previous.
            this.HandleTouch = false;
            this.CanGoBack = false;
        }

        protected override void UnregisterEventListeners()
        {
            // Detached before the base unregisters its own listeners; the HandleTouch setter only
            // unsubscribes while Stage is not null.
            this.HandleTouch = false;
            this.CanGoBack = false;
            base.UnregisterEventListeners();
        }

        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A nonzero level addresses a base class and is passed on with one less level. Tokens
            // 1 to 4 write fields directly and skip the setters' logic, while 6, 7 and 8 go
            // through the HandleTouch, CanGoBack and Previous setters and run their subscription
            // and button steps.
            if (level != 0) base.SetFastValueAtLevel(token, level - 1, value);
            else switch (token)
                {
                    case 1:
                        handleTouch = (bool)value;
                        break;
                    case 2:
                        canGoBack = (bool)value;
                        break;
                    case 3:
                        previous = (DebugImageDisplay)value;
                        break;
                    case 4:
                        back = (ActionButton)value;
                        break;
                    case 5:
                        Blocker = (global::Ixtarex.Engine.UI.Flash.Display.Sprite)value;
                        break;
                    case 6:
                        HandleTouch = (bool)value;
                        break;
                    case 7:
                        CanGoBack = (bool)value;
                        break;
                    case 8:
                        Previous = (DebugImageDisplay)value;
                        break;
                    case 9:
                        Next = (DebugImageDisplay)value;
                        break;
                    case 10:
                        Title = (global::UserInterface.Controls.TextBase)value;
                        break;
                    case 11:
                        Message = (global::UserInterface.Controls.TextBase)value;
                        break;
                    case 12:
                        Content = (global::UserInterface.Controls.BitmapBase)value;
                        break;
                    case 13:
                        Closed = (global::System.Threading.Tasks.TaskCompletionSource<bool>)value;
                        break;
                    case 14:
                        Handler = (global::Ixtarex.Engine.Component)value;
                        break;
                    default:
                        throw new Ixtarex.Aspects.FastAccessException(token);
                }

        }

        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            object returnValue = null;
            if (level != 0) returnValue = base.GetFastValueAtLevel(token, level - 1);

            else switch (token)
                {
                    // HandleTouch and CanGoBack have no getters, so their tokens return null;
                    // tokens 1 and 2 read the backing values.
                    case 6: // HandleTouch
                    case 7: // CanGoBack
                        break;
                    case 1:
                        returnValue = handleTouch;
                        break;
                    case 2:
                        returnValue = canGoBack;
                        break;
                    case 3:
                        returnValue = previous;
                        break;
                    case 4:
                        returnValue = back;
                        break;
                    case 5:
                        returnValue = Blocker;
                        break;
                    case 8:
                        returnValue = Previous;
                        break;
                    case 9:
                        returnValue = Next;
                        break;
                    case 10:
                        returnValue = Title;
                        break;
                    case 11:
                        returnValue = Message;
                        break;
                    case 12:
                        returnValue = Content;
                        break;
                    case 13:
                        returnValue = Closed;
                        break;
                    case 14:
                        returnValue = Handler;
                        break;
                    default:
                        throw new Ixtarex.Aspects.FastAccessException(token);
                }
            return returnValue;
        }
        #region Fast Member access
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int ccm(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            // The map is built once, on the first call; the method is synchronized so two threads
            // cannot build it at the same time.
            if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(14){
            {new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Debug.DebugImageDisplay", "handleTouch"),1},
            {new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Debug.DebugImageDisplay", "canGoBack"),2},
            {new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Debug.DebugImageDisplay", "previous"),3},
            {new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Debug.DebugImageDisplay", "back"),4},
            {new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Debug.DebugImageDisplay", "Blocker"),5},
            {new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Debug.DebugImageDisplay", "HandleTouch"),6},
            {new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Debug.DebugImageDisplay", "CanGoBack"),7},
            {new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Debug.DebugImageDisplay", "Previous"),8},
            {new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Debug.DebugImageDisplay", "Next"),9},
            {new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Debug.DebugImageDisplay", "Title"),10},
            {new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Debug.DebugImageDisplay", "Message"),11},
            {new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Debug.DebugImageDisplay", "Content"),12},
            {new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Debug.DebugImageDisplay", "Closed"),13},
            {new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Debug.DebugImageDisplay", "Handler"),14},
            };
            // A name found here gets this class's token with the level packed into bits 24 and up,
            // e.g. Next at level 2 gives 9 | (2 << 24) = 33554441; an unknown name is looked up in
            // ContainerBase one level deeper.
            int token; if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = UserInterface.Controls.ContainerBase.GetFastTokenAtLevel(fastTokenKey, level + 1); else token = token | (level << 24);
            return token;
        }
        /// <summary>
        /// Maps member names to tokens 1 to 14 and stays null until the first ccm call.
        /// </summary>
        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
        #endregion
    }
}
