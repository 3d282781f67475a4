/*
 * Connects the HUD to the world's LayoutManagement for building edit, paint and delete modes.
 * Registering a HUD calls Init, which hooks five layout events, and unregistering calls Release,
 * which unhooks them. Layout events come back as HUD calls, floating error texts or the bridge's
 * own OnEditingObjectChanged event. When an iso camera exists, selecting an interactable waits for
 * the next camera transition update before interacting.
 */
using Ixtarex.Engine;
using Game.Data;
using Game.Data.Misc;
using Game.Data.Extensions;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Utils;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Cinematic.Player;
using Ixtarex.Sequences;
using UserInterface.Managers;

namespace UserInterface.Bridges.Layout
{
    class LayoutBridge : Bridge
    {
        /// <summary>
        /// The layout and the pending interactable are kept in WeakRef wrappers and read through
        /// Target, which starts as null.
        /// </summary>
        private WeakRef<LayoutManagement> _layoutRef = new WeakRef<LayoutManagement>(null);
        private LayoutManagement _layout
        {
            get { return _layoutRef.Target; }
            set { _layoutRef.Target = value; }
        }
        UserInterface.Menus.HUD.HUD menu;

        public delegate void OnEditingObjectChangedHandler(GameObject obj);
        public event OnEditingObjectChangedHandler OnEditingObjectChanged;

        private WeakRef<InteractableComponent> _cacheRef = new WeakRef<InteractableComponent>(null);
        private InteractableComponent cache
        {
            get { return _cacheRef.Target; }
            set { _cacheRef.Target = value; }
        }
        private string GetLocalizedString(string stringlabel) => Stage.World.GetLocalization().FormatString(new LocId(stringlabel));

        public LayoutBridge(UserInterface.Managers.RootManager root) : base(root) { }

        public void RegisterMenuWithBridge(UserInterface.Menus.HUD.HUD curHud)
        {
            menu = curHud;
            Init();
        }

        public void UnRegisterMenuWithBridge()
        {
            menu = null;
            Release();
        }

        /// <summary>
        /// Every other call that uses _layout expects Init to have found one; if
        /// GetLayoutManagement returned null, those calls throw. Init and Release must be paired,
        /// since each Init adds the five handlers again.
        /// </summary>
        public void Init()
        {
            _layout = GameExt.GetLayoutManagement(Stage.World);
            if (_layout != null)
            {
                _layout.OnInteractableSelected += InteractableSelectedMenu;
                _layout.OnEditModeTimer += BuildingStartHold;
                _layout.OnEnterEditMode += EditModeStarted;
                _layout.OnExitEditMode += EditModeEnded;
                _layout.OnEditingObjectChanged += EditingObjectChanged;
            }
        }

        /// <summary>
        /// Unhooks the handlers from the current _layout; a null layout makes this a no-op.
        /// </summary>
        public void Release()
        {
            if (_layout != null)
            {
                _layout.OnInteractableSelected -= InteractableSelectedMenu;
                _layout.OnEditModeTimer -= BuildingStartHold;
                _layout.OnEnterEditMode -= EditModeStarted;
                _layout.OnExitEditMode -= EditModeEnded;
                _layout.OnEditingObjectChanged -= EditingObjectChanged;
            }
        }

        void EditingObjectChanged(GameObject obj)
        {
            OnEditingObjectChanged?.Invoke(obj);
        }

        public void ConfirmEdit()
        {
            _layout.ConfirmEdit();
        }

        public void CancelEdit()
        {
            _layout.CancelEdit();
        }

        public GameObject GetSelectedObject()
        {
            return _layout.SelectedObject;
        }

        /// <summary>
        /// Returns false with nothing selected or while a placement preview is active; otherwise
        /// the selected object's building data decides, and a missing BuildingComponent or missing
        /// data counts as not storable.
        /// </summary>
        public bool CanStoreBuilding()
        {
            if (_layout.SelectedObject == null || _layout.Preview)
                return false;
            return _layout.SelectedObject.GetComponent<BuildingComponent>()?.Data?.Storable ?? false;
        }

        public bool IsEditing()
        {
            return _layout.EditorCurrentState == LayoutManagement.EditorState.EDIT_MODE_ACTIVE;
        }

        public bool BuildingIsPreview()
        {
            return _layout.Preview;
        }

        public void StartPainting(Ground tile)
        {
            _layout.SelectedPaint = tile;
        }

        public void ConfirmPainting()
        {
            _layout.ConfirmPainting();
        }

        public void CancelPainting()
        {
            _layout.CancelPainting();
        }

        /// <summary>
        /// Clearing SelectedPaint keeps an earlier chosen tile from staying selected alongside the
        /// layer being removed.
        /// </summary>
        public void StartDeleteMode(int layer)
        {
            _layout.RemoveLayerId = layer;
            _layout.SelectedPaint = null;
        }

        /// <summary>
        /// With an iso camera, the interactable is cached and handled on the next transition
        /// update. Removing the handler before adding it keeps a single subscription, so two quick
        /// selections interact only with the second. Without an iso camera, it interacts at once.
        /// </summary>
        protected void InteractableSelectedMenu(InteractableComponent b)
        {
            var isoCamera = Stage.World.MainCamera.GameObject.GetComponent<IsoCameraBehavior>();
            if (isoCamera != null)
            {
                cache = b;
                isoCamera.CameraTransitionUpdate -= NextTransitionUpdateDelay;
                isoCamera.CameraTransitionUpdate += NextTransitionUpdateDelay;
                return;
            }
            b.Interact();
        }

        void NextTransitionUpdateDelay(object sender, CameraTransitionEventArgs args)
        {
            var isoCamera = Stage.World.MainCamera.GameObject.GetComponent<IsoCameraBehavior>();
            // Unsubscribes first so the handler fires once per selection, then interacts with
            // whatever the cache still holds and clears it.
            isoCamera.CameraTransitionUpdate -= NextTransitionUpdateDelay;
            cache?.Interact();
            cache = null;
        }

        void BuildingStartHold(float timeToEdit)
        {
            menu?.BuildingStartHold(timeToEdit);
        }

        void EditModeStarted(bool success)
        {
            menu?.EditModeStarted(success);
        }

        /// <summary>
        /// Both invalid-position results show the same message and a missing resource shows
        /// another; any other result shows nothing. No text appears unless Root is a RootAction.
        /// </summary>
        void EditModeEnded(LayoutManagement.MoveResult result, Building building)
        {
            if (result == LayoutManagement.MoveResult.FAILED_INVALID_POSITION || result == LayoutManagement.MoveResult.FAILED_INVALID_POSITION_PURCHASE)
            {
                (Root as RootAction)?.FloatingText.SendFloatingText(GetLocalizedString("menu.invalid_position"));
            }
            else if (result == LayoutManagement.MoveResult.FAILED_MISSING_RESOURCE)
            {
                (Root as RootAction)?.FloatingText.SendFloatingText(GetLocalizedString("menu.not_enough_resources"));
            }
        }
    }
}
