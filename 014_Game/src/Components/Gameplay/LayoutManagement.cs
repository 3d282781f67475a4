/*
 * Turns touch and cursor input into a small state machine for the level layout: tapping an object
 * to interact with it, holding on a movable building to pick it up and drag it, placing purchase
 * previews, and painting or erasing ground. Each frame, OnUpdate detects the frame a press begins,
 * raycasts for a selectable object and starts a hold timer. It then asks every registered
 * LayoutMode whether its conditions hold, enters a mode when the shared editorState differs, and
 * runs UpdateMode only for the mode that state names. The modes read and write the outer
 * component's fields, above all SelectedObject, EditActive, Preview and forceNothing; forceNothing
 * ends an interaction by routing the next update into the Nothing mode, which confirms the
 * position and cleans up. Results leave through events, mainly OnExitEditMode carrying a
 * MoveResult.
 */
namespace Game.Components.Gameplay
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using EngineOnline.Engine;
    using Ixtarex.Engine;
    using Ixtarex.Engine.Input;
    using Game.Components.Gameplay.Buildings.Generic;
    using Game.Components.Gameplay.Buildings.Utils;
    using Game.Components.Gameplay.Utils;
    using Game.Components.Graphics;
    using Game.Components.Graphics._2D;
    using Game.Components.Graphics.VFX;
    using Game.Components.PlayerProfile;
    using Game.Data.Misc;
    using Game.Extensions;
    using static Game.Inputs.FlashDevice;
    using Game.Online;
    using Game.Utils.Extensions;
    using Ixtarex.VSS;

    [KeepInHeadlessMode(false)]
    [Component("Level/")]
    public class LayoutManagement : GameInputComponent
    {
        [Browsable(false)]
        private readonly GameInputPreset buildingpreset = new GameInputPreset("Building");

        [Browsable(false)]
        protected SceneTimer touchTimer;

        [Browsable(false)]
        protected bool editModeTimerCalled = false;

        [Browsable(false)]
        protected bool prevTouchValue = false;

        [Browsable(false)]
        protected bool forceNothing = false;

        /// <summary>
        /// Key of the mode currently running; each mode's OnEnter writes its own key here, and
        /// OnUpdate calls UpdateMode only on the mode whose key matches.
        /// </summary>
        [Browsable(false)] protected EditorState editorState = EditorState.NOTHING;

        [Browsable(false)]
        protected Dictionary<EditorState, LayoutMode> modes = new Dictionary<EditorState, LayoutMode>();
        [Browsable(false)]
        protected Game.Components.Gameplay.Buildings.Productions.Generic.ProductionComponent claimingBuilding;

        protected EditModeActive editMode;
        protected Nothing nothingMode;
        protected BuildingMenu menuMode;
        protected AnimationToEdit animationMode;

        /// <summary>
        /// Cursor position at the start of the current press; Nothing and AnimationToEdit measure
        /// from it to tell a drag from a hold.
        /// </summary>
        private Vector2 touchStartPos;
        /// <summary>
        /// Reference point for the drag test in EditModeActive. OnUpdate resets it to
        /// (-DragDetectPixel, -DragDetectPixel) on each new press, and EditModeActive overwrites it
        /// with the touch position when it handles a new press itself.
        /// </summary>
        private Vector2 touchOriginPos;

        /// <summary>
        /// Touch follows the first touch and Touch2 the second touch or the C key; dragging and
        /// painting act only while Touch is held and Touch2 is not, so a second finger or C pauses
        /// them.
        /// </summary>
        public readonly InputAction Touch;
        public readonly InputAction Touch2;

        /// <summary>
        /// Absolute screen coordinates of the first touch; the checks CurX.Value &gt; 0 and
        /// CurY.Value &gt; 0 in the mode conditions reject a zero or negative coordinate.
        /// </summary>
        public readonly InputAction CurX;
        public readonly InputAction CurY;

        public readonly InputAction DeltaX;
        public readonly InputAction DeltaY;

        [Browsable(true)]
        public float TimeToEdit { get; set; } = 0.5f;

        /// <summary>
        /// Hold time at which AnimationToEdit starts; if it is not below TimeToEdit, the value
        /// passed to OnEditModeTimer is zero or negative.
        /// </summary>
        public float TimeToShowEdit { get; set; } = 0.1f;

        /// <summary>
        /// -1 means no ground layer is being removed; any other value keeps PaintingMode's
        /// conditions true and stops both Nothing and SelectBuilding from acting.
        /// </summary>
        [Browsable(false)] public int RemoveLayerId { get; set; } = -1;

        [Browsable(false)]
        public EditorState EditorCurrentState
        {
            get { return editorState; }
        }

        /// <summary>
        /// Movement threshold in pixels, compared squared. With 35 the limit is 1225: a move of
        /// (30, 20) gives 900 + 400 = 1300 and counts as a drag, while (20, 20) gives 800 and does
        /// not.
        /// </summary>
        public int DragDetectPixel { get; set; } = 35;

        /// <summary>
        /// Set true while the edit, animation or painting modes handle the pointer, and false in
        /// Nothing, after an empty-space tap, or when edit mode is not dragging.
        /// </summary>
        public bool IsUsingMouse = false;

        protected PaintingMode PaintingTool
        {
            // The cast relies on the constructor having registered a PaintingMode under
            // PAINTING_MODE.
            get => modes[EditorState.PAINTING_MODE] as PaintingMode;
        }

        [Browsable(false)]
        public Ground SelectedPaint
        {
            get => PaintingTool.Ground;
            set => PaintingTool.Ground = value;
        }

        [Browsable(false)] public bool IsAddingTrackPiece { get; set; } = false;

        /// <summary>
        /// True when the client component reports a visited player; while true, OnUpdate drops any
        /// selection whose building data does not allow a menu while visiting.
        /// </summary>
        protected bool IsVisiting => (World.GetClient() as GameClientComponent)?.VisitedPlayer ?? false;
        
        /// <summary>
        /// Represents the selected object.
        /// </summary>
        [Browsable(false)]
        public GameObject SelectedObject { get; set; }

        /// <summary>
        /// Represents the fake widget preview gameObject.
        /// </summary>
        public GameObject PreviewObject { get; private set; }

        /// <summary>
        /// Represents the selected object up to a certain depth.
        /// </summary>
        [Browsable(false)]
        public GameObject SecondarySelection { get; set; }

        /// <summary>
        /// Indicates if edit mode is active or not.
        /// </summary>
        [Browsable(false)]
        public bool EditActive { get; set; }

        /// <summary>
        /// Indicates if placing the selected mode is a Preview.
        /// </summary>
        [Browsable(false)]
        public bool Preview { get; private set; }

        public delegate void OnInteractableSelectedHandler(InteractableComponent b);

        public delegate void OnEditingObjectChangedHandler(GameObject obj);
        public delegate void OnEditModeTimerHandler(float timeToEdit);

        public delegate void OnEnterEditModeHandler(bool success);

        public delegate void OnExitEditModeHandler(MoveResult result, global::Game.Data.Building buildingData);


        /// <summary>
        /// Outcome passed to OnExitEditMode. Plain moves end in SUCCESS, FAILED_INVALID_POSITION or
        /// FAILED_CANCELLED. Previews end in PURCHASE_SUCCESS or one of the purchase failures that
        /// BuildingPurchaseResult chooses. Painting always reports SUCCESS.
        /// </summary>
        public enum MoveResult
        {
            FAILED_INVALID_POSITION,
            FAILED_INVALID_POSITION_PURCHASE,
            FAILED_MISSING_RESOURCE,
            FAILED_CANCELLED,
            PURCHASE_SUCCESS,
            SUCCESS
        }

        public enum EditorState
        {
            EDIT_MODE_ACTIVE,
            NOTHING,
            MENU_MODE_ACTIVE,
            ANIMATION_TO_EDIT_MODE,
            PAINTING_MODE,
        }

        /// <summary>
        /// Called when an object we can interact with is selected
        /// </summary>
        public event OnInteractableSelectedHandler OnInteractableSelected;
        /// <summary>
        /// Called when the edit mode object has been changed.
        /// </summary>
        public event OnEditingObjectChangedHandler OnEditingObjectChanged;
        /// <summary>
        /// Called with the edit mode timer.
        /// </summary>
        public event OnEditModeTimerHandler OnEditModeTimer;
        /// <summary>
        /// Called when the game gets into the edit mode passes true or false if he could or could not enter this mode.
        /// </summary>
        public event OnEnterEditModeHandler OnEnterEditMode;
        /// <summary>
        /// Called when the edit mode is cancelled by the player
        /// </summary>
        public event OnExitEditModeHandler OnExitEditMode;

        /// <summary>
        /// Contract for each mode. CheckConditions is polled every frame. OnEnter runs when the
        /// conditions hold and the mode is not current. UpdateMode runs while the mode is current.
        /// OnExit runs only when the conditions stop holding after an entry, not when another mode
        /// takes over editorState. Entered records whether that OnExit is still owed.
        /// </summary>
        protected abstract class LayoutMode
        {
            protected readonly LayoutManagement layoutRef;

            public abstract bool CheckConditions();
            public abstract void OnEnter();
            public abstract void UpdateMode();
            internal bool Entered{ get; set; }
            public LayoutMode(LayoutManagement l)
            {
                layoutRef = l;
            }

            public virtual void OnExit(){}
        }

        protected class PaintingMode : LayoutMode
        {
            /// <summary>
            /// Resolved lazily on first use and then cached, so the layout lookup happens once per
            /// mode instance.
            /// </summary>
            private Map.LayoutComponent _layoutCmp;
            private Map.LayoutComponent _LayoutCmp => _layoutCmp ?? (_layoutCmp = layoutRef.World.GetLayout());
            /// <summary>
            /// Passed by ref to PaintHistory for non-paving layers; it is disposed and set to null
            /// when the ground becomes null or the mode exits.
            /// </summary>
            private Map.GroundComponent.History _history;
            private Ground _ground;

            public Ground Ground
            {
                get => _ground;
                set => _SetGround(value);
            }
            public PaintingMode(LayoutManagement l) : base(l)
            {
            }

            private void _FlushHistory()
            {
                _history?.Dispose();
                _history = null;
            }
            /// <summary>
            /// A null ground ends the painting session by disposing the history; a new non-null
            /// ground is pushed into an existing history instead of replacing it.
            /// </summary>
            private void _SetGround(Ground ground)
            {
                _ground = ground;
                if (ground == null)
                {
                    _FlushHistory();
                    return;
                }
                _history?.SetGround(ground);
            }

            private void OnStartPainting()
            {
                layoutRef.World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("GroundPaintingMenu||T|3");
            }

            /// <summary>
            /// Eligible while a removal layer id or a ground is chosen, so when ConfirmPainting or
            /// CancelPainting clears both, OnUpdate calls OnExit on the next frame.
            /// </summary>
            public override bool CheckConditions() => layoutRef.RemoveLayerId != -1 || Ground != null;

            public override void OnEnter()
            {
                layoutRef.editorState = EditorState.PAINTING_MODE;
                // Tells the layout that painting begins, passing whether the editor is running,
                // then hands the selected ground to the track painting start.
                _LayoutCmp?.StartPainting(MainLoop.IsEditor);
                _LayoutCmp?.TRACK_StartPainting(layoutRef.SelectedPaint);
                layoutRef.IsUsingMouse = true;
            }

            public override void OnExit()
            {
                _FlushHistory();
                base.OnExit();
            }

            public override void UpdateMode()
            {
                // Acts only with exactly one touch held; a second touch or the C key skips
                // painting for that frame.
                if (!(layoutRef.Touch.IsPressed && !layoutRef.Touch2.IsPressed) || !CheckConditions()) return;
                
                var pos = new Vector2((float)layoutRef.CurX.Value, (float)layoutRef.CurY.Value);
                var ground = this._LayoutCmp?.World.GetGround();
                var isoPos = pos.ToIsometricPos();
                if (layoutRef.SelectedPaint != null)
                {
                    // prevTouchValue differs only on the first frame of a press, so the start
                    // sound plays once per stroke.
                    if (layoutRef.prevTouchValue != layoutRef.Touch.IsPressed)
                    {
                        OnStartPainting();
                    }
                    // Paving is painted straight onto the layer; other layers go through the
                    // history object, which PaintHistory receives by ref.
                    if (layoutRef.SelectedPaint.Layer == Ground.GroundLayer.PAVING)
                    {
                        ground?.PaintLayer(isoPos, _ground);
                    }
                    else
                    {
                        ground?.PaintHistory(ref _history, isoPos, _ground);
                    }
                }
                else
                {
                    // With no ground selected the touch erases instead; the result is null when
                    // there is no ground, and the erase sound plays only for true.
                    var eraseResult = ground?.EraseLayer1(isoPos);
                    if (eraseResult != null && (bool)eraseResult)
                    {
                        layoutRef.World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("GroundPaintingMenu|OnErase|T|3");
                    }
                }
                // Each painting frame lets the camera test the touch position for auto-panning.
                var cam = layoutRef.World.MainCamera.GameObject.GetComponent<IsoCameraBehavior>();
                cam?.TestAutoPanning(pos.ToIsometricPos());
            }
        }
        
        protected class EditModeActive : LayoutMode
        {
            /// <summary>
            /// Latest single-touch screen position; it is the target passed to Moveable.MoveTo.
            /// </summary>
            private Vector2 _lastPos;
            /// <summary>
            /// True while the current press is on the selected object, so a drag moves it.
            /// </summary>
            private bool _draggingBuilding;

            /// <summary>
            /// True after a press lands on nothing; releasing without dragging then moves the
            /// object to that tap position.
            /// </summary>
            private bool _tappedInEmptySpace;
            
            public EditModeActive(LayoutManagement l) : base(l)
            {
            }

            public override bool CheckConditions()
            {
                // Fresh entry needs a held press on a movable selection, no interaction lock, a
                // running timer past TimeToEdit and a positive cursor position.
                bool lookingForwardToEnter = layoutRef.Touch.IsPressed && !InteractableComponent.InteractionLocked 
                                                                      && layoutRef.SelectedObject != null && layoutRef.SelectedObject.GetComponent<Moveable>() != null 
                                                                      && layoutRef.SelectedObject.GetComponent<Moveable>().CanBeMoved
                                                                      && layoutRef.touchTimer.Started 
                                                                      && (layoutRef.touchTimer.CurrentTime.Seconds >= layoutRef.TimeToEdit 
                                                                      && layoutRef.CurX.Value > 0 && layoutRef.CurY.Value > 0);
                // The second clause keeps the mode eligible while EditActive and a selection
                // remain, which also covers previews set up by StartMovePreview; forceNothing
                // overrides both clauses.
                return (lookingForwardToEnter || (layoutRef.EditActive && layoutRef.SelectedObject != null)) && !layoutRef.forceNothing;
            }

            public override void OnEnter()
            {
                _draggingBuilding = true;
                _tappedInEmptySpace = false;
                _lastPos = new Vector2((float)layoutRef.CurX.Value, (float)layoutRef.CurY.Value);
            
                layoutRef.IsUsingMouse = true;
                layoutRef.editorState = EditorState.EDIT_MODE_ACTIVE;
                layoutRef.OnEnterEditMode?.Invoke(true);
                layoutRef.EditActive = true;
                // The offset between the object's screen position and the touch is stored as
                // snapError. For example, an object drawn at (400, 300) and touched at (380, 320)
                // gives (20, -20).
                var screenSize = new Vector2(RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height);
                Vector2 mouseCurScreenPos = layoutRef.World.MainCamera.WorldToScreen(layoutRef.SelectedObject.WorldPosition, screenSize);
                layoutRef.SelectedObject.GetVisualStateOwner()?.SetVisualFilter(VisualStateOwnerComponent.VisualFilter.EditMode);
                var moveable = layoutRef.SelectedObject.GetComponent<Moveable>();
                moveable.GridHighlight(true);
                var building = layoutRef.SelectedObject.GetComponent<BuildingComponent>();
                if (building is {IsPreview: true})
                {
                    // A preview gets a zero offset instead of the touch-to-object distance.
                    moveable.snapError = Vector2.Zero;
                    
                    layoutRef.OnEditingObjectChanged?.Invoke(layoutRef.SelectedObject);
                    // UpdateMode runs right after OnEnter in the same frame; marking the touch as
                    // already held makes it skip the new-press branch, so the press that began the
                    // preview is not treated as a fresh tap.
                    layoutRef.prevTouchValue = true;
                }
                else
                {
                    moveable.snapError = mouseCurScreenPos - _lastPos;
                }
                layoutRef.SelectedObject.ChangeCameraLayer(RootSpriteController.CameraDistanceLayers.Selected);
            }
        
            public override void UpdateMode()
            {
                if (layoutRef == null || layoutRef.SelectedObject == null) return;

                if (layoutRef.Touch.IsPressed && !layoutRef.Touch2.IsPressed)
                {
                    _lastPos = new Vector2((float)layoutRef.CurX.Value, (float)layoutRef.CurY.Value);
                    // New press only: decides whether this touch picks up an object or taps empty
                    // space.
                    if (layoutRef.prevTouchValue != layoutRef.Touch.IsPressed)
                    {
                        GameObject touchedGO = null;
                        // While previewing, only the preview itself counts as a hit; otherwise any
                        // interactive, movable object can be picked.
                        if (layoutRef.Preview)
                        {
                            touchedGO = RaycastHitObject(new Vector2((float) layoutRef.CurX.Value, (float) layoutRef.CurY.Value),
                                layoutRef.SelectedObject);
                        }
                        else
                        {
                            touchedGO = RaycastHitAny(new Vector2((float) layoutRef.CurX.Value, (float) layoutRef.CurY.Value), true);
                        }
                        // A miss stops dragging and records a tap; the offset is cleared so the
                        // tap point itself becomes the move target.
                        if (touchedGO == null)
                        {
                            _draggingBuilding = false;
                            _tappedInEmptySpace = true;
                            layoutRef.touchOriginPos = _lastPos;
                            layoutRef.IsUsingMouse = false;
                            layoutRef.SelectedObject.GetComponent<Moveable>().snapError = Vector2.Zero;
                        }
                        else
                        {
                            _draggingBuilding = true;
                            _tappedInEmptySpace = false;
                            layoutRef.touchOriginPos = _lastPos;
                            // Touching a different object confirms the current one where it
                            // stands, spawning placement VFX if it moved, before switching
                            // selection and moving the highlight.
                            if (touchedGO != layoutRef.SelectedObject)
                            {
                                ConfirmBuildingPosition(layoutRef.SelectedObject, layoutRef.World, true);
                                layoutRef.SelectedObject.ChangeCameraLayer(RootSpriteController.CameraDistanceLayers.Default);
                                layoutRef.SelectedObject.GetComponent<Moveable>().GridHighlight(false);
                                layoutRef.SelectedObject = touchedGO;
                                layoutRef.SelectedObject.GetComponent<Moveable>().GridHighlight(true);
                                layoutRef.OnEditingObjectChanged?.Invoke(layoutRef.SelectedObject);
                            }
                            var screenSize = new Vector2(RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height);
                            Vector2 mouseCurScreenPos = layoutRef.World.MainCamera.WorldToScreen(layoutRef.SelectedObject.WorldPosition, screenSize);
                            layoutRef.SelectedObject.GetComponent<Moveable>().snapError = mouseCurScreenPos - _lastPos;
                            layoutRef.IsUsingMouse = true;
                        }
                    }
                    
                }
                // Compared squared with DragDetectPixel². After entry by holding, touchOriginPos
                // still holds the (-35, -35) sentinel, so any positive cursor, e.g. (1, 1), gives
                // 36² + 36² = 2592 > 1225, and the object follows the finger without extra travel.
                bool dragDistance = (layoutRef.touchOriginPos - _lastPos).LengthSq > (layoutRef.DragDetectPixel) * (layoutRef.DragDetectPixel);
                // Releasing after dragging away from an empty-space tap cancels the tap, so
                // nothing moves.
                if (_tappedInEmptySpace && !layoutRef.Touch.IsPressed && dragDistance)
                {
                    _tappedInEmptySpace = false;
                }
                // A move happens when an empty-space tap is released, or when a single touch that
                // grabbed the object has travelled past the threshold.
                if ((_tappedInEmptySpace && !layoutRef.Touch.IsPressed) || ((_draggingBuilding && layoutRef.Touch.IsPressed && !layoutRef.Touch2.IsPressed) && dragDistance))
                {
                    var moveable = layoutRef.SelectedObject.GetComponent<Moveable>();
                    var cam = layoutRef.World.MainCamera.GameObject.GetComponent<IsoCameraBehavior>();
                    
                    if (moveable != null)
                    {
                        moveable.MoveTo(_lastPos.X, _lastPos.Y);
                        layoutRef.OnEditingObjectChanged?.Invoke(layoutRef.SelectedObject); // notify about change in building position
                        if(PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.WEB)
                        {
                            // center camera to the building being moved
                            cam?.CenterAtPosition(layoutRef.SelectedObject.WorldPosition);
                        }
                    }
                    
                    // Auto-panning is tested with the touch position whenever a move is applied,
                    // even if the object has no Moveable.
                    cam?.TestAutoPanning(_lastPos.ToIsometricPos());
                    
                    layoutRef.IsUsingMouse = true;
                    _tappedInEmptySpace = false;
                }
                else if(!_draggingBuilding)
                {
                    layoutRef.IsUsingMouse = false;
                }
            }
        }
        protected class Nothing : LayoutMode
        {
            public Nothing(LayoutManagement l) : base(l)
            {
            }

            public override bool CheckConditions()
            {
                // Enterable on a release with no selection and no painting or removal tool active,
                // or whenever forceNothing asks for it.
                bool lookingForwardToEnter = layoutRef.SelectedObject == null && layoutRef.Touch.WasReleased &&
                                             !(layoutRef.RemoveLayerId != -1 || layoutRef.SelectedPaint != null);
                return (lookingForwardToEnter || layoutRef.forceNothing);
            }


            public override void OnEnter()
            {
                // Cleared first, so an entry triggered by forceNothing happens once.
                layoutRef.forceNothing = false;
                layoutRef.editorState = EditorState.NOTHING;
                layoutRef.IsUsingMouse = false;
                if (layoutRef.SelectedObject == null)
                {
                    return;
                }
                layoutRef.SelectedObject.GetVisualStateOwner()?.ResetVisualFilter(VisualStateOwnerComponent.VisualFilter.EditMode);
                var building = layoutRef.SelectedObject.GetComponent<BuildingComponent>();
                var moveable = layoutRef.SelectedObject.GetComponent<Moveable>();

                // Previews are checked without VFX, because the placement VFX is spawned only
                // after a successful purchase in BuildingPurchaseResult.
                var success = ConfirmBuildingPosition(layoutRef.SelectedObject, layoutRef.World, !layoutRef.Preview);
                if (!success)
                {
                    // An invalid preview position is reported as a failed purchase;
                    // BuildingPurchaseResult then picks the exact MoveResult and destroys the
                    // preview.
                    if (layoutRef.Preview && building != null)
                    {
                        layoutRef.PreviewObject = layoutRef.SelectedObject;
                        layoutRef.BuildingPurchaseResult(false);
                    }
                    else
                    {
                        if (moveable != null && moveable.CanBeMoved)
                        {
                            // This is reached only when a Moveable exists but a BuildingComponent
                            // may not, so the building data may be null.
                            layoutRef.OnExitEditMode?.Invoke(MoveResult.FAILED_INVALID_POSITION, building?.Data);
                        }
                    }
                }
                else if (layoutRef.Preview && building != null)
                {
                    // A valid preview waits for the claim result: ClaimBuildingResult is
                    // subscribed before MoveTo is called with the current world position and true.
                    layoutRef.PreviewObject = layoutRef.SelectedObject;
                    building.OnClaimed += ClaimBuildingResult;
                    building.MoveTo(building.GameObject.WorldPosition, true);
                }
                else
                {
                    layoutRef.OnExitEditMode?.Invoke(MoveResult.SUCCESS, building.Data);                }
                // Runs after every outcome with a selection, clearing SelectedObject, EditActive
                // and the timer.
                layoutRef.CleanupEditMode();
            }

            public override void UpdateMode()
            {
                // OnUpdate does not re-enter Nothing while editorState is already NOTHING, so
                // forceNothing requests raised here are handled by calling OnEnter directly.
                if (layoutRef.forceNothing)
                {
                     OnEnter();
                }
                var pos = new Vector2((float)layoutRef.CurX.Value, (float)layoutRef.CurY.Value);
                // Dragging past the threshold in this mode raises forceNothing; the next update
                // drops the selection the press made, so releasing after a drag opens no menu,
                // because BuildingMenu needs a selection.
                if (layoutRef.Touch.IsPressed && (layoutRef.touchStartPos - pos).LengthSq >
                    layoutRef.DragDetectPixel * layoutRef.DragDetectPixel)
                {
                    layoutRef.forceNothing = true;
                }
            }

            public void ClaimBuildingResult(BuildingComponent sender, bool success)
            {
                // Unsubscribes before reporting, so one claim produces one purchase result.
                sender.OnClaimed -= ClaimBuildingResult;

                layoutRef.BuildingPurchaseResult(success);
            }
        }

        protected class BuildingMenu : LayoutMode
        {
            public BuildingMenu(LayoutManagement l) : base(l)
            {
            }
            public override bool CheckConditions()
            {
                // Enterable on the release of a press that selected something, unless edit mode is
                // on, a drag raised forceNothing, or the cursor coordinates are not positive.
                bool lookingForwardToEnter = layoutRef.SelectedObject != null && layoutRef.Touch.WasReleased
                                                                             && !layoutRef.EditActive &&
                                                                             !layoutRef.forceNothing &&
                                                                             layoutRef.CurX.Value > 0 &&
                                                                             layoutRef.CurY.Value > 0;
                return lookingForwardToEnter;
            }

            public override void OnEnter()
            {
                layoutRef.editorState = EditorState.MENU_MODE_ACTIVE;
                layoutRef.SelectBuilding();
                GameObject go = layoutRef.SecondarySelection != null
                    ? layoutRef.SecondarySelection
                    : layoutRef.SelectedObject; //we want to interact with the closest object (SecondarySelection), but also check if the selected one has clearing capability
            
                var interact = go?.GetComponent<InteractableComponent>();
                // Subscribers to OnInteractableSelected take over the interaction; only when there
                // are none does the component call Interact itself.
                if (interact != null)
                {
                    if (layoutRef.OnInteractableSelected != null)
                    {
                        layoutRef.OnInteractableSelected.Invoke(interact);
                    }
                    else
                    {
                        interact.Interact();
                    }
                }
                // Ends the menu mode right away: the next update enters Nothing, which confirms
                // and clears the selection.
                layoutRef.forceNothing = true;
            }

            public override void UpdateMode()
            {
            }
        }
        protected class AnimationToEdit : LayoutMode
        {
            public AnimationToEdit(LayoutManagement l) : base(l)
            {
            }
        
            public override bool CheckConditions()
            {
                // Enterable during a hold on a movable selection once the timer passes
                // TimeToShowEdit, as long as edit mode is not already active and no drag has
                // raised forceNothing.
                bool lookingForwardToEnter = layoutRef.Touch.IsPressed && layoutRef.SelectedObject != null && layoutRef.SelectedObject.GetComponent<Moveable>() != null && layoutRef.SelectedObject.GetComponent<Moveable>().CanBeMoved 
                                                                      && layoutRef.touchTimer.Started 
                                                                      && (layoutRef.touchTimer.CurrentTime.Seconds >= layoutRef.TimeToShowEdit
                                                                      && !layoutRef.EditActive && !layoutRef.forceNothing &&
                                                                      layoutRef.CurX.Value > 0 && layoutRef.CurY.Value > 0);
                return lookingForwardToEnter;
            }

            public override void OnEnter()
            {
                layoutRef.editorState = EditorState.ANIMATION_TO_EDIT_MODE;
                // Reports how many seconds remain until EditModeActive can take over.
                layoutRef.OnEditModeTimer?.Invoke(layoutRef.TimeToEdit - layoutRef.TimeToShowEdit);
                layoutRef.IsUsingMouse = true;
            }

            public override void UpdateMode()
            {
                var pos = new Vector2((float)layoutRef.CurX.Value, (float)layoutRef.CurY.Value);
                // Same drag test as Nothing: moving past the threshold during the countdown raises
                // forceNothing, which blocks edit mode and clears the selection.
                if (layoutRef.Touch.IsPressed && (layoutRef.touchStartPos - pos).LengthSq >
                    layoutRef.DragDetectPixel * layoutRef.DragDetectPixel)
                {
                    layoutRef.forceNothing = true;
                }
            }

        }

        public LayoutManagement()
        {
            // One instance per EditorState, each holding a back-reference so the modes can read
            // and change this component's shared state.
            modes[EditorState.EDIT_MODE_ACTIVE] = new EditModeActive(this);
            modes[EditorState.NOTHING] = new Nothing(this);
            modes[EditorState.MENU_MODE_ACTIVE] = new BuildingMenu(this);
            modes[EditorState.ANIMATION_TO_EDIT_MODE] = new AnimationToEdit(this);
            modes[EditorState.PAINTING_MODE] = new PaintingMode(this);
            
            Touch = CreateInputAction("Touch");
            Touch2 = CreateInputAction("Touch2");

            CurX = CreateInputAction("CurX");
            CurY = CreateInputAction("CurY");

            DeltaX = CreateInputAction("DeltaX");
            DeltaY = CreateInputAction("DeltaY");

            // Touch and its coordinates come from the first touch; Touch2 has two bindings, the
            // second touch and the C key.
            buildingpreset.AddBinding("Touch", new Binding(InputSource.Touch0));
            buildingpreset.AddBinding("Touch2", new Binding(InputSource.Touch1));
            buildingpreset.AddBinding("Touch2", Keyboard.Key.C);


            buildingpreset.AddBinding("CurX", new Binding(InputSource.Touch0AbsX));
            buildingpreset.AddBinding("CurY", new Binding(InputSource.Touch0AbsY));

            buildingpreset.AddBinding("DeltaX", new Binding(InputSource.Touch0DeltaX));
            buildingpreset.AddBinding("DeltaY", new Binding(InputSource.Touch0DeltaY));
        }

        public override void OnPostStart()
        {
            base.OnPostStart();

            // The timer is created here and in OnActivate; while it is null OnUpdate does nothing.
            touchTimer = new SceneTimer(World);


            GameInputManagerComponent mgr = World.GetGlobalComponent<GameInputManagerComponent>();

            if (mgr != null)
            {
                mgr.BindGameInput(this, buildingpreset);
            }
        }
    
        public override void OnStop()
        {
            base.OnStop();
            CleanupStates();
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            CleanupStates();
        }
    
        /// <summary>
        /// CancelEdit runs first, while SelectedObject and Preview still hold, so a preview is
        /// destroyed and a moved building is put back before the timer is dropped and input is
        /// unbound.
        /// </summary>
        private void CleanupStates()
        {
            CancelEdit();
            touchTimer = null;
            Preview = false;

            GameInputManagerComponent mgr = World.GetGlobalComponent<GameInputManagerComponent>();

            if (mgr != null)
            {
                mgr.UnbindGameInput(this);
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // A live timer means input is already bound, for example right after OnPostStart, so
            // activation does nothing.
            if (touchTimer != null) return;
            touchTimer = new SceneTimer(World);
            
            GameInputManagerComponent mgr = World.GetGlobalComponent<GameInputManagerComponent>();
            
            mgr?.BindGameInput(this, buildingpreset);
        }
        
        public void ConfirmPainting()
        {
            // Both confirming and cancelling clear the paint and removal id, which makes
            // PaintingMode exit and flush its history on the next update; both report SUCCESS with
            // null data.
            World.GetLayout()?.ValidatePainting();
            RemoveLayerId = -1;
            SelectedPaint = null;
            forceNothing = true;
            CleanupEditMode();
            OnExitEditMode?.Invoke(MoveResult.SUCCESS, null);
        }

        public void CancelPainting()
        {
            World.GetLayout()?.CancelPainting();
            RemoveLayerId = -1;
            SelectedPaint = null;
            forceNothing = true;
            CleanupEditMode();
            OnExitEditMode?.Invoke(MoveResult.SUCCESS, null);
        }

        public void ConfirmEdit()
        {
            // Deferred: the next update enters Nothing, whose OnEnter validates the position and
            // fires OnExitEditMode.
            forceNothing = true;
        }

        public void CancelEdit()
        {           
            if (SelectedObject != null) //true when we are moving a building
            {
                SelectedObject.GetVisualStateOwner()?.ResetVisualFilter(VisualStateOwnerComponent.VisualFilter.EditMode);
                SelectedObject.GetComponent<Moveable>()?.Reset();
                // A preview is destroyed along with the map's preview; a placed building is
                // instead moved back to its stored Position and notified via InvokeMoving.
                if (Preview)
                {
                    SelectedObject.Destroy();
                    SelectedObject = null;
                    Preview = false;
                    World.GetMap()?.RemovePreview();
                }
                else
                {
                    var building = SelectedObject.GetComponent<BuildingComponent>();
                    if (building != null)
                    {
                        building.GameObject.WorldPosition = building.Position;
                        building.InvokeMoving();
                    }
                }
            }      
            CleanupEditMode();
            forceNothing = true;
            // Fired even when nothing was selected.
            OnExitEditMode?.Invoke(MoveResult.FAILED_CANCELLED, null);
        }

        private void CleanupEditMode()
        {
            if (SelectedObject != null)
            {
                SelectedObject.ChangeCameraLayer(RootSpriteController.CameraDistanceLayers.Default);
            }

            // A timer still running at cleanup is reported as a failed edit-mode entry before it
            // is stopped.
            if (touchTimer != null)
            {
                if (touchTimer.Started)
                {
                    OnEnterEditMode?.Invoke(false);
                }
                touchTimer.StopTimer();
            }
            
            // The Moveable is reset while SelectedObject still points at the object, before the
            // selection is cleared.
            SelectedObject?.GetComponent<Moveable>()?.Reset();
            
            SelectedObject = null;
            SecondarySelection = null;
            EditActive = false;
            editModeTimerCalled = false;
        }

        public override void OnUpdate()
        {
            if (touchTimer != null)
            {
                // On the frame a press begins, and not while previewing, so a preview keeps its
                // selection.
                if (Touch.IsPressed && prevTouchValue != Touch.IsPressed && !Preview)
                {
                    SelectBuilding();
                
                    touchStartPos = new Vector2((float)CurX.Value, (float)CurY.Value);
                    // Sentinel that makes EditModeActive's drag test pass until that mode records
                    // its own origin.
                    touchOriginPos = new Vector2(-DragDetectPixel, -DragDetectPixel);

                    // The hold timer starts only if the press actually selected something.
                    if (touchTimer != null && SelectedObject != null && Touch.IsPressed)
                    {
                        touchTimer.StartTimer();
                    }
                }

                if (IsVisiting && SelectedObject != null)
                {
                    BuildingComponent b = SelectedObject ?.GetComponent<BuildingComponent>();
                    if (b?.Data == null || !b.Data.MenuIfVisiting)
                    {
                        SelectedObject = null;
                        // Returning here also skips the mode loop and the prevTouchValue update
                        // for this frame.
                        return;
                    }
                }

                // Several modes can pass CheckConditions in one frame; each OnEnter overwrites
                // editorState, so a later entry replaces an earlier one, and UpdateMode runs for a
                // mode only if editorState names it when its turn comes.
                foreach (KeyValuePair<EditorState, LayoutMode> mode in modes)
                {
                    if (mode.Value.CheckConditions())
                    {
                        if (editorState != mode.Key)
                        {
                            mode.Value.OnEnter();
                            mode.Value.Entered = true;
                        }
                    }
                    else if (mode.Value.Entered)
                    {
                        mode.Value.Entered = false;
                        mode.Value.OnExit();
                    }
                    if (editorState == mode.Key)
                    {
                        mode.Value.UpdateMode();
                    }
                }
            
                // Recorded last, so the modes above saw the previous frame's value when detecting
                // a new press.
                prevTouchValue = Touch.IsPressed;
            }
        }

        public void StartMovePreview(global::Game.Data.Building b, Vector2 position)
        {
            // Picks, inside the created preview hierarchy, the first object that is enabled, not
            // editor-only and movable.
            this.SelectedObject = World.GetMap()?.CreatePreview(b, position.ToIsometricPos())?.EnumerateRecursively(o => true).FirstOrDefault(o =>
                !o.EditorOnly && o.Enabled && o.GetComponent<Moveable>() != null &&
                o.GetComponent<Moveable>().CanBeMoved);
            if (this.SelectedObject != null)
            {
                // EditActive keeps EditModeActive eligible on the next update, and Preview stops
                // OnUpdate from replacing the selection on new presses.
                EditActive = true;
                Preview = true;
                
                IsoCameraBehavior cam = World.MainCamera.GameObject.FindComponent<IsoCameraBehavior>();
                cam.CenterAtPosition(SelectedObject.WorldPosition);
            }
        }

        public void BuildingPurchaseResult(bool success)
        {
            PreviewObject?.GetComponent<Moveable>()?.Reset();
            BuildingComponent bc = PreviewObject?.GetComponent<BuildingComponent>();
            // True only when the preview has a BuildingComponent that can stay at its current
            // world position.
            bool canMove = bc != null && bc.CanMoveTo(bc.GameObject.WorldPosition);
            if (!success)
            {
                MoveResult result = MoveResult.FAILED_MISSING_RESOURCE;
                if (canMove)
                {
                    // Only the first cost entry is checked. With a cost of 100, owning 150, or
                    // owning 40 of a token that can be bought, gives FAILED_CANCELLED; owning 40
                    // of a token that cannot be bought keeps FAILED_MISSING_RESOURCE.
                    var t = bc.Data.GetCostTable(World)?.FirstOrDefault();
                    if (World.GetInventoryProfile().GetToken(t.Token) >= t.Amount || t.Token.CanBeBought)
                    {
                        result = MoveResult.FAILED_CANCELLED;
                    }
                }
                else
                {
                    result = MoveResult.FAILED_INVALID_POSITION_PURCHASE;
                }

                // A failed purchase removes the preview object and clears the selection before the
                // result is reported.
                PreviewObject?.Destroy();
                PreviewObject = null;

                SelectedObject = null;

                OnExitEditMode?.Invoke(result, bc.Data);
            }
            else
            {
                OnExitEditMode?.Invoke(MoveResult.PURCHASE_SUCCESS, bc.Data);
                SpawnVfx(bc, World);
            }
            
            // Both outcomes end the preview and route the next update into Nothing.
            Preview = false;
            forceNothing = true;
        }

        private void SelectBuilding()
        {
            // An active paint, an existing selection, a pending layer removal or track-piece
            // placement blocks a new pick.
            if (SelectedPaint != null || SelectedObject != null || RemoveLayerId != -1 || IsAddingTrackPiece) return;
            
            SelectedObject =
                RaycastHitAny(new Vector2(CurX.Value.Value, CurY.Value.Value));
        }

        public static void SpawnVfx(BuildingComponent building, World world)
        {
            // Path built from the footprint: a 2 by 3 building gives
            // 3d/VFX/environment/UI_building_tycoon_placement_2x3.tx.
            var path = "3d/VFX/environment/UI_building_tycoon_placement_";
            path += building.Data.GridWidth.ToString();
            path += "x";
            path += building.Data.GridDepth.ToString();
            path += ".tx";
            world.GetGlobalComponent<VFXManager>().SpawnVFXOnObject(building.GameObject, path, "", 1f, true, false, new Vector3(),
                null, VFXManager.Vfx.vfxDestroyOption.DestroyAtTheEnd, CreateOptions.World);
        
            world.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("EditBuildingMenu|Edit_Building_Location");
        }

        public static GameObject RaycastHitAny(Vector2 screenPos, bool mustBeMoveable = false)
        {
            // Hits arrive ordered by RaycastHit, so earlier entries win in both passes below.
            var collision = RaycastHit(screenPos);
            GameObject match = null;
            // Ensures the fallback keeps the first qualifying hit instead of later ones.
            bool catchEdgeCase = false;
            
            foreach (CollisionResult col in collision)
            {
                    if (col.Collided)
                    {
                        var go = col.Collider.GameObject;
                        var inter = go?.FindComponent<InteractableComponent>(GameExt.FindDirection.Root);
                        var colObj = go?.FindObjectsByName("CollisionObjectForPickup", GameExt.FindDirection.LeafThenRoot);
                        
                      
                        // A qualifying hit whose object has a CollisionObjectForPickup object in
                        // its hierarchy is taken at once and ends the search.
                        if (inter != null
                            && inter.IsInteractive
                            && (!mustBeMoveable ||
                                inter.GameObject.GetComponent<Moveable>() != null &&
                                inter.GameObject.GetComponent<Moveable>().CanBeMoved)
                            && colObj.Count() != 0)
                        {
                            match = inter.GameObject;
                            break;
                        }
                        
                        // Otherwise the first interactive hit that meets the movability
                        // requirement is kept, in case no pickup object is found.
                        if (inter != null && inter.IsInteractive && (!mustBeMoveable || inter.GameObject.GetComponent<Moveable>()!=null && inter.GameObject.GetComponent<Moveable>().CanBeMoved) && !catchEdgeCase)
                        {
                            match = inter.GameObject;
                            catchEdgeCase = true;
                        }
                    }        
            }
            
            if (match != null)
            {
                // if we hit a preview object, we should target the actual owner and display its UI
                while(match.Parent != null && match.EditorOnly)
                    match = match.Parent;
            }

            return match;
        }
        
        public static GameObject RaycastHitObject(Vector2 screenPos, GameObject go)
        {
            var collision = RaycastHit(screenPos);
            GameObject match = null;
            
            foreach (CollisionResult col in collision)
            {
                if (col.Collided)
                {
                    var go1 = col.Collider.GameObject;
                    var inter = go1?.FindComponent<InteractableComponent>(GameExt.FindDirection.Root);
                    // Only a hit whose interactable root is exactly the given object counts, so
                    // other objects under the touch are ignored.
                    if (inter != null
                        && inter.GameObject == go
                    )
                    {
                        match = inter.GameObject;
                        break;
                    }
                }        
            }
            
            if (match != null)
            {
                // if we hit a preview object, we should target the actual owner and display its UI
                while(match.Parent != null && match.EditorOnly)
                    match = match.Parent;
            }

            return match;
        }

        public static IEnumerable<CollisionResult> RaycastHit(Vector2 screenPos)
        {
            var line = screenPos.To3dLine();
            // The mask clears the bits of 0x180 and keeps all others. Hits are sorted by the
            // distance of their collision point from the line's end, smallest first. An empty
            // result becomes a single CollisionResult.False, so callers always iterate at least
            // once.
            var collision = GameApplication.Instance.World.CollideAllWithLine(line, unchecked((CollisionMask)~0x180))
                .OrderBy(x => (line.End - x.CollisionPoint).Length).DefaultIfEmpty(CollisionResult.False);
            return collision;
        }

        public static bool ConfirmBuildingPosition(GameObject go, World world, bool spawnVfx)
        {
            // Returns false without touching position when the object lacks a building or
            // Moveable, or cannot be moved.
            var building = go.GetComponent<BuildingComponent>();
            var moveable = go.GetComponent<Moveable>();
            if (building == null ||  moveable == null || 
                !moveable.CanBeMoved)
            {
                return false;
            }

            var canMove = building.CanMoveTo(building.GameObject.WorldPosition);
            if (canMove)
            {
                // Only a building that actually left its stored Position is validated and gets
                // VFX; confirming an unchanged spot does neither.
                if (building.GameObject.WorldPosition != building.Position)
                {
                    building.ValidatePosition();
                    if (spawnVfx)
                    {
                        SpawnVfx(building, world);
                    }
                }
            }
            else
            {
                // An invalid spot sends the building back to its stored Position and notifies
                // listeners through InvokeMoving.
                building.GameObject.WorldPosition = building.Position;
                building.InvokeMoving();
            }

            // The camera layer is reset for both valid and invalid outcomes.
            go.ChangeCameraLayer(RootSpriteController.CameraDistanceLayers.Default);
            return canMove;
        }
    }
}
