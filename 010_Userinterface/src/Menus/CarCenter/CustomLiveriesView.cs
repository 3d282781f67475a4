/*
 * Runs an editor that projects decal liveries onto a car. A library strip, a layer list, a color
 * picker, a toggle bar and an on-screen gizmo all feed one DecalProjector, while an orbit camera
 * frames the car. Stage touch handlers switch a Mode state machine, and Advance runs that state
 * every frame: Idle, Move, Transform or View. SetContent must run first, then InitProjector, then
 * Show, because each step reads state the previous one sets. Confirm, Delete and SwapLiveries
 * change the shared _currentCustomLiveries list and pass it to onSaveLiverySet.
 */
using Ixtarex.Aspects;
using Game.Components;
using Game.Components.Gameplay;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Game.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.CarCenter
{
	[Singleton]
	[Cache(1)]
	public class CustomLiveriesView : Control
	{
		/// <summary>
		/// Receives the whole layer list held by this view after a swap, a confirm or a delete of a
		/// stored layer.
		/// </summary>
		public delegate void OnSaveLiverySet(List<CustomizationComponent.Livery> liverySet);

		public OnSaveLiverySet onSaveLiverySet;

		public CustomizationComponent Customization;

		private OrbitCameraController _orbitCameraController;

		private OrbitCameraBehavior _orbitCamera;

		/// <summary>
		/// Comes from Customization in SetContent. The layerIndex of a LiveryView is an index into
		/// this list.
		/// </summary>
		private List<CustomizationComponent.Livery> _currentCustomLiveries;

		/// <summary>
		/// Holds the livery being edited, or null when nothing is being edited. A layerIndex of -1
		/// means a new pick from the library, and any other value means a stored layer.
		/// </summary>
		private LiveryView _currentLivery;

		private LiveryLibView _liveryLib;

		private LiveryLayersView _liveryLayers;

		/// <summary>
		/// Stands in for the gizmo whenever the projector misses the car. A touch released while it
		/// is visible deletes the edit.
		/// </summary>
		private ImageSprite _outOfMeshSprite;
		
		private CustomLiveryTopPanel _topPanel;

		private GameObject _carColliderObj;

		private LegacyMeshColliderComponent _carCollider;

		/// <summary>
		/// Holds the latest raycast onto the car collider. The gizmo, View and MoveProjector all
		/// follow its CollisionPoint.
		/// </summary>
		private CollisionResult _lastHit;

		/// <summary>
		/// Holds the touch position at which _lastHit was last accepted. Move measures its drag
		/// delta from here.
		/// </summary>
		private Vector2 _lastScreenPos;

		/// <summary>
		/// OnTouchMove updates this on every move, and SelectLayerAt sets it to the tap point.
		/// </summary>
		private Vector2 _screenPos;

		private float _startScale;

		/// <summary>
		/// Holds the grab point's offset from the rightmost point of the gizmo circle. On the first
		/// Transform frame this offset turns the touch into (Radius, 0), so the magnification
		/// change starts at zero.
		/// </summary>
		private Vector2 _scaleOffset;

		private Angle _startAngle;

		private Mode _mode = Mode.Default;

		private ProjectorGizmo _gizmo;

		private DecalProjector _projector;

		/// <summary>
		/// Holds the summed distance from the projector to the hit and from the hit to the camera's
		/// InitialTarget. MoveProjector keeps this sum fixed.
		/// </summary>
		private float _projectorDistance;

		private HSLCircularColorPicker _colorPicker;

		private NineSliceSprite _currentColor;

		private const float _liveryLibHeight = 140f;

		private const float _startProjectorSize = 0.5f;

		/// <summary>
		/// The lower and upper bounds for the projector Magnification that Transform sets.
		/// </summary>
		private const float _minProjectorSize = 0.1f;

		private const float _maxProjectorSize = 1.5f;

		private const float _gizmoSize = 600f;

		private const float _outOfMeshSize = 300f;

		public Car car { get; private set; }

		/// <summary>
		/// Default means nothing is edited. Idle pins the gizmo to the last hit, Move drags the
		/// decal, Transform scales and rolls it, and View re-aims it from the camera.
		/// </summary>
		private enum Mode
		{
			Default,
			Idle,
			Move,
			Transform,
			View
		}

		/// <summary>
		/// Places the library as a 140-high strip along the bottom and centres the gizmo. The color
		/// panel is pinned to the right edge and the layers panel to the left, and both stop above
		/// the library. Advance stays off until Show.
		/// </summary>
		public CustomLiveriesView(float width, float height, CustomizationComponent customization, OrbitCameraController orbitCameraController)
		{
			Customization = customization;
			_orbitCameraController = orbitCameraController;
			base.AnchorBounds = new Rectangle(0f, 0f, width, height);
			_outOfMeshSprite = new ImageSprite();
			_outOfMeshSprite.ImageBounds = new Rectangle(0f, 0f, _outOfMeshSize, _outOfMeshSize);
			_outOfMeshSprite.ScaleMode = ScaleMode.ShowAll;
			// Mouse input is off on this sprite. While it is visible, OnTouchBegan accepts any
			// target and starts Move.
			_outOfMeshSprite.MouseEnabled = (_outOfMeshSprite.MouseChildren = false);
			_outOfMeshSprite.Visible = false;
			Colorize.Tint(_outOfMeshSprite, 12977413u, 100);
			AddChild(_outOfMeshSprite);
			_liveryLib = new LiveryLibView(width, _liveryLibHeight);
			_liveryLib.Y = height - _liveryLibHeight;
			_liveryLib.onLiverySelected += OnLiverySelected;
			AddChild(_liveryLib);
			_gizmo = new ProjectorGizmo(_gizmoSize, _gizmoSize);
			_gizmo.X = (width - _gizmoSize) / 2f;
			_gizmo.Y = (height - _gizmoSize) / 2f;
			_gizmo.Visible = false;
			_gizmo.OnConfirm += Confirm;
			AddChild(_gizmo);
			TogglePanel togglePanel = new TogglePanel(750f, height - _liveryLibHeight, MenuUtils.CreateDefaultNineSliceButton(120f, 120f, "//Colors", null), TogglePanel.Direction.Left, 0.3f);
			togglePanel.X = width - togglePanel.AnchorBounds.Width;
			AddChild(togglePanel);
			NineSliceSprite o = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg, togglePanel.AnchorBounds.Width, togglePanel.AnchorBounds.Height);
			Colorize.Tint(o, 674443u, 100);
			togglePanel.Content.AddChild(o);
			_currentColor = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg, 100f, 100f);
			_currentColor.X = (togglePanel.Content.AnchorBounds.Width - _currentColor.Width) / 2f;
			_currentColor.Y = 20f;
			togglePanel.Content.AddChild(_currentColor);
			// Sizes the picker to the space below the swatch, leaving a 200 margin, and limits
			// lightness to 5..95.
			_colorPicker = new HSLCircularColorPicker(
				width:togglePanel.Content.AnchorBounds.Width - 200f, 
				height:togglePanel.Content.AnchorBounds.Height - _currentColor.Y - _currentColor.Height - 200f, 
				minLightness:5, 
				maxLightness:95, 
				sliderHeight:40f
				);
			_colorPicker.X = (togglePanel.Content.AnchorBounds.Width - _colorPicker.AnchorBounds.Width) / 2f;
			_colorPicker.Y = _currentColor.Height + _currentColor.Y + 20f;
			_colorPicker.onColorChanged += UpdateColor;
			togglePanel.Content.AddChild(_colorPicker);
			TogglePanel layersPanel = new TogglePanel(140f, height - _liveryLibHeight, MenuUtils.CreateDefaultNineSliceButton(120f, 120f, "//Layers", null), TogglePanel.Direction.Right, 0.3f);
			AddChild(layersPanel);
			NineSliceSprite layersBg = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg, layersPanel.AnchorBounds.Width, layersPanel.AnchorBounds.Height);
			Colorize.Tint(layersBg, 674443u, 100);
			layersPanel.Content.AddChild(layersBg);
			_liveryLayers = new LiveryLayersView(layersPanel.Content.AnchorBounds.Width, layersPanel.Content.AnchorBounds.Height);
			_liveryLayers.onLiverySelected += OnLiverySelected;
			_liveryLayers.onSwapLiveries += SwapLiveries;
			layersPanel.Content.AddChild(_liveryLayers);
			_topPanel = new CustomLiveryTopPanel(800f, 120f);
			_topPanel.X = (width - _topPanel.AnchorBounds.Width) / 2f;
			_topPanel.onNextView += NextView;
			_topPanel.onToggleMirror += ToggleMirror;
			_topPanel.onToggleCutout += ToggleCutout;
			_topPanel.onToggleSeeThrough += ToggleSeeThough;
			_topPanel.onFlip += FlipLivery;
			AddChild(_topPanel);
			base.NeedsAdvance = false;
			base.RemovedFromStage += OnRemoved;
		}

		/// <summary>
		/// Detaches the stage capture handlers and the collider component when the view leaves the
		/// stage, just as Hide does.
		/// </summary>
		private void OnRemoved(object sender, EventArgs e)
		{
			base.Stage.CaptureTouchBegin -= OnTouchBegan;
			base.Stage.CaptureTouchMove -= OnTouchMove;
			base.Stage.CaptureTouchEnd -= OnTouchEnd;
			base.Stage.CaptureTouchTap -= OnTouchTap;
			if (_carColliderObj?.GetComponent<LegacyMeshColliderComponent>() != null)
			{
				_carColliderObj.RemoveComponent<LegacyMeshColliderComponent>();
			}
		}

		/// <summary>
		/// Needs InitProjector to have set the projector and collider object, and SetContent to
		/// have set the orbit camera. Show starts the projector in Edit mode at R1024 and makes
		/// sure the collider component exists. It resets the toggles and mode, and subscribes the
		/// touch handlers last.
		/// </summary>
		public void Show()
		{
			base.Visible = true;
			base.NeedsAdvance = true;
			_projector.StartProjector(DecalProjector.ProjectorMode.Edit, DecalProjector.Resolution.R1024);
			_carCollider = _carColliderObj?.GetComponent<LegacyMeshColliderComponent>();
			if (_carCollider == null)
			{
				_carCollider = _carColliderObj?.AddComponent<LegacyMeshColliderComponent>(true);
			}
			_carCollider.AllowDisabledMeshCollision = true;
			_gizmo.Visible = false;
			_outOfMeshSprite.Visible = false;
			_topPanel.CutoutToggle.isOn = false;
			_topPanel.MirrorToggle.isOn = false;
			_topPanel.SeeThroughToggle.isOn = false;
			_mode = Mode.Default;
			// Aims the projector from the camera's position and facing, with zero roll.
			_orbitCamera.GameObject.WorldRotation.ToYawPitch(out var facingDirection, out var facingPitch);
			_projector.SetTransform(_orbitCamera.GameObject.WorldPosition, facingDirection, facingPitch, Angle.Zero, 0.5f);
			_currentLivery = null;
			_liveryLayers.Show();
			_liveryLib.DeselectAll();
			_liveryLayers.DeselectAll();
			_colorPicker.color = Color32.Gray;
			base.Stage.CaptureTouchBegin += OnTouchBegan;
			base.Stage.CaptureTouchMove += OnTouchMove;
			base.Stage.CaptureTouchEnd += OnTouchEnd;
			base.Stage.CaptureTouchTap += OnTouchTap;
		}

		/// <summary>
		/// Removes the collider and gives the camera back to the controller. It restarts the
		/// projector with default settings and redraws every saved layer, but only while the
		/// projector object is not disposed.
		/// </summary>
		public void Hide()
		{
			if (_carColliderObj?.GetComponent<LegacyMeshColliderComponent>() != null)
			{
				_carColliderObj.RemoveComponent<LegacyMeshColliderComponent>();
			}
			_carCollider = null;
			_gizmo.Visible = false;
			base.NeedsAdvance = false;
			base.Visible = false;
			_liveryLayers.Hide();
			_orbitCameraController.Enabled = true;
			if (_projector != null && !_projector.GameObject.IsDisposed())
			{
				_projector?.StartProjector();
				_projector?.DrawAll(_currentCustomLiveries);
			}
			base.Stage.CaptureTouchBegin -= OnTouchBegan;
			base.Stage.CaptureTouchMove -= OnTouchMove;
			base.Stage.CaptureTouchEnd -= OnTouchEnd;
			base.Stage.CaptureTouchTap -= OnTouchTap;
		}

		/// <summary>
		/// Loads the stored layer set for car.Id. That list is what all later edits change and what
		/// onSaveLiverySet receives.
		/// </summary>
		public void SetContent(Car car, OrbitCameraBehavior orbitCamera)
		{
			this.car = car;
			_orbitCamera = orbitCamera;
			_currentCustomLiveries = Customization.GetCurrentCustomLiverySet(car.Id);
			_liveryLayers.SetContent(_currentCustomLiveries);
			List<LiveryData> liveries = car.Customisation.LiveriesDataUnsorted;
			_liveryLib.SetContent(liveries);
		}

		/// <summary>
		/// Returns the JSON file parsed as a list of strings, or an empty list when the file does
		/// not exist.
		/// </summary>
		private List<string> DBG_LoadLiveriesDBFromJson(string filename)
		{
			if (TalrolinStream.Exists(filename))
			{
				var json = FileUtils.LoadJsonFromFile(filename);
				return json.ToObject<List<string>>();
			}
			else return new List<string>();
		}

		/// <summary>
		/// Reads car.CarID and the layer list, so it must follow SetContent. Projector setup is
		/// skipped when no projector is given.
		/// </summary>
		public void InitProjector(GameObject rootObj, GameObject colliderObj, DecalProjector projector)
		{
			_carColliderObj = colliderObj;
			_projector = projector;
			if (_projector != null)
			{
				_projector.StartProjector();
				_projector.SetCar(rootObj, car.CarID);
				_projector.DrawAll(_currentCustomLiveries);
			}
		}

		/// <summary>
		/// Sets NeedsAdvance back to true each frame so the ticks continue while visible. In
		/// Default mode only the base advance runs.
		/// </summary>
		public override void Advance(ref TimeSpan dt)
		{
			if (!base.Visible) return;
			base.Advance(ref dt);
			base.NeedsAdvance = true;
			switch (_mode)
			{
				case Mode.Default:
					break;
				case Mode.Idle:
					_gizmo.SetPosition(_lastHit.CollisionPoint);
					break;
				case Mode.Move:
					Move();
					break;
				case Mode.Transform:
					Transform();
					break;
				case Mode.View:
					View();
					break;
			}
		}

		/// <summary>
		/// Tints the swatch and passes the picker's current color on to the projector.
		/// </summary>
		private void UpdateColor(Color32 color)
		{
			Colorize.Tint(_currentColor, color.ToARGB());
			_projector.SetColor(_colorPicker.color);
		}

		/// <summary>
		/// Enters View only while a livery is being edited, so the projector turns with the camera
		/// as it moves to the preset angles around InitialTarget plus offset over 0.3 s.
		/// </summary>
		private void NextView(CustomLiveryTopPanel.View view)
		{
			if (_currentLivery != null)
			{
				_mode = Mode.View;
			}
			_orbitCamera.TransitionTo(view.Yaw, view.Pitch, _orbitCamera.InitialTarget + view.TargetOffset, true, TimeSpan.FromSeconds(0.3f));
		}

		private void ToggleMirror(bool isOn)
		{
			if (isOn) _projector.StartMirrorMode();
			else _projector.StopMirrorMode();
		}

		private void ToggleCutout(bool isOn)
		{
			if (isOn) _projector.StartCutoutMode();
			else _projector.StopCutoutMode();
		}

		private void ToggleSeeThough(bool isOn)
		{
			_projector.SeeThrough(isOn);
		}

		private void FlipLivery()
		{
			if (_currentLivery != null)
			{
				_projector.Flip();
			}
		}

		/// <summary>
		/// Picking a layer is asynchronous. DrawLayerMap renders a map and then calls
		/// FinishedDrawingMap, which reads the _screenPos stored here.
		/// </summary>
		private void SelectLayerAt(Vector2 screenPos)
		{
			_screenPos = screenPos;
			_projector.DrawLayerMap(_currentCustomLiveries, FinishedDrawingMap);
		}

		private void FinishedDrawingMap()
		{

			// Scales pixels to 0..1. For example, (960, 540) on a 1920x1080 viewport gives (0.5,
			// 0.5).
			var viewportPos = new Vector2(_screenPos.X / base.Stage.GlobalViewportSize.X, _screenPos.Y / base.Stage.GlobalViewportSize.Y);
			var index = _projector.FindLayerAt(viewportPos, _currentCustomLiveries);
			if (index != -1)
			{
				_liveryLayers.Select(index);
			}
		}

		private void OnLiverySelected(LiveryView livery)
		{
			// Once the set holds MaxDecals layers, a pick from the library cancels the edit instead
			// of starting one.
			if (livery == null || (livery.layerIndex == -1 && _currentCustomLiveries.Count >= _projector.MaxDecals))
			{
				// A null selection also ends up here, which clears the whole edit.
				Cancel();
				return;
			}
			else if (_currentLivery != null && _currentLivery.layerIndex != -1 && livery.layerIndex == -1)
			{
				// While a stored layer is being edited, a library pick only swaps its texture and
				// color. _currentLivery keeps pointing at the stored layer.
				_projector.SetColor(_colorPicker.color);
				_projector.SetTexture(livery.GetTexture(), livery.TextureId);
				return;
			}
			_currentLivery = livery;
			if (_currentLivery.layerIndex != -1)
			{
				// Syncs the toggles with the stored layer. InitCurrentLayer then runs only after
				// every other layer has been drawn.
				_topPanel.CutoutToggle.isOn = _currentCustomLiveries[_currentLivery.layerIndex].IsCutout;
				_topPanel.SeeThroughToggle.isOn = _currentCustomLiveries[_currentLivery.layerIndex].IsSeeThrough;
				_projector.DrawAllExcept(_currentCustomLiveries, _currentLivery.layerIndex, InitCurrentLayer);
				_liveryLib.DeselectAll();
			}
			else
			{
				InitCurrentLibLivery();
				_liveryLayers.DeselectAll();
			}
		}

		private void InitCurrentLibLivery()
		{
			_orbitCamera.GameObject.WorldRotation.ToYawPitch(out var facingDirection, out var facingPitch);
			_projector.SetTransform(_orbitCamera.GameObject.WorldPosition, facingDirection, facingPitch, Angle.Zero, 0.5f);
			_projector.SetTexture(_currentLivery.GetTexture(), _currentLivery.TextureId);
			_projector.SetColor(_colorPicker.color);
			_projector.EnableLiveEditing(true);
			_lastHit = RaycastCarCollider(_projector.ProjectorRig.WorldPosition, _projector.Projector.GameObject.Front);
			if (!_lastHit.Collided)
			{
				ShowOutOfMeshSprite(base.Stage.GlobalViewportSize / 2f);
			}
			else
			{
				_gizmo.Visible = true;
				_gizmo.SetPosition(_lastHit.CollisionPoint);
			}
			InitProjectorDistance();
			_mode = Mode.Idle;
		}

		/// <summary>
		/// Loads the stored layer into the projector and the picker. On a hit, the camera swings to
		/// the yaw and pitch saved with the layer, aimed at the hit point.
		/// </summary>
		private void InitCurrentLayer()
		{
			var livery = _currentCustomLiveries[_currentLivery.layerIndex];
			_projector.SetFromLivery(livery);
			_colorPicker.color = Color32.FromARGB(livery.Color);
			_projector.EnableLiveEditing(true);
			_lastHit = RaycastCarCollider(_projector.ProjectorRig.WorldPosition, _projector.Projector.GameObject.Front);
			if (!_lastHit.Collided)
			{
				ShowOutOfMeshSprite(base.Stage.GlobalViewportSize / 2f);
			}
			else
			{
				_gizmo.Visible = true;
				_gizmo.SetPosition(_lastHit.CollisionPoint);
				_orbitCamera.TransitionTo(Angle.FromDegrees(livery.Yaw), Angle.FromDegrees(livery.Pitch), _lastHit.CollisionPoint, true, TimeSpan.FromSeconds(0.3f));
			}
			InitProjectorDistance();
			_mode = Mode.Idle;
		}

		/// <summary>
		/// For example, a rig 2 units from the hit, with the hit 1.5 from InitialTarget, gives 3.5.
		/// A miss falls back to 7.
		/// </summary>
		private void InitProjectorDistance()
		{
			if (_lastHit.Collided)
			{
				_projectorDistance = (_projector.ProjectorRig.LocalPosition + _projector.CarRoot.WorldPosition - _lastHit.CollisionPoint).Length + (_lastHit.CollisionPoint - _orbitCamera.InitialTarget).Length;
			}
			else
			{
				_projectorDistance = 7f;
			}
		}

		/// <summary>
		/// Cancels any edit first, because the swap changes which layer each index refers to. It
		/// then saves, rebuilds the list and redraws.
		/// </summary>
		private void SwapLiveries(LiveryView first, LiveryView second)
		{
			if (_currentLivery != null) Cancel();
			var temp = _currentCustomLiveries[first.layerIndex];
			_currentCustomLiveries[first.layerIndex] = _currentCustomLiveries[second.layerIndex];
			_currentCustomLiveries[second.layerIndex] = temp;
			onSaveLiverySet?.Invoke(_currentCustomLiveries);
			_liveryLayers.SetContent(_currentCustomLiveries);
			_projector.DrawAll(_currentCustomLiveries);
		}

		/// <summary>
		/// For a new pick, every generated livery is appended. For a stored layer, the first
		/// replaces it in place and a second, if present, is appended, while any further ones are
		/// not kept.
		/// </summary>
		private void Confirm()
		{
			var newlyAdded = _projector.GenerateFromLiveRender();
			if (_currentLivery.layerIndex == -1)
			{
				_currentCustomLiveries.AddRange(newlyAdded);
			}
			else
			{
				_currentCustomLiveries[_currentLivery.layerIndex] = newlyAdded[0];
				if (newlyAdded.Count > 1)
				{
					_currentCustomLiveries.Add(newlyAdded[1]);
				}
			}
			onSaveLiverySet?.Invoke(_currentCustomLiveries);
			_liveryLayers.SetContent(_currentCustomLiveries);
			Cancel();
		}

		/// <summary>
		/// Removes only a stored layer. A library pick that was never confirmed is just cancelled.
		/// </summary>
		private void Delete()
		{
			if (_currentLivery.layerIndex != -1)
			{
				_currentCustomLiveries.RemoveAt(_currentLivery.layerIndex);
				onSaveLiverySet?.Invoke(_currentCustomLiveries);
				_liveryLayers.SetContent(_currentCustomLiveries);
			}
			Cancel();
		}

		/// <summary>
		/// Redrawing all layers brings back the one DrawAllExcept left out. The camera then returns
		/// to InitialTarget over 0.3 s.
		/// </summary>
		private void Cancel()
		{
			_currentLivery = null;
			_liveryLib.DeselectAll();
			_liveryLayers.DeselectAll();
			_topPanel.CutoutToggle.isOn = false;
			_topPanel.MirrorToggle.isOn = false;
			_topPanel.SeeThroughToggle.isOn = false;
			_projector.DrawAll(_currentCustomLiveries);
			_outOfMeshSprite.Visible = false;
			_gizmo.Visible = false;
			_mode = Mode.Default;
			_orbitCamera.TransitionTo(_orbitCamera.GameObject.WorldPosition, _orbitCamera.InitialTarget, false, TimeSpan.FromSeconds(0.3));
		}

		/// <summary>
		/// Passes the current set to the listener without changing it.
		/// </summary>
		private void SaveLiveries()
		{
			onSaveLiverySet?.Invoke(_currentCustomLiveries);
		}

		/// <summary>
		/// Checks run in priority order. A touch on the gizmo ring starts Transform, a touch inside
		/// the circle (or any touch while the sprite shows) starts Move, and otherwise a touch on
		/// the camera area hands control to the camera.
		/// </summary>
		private void OnTouchBegan(object sender, TouchEventArgs touchEvent)
		{
			if (!touchEvent.PrimaryTouch) return;
			if (!base.Visible) return;
			if (!(touchEvent.Target is OrbitCameraController) &&
				!(touchEvent.Target is ProjectorGizmo) &&
				!_outOfMeshSprite.Visible) return;
			if (_gizmo.Visible && _gizmo.IsInTransformZone(touchEvent.GlobalPos))
			{
				_orbitCameraController.Enabled = false;
				_mode = Mode.Transform;
				_screenPos = _lastScreenPos = touchEvent.GlobalPos;
				// Records the grab offset, the start magnification and the start roll, so
				// Transform applies changes relative to them.
				_scaleOffset = _gizmo.GlobalToLocal(touchEvent.GlobalPos) - (_gizmo.LocalCenter() + new Vector2(1, 0) * _gizmo.Radius);
				_startScale = _projector.Projector.Magnification;
				Angle yaw = default, pitch = default, rollAngle = default;
				_projector.Projector.GameObject.LocalRotation.ToYawPitchRoll(ref yaw, ref pitch, ref rollAngle);
				_startAngle = rollAngle;
				return;
			}
			if (_gizmo.Visible && _gizmo.IsInCircle(touchEvent.GlobalPos) ||
				_outOfMeshSprite.Visible)
			{
				_orbitCameraController.Enabled = false;
				_mode = Mode.Move;
				_screenPos = _lastScreenPos = touchEvent.GlobalPos;
				// Raycasts again from the projector so that _lastHit matches where the decal
				// currently sits.
				_lastHit = RaycastCarCollider(_projector.ProjectorRig.WorldPosition, _projector.Projector.GameObject.Front);
				return;
			}
			if (touchEvent.Target is OrbitCameraController)
			{
				_orbitCameraController.Enabled = true;
				if (_mode != Mode.Default)
				{
					// While an edit is active, the camera re-targets the last hit and the
					// projector follows it in View.
					_orbitCamera.TransitionTo(_orbitCamera.GameObject.WorldPosition, _lastHit.CollisionPoint, true, TimeSpan.FromSeconds(0.3));
					_gizmo.Visible = true;
					_gizmo.SetPosition(_lastHit.CollisionPoint);
					_mode = Mode.View;
				}
				return;
			}
		}

		private void OnTouchTap(object sender, TouchEventArgs touchEvent)
		{
			if (!touchEvent.PrimaryTouch) return;
			if (!base.Visible) return;
			if (!(touchEvent.Target is OrbitCameraController)) return;

			if (_currentLivery != null)
			{
				// Cancels when the gizmo is hidden, or when the tap is neither inside the circle
				// nor on the ring. Either way, a layer pick at the tap point follows.
				if (!_gizmo.Visible ||
					!_gizmo.IsInCircle(touchEvent.GlobalPos) &&
					!_gizmo.IsInTransformZone(touchEvent.GlobalPos))
					Cancel();
			}
			SelectLayerAt(touchEvent.GlobalPos);
		}

		/// <summary>
		/// Only records the position. Move and Transform read it on the next Advance.
		/// </summary>
		private void OnTouchMove(object sender, TouchEventArgs touchEvent)
		{
			if (!touchEvent.PrimaryTouch) return;
			if (!base.Visible) return;
			if (!(touchEvent.Target is OrbitCameraController) &&
				!(touchEvent.Target is ProjectorGizmo) &&
				!(touchEvent.Target is CustomLiveriesView)) return;
			_screenPos = touchEvent.GlobalPos;
		}

		private void OnTouchEnd(object sender, TouchEventArgs touchEvent)
		{
			if (!touchEvent.PrimaryTouch) return;
			if (!base.Visible) return;

			// Releasing while the decal is off the car deletes it. A Transform gesture ends in
			// View.
			if (_outOfMeshSprite.Visible)
			{
				Delete();
			}
			if (_mode == Mode.Transform)
			{
				_mode = Mode.View;
			}
		}

		/// <summary>
		/// For example, if the last hit is at (800, 400) on screen and the finger moved from (500,
		/// 500) to (530, 480), the new point is (830, 380). A hit moves _lastScreenPos forward, so
		/// the next delta is incremental. A miss leaves it unchanged, so the sprite keeps tracking
		/// the full drag from the last point on the car.
		/// </summary>
		private void Move()
		{
			var delta = _screenPos - _lastScreenPos;
			var center = base.Stage.GlobalViewportSize / 2f;
			if (_lastHit.Collided)
			{
				center = _orbitCamera.Camera.WorldToScreen(_lastHit.CollisionPoint, base.Stage.GlobalViewportSize);
			}
			var newCenter = center + delta;
			var hitResult = RaycastCarCollider(_orbitCamera.Camera.ScreenToWorld(newCenter, base.Stage.GlobalViewportSize));
			if (!hitResult.Collided)
			{
				ShowOutOfMeshSprite(newCenter);
			}
			else
			{
				_lastScreenPos = _screenPos;
				_lastHit = hitResult;
				_outOfMeshSprite.Visible = false;
				_projector.EnableLiveEditing(true);
				_gizmo.Visible = true;
				_gizmo.SetPosition(_lastHit.CollisionPoint);
				MoveProjector(hitResult);
			}
		}

		/// <summary>
		/// Centres the sprite on the point in local coordinates, shows the livery's image, hides
		/// the gizmo and pauses live editing.
		/// </summary>
		private void ShowOutOfMeshSprite(Vector2 screenPos)
		{
			_outOfMeshSprite.Path = _currentLivery.imagePath;
			_outOfMeshSprite.Visible = true;
			var pos = GlobalToLocal(screenPos);
			_outOfMeshSprite.X = pos.X - _outOfMeshSprite.Width / 2f;
			_outOfMeshSprite.Y = pos.Y - _outOfMeshSprite.Height / 2f;
			_gizmo.Visible = false;
			_projector.EnableLiveEditing(false);
		}

		private void Transform()
		{
			// Removes the grab offset and measures the touch from the gizmo centre. The distance
			// beyond Radius, times ScaleSpeed, is added to the start scale and clamped: with start
			// 0.5, an added 0.3 gives 0.8, and an added 1.2 clamps to 1.5. The roll becomes the
			// start roll plus the angle of the vector.
			var pos = _gizmo.GlobalToLocal(_screenPos) - _scaleOffset - _gizmo.LocalCenter();
			var moveDistance = pos.Length - _gizmo.Radius;
			_projector.Projector.Magnification = GameMath.Clamp(_startScale + moveDistance * _projector.ScaleSpeed, _minProjectorSize, _maxProjectorSize);
			Angle add = Vector2Ext.ToAngle(pos);
			Angle rollAngle = _startAngle + add;
			_projector.SetRoll(rollAngle);
		}

		/// <summary>
		/// Keeps the decal on the same surface point, re-aimed from the camera's current angle.
		/// </summary>
		private void View()
		{
			_gizmo.SetPosition(_lastHit.CollisionPoint);
			MoveProjector(_lastHit);
		}

		/// <summary>
		/// For example, with _projectorDistance 3.5 and the hit 1.5 from InitialTarget, the
		/// projector sits 2 units behind the hit along its front. SetPosition takes a position
		/// relative to the car root.
		/// </summary>
		private void MoveProjector(CollisionResult hit)
		{
			_orbitCamera.GameObject.WorldRotation.ToYawPitch(out Angle yaw, out Angle pitch);
			_projector.SetYawPitch(yaw, pitch);
			var distanceDiff = _projectorDistance - (hit.CollisionPoint - _orbitCamera.InitialTarget).Length;
			var pos = hit.CollisionPoint - _projector.Projector.GameObject.Front * distanceDiff;
			_projector.SetPosition(pos - _projector.CarRoot.WorldPosition);
		}

		/// <summary>
		/// Both overloads test against _carCollider, which is set in Show and cleared in Hide.
		/// </summary>
		private CollisionResult RaycastCarCollider(Vector3 origin, Vector3 direction)
		{
			var ray = Line3.FromPointDirection(origin, direction * 1000);
			return _carCollider.CollideWithLine(ray);
		}

		private CollisionResult RaycastCarCollider(Line3 ray)
		{
			return _carCollider.CollideWithLine(ray);
		}
	}
}
