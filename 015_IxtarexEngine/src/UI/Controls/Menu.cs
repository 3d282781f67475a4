using Ixtarex.Engine.UI.Flash.Display;
using System;
using System.Linq;
using Ixtarex.Engine.UI.Controls;

namespace Ixtarex.Engine.UI.Controls
{
    /// <summary>
    /// Menu that can push other menus on top of a stack which can have one or multiple menus.
    /// </summary>
    public class  Menu : ContainerControl, IViewsStackItem<Menu>
    {
  
        // event
        public event MenuStackEventHandler Push;
        public event EventHandler Pop;

        public event EventHandler FocusIn;
        public event EventHandler FocusOut;


        // state
        private bool isInitialized = false;


        // public var
        /// <summary>
        /// True if only one instance of this menu type is allowed in the stack at the same time. A new instance of a menu already existing in the stack will not be push in stack. 
        /// </summary>
        public bool SingleInstance { get; protected set; } = true;

        /// <summary>
        /// True if makes this single instance menu always be actively on top of the menus stack (when added to stage). 
        /// </summary>
        public bool SingleInstanceOnTop { get; protected set; } = true;

        /// <summary>
        /// True if menu will remove itself from stack when removed from stage.
        /// </summary>
        public bool DisposeOnRemove { get; protected set; } = true;

        /// <summary>
        /// Menu stack on which this menu was added.
        /// </summary>
        public MenuStack MenuStack { get; internal set; }

        /// <summary>
        /// If True, but not focused, this menu will keep visible when other non-transparent menu is on top.
        /// By default this value is False, and non-focused menus are not visible until they become focused.
        /// The top menu defines if the ones under it stay visible. 
        /// It's recommended to keep this False and only set to True when required. 
        /// Transparent top menus will keep lower menus visible independent of this value.
        /// </summary>
        public bool IsKeepingBelowVisible { get; set; }

        // constructor

        public Menu() : base()
        {
       
            // Defaults the display name to the concrete subclass name, so each menu type gets its
            // own name.
            Name = this.GetType().Name;
            // Init and listener setup wait until the menu reaches the stage, where Stage is
            // available for the resize subscription.
            AddedToStage += OnAddedToStage_private;
        }


        #region AVM conversion info

        /// <summary>
        /// Scripts pseudo-pool (enter frame, etc...)
        /// </summary>
        protected override void AddScriptToFrames()
        {
            base.AddScriptToFrames();

            // Frame scripts are attached only to labels the timeline actually has; a menu without
            // focus animations simply skips them.
            if (GetFrameIndex("focus_in") > -1)
                AddFrameScript("focus_in", AnimFocusIn);

            if (GetFrameIndex("focus_in_end") > -1)
                AddFrameScript("focus_in_end", AnimFocusInEnd);

            if (GetFrameIndex("focus_out") > -1)
                AddFrameScript("focus_out", AnimFocusOut);

            if (GetFrameIndex("focus_out_end") > -1)
                AddFrameScript("focus_out_end", AnimFocusOutEnd);
        }

        void AnimFocusIn(MovieClip movie)
        {
        }

        /// <summary>
        /// Halts the timeline on the last frame of the focus-in animation, so playback never runs
        /// on into the focus-out frames.
        /// </summary>
        void AnimFocusInEnd(MovieClip movie)
        {
            Stop();
        }

        void AnimFocusOut(MovieClip movie)
        {
        }

        /// <summary>
        /// Halts playback at the end of the focus-out animation, leaving the menu on its final
        /// frame.
        /// </summary>
        void AnimFocusOutEnd(MovieClip movie)
        {
            Stop();
        }

        #endregion



        #region While being managed by a ViewsStack (can be called by MenuStack) - internal

        /// <summary>
        /// Plays the show animation, then raises Push carrying only the first push argument as
        /// Param.
        /// </summary>
        internal void OnMenuStackPush(object param = null)
        {
            PlayAnim("show", false);

            MenuEventArgs args = new MenuEventArgs(MenuEvent.Push, param);
            Push?.Invoke(this, args);
        }

