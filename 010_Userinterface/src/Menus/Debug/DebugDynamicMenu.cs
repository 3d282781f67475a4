/*
 * Shows debug labels and an optional on-screen-display panel over the game, driven by events from
 * the DebugComponent singleton. Text labels created by those events are placed at a fixed 2D
 * point, at a projected 3D world point, or on a followed game object, and are stored by name in
 * HudObjectList. Each frame Update moves the visible labels that follow an object and refreshes
 * their text, either from a debug interface or by reading a public property through reflection.
 * Update also builds or removes the OSD panel and its four arrow buttons, depending on whether the
 * component reports an active OSD, and fills the panel with its text. Init subscribes to the
 * component's events, and Destroy unsubscribes them after tearing down the OSD.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components.DebugUtilities;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Controls;
using UserInterface.Widgets;

namespace UserInterface.Menus.Debug
{
    /// <summary>
    /// Menu that hosts the debug labels and the OSD panel as its own children.
    /// </summary>
    class DebugDynamicMenu : MenuBase
    {
        #region Members
        /// <summary>
        /// Keyed by the name carried in the creation event. A second creation with a name already
        /// present is ignored. Entries leave the list only through a Destroy action.
        /// </summary>
        public Dictionary<String, ObjectToDisplay> HudObjectList { get; private set; } = new Dictionary<string, ObjectToDisplay>();
        /// <summary>
        /// Subtracted from the X of every projected screen position, so a label built from a world
        /// point starts 155 local units to the left of it.
        /// </summary>
        private int spacingOffset = 155;
        #endregion
        #region Init
        public DebugDynamicMenu() : base()
        {
            Name = "menu_DebugMenu";
        }

        /// <summary>
        /// GetInstance may return null. In that case no events are wired, and Update can never show
        /// the OSD or refresh reflected values. NeedsAdvance is set so that Advance runs from the
        /// first frame.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            _debugComponent = DebugComponent.GetInstance();
            if (_debugComponent != null)
            {
                _debugComponent.OnDebugMenuObjectCreated += OnDebugMenuObjectCreated;
     
                _debugComponent.OnDebugMenuShow += OnDebugMenuShow;
                _debugComponent.OnDebugMenuObjectAction += OnDebugMenuAction;
            }

            NeedsAdvance = true;
        }

        #region On Screen Display
        /// <summary>
        /// Its null state is what InitOSD, RemoveOSD and Update test to decide whether the panel
        /// exists.
        /// </summary>
        private Ixtarex.Engine.UI.Controls.ContainerControl OnScreenDisplay = null;

        private UserInterface.Widgets.FancyButton bt_nextLine;
        private UserInterface.Widgets.FancyButton bt_previousLine;

        private UserInterface.Widgets.FancyButton bt_nextOSD;
        private UserInterface.Widgets.FancyButton bt_previousOSD;

        private Ixtarex.Engine.UI.Flash.Text.Textfield OnScreenDisplayTxtField = null;



        /// <summary>
        /// Returns at once if the panel already exists, so Update may call it every frame. It needs
        /// a non-null Parent, both for disabling input and for converting the viewport into local
        /// coordinates. It also turns off mouse input on the parent and on the menu, and RemoveOSD
        /// does not turn it back on.
        /// </summary>
        public void InitOSD()
        {
            if (OnScreenDisplay != null) return;

            //blocage en mode OSD
            Parent.MouseEnabled = false;
            OnScreenDisplay = new ContainerControl();
            // The menu itself is stretched to cover the whole stage while the OSD is shown.
            AnchorBounds = new Rectangle(0f, 0f, Stage.Width, Stage.Height);
            MouseEnabled = false;
            OnScreenDisplay.AnchorBounds = new Rectangle(0f, 0f, Stage.Width, Stage.Height);

            OnScreenDisplay.X = 10;
            OnScreenDisplay.Y = 10;

            AddChild(OnScreenDisplay);
            OnScreenDisplay.Name = "OnScreenDisplay";

            OnScreenDisplayTxtField = new Textfield();
            OnScreenDisplayTxtField.TextColor32 = Ixtarex.Engine.Color32.White;
            OnScreenDisplayTxtField.Name = "OnScreenDisplayTxtField";
            OnScreenDisplayTxtField.Align = TextFormatAlign.Left;
            OnScreenDisplayTxtField.VAlign = TextFormatVAlign.Middle;
            OnScreenDisplayTxtField.FontSize = 25;
            OnScreenDisplayTxtField.X = 0;
            OnScreenDisplayTxtField.Y = 0;
            OnScreenDisplayTxtField.Width = Stage.Width;
            OnScreenDisplayTxtField.Height = 0.5f;
            OnScreenDisplayTxtField.Text = "";

            //disable all touches for the osd
            OnScreenDisplayTxtField.MouseEnabled = false;

            OnScreenDisplayTxtField.Multiline = true;
            OnScreenDisplay.AddChild(OnScreenDisplayTxtField);

            // With children and the container both excluded from mouse input, touches pass through
            // the panel. Only the arrow buttons, which are added to the menu rather than to this
            // container, receive taps.
            OnScreenDisplay.MouseChildren = false;
            OnScreenDisplay.MouseEnabled = false;

            OnScreenDisplayTxtField.MouseEnabled = false;

            #region UPdown ARROW

            var holderPrev = new ContainerControl();
            holderPrev.AnchorBounds = new Rectangle(0, 0, 75f, 75f);

            // All four buttons use this same image, and only their RotationZ differs: 90, -90, 0
            // and -180.
            var imgPrev = new BitmapBase(Assets.debug.next, false, 50f, 50f);
            imgPrev.X = (holderPrev.AnchorBounds.Width - imgPrev.Width) / 2;
            imgPrev.Y = (holderPrev.AnchorBounds.Height - imgPrev.Height) / 2;

            holderPrev.AddChild(imgPrev);

            // The same holder is passed for all three visual arguments of FancyButton.
            bt_nextLine = new FancyButton(150, 150, holderPrev, holderPrev, holderPrev, 0, null);
            this.AddChild(bt_nextLine);

            // The X places the button 10 units in from the right edge of the viewport, in the
            // parent's coordinates. The Y puts its bottom at the viewport's vertical middle: with
            // a local viewport from 0 to 1080, Y = 1080 - h - 540 = 540 - h.
            bt_nextLine.X = Parent.GlobalToLocal(Stage.GlobalViewport).Width - bt_nextLine.Width - 10;
            bt_nextLine.Y = Parent.GlobalToLocal(Stage.GlobalViewport).Bottom -
                            bt_nextLine.Height -
                            Parent.GlobalToLocal(Stage.GlobalViewport).Height / 2;
        
            bt_nextLine.Name = "bt_nextLine";
            bt_nextLine.RotationZ = 90;

            var holderPrevDown = new ContainerControl();
            holderPrevDown.AnchorBounds = new Rectangle(0, 0, 75f, 75f);

            var imgPrevDown = new BitmapBase(Assets.debug.next, false, 50f, 50f);
            imgPrevDown.X = (holderPrevDown.AnchorBounds.Width - imgPrevDown.Width) / 2;
            imgPrevDown.Y = (holderPrevDown.AnchorBounds.Height - imgPrevDown.Height) / 2;

            holderPrevDown.AddChild(imgPrevDown);

            bt_previousLine = new FancyButton(150, 150, holderPrevDown, holderPrevDown, holderPrevDown, 0, null);
            this.AddChild(bt_previousLine);

            bt_previousLine.X = Parent.GlobalToLocal(Stage.GlobalViewport).Width - bt_previousLine.Width - 10;

            // Each later button is stacked 10 units below the one before it, which gives a single
            // column down the right edge.
            bt_previousLine.Y = bt_nextLine.Y + 10 + bt_nextLine.Height;
        
            bt_previousLine.Name = "bt_previousLine";
            bt_previousLine.RotationZ = -90;

            #endregion
            #region RightLeft arrow

            holderPrev = new ContainerControl();
            holderPrev.AnchorBounds = new Rectangle(0, 0, 75f, 75f);

            imgPrev = new BitmapBase(Assets.debug.next, false, 50f, 50f);
            imgPrev.X = (holderPrev.AnchorBounds.Width - imgPrev.Width) / 2;
            imgPrev.Y = (holderPrev.AnchorBounds.Height - imgPrev.Height) / 2;

            holderPrev.AddChild(imgPrev);

            bt_nextOSD = new FancyButton(150, 150, holderPrev, holderPrev, holderPrev, 0, null);
            this.AddChild(bt_nextOSD);

            bt_nextOSD.X = Parent.GlobalToLocal(Stage.GlobalViewport).Width - bt_nextOSD.Width - 10;

            bt_nextOSD.Y = bt_previousLine.Y + 10 + bt_previousLine.Height;
        
            bt_nextOSD.Name = "bt_nextOSD";

            holderPrevDown = new ContainerControl();
            holderPrevDown.AnchorBounds = new Rectangle(0, 0, 75f, 75f);

            imgPrevDown = new BitmapBase(Assets.debug.next, false, 50f, 50f);
            imgPrevDown.X = (holderPrevDown.AnchorBounds.Width - imgPrevDown.Width) / 2;
            imgPrevDown.Y = (holderPrevDown.AnchorBounds.Height - imgPrevDown.Height) / 2;

            holderPrevDown.AddChild(imgPrevDown);

            bt_previousOSD = new FancyButton(150, 150, holderPrevDown, holderPrevDown, holderPrevDown, 0, null);
            this.AddChild(bt_previousOSD);

            bt_previousOSD.X = Parent.GlobalToLocal(Stage.GlobalViewport).Width - bt_previousOSD.Width - 10;

            bt_previousOSD.Y = bt_nextOSD.Y + 10 + bt_nextOSD.Height;
        
            bt_previousOSD.Name = "bt_previousOSD";
                bt_previousOSD.RotationZ = -180;
            #endregion

            // Handlers are attached here, once per build. DeactivateOSD in RemoveOSD detaches them
            // before the buttons are disposed.
            ActivateOSD();
            NeedsAdvance = true;
        }
        
        /// <summary>
        /// Each button is null-checked, so calling this before InitOSD has built the buttons, or
        /// after RemoveOSD has cleared them, does nothing.
        /// </summary>
        public void ActivateOSD()
        {
            if (bt_nextLine != null)
            {
                bt_nextLine.TouchTap += OnNextOSDLine;
            }

            if (bt_previousLine != null)
            {
                bt_previousLine.TouchTap += OnPreviousOSDLine;
            }
            if (bt_nextOSD != null)
            {
                bt_nextOSD.TouchTap += OnNextOSD;
            }

            if (bt_previousOSD != null)
            {
                bt_previousOSD.TouchTap += OnPreviousOSD;
            }
        }

        /// <summary>
        /// Mirrors ActivateOSD. It must run before the buttons are disposed so the menu's handlers
        /// are not kept on dead buttons.
        /// </summary>
        public void DeactivateOSD()
        {
            if (bt_nextLine != null)
            {
                bt_nextLine.TouchTap -= OnNextOSDLine;
            }

            if (bt_previousLine != null)
            {
                bt_previousLine.TouchTap -= OnPreviousOSDLine;
            }
            if (bt_nextOSD != null)
            {
                bt_nextOSD.TouchTap -= OnNextOSD;
            }

            if (bt_previousOSD != null)
            {
                bt_previousOSD.TouchTap -= OnPreviousOSD;
            }
        }

        /// <summary>
        /// Order matters. Handlers are detached first, then the text field, the four buttons and
        /// finally the container are removed and disposed. Every field is set back to null, so a
        /// later Update that sees an active OSD can rebuild it through InitOSD.
        /// </summary>
        public void RemoveOSD()
        {
            if (OnScreenDisplay != null)
            {
                DeactivateOSD();

                OnScreenDisplay.RemoveChild(OnScreenDisplayTxtField);
                if (OnScreenDisplayTxtField != null)
                {
                    OnScreenDisplayTxtField.Dispose();
                    OnScreenDisplayTxtField = null;
                }

                // The buttons were added to the menu itself, not to OnScreenDisplay, so they are
                // removed from the menu.
                base.RemoveChild(bt_nextLine);
                if (bt_nextLine != null)
                {
                    bt_nextLine.Dispose();
                    bt_nextLine = null;
                }
            
                base.RemoveChild(bt_previousLine);
                if (bt_previousLine != null)
                {
                    bt_previousLine.Dispose();
                    bt_previousLine = null;
                }
            
            
                base.RemoveChild(bt_nextOSD);
                if (bt_nextOSD != null)
                {
                    bt_nextOSD.Dispose();
                    bt_nextOSD = null;
                }
            
                base.RemoveChild(bt_previousOSD);
                if (bt_previousOSD != null)
                {
                    bt_previousOSD.Dispose();
                    bt_previousOSD = null;
                }
            
                base.RemoveChild(OnScreenDisplay);

                if (OnScreenDisplay != null)
                {
                    OnScreenDisplay.Dispose();
                    OnScreenDisplay = null;
                }
            }
        }

        protected void OnPreviousOSD(object sender, TouchEventArgs touchEvent)
        {
            
        }
        protected void OnNextOSD(object sender, TouchEventArgs touchEvent)
        {
            
        }

        /// <summary>
        /// Scrolls the text down by a tenth of its height, with Y clamped to at most 0 so the top
        /// line never moves below the panel's origin. With TextHeight 400 the step is 40: Y -20
        /// becomes 20, which is clamped to 0.
        /// </summary>
        protected void OnPreviousOSDLine(object sender, TouchEventArgs touchEvent)
        {
           
            float increment = OnScreenDisplayTxtField.TextHeight * 0.1f;
            OnScreenDisplayTxtField.Y += increment;

            OnScreenDisplayTxtField.Y = OnScreenDisplayTxtField.Y > 0 ? 0 : OnScreenDisplayTxtField.Y;
        }
        /// <summary>
        /// Scrolls the text up by a tenth of its height, with Y clamped to no less than
        /// -TextHeight. With TextHeight 400, Y -380 becomes -420, which is clamped to -400.
        /// </summary>
        protected void OnNextOSDLine(object sender, TouchEventArgs touchEvent)
        {
           
            float increment = OnScreenDisplayTxtField.TextHeight * 0.1f;
            OnScreenDisplayTxtField.Y -= increment;

            OnScreenDisplayTxtField.Y = OnScreenDisplayTxtField.Y < -OnScreenDisplayTxtField.TextHeight ? -OnScreenDisplayTxtField.TextHeight : OnScreenDisplayTxtField.Y;
        }

        #endregion
        #region Event Handler
        /// <summary>
        /// Shows or hides the whole menu, labels and OSD included, following the flag in the event.
        /// </summary>
        protected void OnDebugMenuShow(object sender, DgMEventShowArgs dgMObjectEvent)
        {
            if (dgMObjectEvent.Show)
            {   
                this.Show();
            }
            else
            {     
                this.Hide();
            }
        }
        
        
        /// <summary>
        /// Only actions aimed at text fields are handled, and of those only Destroy. Any other
        /// action type falls through the switch without effect.
        /// </summary>
        protected void OnDebugMenuAction(object sender, DgMObjectEventArgs dgMObjectEvent)
        {
            if (dgMObjectEvent.TypeElement != DebugComponent.TypeElement.Textfield)
            {
                return;
            }

            switch (dgMObjectEvent.TypeAction)
            {
                case DebugComponent.TypeAction.Destroy:
                {
                    // Destroy removes the entry from HudObjectList before disposing its display
                    // object, so Update never reaches a disposed label. An unknown name is
                    // ignored.
                    if (HudObjectList.ContainsKey(dgMObjectEvent.Name))
                    {
                        var hudObject = HudObjectList[dgMObjectEvent.Name];
                        HudObjectList.Remove(dgMObjectEvent.Name);
                        base.RemoveChild(hudObject.DplObject);
                        hudObject.DplObject.Dispose();
                    }
                    break;
                }
         
            }
        }
        /// <summary>
        /// Does nothing while the menu is not on a stage or when the element is not a text field.
        /// Placement is chosen in order: a non-zero Position2D is used as is. Otherwise a non-zero
        /// Position3D or a followed object is projected through the main camera. If Position2D and
        /// Position3D are both zero and nothing is followed, no label is created.
        /// </summary>
        protected void OnDebugMenuObjectCreated(object sender, DgMObjectCreatedEventArgs dgMObjectEvent)
        {
            if (Stage == null)
            {
                return; 
            }
            
            if (dgMObjectEvent.TypeElement != DebugComponent.TypeElement.Textfield)
            {
                return; 
            }
            // A Position2D of exactly zero counts as unset, so a label cannot be placed at the
            // local origin through the 2D path.
            if (dgMObjectEvent.Position2D != Vector2.Zero)
            {
                if (!HudObjectList.ContainsKey(dgMObjectEvent.Name))
                {
                    var textField = CreateTextField(dgMObjectEvent.Name, dgMObjectEvent.Text, dgMObjectEvent.Position2D);
                    HudObjectList.Add(dgMObjectEvent.Name, new ObjectToDisplay(dgMObjectEvent.TypeElement, textField, dgMObjectEvent.Position2D, null, dgMObjectEvent.ValueToUpdate, dgMObjectEvent.DebugHudText));
                }
            }
            else if (dgMObjectEvent.Position3D != Vector3.Zero || dgMObjectEvent.GameObjectToFollow != null)
            {
                var rt = new Vector2(RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height);
                
                Vector2 pos = Vector2.Zero;
                if (dgMObjectEvent.GameObjectToFollow == null)
                {
                    // The world point goes to screen space and is then converted into the parent's
                    // local space. This is the same conversion that Update repeats each frame for
                    // followed objects.
                    pos = Stage.World.MainCamera.WorldToScreen(dgMObjectEvent.Position3D, Stage.GlobalViewportSize);
                    pos = Parent.GlobalToLocal(new Vector2(pos.X, pos.Y));
                    pos.X -= spacingOffset;
                }
                else // we follow this object
                {
                    pos = Stage.World.MainCamera.WorldToScreen(dgMObjectEvent.GameObjectToFollow.WorldPosition, Stage.GlobalViewportSize);
                    pos = Parent.GlobalToLocal(new Vector2(pos.X, pos.Y));
                    pos.X -= spacingOffset;
                    // When an object is followed, Position3D is not a world point but a 2D offset
                    // in local units, added after projection. Its Z is not used.
                    pos.X += dgMObjectEvent.Position3D.X;
                    pos.Y += dgMObjectEvent.Position3D.Y;
                }
                
                if (!HudObjectList.ContainsKey(dgMObjectEvent.Name))
                {
                   var textField = CreateTextField(dgMObjectEvent.Name, dgMObjectEvent.Text, pos);
                    // Position3D and the followed object are stored with the label. Only labels
                    // that follow an object are moved again in Update; a label placed at a fixed
                    // world point keeps its first projected position.
                    HudObjectList.Add(dgMObjectEvent.Name, new ObjectToDisplay(dgMObjectEvent.TypeElement, textField,  dgMObjectEvent.Position3D, dgMObjectEvent.GameObjectToFollow, dgMObjectEvent.ValueToUpdate, dgMObjectEvent.DebugHudText));
                }
            }           
        }

     
        /// <summary>
        /// The OSD is removed before the events are unsubscribed. The component's ValuesToUpdate is
        /// also cleared here, so reflected values registered for this menu are dropped along with
        /// it.
        /// </summary>
        protected override void Destroy()
        {
            RemoveOSD();

            if (_debugComponent != null)
            {
                _debugComponent.OnDebugMenuObjectCreated -= OnDebugMenuObjectCreated;

                _debugComponent.OnDebugMenuShow -= OnDebugMenuShow;
                _debugComponent.OnDebugMenuObjectAction -= OnDebugMenuAction;

                _debugComponent.ValuesToUpdate.Clear();
            }
            base.Destroy();
        }

        /// <summary>
        /// The width starts at 700 so the text can be measured, then becomes TextWidth plus 500.
        /// For example, a text 180 wide gives a field 680 wide. The label is added to the menu, not
        /// to the OSD container.
        /// </summary>
        private Textfield CreateTextField(string name, string text, Vector2 pos)
        {
            var textField = new Textfield();
            textField.MouseEnabled = false;
            textField.Name = name;
            textField.X = pos.X;
            textField.Y = pos.Y;
            textField.Width = 700;
            textField.Height = 10;
            textField.TextFormat = DebugMenu.GetTextFormat();
            textField.TextColor32 = Ixtarex.Engine.Color32.LightSilver;
            textField.Text = text;
            
            textField.Width = textField.TextWidth + 500f;
            textField.Align = TextFormatAlign.Left;

            AddChild(textField);

            return textField;
        }
        
        #endregion
        
        /// <summary>
        /// Reacts only when the sender's runtime type is exactly Stage; the type comparison rejects
        /// subclasses.
        /// </summary>
        protected virtual void StageTouchBeginHandler(object sender, TouchEventArgs touchEvent)
        {
            if (sender.GetType() != typeof(Ixtarex.Engine.UI.Flash.Display.Stage)) return;

            Root.UITouchManager.CallOnTouchBegin(new Vector2());
            _lastPos = touchEvent.LocalPos;
        }

        /// <summary>
        /// Only resets _isPanning, and under the same exact-Stage check as the begin handler.
        /// </summary>
        protected virtual void StageTouchEndHandler(object sender, TouchEventArgs touchEvent)
        {
            if (sender.GetType() != typeof(Ixtarex.Engine.UI.Flash.Display.Stage)) return;

            if (_isPanning)
            {
                _isPanning = false;
            }
        }
        private Vector2 _lastPos;
        private bool _isPanning;
        private DebugComponent _debugComponent;
        protected virtual void StageTouchMoveHandler(object sender, TouchEventArgs touchEvent)
        {
            _lastPos = touchEvent.LocalPos;
        }
        #endregion
        
        #region UI update

        /// <summary>
        /// Kept only to send the old update path into Update.
        /// </summary>
        [Obsolete]
        protected override void UpdateNeedsAdvance()
        {
            Update();
        }
        /// <summary>
        /// NeedsAdvance is set again on every frame, so the menu keeps receiving Advance calls and
        /// Update runs each frame.
        /// </summary>
        public override void Advance(ref TimeSpan dt)
        {
            NeedsAdvance = true;
            Update();
        }

        /// <summary>
        /// Labels are processed only when the stage, its world and the main camera all exist. The
        /// OSD part below runs whether or not they do.
        /// </summary>
        protected void Update()
        {
            if ((Stage != null) && (Stage.World != null) && Stage.World.MainCamera != null)
            {
                // Only visible labels that follow an object or carry a value to update are
                // touched, and static labels keep their text. The filtered entries are copied into
                // a list before the loop runs.
                foreach (var objTodisplay in HudObjectList.Where(obj => obj.Value.DplObject.Visible && (obj.Value.GameObjectToFollow != null || obj.Value.ValueToUpdate != null)).ToList())
                {
                    if (objTodisplay.Value.GameObjectToFollow != null)
                    {
                        var rt = new Vector2(RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height);
                        var pos = Stage.World.MainCamera.WorldToScreen(objTodisplay.Value.GameObjectToFollow.WorldPosition, Stage.GlobalViewportSize);
                        pos = Parent.GlobalToLocal(new Vector2(pos.X, pos.Y));
                        pos.X -= spacingOffset;
                        
                        // For example, a projected local point (800, 300) with a stored offset
                        // (20, -40) gives 800 - 155 + 20 = 665 and 300 - 40 = 260.
                        objTodisplay.Value.DplObject.X = pos.X + objTodisplay.Value.Pos3D.X;
                        objTodisplay.Value.DplObject.Y = pos.Y + objTodisplay.Value.Pos3D.Y;
                    }

                    // A debug interface takes priority: when one is present, its DEBUG_Text is
                    // shown and the reflected property is never read.
                    if (objTodisplay.Value.DbgInterface != null &&
                        objTodisplay.Value.TypeElement == DebugComponent.TypeElement.Textfield)
                    {
                        var dplObj = (Textfield) objTodisplay.Value.DplObject;
                        dplObj.Text = objTodisplay.Value.DbgInterface.DEBUG_Text;
                    }
                    else if (objTodisplay.Value.ValueToUpdate != null && _debugComponent != null && objTodisplay.Value.ValueToUpdate.Owner != null)
                    {
                        DebugComponent.ValueToUpdate value = null;
                        _debugComponent.ValuesToUpdate.TryGetValue(objTodisplay.Key, out value);

                        if (objTodisplay.Value.TypeElement.Equals(DebugComponent.TypeElement.Textfield))
                        {
                            Textfield dplObj = (Textfield)objTodisplay.Value.DplObject;

                            // Looks up a public instance property on the owner's runtime type by
                            // the stored name. If the property is missing or not readable, the
                            // previous text stays. A null value is shown as an empty string.
                            System.Reflection.PropertyInfo prop = objTodisplay.Value.ValueToUpdate.Owner.GetType()
                                .GetProperty(objTodisplay.Value.ValueToUpdate.Property, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                            if (prop != null && prop.CanRead)
                            {
                                dplObj.Text =prop.GetValue(objTodisplay.Value.ValueToUpdate.Owner, null)?.ToString()??"";
                             
                            }
                        }

                    }

                }
            }

            // Counts as inactive when there is no debug component.
            var showOSD = _debugComponent?.HasActiveOnScreenDisplay() ?? false;
         
            // Builds the panel when the OSD turns active and removes it when it turns inactive, so
            // it exists only while the component reports an active OSD.
            if ((OnScreenDisplay == null) && showOSD)
            {
                InitOSD();
            }
            else if ((OnScreenDisplay != null) && !showOSD)
            {
                RemoveOSD();
            }
            
            if ((OnScreenDisplay != null) && (OnScreenDisplayTxtField != null) && showOSD)
            {
                // The panel always starts with an "OSD:" header line, and the component's entries
                // follow, separated by newlines.
                var txtOSD = "OSD:\n";
                txtOSD += _debugComponent.GetOnScreenDisplayText("\n");
                OnScreenDisplayTxtField.Text = txtOSD;
            }
            else if (OnScreenDisplayTxtField != null)
            {
                OnScreenDisplayTxtField.Text = "";
            }
            
        }
        /// <summary>
        /// A layout pass runs the same Update, so labels and the OSD are refreshed on layout as
        /// well as on each frame.
        /// </summary>
        public override void UpdateLayout()
        {
            Update();
        }
        
        #endregion
    }
}
