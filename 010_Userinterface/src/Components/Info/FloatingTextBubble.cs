/*
 * Shows one text bubble anchored either to a screen point given for a tutorial arrow or to a
 * GameObject's world position projected through the main camera. Show returns a
 * TaskCompletionSource, and completing it ends the display through AwaitClose, which calls Hide.
 * While shown, the position is refreshed on the camera behaviour's post-update event. Visibility
 * combines _isShown (a Show is active), _isHidden (a non-HUD menu is on top) and the layout
 * editing state.
 */
using Game.Online;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using System;
using System.Threading.Tasks;
using UserInterface.Bridges.Layout;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.HUD;
using UserInterface.Utilities;

namespace UserInterface.Components.Info
{
    public class FloatingTextBubble : Sprite
    {
        private RootManager _root;
        /// <summary>
        /// Shared by the background and the label, which is 50 narrower and inset by 25. It is also
        /// used to centre the bubble over the tutorial arrow.
        /// </summary>
        private float _bubbleWidth = 500f;
        /// <summary>
        /// Lets OnMenuStackChanged restore visibility only when a Show is still active after
        /// returning to the HUD.
        /// </summary>
        private bool _isShown = false;

        private NineSliceSprite mc_bg;
        private TextBase tf_label;
        /// <summary>
        /// If the target is gone, SetPosition falls back to the world origin plus _offset.
        /// </summary>
        private WeakRef<GameObject> _pos;
        private Vector3 _offset;
        private Timer _refreshPosTimer;
        private TaskCompletionSource<bool> _closeTask;
        private Game.Components.Gameplay.IsoCameraBehavior updateRef;
        /// <summary>
        /// Keeps the camera update from making the bubble visible again while a menu covers the
        /// HUD.
        /// </summary>
        private bool _isHidden;
        /// <summary>
        /// Vector2.Zero means no arrow anchor is set, so the world-position branch is used.
        /// </summary>
        private Vector2 tutoArrowPos;

        public FloatingTextBubble()
        {
            Visible = false;
            AddedToStage += Init;
            NeedsAdvance = true;
            MouseChildren = false;
        }

        /// <summary>
        /// Runs once: the handler unsubscribes itself so re-adding to the stage does not rebuild
        /// the children.
        /// </summary>
        private void Init(object sender, EventArgs e)
        {
            AddedToStage -= Init;
            _root = DisplayObjectUtilities.GetRoot(Stage);
            ElementsSetup();
            AddBaseEventListeners();
        }

        private void AddBaseEventListeners()
        {
            _root.MenuStack.StackChanged += OnMenuStackChanged;
            RemovedFromStage += Destroy;
        }

        private void OnMenuStackChanged(object sender, MenuEventArgs e)
        {
            if(_root != null && !(_root.MenuStack.Top is HUD) )
            {
                Visible = false;

                _isHidden = true;
            }
            else
            {
                Visible = _isShown;

                _isHidden = false;
            }
        }

        private void RemoveBaseEventListeners()
        {
            _root.MenuStack.StackChanged -= OnMenuStackChanged;
            RemovedFromStage -= Destroy;
        }

        /// <summary>
        /// Hide also detaches the camera handler; the pending close task is dropped without being
        /// completed here.
        /// </summary>
        private void Destroy(object sender, EventArgs e)
        {
            RemoveBaseEventListeners();
            Hide();
        }

        private void ElementsSetup()
        {
            mc_bg = new NineSliceSprite("Menus/assets/png/newUIAssets/nine_slice/square_rounded_24px.png", _bubbleWidth, 200, 30, 30, 30, 30);
            AddChild(mc_bg);

            tf_label = new TextBase
            {
                Name = "tf_label",
                Multiline = true,
                IsUpperCase = true,
                FontName = "rajdhani_semibold",
                Leading = -10,
                AntiSpillType = AntiSpillType.None,
                Align = TextFormatAlign.CENTER,
                TextColor = 5789784,
                FontSize = 34,
                Width = _bubbleWidth - 50,
                X = 25,
                Y = 14
            };

            AddChild(tf_label);

            _refreshPosTimer = new Timer(10);
        }