        internal void OnMenuStackPop()
        {
            Pop?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Focusing a menu always makes it visible again, even if HideMenusBelow hid it while it
        /// sat under another menu.
        /// </summary>
        internal void OnFocusIn(bool playAnim = false)
        {
            Visible = true;

            if (playAnim)
                PlayAnim("focus_in", false);
            
            FocusIn?.Invoke(this, EventArgs.Empty);
        }

        internal void OnFocusOut(bool playAnim = false)
        {
            if(playAnim)
                PlayAnim("focus_out", false);

            FocusOut?.Invoke(this, EventArgs.Empty);
        }


        #endregion


        #region Stage events

        void OnAddedToStage_private(object sender, EventArgs e)
        {
            // The added and removed handlers swap each other in, so only one of them is subscribed
            // at a time and repeated stage entries never stack duplicate handlers.
            AddedToStage -= OnAddedToStage_private;
            RemovedFromStage += OnRemovedFromStage_private;

            Stage.StageResized += OnResize;

            // Init runs once per instance; base listeners and OnAddedToStage run on every stage
            // entry.
            if (!isInitialized)
                Init_private();

            AddBaseListeners();

            OnAddedToStage(sender, e);
        }

        void OnRemovedFromStage_private(object sender, EventArgs e)
        {
            RemovedFromStage -= OnRemovedFromStage_private;
            AddedToStage += OnAddedToStage_private;

            // Detaches from Stage before the subclass hook runs, so an off-stage menu never
            // receives resize calls.
            Stage.StageResized -= OnResize;
           
            RemoveBaseListeners();


            OnRemovedFromStage(sender, e);
        }

        #endregion

        #region Setup

        void Init_private()
        {
            // Order matters: children are set up before Init, and the layout is built only after
            // both.
            ChildrenInit();
            Init();

            UpdateLayout();
            isInitialized = true;
        }
        #endregion


        #region Input

        void OnTap(object sender, TouchEventArgs touchEvent)
        {
            // Only taps whose target is a Button reach OnButton; every other tap is ignored.
            if (touchEvent.Target is Button)
            {
                OnButton((Button)touchEvent.Target);
            }
        }

        #endregion


        #region Protected and virtual - protected, virtual - can be overridden  


        protected virtual void OnAddedToStage(object sender, EventArgs e)
        {
        }

        protected virtual void OnRemovedFromStage(object sender, EventArgs e)
        {
         
        }

        protected virtual void Init()
        {
        }

        protected virtual void ChildrenInit()
        {
        }

        protected virtual void AddBaseListeners()
        {
        }

        protected virtual void RemoveBaseListeners()
        {
        }

        protected virtual void OnResize(object sender, EventArgs e)
        {
        }

        protected virtual void OnButton(Button target)
        {
        }

        /// <summary>
        /// Tap handling is attached only while the menu has focus, so menus beneath the top do not
        /// react to taps.
        /// </summary>
        protected virtual void AddFocusedListeners()
        {
            TouchTap += OnTap;
        }

        protected virtual void RemoveFocusedListeners()
        {
            TouchTap -= OnTap;
        }


        #endregion


        #region ViewsStack implementation

        public virtual void OnPush(ViewsStackActionArgs<Menu> actionArgs, params object[] args)
        {

        }

        /// <summary>
        /// Must stay paired with OnFocusOut; overrides that skip the base call leave the tap
        /// handler attached or never attach it.
        /// </summary>
        public virtual void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
        {
            AddFocusedListeners();
        }

        public virtual void OnFocusOut(ViewsStackActionArgs<Menu> actionArgs)
        {
            RemoveFocusedListeners();
        }

        public virtual void OnPop(ViewsStackActionArgs<Menu> actionArgs)
        {

        }

        public virtual void OnAddedToStack(ViewsStackActionArgs<Menu> actionArgs)
        {

        }

        public virtual void OnRemovedFromStack(ViewsStackActionArgs<Menu> actionArgs)
        {

        }

        #endregion
    }


    #region Events

    /// <summary>
    /// Menu stack - dedicate event args
    /// </summary>
    public class MenuEventArgs : EventArgs
    {
        public MenuEvent Type { get; internal set; }
        public object Param { get; internal set; }
        public ViewsStackActionArgs<Menu>.ActionType Action { get; internal set; }

        public MenuEventArgs(MenuEvent type = MenuEvent.None, object param = null)
        {
            Type = type;
            Param = param;
        }
    }

    #endregion
}