        /// <summary>
        /// Re-requests advancing every frame. SetPosition turns it off again when no main camera
        /// exists.
        /// </summary>
        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);

            NeedsAdvance = true;
            SetPosition();
        }

        /// <summary>
        /// A still-active previous Show is hidden first. ResizeBubble runs before SetPosition
        /// because positioning uses the background height. NeedsAdvance is cleared, so ongoing
        /// updates come from the camera event.
        /// </summary>
        public TaskCompletionSource<bool> Show(string text, GameObject pos, Vector3 offset)
        {
            if (_closeTask != null)
            {
                Hide();
            }
            _isShown = true;
            NeedsAdvance = false;
            _pos = new WeakRef<GameObject>(pos);
            _offset = offset;
            tf_label.StringID = text;
            ResizeBubble();
            SetPosition();
            Visible = true;
            _closeTask = new TaskCompletionSource<bool>();
            // Completing the returned source, with any result, ends the display.
            MoreAsync.FireAndForgetTask(AwaitClose());

            CameraComponent cmp = Stage.World.Root.FindComponent<CameraComponent>(MenuUtils.MainCameraPath);

            // If no IsoCameraBehavior is found, the bubble is positioned once and does not follow
            // the camera.
            updateRef = cmp?.GameObject.GetComponent<Game.Components.Gameplay.IsoCameraBehavior>();
            if (updateRef != null)
            {
                updateRef.CameraPostUpdate += Camcmp_CameraPostUpdate;
            }

            return _closeTask;
        }

        /// <summary>
        /// Takes effect on the next SetPosition; Hide resets it to Zero.
        /// </summary>
        public void SetTutorialArrowPosition(Vector2 offset)
        {
            tutoArrowPos = offset;
        }

        /// <summary>
        /// Hidden while the layout is being edited. It is shown again afterwards only if a menu is
        /// not covering the HUD.
        /// </summary>
        private void Camcmp_CameraPostUpdate(object sender, EventArgs e)
        {
            RootManager root = DisplayObjectUtilities.GetRoot(Stage);
            LayoutBridge bridge = root?.GetBridge<LayoutBridge>();
            if (bridge.IsEditing())
            {
                Visible = false;
            }
            else
            {
                if (!_isHidden)
                {
                    Visible = true;
                }
            }
            SetPosition();
        }

        /// <summary>
        /// The finally block makes Hide run whether the task completes, faults or is cancelled.
        /// </summary>
        private async Task AwaitClose()
        {
            try
            {
                await _closeTask.Task;
            }
            finally
            {
                Hide();
            }
        }

        public void Hide()
        {
            _isShown = false;
            _closeTask = null;
            Visible = false;
            NeedsAdvance = false;
            tutoArrowPos = Vector2.Zero;
            if (updateRef != null)
            {
                updateRef.CameraPostUpdate -= Camcmp_CameraPostUpdate;
            }
        }

        /// <summary>
        /// Arrow case: an arrow at X 400 with width 500 gives X = 400 - 250 + 48 = 198, and the
        /// bubble sits 10 above the arrow. World case: the point is shifted 20 right and the
        /// bubble's bottom edge is placed on the projected point.
        /// </summary>
        private void SetPosition()
        {
            if(tutoArrowPos != Vector2.Zero)
            {
                X = tutoArrowPos.X - (_bubbleWidth / 2) + 48;
                Y = tutoArrowPos.Y - mc_bg.Height - 10;
            }
            else if (Stage?.World?.MainCamera != null)
            {
                Vector3 worldPosition = _pos?.Target?.WorldPosition ?? Vector3.Zero;

                Vector2 point = Stage.World.MainCamera.WorldToScreen(worldPosition + _offset, Stage.GlobalViewportSize);
                point = Parent.GlobalToLocal(point);

                X = point.X + 20;
                Y = point.Y - mc_bg.Height;
            }
            else
            {
                NeedsAdvance = false;
            }
        }

        /// <summary>
        /// For example, a text height of 60 gives a background height of 100, leaving room around
        /// the label at Y 14.
        /// </summary>
        private void ResizeBubble()
        {
            mc_bg.Height = tf_label.TextHeight+ 40;
        }
    }
}
